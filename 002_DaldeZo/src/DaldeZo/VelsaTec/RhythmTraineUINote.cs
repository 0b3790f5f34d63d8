/*
 * Lays out a rhythm-training note row and its optional long-press bar. SetFit disables the row's
 * HorizontalLayoutGroup and places child i of "Notes" by infos[i]'s position within its measure.
 * It then refits the line children, and shows and resets the progress bar only when the first note
 * has long-press data. SetLongPressProgress then fills that bar. OnDisable drops the bar
 * references, so progress calls do nothing until SetFit runs again.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec
{
    public class RhythmTraineUINote : MonoBehaviour
    {
        public RectTransform Notes
        {
            get
            {
                if (notes == null)
                {
                    notes = transform.Find("Notes") as RectTransform;
                }
                return notes;
            }
        }

        private RectTransform notes;
        private RectTransform progressBarParent;
        private Image progressBarImg;
        private bool isLongPress = false;
        RhythmTrainerNoteLineFit[] rhythmTrainerNoteLineFits;
        private float fillAmountOffset;
        private void OnDisable()
        {
            progressBarParent = null;
            progressBarImg = null;
            isLongPress = false;
        }

        public void SetFit(List<HMNoteInfo> infos, float parentRectLength, float firstnotePos)
        {
            if (Notes.childCount > 0)
            {
                // The layout group would override manual positions, so it is switched off before
                // placing notes.
                transform.Find("Notes").GetComponent<HorizontalLayoutGroup>().enabled = false;
                // Half the first note's width, used both as the x shift and for the bar's fill
                // offset.
                var nodeWidth = (Notes.GetChild(0) as RectTransform).rect.width / 2;
                for (int i = 0; i < infos.Count; i++)
                {
                    var pos = infos[i].BeatIndexInMeasure / infos[i].MeasureAttributes.beats;
                    // fin = parentRectLength * pos - firstnotePos + nodeWidth. For example, pos
                    // 0.5, parent length 800, first note 100 and half width 20 give x = 320.
                    var fin = parentRectLength * pos - firstnotePos;
                    fin = fin + nodeWidth;
                    // Needs at least infos.Count children under "Notes".
                    RectTransform rt = Notes.GetChild(i) as RectTransform;
                    rt.anchoredPosition = new Vector2(fin, rt.anchoredPosition.y);
                }
                // Includes inactive children so they are fitted too.
                rhythmTrainerNoteLineFits = GetComponentsInChildren<RhythmTrainerNoteLineFit>(true);
                if (rhythmTrainerNoteLineFits != null)
                {
                    foreach (var item in rhythmTrainerNoteLineFits)
                    {
                        item.Fit();
                    }
                }
                // Only the first note decides whether the row is a long press.
                if (infos[0].LongPressNoteData == null)
                {

                    var trans = transform.Find("ProgressBarParent");
                    isLongPress = false;
                    if (trans != null)
                    {

                        progressBarParent = trans.GetComponent<RectTransform>();
                        progressBarParent.gameObject.SetActive(false);
                    }
                }
                else
                {
                    var trans = transform.Find("ProgressBarParent");
                    isLongPress = true;
                    if (trans != null)
                    {
                        progressBarParent = trans.GetComponent<RectTransform>();
                        progressBarParent.gameObject.SetActive(true);
                        var width = (transform as RectTransform).rect.width;
                        var nowwidth = width * 0.95f;
                        // The bar's right edge is inset by 5% of the row width; for example, a
                        // width of 400 gives offsetMax.x of -20.
                        var rigth = width - nowwidth;
                        progressBarParent.offsetMax = new Vector2(-rigth, 0);
                        progressBarImg = progressBarParent.transform.Find("Progress").GetComponent<Image>();
                        progressBarImg.fillAmount = 0;
                        // For example, a half width of 20 on a 400-wide row gives an offset of
                        // 0.05, added to every progress value.
                        fillAmountOffset = nodeWidth / width;
                    }
                }
            }
        }

        public void SetLongPressProgress(float f)
        {
            if (progressBarImg != null)
            {
                // Unity clamps fillAmount to 0..1, so a progress value near 1 plus the offset
                // simply shows a full bar.
                progressBarImg.fillAmount = f + fillAmountOffset;
            }
        }
    }
}
