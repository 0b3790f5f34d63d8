/*
 * Runs one rhythm-trainer session. While enabled it listens for six score events and passes
 * evaluation, tick, note-reach and measure-end events to a skill object, which is built when a
 * score switch arrives and also receives pause and resume. The score switch also loads the
 * full-score audio and sets the background theme from the first note. At game end it requests
 * settlement, waits one second, fills the game-end event and, on a full score, fires that event
 * only after the full-score audio finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.UI;
using LightKit.UI;
using UnityEngine;
using VEngine;
using Log = DaldeZo.VelsaTec.Logs.Log;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerGamePlay : HMBaseGamePlay,
        HMEventListener<HMScoreSwitchEvent>,
        HMEventListener<HMOnEvaluationEvent>,
        HMEventListener<HMTickReachEvent>,
        HMEventListener<HMNoteReachEvent>,
        HMEventListener<HMNoteEndEvent>,
        HMEventListener<HMMeasureEndEvent>
    {
        /// <summary>
        /// Set in CreateSkill on each score switch. The evaluation, tick, note-reach and
        /// measure-end handlers, pause, resume, quit and game end all call through it, so it must
        /// exist before those run.
        /// </summary>
        private RhythmTrainerSkillBase rhythmTrainerSkill;

        /// <summary>
        /// One of these two controllers is expected to be set: SetTheme prefers uiNoteCtrl, and
        /// TriggerGameEnd picks its branch by whether rhythmTrainerBothHands is set.
        /// </summary>
        public RhythmTrainerBothHandsUINoteCtrl rhythmTrainerBothHands;
        public RhythmTraineUINoteBaseCtrl uiNoteCtrl;

        [Header(" 如果有多个spawner的情况下默认0为左手 1为右手")] public HMRhythmSpawner[] spawners;
        public RhythmTrainerCountDown rhythmTrainerCountDown;
        public RhythmTrainerMetronome rhythmTrainerMetronome;

        private RhythmSkillTypeEnum curSkillType;

        [SerializeField] private int curIndex = 1;
        private int maxMeasureCount;
        private TeltavikAudioSource fullScoreAudio;

        /// <summary>
        /// Skill types that are forced to rank 1 and score 3 at game end in the single-UI branch,
        /// unless the skill is a rhythm test. Score 3 then passes IsFullScore, so these sessions
        /// always take the full-score path.
        /// </summary>
        private List<RhythmSkillTypeEnum> fullScoreSkills = new List<RhythmSkillTypeEnum>
            { RhythmSkillTypeEnum.Pulsation, RhythmSkillTypeEnum.Echo, RhythmSkillTypeEnum.Reading };

        /// <summary>
        /// Root that GetBackgroundPath joins with the unit tag and the background file name.
        /// </summary>
        private string rhythmBackgroundRootPath = "Assets/Resource/RuntimeRes/Courses/PR";

        private HMView_VideoControllView.Domain videoControllDomain = new HMView_VideoControllView.Domain();

        /// <summary>
        /// Takes the skill type from the section sub-name and gathers the scene references into one
        /// data object for the skill. Only SightReading is mapped to a concrete skill class here.
        /// </summary>
        private async Task CreateSkill()
        {
            curSkillType = GetSkillType(this.activityInfo.section.sectionSubName);

            var data = new RhythmTrainerSkillBase.RhythmTrainerSkillData()
            {
                activityInfo = activityInfo,
                skillType = curSkillType,
                spawners = spawners,
                uiNoteBaseCtrl = uiNoteCtrl,
                countDown = rhythmTrainerCountDown,
                metronome = rhythmTrainerMetronome,
                gamePlay = this
            };

            switch (curSkillType)
            {
                case RhythmSkillTypeEnum.SightReading:
                    rhythmTrainerSkill = new RhythmTrainerSightReadingSkill(data);
                    break;
            }
        }

        /// <summary>
        /// Releases the skill and the full-score audio after the base quit logic has run.
        /// </summary>
        public override void QuitGame()
        {
            base.QuitGame();
            rhythmTrainerSkill.Release();
            ReleaseScoreAudio();
        }

        /// <summary>
        /// Each registration here is matched by an unregistration in OnDisable, so the component
        /// gets no score events while disabled.
        /// </summary>
        protected override void OnEnable()
        {
            EventRegister.HMEventStartListening<HMNoteEndEvent>(this);
            EventRegister.HMEventStartListening<HMMeasureEndEvent>(this);
            EventRegister.HMEventStartListening<HMTickReachEvent>(this);
            EventRegister.HMEventStartListening<HMNoteReachEvent>(this);
            EventRegister.HMEventStartListening<HMOnEvaluationEvent>(this);
            EventRegister.HMEventStartListening<HMScoreSwitchEvent>(this);
        }

        protected override void OnDisable()
        {
            EventRegister.HMEventStopListening<HMNoteEndEvent>(this);
            EventRegister.HMEventStopListening<HMMeasureEndEvent>(this);
            EventRegister.HMEventStopListening<HMTickReachEvent>(this);
            EventRegister.HMEventStopListening<HMNoteReachEvent>(this);
            EventRegister.HMEventStopListening<HMOnEvaluationEvent>(this);
            EventRegister.HMEventStopListening<HMScoreSwitchEvent>(this);
        }

        public void OnHMEvent(HMOnEvaluationEvent eventType)
        {
            rhythmTrainerSkill.OnEvaluation(eventType);
        }

        public void OnHMEvent(HMTickReachEvent eventType)
        {
            rhythmTrainerSkill.OnTickReach(eventType);
        }

        public void OnHMEvent(HMNoteReachEvent eventType)
        {
            // A note's play-audio action names a clip that is played before the skill handles the
            // note.
            if (eventType.NoteInfo.HasAction("播放音频"))
            {
                var audioName = eventType.NoteInfo.GetActionValue("播放音频");
                OnPlayAudio(audioName);
            }

            rhythmTrainerSkill.OnNoteReach(eventType);
        }

        public void OnHMEvent(HMNoteEndEvent eventType)
        {
        }

        public async void OnHMEvent(HMMeasureEndEvent eventType)
        {
            rhythmTrainerSkill.OnMeasureEnd(eventType);
        }

        protected override void OnGamePause()
        {
            base.OnGamePause();
            rhythmTrainerSkill.OnGamePause();
        }

        protected override void OnResumeSpawn()
        {
            base.OnResumeSpawn();
            rhythmTrainerSkill.OnGameResume();
        }

        /// <summary>
        /// CreateSkill runs first because SetTheme, called through ChangeBG, passes the
        /// curSkillType it sets, and OnScoreSwitch needs the skill object.
        /// </summary>
        public async void OnHMEvent(HMScoreSwitchEvent eventType)
        {
            await CreateSkill();

            LoadFullScoreAudio();
            // Only the first part's note list is used, and its first note sets the background.
            var notes = eventType.LoadedScore.Score.Parts[0].NoteList;
            int index = GetVideoNoteIndexByMode();
            var videoNote = notes[index];
            ChangeBG(notes[0]);

            rhythmTrainerSkill.OnScoreSwitch(eventType);
        }

        /// <summary>
        /// The loaded source is kept in fullScoreAudio until ReleaseScoreAudio frees it when the
        /// game quits.
        /// </summary>
        void LoadFullScoreAudio()
        {
            fullScoreAudio =
                AudioManager.Instance.LoadAudio(DataManager.Instance.Path.GetFullScoreAudioPath(), 1f, false, true);
        }

        /// <summary>
        /// The completion callback is set before Play so that it runs when playback finishes. If no
        /// audio was loaded, nothing plays and act is not called.
        /// </summary>
        void PlayFullScoreAudio(System.Action act)
        {
            if (fullScoreAudio != null)
            {
                fullScoreAudio.OnComplete = act;
                fullScoreAudio.Play();
            }
        }

        void ReleaseScoreAudio()
        {
            if (fullScoreAudio != null)
            {
                fullScoreAudio.Release();
            }
        }

        /// <summary>
        /// Unit tag "PR0" maps to the folder "RhythmTest", and other tags are used as they are. For
        /// example, PR0 with bgName "sky" gives
        /// Assets/Resource/RuntimeRes/Courses/PR/RhythmTest/Textures/Background/sky.png.
        /// </summary>
        string GetBackgroundPath(string bgName)
        {
            string unitTag = this.activityInfo.section.lesson.unit.unitTag == "PR0"
                ? "RhythmTest"
                : this.activityInfo.section.lesson.unit.unitTag;
            return rhythmBackgroundRootPath + "/" + unitTag + "/Textures/Background/" + bgName + ".png";
        }

        /// <summary>
        /// Grows by one entry for each background sprite that ChangeBG loads.
        /// </summary>
        private List<Asset> resList = new List<Asset>();

        /// <summary>
        /// A missing action, a blank or whitespace-only value, or a failed load all lead to
        /// SetTheme(null).
        /// </summary>
        void ChangeBG(HMNoteInfo info)
        {
            string value = "";
            if (info.HasAction("切换背景"))
            {
                value = info.GetActionValue("切换背景");
            }

            value = value.Trim();

            Log.Error(value);
            if (string.IsNullOrWhiteSpace(value))
            {
                SetTheme(null);
                return;
            }
            
            var bgPath = GetBackgroundPath(value);
            
            Log.Error(bgPath);

            var loadAr = ResManager.Instance.LoadSpriteAR(bgPath);

            if (loadAr != null)
            {
                resList.Add(loadAr);
                SetTheme(loadAr);
            }
            else
            {
                SetTheme(null);
            }
        }

        /// <summary>
        /// uiNoteCtrl wins when both controllers are set. If neither is set, the theme is not
        /// applied.
        /// </summary>
        private void SetTheme(Asset ar)
        {
            if (uiNoteCtrl != null)
            {
                uiNoteCtrl.SetTheme(curSkillType, ar);
            }
            else if (rhythmTrainerBothHands != null)
            {
                rhythmTrainerBothHands.SetTheme(curSkillType, ar);
            }
        }

        /// <summary>
        /// While a video plays, the menu's life callbacks, the game menu and the menu button are
        /// turned off and the control view is shown. Afterwards they are restored in reverse order.
        /// </summary>
        public async Task PlayVideo(HMNoteInfo info)
        {
            if (info.HasAction("播放视频"))
            {
                string videoName = info.GetActionValue("播放视频");

                var videoPlayer = OnPlayVideo(videoName);

                if (videoPlayer != null)
                {
                    var menuView = UIManager.GetView<HMView_MenuView, TimelineUILayer>() as HMView_MenuView;
                    var gameView = UIManager.GetView<HMView_FreeModeGameView, TimelineUILayer>() as HMView_FreeModeGameView;
                    menuView.UnRegistLifeFunc();
                    gameView.SetMenuStatus(false);
                    menuView.SetMenuBtnStatus(false);
                    videoControllDomain.videoPlayer = videoPlayer;
                    UIManager.Show<HMView_VideoControllView, TimelineUILayer>(videoControllDomain);

                    // The task resumes only when playback stops or the player compares equal to
                    // null, so the menu stays locked for the whole video.
                    await Awaiters.Until(() => videoPlayer == null || !videoPlayer.isPlaying);

                    Log.Error("结束了");

                    // The player is removed and its resource cleared only if it still exists.
                    if (videoPlayer != null)
                    {
                        RemovePlayingVideo(videoPlayer);
                        ClearVideoResource(videoName, videoPlayer);
                    }

                    UIManager.Hide<HMView_VideoControllView, TimelineUILayer>();
                    menuView.RegistLifeFunc();
                    gameView.SetMenuStatus(true);
                    menuView.SetMenuBtnStatus(true);
                }
            }
        }


        /// <summary>
        /// The result indexes the first part's note list in the score-switch handler: Normal gives
        /// 2, Try gives 1, Guide gives 0, and any other mode gives -1.
        /// </summary>
        public int GetVideoNoteIndexByMode()
        {
            var activityMode = (ActivityInfo.ActivityModeEnum)activityInfo.activityMode;
            Log.Error(activityMode);
            switch (activityMode)
            {
                case ActivityInfo.ActivityModeEnum.Normal:
                    return 2;
                case ActivityInfo.ActivityModeEnum.Try:
                    return 1;
                case ActivityInfo.ActivityModeEnum.Guide:
                    return 0;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// The sub-name is split on '|' and the fourth field is parsed as the enum's integer value,
        /// so "a|b|c|5" gives (RhythmSkillTypeEnum)5. A name with fewer than four fields, or a
        /// fourth field that is not an integer, throws.
        /// </summary>
        private RhythmSkillTypeEnum GetSkillType(string skillDesc)
        {
            var split = skillDesc.Split('|');
            return (RhythmSkillTypeEnum)int.Parse(split[3]);
        }

        /// <summary>
        /// Evaluation stops and completion is recorded before settlement is requested. The game
        /// continues in OnSettlementResult when the logger calls back.
        /// </summary>
        public void DoGameEnd(bool finished = true)
        {
            UIManager.Hide<HMView_MenuView, TimelineUILayer>();
            Singleton<HMRhythmEvaluator>.Instance.StopAllEvalutor();
            Singleton<HMGameLogger>.Instance.SetComplete(finished);
            Singleton<HMGameLogger>.Instance.DoSettlement(OnSettlementResult);
        }

        private void OnSettlementResult(Net.NetRet<ActivitySettlementInfo> result)
        {
            if (result.Success())
            {
                SetSettlementInfo(result.data);
            }
            else
            {
                // The settlement event is shared by all games, so a failed settlement clears an
                // earlier game's result rather than showing it.
                SetSettlementInfo(null);
            }
            // Game end runs whatever the settlement's result.
            StartCoroutine(TriggerGameEnd());
        }

        /// <summary>
        /// The one-second delay comes before the game-end event is built. viewType is passed to
        /// GetSettlementViewName, which only logs it.
        /// </summary>
        protected override IEnumerator TriggerGameEnd()
        {
            yield return new WaitForSeconds(1);
            gameEndEvent.ActivityInfo = activityInfo;
            var viewType = rhythmTrainerSkill.GetRhythmTrainerSettlementType();
            if (settlementEvent.SettlementInfo != null)
            {
                //防止没有settlement的情况
                settlementEvent.SettlementInfo.ActivityInfo = activityInfo;
            }

            gameEndEvent.SettlementInfo = settlementEvent.SettlementInfo;

            gameEndEvent.finalSettlementViewName = GetSettlementViewName(viewType);

            //如果是双手的ui   普通ui走else
            if (rhythmTrainerBothHands != null)
            {
                // On a full score the game-end event fires from the audio's completion callback,
                // so it waits for the audio to finish while the completion animation plays
                // alongside it.
                if (IsFullScore(settlementEvent))
                {
                    PlayFullScoreAudio((() =>
                    {
                        HMEventManager.TriggerEvent(gameEndEvent);
                        Debug.Log("GameEnd");
                    }));
                    rhythmTrainerBothHands.PlayCompleteAnim(null);
                }
                else
                {
                    HMEventManager.TriggerEvent(gameEndEvent);
                    Debug.Log("GameEnd");
                }
            }
            else
            {
                Log.Error($"{curSkillType}");

                // For example, an Echo session that is not a rhythm test gets score 3 here, so the
                // IsFullScore check below takes the full-score branch.
                if (fullScoreSkills.Contains(curSkillType) && !rhythmTrainerSkill.IsRhythmTest())
                {
                    gameEndEvent.SettlementInfo.rank = 1;
                    gameEndEvent.SettlementInfo.score = 3;
                }

                if (IsFullScore(settlementEvent))
                {
                    PlayFullScoreAudio((() =>
                    {
                        HMEventManager.TriggerEvent(gameEndEvent);
                        Debug.Log("GameEnd");
                    }));
                    uiNoteCtrl.PlayCompleteAnim(null);
                }
                else
                {
                    HMEventManager.TriggerEvent(gameEndEvent);
                    Debug.Log("GameEnd");
                }
            }
        }

        /// <summary>
        /// A missing settlement info counts as not full, and any score of 3 or more counts as full.
        /// </summary>
        bool IsFullScore(HMSettlementEvent settlement)
        {
            return settlement.SettlementInfo != null && settlement.SettlementInfo.score >= 3f;
        }

        /// <summary>
        /// Returns the same final settlement view name for every viewType.
        /// </summary>
        private string GetSettlementViewName(RhythmTrainerSkillBase.RhythmTrainerSettlementViewEnum viewType)
        {
            Log.Error(viewType);

            return "HMView_FinalSettlementView";
        }
    }
}
