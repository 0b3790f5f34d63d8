/*
 * Counts down whole steps on screen with a shrinking fill image, shown either as plain text or as
 * coloured text in an image layout depending on IsUseImage. Init sets the count and visibility,
 * and StartCountDown runs a MEC coroutine that lowers the number and the fill once per interval.
 * The panel fades out through its alpha when the count finishes. A new Init or disabling the
 * object kills the running coroutine.
 */
using DaldeZo.VelsaTec.Common.Manager;
using System.Collections.Generic;
using MEC;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec
{

    public class RhythmTrainerCountDown : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI countDownText;
        [SerializeField]
        Image progressImg;
        [SerializeField]
        CanvasGroup canvasGroup;
        [SerializeField]
        bool IsUseImage;
        [SerializeField]
        GameObject NoteImageParent;
        [SerializeField]
        GameObject ImageParent;
        [SerializeField]
        TextMeshProUGUI ImageText;
        [SerializeField]
        Color[] ImageColors;

        /// <summary>
        /// Fill lost per step, number of steps and seconds between steps, all set by Init.
        /// </summary>
        float tempFloat = 0;
        int count = 0;
        float step = 0;

        int _time = 0;
        /// <summary>
        /// Setting the number updates the visible text. In image mode it also picks a colour
        /// counting back from the end of ImageColors: with three colours, 3 gives index 2, 2 gives
        /// 0 and 1 gives 1. The clamps keep negative numbers in range.
        /// </summary>
        int time
        {
            get
            {
                return _time;
            }

            set
            {
                _time = value;
                if (IsUseImage == true)
                {
                    if (ImageText.gameObject.activeSelf == false)
                    {
                        ImageText.gameObject.SetActive(true);
                    }
                    ImageText.text = value.ToString();
                    var colorIndex = value % ImageColors.Length;
                    var ind = ImageColors.Length - 1;
                    colorIndex = ind - colorIndex;
                    if (colorIndex < 0)
                    {
                        colorIndex = 0;
                    }
                    if (colorIndex > ind)
                    {
                        colorIndex = ind;
                    }
                    ImageText.color = ImageColors[colorIndex];
                }
                else
                {
                    countDownText.text = value.ToString();
                }
            }
        }

        float _progress = 0;
        float progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                progressImg.fillAmount = value;
            }
        }

        /// <summary>
        /// For example, Init(3) starts at 3 with a full bar and loses a third of the fill each
        /// second. Without autoBegin the panel stays invisible until StartCountDown is called.
        /// </summary>
        public void Init(int seconds, float interval = 1, bool autoBegin = false)
        {
            Timing.KillCoroutines(handle);
            step = interval;
            time = count = seconds;
            tempFloat = 1f / count;
            progress = 1;
            if (autoBegin)
            {
                StartCountDown();
            }
            else
            {
                canvasGroup.alpha = 0;
            }
            if (IsUseImage)
            {
                ImageParent.SetActive(true);
                NoteImageParent.SetActive(false);
            }
            else
            {
                ImageParent.SetActive(false);
                NoteImageParent.SetActive(true);
            }
        }
        CoroutineHandle handle;
        public void StartCountDown()
        {
            // Keeps the handle so Init and OnDisable can stop this run.
            handle = Timing.RunCoroutine(CountDown());
        }

        IEnumerator<float> CountDown()
        {
            canvasGroup.alpha = 1;
            for (int i = 0; i < count; i++)
            {
                yield return Timing.WaitForSeconds(step);
                progress -= tempFloat;
                time--;
            }
            // Forces exact zero at the end, since repeatedly subtracting 1/count can leave a small
            // float remainder.
            time = 0;
            progress = 0;
            canvasGroup.alpha = 0;
        }

        private void OnDisable()
        {
            Timing.KillCoroutines(handle);
        }
    }
}
