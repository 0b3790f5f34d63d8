/*
 * Lays out and animates the notes of a scrolling, row-based rhythm trainer whose rows come from
 * RhythmTrainerVerticalMove. ShowNotes fills a row with note prefabs sized by duration, while
 * ShowPoint, PlayNoteElementsAnim and SetLongPressProgress act on the row chosen by curIndex.
 * MoveRow scrolls the rows by one slot, then clears row 2, refills it with the next notes and
 * resets curIndex to 0. An offset of half a note's width, found on the first ShowNotes, shifts hit
 * points and the beat marker so they line up with the notes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DaldeZo.VelsaTec.Model;
using TMPro;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Common;
using DaldeZo.VelsaTec.UI;
using VEngine;

namespace DaldeZo.VelsaTec
{
    //横版跑动的音符ui
    public class RhythmTraineUINoteCrtl_Vertical : RhythmTraineUINoteBaseCtrl
    {
        public RhythmTrainerVerticalMove RhythmTrainerVerticalMove;

        public RectTransform PointParent;
        public TextMeshProUGUI logText;
        public GameObject DefultBgGo;
        public Image CostumeBGImage;
        public Image BgImage;
        public Image[] LightImages;

        public Sprite[] LightsSprites;
        public SkeletonGraphic IconHakSpine;

        /// <summary>
        /// Row index used by ShowPoint, PlayNoteElementsAnim and SetLongPressProgress; it is 1
        /// while a scroll runs and 0 once it ends.
        /// </summary>
        private int curIndex = 0;
        /// <summary>
        /// Seconds a one-row scroll takes; StartMove turns it into a speed.
        /// </summary>
        private float moveDur = 0.1f;

        public RectTransform BeatTriangleIcon;
        public RectTransform BeatTriangleParent;

        private Color32 bgColorForSightReading = new Color32(0x52, 0xC0, 0xFB, 0xFF);
        private Color32 bgColorForReading = new Color32(0xFE, 0xC4, 0X58, 0xFF);
        private float animDuration = 0.1f;
        /// <summary>
        /// Beat marker end points are computed once by InitBeatTriangleIconPos, and
        /// isInitBeatTriangleIconPos stops later calls from recomputing them.
        /// </summary>
        private Vector2 BeatTriangleIconStartPos;
        private Vector2 BeatTriangleIconTargetPos;
        private bool isInitBeatTriangleIconPos = false;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Subscribes only while enabled, paired with the removal in OnDisable, so a disabled panel
        /// does not keep receiving logs.
        /// </summary>
        private void OnEnable()
        {
            Singleton<EventCenter>.Instance.AddListener<string>(
                EventCenter.EventType.OnLogReceive, OnLogReceive);
        }

        private void OnDisable()
        {
            Singleton<EventCenter>.Instance.RemoveListener<string>(
                EventCenter.EventType.OnLogReceive, OnLogReceive);
        }

        private void OnLogReceive(string log)
        {
            // Appends each log with a "||" separator; nothing in this class clears the text.
            logText.text += log + "||";
        }


        /// <summary>
        /// Reading uses bgColorForReading with LightsSprites[0], while SightReading and
        /// ReadingChallenge share bgColorForSightReading with LightsSprites[1]. Any other value
        /// leaves the theme unchanged, and LightsSprites needs at least two entries.
        /// </summary>
        private void SetDefultTheme(RhythmSkillTypeEnum rhythmSkillTypeEnum)
        {
            //暂时没有多样的背景主题，先设置线框颜色
            switch (rhythmSkillTypeEnum)
            {
                case RhythmSkillTypeEnum.Reading:
                    SetDefultTheme(bgColorForReading, LightsSprites[0]);
                    break;
                case RhythmSkillTypeEnum.SightReading:
                    SetDefultTheme(bgColorForSightReading, LightsSprites[1]);
                    break;
                case RhythmSkillTypeEnum.ReadingChallenge:
                    SetDefultTheme(bgColorForSightReading, LightsSprites[1]);
                    break;
            }
        }
        private void SetDefultTheme(Color32 bgColor, Sprite lightSpr)
        {
            BgImage.color = bgColor;
            for (int i = 0; i < LightImages.Length; i++)
            {
                LightImages[i].sprite = lightSpr;
            }
        }

        /// <summary>
        /// Hides hit points and sets curIndex to 1 so calls made during the scroll target the
        /// incoming row. When the scroll ends, the row now at index 2 is emptied of notes and
        /// points and refilled.
        /// </summary>
        public void MoveRow(List<GameObject> noteGos, List<HMNoteInfo> list)
        {
            PointParent.gameObject.SetActive(false);
            curIndex = 1;
            RhythmTrainerVerticalMove.StartMove(moveDur, () =>
            {
                curIndex = 0;
                PointParent.gameObject.SetActive(true);
                ClearNotes(2);
                ClearPoint(2);
                ShowNotes(noteGos, list, 2);
            });
        }

        /// <summary>
        /// Does nothing when either list is null or empty. Prefabs are consumed in order and each
        /// takes as many entries from list as it has note children, so list must hold at least that
        /// total.
        /// </summary>
        public override void ShowNotes(List<GameObject> noteGos, List<HMNoteInfo> list, int index)
        {
            if (noteGos == null || noteGos.Count <= 0 || list == null || list.Count == 0)
            {
                return;
            }
            var item = RhythmTrainerVerticalMove.GetItem(index);
            item.NoteGoList = noteGos;
            // NoteElements is emptied only by ClearNotes, so callers clear a row before refilling
            // it, as MoveRow does.
            if (item.rhythmTraineUINotes.Count > 0)
            {
                item.rhythmTraineUINotes.Clear();
                item.rhythmTraineUINoteProgress.Clear();
            }
            for (int i = 0; i < item.NoteGoList.Count; i++)
            {
                item.NoteGoList[i].transform.SetParent(item.NoteParent);
                item.NoteGoList[i].SetActive(true);
                item.NoteGoList[i].transform.localScale = Vector3.one;
                item.NoteGoList[i].transform.localPosition = new Vector3(
                    item.NoteGoList[i].transform.localPosition.x,
                    item.NoteGoList[i].transform.localPosition.y, 0);

                //当前横版模式要用到的组件是Notes里面的子对象，对应的四个音符
                var notes = item.NoteGoList[i].transform.Find("Notes");
                //记录具体音符的高亮图
                for (int j = 0; j < notes.childCount; j++)
                {
                    var note = notes.GetChild(j);
                    // Elements are added in prefab order, then child order, giving the flat index
                    // that PlayNoteElementsAnim uses.
                    item.NoteElements.Add(note);
                    if (!isGetedNotePointWidth)
                    {
                        // Measured once, from the first note: half its width as a fraction of
                        // PointParent's width. For example, a note 60 wide in a PointParent 1000
                        // wide gives 30 / 1000 = 0.03.
                        float noteWidth = (note as RectTransform).rect.width / 2;
                        pointAndNotePointOffset = noteWidth / PointParent.rect.width;
                        isGetedNotePointWidth = true;
                    }
                }
            }

            // Runs after the offset is known, because the marker positions are computed from it
            // only once.
            InitBeatTriangleIconPos();

            List<float> sizeList = new List<float>();
            // The measure length, taken from the first note, is the time that fills the row's full
            // width.
            float time = list[0].GetMeasureTime();
            int noteIndex = 0;
            float totalWidth = 0;
            for (int i = 0; i < item.NoteGoList.Count; i++)
            {
                var trui = item.NoteGoList[i].GetComponent<RhythmTraineUINote>();
                int k = noteIndex + trui.Notes.childCount;
                List<HMNoteInfo> noteChilds = new List<HMNoteInfo>();
                for (int j = noteIndex; j < k; j++)
                {
                    noteChilds.Add(list[j]);
                }
                noteIndex += trui.Notes.childCount;
                // Each prefab's width is the row width times its share of the measure. Durations
                // 0.5 + 0.5 in a 2 s measure on an 800-wide row give a width of 400; with 200
                // already used, its centre sits at 200 + 200 = 400.
                float f = GetPrefabGoTime(noteChilds) / time;
                RectTransform rt = trui.transform as RectTransform;
                float size = item.NoteParent.rect.width * f;
                rt.sizeDelta = new Vector2(size, rt.sizeDelta.y);
                // Sums the earlier widths so each prefab starts where the previous one ended;
                // anchoredPosition is then set to the prefab's centre.
                float pos = 0;
                for (int j = 0; j < sizeList.Count; j++)
                {
                    pos += sizeList[j];
                }
                pos += size / 2;
                rt.anchoredPosition = new Vector2(pos, 0);
                sizeList.Add(size);

                // totalWidth is the combined width of the prefabs already placed in this row.
                trui.SetFit(noteChilds, item.NoteParent.rect.width, totalWidth);
                item.rhythmTraineUINotes.Add(trui);

                //获取note版块的宽度的百分比，用于滑动块
                float progress = rt.rect.width / item.NoteParent.rect.width;
                // Share of the row this prefab covers; SetLongPressProgress walks these shares to
                // find the prefab under a position.
                item.rhythmTraineUINoteProgress.Add(progress);

                //记录时间长度
                totalWidth += rt.rect.width;
            }
        }

        /// <summary>
        /// Returns the row's note objects to RhythmicPatternsManager and drops the cached
        /// references, leaving the row ready for ShowNotes.
        /// </summary>
        public override void ClearNotes(int index = 0)
        {
            var item = RhythmTrainerVerticalMove.GetItem(index);
            if (item.NoteElements != null)
            {
                item.NoteElements.Clear();
            }
            if (item.NoteGoList != null)
            {
                Singleton<RhythmicPatternsManager>.Instance.RecycleNote(item.NoteGoList);
                item.NoteGoList = null;
            }

            item.rhythmTraineUINoteProgress.Clear();
            item.rhythmTraineUINotes.Clear();
        }

        /// <summary>
        /// Hides each point and its children, then recycles the parent of the first point.
        /// ShowPoint puts points under PointParent, so that one parent holds them.
        /// </summary>
        public override void ClearPoint(int index = 0)
        {
            var item = RhythmTrainerVerticalMove.GetItem(index);
            if (item.Points != null)
            {
                foreach (var g in item.Points)
                {
                    for (int i = 0; i < g.transform.childCount; i++)
                    {
                        g.transform.GetChild(i).gameObject.SetActive(false);
                    }
                    g.SetActive(false);
                }
                if (item.Points.Count > 0)
                {
                    Singleton<RhythmicPatternsManager>.Instance.RecyclePoint(item.Points[0].transform.parent);
                }
                item.Points.Clear();
            }
        }

        /// <summary>
        /// f is the position along the row as a fraction of its width. For example, f = 0.25 with
        /// offset 0.03 and a 1000-wide PointParent places the point at 280. The point is stored on
        /// the current row so that ClearPoint can recycle it later.
        /// </summary>
        public override void ShowPoint(float f, GameObject pointGo, HMEvaluationResult result)
        {
            var item = RhythmTrainerVerticalMove.GetItem(curIndex);
            var PointRt = pointGo.GetComponent<RectTransform>();
            PointRt.SetParent(PointParent);
            PointRt.localScale = Vector3.one;
            PointRt.localPosition = new Vector3(
                PointRt.localPosition.x, PointRt.localPosition.y, 0);

            f += pointAndNotePointOffset;

            //设置位置由小部分的偏差用于对齐
            float pos = PointParent.rect.width * f;
            PointRt.anchoredPosition = new Vector2(pos, 0);

            item.Points.Add(pointGo);

            ///播放spine动效
            Singleton<DataManager>.Instance.Spine.PlayRhythmTrainerResultSpine(IconHakSpine, result);
        }

        /// <summary>
        /// index is the flat note index built in ShowNotes, and out-of-range values are ignored.
        /// The note grows to 1.3 and shrinks back to 1, with each step taking animDuration.
        /// </summary>
        public override void PlayNoteElementsAnim(int index)
        {
            var item = RhythmTrainerVerticalMove.GetItem(curIndex);
            if (index < 0 || index >= item.NoteElements.Count)
            {
                return;
            }
            //放大后缩小
            item.NoteElements[index].DOScale(1.3f, animDuration).onComplete = () =>
            {
                item.NoteElements[index].DOScale(1f, animDuration);
            };
        }

        public override void SetBeatProgressSlider(float f)
        {
        }

        /// <summary>
        /// Total duration of a prefab's notes; a null list gives 0, which makes that prefab zero
        /// width.
        /// </summary>
        private float GetPrefabGoTime(List<HMNoteInfo> list)
        {
            if (list == null)
            {
                return 0f;
            }
            float sum = 0f;
            for (int i = 0; i < list.Count; i++)
            {
                sum += list[i].NoteDurationTime;
            }
            return sum;
        }

        /// <summary>
        /// Moves the beat marker linearly across BeatTriangleParent over the given time. DOKill
        /// stops any tween left from the previous beat before the marker snaps to the start. When
        /// the move ends, the marker hides if isLast is set and otherwise returns to the start.
        /// </summary>
        public override void StartUpdateBeatProgress(float time, bool isLast = false)
        {
            if (!BeatTriangleParent.gameObject.activeSelf)
            {
                BeatTriangleParent.gameObject.SetActive(true);
            }
            InitBeatTriangleIconPos();
            BeatTriangleIcon.DOKill();
            BeatTriangleIcon.anchoredPosition = BeatTriangleIconStartPos;
            BeatTriangleIcon.DOAnchorPos(BeatTriangleIconTargetPos, time).SetEase(Ease.Linear).onComplete = () =>
            {
                if (isLast)
                {
                    BeatTriangleParent.gameObject.SetActive(false);
                }
                else
                {
                    BeatTriangleIcon.anchoredPosition = BeatTriangleIconStartPos;
                }
            };
        }

        private void InitBeatTriangleIconPos()
        {
            if (!isInitBeatTriangleIconPos)
            {
                isInitBeatTriangleIconPos = true;
                BeatTriangleIconStartPos = new Vector2(CalculateBeatProgressPos(0), BeatTriangleIcon.anchoredPosition.y);
                BeatTriangleIconTargetPos = new Vector2(CalculateBeatProgressPos(1), BeatTriangleIcon.anchoredPosition.y);
            }
        }

        /// <summary>
        /// Maps progress from 0 to 1 onto an x position with the note offset added. With width 1000
        /// and offset 0.03, 0 gives 30 and 1 gives 1030.
        /// </summary>
        private float CalculateBeatProgressPos(float f)
        {
            f += pointAndNotePointOffset;
            return BeatTriangleParent.rect.width * f;
        }

        /// <summary>
        /// A Sprite asset replaces the default background. A null asset, or one that is not a
        /// Sprite, falls back to the default background tinted for the skill type.
        /// </summary>
        public override void SetTheme(RhythmSkillTypeEnum rhythmSkillTypeEnum, Asset asset)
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
                    CostumeBGImage.gameObject.SetActive(false);
                    DefultBgGo.SetActive(true);
                    SetDefultTheme(rhythmSkillTypeEnum);
                }
            }
            else
            {
                CostumeBGImage.gameObject.SetActive(false);
                DefultBgGo.SetActive(true);
                SetDefultTheme(rhythmSkillTypeEnum);
            }
        }

        /// <summary>
        /// Finds the first block whose running share total reaches f, then turns f into progress
        /// within that block. For example, with shares [0.25, 0.5, 0.25] and f = 0.5, the second
        /// block is chosen (total 0.75). The result is (0.5 − 0.25) / 0.5 = 0.5, then divided by
        /// LongPressRatio. If f is beyond the total, the last block is used and shows full; a row
        /// with no blocks shows nothing.
        /// </summary>
        protected override void SetLongPressProgress(float f)
        {
            var item = RhythmTrainerVerticalMove.GetItem(curIndex);
            //记录note的数量
            int totalCount = item.rhythmTraineUINotes.Count;
            if (totalCount == 0)
            {
                return;
            }
            float blockShare = 0f;
            float blockProgress = 0f;
            int index = 0;
            for (int i = 0; i < totalCount; i++)
            {
                float runningShare = 0f;
                for (int j = 0; j <= i; j++)
                {
                    runningShare += item.rhythmTraineUINoteProgress[j];
                }
                if (f <= runningShare || i == totalCount - 1)
                {
                    blockShare = item.rhythmTraineUINoteProgress[i];
                    blockProgress = runningShare - f;
                    index = i;
                    break;
                }
            }
            // Turns the distance left to the block's end into the distance covered inside it.
            blockProgress = blockShare - blockProgress;
            blockProgress /= blockShare;
            blockProgress /= LongPressRatio;
            item.rhythmTraineUINotes[index].SetLongPressProgress(blockProgress);
        }
    }
}
