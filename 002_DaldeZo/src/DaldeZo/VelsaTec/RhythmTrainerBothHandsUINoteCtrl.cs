/*
 * Drives a two-panel rhythm-training screen, with one lane for each hand. Init makes a hidden
 * template copy of each lane's move parent and sizes the two touch areas. After that, ShowNotes
 * builds one measure at a time from a template copy, lays out its note prefabs in proportion to
 * note duration, and tweens the measure across the lane. Every Update moves each tracked measure
 * and drops those whose Move reports true. Touch events play drum animations and pass hand indices
 * to the evaluator. Result spines, star trails, long-press progress tweens, the title, progress
 * text and background theme are set from outside through the public methods.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Common.Manager;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Spine.Unity;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.UI;
using VEngine;


namespace DaldeZo.VelsaTec
{
    /// <summary>
    /// The dictionaries, the last-measure references and the two long-press tweens are per-hand
    /// state that persists between calls, so Init must run before ShowNotes, which uses the spawn
    /// templates it creates.
    /// </summary>
    public class RhythmTrainerBothHandsUINoteCtrl : MonoBehaviour
    {
        public enum Hand
        {
            None = 0,
            Right = 1,
            Left = 2
        }

        [Header("左手板面")]
        public RectTransform ItemMask_L;
        public RectTransform ItemMoveParent_L;
        /// <summary>
        /// Hidden template made by Init. Each measure in ShowNotes is a copy of it, so all left
        /// measures share its size and layout.
        /// </summary>
        private RectTransform itemSpawnParent_L;
        private HorizontalLayoutGroup horizontalLayoutGroup_L;
        public TouchDownBtn TouchDownBtn_L;
        /// <summary>
        /// 顶部点击区域
        /// </summary>
        public RectTransform TouchDownBtnRt_L;
        public SkeletonGraphic DrumSpineAnim_L;
        public SkeletonGraphic[] ResultSpine_L;
        public SkeletonGraphic IconSpine_L;

        [Header("右手板面")]
        public RectTransform ItemMask_R;
        public RectTransform ItemMoveParent_R;
        private RectTransform itemSpawnParent_R;
        private HorizontalLayoutGroup horizontalLayoutGroup_R;
        public TouchDownBtn TouchDownBtn_R;
        public RectTransform TouchDownBtnRt_R;
        public SkeletonGraphic DrumSpineAnim_R;
        public SkeletonGraphic[] ResultSpine_R;
        public SkeletonGraphic IconSpine_R;

        [Header("UI")]
        public TextMeshProUGUI TitleTxt;
        public TextMeshProUGUI SubTitleTxt;
        public TextMeshProUGUI ProgressIndicationTxt;
        public RectTransform EvaluationPos;
        public RectTransform RecyclePos;
        /// <summary>
        /// Passed unchanged to every measure's Init as its movement direction.
        /// </summary>
        public Vector3 Direction;
        public RectTransform SafeArea;
        public RhythmTrainerBothHandsGameCompleteAnim RhythmTrainerBothHandsGameCompleteAnim;

        /// <summary>
        /// 背景
        /// </summary>
        public Image BgImage;
        /// <summary>
        /// 默认背景容器
        /// </summary>
        public GameObject DefultBgGo;
        /// <summary>
        /// 定制背景
        /// </summary>
        public Image CostumeBGImage;

        [Header("特效")]
        public RectTransform REffectStartPos;
        public RectTransform LEffectStartPos;
        public RectTransform[] REffectPaths;
        public RectTransform[] LEffectPaths;
        public RectTransform EffectEndPos;
        private ObjectPoolData poolData;
        public RectTransform EffectStarParent;
        public Sprite[] StarSprites;
        public Color[] EffStartColor;
        public Color[] EffEndColor;

        /// <summary>
        /// A single list reused for both dictionaries each frame, which keeps Update free of new
        /// allocations.
        /// </summary>
        private List<int> needRemoveHandsMeasureNoteKeys = new List<int>();
        private float lastFrameDeltaTime;
        /// <summary>
        /// Keyed by the measure's MeasureIndex. Dictionary.Add throws ArgumentException if the same
        /// index is shown twice for one hand before the first entry has been removed.
        /// </summary>
        private Dictionary<int, RhythmTrainerBothHandsMeasureNote> leftRhythmTrainerBothHandsMeasureNotes = new Dictionary<int, RhythmTrainerBothHandsMeasureNote>();
        private Dictionary<int, RhythmTrainerBothHandsMeasureNote> rightRhythmTrainerBothHandsMeasureNotes = new Dictionary<int, RhythmTrainerBothHandsMeasureNote>();
        private bool isFirstShowNote = true;
        private float elapsedSeconds;
        /// <summary>
        /// The newest measure of each hand. The next measure is chained one width to its right.
        /// </summary>
        private RectTransform lastMeasureRt_L;
        private RectTransform lastMeasureRt_R;
        /// <summary>
        /// 已完成背景颜色
        /// </summary>
        private Color32 completePerformColor = new Color32(142, 198, 63, 255);
        /// <summary>
        /// 需加强背景颜色
        /// </summary>
        private Color32 doubleHandReadingColor = new Color32(255, 226, 62, 255);

        /// <summary>
        /// Each hand has at most one running long-press tween. The float it drives is read through
        /// the getter and setter closures in StartLongPress.
        /// </summary>
        private TweenerCore<float, float, FloatOptions> leftTc;
        private float leftCurLongPressValue;
        private TweenerCore<float, float, FloatOptions> rightTc;
        private float rightCurLongPressValue;

        private void Update()
        {
            RhythmTrainerBothHandsMeasureNoteMove();
        }
        private void RhythmTrainerBothHandsMeasureNoteMove()
        {
            // One delta value from the HMTimer singleton, fetched for this component, is applied
            // to every measure of both hands in this frame.
            float deltaTime = Singleton<HMTimer>.Instance.DeltaTime(this) ;
            needRemoveHandsMeasureNoteKeys.Clear();
            // Keys are collected first and removed after the loop, because removing from a
            // Dictionary during foreach throws InvalidOperationException.
            foreach (var item in leftRhythmTrainerBothHandsMeasureNotes)
            {
                if (item.Value.Move(deltaTime))
                {
                    needRemoveHandsMeasureNoteKeys.Add(item.Key);
                }
                this.lastFrameDeltaTime = deltaTime;
            }

            for (int i = 0; i < needRemoveHandsMeasureNoteKeys.Count; i++)
            {
                leftRhythmTrainerBothHandsMeasureNotes.Remove(needRemoveHandsMeasureNoteKeys[i]);
            }

            needRemoveHandsMeasureNoteKeys.Clear();
            foreach (var item in rightRhythmTrainerBothHandsMeasureNotes)
            {
                if (item.Value.Move(deltaTime))
                {
                    needRemoveHandsMeasureNoteKeys.Add(item.Key);
                }
                this.lastFrameDeltaTime = deltaTime;
            }
            for (int i = 0; i < needRemoveHandsMeasureNoteKeys.Count; i++)
            {
                rightRhythmTrainerBothHandsMeasureNotes.Remove(needRemoveHandsMeasureNoteKeys[i]);
            }
            needRemoveHandsMeasureNoteKeys.Clear();
        }
        public async Task Init(RhythmSkillTypeEnum rhythmSkillTypeEnum)
        {
            // Gets or creates the object pool for the star-trailer prefab. ShowStar takes objects
            // from it, and its tween callback and OnDisable return them.
            poolData = Singleton<ObjectPoolManager>.Instance.TryGetPool("Star_Trailer ","Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Prefabs/StarTrailer/Star_Trailer.prefab", 0, 10, 20);

            RhythmTrainerBothHandsGameCompleteAnim.Init();
            elapsedSeconds = 0;
            isFirstShowNote = true;

            // Each Init call adds all four listeners again, so a second call on the same instance
            // would fire each handler twice.
            TouchDownBtn_L.OnPointerDownEvent.AddListener(TouchDownBtnLongPressStartL);
            TouchDownBtn_L.OnPointerUpEvent.AddListener(TouchDownBtnLongPressUpL);
            TouchDownBtn_R.OnPointerDownEvent.AddListener(TouchDownBtnLongPressStartR);
            TouchDownBtn_R.OnPointerUpEvent.AddListener(TouchDownBtnLongPressUpR);
            // A template is made per hand, offset one width to the right, so the first measure
            // starts just beyond the visible move parent.
            itemSpawnParent_L = InstantiateSpawnParent(ItemMoveParent_L, ItemMask_L);
            horizontalLayoutGroup_L = itemSpawnParent_L.GetComponent<HorizontalLayoutGroup>();

            itemSpawnParent_R = InstantiateSpawnParent(ItemMoveParent_R, ItemMask_R);
            horizontalLayoutGroup_R = itemSpawnParent_R.GetComponent<HorizontalLayoutGroup>();

            // Waiting one frame lets Unity compute the layout, so SafeArea.rect holds its real
            // size.
            await Awaiters.NextFrame;

            // Each touch area takes half the safe width and is shifted by a quarter of it, in
            // opposite directions. For a safe width of 1000, both areas are 500 wide, the left one
            // sits at x 250 and the right one at x -250.
            float width = SafeArea.rect.width / 2;
            RectTransform rt;
            rt = TouchDownBtnRt_L;
            rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
            rt.anchoredPosition = new Vector2(width / 2, rt.anchoredPosition.y);
            rt = TouchDownBtnRt_R;
            rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
            rt.anchoredPosition = new Vector2(-(width / 2), rt.anchoredPosition.y);
        }
        private RectTransform InstantiateSpawnParent(RectTransform ori, RectTransform parent)
        {
            RectTransform rt = Instantiate(ori, parent);
            // Shifting by the copy's own rect width puts it right next to the original.
            rt.localPosition += new Vector3(rt.rect.width, 0);
            return rt;
        }
        /// <summary>
        /// Each call builds one measure for one hand. The measure is a copy of that hand's spawn
        /// template, placed one measure width to the right of the previous measure of the same
        /// hand, so measures sit in a row with no gaps. A Hand.None call, or one without note infos,
        /// returns before anything is built, but it still starts the elapsed timer on the first call.
        /// </summary>
        public void ShowNotes(List<GameObject> noteGos, List<HMNoteInfo> list, Hand hand)
        {
            RhythmTrainerBothHandsMeasureNote measureNote;
            // Records the timer reading once, at the first ShowNotes since Init, whatever hand or
            // list comes with it.
            if (isFirstShowNote)
            {
                isFirstShowNote = false;
                elapsedSeconds = Singleton<HMTimer>.Instance.ElapsedSeconds;
            }

            if (hand == Hand.None || list == null || list.Count == 0)
            {
                return;
            }
            RectTransform rt = null;
            Dictionary<int, RhythmTrainerBothHandsMeasureNote> dictionary = null;
            if (hand == Hand.Right)
            {
                dictionary = rightRhythmTrainerBothHandsMeasureNotes;
                rt = Instantiate(itemSpawnParent_R, ItemMask_R);
                if (lastMeasureRt_R != null)
                {
                    // Example: the previous measure is at x 1200 and the width is 800, so the new
                    // one goes to 2000. The first measure keeps the template's offset position.
                    rt.anchoredPosition = new Vector2(lastMeasureRt_R.anchoredPosition.x + rt.rect.width, 0);
                }
                lastMeasureRt_R = rt;
            }
            else if (hand == Hand.Left)
            {
                dictionary = leftRhythmTrainerBothHandsMeasureNotes;
                rt = Instantiate(itemSpawnParent_L, ItemMask_L);
                if (lastMeasureRt_L != null)
                {
                    rt.anchoredPosition = new Vector2(lastMeasureRt_L.anchoredPosition.x + rt.rect.width, 0);
                }
                lastMeasureRt_L = rt;
            }
            HMNoteInfo note = null;
            // This branch handles a measure with no note GameObjects. The measure is still created
            // and tracked, but without the UI note list or width fractions.
            if (noteGos == null || noteGos.Count <= 0 || list == null || list.Count == 0)
            {
                note = list[0];
                measureNote = rt.gameObject.AddComponent<RhythmTrainerBothHandsMeasureNote>();
                float speed = GetSpeed(rt, note.GetMeasureTime());
                measureNote.Init(speed, noteGos, Direction, RecyclePos, note.MeasureIndex, note, hand, null, null);
                dictionary.Add(note.MeasureIndex, measureNote);
            }
            else
            {
                for (int i = 0; i < noteGos.Count; i++)
                {
                    // Reparenting keeps world position. Scale is reset to 1 and local z to 0, so
                    // the prefab is flat and unscaled inside the measure.
                    noteGos[i].transform.SetParent(rt);
                    noteGos[i].SetActive(true);
                    noteGos[i].transform.localScale = Vector3.one;
                    noteGos[i].transform.localPosition = new Vector3(noteGos[i].transform.localPosition.x, noteGos[i].transform.localPosition.y, 0);
                }
                var widthList = new List<float>();
                float measureTime = list[0].GetMeasureTime();
                int start = 0;
                float totalWidth = 0;
                var rhythmTraineUINoteList = new List<RhythmTraineUINote>();
                var fitWidthPercentList = new List<float>();
                // Each prefab uses as many consecutive entries of list as its Notes object has
                // children. list therefore needs at least the total child count, or list[j] throws
                // ArgumentOutOfRangeException.
                for (int i = 0; i < noteGos.Count; i++)
                {
                    var goRhythmTraineUINote = noteGos[i].GetComponent<RhythmTraineUINote>();
                    var end = start + goRhythmTraineUINote.Notes.childCount;
                    var noteList = new List<HMNoteInfo>();
                    for (int j = start; j < end; j++)
                    {
                        noteList.Add(list[j]);
                    }
                    start += goRhythmTraineUINote.Notes.childCount;
                    // The prefab's share of the measure is its summed note durations divided by
                    // the measure time. Example: a 2 s measure that is 800 wide, with notes of 0.5
                    // s and 0.5 s, gives a share of 0.5 and a width of 400.
                    var widthShare = GetPrefabGoTime(noteList) / measureTime;
                    var noteRt = goRhythmTraineUINote.transform as RectTransform;
                    float width = rt.rect.width * widthShare;
                    noteRt.sizeDelta = new Vector2(width, noteRt.sizeDelta.y);
                    // Position is the sum of the earlier prefab widths plus half of this one. In
                    // the example, the first prefab (400) goes to x 200, and a following 0.5 s
                    // prefab (200) goes to 400 + 100 = 500.
                    float dis = 0;
                    for (int j = 0; j < widthList.Count; j++)
                    {
                        dis += widthList[j];
                    }
                    dis += width / 2;
                    noteRt.anchoredPosition = new Vector2(dis, 0);
                    widthList.Add(width);
                    // totalWidth is still the offset before this prefab, because it is only
                    // increased at the end of the loop body.
                    goRhythmTraineUINote.SetFit(noteList, rt.rect.width, totalWidth);
                    rhythmTraineUINoteList.Add(goRhythmTraineUINote);
                    // Stores the width this prefab ended up with, as a fraction of the measure
                    // width, read back from its rect after sizeDelta was set.
                    float endWidthPercent = noteRt.rect.width / rt.rect.width;
                    fitWidthPercentList.Add(endWidthPercent);
                    // totalWidth adds up the widths laid out so far and gives the next prefab's
                    // starting offset inside the measure.
                    totalWidth += noteRt.rect.width;
                }

                note = list[0];
                measureNote = rt.gameObject.AddComponent<RhythmTrainerBothHandsMeasureNote>();
                float speed = GetSpeed(rt, note.GetMeasureTime());
                measureNote.Init(speed, noteGos, Direction, RecyclePos, note.MeasureIndex, note, hand, rhythmTraineUINoteList, fitWidthPercentList);
                dictionary.Add(note.MeasureIndex, measureNote);
            }

            // The approach time grows with the distance to the move parent, measured in measure
            // widths. Example: a 2 s measure placed 3 widths away gives 6 s, so every measure
            // travels one width per measure time.
            float totalSecond = note.GetMeasureTime();
            switch (hand)
            {
                case Hand.Right:
                    float a = (rt.anchoredPosition.x - ItemMoveParent_R.anchoredPosition.x) / rt.rect.width;
                    totalSecond = totalSecond * a;
                    break;
                case Hand.Left:
                    float b = (rt.anchoredPosition.x - ItemMoveParent_L.anchoredPosition.x) / rt.rect.width;
                    totalSecond = totalSecond * b;
                    break;
            }

            // Movement happens in two linear stages. First the measure moves to the target x over
            // the approach time. Then it slides left by one panel width over one measure time, and
            // only after that is it marked as allowed to recycle.
            measureNote.transform.DOMoveX(ItemMoveParent_R.position.x, totalSecond)
                .SetEase(Ease.Linear).OnComplete(() =>
                {
                    measureNote.transform.DOLocalMoveX(-ItemMoveParent_R.rect.width, note.GetMeasureTime())
                          .SetEase(Ease.Linear).onComplete = () =>
                          {
                              measureNote.IsAllowRecycle = true;
                          };
                });
        }
        private float GetPrefabGoTime(List<HMNoteInfo> list)
        {
            // A null list counts as zero seconds. An empty list also gives zero.
            if (list == null)
            {
                return 0;
            }
            float time = 0;
            for (int i = 0; i < list.Count; i++)
            {
                time += list[i].NoteDurationTime;
            }
            return time;
        }
        public float GetSpeed(RectTransform parent, float time)
        {
            // Speed in rect units per second. Example: width 800 over 2 s gives 400. A time of 0
            // gives an infinite float instead of an exception.
            return parent.rect.width / time;
        }

        public void SetTitle(RhythmTrainerDisplayData displayData)
        {
            TitleTxt.text = displayData.BookName;
            SubTitleTxt.text = displayData.SongName;
        }

        /// <summary>
        /// 进度指示
        /// </summary>
        /// <param name="curCount">当前计数 </param>
        /// <param name="totalCount">总的音符数量</param>
        public void ProgressIndication(int curCount, int totalCount)
        {
            // Shows text such as "3/10" and passes the same counts to the completion animation.
            ProgressIndicationTxt.text = string.Format("{0}/{1}", curCount, totalCount);
            RhythmTrainerBothHandsGameCompleteAnim.SetProgress(curCount, totalCount);
        }

        private void TouchDownBtnLongPressStartL()
        {
            // 在合适的时机播放鼓锤动画和评判
            DrumSpineAnim_L.AnimationState.SetAnimation(0, "Shoot", false);

            // The evaluator gets 1 for the left hand and 0 for the right, which is not the same as
            // the Hand enum values (Left = 2, Right = 1).
            Singleton<HMRhythmEvaluator>.Instance.Evaluate(1);
        }
        private void TouchDownBtnLongPressUpL()
        {
            // 在合适的时机播放鼓锤动画和评判
            DrumSpineAnim_L.AnimationState.SetAnimation(0, "Release", false);

            // The release handler matches the press handler: the "Release" animation, then
            // EvaluateUp with the same hand index.
            Singleton<HMRhythmEvaluator>.Instance.EvaluateUp(1);
        }
        private void TouchDownBtnLongPressStartR()
        {
            // 在合适的时机播放鼓锤动画和评判
            DrumSpineAnim_R.AnimationState.SetAnimation(0, "Shoot", false);

            Singleton<HMRhythmEvaluator>.Instance.Evaluate(0);
        }
        private void TouchDownBtnLongPressUpR()
        {
            // 在合适的时机播放鼓锤动画和评判
            DrumSpineAnim_R.AnimationState.SetAnimation(0, "Release", false);

            Singleton<HMRhythmEvaluator>.Instance.EvaluateUp(0);
        }

        /// <summary>
        /// 播放评价结果
        /// </summary>
        public void PlayResultSpine(Hand hand, HMEvaluationResult result)
        {
            // Only results whose integer value is 1 to 3 are shown. The value minus one selects
            // the spine, so each ResultSpine array needs at least three entries.
            var intResult = (int)result;
            if (intResult < 1 || intResult > 3)
            {
                return;
            }
            SkeletonGraphic skeletonGraphic = null;
            SkeletonGraphic goIcon = null;
            if (hand == Hand.Right)
            {
                skeletonGraphic = ResultSpine_R[intResult - 1];
                goIcon = IconSpine_R;
            }
            else if (hand == Hand.Left)
            {
                skeletonGraphic = ResultSpine_L[intResult - 1];
                goIcon = IconSpine_L;
            }
            // The spine object is activated if needed, and its "animation" track 0 is restarted
            // without looping, so repeated results replay it from the start.
            if (skeletonGraphic != null)
            {
                if (!skeletonGraphic.gameObject.activeSelf)
                {
                    skeletonGraphic.gameObject.SetActive(true);
                }
                skeletonGraphic.AnimationState.SetAnimation(0, "animation", false);
            }
            if (goIcon != null)
            {
                // The icon spine is handed to the shared spine helper, which plays the variant for
                // this result.
                Singleton<DataManager>.Instance.Spine.PlayRhythmTrainerResultSpine(goIcon, result);
            }
            //评价结果为准确或大致，需要显示星光特效
            if (intResult == 1 || intResult == 2)
            {
                ShowStar(hand);
            }
        }
        private void ShowStar(Hand hand)
        {
            var starGo = poolData.GetObject();
            starGo.transform.SetParent(EffectStarParent);
            starGo.transform.localScale = Vector3.one;
            // One random index picks the sprite and both trail colours, so EffStartColor and
            // EffEndColor must be at least as long as StarSprites.
            int index = UnityEngine.Random.Range(0, StarSprites.Length);
            starGo.transform.Find("Star").GetComponent<SpriteRenderer>().sprite = StarSprites[index];
            TrailRenderer trailRenderer = starGo.GetComponent<TrailRenderer>();
            trailRenderer.startColor = EffStartColor[index];
            trailRenderer.endColor = EffEndColor[index];
            Vector3[] poses = null;
            switch (hand)
            {
                case Hand.Right:
                    // The star starts at the hand's start point, and the path points are converted
                    // to world positions at this moment.
                    starGo.transform.position = REffectStartPos.position;
                    poses = new Vector3[REffectPaths.Length];
                    for (int i = 0; i < poses.Length; i++)
                    {
                        poses[i] = REffectPaths[i].position;
                    }
                    break;
                case Hand.Left:
                    starGo.transform.position = LEffectStartPos.position;
                    poses = new Vector3[LEffectPaths.Length];
                    for (int i = 0; i < poses.Length; i++)
                    {
                        poses[i] = LEffectPaths[i].position;
                    }
                    break;
            }
            // The star follows a CatmullRom curve through the path points for one second, then
            // goes back to the pool.
            Tween tween = starGo.transform.DOPath(poses, 1, PathType.CatmullRom);
            tween.onComplete = () =>
            {
                poolData.Recycle(starGo);
            };
        }
        private void Awake()
        {
            
        }
        private void OnDisable()
        {
            // Any star still in flight has its tween killed, so the completion callback does not
            // run. It is recycled here directly instead.
            for (int i = 0; i < EffectStarParent.childCount; i++)
            {
                Transform tf = EffectStarParent.GetChild(i);
                tf.DOKill();
                poolData.Recycle(tf.gameObject);
            }
        }
        public void PlayCompleteAnim(Action completeCallBack)
        {
            RhythmTrainerBothHandsGameCompleteAnim.PlayAnim(completeCallBack);
        }

        /// <summary>
        /// A custom background is used only when the asset holds a Sprite. A null asset, or any
        /// other asset type, falls back to the default background for the skill type.
        /// </summary>
        public void SetTheme(RhythmSkillTypeEnum rhythmSkillTypeEnum, Asset asset)
        {
            if (asset != null)
            {
                Sprite sprite = asset.asset as Sprite;
                if (sprite != null)
                {
                    CostumeBGImage.gameObject.SetActive(true);
                    DefultBgGo.SetActive(false);
                    CostumeBGImage.sprite = sprite;
                }
                else
                {
                    SetDefultTheme(rhythmSkillTypeEnum);
                }
            }
            else
            {
                SetDefultTheme(rhythmSkillTypeEnum);
            }
        }

        private void SetDefultTheme(RhythmSkillTypeEnum rhythmSkillTypeEnum)
        {
            CostumeBGImage.gameObject.SetActive(false);
            DefultBgGo.SetActive(true);
            // Only the two handled skill types change the colour. Any other value leaves BgImage's
            // current colour unchanged.
            switch (rhythmSkillTypeEnum)
            {
                case RhythmSkillTypeEnum.DoubleHandReading:
                    BgImage.color = doubleHandReadingColor;
                    break;
                case RhythmSkillTypeEnum.CompletePerform:
                    BgImage.color = completePerformColor;
                    break;
                default:
                    break;
            }
        }

        public void StartLongPress(float startValue, float endValue, float duration, int measureIndex, Hand hand)
        {
            // Starting a new press on a hand kills that hand's running tween, so only one progress
            // value per hand is animated at a time.
            switch (hand)
            {
                case Hand.Right:
                    if (rightTc != null)
                    {
                        rightTc.Kill();
                        rightTc = null;
                    }
                    rightCurLongPressValue = startValue;
                    // Moves the value linearly from startValue to endValue. Example: 0 to 1 over 2
                    // s gives 0.5 after one second. Every update passes the current value to the
                    // measure with this index.
                    rightTc = DOTween.To(() => { return rightCurLongPressValue; }, x => { rightCurLongPressValue = x; }, endValue, duration);
                    rightTc.SetEase(Ease.Linear);
                    rightTc.onUpdate = () =>
                    {
                        SetLongPressProgress(rightCurLongPressValue, measureIndex, hand);
                    };
                    // On natural completion the field is cleared, so EndLongPress will not kill a
                    // tween that has already finished.
                    rightTc.onComplete = () =>
                    {
                        rightTc = null;
                    };
                    break;
                case Hand.Left:
                    if (leftTc != null)
                    {
                        leftTc.Kill();
                        leftTc = null;
                    }
                    leftCurLongPressValue = startValue;
                    leftTc = DOTween.To(() => { return leftCurLongPressValue; }, x => { leftCurLongPressValue = x; }, endValue, duration);
                    leftTc.SetEase(Ease.Linear);
                    leftTc.onUpdate = () =>
                    {
                        SetLongPressProgress(leftCurLongPressValue, measureIndex, hand);
                    };
                    leftTc.onComplete = () =>
                    {
                        leftTc = null;
                    };
                    break;
            }
        }


        /// <summary>
        /// If the measure has already been removed by Update, or was never shown for that hand, the
        /// progress value is dropped.
        /// </summary>
        private void SetLongPressProgress(float f, int measureIndex, Hand hand)
        {
            switch (hand)
            {
                case Hand.Right:
                    if (rightRhythmTrainerBothHandsMeasureNotes.ContainsKey(measureIndex))
                    {
                        rightRhythmTrainerBothHandsMeasureNotes[measureIndex].SetLongPressProgress(f, measureIndex, hand);
                    }
                    break;
                case Hand.Left:
                    if (leftRhythmTrainerBothHandsMeasureNotes.ContainsKey(measureIndex))
                    {
                        leftRhythmTrainerBothHandsMeasureNotes[measureIndex].SetLongPressProgress(f, measureIndex, hand);
                    }
                    break;
            }
        }

        /// <summary>
        /// Kill stops the tween without calling its onComplete, so the measure keeps the last
        /// progress value it was given.
        /// </summary>
        public void EndLongPress(Hand hand)
        {
            switch (hand)
            {
                case Hand.Right:
                    if (rightTc != null)
                    {
                        rightTc.Kill();
                        rightTc = null;
                    }
                    break;
                case Hand.Left:
                    if (leftTc != null)
                    {
                        leftTc.Kill();
                        leftTc = null;
                    }
                    break;
            }
        }
    }
}
