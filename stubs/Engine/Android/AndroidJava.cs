// Stand-in of Unity's Android bridge (AndroidJavaClass/AndroidJavaObject, UnityEngine.Android.Permission): Java
// classes the app names are C# stand-ins in JavaClasses.cs, found by their Java name. Their asynchronous answers
// come back through UnitySendMessage, as on a phone.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly object target;
        internal readonly Type javaType;

        public AndroidJavaObject(string className, params object[] args)
        {
            javaType = JavaClasses.Find(className) ?? throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            target = javaType.IsAbstract && javaType.IsSealed ? null : Activator.CreateInstance(javaType, args);
        }

        /// <summary>
        /// Methods are looked up by name alone, unlike Unity, which matches the Java method's
        /// signature to the types of the arguments.
        /// </summary>
        MethodInfo Method(string name, bool isStatic) =>
            javaType.GetMethod(name, BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance))
            ?? throw new AndroidJavaException($"java.lang.NoSuchMethodError: {javaType.Name}.{name}");

        object Field(string name) =>
            (object)javaType.GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
            ?? javaType.GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
            ?? throw new AndroidJavaException($"java.lang.NoSuchFieldError: {name}");

        public void CallStatic(string methodName, params object[] args) => Method(methodName, true).Invoke(null, args);
        public T CallStatic<T>(string methodName, params object[] args) => (T)Method(methodName, true).Invoke(null, args);
        public void Call(string methodName, params object[] args) => Method(methodName, false).Invoke(target, args);
        public T Call<T>(string methodName, params object[] args) => (T)Method(methodName, false).Invoke(target, args);
        public T GetStatic<T>(string fieldName) => (T)Field(fieldName);
        /// <summary>
        /// Does nothing here, unlike Unity, where Dispose releases the reference to the Java
        /// object.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    internal static class JavaClasses
    {
        static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>
        {
            ["android.os.Build"] = typeof(AndroidStandIn.Build),
            ["android.os.Build$VERSION"] = typeof(AndroidStandIn.BuildVersion),
            ["com.daldezo.velsatec.utils.DeviceInfoUtil"] = typeof(AndroidStandIn.DeviceInfoUtil),
            ["com.daldezo.velsatec.utils.AndroidUtil"] = typeof(AndroidStandIn.AndroidUtil),
            ["com.daldezo.velsatec.utils.WxApiUtil"] = typeof(AndroidStandIn.WxApiUtil),
        };

        public static Type Find(string name) => classes.TryGetValue(name, out var t) ? t : null;
    }
}

namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string Camera = "android.permission.CAMERA";
        public const string Microphone = "android.permission.RECORD_AUDIO";
        public const string ExternalStorageWrite = "android.permission.WRITE_EXTERNAL_STORAGE";

        public static bool HasUserAuthorizedPermission(string permission) => AndroidStandIn.Phone.Granted.Contains(permission);
        public static void RequestUserPermission(string permission) => AndroidStandIn.Phone.Ask(permission);
    }
}
