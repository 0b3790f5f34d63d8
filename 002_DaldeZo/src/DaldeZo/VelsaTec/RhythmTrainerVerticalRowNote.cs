/*
 * Holds the references and per-row caches for one scrolling row, which the scroller and the note
 * controller read and fill. Init looks up the RectTransform, the Slider and the children named
 * "ItemParent" and "Mask". It must run before MaskSetActive, which toggles that Mask child.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec
{
    public class RhythmTrainerVerticalRowNote : MonoBehaviour
    {
        public RectTransform RectTransform;
        public RectTransform NoteParent;
        /// <summary>
        /// 拍子进度条
        /// </summary>
        public Slider BeatProgressSlider;
        public RectTransform Mask;

        //横版本
        public List<Transform> NoteElements = new List<Transform>();
        public List<GameObject> NoteGoList;
        public List<GameObject> Points = new List<GameObject>();
        /// <summary>
        /// 生成后的Note全部缓存起来
        /// </summary>
        public List<RhythmTraineUINote> rhythmTraineUINotes = new List<RhythmTraineUINote>();
        /// <summary>
        /// 记录生成后note的百分比
        /// </summary>
        public List<float> rhythmTraineUINoteProgress = new List<float>();

        public void Init()
        {
            RectTransform = GetComponent<RectTransform>();
            NoteParent = transform.Find("ItemParent").GetComponent<RectTransform>();
            BeatProgressSlider = GetComponent<Slider>();
            Mask = transform.Find("Mask").GetComponent<RectTransform>();
        }

        public void MaskSetActive(bool b)
        {
            Mask.gameObject.SetActive(b);
        }
    }
}
