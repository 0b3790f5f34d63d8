/*
 * Initializes the Bugly crash agent at most once per process, taking the dev or release app id and
 * the debug mode from AppConfig.CheckIsDev.
 */
namespace DaldeZo.VelsaTec.Plugins
{
    using Constant;
    using Common.Manager;
    using UnityEngine;

    public class BuglyPluginHelper
    {
        private static bool inited = false;

        public static void Init(bool forceInit = false)
        {
            // && binds tighter than ||, so this returns when already inited, or when not forced
            // and DeviceInfo is still null. forceInit skips only the DeviceInfo check.
            if (!forceInit && Singleton<DataManager>.Instance.DeviceInfo == null || inited)
            {
                return;
            }

            BuglyAgent.InitWithAppId(AppConfig.CheckIsDev() ? "YOUR_BUGLY_DEV_APP_ID" : "YOUR_BUGLY_APP_ID");
            BuglyAgent.ConfigDebugMode(AppConfig.CheckIsDev());
            BuglyAgent.EnableExceptionHandler();
            if (AppConfig.CheckIsDev())
            {
                Debug.LogError("BUGLY_INIT");
            }

            inited = true;
        }
    }
}
