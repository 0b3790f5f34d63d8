/*
 * Routes Unity console output through the static IsDebuger switch, so every message is dropped
 * while it is false. Each single-argument method forwards to its two-argument twin with a null
 * context. The SetLoggable methods set the switch and copy the same value to
 * VEngine.Logger.Loggable.
 */
using Object = UnityEngine.Object;

namespace DaldeZo.VelsaTec.Logs
{
    public static class Log
    {
        /// <summary>
        /// Starts false, so nothing is logged until it is turned on.
        /// </summary>
        public static bool IsDebuger;

        #region Log

        public static void Print(object msg)
        {
            if (IsDebuger)
                Print(msg, null);
        }

        public static void Print(object msg, Object context)
        {
            if (IsDebuger)
                UnityEngine.Debug.Log(msg, context);
        }

        #endregion

        #region Warning

        public static void Warning(object msg)
        {
            if (IsDebuger)
                Warning(msg, null);
        }

        public static void Warning(object msg, Object context)
        {
            if (IsDebuger)
                UnityEngine.Debug.LogWarning(msg, context);
        }

        #endregion

        #region Error

        public static void Error(object msg)
        {
            if (IsDebuger)
                Error(msg, null);
        }

        public static void Error(object msg, Object context)
        {
            if (IsDebuger)
                UnityEngine.Debug.LogError(msg, context);
        }

        #endregion

        /// <summary> 设置回调开关 </summary>
        /// <returns> 当前开关状态 </returns>
        public static bool SetLoggable()
        {
            // Flips the current state and copies it to VEngine.Logger.Loggable in one chained
            // assignment, so both switches stay equal.
            IsDebuger = VEngine.Logger.Loggable = !IsDebuger;
            return IsDebuger;
        }

        /// <summary> 设置具体开关状态 </summary>
        /// <param name="isOpen"> 开(true) 关闭(false) </param>
        /// <returns> 当前开关状态 </returns>
        public static bool SetLoggable(bool isOpen)
        {
            IsDebuger = VEngine.Logger.Loggable = isOpen;
            return isOpen;
        }
    }
}
