/*
 * Builds and plays a count-in made of pooled TextMeshPro labels under the countdown object's
 * "count" child. SetCountDown splits each note's duration into equal beats and creates one
 * numbered label per beat, plus a closing "开始" label. It stores them so that index 0 holds the
 * highest number. ShowCountdown then shows the first label and enables the component, and Update
 * moves on one label each time a beat's time is used up. SetCountDown has to run before
 * ShowCountdown, because Update reads the beat lengths that SetCountDown fills in.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// Drives a count-in: each entry of countdownTimes is one beat, shown by the matching entry of
    /// countdownGos, then the "开始" label for one beat, and the component disables itself.
    /// </summary>
    public class HMCountdown : MonoBehaviour
    {
        #region 倒计时
        private Color[] _color;
        private string[] colorString = new string[4] { "00F900", "0096FF", "FF9300", "FF2600" };
        /// <summary>
        /// Built once, on first read, from the four hex strings. Numbered labels cycle through
        /// these colors in order, and the "开始" label takes the last one.
        /// </summary>
        private Color[] color
        {
            get
            {
                if (_color == null)
                {
                    int length = colorString.Length;
                    _color = new Color[length];
                    for (int index = 0; index < length; index++)
                    {
                        _color[index] = Extension.ToColor(colorString[index]);
                    }
                }

                return _color;
            }
        }

        private GameObject countdown;
        private List<GameObject> countdownGos = new List<GameObject>();
        private float time;
        private int countdownIndex;
        private List<HMNoteInfo> noteInfoList;
        private List<float> countdownTimes;
        private string countDownTextPath = "Assets/Resource/RuntimeRes/Common/Prefabs/HMView/Common/HMA_CountDownText.prefab";
        private ObjectPoolData _poolData;
        /// <summary>
        /// Fetched from ObjectPoolManager on first use and then cached. GetCountDownFromPool and
        /// OnDestroy both go through this property.
        /// </summary>
        private ObjectPoolData poolData
        {
            get
            {
                if (_poolData == null) { 
                    _poolData = Singleton<ObjectPoolManager>.Instance.TryGetPool("HMA_CountDownText", countDownTextPath, 0f, 10, 20);
                }

                return _poolData;
            }
            set
            {
                _poolData = value;
            }
        }

        private void Awake()
        {

        }
        private void Update()
        {
            // Nothing advances until ShowCountdown has stored a non-empty list, since that is the
            // only place noteInfoList is set.
            if (noteInfoList == null || noteInfoList.Count == 0)
            {
                return;
            }

            time += HMTimer.Instance.DeltaTime(this);

            // Subtracting the beat length instead of zeroing keeps the overshoot, so frame jitter
            // does not pile up over the beats. The "开始" label after the last beat is shown for
            // one more beat as long as the last.
            float beat = countdownTimes[Mathf.Min(countdownIndex, countdownTimes.Count - 1)];
            if (time >= beat)
            {
                time -= beat;
                countdownGos[countdownIndex].SetActive(false);
                countdownIndex++;
                // Past the "开始" label the component turns itself off; the final shown object is
                // already hidden at this point.
                if (countdownIndex > countdownTimes.Count)
                {
                    enabled = false;
                    return;
                }
                countdownGos[countdownIndex].SetActive(true);
            }
        }

        /// <summary>
        /// Uses the children already under "count" instead of pooled labels. Each child is hidden
        /// and inserted at the front, so the list ends up in reverse child order, with the last
        /// child at index 0.
        /// </summary>
        public void SetCountdown(GameObject countdown)
        {
            this.countdown = countdown;
            GameObject countRoot = countdown.transform.Find("count").gameObject;
            if (countRoot != null)
            {
                countdownGos.Clear();
                for (int i = 0; i < countRoot.transform.childCount; i++)
                {
                    GameObject child = countRoot.transform.GetChild(i).gameObject;
                    countdownGos.Insert(0, child);
                    child.SetActive(false);
                }
                countRoot.SetActive(true);
            }
        }

        public void SetCountDown(GameObject countdown, List<HMNoteInfo> list)
        {
            this.countdown = countdown;
            GameObject countRoot = countdown.transform.Find("count").gameObject;
            if (countRoot != null)
            {
                if (list == null || list.Count == 0 || countdownGos == null)
                {
                    return;
                }
                //计算需要倒计时的表盘
                countdownTimes = new List<float>();
                foreach (HMNoteInfo info in list)
                {
                    int beats = (int)info.Beats;
                    for (int i = 0; i < beats; i++)
                    {
                        countdownTimes.Add(info.NoteDurationTime / beats);
                    }
                }      

                //需要倒计的个数
                int countdownNumber = countdownTimes.Count;

                countdownGos.Clear();
                // The "开始" label is created first and every number is inserted in front of it, so
                // it ends up last in the list.
                GameObject startGo = GetCountDownFromPool("开始", color[3], countRoot.transform);
                startGo.SetActive(false);
                countdownGos.Insert(0, startGo);
                int colorIndex = 0;
                // With three beats, the labels are made as 1, 2, 3 and each is inserted at the
                // front, giving [3, 2, 1, 开始], so playback counts down. Label i+1 takes color[i %
                // 4].
                for (int i = 0; i < countdownNumber; i++)
                {
                    if (i % color.Length == 0)
                    {
                        //颜色循环
                        colorIndex = 0;
                    }
                    GameObject child = GetCountDownFromPool((i + 1).ToString(), color[colorIndex], countRoot.transform);
                    child.SetActive(false);
                    countdownGos.Insert(0, child);
                    colorIndex++;
                }
                countRoot.SetActive(true);
            }
        }

        /// <summary>
        /// Reuses a pooled object, gives its name and its text the same string, and parents it
        /// under the given transform.
        /// </summary>
        private GameObject GetCountDownFromPool(string countDownName, Color color, Transform parent)
        {
            var textGo = poolData.GetObject();
            textGo.name = countDownName;
            var countdownText = textGo.GetComponent<TextMeshPro>();
            countdownText.text = countDownName;
            countdownText.color = color;
            textGo.transform.SetParent(parent);
            return textGo;
        }

        public void ShowCountdown(List<HMNoteInfo> noteInfoList)
        {
            if (noteInfoList == null || noteInfoList.Count == 0 || countdownGos == null)
            {
                return;
            }

            this.noteInfoList = noteInfoList;
            // The value returned here is dropped. time is zeroed just after, and only Update's
            // DeltaTime calls add to it.
            HMTimer.Instance.DeltaTime(this);
            time = 0;
            countdownIndex = 0;
            countdownGos[0].SetActive(true);
            enabled = true;
        }


        private void OnDestroy()
        {
            // Hands the "count" transform and the cached pool to Extension.PutBackPool. Reading
            // poolData here creates the pool if it was never used.
            Extension.PutBackPool(countdown.transform.Find("count"), poolData);
        }
        #endregion
    }
}
