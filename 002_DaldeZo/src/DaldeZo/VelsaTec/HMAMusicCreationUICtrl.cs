/*
 * Runs a music-creation screen. Start loads one audio source per configured instrument entry,
 * wires the buttons, selects the first drum without playing it, and locks the save, sound and CD
 * buttons. Instrument buttons are built or reused under RInstrumentBg and slid in and out with
 * DOTween. Picking one hands its audio to HMScorePlayer. Game events unlock the rest:
 * BGMAlolowStart enables the CD button, whose first click triggers BGMStart and unlocks sound, and
 * BGMPlayComplete enables saving. Saving posts the score and chosen instrument and pauses the
 * player, then raises a settlement event or unpauses if the request fails.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Net;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec
{
    /// <summary>
    /// Receives HMGameEvent only between OnEnable and OnDisable, so events raised while the object
    /// is disabled are missed.
    /// </summary>
    public class HMAMusicCreationUICtrl : MonoBehaviour, HMEventListener<HMGameEvent>
    {
        /// <summary>
        /// 乐器类型
        /// </summary>
        public enum InsturmentType
        {
            None = 0,
            /// <summary>
            /// 敲击乐器
            /// </summary>
            Drum = 1,
            Max = 2
        }

        [Serializable]
        public class InsturmentInfo
        {
            /// <summary>
            /// Icons, AudioClips and InsturmentNames are parallel arrays read with the same item
            /// index. Length compares only Icons and AudioClips, and InsturmentNames is indexed by
            /// the selected item when saving.
            /// </summary>
            public Sprite[] Icons;
            public string[] AudioClips;
            /// <summary>
            /// Filled by Init with one loaded source per clip, at the same index as its icon.
            /// </summary>
            private TeltavikAudioSource[] sources;
            public string[] InsturmentNames;
            public int Length
            {
                get
                {
                    // A size mismatch makes the entry count as empty. For example, 3 icons and 2
                    // clips give 0, so Init loads nothing and the menu builds no buttons for that
                    // type.
                    if (Icons.Length == AudioClips.Length)
                    {
                        return Icons.Length;
                    }
                    else
                    {
                        Debug.LogWarning($"Icons 的长度和 AudioClips 的长度不一致！");
                        return 0;
                    }
                }
            }
            public void Init()
            {
                // With Length 0, sources stays unassigned, so GetAudio and Release are only usable
                // on entries with matching, non-empty arrays.
                if (Length > 0)
                {
                    sources = new TeltavikAudioSource[Length];
                    for (int i = 0; i < Length; i++)
                    {
                        // Each clip name is loaded through the AudioManager singleton. Start is
                        // the only caller, so each source is loaded once per screen.
                        sources[i] = Singleton<AudioManager>.Instance.LoadAudio(AudioClips[i]);
                    }
                }
            }
            /// <summary>
            /// There is no bounds check; callers pass button indexes below Length.
            /// </summary>
            public TeltavikAudioSource GetAudio(int index)
            {
                return sources[index];
            }
            /// <summary>
            /// Entries can be null because of the ?. check. Release is called from OnDestroy, and
            /// Init runs only once, from Start.
            /// </summary>
            public void Release()
            {
                if (Length > 0)
                {
                    for (int i = 0; i < Length; i++)
                    {
                        sources[i]?.Release();
                    }
                }
            }
        }
        [Serializable]
        public class InsturmentDictionary : SerializableDictionary<InsturmentType, InsturmentInfo> { }
        /// <summary>
        /// Serialized map from instrument type to its icons, clips and names.
        /// InstantiateInsturmentBtns and BtnSaveClick look entries up by type.
        /// </summary>
        public InsturmentDictionary InsturmentTypeInfos;
        public HMScorePlayer HMScorePlayer;

        /// <summary>
        /// Drum Item 的高度
        /// </summary>
        private float RInstrumentItemHeight = 130f;

        public Button BtnDrum;
        /// <summary>
        /// Tab frames; BtnFrameClick tints the selected one. The drum tab is index 0.
        /// </summary>
        public Image[] Frames;
        public Button BtnCD;
        public Button BtnSave;
        public Button BtnSound;
        /// <summary>
        /// Index 0 is shown while muted and index 1 while sound is on.
        /// </summary>
        public Sprite[] BtnSoundSprites;
        /// <summary>
        /// isMute is the global mute flag toggled by BtnSoundClick. bgmIsMute tracks only the
        /// backing track and is overwritten whenever the global mute changes.
        /// </summary>
        private bool isMute = false;
        private bool bgmIsMute = false;

        #region Event
        /// <summary>
        /// nameof makes each event name equal to its constant name; OnHMEvent compares against
        /// these strings.
        /// </summary>
        public const string BGMPlayComplete = nameof(BGMPlayComplete);
        public const string BGMStart = nameof(BGMStart);
        public const string BGMAlolowStart = nameof(BGMAlolowStart);
        private void OnEnable()
        {
            // Registers for HMGameEvent so OnHMEvent receives the BGM events.
            this.HMEventStartListening<HMGameEvent>();
        }

        private void OnDisable()
        {
            this.HMEventStopListening<HMGameEvent>();
        }

        /// <summary>
        /// Audio is loaded once, through Start, so it is released only when the screen is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (InsturmentTypeInfos.Count > 0)
            {
                foreach (var item in InsturmentTypeInfos.Values)
                {
                    item.Release();
                }
            }
        }
        #endregion

        #region  ——Show

        private void Start()
        {
            Init();
        }

        private void Init()
        {
            // Audio must be loaded before BtnDrumClick, because selecting the first drum reads
            // info.GetAudio(0) and hands it to HMScorePlayer.
            if (InsturmentTypeInfos.Count > 0)
            {
                foreach (var item in InsturmentTypeInfos.Values)
                {
                    item.Init();
                }
            }
            Extension.NotchUISafeAreaSize(SafeAreaRoot);
            BtnDrum.onClick.AddListener(BtnDrumClick);
            BtnCD.onClick.AddListener(CDBtnClick);
            BtnSound.onClick.AddListener(BtnSoundClick);
            BtnSave.onClick.AddListener(BtnSaveClick);
            RInstrumentsBtn.onClick.AddListener(BtnInstrumentsClick);
            // 初始化防呆
            BtnDrumClick();
            // Runs after BtnDrumClick. Save stays locked until BGMPlayComplete, sound until the
            // first CD click, and CD until BGMAlolowStart.
            DisableBtn();
            // Gives the same values the first drum selection already set, and still sets them when
            // no Drum entry exists and no selection ran.
            curInsturmentType = InsturmentType.Drum;
            curInsturment = 0;
        }

        private void DisableBtn()
        {
            BtnSave.interactable = false;
            BtnSound.interactable = false;
            BtnCD.interactable = false;
        }

        private void EnableBtn()
        {
            BtnSave.interactable = true;
            BtnSound.interactable = true;
        }
        #endregion

        #region  ——Callback
        /// <summary>
        /// 点击 Drum 按钮
        /// </summary>
        private void BtnDrumClick()
        {
            BtnFrameClick(0);
            InstantiateInsturmentBtns(InsturmentType.Drum);
        }
        /// <summary>
        /// Tints Frames[index] teal and every other frame grey; an index outside the array greys
        /// them all.
        /// </summary>
        private void BtnFrameClick(int index)
        {
            for (int i = 0; i < Frames.Length; i++)
            {
                if (i == index)
                {
                    Frames[i].color = new Color32(83, 207, 196, 255);
                }
                else
                {
                    Frames[i].color = new Color32(215, 215, 215, 255);
                }
            }
        }
        /// <summary>
        /// Half the instrument panel height. The panel is shown at +yPos and hidden at -yPos.
        /// </summary>
        private float yPos;
        private bool isShowInstumentBg = false;

        /// <summary>
        /// 记录当前的乐器类型
        /// </summary>
        private InsturmentType curInsturmentType;

        /// <summary>
        /// 记录当前的乐器下标
        /// </summary>
        private int curInsturment;

        /// <summary>
        /// 生成乐器按钮
        /// </summary>
        /// <param name="insturmentType"></param>
        private void InstantiateInsturmentBtns(InsturmentType insturmentType)
        {
            // A type with no entry leaves the panel and current selection unchanged.
            if (InsturmentTypeInfos.TryGetValue(insturmentType, out InsturmentInfo info))
            {
                // For example, 3 instruments give bgH 390 and yPos 195. The mask becomes 390 high
                // at y 195, and the background starts at -195 and tweens to +195 over 0.5 s,
                // sliding up into view.
                float bgH = RInstrumentItemHeight * info.Length;
                yPos = bgH / 2;
                RInstrumentMask.sizeDelta = new Vector2(RInstrumentMask.sizeDelta.x, bgH);
                RInstrumentMask.anchoredPosition = new Vector2(RInstrumentMask.anchoredPosition.x, yPos);
                RInstrumentBg.sizeDelta = new Vector2(RInstrumentBg.sizeDelta.x, bgH);// 根据长度 动态设置高度
                RInstrumentBg.anchoredPosition = new Vector2(RInstrumentBg.anchoredPosition.x, -yPos);
                isShowInstumentBg = true;
                RInstrumentBg.DOAnchorPos(new Vector2(RInstrumentBg.anchoredPosition.x, yPos), 0.5f);
                InsturmentInfo tempInfo = null;
                for (int i = 0; i < info.Length; i++)
                {
                    GameObject btnGo;
                    // Existing children are reused by index and only missing ones are
                    // instantiated. Children beyond info.Length are not touched here.
                    if (i < RInstrumentBg.childCount)
                    {
                        btnGo = RInstrumentBg.GetChild(i).gameObject;
                    }
                    else
                    {
                        btnGo = Instantiate(RInstrumentItemPrefab, RInstrumentBg);
                    }
                    btnGo.SetActive(true);
                    btnGo.name = $"Item{i}";
                    // Each item needs a child named "Icon" with an Image.
                    btnGo.transform.Find("Icon").GetComponent<Image>().sprite = info.Icons[i];
                    Button btn = btnGo.GetComponent<Button>();
                    // Reused buttons keep their old handlers unless cleared, so without this one
                    // click would fire every earlier selection.
                    btn.RemoveAllListeners();
                    // A per-iteration copy, so each lambda keeps its own index instead of sharing
                    // the loop variable.
                    int index = i;
                    btn.AddListener(() => RInstrumentItemBtnClick(insturmentType, info, index));
                    if (i == 0)
                    {
                        tempInfo = info;
                    }
                }
                // 初始化为第一个
                if (tempInfo != null)
                {
                    // Selects the first instrument with isPlay false, so opening the list does not
                    // sound a note. tempInfo is null only when the list is empty.
                    RInstrumentItemBtnClick(insturmentType, tempInfo, 0, false);
                }
            }
        }
        /// <summary>
        /// Reset to true by BGMAlolowStart, so the next CD click starts the backing track again
        /// instead of toggling its mute.
        /// </summary>
        private bool isFirstClickCDBtn = true;
        private void CDBtnClick()
        {
            if (isFirstClickCDBtn)//第一次点击时重开伴奏
            {
                isFirstClickCDBtn = false;
                HMGameEvent.Trigger(BGMStart);
                // Enables the sound button and shows the unmuted sprite, index 1.
                BtnSound.interactable = true; // 解锁静音
                Image image = BtnSound.targetGraphic as Image;
                if (image != null)
                {
                    image.sprite = BtnSoundSprites[1];
                }
            }
            else
            {
                // Later clicks flip only the backing-track mute. BtnSoundClick also writes
                // bgmIsMute, so the next CD click toggles from whatever state that left.
                bgmIsMute = !bgmIsMute;
                if (bgmIsMute)
                {
                    HMScorePlayer.BgmMute();
                }
                else
                {
                    HMScorePlayer.BgmUnMute();
                }
            }
        }
        public Button RInstrumentsBtn;
        public RectTransform RInstrumentMask;
        public RectTransform RInstrumentBg;
        public GameObject RInstrumentItemPrefab;
        public RectTransform SafeAreaRoot;

        /// <summary>
        /// 乐器点击事件
        /// </summary>
        private void BtnInstrumentsClick()
        {
            // Toggles the panel between the shown (+yPos) and hidden (-yPos) positions computed by
            // the last InstantiateInsturmentBtns.
            if (isShowInstumentBg)
            {
                isShowInstumentBg = false;
                RInstrumentBg.DOAnchorPos(new Vector2(RInstrumentBg.anchoredPosition.x, -yPos), 0.5f);
            }
            else
            {
                isShowInstumentBg = true;
                RInstrumentBg.DOAnchorPos(new Vector2(RInstrumentBg.anchoredPosition.x, yPos), 0.5f);
            }
        }

        /// <summary>
        /// 乐器选择事件
        /// </summary>
        /// <param name="type"></param>
        /// <param name="info"></param>
        /// <param name="index"></param>
        /// <param name="isPlay">是否播放乐器音频</param>
        private void RInstrumentItemBtnClick(InsturmentType type, InsturmentInfo info, int index, bool isPlay = true)
        {
            // These are the values BtnSaveClick reads for instrumentType and instrumentName.
            curInsturmentType = type;
            curInsturment = index;
            switch (type)
            {
                case InsturmentType.Drum:
                    // BtnDrum needs a "CycleBG/Icon" child so the tab shows the chosen
                    // instrument's icon.
                    BtnDrum.transform.Find("CycleBG/Icon").GetComponent<Image>().sprite = info.Icons[index];
                    TeltavikAudioSource source = info.GetAudio(index);
                    // The player uses this source from now on. Types other than Drum update only
                    // the current type and index.
                    HMScorePlayer.instrumentAudio = source;
                    if (isPlay)
                    {
                        source.Play();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 静音按钮事件
        /// </summary>
        private void BtnSoundClick()
        {
            Image image = BtnSound.targetGraphic as Image;
            // Global mute also sets bgmIsMute to the same value. For example, muting everything
            // and then clicking CD flips bgmIsMute to false and unmutes the backing track.
            isMute = !isMute;
            bgmIsMute = isMute;
            if (isMute)
            {
                HMScorePlayer.Mute();
            }
            else
            {
                HMScorePlayer.UnMute();
            }
            if (image != null)
            {
                if (isMute)
                {
                    image.sprite = BtnSoundSprites[0];
                }
                else
                {
                    image.sprite = BtnSoundSprites[1];
                }
            }
        }
        /// <summary>
        /// Static and never assigned here, so only its default value is filled and triggered.
        /// </summary>
        private static HMSettlementEvent settlementEvent;

        /// <summary>
        /// 点击保存按钮事件
        /// </summary>
        private void BtnSaveClick()
        {
            StudentCreation studentCreation = new StudentCreation();
            // A new GUID each time, so every save click posts as a separate session.
            studentCreation.sessionId = Guid.NewGuid().ToString();
            ActivityInfo activityInfo = Singleton<HMGameLogger>.Instance.GetActivityInfo();
            studentCreation.activityId = activityInfo.activityId;
            studentCreation.sectionId = activityInfo.section.sectionId;
            studentCreation.instrumentType = (int)curInsturmentType;
            // If the current type has no entry, instrumentName keeps its default value.
            if (InsturmentTypeInfos.TryGetValue(curInsturmentType, out InsturmentInfo info))
            {
                studentCreation.instrumentName = info.InsturmentNames[curInsturment];
            }
            //创作环节 内容
            studentCreation.score = HMScorePlayer.GetScore();
            // The callback runs when the request completes. The player is paused right after
            // sending, and the callback decides whether to resume it.
            Singleton<NetManager>.Instance.Post<StudentCreation, ActivitySettlementInfo>("student_creation/add", new NetReq<StudentCreation>(studentCreation), OnAddStudentCreation);
            HMScorePlayer.Pause();
        }
        private void OnAddStudentCreation(NetRet<ActivitySettlementInfo> result)
        {
            // Only a successful response with data leads to settlement. Any other result unpauses
            // the player so the user can keep playing or save again.
            if (result.Success() && result.data != null)
            {
                settlementEvent.SettlementInfo = result.data;
                settlementEvent.ActivityInfo = Singleton<HMGameLogger>.Instance.GetActivityInfo();
                HMEventManager.TriggerEvent(settlementEvent);
            }
            else
            {
                HMScorePlayer.UnPause();
            }
        }
        #endregion
        /// <summary>
        /// Both checks run independently on each event name.
        /// </summary>
        public void OnHMEvent(HMGameEvent eventType)
        {
            if (eventType.EventName == BGMAlolowStart)
            {
                BtnCD.interactable = true;
                isFirstClickCDBtn = true;
            }
            if (eventType.EventName == BGMPlayComplete)
            {
                BtnSave.interactable = true;
            }
        }
    }
}
