/*
 * Runs a free-mode section. LoadTimeline indexes the section's activities by mode, stamps the
 * first activity's game enum onto every HMA clip, preloads assets, then plays the timeline chosen
 * by the stored mode. Each mode maps to one timeline by GameObject name. currentMode is the shared
 * state that decides which timeline plays, which ActivityInfo a started game uses and whether
 * settlement shows. PlayNextByMode switches modes later, and OnHMEvent handles the end of a game.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.UI;
using LightKit.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


namespace DaldeZo.VelsaTec.Timeline
{
    public class FreeModeTimelineController : TimelineController
    {
        /// <summary>
        /// Filled by LoadTimeline and read by every mode-based lookup; a mode absent from the
        /// section makes GetActivityInfoByMode throw KeyNotFoundException.
        /// </summary>
        private Dictionary<ActivityInfo.ActivityModeEnum, ActivityInfo> sectionDic =
            new Dictionary<ActivityInfo.ActivityModeEnum, ActivityInfo>();

        private ActivityInfo.ActivityModeEnum[] activityModeEnum = new[]
        {
            ActivityInfo.ActivityModeEnum.Guide, ActivityInfo.ActivityModeEnum.Try,
            ActivityInfo.ActivityModeEnum.Normal
        };

        private const string tryItName = "TryIt";
        private const string normalName = "OfficalPlay";
        private const string guideName = "Example";

        private ActivityInfo.ActivityModeEnum currentMode;

        public override void PlayNextByMode(ActivityInfo.ActivityModeEnum mode)
        {
            // The old game is quit before Play so it does not outlive the switch. currentMode is
            // set first because settlement and OpenHMA read it once the new timeline runs.
            Singleton<HMGameManager>.Instance.QuitCurrent();
            currentMode = mode;
            Play(GetIndexByMode(mode));
        }

        private int GetIndexByMode(ActivityInfo.ActivityModeEnum mode)
        {
            // Stays -1 only for modes other than Normal, Guide and Try; a listed mode whose name
            // is not found gets 0 from GetIndexInTimelines, which is the first timeline.
            int index = -1;
            switch (mode)
            {
                case ActivityInfo.ActivityModeEnum.Normal:
                    index = GetIndexInTimelines(normalName);
                    break;
                case ActivityInfo.ActivityModeEnum.Guide:
                    index = GetIndexInTimelines(guideName);
                    break;
                case ActivityInfo.ActivityModeEnum.Try:
                    index = GetIndexInTimelines(tryItName);
                    break;
            }

            return index;
        }


        //根据name获取index
        private int GetIndexInTimelines(string timelineName)
        {
            int count = Timelines.Count;
            for (int i = 0; i < count; i++)
            {
                if (Timelines[i].gameObject.name == timelineName)
                {
                    return i;
                }
            }

            // When no GameObject is named timelineName, this falls back to the first timeline
            // instead of signalling a miss.
            return 0;
        }

        protected override bool IsShowSettlementView(SectionInfo info)
        {
            // The lookup runs before the mode test, so currentMode must be a key of sectionDic
            // even when it is not Normal; the info argument is not used.
            ActivityInfo activityInfo = GetActivityInfoByMode(currentMode);
            return (currentMode == ActivityInfo.ActivityModeEnum.Normal) && (activityInfo.needSettlement == 1);
        }



        public override async Task LoadTimeline(SectionInfo info)
        {

            sectionDic.Clear();
            sectionInfo = info;

            int count = sectionInfo.activities.Count;
            for (int i = 0; i < count; i++)
            {
                var item = sectionInfo.activities[i];
                // Dictionary.Add throws if two activities share an activityMode, so each mode may
                // appear only once per section.
                sectionDic.Add((ActivityInfo.ActivityModeEnum)item.activityMode, item); //activityMode 和ActivityModeEnum是对应
            }
            CloseTimelinesPlayOnAwake();
            SetHMAEnum(info);

            // Parsing, video preload and HMA preload finish one after another before the mode is
            // read and Play starts, so playback begins only after all three complete.
            await ActivityInfoDictionaryParse(info);
            await PreloadVideo();
            await PreloadHMA();
            currentMode = Singleton<DataManager>.Instance.FreeModeData.GetMode();
            var currentIndex = GetIndexByMode(currentMode);
            Debug.LogError(currentIndex);
            Play(currentIndex);
            UIManager.Hide<HMView_HakLoading>();
        }

        private ActivityInfo.ActivityModeEnum GetFirstTimeMode(SectionInfo info)
        {
            int count = activityModeEnum.Length;
            for (int i = 0; i < count; i++)
            {
                var mode = activityModeEnum[i];
                if ((sectionDic.TryGetValue(mode, out _)))
                {
                    return mode;
                }
            }

            return ActivityInfo.ActivityModeEnum.None;
        }


        protected override async Task ActivityInfoDictionaryParse(SectionInfo info)
        {
            // Only the first activity is keyed, by its activityName. OpenHMA looks up the clip's
            // game enum string in this dictionary. SetHMAEnum parses this same activityName into
            // every clip's gameEnum, which ties the two names together.
            await Task.Run(() =>
            {
                activityInfoDic = new ActivityInfoDictionary();
                int count = info.activities.Count;
                if (count > 0)
                {
                    var activityInfo = info.activities[0];
                    activityInfoDic.Add(activityInfo.activityName, activityInfo);
                }
            });
        }


        private void SetHMAEnum(SectionInfo info)
        {
            if (info.activities.Count <= 0)
            {
                Debug.LogError("activity的数量为0");
                return;
            }

            // Every HMA clip on every timeline gets the first activity's game, whatever mode that
            // timeline serves.
            var name = info.activities[0].activityName;

            foreach (var timeline in Timelines)
            {
                if (timeline.playableAsset == null)
                    continue;
                var outputs = timeline.playableAsset.outputs;
                foreach (var output in outputs)
                {
                    if (output.sourceObject is TrackAsset track)
                    {
                        // 遍历所有 Clip
                        foreach (var clip in track.GetClips()) {
                            if (clip.asset is HMAScriptPlayableAsset hmaAsset) {
                                // 访问或修改 HMAPlayableAsset 的属性
                                hmaAsset.gameEnum = (HMGameEnum)Enum.Parse(typeof(HMGameEnum), name);
                                Debug.LogError(hmaAsset.gameEnum.FastEnumToString());
                            }
                        }
                    }
                }
            }
        }

        public override void OpenHMA(string hmaName, float delayTime)
        {
            // While the timeline manager is paused, HMA clips cannot start games.
            if (Singleton<TimelineManager>.Instance.isPause)
            {
                return;
            }
            if (activityInfoDic != null && activityInfoDic.TryGetValue(hmaName, out var info))
            {
                // The dictionary hit only confirms the name; the game starts with the ActivityInfo
                // of currentMode, not with the matched entry.
                ActivityInfo activityInfo = GetActivityInfoByMode(currentMode);
                Singleton<HMGameManager>.Instance.Start(activityInfo, delayTime, true);
                isGameInProgress = true;
            }
        }

        protected override void OnStepComplete(PlayableDirector play)
        {
            print($"当前完成了 {play.duration}  ||  {play.time}");
            if (Singleton<TimelineManager>.Instance.isPause)
            {
                return;
            }
        }

        private ActivityInfo GetActivityInfoByMode(ActivityInfo.ActivityModeEnum mode)
        {
            return sectionDic[mode];
        }

        public override void OnHMEvent(HMGameEndEvent eventType)
        {
            Debug.LogError("GameOver");
            // Marks the timeline as playing again and clears the in-progress flag that OpenHMA
            // set, before the game is quit.
            beforeState = PlayState.Playing;
            isGameInProgress = false;
            Singleton<HMGameManager>.Instance.Quit();
            if (eventType.ActivityInfo.needFinalSettlement == 1)
            {
                string view = "";
                if (string.IsNullOrWhiteSpace(eventType.finalSettlementViewName))
                {
                    view = "HMView_FinalSettlementView";
                }
                else
                {
                    view = eventType.finalSettlementViewName;
                }
                UIManager.Show<TimelineUILayer>(view, eventType.SettlementInfo);
                // Because the name is cleared on the event object, a later event that reuses it
                // without a name gets the default view.
                eventType.finalSettlementViewName = "";
            }
        }
    }
}
