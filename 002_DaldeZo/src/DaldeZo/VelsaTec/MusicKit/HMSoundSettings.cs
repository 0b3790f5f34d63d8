using System;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// 声音设置.
    /// </summary>
    [Serializable]
    public class HMSoundSettings
    {
        /// <summary>
        /// 开启音乐.
        /// </summary>
        public bool MusicOn = true;
        /// <summary>
        /// 开启效果.
        /// </summary>
        public bool SfxOn = true;
    }
}
