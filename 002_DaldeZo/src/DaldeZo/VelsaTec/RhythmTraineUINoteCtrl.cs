/*
 * Drives the rhythm trainer's note strip UI. An abstract base holds the shared widgets, drum
 * input, the overall progress bar with flying star effects, title text and a tweened long-press
 * value. The concrete subclass lays out note prefabs, result points and the moving beat marker.
 * ShowNotes should run before the other layout calls, because it caches the half-note offset and
 * the per-prefab width shares that ShowPoint, the beat marker and SetLongPressProgress reuse. Drum
 * touches go to the HMRhythmEvaluator singleton, and StartLongPress feeds its tween value into
 * SetLongPressProgress.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.UI;
using Spine.Unity;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VEngine;

namespace DaldeZo.VelsaTec
{
    /// <summary>
    /// Subclasses supply note layout and result points. The base wires the touch button and fetches
    /// the star pool in Start, so Start must have run before drum input or before SetProgress
    /// receives a positive value.
    /// </summary>
    public abstract class RhythmTraineUINoteBaseCtrl : MonoBehaviour
    {
        public Slider ProgressSlider;
        public Image BoomProgress;
        public RectTransform EffectStartPos;
        public RectTransform EffectEndPos;
        /// <summary>
        /// Star trail pool fetched in Start; ShowStar takes objects from it, and ShowStar and
        /// OnDisable both return them.
        /// </summary>
        private ObjectPoolData poolData;
        public RectTransform EffectStarParent;
        /// <summary>
        /// StarSprites, EffStartColor and EffEndColor are read with one shared random index, so
        /// both colour arrays need at least as many entries as StarSprites.
        /// </summary>
        public Sprite[] StarSprites;
        public Color[] EffStartColor;
        public Color[] EffEndColor;
        /// <summary>
        /// The world positions of these transforms, in order, form the path each star follows.
        /// </summary>
        public RectTransform[] EffectPaths;

        public Button ClickButton;
        public TextMeshProUGUI Text0, Text1;
        public TouchDownBtn TouchDownBtn;
        public SkeletonGraphic DrumSpineAnim;
        public RectTransform SafeArea;

        public GameObject TitleParent;
        public TextMeshProUGUI TitleText, SubTitleText;
        public GameObject RightTitleGo;
        public TextMeshProUGUI BookText, SongText;
        public RhythmTrainerCompleteAnim RhythmTrainerCompleteAnim;
        public abstract void ShowNotes(List<GameObject> noteGos, List<HMNoteInfo> list, int index = -1);
        public abstract void ClearNotes(int index = 0);
        public abstract void SetBeatProgressSlider(float f);
        public abstract void ShowPoint(float f, GameObject pointGo, HMEvaluationResult result);
        public abstract void ClearPoint(int index = 0);
        public abstract void PlayNoteElementsAnim(int index);
        /// <summary>
        /// Divisor in SetLongPressProgress: a prefab reads as fully pressed once 95% of its width
        /// share is covered.
        /// </summary>
        public const float LongPressRatio = 0.95f;

        /// <summary>
        /// Set by the first ShowNotes and kept afterwards: half a note element's width as a
        /// fraction of PointParent's width. It is added to point and beat-marker positions, which
        /// shifts them right by half a note.
        /// </summary>
        protected bool isGetedNotePointWidth;
        protected float pointAndNotePointOffset;

        protected virtual void Awake()
        {
            SafeArea.NotchUISafeAreaSize();
        }

        protected virtual void OnDisable()
        {
            // Stops the star tweens and returns the stars under EffectStarParent to the pool when
            // the panel is disabled.
            for (int i = 0; i < EffectStarParent.childCount; i++)
            {
                var child = EffectStarParent.GetChild(i);
                child.DOKill();
                poolData.Recycle(child.gameObject);
            }
        }
        protected virtual void Start()
        {
            poolData = Singleton<ObjectPoolManager>.Instance.TryGetPool("Star_Trailer ", "Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Prefabs/StarTrailer/Star_Trailer.prefab", 0, 10, 20);
            // A press starts a long-press evaluation and a release ends it; TouchDownBtnClick is
            // the separate single-tap path.
            TouchDownBtn.OnPointerDownEvent.AddListener(TouchDownBtnLongPressStart);
            TouchDownBtn.OnPointerUpEvent.AddListener(TouchDownBtnLongPressUp);
            RhythmTrainerCompleteAnim.Init();
            // Draws no star, because SetProgress only spawns one for positive values.
            SetProgress(0);
        }

        protected virtual void Update()
        {
        }

        /// <summary>
        /// Replays a note as a tap without a real touch; rests return early and never reach the
        /// evaluator.
        /// </summary>
        public void TestTouchDownBtnClick(HMNoteInfo info)
        {
            if (info.Note.IsRest)
            {
                return;
            }
            TouchDownBtnClick();
        }

        protected virtual void TouchDownBtnClick()
        {
            DrumSpineAnim.AnimationState.SetAnimation(0, "paida", false);
            Singleton<HMRhythmEvaluator>.Instance.Evaluate(0);
        }

        protected virtual void TouchDownBtnLongPressStart()
        {
            Singleton<HMRhythmEvaluator>.Instance.Evaluate(0);
            DrumSpineAnim.AnimationState.SetAnimation(0, "Shoot", false);
        }
        protected virtual void TouchDownBtnLongPressUp()
        {
            Singleton<HMRhythmEvaluator>.Instance.EvaluateUp(0);
            DrumSpineAnim.AnimationState.SetAnimation(0, "Release", false);
        }

        /// <summary>
        /// Last value passed to SetProgress, so repeating the same value spawns no extra star.
        /// </summary>
        float curProgress;
        /// <summary>
        /// Both progress visuals always take f. A star flies only when f is above 0 and differs
        /// from the previous call, so 0.2 followed by 0.2 gives one star.
        /// </summary>
        public void SetProgress(float f)
        {
            if (f > 0 && this.curProgress != f)
            {
                ShowStar(f);
            }
            ProgressSlider.value = f;
            BoomProgress.fillAmount = f;
            this.curProgress = f;
        }
        /// <summary>
        /// Takes a pooled star and gives it a random sprite with matching trail colours. It then
        /// moves the star from EffectStartPos along the EffectPaths points for one second and
        /// recycles it when the path completes.
        /// </summary>
        void ShowStar(float f)
        {
            var starGo = poolData.GetObject();
            var index = Random.Range(0, StarSprites.Length);
            starGo.transform.SetParent(EffectStarParent);
            starGo.transform.localScale = Vector3.one;
            // The pooled prefab needs a child named Star that carries a SpriteRenderer.
            starGo.transform.Find("Star").GetComponent<SpriteRenderer>().sprite = StarSprites[index];
            var trailer = starGo.GetComponent<TrailRenderer>();
            trailer.startColor = EffStartColor[index];
            trailer.endColor = EffEndColor[index];
            starGo.transform.position = EffectStartPos.position;
            Vector3[] points = new Vector3[EffectPaths.Length];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = EffectPaths[i].position;
            }
            starGo.transform.DOPath(points, 1, PathType.CatmullRom, PathMode.Full3D).onComplete = () =>
            {
                poolData.Recycle(starGo);
            };
        }
        /// <summary>
        /// Empty in the base; the subclass moves the beat marker.
        /// </summary>
        public virtual void StartUpdateBeatProgress(float time, bool isLast = false)
        {

        }

        public void ClickBtnSetActive(bool enable)
        {
            ClickButton.interactable = enable;
        }

        public void ShowTimeSignature(string s0, string s1)
        {
            Text0.text = s0;
            Text1.text = s1;
        }
        public void ShowTimeSignature(int timeSignature0, int timeSignature1)
        {
            ShowTimeSignature(timeSignature0.ToString(), timeSignature1.ToString());
        }

        public virtual void EarEnlarge()
        {

        }

        public virtual void HandEnlarge()
        {

        }
        public virtual void EarAndHandeIconSetActive(bool b)
        {

        }
        public virtual void TimeSignatureSetActive(bool b)
        {

        }
        /// <summary>
        /// Only the two pack types handled here change text or visibility; any other value leaves
        /// the titles untouched.
        /// </summary>
        public virtual void SetTitleText(RhythmTrainerDisplayData displayData)
        {
            string subTitleText = string.Empty;
            switch (displayData.MPackType)
            {
                case RhythmTrainerDisplayData.PackType.RhythmTrainer:
                    // Falls back to an empty subtitle when GetString returns null.
                    subTitleText = Singleton<DataManager>.Instance.RhythmTrainerData.GetString() ?? "";
                    SubTitleText.text = subTitleText;
                    TitleText.text = displayData.SkillName;
                    RightTitleGo.SetActive(false);
                    // Rhythm tests hide the left title block entirely.
                    if (displayData.IsRhythmTest)
                        TitleParent.gameObject.SetActive(false);
                    else
                        TitleParent.gameObject.SetActive(true);
                    break;
                case RhythmTrainerDisplayData.PackType.SheedMusicLib:
                    BookText.text = displayData.BookName;
                    SongText.text = displayData.SongName;
                    RightTitleGo.SetActive(true);
                    TitleParent.gameObject.SetActive(false);
                    break;
            }
        }
        public virtual void SetTheme(RhythmSkillTypeEnum rhythmSkillTypeEnum, Asset asset)
        {

        }

        public virtual void PlayCompleteAnim(System.Action completeCallBack)
        {
            RhythmTrainerCompleteAnim.PlayAnim(completeCallBack);
        }

        protected virtual void SetLongPressProgress(float f)
        {

        }

        /// <summary>
        /// The running long-press tween, which reads and writes curLongPressValue through the
        /// getter and setter below.
        /// </summary>
        TweenerCore<float, float, FloatOptions> tc;
        float curLongPressValue;
        /// <summary>
        /// Animates linearly from startValue to endValue over duration and pushes each step into
        /// SetLongPressProgress; for example, 0 to 1 over 2 s gives 0.5 after 1 s. A tween that is
        /// still running is killed first, so two tweens never drive the value at once.
        /// </summary>
        public virtual void StartLongPress(float startValue, float endValue, float duration)
        {
            if (tc != null)
            {
                tc.Kill();
                tc = null;
            }
            curLongPressValue = startValue;
            tc = DOTween.To(() =>
            {
                return curLongPressValue;
            }, x =>
            {
                this.curLongPressValue = x;
            }, endValue, duration);
            tc.SetEase(Ease.Linear);
            tc.onUpdate = () =>
            {
                SetLongPressProgress(curLongPressValue);
            };
            tc.onComplete = () =>
            {
                // Cleared on completion so the next StartLongPress or EndLongPress finds no
                // finished tween to kill.
                tc = null;
            };
        }

        /// <summary>
        /// Kills the tween without completing it, so the displayed progress stays at the last
        /// updated value.
        /// </summary>
        public virtual void EndLongPress()
        {
            if (tc != null)
            {
                tc.Kill();
                tc = null;
            }
        }
    }

    /// <summary>
    /// Lays note prefabs across ItemParent in proportion to their duration within one measure. It
    /// records each prefab's share of the width so that long-press progress can be mapped onto
    /// individual prefabs.
    /// </summary>
    public class RhythmTraineUINoteCtrl : RhythmTraineUINoteBaseCtrl
    {
        public RectTransform ItemParent;
        public RectTransform PointParent;
        public Slider BeatProgressSlider;
        public RectTransform BeatTriangleIcon;
        public RectTransform BeatTriangleParent;
        public RectTransform TimeSignatureParent;
        public RectTransform IconParent;
        public RectTransform EarIcon;
        public RectTransform HandIcon;

        public GameObject DefultBgGo;
        public Image CostumeBGImage;

        public SkeletonGraphic IconHakSpine;
        /// <summary>
        /// Note elements of the shown prefabs in order; PlayNoteElementsAnim indexes into this
        /// list. ShowNotes appends to it and only ClearNotes empties it.
        /// </summary>
        private List<Transform> NoteElements = new List<Transform>();
        private List<GameObject> points = new List<GameObject>();
        /// <summary>
        /// Prefabs from the last ShowNotes, which ClearNotes hands back to RhythmicPatternsManager.
        /// </summary>
        private List<GameObject> noteGoList;
        private float animDuration = 0.1f;
        private float IconAnimTime = 0.1f;
        private Vector3 targetScale = Vector3.one;
        private Vector3 startScale = Vector3.zero;
        /// <summary>
        /// Half-grey tint applied to the drum in ear mode; HandEnlarge restores white.
        /// </summary>
        private Color drumEarSpineColor = new Color(0.5f, 0.5f, 0.5f, 1);
        private Vector2 BeatTriangleIconStartPos;
        private Vector2 BeatTriangleIconTargetPos;
        /// <summary>
        /// Parallel lists in layout order: each prefab's RhythmTraineUINote and its width as a
        /// fraction of ItemParent.
        /// </summary>
        private List<RhythmTraineUINote> rhythmTraineUINotes = new List<RhythmTraineUINote>();
        private List<float> rhythmTraineUINoteProgress = new List<float>();


        protected override void Start()
        {
            base.Start();
            if (HandIcon == null || EarIcon == null)
            {
                return;
            }
            // Both icons start shrunk to zero until EarEnlarge or HandEnlarge grows one of them.
            EarIcon.DOScale(startScale, IconAnimTime);
            HandIcon.DOScale(startScale, IconAnimTime);
        }

        /// <summary>
        /// Expects list to hold, in order, at least as many notes as all the prefabs' Notes
        /// children combined. Each prefab needs a Notes child and a RhythmTraineUINote component.
        /// </summary>
        public override void ShowNotes(List<GameObject> noteGos, List<HMNoteInfo> list, int index = -1)
        {
            if (noteGos == null || noteGos.Count <= 0)
            {
                return;
            }
            if (list == null || list.Count == 0)
            {
                return;
            }

            noteGoList = noteGos;
            if (rhythmTraineUINotes.Count > 0)
            {
                rhythmTraineUINotes.Clear();
                rhythmTraineUINoteProgress.Clear();
            }
            for (int i = 0; i < noteGoList.Count; i++)
            {
                noteGoList[i].transform.SetParent(ItemParent);
                noteGoList[i].SetActive(true);
                noteGoList[i].transform.localScale = new Vector3(1, 1, 1);
                // Zeroes local z after reparenting so the prefab sits in the parent's plane.
                noteGoList[i].transform.localPosition = new Vector3(noteGoList[i].transform.localPosition.x, noteGoList[i].transform.localPosition.y, 0);
                var notesT = noteGoList[i].transform.Find("Notes");
                for (int j = 0; j < notesT.childCount; j++)
                {
                    var child = notesT.GetChild(j);
                    NoteElements.Add(child);
                    // Only the first note element seen sets the offset; for example, a 40-wide
                    // note on an 800-wide PointParent gives 20 / 800 = 0.025.
                    if (isGetedNotePointWidth == false)
                    {
                        var halfNoteWidth = (child as RectTransform).rect.width / 2f;
                        pointAndNotePointOffset = halfNoteWidth / PointParent.rect.width;
                        isGetedNotePointWidth = true;
                    }
                }
            }
            var noteWidthList = new List<float>();
            // Widths are scaled against one measure's duration, taken from the first note.
            var totalNoteTime = list[0].GetMeasureTime();
            int noteIndex = 0;
            float totalWidth = 0;
            for (int i = 0; i < noteGoList.Count; i++)
            {
                var noteItem = noteGoList[i].GetComponent<RhythmTraineUINote>();
                // Each prefab consumes as many consecutive notes from list as it has Notes
                // children.
                var count = noteIndex + noteItem.Notes.childCount;
                var noteChilds = new List<HMNoteInfo>();
                for (int j = noteIndex; j < count; j++)
                {
                    noteChilds.Add(list[j]);
                }
                noteIndex += noteItem.Notes.childCount;
                var itemTotalTime = GetPrefabGoTime(noteChilds);

                // For example, with ItemParent 1000 wide, a 2 s measure and prefab notes totalling
                // 0.5 s, scale is 0.25 and the width is 250.
                var scale = itemTotalTime / totalNoteTime;
                var noteItemT = noteGoList[i].transform as RectTransform;
                var noteWidth = ItemParent.rect.width * scale;
                noteItemT.sizeDelta = new Vector2(noteWidth, noteItemT.sizeDelta.y);

                float distance = 0;
                // Position is the sum of earlier widths plus half this width, so with widths 250
                // and 500 the second prefab goes to 250 + 250 = 500.
                for (int j = 0; j < noteWidthList.Count; j++)
                {
                    distance += noteWidthList[j];
                }
                distance += noteWidth / 2;
                noteItemT.anchoredPosition = new Vector2(distance, 0);
                noteWidthList.Add(noteWidth);
                // At this call totalWidth is still the combined width of the earlier prefabs only.
                noteItem.SetFit(noteChilds, ItemParent.rect.width, totalWidth);
                rhythmTraineUINotes.Add(noteItem);

                // Share of the strip, 0.25 in the example above; SetLongPressProgress sums these
                // shares.
                var progress = noteItemT.rect.width / ItemParent.rect.width;
                rhythmTraineUINoteProgress.Add(progress);
                totalWidth += noteItemT.rect.width;
            }

            SetBeatProgressSlider(0);
            // Marker positions are computed from BeatTriangleParent only on the first call and
            // reused afterwards.
            InitBeatTriangleIconPos();
            BeatTriangleIcon.anchoredPosition = BeatTriangleIconStartPos;
        }

        public override void ClearNotes(int index = -1)
        {
            if (NoteElements != null)
            {
                NoteElements.Clear();
            }
            if (noteGoList != null)
            {
                Singleton<RhythmicPatternsManager>.Instance.RecycleNote(noteGoList);
                noteGoList = null;
            }
            rhythmTraineUINotes.Clear();
            rhythmTraineUINoteProgress.Clear();
        }
        /// <summary>
        /// Hides each point and its children, then recycles through the first point's parent, which
        /// is PointParent for points placed by ShowPoint.
        /// </summary>
        public override void ClearPoint(int index = -1)
        {
            if (points != null)
            {
                foreach (var item in points)
                {
                    for (int j = 0; j < item.transform.childCount; j++)
                    {
                        item.transform.GetChild(j).gameObject.SetActive(false);
                    }
                    item.SetActive(false);
                }
                if (points.Count > 0)
                {
                    Singleton<RhythmicPatternsManager>.Instance.RecyclePoint(points[0].transform.parent);
                }
                points.Clear();
            }
        }

        /// <summary>
        /// f is a fraction of PointParent's width, shifted by the half-note offset; for example, f
        /// 0.5 with offset 0.025 on an 800-wide parent gives x = 420.
        /// </summary>
        public override void ShowPoint(float f, GameObject pointGo, HMEvaluationResult result)
        {
            RectTransform pointT = pointGo.GetComponent<RectTransform>();
            pointT.SetParent(PointParent);
            pointT.localScale = Vector3.one;
            pointT.localPosition = new Vector3(pointT.localPosition.x, pointT.localPosition.y, 0);
            f = f + pointAndNotePointOffset;
            if (PointParent == null)
            {
                return;
            }
            var pos = PointParent.rect.width * f;
            pointT.anchoredPosition = new Vector2(pos, 0);
            points.Add(pointGo);
            // Also plays the evaluation result animation on IconHakSpine.
            Singleton<DataManager>.Instance.Spine.PlayRhythmTrainerResultSpine(IconHakSpine, result);
        }

        /// <summary>
        /// Out-of-range indices are ignored. Otherwise the element grows to 1.3 and then returns to
        /// 1, each step taking animDuration.
        /// </summary>
        public override void PlayNoteElementsAnim(int index)
        {
            if (index < 0 || index >= NoteElements.Count)
            {
                return;
            }
            NoteElements[index].DOScale(1.3f, animDuration).onComplete = () =>
            {
                NoteElements[index].DOScale(1f, animDuration);
            };
        }

        public override void SetBeatProgressSlider(float f)
        {
        }

        /// <summary>
        /// Start and end x come from progress 0 and 1 plus the half-note offset; for example, width
        /// 800 and offset 0.025 give 20 and 820. Both are cached once, so later width or offset
        /// changes are not picked up.
        /// </summary>
        private void InitBeatTriangleIconPos()
        {
            if (isInitBeatTriangleIconPos == false)
            {
                isInitBeatTriangleIconPos = true;
                BeatTriangleIconStartPos = new Vector2(CalculateBeatProgressPos(0), BeatTriangleIcon.anchoredPosition.y);
                BeatTriangleIconTargetPos = new Vector2(CalculateBeatProgressPos(1), BeatTriangleIcon.anchoredPosition.y);
            }
        }

        bool isInitBeatTriangleIconPos;
        /// <summary>
        /// Moves the marker linearly from start to end over time seconds, after killing any running
        /// move and snapping back to start. After the last beat the marker bar hides; otherwise the
        /// marker returns to start for the next call.
        /// </summary>
        public override void StartUpdateBeatProgress(float time, bool isLast = false)
        {
            if (BeatTriangleParent.gameObject.activeSelf == false)
            {
                BeatTriangleParent.gameObject.SetActive(true);
            }
            InitBeatTriangleIconPos();
            // 删除当前动画
            BeatTriangleIcon.DOKill();
            BeatTriangleIcon.anchoredPosition = BeatTriangleIconStartPos;
            BeatTriangleIcon.DOAnchorPos(BeatTriangleIconTargetPos, time).SetEase(Ease.Linear).onComplete = () =>
            {
                if (isLast == true)
                {
                    BeatTriangleParent.gameObject.SetActive(false);
                }
                else
                {
                    BeatTriangleIcon.anchoredPosition = BeatTriangleIconStartPos;
                }
            };
        }

        private float CalculateBeatProgressPos(float f)
        {
            f = f + pointAndNotePointOffset;

            return BeatTriangleParent.rect.width * f;
        }

        /// <summary>
        /// Ear mode grows the ear icon, shrinks the hand icon and greys the drum.
        /// </summary>
        public override void EarEnlarge()
        {
            if (HandIcon == null || EarIcon == null)
            {
                return;
            }
            HandIcon.DOScale(startScale, IconAnimTime);
            EarIcon.DOScale(targetScale, IconAnimTime);
            DrumSpineAnim.color = drumEarSpineColor;
        }
        /// <summary>
        /// Hand mode mirrors EarEnlarge and restores the drum's white tint.
        /// </summary>
        public override void HandEnlarge()
        {
            if (HandIcon == null || EarIcon == null)
            {
                return;
            }
            EarIcon.DOScale(startScale, IconAnimTime);
            HandIcon.DOScale(targetScale, IconAnimTime);
            DrumSpineAnim.color = Color.white;
        }
        /// <summary>
        /// Hiding sets both icons to zero scale at once, with no tween. If either icon is missing,
        /// it returns before IconParent is touched.
        /// </summary>
        public override void EarAndHandeIconSetActive(bool b)
        {
            if (b == false)
            {
                if (HandIcon == null || EarIcon == null)
                {
                    return;
                }
                EarIcon.localScale = startScale;
                HandIcon.localScale = startScale;
            }
            if (IconParent == null)
            {
                return;
            }
            IconParent.gameObject.SetActive(b);
        }
        public override void TimeSignatureSetActive(bool b)
        {
            if (TimeSignatureParent == null)
            {
                return;
            }
            TimeSignatureParent.gameObject.SetActive(b);
        }

        /// <summary>
        /// Sum of NoteDurationTime over the notes; null gives 0, which makes that prefab zero wide.
        /// </summary>
        private float GetPrefabGoTime(List<HMNoteInfo> list)
        {
            if (list == null)
            {
                return 0;
            }
            var totalTime = 0f;
            for (int i = 0; i < list.Count; i++)
            {
                totalTime += list[i].NoteDurationTime;
            }
            return totalTime;
        }

        /// <summary>
        /// Only a Sprite asset replaces the default background; a null asset or a non-sprite asset
        /// shows the default.
        /// </summary>
        public override void SetTheme(RhythmSkillTypeEnum rhythmSkillTypeEnum, Asset asset)
        {
            if (asset != null)
            {
                var sprite = asset.asset as Sprite;
                if (sprite != null)
                {
                    CostumeBGImage.sprite = sprite;
                    CostumeBGImage.gameObject.SetActive(true);
                    DefultBgGo.SetActive(false);
                }
                else
                {
                    CostumeBGImage.gameObject.SetActive(false);
                    DefultBgGo.SetActive(true);
                }
            }
            else
            {
                CostumeBGImage.gameObject.SetActive(false);
                DefultBgGo.SetActive(true);
            }
        }
        /// <summary>
        /// Maps f, a fraction of the whole strip, onto the first prefab whose cumulative share
        /// reaches f, or onto the last prefab. That prefab receives the part of its own share that
        /// f covers, divided by LongPressRatio. For example, with shares 0.25, 0.5, 0.25 and f 0.5,
        /// prefab 1 is chosen with total 0.75, giving (0.5 - 0.25) / 0.5 = 0.5, then 0.5 / 0.95 ≈
        /// 0.53.
        /// </summary>
        protected override void SetLongPressProgress(float f)
        {
            var count = rhythmTraineUINotes.Count;
            if (count == 0)
            {
                return;
            }
            float blockShare = 0;
            int targetindex = 0;
            float blockProgress = 0;
            for (int i = 0; i < count; i++)
            {
                float total = 0;
                // Cumulative share up to and including prefab i.
                for (int j = 0; j <= i; j++)
                {
                    total += rhythmTraineUINoteProgress[j];
                }

                if (f <= total || i == count - 1)
                {
                    blockShare = rhythmTraineUINoteProgress[i];
                    blockProgress = total - f;
                    targetindex = i;
                    break;
                }
            }

            // If f is beyond the total, the last prefab is taken and comes out full.
            blockProgress = blockShare - blockProgress;
            blockProgress /= blockShare;
            blockProgress /= LongPressRatio;
            rhythmTraineUINotes[targetindex].SetLongPressProgress(blockProgress);
        }
    }
}
