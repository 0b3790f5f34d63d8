// Stand-in of the Bugly crash-reporting SDK: it only notes that reporting was set up.
using UnityEngine;

public static class BuglyAgent
{
    public static bool Initialized { get; private set; }
    public static void ConfigDebugMode(bool enable) { }
    public static void InitWithAppId(string appId) { Initialized = true; Debug.Log("[Bugly] init"); }
    public static void EnableExceptionHandler() { }
}
