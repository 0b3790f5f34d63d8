/*
 * Base for UI views whose Show and Hide run a fixed order of hooks, GameLoop update subscriptions,
 * activation and tracking posts. Show calls OnAwake only on the first call and then OnShow, posts
 * a show event stamped with openTime, subscribes the three update hooks, activates Go and starts
 * AnimateIn. Hide unsubscribes first and then runs AnimateOut; AnimateOutFinish calls OnHideOver,
 * which posts a hide event with the open duration and deactivates Go. IsVisible changes only in
 * the finish callbacks.
 */
using DaldeZo.VelsaTec.Model;
using System;
using UnityEngine;
using UnityEngine.UI;
using LightKit.UI;
using VEngine;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Net;

namespace LightKit.UI
{
    public abstract  class ViewBase : MonoBehaviour, IView
    {
        protected GameObject Go;
        private bool IsFirst = true;
        /// <summary>
        /// Guards the GameLoop subscriptions so they are added and removed once each; without it a
        /// repeated subscribe would run OnUpdate twice per frame.
        /// </summary>
        private bool isRegist = false;
        /// <summary>
        /// One instance reused for every upload: GetTrackInfo overwrites it in place through ref
        /// before it is posted.
        /// </summary>
        private TrackEventInfo trackInfo = new TrackEventInfo();

        public RectTransform Rect
        {
            get;
            set;
        }

        public bool IsVisible
        {
            get;
            set;
        }

        public bool IsAnimating
        {
            get;
            set;
        }

        public virtual RectTransform SafeRect { get; }

        protected virtual void AddListeners() { }

        protected virtual void RemoveListeners() { }

        protected virtual void AnimateIn(Action finish)
        {
            finish();
        }

        protected virtual void AnimateOut(Action finish)
        {
            finish();
        }

        protected virtual void OnUpdate() { }

        protected virtual void OnFixedUpdate() { }

        protected virtual void OnLateUpdate() { }

        /// <summary>
        /// Caches Rect and Go, which Show, Hide and Release use; the object needs a RectTransform,
        /// because Show calls SetAsLastSibling on Rect.
        /// </summary>
        protected void Awake()
        {
            this.Rect = this.transform as RectTransform;
            this.Go = this.gameObject;
            UIAttribute.FindTransformPaths(this);
            this.AddListeners();
        }

        protected void OnDestroy()
        {
            this.RemoveListeners();
            this.UnRegistLifeFunc();
        }

        public void Show()
        {
            this.Show(null);
        }

        private void RegistLifeFunc()
        {
            if (isRegist) return;
            MonoSingleton<GameLoop>.Instance.updateAct += OnUpdate;
            MonoSingleton<GameLoop>.Instance.fixedUpdateAct += OnFixedUpdate;
            MonoSingleton<GameLoop>.Instance.lateUpdateAct += OnLateUpdate;
            isRegist = true;
        }

        private void UnRegistLifeFunc()
        {
            if (!isRegist) return;
            MonoSingleton<GameLoop>.Instance.updateAct -= OnUpdate;
            MonoSingleton<GameLoop>.Instance.fixedUpdateAct -= OnFixedUpdate;
            MonoSingleton<GameLoop>.Instance.lateUpdateAct -= OnLateUpdate;
            isRegist = false;
        }

        protected abstract void OnAwake(object data);

        /// <summary>
        /// For hide, time is now and detail is the open duration; for show, time is the given
        /// lastTime and detail is empty. Example: a view opened at 1000 ms and hidden at 4500 ms
        /// gives time 4500 and detail "duration=3500".
        /// </summary>
        protected virtual void GetTrackInfo(TrackEventActionTypeEnum typeEnum, ref TrackEventInfo info, long lastTime)
        {
            info.target = GetType().Name;
            info.type = typeEnum.ToString();
            if (typeEnum == TrackEventActionTypeEnum.hide)
            {
                info.time = TimeHelper.GetCurUnixTimeMS();
                info.detail = GetTrackDurationDetail(lastTime);
                return;
            }
            info.time = lastTime;
            info.detail = "";
        }

        private string GetTrackDurationDetail(long lastTime)
        {
            return string.Format("duration={0}", TimeHelper.GetCurUnixTimeMS() - lastTime);
        }

        protected void UploadTrackInfo(TrackEventActionTypeEnum typeEnum, long lastTime = 0)
        {
            GetTrackInfo(typeEnum, ref trackInfo, lastTime);
            Singleton<NetManager>.Instance.PostTrackEvent(trackInfo);
        }


        /// <summary>
        /// Set at each Show and read by OnHideOver to compute the duration sent with the hide
        /// event.
        /// </summary>
        long openTime;

        public void Show(object data)
        {
            if (this.IsVisible) return;
            this.IsAnimating = true;
            this.SetLastSibling();
            if (this.IsFirst)
            {
                this.IsFirst = false;
                this.OnAwake(data);
                this.OnShow(data);
            }
            else
            {
                this.OnShow(data);
            }
            openTime = TimeHelper.GetCurUnixTimeMS();
            UploadTrackInfo(TrackEventActionTypeEnum.show, openTime);
            this.RegistLifeFunc();
            this.Go.SetActive(true);
            this.AnimateIn(this.AnimateInFinish);
        }

        protected abstract void OnShow(object data);

        public void Hide()
        {
            if (!this.IsVisible) return;
            this.IsAnimating = true;
            // Updates stop before the out-animation starts, so OnUpdate does not run while the
            // view animates out.
            this.UnRegistLifeFunc();
            this.AnimateOut(this.AnimateOutFinish);
        }

        /// <summary>
        /// OnDestroy's later UnRegistLifeFunc call finds isRegist already false and returns.
        /// </summary>
        public virtual void Release()
        {
            this.UnRegistLifeFunc();
            UnityEngine.Object.Destroy(this.Go);
        }

        protected virtual void AnimateInFinish()
        {
            this.IsVisible = true;
            this.IsAnimating = false;
        }

        protected virtual void AnimateOutFinish()
        {
            this.IsVisible = false;
            this.IsAnimating = false;
            OnHideOver();
        }

        protected void SetLastSibling()
        {
            this.Rect.SetAsLastSibling();
        }

        /// <summary>
        /// Overrides that skip the base call also skip the hide event and the deactivation of Go.
        /// </summary>
        protected virtual void OnHideOver()
        {
            UploadTrackInfo(TrackEventActionTypeEnum.hide, openTime);
            this.Go.SetActive(false);
        }

    }
}
