/*
 * Drives every HMParallax under this object, inactive ones included, from a single Update, calling
 * MoveUpdate on each every frame. The list is filled once in Awake, so components added later are
 * not updated.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// 背景平移类的组件更新器，用于统一控制琴谱界面当中所有HMParallax组件的Update函数……
    /// </summary>
    public class HMParallaxUpdater : MonoBehaviour
    {
        List<HMParallax> parallaxs = new List<HMParallax>();

        void Awake()
        {
            HMParallax[] comps = this.gameObject.GetComponentsInChildren<HMParallax>(true);
            if (comps != null)
            {
                parallaxs.AddRange(comps);
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (parallaxs.Count > 0)
            {
                foreach (HMParallax parallax in parallaxs)
                {
                    parallax.MoveUpdate();
                }
            }
        }
    }
}
