/*
 * Builds, runs and tears down the timeline for one lesson section. Init creates a persistent stage
 * object once, and every timeline is parented under it, so Init must run before any ShowTimeline.
 * ShowTimeline shows a loading view, loads the section's prefab asynchronously and instantiates a
 * copy. It then lets the copy's TimelineController load the section, shows the menu view and
 * subscribes the pause, resume, restart and exit events. CloseCurrentTimeLine reverses this by
 * destroying the copy, releasing the loaded asset, restoring time scale and unsubscribing. Pause
 * and resume work through both the controller status and Time.timeScale.
 */
using System;
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;
using Object = UnityEngine.Object;
using DaldeZo.VelsaTec.UI;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using LightKit.UI;
using System.Collections.Generic;
using UnityEngine.Playables;
using VEngine;

namespace DaldeZo.VelsaTec.Timeline
{
    public class TimelineManager : Singleton<TimelineManager>
    {

        // Timeline容器对象
        private Transform timelineRoot;

        // Timeline所在的预制体
        private const string timelineStagePath = "Assets/Resource/RuntimeRes/Common/Prefabs/Timeline/TimelineStage.prefab";

        //游戏开始前一些基础的timeline管理
        private Dictionary<int, GameObject> timelinePrefabDic;

        /// <summary>
        /// Guards Init so that a second call does not create a second stage.
        /// </summary>
        private bool isInit;

        // 每一节课都是一个timeline资源, MusicKitPlayableAssetJson
        private Asset timelineAr;

        // Timeline预制体对象
        private GameObject currentTimelineGo;

        // 控制器
        private TimelineController currentController;

        //当前播放的音乐和提示点信息(正式点特殊前置点都放到sectionInfos里面)
        private List<SectionInfo> sectionInfos;

        private SectionInfo sectionInfo;

        /// <summary>
        /// Position in sectionInfos; only the list overload of ShowTimeline and PlayNext change it.
        /// </summary>
        private int index;

        public bool isPause;

        public override void Init()
        {
           if(isInit) return;

           isInit = true;
            timelinePrefabDic = new Dictionary<int, GameObject>();
            CreateTimelineStage();
        }

        /// <summary>
        /// 创建Timeline的容器对象
        /// </summary>
        private void CreateTimelineStage()
        {
            // The stage prefab is loaded synchronously, then kept across scene loads so timelines
            // survive scene changes.
            GameObject stage = Object.Instantiate(ResManager.Instance.LoadPrefab(timelineStagePath));
            Object.DontDestroyOnLoad(stage);
            stage.name = "TimelineStage";
            timelineRoot = stage.transform;
        }

        public TimelineController GetCurrentTimelineController()
        {
            return currentController;
        }
        
        /// <summary>
        /// 创建Timeline对象
        /// </summary>
        /// <param name="timelinePrefab"></param>
        /// <returns></returns>
        private GameObject CreateTimeline(GameObject timelinePrefab)
        {
            // 关闭预制体中各Timeline的自动播放
            foreach (PlayableDirector playableDirector in timelinePrefab.GetComponent<TimelineController>().Timelines)
            {
                // These changes are made on the loaded prefab itself before Instantiate, so the
                // copy starts with autoplay off and its listeners disabled.
                playableDirector.playOnAwake = false;
            }
            
            // 为了防止新创建的Timeline资源和其他Timeline冲突，把这部分AudioListener关闭
            AudioListener[] listeners = timelinePrefab.GetComponentsInChildren<AudioListener>();
            if (listeners != null)
            {
                foreach (var audioLister in listeners)
                {
                    audioLister.enabled = false;
                }
            }
            
            // SetParent keeps world position, so local scale and position are reset afterwards to
            // sit at the stage origin.
            GameObject go = Object.Instantiate(timelinePrefab);
            Transform goTransform = go.transform;
            goTransform.SetParent(timelineRoot);
            goTransform.localScale = Vector3.one;
            goTransform.localPosition = Vector3.zero;
            return go;
        }
        
        /// <summary>
        /// 加载所有段落
        /// </summary>
        public void ShowTimeline(List<SectionInfo> infos, int sectionIndex)
        {
            // sectionIndex must be a valid index into infos, or the list lookup throws.
            index = sectionIndex;
            sectionInfos = infos;
            ShowTimeline(sectionInfos[index]);
        }
        
        /// <summary>
        /// 加载单次演奏段落
        /// </summary>
        public async void ShowTimeline(SectionInfo info)
        {
            UIManager.HideLayer<DefaultLayer>();
            UIManager.Show<HMView_HakLoading, LoadingLayer>();
            // Because this method is async void, callers return before loading finishes and cannot
            // observe its exceptions.
            await Awaiters.Seconds(0.5f);
            this.sectionInfo = info;
            // The loaded handle is kept so CloseCurrentTimeLine can release it after destroying
            // the copy.
            timelineAr = await ResManager.Instance.LoadPrefabARAsync(info.prefabPath);
            GameObject timelinePrefab = timelineAr.asset as GameObject;
            isPause = false;

            currentTimelineGo = CreateTimeline(timelinePrefab);
            currentController = currentTimelineGo.GetComponent<TimelineController>();
            // When the controller is missing, the instantiated object stays in place, no menu is
            // shown, and events are still subscribed below.
            if (currentController == null)
            {
                Log.Error("请将controller放在此Timeline预制体的根节点上");
            }
            else
            {
                await currentController.LoadTimeline(info);
                UIManager.Show<HMView_MenuView, TimelineUILayer>(info);
            }
        
            // Each call adds the four listeners; only a full CloseCurrentTimeLine removes them.
            RegistEvent();
        }
        
        /// <summary>
        /// 关闭当前Timeline
        /// </summary>
        public void CloseCurrentTimeLine()
        {
            // The stop runs even when there is nothing to destroy.
            StopCurrentTimeline();
            // Returning early here also skips the time scale reset, the cover broadcast and the
            // unsubscribe.
            if (timelineAr == null || currentTimelineGo == null) return;

            Object.Destroy(currentTimelineGo);
            timelineAr.Release();
            timelineAr = null;
            Time.timeScale = 1;
            EventCenter.Instance.Broadcast(EventCenter.EventType.HideCoverView);
            UnRegistEvent();
        }
    
        /// <summary>
        /// 暂停当前Timeline
        /// </summary>
        public void PauseCurrentTimeline()
        {
            if (currentController == null) return;
            isPause = true;
            currentController.SetStatus(TimelineController.TimelineStatus.Pause);
            // A time scale of 0 freezes scaled time globally until resume or close sets it back to
            // 1.
            Time.timeScale = 0;
        }

        /// <summary>
        /// 唤醒当前pasue状态的Timeline
        /// </summary>
        public void ResumeCurrentTimeline()
        {
            if (currentController == null) return;
            isPause = false;
            currentController.SetStatus(TimelineController.TimelineStatus.Resume);
            Time.timeScale = 1;
        }

        /// <summary>
        /// 停止Timeline（直接停止,不用通过stop）
        /// </summary>
        public void StopCurrentTimeline()
        {
            if (currentController == null) return;
            
            currentController.SetStatus(TimelineController.TimelineStatus.Stop);
        }
        
        /// <summary>
        /// 重头播放当前Timeline
        /// </summary>
        public void RewindTimeline()
        {
            if (currentController == null) return;
            
            // Restart order: close and release the current timeline, quit the game session, then
            // reload the same section; the reload finishes asynchronously after this returns.
            CloseCurrentTimeLine();
            HMGameManager.Instance.Quit();
            ShowTimeline(sectionInfo);
        }

        private void RegistEvent()
        {
            EventCenter.Instance.AddListener(EventCenter.EventType.Pause, PauseCurrentTimeline);
            EventCenter.Instance.AddListener(EventCenter.EventType.Resume, ResumeCurrentTimeline);
            EventCenter.Instance.AddListener(EventCenter.EventType.ReStart, RewindTimeline);
            EventCenter.Instance.AddListener(EventCenter.EventType.Exit, CloseCurrentTimeLine);
        }

        private void UnRegistEvent()
        {
            EventCenter.Instance.RemoveListener(EventCenter.EventType.Pause, PauseCurrentTimeline);
            EventCenter.Instance.RemoveListener(EventCenter.EventType.Resume, ResumeCurrentTimeline);
            EventCenter.Instance.RemoveListener(EventCenter.EventType.ReStart, RewindTimeline);
            EventCenter.Instance.RemoveListener(EventCenter.EventType.Exit, CloseCurrentTimeLine);
        }

        //1.通过currenttimeline播放下一个（以前玩法）
        public void PlayNext()
        {
            CloseCurrentTimeLine();
            // Example with 3 sections: at index 2 nothing advances; at index 1 the index moves to
            // 2, but the section is only shown if its sectionType is 1.
            if (index < sectionInfos.Count - 1)
            {
                index ++;
                if (sectionInfos[index].sectionType == 1)
                {
                    ShowTimeline(sectionInfos[index]);
                }
                
            }
        }
        
        //2.通过不同类型的timelinecontroller播放下一个
        public void PlayNextByModeEnum(ActivityInfo.ActivityModeEnum mode)
        {
            if (currentController != null)
            {
                // Advancing is left to the controller's own mode handling; this method does
                // nothing when no timeline is loaded.
                currentController.PlayNextByMode(mode);
            }
        }
        
        
        public enum TimelineTypeEnum
        {
            None,
            FreeMode,
            MainLesson
        }

        
        public TimelineTypeEnum GetCurrentTimelineType()
        {
            if (currentController == null)
            {
                return TimelineTypeEnum.None;
            }

            // Any controller other than FreeModeTimelineController is reported as MainLesson.
            if (currentController is FreeModeTimelineController)
            {
                return TimelineTypeEnum.FreeMode;
            }
            else
            {
                return TimelineTypeEnum.MainLesson;
            }
        }
    }
}
