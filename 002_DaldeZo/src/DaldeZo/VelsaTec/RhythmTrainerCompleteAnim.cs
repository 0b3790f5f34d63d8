/*
 * Plays the completion celebration. Init resets to the progress view, and PlayAnim hides the
 * progress, plays both side Spine effects and the boom Spine once, and calls back after the boom
 * animation's length.
 */
using Spine.Unity;
using System;
using UnityEngine;

namespace DaldeZo.VelsaTec
{
    public class RhythmTrainerCompleteAnim : MonoBehaviour
    {
        public SkeletonGraphic BoomSpine;
        public SkeletonGraphic LeftLiHua;
        public SkeletonGraphic RightLuHua;
        public GameObject ProgressParent;
        const string lihuaSpineAnimName = "lihua";
        const string boomSpineAnimName = "animation";

        public void Init()
        {
            ProgressParent.SetActive(true);
            LeftLiHua.gameObject.SetActive(false);
            RightLuHua.gameObject.SetActive(false);
            BoomSpine.gameObject.SetActive(false);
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

            // The wait is read from the boom animation's own data, so the callback fires as that
            // clip ends whatever its length; a null callback is skipped.
            var waitDuration = BoomSpine.SkeletonDataAsset.GetAnimationStateData().SkeletonData.FindAnimation(boomSpineAnimName).Duration;
            await Awaiters.Seconds(waitDuration);
            completeCallBack?.Invoke();
        }
    }
}
