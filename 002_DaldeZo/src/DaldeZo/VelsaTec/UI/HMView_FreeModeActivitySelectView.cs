/*
 * Shows one lesson's sections as pooled ActivityLevelItem objects in a horizontal scroll list,
 * marks the chosen one with a selection ring, and launches the free-mode game for it. OnShow takes
 * a domain holding the lesson info and icon. DomainHandler fills the texts, spawns one item per
 * section, preselects the first unfinished section, and decides from measured widths whether arrow
 * buttons appear. Item clicks move curIndex and the ring, and arrow clicks tween the scroll
 * position. Go stores the domain in FreeModeData and swaps to the game view. OnHideOver detaches
 * the ring before returning the items to the pool.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine.UI;
using TMPro;
using DaldeZo.VelsaTec;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;
using LightKit.UI;
using UnityEngine;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/FreeModeSelectView/HMView_FreeModeActivitySelectView.prefab")]
    public class HMView_FreeModeActivitySelectView : ViewBase
    {
        public Button backBtn;
        public Button goBtn;
        public Image icon;
        public TextMeshProUGUI title;
        public TextMeshProUGUI desc;
        public RectTransform levelContent;
        public Transform selectCycle;
        public RectTransform viewportRt;
        public Button LeftArrowBtn;
        public Button RightArrowBtn;
        public ScrollRect ScrollRect;
        /// <summary>
        /// Created lazily on the first DomainHandler call and reused on later shows.
        /// </summary>
        private ObjectPoolData objectPool;
        private HMView_FreeModeActivitySelectViewDomain freeModeActivitySelectViewDomain;
        /// <summary>
        /// One reused instance whose info is overwritten on each launch.
        /// </summary>
        private HMView_FreeModeGameView.Domain _domain = new HMView_FreeModeGameView.Domain();

        private bool isShowArrowBtn;
        /// <summary>
        /// Fraction of the content width visible in the viewport. Each arrow click moves the
        /// normalized scroll position by this amount.
        /// </summary>
        private float ratio;
        private float scrollRectEndPos;
        private float curRectPos;
        /// <summary>
        /// The running scroll tween, if any. It is killed before a new one starts so two tweens
        /// never drive the ScrollRect at once.
        /// </summary>
        private TweenerCore<float, float, FloatOptions> tc;

        private const string itemPath =
            "Assets/Resource/RuntimeRes/Common/Prefabs/HMView/FreeModeSelectView/ActivityLevelItem.prefab";

        protected override void OnAwake(object data)
        {
            backBtn.AddListener(OnClickBackBtn);
            goBtn.AddListener(OnClickGoBtn);
            LeftArrowBtn.onClick.AddListener(LeftArrorBtnClick);
            RightArrowBtn.onClick.AddListener(RightArrorBtnClick);
        }

        protected override void OnShow(object data)
        {
            // Cleared so a domain from an earlier show is not reused when data is not a domain.
            // DomainHandler then returns early and the list stays empty.
            freeModeActivitySelectViewDomain = null;
            // The ring stays hidden unless the lesson has at least one section to select.
            selectCycle.gameObject.SetActive(false);
            if (data is HMView_FreeModeActivitySelectViewDomain domain)
                freeModeActivitySelectViewDomain = domain;
            DomainHandler(freeModeActivitySelectViewDomain);
        }

        private void CreatePool()
        {
            if (objectPool == null)
            {
                objectPool = Singleton<ObjectPoolManager>.Instance.TryGetPool("ActivityLevelItem", itemPath, 0f, 10, 20);
            }
        }

        /// <summary>
        /// Index into lessonInfo.sections used by the Go button. It also selects the child of
        /// levelContent, which works because items are added in section order.
        /// </summary>
        private int curIndex;
        private float dur = 0.5f;

        private void DomainHandler(HMView_FreeModeActivitySelectViewDomain domain)
        {
            if (domain == null)
                return;
            var dataManager = Singleton<DataManager>.Instance;
            //单位创建必须使用对象池
            CreatePool();
            title.text = domain.lessonInfo.lessonName;
            desc.text = domain.lessonInfo.lessonDesc;
            int sectionCount = domain.lessonInfo.sections.Count;
            int selectIndex = -1;
            int unFinishedIndex = -1;
            for (int i = 0; i < sectionCount; i++)
            {
                SectionInfo section = domain.lessonInfo.sections[i];
                //item
                GameObject item = objectPool.GetObject();
                item.transform.SetParent(levelContent);
                item.transform.localScale = Vector3.one;
                item.transform.localPosition = Vector3.zero;
                // The item gets its index so its click can report back through OnClickActivity.
                item.GetComponent<ActivityLevelItem>().Init(section, i, OnClickActivity);
                // Takes the first section whose status is below COMPLETED; e.g. sections 0 and 1
                // finished, 2 not, gives 2.
                if (unFinishedIndex < 0 && dataManager.GetSectionStatus(section.sectionId) <
                    LevelStatusEnum.COMPLETED)
                {
                    unFinishedIndex = i;
                }
            }

            // With no unfinished section this falls back to the first section.
            if (unFinishedIndex < 0)
            {
                unFinishedIndex = 0;
            }

            icon.sprite = domain.lessonIcon;
            if (sectionCount > 0)
            {
                int savedSectionIndex = -1;
                if (savedSectionIndex == -1)
                {
                    selectIndex = unFinishedIndex;
                }
                else if (savedSectionIndex >= sectionCount)
                {
                    selectIndex = unFinishedIndex;
                }
                else
                {
                    selectIndex = savedSectionIndex;
                }

                // Keeps the Go button's index in step with where the ring is placed.
                curIndex = selectIndex;
                selectCycle.gameObject.SetActive(true);
                PutSelectCycle(selectIndex);
            }

            // Forces layout so levelContent's width includes the items just added before it is
            // compared with the viewport.
            LayoutRebuilder.ForceRebuildLayoutImmediate(levelContent);

            // Arrows appear only when the content is wider than the viewport.
            isShowArrowBtn = levelContent.rect.width > viewportRt.rect.width;
            if (isShowArrowBtn)
            {
                LeftArrowBtn.gameObject.SetActive(true);
                RightArrowBtn.gameObject.SetActive(true);
            }
            else
            {
                LeftArrowBtn.gameObject.SetActive(false);
                RightArrowBtn.gameObject.SetActive(false);
            }

            // For example, a 800-wide viewport over 2000-wide content gives 0.4, so each arrow
            // click moves 0.4 of the normalized range.
            ratio = viewportRt.rect.width / levelContent.rect.width;
        }

        void OnClickActivity(int index, LevelStatusEnum status)
        {
            Log.Error(index);
            curIndex = index;
            PutSelectCycle(index);
        }

        private void PutSelectCycle(int index)
        {
            // The ring becomes a child of the index-th item. Making it the first sibling draws it
            // behind that item's other children.
            selectCycle.SetParent(levelContent.GetChild(index));
            selectCycle.SetAsFirstSibling();
            selectCycle.localPosition = Vector3.zero;
            selectCycle.localScale = Vector3.one;
        }

        /// <summary>
        /// 开始按钮
        /// </summary>
        private void OnClickGoBtn()
        {
            // Nothing happens when OnShow received no domain.
            if (freeModeActivitySelectViewDomain == null)
                return;
            SectionInfo info = freeModeActivitySelectViewDomain.lessonInfo.sections[curIndex];
            if (info == null)
                return;

            // Stored so HMView_FreeModeSelectView's AnimateInFinish reopens this lesson view when
            // the player comes back.
            Singleton<DataManager>.Instance.FreeModeData.SetCurActivitySelectViewDomain(freeModeActivitySelectViewDomain);
            GetIntoGame(info);
        }

        private void OnClickBackBtn()
        {
            UIManager.Hide<HMView_FreeModeActivitySelectView>();
        }

        /// <summary>
        /// 进入游戏
        /// </summary>
        private void GetIntoGame(SectionInfo info)
        {
            _domain.info = info;
            // The game view is shown on TimelineUILayer first, then both select views and the
            // DefaultLayer are hidden.
            UIManager.Show<HMView_FreeModeGameView, TimelineUILayer>(_domain);
            UIManager.Hide<HMView_FreeModeSelectView>();
            UIManager.Hide<HMView_FreeModeActivitySelectView>();
            UIManager.HideLayer<DefaultLayer>();
        }

        protected override void OnHideOver()
        {
            // The ring is moved back under this view first so it is not returned to the pool along
            // with the item it sits under.
            selectCycle.SetParent(transform);
            levelContent.PutBackPool(objectPool);

            base.OnHideOver();
        }

        private void LeftArrorBtnClick()
        {
            if (tc != null)
            {
                tc.Kill();
                tc = null;
            }

            // Any running tween has already been killed, so clicking at the left edge still stops
            // the scroll.
            if (ScrollRect.horizontalNormalizedPosition <= 0)
            {
                return;
            }

            curRectPos = ScrollRect.horizontalNormalizedPosition;
            // For example, 0.7 minus a ratio of 0.4 targets 0.3, while 0.2 would give -0.2 and is
            // clamped to 0.
            scrollRectEndPos = ScrollRect.horizontalNormalizedPosition - ratio;

            scrollRectEndPos = scrollRectEndPos < 0 ? 0 : scrollRectEndPos;
            // The tween animates curRectPos over dur (0.5 s), and onUpdate copies it into the
            // ScrollRect each step.
            tc = DOTween.To(() => curRectPos, x => curRectPos = x, scrollRectEndPos, dur);
            tc.onUpdate = () => { ScrollRect.horizontalNormalizedPosition = curRectPos; };
            // Cleared on completion so the next click finds no tween to kill.
            tc.onComplete = () => { tc = null; };
        }

        private void RightArrorBtnClick()
        {
            if (tc != null)
            {
                tc.Kill();
                tc = null;
            }

            if (ScrollRect.horizontalNormalizedPosition >= 1)
            {
                return;
            }

            curRectPos = ScrollRect.horizontalNormalizedPosition;
            scrollRectEndPos = ScrollRect.horizontalNormalizedPosition + ratio;

            // For example, 0.8 plus a ratio of 0.4 gives 1.2, which is clamped to 1.
            scrollRectEndPos = scrollRectEndPos > 1 ? 1 : scrollRectEndPos;
            tc = DOTween.To(() => curRectPos, x => curRectPos = x, scrollRectEndPos, dur);
            tc.onUpdate = () => { ScrollRect.horizontalNormalizedPosition = curRectPos; };
            tc.onComplete = () => { tc = null; };
        }

        /// <summary>
        /// 行为记录
        /// </summary>
        protected override void GetTrackInfo(TrackEventActionTypeEnum typeEnum, ref TrackEventInfo info, long lastTime)
        {
            base.GetTrackInfo(typeEnum, ref info, lastTime);
            // Builds detail pairs such as "CourseId=…&UnitId=…&LessonId=…" from the current
            // domain's lesson info.
            string courseId = $"CourseId={freeModeActivitySelectViewDomain.lessonInfo.courseId}";
            string unitId = $"UnitId={freeModeActivitySelectViewDomain.lessonInfo.unit.unitId}";
            string lessonId = $"LessonId={freeModeActivitySelectViewDomain.lessonInfo.lessonId}";
            // The show event gets no leading separator; other events get '&' before the ids.
            if (typeEnum == TrackEventActionTypeEnum.show)
            {
                info.detail += courseId + "&" + unitId + "&" + lessonId;
            }
            else
            {
                info.detail += "&" + courseId + "&" + unitId + "&" + lessonId;
            }
        }

        /// <summary>
        /// Passed as OnShow data. It carries the lesson whose sections are listed and the sprite
        /// shown as its icon.
        /// </summary>
        public class HMView_FreeModeActivitySelectViewDomain
        {
            public LessonInfo lessonInfo;
            public Sprite lessonIcon;
        }
    }
}
