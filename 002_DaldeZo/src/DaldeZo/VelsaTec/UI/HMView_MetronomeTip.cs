/*
 * Shows a short tip panel that slides up from below. OnShow copies the Domain text, enables only
 * the icon that matches the theme index, and parks the panel at initYPos. AnimateIn tweens the
 * panel to the origin with an overshoot ease. Once that finishes, a coroutine closes the panel
 * after 1.5 seconds. AnimateOut stops any pending timer and slides the panel back down before the
 * base animate-out completes.
 */
using DG.Tweening;
using LightKit.UI;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_Metronome/HMView_MetronomeTip.prefab")]
    public class HMView_MetronomeTip : ViewBase
    {
        /// <summary>
        /// The same off-screen y is both the start position of the slide in and the target of the
        /// slide out.
        /// </summary>
        float initYPos = -550;
        float animDur = 0.5f;

        public RectTransform DownBg;
        public Button CloseBtn;
        public TextMeshProUGUI ContentText;
        
        public GameObject[] IconObjs;

        private Coroutine dalayCoro;

        protected override void OnAwake(object data)
        {
            CloseBtn.onClick.AddListener(CloseBtnClick);
        }
        

        protected override void OnShow(object data)
        {
            if (data is Domain)
            {
                Domain domain = data as Domain;
                ContentText.text = domain.ContentText;

                // Only the icon at ThemeIndex is active; an index outside the array leaves every
                // icon hidden.
                for (int i = 0; i < IconObjs.Length; i++)
                {
                    if (i == domain.ThemeIndex)
                    {
                        IconObjs[i].SetActive(true);
                    }
                    else
                    {
                        IconObjs[i].SetActive(false);
                    }
                }

            }
            // The reset runs even when data is not a Domain, so every showing starts from the
            // hidden position.
            DownBg.anchoredPosition = new Vector2(DownBg.anchoredPosition.x, initYPos);
        }

        protected override void AnimateIn(Action finish)
        {
            // base.AnimateIn runs from the tween's completion, so the view only counts as shown
            // after the 0.5 s slide.
            DownBg.DOAnchorPos(Vector2.zero, animDur).SetEase(Ease.OutBack).onComplete = () => { base.AnimateIn(finish); };
        }

        protected override void AnimateInFinish()
        {
            base.AnimateInFinish();
            dalayCoro = StartCoroutine(DalayHide());
        }

        private IEnumerator DalayHide()
        {
            yield return Awaiters.Seconds(1.5f);
            CloseBtnClick();
            dalayCoro = null;
        }

        protected override void AnimateOut(Action finish)
        {
            // Stopping the timer here means a manual close cannot be followed by a second, delayed
            // hide call.
            if (dalayCoro != null)
            {
                StopCoroutine(dalayCoro);
                dalayCoro = null;
            }
            DownBg.DOAnchorPos(new Vector2(DownBg.anchoredPosition.x, initYPos), animDur)
                .SetEase(Ease.InBack).onComplete = () => { base.AnimateOut(finish); };
        }

        private void CloseBtnClick()
        {
            // A close only goes through while the auto-hide timer is pending, which is after the
            // entry animation. The timer calls this method before it clears the field, so its own
            // call passes the check.
            if (dalayCoro == null)
            {
                return;
            }
            UIManager.Hide<HMView_MetronomeTip>();
        }
        public class Domain
        {
            public string ContentText;

            public int ThemeIndex;
        }
    }
}
