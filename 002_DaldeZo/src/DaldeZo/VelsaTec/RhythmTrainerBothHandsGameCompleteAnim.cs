/*
 * Shows a score bar during play and a one-shot celebration at the end. Init must run first: it
 * shows the empty bar and hides the three Spine effects. SetProgress fills the bar. PlayAnim swaps
 * the bar for the effects, then invokes the callback once the central animation's length has
 * elapsed.
 */
using System;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec
{
    public class RhythmTrainerBothHandsGameCompleteAnim : MonoBehaviour
    {
        public SkeletonGraphic BoomSpine;
        public SkeletonGraphic LeftLiHua;
        public SkeletonGraphic RightLuHua;
        public Image ProgressImage;
        public GameObject ProgressParent;
        private const string lihuaSpineAnimName = "lihua";
        private const string boomSpineAnimName = "animation";

        public void Init()
        {
            ProgressParent.SetActive(true);
            LeftLiHua.gameObject.SetActive(false);
            RightLuHua.gameObject.SetActive(false);
            BoomSpine.gameObject.SetActive(false);
            ProgressImage.fillAmount = 0;
        }

        public void SetProgress(float score, float fullScore)
        {
            // Normalises to a 0–1 fill: a score of 30 of 120 gives 0.25. A fullScore of 0 yields
            // infinity or NaN under float division, and that value is passed on unchanged.
            SetProgress(score / fullScore);
        }

        public void SetProgress(float progress)
        {
            ProgressImage.fillAmount = progress;
        }


        public async void PlayAnim(Action completeCallBack)
        {
            ProgressParent.SetActive(false);

            LeftLiHua.gameObject.SetActive(true);
            LeftLiHua.AnimationState.SetAnimation(0, lihuaSpineAnimName, false);

            RightLuHua.gameObject.SetActive(true);
            RightLuHua.AnimationState.SetAnimation(0, lihuaSpineAnimName, false);

            BoomSpine.gameObject.SetActive(true);
            BoomSpine.AnimationState.SetAnimation(0, boomSpineAnimName, false);
            // The wait is the central animation's duration from its skeleton data. The callback
            // therefore fires when that non-looping clip ends, whatever the length of the two side
            // clips.
            await Awaiters.Seconds(BoomSpine.SkeletonDataAsset.GetAnimationStateData().SkeletonData
                .FindAnimation(boomSpineAnimName).Duration);
            completeCallBack?.Invoke();
        }
    }
}
