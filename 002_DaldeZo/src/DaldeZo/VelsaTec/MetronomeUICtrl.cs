/*
 * Drives the metronome screen. Init connects the buttons, selectors and drag pointers to a
 * MetronomeGamePlay instance. It then restores the saved BPM, timbre, theme and pause state from
 * DataManager.MetronomeData and starts the decorative Spine animations. Later user changes pass
 * through setters such as SetBpm, SetBeat and SetRhythmType into MetronomeGamePlay, and changes to
 * BPM, theme, timbre and pause state are saved to MetronomeData. Themes are pages of a PageView,
 * and pages from index 2 up are gated on login and preferences. Release undoes Init's listeners,
 * timers and playback, and theme views and app pauses are sent as track events carrying the time
 * spent on each page.
 */
using System;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.MusicKit;
using Spine.Unity;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Toast;
using LightKit;
using LightKit.UI;
using DaldeZo.VelsaTec.UI;
namespace DaldeZo.VelsaTec
{
    public class MetronomeUICtrl : MonoBehaviour
    {
        /// <summary>
        /// Highest theme page index. Both the right-arrow clamp and the arrow visibility checks
        /// compare against it.
        /// </summary>
        private int MaxThemeIndex = 3;
        /// <summary>
        /// BPM values strictly above this stop the yo-yo sway animations and trigger the speed tip.
        /// For example, 208 keeps the sway running and 209 stops it.
        /// </summary>
        private int YoyoStopBpm = 208;
        /// <summary>
        /// Besides storing the flag, the setter swaps the pause button sprite. Pausing marks the
        /// HMGameLogger session complete and saves it, and resuming hands activityInfo back to the
        /// logger. Persisting the flag is left to the callers.
        /// </summary>
        public bool IsPause
        {
            get => isPause;
            set
            {
                isPause = value;
                if (isPause)
                {
                    (PauseBtn.targetGraphic as Image).sprite = PauseSprites[0];
                    Singleton<HMGameLogger>.Instance.SetComplete(true);
                    Singleton<HMGameLogger>.Instance.Save();
                }
                else
                {
                    (PauseBtn.targetGraphic as Image).sprite = PauseSprites[1];
                    Singleton<HMGameLogger>.Instance.SetActivityInfo(activityInfo);
                }
            }
        }
        /// <summary>
        /// Mirrors the last BPM passed to SetBpmText, which also persists it. CheckIsPause and the
        /// sway initialisation read it.
        /// </summary>
        public int CurBpm { get; set; }
        /// <summary>
        /// The range is fixed to 30–280 in Init and passed to every drag pointer.
        /// </summary>
        public float mMaxBpm { get; private set; }
        public float mMinBpm { get; private set; }
        /// <summary>
        /// Activity descriptor handed to HMGameLogger whenever the metronome resumes.
        /// </summary>
        ActivityInfo activityInfo = new ActivityInfo();
        /// <summary>
        /// Sets the activity fields and starts the first page-duration clock. LastThemeIndex = -1
        /// marks that no theme page has been reported yet, so the first SetThemeIndex sends no
        /// duration.
        /// </summary>
        private void Awake()
        {
            // 打点
            activityInfo.activityId = 1601010101;
            activityInfo.activityMode = (int)ActivityInfo.ActivityModeEnum.Normal;
            openTime = TimeHelper.GetCurUnixTimeMS();
            LastThemeIndex = -1;
        }
        /// <summary>
        /// After the first successful Init, re-enabling the object moves the PageView back to the
        /// current theme. Before that it does nothing.
        /// </summary>
        private void OnEnable()
        {
            if (isInit)
                PageView.SetIndexMove(ThemeIndex);
        }
        /// <summary>
        /// Going to the background closes the logger session and reports the time spent on the
        /// current theme with paused=1, then restarts the timer. Returning restarts the timer, and
        /// it only resumes logging when the metronome itself is not paused.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                Singleton<HMGameLogger>.Instance.SetComplete(true);
                Singleton<HMGameLogger>.Instance.Save();
                // Example: 4200 ms spent on theme 1 gives "&pageDuration1=4200", sent as
                // "index=1&paused=1&pageDuration1=4200".
                string durationParam = string.Format("&pageDuration{0}={1}", ThemeIndex, TimeHelper.GetCurUnixTimeMS() - openTime);
                SendTrackEvent("Metronome_Theme", string.Format("index={0}&paused=1{1}", ThemeIndex, durationParam));
                openTime = TimeHelper.GetCurUnixTimeMS();
            }
            else
            {
                openTime = TimeHelper.GetCurUnixTimeMS();
                if (!IsPause)
                    Singleton<HMGameLogger>.Instance.SetActivityInfo(activityInfo);
            }
        }
        private string moveAnimName = "Move";
        private string notMoveAnimName = "Idle";

        [Header("需要晃动的Spine")]
        public SkeletonGraphic[] firstSwaySpines;
        public float firstDelayTime = 8;
        public SkeletonGraphic[] secondSwaySpines;
        public float secondDelayTime = 10;
        public SkeletonGraphic[] thirdSwaySpines;
        public float thirdDelayTime = 15;
        /// <summary>
        /// Ids returned by TimingManager for the three sway timers, kept so StopSwaySpines can
        /// delete exactly these tasks.
        /// </summary>
        private int firstTaskId, secondTaskId, thirdTaskId;
        public GameObject HakLoadingGo;
        public PageView PageView;
        public RectTransform CanvasRt;
        public RectTransform PageContent;
        [Header("0 pink  1 blue  3Christmas ")]
        public RectTransform[] ThemeRects;
        private int ThemeIndex;
        /// <summary>
        /// Previous page index for tracking. It is -1 until the first page change.
        /// </summary>
        private int LastThemeIndex;
        private int MinThemeIndex = 0;

        public Button RButton;
        public Button LButton;
        public TextMeshProUGUI BeatTheNumber;
        public TextMeshProUGUI BeatTheTitle;
        public Button BtnBpmSeclect;

        public Button BeatBtn;
        public TextMeshProUGUI BeatHigh;
        public TextMeshProUGUI BeatLow;
        public GameObject BeatBtnHeartGo;
        public GameObject BeatBtnIconGo;

        public Button RhythmTypeBtn;
        public Image RhythmTypeBtnImg;
        public GameObject RhythmTypeBtnHeartGo;
        public GameObject RhythmTypeBtnIconGo;

        public Button ChangeMetronomeAudioBtn;
        public Image ChangeMetronomeAudioBtnIcon;

        [Header("Pointer")]
        public MetronomeDragPointerBase[] MetronomeDragPointers;

        public Button PauseBtn;
        public Sprite[] PauseSprites;
        public BpmSeclect BpmSeclect;
        public BeatSeclect BeatSeclect;
        public RhythmTypeSeclect RhythmTypeSeclect;
        private bool isPause = false;

        /// <summary>
        /// Asynchronous, so the UI can be touched before it finishes. isIniting is true for the
        /// whole run: SetMetronomeState ignores calls and SetBpmText shows no speed tip. isInit
        /// turns true only at the end, which enables OnEnable's page move.
        /// </summary>
        public async void Init()
        {
            isInit = false;
            isIniting = true;

            // The broadcast drives the strong/weak spine on every beat. It must be removed in
            // Release, or this handler stays registered.
            Singleton<EventCenter>.Instance.AddListener<BroadMetronomeData>(EventCenter.EventType.BroadMetronomeData, MetronomeStrongCutWeakSpineSwitch);
            MetrnomeCycleBtnChangeColor.Init(ChangePlayStrongStatus);
            HakLoadingGo.SetActive(true);
            dataManager = Singleton<DataManager>.Instance;
            metronomeGamePlay = new MetronomeGamePlay();

            // InitTheme reads CanvasRt.rect.width to size the pages, and it runs only after these
            // two frames have passed.
            await Awaiters.NextFrame;
            await Awaiters.NextFrame;
            InitTheme();

            // The audio data must be loaded before the timbre, BPM and beat/rhythm lookups below
            // use metronomeGamePlay.
            await metronomeGamePlay.Init(Singleton<ConfigManager>.Instance.Config.MetronomeAudioData);
            metronomeGamePlay.ChangePlayStrongStatus(MetrnomeCycleBtnChangeColor.IsOn);

            // The saved timbre id goes through ChangeMetronomeAudio, which wraps an id at or
            // beyond the configured count to 0.
            audioIndex = dataManager.MetronomeData.TimbreId;
            ChangeMetronomeAudio(audioIndex);

            mMaxBpm = 280;
            mMinBpm = 30;
            CurBpm = (int)mMinBpm;

            BeatTheNumber.text = CurBpm.ToString();
            for (int i = 0; i < MetronomeDragPointers.Length; i++)
            {
                MetronomeDragPointers[i].Init(mMaxBpm, mMinBpm);
            }
            RButton.onClick.AddListener(RButtonClick);
            LButton.onClick.AddListener(LButtonClick);

            PauseBtn.onClick.AddListener(PauseBtnClick);

            BpmSeclect.Init();
            BtnBpmSeclect.onClick.AddListener(BtnBpmSeclectClick);

            Dictionary<int, List<int>> beatTempoDic = metronomeGamePlay.GetBeatTempoDic();
            BeatSeclect.Init(beatTempoDic, this);
            BeatBtn.onClick.AddListener(BeatBtnClick);

            List<MetronomeGamePlay.RhythmTypeData> rhythmTypeData;
            // In heart-beat mode the rhythm list is built for a fixed 4. Otherwise it uses the low
            // part (y) of the beat currently chosen in BeatSeclect.
            if (dataManager.MetronomeData.BeatIsHert)
            {
                rhythmTypeData = metronomeGamePlay.GetRhythmTypeDataByTempo(4);
            }
            else
            {
                rhythmTypeData = metronomeGamePlay.GetRhythmTypeDataByTempo(BeatSeclect.GetCurBeat().y);
            }
            RhythmTypeSeclect.Init(rhythmTypeData, this);
            RhythmTypeBtn.onClick.AddListener(RhythmTypeBtnClick);
            ChangeMetronomeAudioBtn.onClick.AddListener(ChangeMetronomeAudioBtnClick);
            // Applied after the selectors are ready because SetBpmText updates labels, pointers
            // and the sway. Because isIniting is still true, a saved BPM above 208 stops the sway
            // without showing the tip.
            SetBpm(dataManager.MetronomeData.Bpm);
            MetronomeYoYoSwayInit();

            HakLoadingGo.SetActive(false);

            // The setter updates the sprite and the logger, but playback is stopped explicitly
            // here only for a saved paused state.
            IsPause = dataManager.MetronomeData.IsPause;
            if (IsPause)
            {
                metronomeGamePlay.Stop();
                MetronomeYoYoSwayStop();
            }

            isIniting = false;
            isInit = true;
            StartSwaySpines();
        }
        private void StartSwaySpines()
        {
            StartSwaySpines(firstSwaySpines, firstDelayTime, ref firstTaskId);
            StartSwaySpines(secondSwaySpines, secondDelayTime, ref secondTaskId);
            StartSwaySpines(thirdSwaySpines, thirdDelayTime, ref thirdTaskId);
        }
        /// <summary>
        /// Plays the Move animation once on every spine right away. It then registers a
        /// TimingManager task that plays it again after delayTime seconds, and stores the task id
        /// through ref so the matching Stop call can delete it.
        /// </summary>
        private void StartSwaySpines(SkeletonGraphic[] spines, float delayTime, ref int taskId)
        {
            for (int i = 0, length = spines.Length; i < length; i++)
            {
                spines[i].AnimationState.SetAnimation(0, moveAnimName, false);
            }
            taskId = Singleton<TimingManager>.Instance.AddTimerTask(() =>
            {
                for (int i = 0, length = spines.Length; i < length; i++)
                {
                    spines[i].AnimationState.SetAnimation(0, moveAnimName, false);
                }
            }, delayTime, 0, TimerUnit.Second);
        }
        /// <summary>
        /// Deletes the timer task, then switches the spines to Idle unless needChangeAnim is false.
        /// </summary>
        private void StopSwaySpines(SkeletonGraphic[] spines, int taskId, bool needChangeAnim = true)
        {
            Singleton<TimingManager>.Instance.DeleteTimerTask(taskId);
            if (needChangeAnim)
            {
                for (int i = 0, length = spines.Length; i < length; i++)
                {
                    spines[i].AnimationState.SetAnimation(0, notMoveAnimName, false);
                }
            }
        }
        private void StopSwaySpines()
        {
            StopSwaySpines(firstSwaySpines, firstTaskId);
            StopSwaySpines(secondSwaySpines, secondTaskId);
            // The third group's timer is removed, but its spines are left on their current
            // animation.
            StopSwaySpines(thirdSwaySpines, thirdTaskId, false);
        }
        /// <summary>
        /// Tears down what Init set up: the event listener, timers, playback, selectors, button
        /// listeners and the sway. audioIndex goes back to 0 so the next Init starts from the saved
        /// TimbreId.
        /// </summary>
        public void Release()
        {
            Singleton<EventCenter>.Instance.RemoveListener<BroadMetronomeData>(EventCenter.EventType.BroadMetronomeData, MetronomeStrongCutWeakSpineSwitch);
            StopSwaySpines();
            audioIndex = 0;
            metronomeGamePlay.Stop();

            BeatSeclect.Release();
            RhythmTypeSeclect.Release();
            metronomeGamePlay.Release();

            RButton.onClick.RemoveAllListeners();
            LButton.onClick.RemoveAllListeners();
            PauseBtn.onClick.RemoveAllListeners();
            BtnBpmSeclect.onClick.RemoveAllListeners();
            BeatBtn.onClick.RemoveAllListeners();
            RhythmTypeBtn.onClick.RemoveAllListeners();
            ChangeMetronomeAudioBtn.onClick.RemoveAllListeners();
            MetrnomeCycleBtnChangeColor.Release();
            MetronomeYoYoSwayStop();
        }
        private void LButtonClick()
        {
            ThemeIndex -= 1;
            // Clamps at MinThemeIndex. For example, clicking at theme 0 keeps 0 and hides the left
            // arrow.
            ThemeIndex = ThemeIndex <= MinThemeIndex ? MinThemeIndex : ThemeIndex;
            dataManager.MetronomeData.ThemeIndex = ThemeIndex;
            dataManager.SaveMetronomeData();
            PageView.SetIndexMove(ThemeIndex);
            if (ThemeIndex <= MinThemeIndex)
            {
                LButton.gameObject.SetActive(false);
                RButton.gameObject.SetActive(true);
            }
            else
            {
                LButton.gameObject.SetActive(true);
                RButton.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Steps one theme right, clamped to MaxThemeIndex, then applies the same gates as
        /// CheckIsAllowMove.
        /// </summary>
        private void RButtonClick()
        {
            ThemeIndex += 1;
            ThemeIndex = ThemeIndex >= MaxThemeIndex ? MaxThemeIndex : ThemeIndex;
            // A guest moving from 1 to 2 or from 2 to 3 is sent back to theme 1 and shown the
            // login view. Because the index is then 1, the preference check below no longer
            // applies.
            if (ThemeIndex >= 2 && CheckUserIsGUEST())
            {
                Toast.Toast.Show("该主题要登录才能使用哦!");
                ThemeIndex = 1;
                lvd.ViewTypeName = GetType().Name;
                UIManager.Show<HMView_Login>(lvd);
            }
            // A logged-in user without preferences moving from 2 to 3 is put back to 2 and shown
            // the preference view.
            if (ThemeIndex >= 3 && !CheckIsSetPreference())
            {
                Toast.Toast.Show("该主题需要设置偏好才能使用哦!");
                UIManager.Show<HMView_UserPreference>(new HMView_UserPreference.Domain { FormViewTypeName = GetType().Name });
                ThemeIndex = 2;
            }
            dataManager.MetronomeData.ThemeIndex = ThemeIndex;
            dataManager.SaveMetronomeData();
            PageView.SetIndexMove(ThemeIndex);
            // The arrows are recomputed from the final index, after any gate has lowered it.
            if (ThemeIndex >= MaxThemeIndex)
            {
                LButton.gameObject.SetActive(true);
                RButton.gameObject.SetActive(false);
            }
            else
            {
                LButton.gameObject.SetActive(true);
                RButton.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Jumps straight to the first theme and persists it. The arrow buttons are left as they
        /// are.
        /// </summary>
        public void GoToZeroTheme()
        {
            ThemeIndex = 0;
            dataManager.MetronomeData.ThemeIndex = ThemeIndex;
            dataManager.SaveMetronomeData();
            PageView.SetIndexMove(ThemeIndex);
        }
        public void OnThemeIndexChange()
        {
            PageView.SetIndexMove(dataManager.MetronomeData.ThemeIndex);
        }
        private void BtnBpmSeclectClick()
        {
            BpmSeclect.Show(CurBpm, GetBPMName(), ThemeIndex);
        }
        /// <summary>
        /// SetBpmText persists the value and updates gameplay, while the loop keeps every drag
        /// pointer in sync with it.
        /// </summary>
        public void SetBpm(int bpm)
        {
            SetBpmText(bpm);
            for (int i = 0; i < MetronomeDragPointers.Length; i++)
            {
                MetronomeDragPointers[i].SetBpm(bpm);
            }
        }
        /// <summary>
        /// Toggles the pause flag, persists it, then starts or stops playback through CheckIsPause.
        /// </summary>
        private void PauseBtnClick()
        {
            IsPause = !IsPause;
            dataManager.MetronomeData.IsPause = IsPause;
            dataManager.SaveMetronomeData();
            CheckIsPause();
        }
        /// <summary>
        /// External pause control. It is ignored while Init is running so that the restored state
        /// is not overwritten.
        /// </summary>
        public void SetMetronomeState(bool isPause)
        {
            if (isIniting)
                return;

            IsPause = isPause;
            dataManager.MetronomeData.IsPause = IsPause;
            dataManager.SaveMetronomeData();
            CheckIsPause();
        }
        /// <summary>
        /// Applies IsPause to playback. When running, the sway restarts only at or below
        /// YoyoStopBpm before MetronomeGamePlay.Begin is called.
        /// </summary>
        private void CheckIsPause()
        {
            if (IsPause)
            {
                metronomeGamePlay.Stop();
                MetronomeYoYoSwayStop();
            }
            else
            {
                if (CurBpm > YoyoStopBpm)
                    MetronomeYoYoSwayStop();
                else
                    MetronomeYoYoSwayInit();
                metronomeGamePlay.Begin();
            }
        }
        /// <summary>
        /// Single path for BPM changes. It updates gameplay and both labels, chooses sway or speed
        /// tip by YoyoStopBpm, and persists the value.
        /// </summary>
        private void SetBpmText(int bpm)
        {
            CurBpm = bpm;
            metronomeGamePlay.SetBPM(bpm);
            BeatTheNumber.text = bpm.ToString();
            BeatTheTitle.text = GetBPMName();
            // The tip appears only when the metronome is running and Init has finished. During
            // Init, or while paused, the sway is simply stopped.
            if (bpm > YoyoStopBpm)
            {
                if (!isIniting)
                {
                    MetronomeYoYoSwayStop();
                    if (!IsPause)
                    {
                        hMView_MetronomeTipDomain.ContentText = "你的速度太快了，我先休息一会儿，你也可以换一个节奏型试试哟~~~";
                        hMView_MetronomeTipDomain.ThemeIndex = ThemeIndex;
                        UIManager.Show<HMView_MetronomeTip>(hMView_MetronomeTipDomain);
                    }
                }
            }
            else
                MetronomeYoYoSwayInit();
            dataManager.MetronomeData.Bpm = CurBpm;
            dataManager.SaveMetronomeData();
            // When paused, the paused state is applied again so that playback and sway stay
            // stopped after the new BPM.
            if (IsPause)
                CheckIsPause();
        }
        /// <summary>
        /// Lays the theme pages side by side, each as wide as the canvas, then opens the saved
        /// page.
        /// </summary>
        private void InitTheme()
        {
            for (int i = 0; i < ThemeRects.Length; i++)
            {
                ThemeRects[i].sizeDelta = new Vector2(CanvasRt.rect.width, ThemeRects[i].sizeDelta.y);
            }
            // Example: a canvas 1080 wide with 4 pages gives content 4320 wide, and the page
            // centres sit at x = 540, 1620, 2700 and 3780.
            PageContent.sizeDelta = new Vector2(ThemeRects[0].sizeDelta.x * ThemeRects.Length, PageContent.sizeDelta.y);

            for (int j = 0; j < ThemeRects.Length; j++)
            {
                ThemeRects[j].anchoredPosition = new Vector2((ThemeRects[j].rect.width / 2) + (ThemeRects[j].rect.width * j), ThemeRects[j].anchoredPosition.y);
            }
            PageView.Init();
            // PageView reports page changes through SetThemeIndex and asks CheckIsAllowMove before
            // a move.
            PageView.OnPageChanged = SetThemeIndex;
            PageView.CheckIsAllowMove = CheckIsAllowMove;

            ThemeIndex = dataManager.MetronomeData.ThemeIndex;
            PageView.pageTo(ThemeIndex);
        }
        /// <summary>
        /// Callback for a PageView page change. It persists the index, updates the arrows, and
        /// sends a tracking event with the time spent on the previous page.
        /// </summary>
        private void SetThemeIndex(int index)
        {
            ThemeIndex = index;
            dataManager.MetronomeData.ThemeIndex = ThemeIndex;
            dataManager.SaveMetronomeData();
            if (ThemeIndex <= MinThemeIndex)
            {
                LButton.gameObject.SetActive(false);
                RButton.gameObject.SetActive(true);
            }
            else if (ThemeIndex >= MaxThemeIndex)
            {
                LButton.gameObject.SetActive(true);
                RButton.gameObject.SetActive(false);
            }
            else
            {
                LButton.gameObject.SetActive(true);
                RButton.gameObject.SetActive(true);
            }
            // Example: going from page 0 to 1 after 5000 ms sends
            // "index=1&lastIndex=0&pageDuration0=5000". The first call sends "lastIndex=-1" with
            // no duration.
            string durationParam = LastThemeIndex < 0 ? "" : string.Format("&pageDuration{0}={1}", LastThemeIndex, TimeHelper.GetCurUnixTimeMS() - openTime);
            SendTrackEvent("Metronome_Theme", string.Format("index={0}&lastIndex={1}{2}", index, LastThemeIndex, durationParam));
            openTime = TimeHelper.GetCurUnixTimeMS();
            LastThemeIndex = index;
        }
        /// <summary>
        /// Returns -1 when the move is allowed. A guest targeting index 2 or above gets 1 along
        /// with the login view. A user without preferences targeting 3 gets 2 along with the
        /// preference view. These match the fallback indices that RButtonClick assigns.
        /// </summary>
        private int CheckIsAllowMove(int index)
        {
            if (index >= 2 && CheckUserIsGUEST())
            {
                Toast.Toast.Show("该主题要登录才能使用哦!");
                lvd.ViewTypeName = GetType().Name;
                UIManager.Show<HMView_Login>(lvd);
                return 1;
            }
            else if (index >= 3 && !CheckIsSetPreference())
            {
                Toast.Toast.Show("该主题需要设置偏好才能使用哦!");
                UIManager.Show<HMView_UserPreference>(new HMView_UserPreference.Domain { FormViewTypeName = GetType().Name });
                return 2;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Sends hi and low to gameplay and reloads the rhythm choices for the new low value. The
        /// beat button then shows its icon instead of the heart.
        /// </summary>
        public void SetBeat(int hi, int low)
        {
            BeatHigh.text = hi.ToString();
            BeatLow.text = low.ToString();

            metronomeGamePlay.SetHI(hi);
            metronomeGamePlay.SetLow(low);
            var rhythmData = metronomeGamePlay.GetRhythmTypeDataByTempo(low);
            RhythmTypeSeclect.Reset(rhythmData);
            BeatBtnIconGo.SetActive(true);
            BeatBtnHeartGo.SetActive(false);
        }
        /// <summary>
        /// Heart mode is the 1/4 beat with rhythm choices for 4, and the beat button shows the
        /// heart.
        /// </summary>
        public void SetHertBeat()
        {
            SetBeat(1, 4);
            var rhythmData = metronomeGamePlay.GetRhythmTypeDataByTempo(4);
            RhythmTypeSeclect.Reset(rhythmData);
            BeatBtnIconGo.SetActive(false);
            BeatBtnHeartGo.SetActive(true);
        }
        private void BeatBtnClick()
        {
            BeatSeclect.Show(ThemeIndex);
        }
        /// <summary>
        /// The rhythm pattern is applied to the same tempo the rhythm list was built from: 4 in
        /// heart mode, otherwise the current beat's low value.
        /// </summary>
        public void SetRhythmType(Sprite spr, string name)
        {
            RhythmTypeBtnImg.sprite = spr;
            if (dataManager.MetronomeData.BeatIsHert)
                metronomeGamePlay.ChangeMetronomeRhythmType(4, name);
            else
                metronomeGamePlay.ChangeMetronomeRhythmType(BeatSeclect.GetCurBeat().y, name);
            RhythmTypeBtnIconGo.SetActive(true);
            RhythmTypeBtnHeartGo.SetActive(false);
        }
        /// <summary>
        /// Heart rhythm uses the fixed pattern name "ta" on tempo 4.
        /// </summary>
        public void SetHertType()
        {
            metronomeGamePlay.ChangeMetronomeRhythmType(4, "ta");
            RhythmTypeBtnIconGo.SetActive(false);
            RhythmTypeBtnHeartGo.SetActive(true);
        }
        public string GetBPMName()
        {
            return metronomeGamePlay.GetBPMName(CurBpm);
        }
        public string GetBPMName(int bpm)
        {
            return metronomeGamePlay.GetBPMName(bpm);
        }
        public void RhythmTypeBtnClick()
        {
            RhythmTypeSeclect.Show(ThemeIndex);
        }

        /// <summary>
        /// Currently selected timbre. Only the audio button's click advances it, and Init loads it
        /// from TimbreId.
        /// </summary>
        int audioIndex = 0;
        public void ChangeMetronomeAudio(int id)
        {
            int count = Singleton<ConfigManager>.Instance.Config.MetronomeAudioData.Count;
            // Example: with 3 configured sounds, id 3 becomes 0. The icon is then resized to the
            // sprite's native size.
            id = id >= count ? 0 : id;

            metronomeGamePlay.ChangeMetronomeAudio(id);
            ChangeMetronomeAudioBtnIcon.sprite = metronomeGamePlay.GetMetronomeAudioImage(id);
            ChangeMetronomeAudioBtnIcon.SetNativeSize();
        }
        /// <summary>
        /// Cycles to the next timbre. For example, with 3 sounds the order is 0→1→2→0. The choice
        /// is posted to the server with no callbacks, and also saved locally.
        /// </summary>
        private void ChangeMetronomeAudioBtnClick()
        {
            int index = audioIndex + 1;
            int count = Singleton<ConfigManager>.Instance.Config.MetronomeAudioData.Count;
            index = index >= count ? 0 : index;
            ChangeMetronomeAudio(index);

            Singleton<NetManager>.Instance.Post<MetronomeTimbre, NetManager.EmptyBody>("metronome/set_timbre", new NetReq<MetronomeTimbre>(new MetronomeTimbre { timbreId = index }), null, null);
            audioIndex = index;
            dataManager.MetronomeData.TimbreId = index;
            dataManager.SaveMetronomeData();
        }
        LoginViewData lvd = new LoginViewData();
        HMView_MetronomeTip.Domain hMView_MetronomeTipDomain = new HMView_MetronomeTip.Domain();

        /// <summary>
        /// Restarts every sway at the current BPM. Both CheckIsPause and SetBpmText call it.
        /// </summary>
        public void MetronomeYoYoSwayInit()
        {
            for (int i = 0; i < MetronomeSways.Length; i++)
            {
                MetronomeSways[i].Init(CurBpm);
            }
        }
        public void MetronomeYoYoSwayStop()
        {
            for (int i = 0; i < MetronomeSways.Length; i++)
            {
                MetronomeSways[i].Stop();
            }
        }

        [Header("YoYoSway")]
        public MetronomeStrongCutWeakSpine MetronomeStrongCutWeakSpine;
        public YoYoSwayBase[] MetronomeSways;
        public MetrnomeCycleBtnChangeColor MetrnomeCycleBtnChangeColor;
        /// <summary>
        /// The spine shows Strong only on a strong beat while the cycle toggle is on. Every other
        /// beat shows Weak.
        /// </summary>
        public void MetronomeStrongCutWeakSpineSwitch(BroadMetronomeData data)
        {
            MetronomeStrongCutWeakSpine.State state;
            if (data.isStrong && MetrnomeCycleBtnChangeColor.IsOn)
                state = MetronomeStrongCutWeakSpine.State.Strong;
            else
                state = MetronomeStrongCutWeakSpine.State.Weak;
            MetronomeStrongCutWeakSpine.SwitchState(state);
        }
        /// <summary>
        /// Passed to MetrnomeCycleBtnChangeColor.Init, so toggling the button updates gameplay's
        /// strong-beat playback.
        /// </summary>
        public void ChangePlayStrongStatus()
        {
            metronomeGamePlay.ChangePlayStrongStatus(MetrnomeCycleBtnChangeColor.IsOn);
        }

        private MetronomeGamePlay metronomeGamePlay;
        private long openTime;
        private DataManager dataManager;
        /// <summary>
        /// isIniting is true only while Init runs. isInit turns true once Init has finished.
        /// </summary>
        private bool isIniting = false;
        private bool isInit = false;

        #region 检查
        // 检查用户是不是游客
        private bool CheckUserIsGUEST()
        {
            // A missing user record, or a userType of 1 or lower, counts as a guest.
            var userInfo = dataManager.UserInfo;

            if (userInfo == null)
                return true;
            if (userInfo.userType <= 1)
                return true;
            return false;
        }
        // 是否设置偏好
        private bool CheckIsSetPreference()
        {
            // Preferences count as set when at least one of instruments, learnStage or role is
            // non-empty.
            if (dataManager.MetronomePreferenceInfo == null)
                return false;
            if (string.IsNullOrEmpty(dataManager.MetronomePreferenceInfo.instruments) && string.IsNullOrEmpty(dataManager.MetronomePreferenceInfo.learnStage) && string.IsNullOrEmpty(dataManager.MetronomePreferenceInfo.role))
                return false;
            return true;
        }
        #endregion

        #region 打点相关

        TrackEventInfo trackEventInfo = new TrackEventInfo();
        /// <summary>
        /// Reuses a single TrackEventInfo and stamps it with the current time and type "show"
        /// before posting.
        /// </summary>
        private void SendTrackEvent(string target, string detail)
        {
            trackEventInfo.time = TimeHelper.GetCurUnixTimeMS();
            trackEventInfo.type = "show";
            trackEventInfo.target = target;
            trackEventInfo.detail = detail;

            Singleton<NetManager>.Instance.PostTrackEvent(trackEventInfo);
        }
        #endregion
    }
}
