// Stand-in of Debug, Application, Screen and the engine's attributes. Settings come from environment
// variables (see the README): DALDEZO_DATA (persistentDataPath), DALDEZO_SCREEN ("1080x1920").
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Where logs go; the start program prints them, tests may capture them.</summary>
        public static Action<LogType, string> Sink = (type, text) => Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
        /// <summary>
        /// Always true here, while Unity reports true only in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Sink(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Sink(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Sink(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => Sink(LogType.Exception, e.ToString());
        public static void LogException(Exception e, Object context) => LogException(e);
        /// <summary>
        /// A failed assert is logged at Error level here, while Unity logs it with LogType.Assert.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError(message); }
        /// <summary>
        /// Draws nothing here, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class Application
    {
        static string persistentPath;

        /// <summary>Where the app's own files are kept (DALDEZO_DATA, default ./data under the working folder).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    persistentPath = Environment.GetEnvironmentVariable("DALDEZO_DATA");
                    if (string.IsNullOrEmpty(persistentPath)) persistentPath = Path.Combine(Directory.GetCurrentDirectory(), "data");
                    Directory.CreateDirectory(persistentPath);
                }
                return persistentPath;
            }
            set { persistentPath = value; Directory.CreateDirectory(value); }
        }
        public static string temporaryCachePath => Path.Combine(persistentDataPath, "cache");
        public static string streamingAssetsPath => Path.Combine(AssetLoader.ProjectRoot, "Assets", "StreamingAssets");
        public static string dataPath => Path.Combine(AssetLoader.ProjectRoot, "Assets");
        /// <summary>
        /// Fixed to Android here, whereas Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        /// <summary>
        /// Settable here, while Unity's Application.version is read-only.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        public static string identifier => "com.daldezo.velsatec";
        public static string productName => "DaldeZo";
        public static bool isPlaying => true;
        public static bool isMobilePlatform => true;
        public static bool isEditor => false;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage => SystemLanguage.ChineseSimplified;

        /// <summary>The phone would open the URL in another app; here it is printed.</summary>
        public static void OpenURL(string url) => Console.WriteLine($"[OpenURL] {url}");
        public static void Quit() { Console.WriteLine("[Quit]"); PlayerLoop.Quit(); }
        public static void Quit(int exitCode) => Quit();
        /// <summary>
        /// Neither event is ever raised by this stub's Debug, unlike Unity, which raises them for
        /// every log message.
        /// </summary>
        public static event Action<string, string, LogType> logMessageReceived;
        public static event Action<string, string, LogType> logMessageReceivedThreaded;
    }

    public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public static class Screen
    {
        static int w = 1080, h = 1920;
        static bool sized;
        static void Size()
        {
            if (sized) return;
            sized = true;
            var s = Environment.GetEnvironmentVariable("DALDEZO_SCREEN");
            if (!string.IsNullOrEmpty(s) && s.Split('x') is var p && p.Length == 2) { w = int.Parse(p[0]); h = int.Parse(p[1]); }
        }
        public static int width { get { Size(); return orientationValue == ScreenOrientation.LandscapeLeft || orientationValue == ScreenOrientation.LandscapeRight ? Math.Max(w, h) : Math.Min(w, h); } }
        public static int height { get { Size(); return orientationValue == ScreenOrientation.LandscapeLeft || orientationValue == ScreenOrientation.LandscapeRight ? Math.Min(w, h) : Math.Max(w, h); } }
        static ScreenOrientation orientationValue = ScreenOrientation.Portrait;
        /// <summary>
        /// AutoRotation is ignored and keeps the last fixed orientation, while Unity switches to
        /// auto-rotation.
        /// </summary>
        public static ScreenOrientation orientation { get => orientationValue; set { if (value != ScreenOrientation.AutoRotation) orientationValue = value; } }
        /// <summary>
        /// Always the whole screen here, while Unity leaves out areas such as notches.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static float dpi => 440f;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        /// <summary>
        /// The fullscreen argument is ignored, and width and height are still swapped to match the
        /// orientation.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; sized = true; }
    }

    public struct Resolution { public int width, height, refreshRate; }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class ColorUsageAttribute : Attribute { public ColorUsageAttribute(bool showAlpha) { } public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } public AddComponentMenu(string menu, int order) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { } }
}
