/*
 * Serializable mask settings that open or close a sprite mask object for a video sprite, acting
 * only in play mode.
 */
using DG.Tweening;
using LightKit.UI;
using MoreMountains.Feedbacks;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using VEngine;
using VideoPlayer = UnityEngine.Video.VideoPlayer;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// 视频片段蒙版参数配置
    /// </summary>
    [Serializable]
    public class FootageMask
    {
        [Header("是否使用Mask遮罩"),SerializeField,NotKeyable]
        public bool useMask;
        public Vector3 localPos;
        [MMFCondition("useMask")]
        public SpriteMaskInteraction maskType;

        /// <summary>
        /// 设置蒙版
        /// </summary>
        /// <param name="isOpen">是否开启蒙版</param>
        public void SetMask(GameObject mask, SpriteRenderer sp, bool isOpen)
        {
            if (!Application.isPlaying) return;
            // Opening applies maskType and localPos even when useMask is false; only the mask
            // object's active state follows useMask.
            if (isOpen)
            {
                mask.SetActive(useMask);
                sp.maskInteraction = maskType;
                mask.transform.localPosition = GetMaskPos();
            }
            else
            {
                // Closing always hides the mask and resets the sprite to no mask interaction.
                mask.SetActive(false);
                sp.maskInteraction = SpriteMaskInteraction.None;
            }
        }

        Vector3 GetMaskPos()
        {
            return localPos;
        }
    }
}
