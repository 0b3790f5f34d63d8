/*
 * Scrolls a stack of rows upward in a loop. Init records each child row's starting height as a
 * fixed slot, plus HYLimit as an extra slot above the first. StartMove sets a speed that covers
 * one slot gap in the given time, and Update moves the rows each frame. When a row passes HYLimit
 * it wraps to the bottom, moves to the end of the list, and the rows snap to their slots; this
 * stops the scroll and invokes the callback. After a scroll, only the first row is unmasked.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DaldeZo.VelsaTec.Common;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VEngine;

namespace DaldeZo.VelsaTec
{
    public class RhythmTrainerVerticalMove : MonoBehaviour
    {
        /// <summary>
        /// Upward speed in units per second; SetDuration overwrites it.
        /// </summary>
        public float moveSpeed = 10;
        /// <summary>
        /// Rows in their current display order, with index 0 as the top row; GetItem indexes into
        /// this list.
        /// </summary>
        private List<RhythmTrainerVerticalRowNote> listItem = new List<RhythmTrainerVerticalRowNote>();
        /// <summary>
        /// Slot heights: index 0 is HYLimit and index i + 1 is row i's starting y. For example,
        /// HYLimit 300 with rows at 200, 0 and -200 gives [300, 200, 0, -200].
        /// </summary>
        private List<float> itemYPoss = new List<float>();
        public float HYLimit;
        /// <summary>
        /// 动画结束后通知
        /// </summary>
        private Action comeleteCallback;
        /// <summary>
        /// 动画结束标记
        /// </summary>
        private bool isMove;

        /// <summary>
        /// Distance from HYLimit to the first row's slot, which is one scroll's travel: 100 with
        /// the example slots.
        /// </summary>
        private float totalDis;

        private void Awake()
        {
            Init();
        }

        private void Update()
        {
            if (isMove)
            {
                float f = moveSpeed * Time.deltaTime;
                MoveObj(f);
            }
        }

        private void Init()
        {
            itemYPoss.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform rt = transform.GetChild(i) as RectTransform;
                if (rt != null)
                {
                    RhythmTrainerVerticalRowNote rowNote = rt.GetComponent<RhythmTrainerVerticalRowNote>();
                    if (rowNote != null)
                    {
                        rowNote.Init();
                        listItem.Add(rowNote);
                        //第一个注册位置为顶部的位置对象
                        if (i == 0)
                        {
                            itemYPoss.Add(HYLimit);
                            rowNote.MaskSetActive(false);
                        }
                        else
                        {
                            rowNote.MaskSetActive(true);
                        }
                        itemYPoss.Add(rt.anchoredPosition.y);
                    }
                }
                else
                {
                    Log.Error("没有找到RectTransform，请检查！");
                }
            }

            // With no rows, totalDis stays 0 and SetDuration then yields zero speed.
            if (itemYPoss.Count > 1)
            {
                totalDis = Mathf.Abs(itemYPoss[0] - itemYPoss[1]);
            }
        }

        /// <summary>
        /// 全部对象移动
        /// </summary>
        /// <param name="move">位移距离</param>
        private void MoveObj(float move)
        {
            // Records the last row that wrapped in this step and which edge it crossed; isTop set
            // to true means it fell below the bottom.
            RhythmTrainerVerticalRowNote wrappedRow = null;
            bool isTop = false;
            //移动
            foreach (var item in listItem)
            {
                RectTransform rt = item.RectTransform;
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, rt.anchoredPosition.y + move);
                //超出最上面
                if (rt.anchoredPosition.y > HYLimit)
                {
                    float overshoot = rt.anchoredPosition.y - HYLimit;
                    // Re-enters from the bottom carrying the overshoot, so y 305 with HYLimit 300
                    // becomes -295 before the snap below.
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -HYLimit + overshoot);
                    wrappedRow = item;
                    isTop = false;
                }
                //超出最下面
                if (rt.anchoredPosition.y < -HYLimit)
                {
                    float overshoot = rt.anchoredPosition.y - -HYLimit;
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, HYLimit + overshoot);
                    wrappedRow = item;
                    isTop = true;
                }
            }

            if (wrappedRow != null)
            {
                if (isTop)
                {
                    // A row that fell below the bottom is moved to the front and takes slot 1, the
                    // top row's; row i takes slot i + 1. Both the list order and the sibling order
                    // are changed to match.
                    listItem.Remove(wrappedRow);
                    listItem.Insert(0, wrappedRow);
                    wrappedRow.transform.SetAsFirstSibling();
                    for (int i = 0; i < listItem.Count; i++)
                    {
                        listItem[i].RectTransform.anchoredPosition = new Vector2(
                            listItem[i].RectTransform.anchoredPosition.x, itemYPoss[i + 1]);
                    }
                }
                else
                {
                    // A row that passed the top goes to the end of the list and of the siblings,
                    // and row j snaps to slot j + 1. With the example slots, the two remaining
                    // rows land at 200 and 0, and the wrapped row lands at -200.
                    listItem.Remove(wrappedRow);
                    listItem.Add(wrappedRow);
                    wrappedRow.transform.SetAsLastSibling();
                    for (int i = 1; i < itemYPoss.Count; i++)
                    {
                        int j = i - 1;
                        listItem[j].RectTransform.anchoredPosition = new Vector2(
                            listItem[j].RectTransform.anchoredPosition.x, itemYPoss[i]);
                    }
                }
                // Only the new top row is left unmasked.
                for (int i = 0; i < listItem.Count; i++)
                {
                    if (i == 0)
                    {
                        listItem[i].MaskSetActive(false);
                    }
                    else
                    {
                        listItem[i].MaskSetActive(true);
                    }
                }
                //动画结束
                isMove = false;
                // Runs after reordering, so GetItem inside the callback sees the new order.
                comeleteCallback?.Invoke();
            }
        }

        /// <summary>
        /// Logs and returns null for an index outside the list.
        /// </summary>
        public RhythmTrainerVerticalRowNote GetItem(int index)
        {
            if (index < 0 || index >= listItem.Count)
            {
                Log.Error($"Index 越界! index:{index}");
                return null;
            }
            return listItem[index];
        }

        public List<RhythmTrainerVerticalRowNote> GetItems()
        {
            return listItem;
        }

        /// <summary>
        /// Speed at which one slot gap takes f seconds: totalDis 100 and f 0.1 give 1000 per
        /// second.
        /// </summary>
        public void SetDuration(float f)
        {
            moveSpeed = totalDis / f;
        }

        public void StartMove(float dur, Action callBack)
        {
            SetDuration(dur);
            isMove = true;
            comeleteCallback = callBack;
            // Unmasks the row about to reach the top so its content shows while it moves; this
            // needs at least two rows.
            GetItem(1).MaskSetActive(false);
        }
    }
}
