using UnityEngine;

namespace DaldeZo.VelsaTec.Common.Manager
{
    /// <summary>
    /// Units run from smallest to largest. Millisecond is 0 and so is the default.
    /// </summary>
    public enum TimerUnit
    {
        /// <summary>
        /// 毫秒
        /// </summary>
        Millisecond,

        /// <summary>
        /// 秒
        /// </summary>
        Second,

        /// <summary>
        /// 分
        /// </summary>
        Minute,

        /// <summary>
        /// 时
        /// </summary>
        Hour,

        /// <summary>
        /// 天
        /// </summary>
        Day,
    }
}
