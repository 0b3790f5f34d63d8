/*
 * Drives a vertical, endlessly wrapping wheel of DateItem rows that offers either a run of years
 * or the twelve months. Awake records each child's start position. Init runs from Start when
 * IsAutoInit is set, or from InitDate; it restores those positions, builds the table of snap slots
 * and fills the rows from the data array. Update moves the rows while the pointer is held, then
 * coasts on the last drag delta, then creeps in one direction until AutoSlidStop snaps the rows
 * onto slots and raises ArriveCallBack. MoveObj moves a row that leaves the ±HYLimit band to the
 * other end and gives it the next or previous value, so the wheel loops.
 */
using System;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Logs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DaldeZo.VelsaTec.UI
{
    /// <summary>
    /// The children must be an even number of DateItem rows, each with a RectTransform.
    /// </summary>
    public class DragSelectDate : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        #region Field

        /// <summary>
        /// Chooses which data Init builds; InitDate(type, max) overwrites it.
        /// </summary>
        public DragSelectDateType MDragSelectDateType;

        public bool IsAutoInit;

        /// <summary>
        /// Colour of a row at the focus position; within half a row height of it, MoveObj blends
        /// this toward OtherColor.
        /// </summary>
        public Color FoucsColor;

        public Color OtherColor;

        /// <summary>
        /// Scales all motion: distance per frame while dragging, coasting and snapping, and the
        /// rate at which coasting slows.
        /// </summary>
        public float moveSpeed = 10;

        /// <summary>
        /// Half-height of the wrapping band: a row pushed above it reappears near -HYLimit, and the
        /// reverse. It is also the extra top slot in itemYPoss.
        /// </summary>
        public float HYLimit = 272.78f;

        /// <summary>
        /// Raised on every press, before any movement.
        /// </summary>
        public Action PointDownCallBack;

        /// <summary>
        /// Raised when the wheel settles, either after a snap in AutoSlidStop or on a release with
        /// no vertical travel and no coasting.
        /// </summary>
        public Action ArriveCallBack;

        /// <summary>
        /// Y of the middle slot, taken from itemYPoss in Init; the focus tests compare each row's
        /// Abs(y) against it.
        /// </summary>
        private float focusPos;

        /// <summary>
        /// Values the wheel cycles through; each row's DateItem.Index points into this array.
        /// </summary>
        private int[] data;

        /// <summary>
        /// 是否按下
        /// </summary>
        private bool isDown;

        /// <summary>
        /// 鼠标按下位置
        /// </summary>
        private Vector2 startPos;

        /// <summary>
        /// 鼠标抬起位置
        /// </summary>
        private Vector2 endPos;

        /// <summary>
        /// Pointer position in the last frame while pressed, so each frame moves only by that
        /// frame's delta.
        /// </summary>
        private Vector2 prevMousePos;

        private float itemHeight;

        /// <summary>
        /// 是否自动滑动
        /// </summary>
        private bool isAutoSlid = false;

        /// <summary>
        /// 获取滑动方向只获取一次
        /// </summary>
        private bool isGetSlidDir;

        /// <summary>
        /// Rows in the order MoveObj keeps: a row wrapped to the top goes to the front, and a row
        /// wrapped to the bottom goes to the end.
        /// </summary>
        private List<DateItem> listItem = new List<DateItem>();

        /// <summary>
        /// Indexed by child position; Init uses it to put each row back where it started.
        /// </summary>
        private List<Vector2> listItemOriginalPos = new List<Vector2>();

        /// <summary>
        /// Snap slots: element 0 is HYLimit, followed by each row's starting y in list order, so it
        /// has one more entry than there are rows.
        /// </summary>
        private List<float> itemYPoss = new List<float>();

        /// <summary>
        /// Tolerance, in anchored units, for the focus tests and for a row counting as arrived at
        /// its slot.
        /// </summary>
        private float arriveDistance = 15;

        /// <summary>
        /// true向上滑
        /// </summary>
        private bool isUp;

        /// <summary>
        /// -1 means no limit was given, and the year list then ends at the current year.
        /// </summary>
        private int mMaxDate = -1;

        /// <summary>
        /// Set while coasting after release, so that a release at the press height still snaps
        /// instead of stopping at once.
        /// </summary>
        private bool isInertiaForce;

        /// <summary>
        /// Number of years in the year list.
        /// </summary>
        private int yearCount = 90;

        /// <summary>
        /// Holds the last frame's drag delta while pressed; after release it becomes the coasting
        /// speed and decays toward zero.
        /// </summary>
        private float pointUpYOffset;

        /// <summary>
        /// Limit on a single frame's delta, used while dragging and while coasting.
        /// </summary>
        private float maxYOffsetPos = 50;

        /// <summary>
        /// Coasting continues while the speed is at least this value; the value is also the speed
        /// factor of the snapping crawl.
        /// </summary>
        private float autoStopValue = 20;

        #endregion

        #region Uinty方法

        /// <summary>
        /// Cancels any snap in progress; the coasting speed is not cleared here, but the next
        /// frame's drag delta replaces it.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            this.isDown = true;
            this.prevMousePos = Input.mousePosition;
            this.startPos = prevMousePos;
            this.isAutoSlid = false;

            PointDownCallBack?.Invoke();
        }

        /// <summary>
        /// Hands motion over to Update's coast-then-snap path; clearing isGetSlidDir lets the snap
        /// direction be chosen again for this release.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            isDown = false;
            isAutoSlid = true;
            endPos = Input.mousePosition;
            isGetSlidDir = false;
            isUp = false;
        }

        private void Awake()
        {
            // Records start positions once, in child order, so every later Init can undo earlier
            // scrolling.
            for (int i = 0; i < this.transform.childCount; i++)
            {
                var info_rectTransform = this.transform.GetChild(i).GetComponent<RectTransform>();
                if (info_rectTransform != null)
                {
                    listItemOriginalPos.Add(info_rectTransform.anchoredPosition);
                }
                else
                {
                    Log.Error("没有找到RectTransform，请检查！");
                }
            }
        }

        private void Start()
        {
            if (IsAutoInit)
            {
                this.Init();
            }
        }

        #endregion

        #region 接口方法
        public void InitDate(DragSelectDateType dragSelectDateType, int maxDate)
        {
            MDragSelectDateType = dragSelectDateType;
            this.mMaxDate = maxDate;
            this.Init();
        }
        public void InitDate()
        {
            this.Init();
        }

        private void Init()
        {
            // The slot layout needs an even number of rows; an odd count leaves the wheel unset.
            if (this.transform.childCount % 2 != 0)
            {
                Log.Error("子物体的数量需要为双数，请检查！");
                return;
            }

            listItem.Clear();
            for (int i = 0; i < this.transform.childCount; i++)
            {
                var info = this.transform.GetChild(i).GetComponent<DateItem>();
                if (info != null)
                {
                    info.Init();
                    // Puts the row back at its recorded start position, undoing any scrolling from
                    // earlier use.
                    info.RectTransform.anchoredPosition = listItemOriginalPos[i];
                    this.listItem.Add(info);
                }
                else
                {
                    Log.Error("没有找到DateItem，请检查！");
                }
            }

            if (listItem.Count > 0)
            {
                var itemRectTransform = this.listItem[0].RectTransform;
                if (itemRectTransform == null)
                {
                    Log.Error("列表没有RectTransform，请检查！");
                    return;
                }

                // Row height drives the half-row colour blend in MoveObj and the choice of snap
                // direction.
                itemHeight = itemRectTransform.rect.height;
                itemYPoss.Clear();

                for (int i = 0; i < this.transform.childCount; i++)
                {
                    var item = this.listItem[i].RectTransform;
                    if (i == 0)
                    {
                        // The extra slot at HYLimit above the first row lets an upward snap move
                        // each row one slot higher.
                        itemYPoss.Add(HYLimit);
                    }

                    itemYPoss.Add(item.anchoredPosition.y);
                }

                // Six rows give seven slots and a centerIndex of 3, so focusPos is the starting y
                // of the row at list index 2.
                int centerIndex = (itemYPoss.Count - 1) / 2;
                focusPos = itemYPoss[centerIndex];
            }
            else
            {
                Log.Error("列表没有子物体，请检查！");
            }


            switch (MDragSelectDateType)
            {
                case DragSelectDateType.Year:
                    int maxYear;
                    if (mMaxDate == -1)
                    {
                        maxYear = DateTime.Now.Year;
                    }
                    else
                    {
                        // A given limit below yearCount is rejected and leaves the year data
                        // unset.
                        if (mMaxDate < yearCount)
                        {
                            Log.Error($"最大年份必须大于{yearCount}");
                            return;
                        }

                        maxYear = mMaxDate;
                    }

                    // The list holds the yearCount years that end at maxYear: with maxYear 100,
                    // minYear is 10 and data runs from 11 to 100.
                    int minYear = maxYear - yearCount;
                    int count = maxYear - minYear;
                    data = new int[count];

                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = minYear + 1 + i;
                    }

                    // Rows above the middle get the last values, and the rest wrap to the start:
                    // with six rows mide is 3, so rows 0–5 get indices 87, 88, 89, 0, 1 and 2, and
                    // row 2, the focus row, shows maxYear.
                    int mide = listItem.Count / 2;
                    for (int i = 0; i < listItem.Count; i++)
                    {
                        int index = data.Length - (mide - i);
                        if (index >= data.Length)
                        {
                            index = i - mide;
                        }

                        listItem[i].SetInfo(data[index], index);
                        this.SetItemColor(listItem[i]);
                    }

                    break;

                case DragSelectDateType.Month:
                    if (mMaxDate != -1)
                    {
                        if (mMaxDate < 1 || mMaxDate > 12)
                        {
                            Log.Error($"月份必须大于等于1和小于等于12:{mMaxDate}");
                        }
                    }

                    data = new int[12];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = i + 1;
                    }

                    // Rows take the months in order, so row 0 starts at 1; because this reads
                    // data[i], there can be at most twelve rows.
                    for (int i = 0; i < listItem.Count; i++)
                    {
                        listItem[i].SetInfo(data[i], i);
                        this.SetItemColor(listItem[i]);
                    }

                    break;
            }
        }

        /// <summary>
        /// A two-colour version of MoveObj's blend, used after Init and at each snap step.
        /// </summary>
        private void SetItemColor(DateItem item)
        {
            if (Mathf.Abs(item.RectTransform.anchoredPosition.y) - this.focusPos <= this.arriveDistance)
            {
                item.SetColor(FoucsColor);
            }
            else
            {
                item.SetColor(OtherColor);
            }
        }

        /// <summary>
        /// Returns the text of the first row, in list order, that passes the focus test, or null if
        /// none does.
        /// </summary>
        public string GetFocusText()
        {
            for (int i = 0; i < listItem.Count; i++)
            {
                if (Mathf.Abs(listItem[i].RectTransform.anchoredPosition.y) - focusPos <= arriveDistance)
                {
                    return listItem[i].Text.text;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same search as GetFocusText but returns the numeric value through the row's
        /// Index, or -1 if no row passes.
        /// </summary>
        public int GetFocusInt()
        {
            for (int i = 0; i < listItem.Count; i++)
            {
                if (Mathf.Abs(listItem[i].RectTransform.anchoredPosition.y) - focusPos <= arriveDistance)
                {
                    return data[listItem[i].Index];
                }
            }

            return -1;
        }
        #endregion


        private void Update()
        {
            if (this.isDown)
            {
                // Per-frame pointer delta in screen pixels; it is stored before clamping, so a
                // fast final flick gives a long coast.
                float yOffset = (Input.mousePosition.y - prevMousePos.y);
                this.pointUpYOffset = yOffset;
                
                // For example, a delta of 80 is clamped to 50; with moveSpeed 10 and a 0.02 s
                // frame, the rows move 10 units.
                if (Mathf.Abs(yOffset) > maxYOffsetPos)
                {
                    yOffset = yOffset > 0 ? maxYOffsetPos : -maxYOffsetPos;
                }

                var moveValue = yOffset * moveSpeed * Time.deltaTime;
                MoveObj(moveValue);
                this.prevMousePos = Input.mousePosition;
            }
            else
            {
                // Coasting: the speed drops by moveSpeed per second. Starting from 30 with
                // moveSpeed 10, it takes about one second to fall below 20, and the first 0.02 s
                // frame moves the rows 6 units.
                if (Mathf.Abs(this.pointUpYOffset) >= autoStopValue)
                {
                    this.isInertiaForce = true;
                    // The move uses the speed from before this frame's decay.
                    var yOffset = this.pointUpYOffset;
                    if (this.pointUpYOffset > 0)
                    {
                        this.pointUpYOffset -= this.moveSpeed * Time.deltaTime;
                    }
                    else
                    {
                        this.pointUpYOffset += this.moveSpeed * Time.deltaTime;
                    }

                    if (Mathf.Abs(yOffset) > maxYOffsetPos)
                    {
                        yOffset = yOffset > 0 ? maxYOffsetPos : -maxYOffsetPos;
                    }

                    var moveValue = yOffset * moveSpeed * Time.deltaTime;
                    MoveObj(moveValue);
                    // Snapping waits until coasting has ended.
                    return;
                }
                if (this.isAutoSlid)
                {
                    // A release at the press height with no coasting counts as a tap: the wheel
                    // stays where it is and reports arrival.
                    if (startPos.y == endPos.y && !isInertiaForce)
                    {
                        this.ArriveCallBack?.Invoke();
                        this.isAutoSlid = false;
                        return;
                    }

                    // The direction is fixed once per release by how far the first row sits below
                    // the top slot: more than half a row below means snap downward, otherwise snap
                    // upward.
                    if (!isGetSlidDir && this.listItem.Count > 0 && this.itemYPoss.Count > 0)
                    {
                        isGetSlidDir = true;
                        var info_rectTransform = this.listItem[0].RectTransform;
                        var firstRowY = info_rectTransform.anchoredPosition.y;
                        var topSlotY = this.itemYPoss[0];
                        if (Mathf.Abs(topSlotY) - Mathf.Abs(firstRowY) > this.itemHeight / 2)
                        {
                            //向下滑动，距离大于了UI半个Item的距离
                            this.isUp = false;
                        }
                        else
                        {
                            //向上
                            this.isUp = true;
                        }
                    }

                    // Each frame checks for arrival before crawling; with autoStopValue 20,
                    // moveSpeed 10 and a 0.02 s frame, the crawl is 2 units per frame.
                    this.AutoSlidStop(this.isUp);
                    if (this.isAutoSlid)
                    {
                        float f = this.isUp ? this.autoStopValue : -autoStopValue;

                        var moveValue = f * this.moveSpeed / 2 * Time.deltaTime;
                        this.MoveObj(moveValue);
                    }
                }
                else
                {
                    this.isAutoSlid = false;
                }
            }
        }

        /// <summary>
        /// 移动物体
        /// </summary>
        /// <param name="move"></param>
        private void MoveObj(float move)
        {
            // moveObj keeps the row that crossed the band edge, and isMoveUp records whether it
            // went to the top.
            DateItem moveObj = null;

            bool isMoveUp = false;

            foreach (var item in listItem)
            {
                RectTransform rectTransform = item.RectTransform;
                //移动物体
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x,
                    rectTransform.anchoredPosition.y + move);

                float halfHig = itemHeight / 2;

                // Distance past the focus position. With itemHeight 60, a distance of 15 gives
                // lerp 0.5, halfway between the two colours; Color.Lerp clamps a negative lerp to
                // the focus colour.
                float distance = Mathf.Abs(rectTransform.anchoredPosition.y) - focusPos;

                if (distance <= halfHig)
                {
                    float lerp = distance / halfHig;
                    item.SetColor(Color.Lerp(FoucsColor, OtherColor, lerp));
                }
                else
                {
                    item.SetColor(OtherColor);
                }

                // The overflow carries over so the spacing holds: with HYLimit 272.78, a row
                // pushed to 275 lands at -270.56.
                if (rectTransform.anchoredPosition.y > HYLimit)
                {
                    float overflow = rectTransform.anchoredPosition.y - HYLimit;
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, -HYLimit + overflow);
                    moveObj = item;
                    isMoveUp = false;
                }

                if (rectTransform.anchoredPosition.y < -HYLimit)
                {
                    float overflow = rectTransform.anchoredPosition.y - (-HYLimit);
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, HYLimit + overflow);
                    moveObj = item;
                    isMoveUp = true;
                }
            }

            if (moveObj != null)
            {
                if (isMoveUp)
                {
                    // The row wrapped to the top becomes the first list entry and the first child,
                    // which keeps list order and child order matched.
                    this.listItem.Remove(moveObj);
                    this.listItem.Insert(0, moveObj);

                    moveObj.transform.SetAsFirstSibling();
                    switch (MDragSelectDateType)
                    {
                        case DragSelectDateType.Year:
                        case DragSelectDateType.Month:
                            // Takes the value before the row now below it, wrapping from index 0
                            // to the last value.
                            int dataIndex = listItem[1].Index - 1;
                            if (dataIndex < 0)
                            {
                                dataIndex = this.data.Length - 1;
                            }

                            moveObj.SetInfo(data[dataIndex], dataIndex);
                            break;
                    }
                }
                else
                {
                    this.listItem.Remove(moveObj);
                    this.listItem.Add(moveObj);

                    moveObj.transform.SetAsLastSibling();

                    switch (MDragSelectDateType)
                    {
                        case DragSelectDateType.Year:
                        case DragSelectDateType.Month:
                            // Takes the value after the row now above it: for months, index 11
                            // becomes 12, which wraps to 0, so 12 is followed by 1.
                            int dataIndex = listItem[listItem.Count - 2].Index + 1;
                            if (dataIndex >= this.data.Length)
                            {
                                dataIndex = 0;
                            }

                            moveObj.SetInfo(data[dataIndex], dataIndex);
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Upward, row i targets itemYPoss[i]; downward, it targets itemYPoss[i+1], which is the
        /// slot the i-th row had after Init. Both sides are compared as absolute values within
        /// arriveDistance. From the first row that matches, that row and every later row in the
        /// list are set exactly onto their slots. A match ends the snap: the coasting flags clear
        /// and ArriveCallBack fires.
        /// </summary>
        private void AutoSlidStop(bool isUp)
        {
            bool isComplete = false;

            for (int i = 0; i < this.listItem.Count; i++)
            {
                var iteminfo_rectTransform = listItem[i].RectTransform;
                var itemInfo_y = iteminfo_rectTransform.anchoredPosition.y;
                if (isUp)
                {
                    int wantIndex = i;
                    if (Mathf.Abs(Mathf.Abs(itemYPoss[wantIndex]) - Mathf.Abs(itemInfo_y)) <= this.arriveDistance ||
                        isComplete)
                    {
                        isComplete = true;
                        iteminfo_rectTransform.anchoredPosition = new Vector2(iteminfo_rectTransform.anchoredPosition.x,
                            this.itemYPoss[wantIndex]);
                    }
                }
                else
                {
                    int wantIndex = i + 1;
                    if (Mathf.Abs(Mathf.Abs(itemYPoss[wantIndex]) - Mathf.Abs(itemInfo_y)) <= this.arriveDistance ||
                        isComplete)
                    {
                        isComplete = true;
                        iteminfo_rectTransform.anchoredPosition = new Vector2(iteminfo_rectTransform.anchoredPosition.x,
                            this.itemYPoss[wantIndex]);
                    }
                }

                this.SetItemColor(listItem[i]);
            }

            if (isComplete)
            {
                isInertiaForce = false;
                this.isAutoSlid = false;
                ArriveCallBack?.Invoke();
            }
        }


        /// <summary>
        /// Year builds a run of yearCount years ending at the limit; Month builds the values 1 to
        /// 12.
        /// </summary>
        public enum DragSelectDateType
        {
            Year,
            Month
        }
    }
}
