// Stand-ins of the Java classes the app calls on the phone (android.os.Build and the app's own
// com.daldezo.velsatec.utils helpers). DALDEZO_PERMISSIONS=deny makes the phone's user refuse permission asks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.AndroidStandIn
{
    public static class Phone
    {
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static bool Deny = Environment.GetEnvironmentVariable("DALDEZO_PERMISSIONS") == "deny";

        /// <summary>The Java side's UnitySendMessage: delivered on the main thread in a later frame.</summary>
        public static void UnitySendMessage(string objectName, string methodName, string message) =>
            PlayerLoop.Post(() => GameObject.Find(objectName)?.SendMessage(methodName, message));

        internal static void Notify(string message) => UnitySendMessage("NativeProxy", "OnNativeCallback", message);

        public static bool Ask(string permission)
        {
            if (!Deny) Granted.Add(permission);
            return !Deny;
        }

        /// <summary>A stable identifier of this machine, standing in for the phone's hardware ids.</summary>
        internal static string Id(string salt) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + salt))).Substring(0, 16).ToLowerInvariant();
    }

    public static class Build
    {
        public static string MODEL => "StandIn Phone";
        public static string BRAND => "StandIn";
    }

    public static class BuildVersion
    {
        public static string RELEASE => "13";
        public static int SDK_INT => 33;
    }

    public static class DeviceInfoUtil
    {
        public static bool isPad() => Screen.width > 0 && Math.Max(Screen.width, Screen.height) / (float)Math.Min(Screen.width, Screen.height) < 1.5f;
        public static string getWifiMac() => "02:00:00:00:00:00";
        public static string getAndroidId() => Phone.Id("android_id");

        /// <summary>The OAID arrives later through UnitySendMessage; the call returns its status code.</summary>
        public static int getOAID()
        {
            Phone.Notify("OAID_SUCCESS;" + Phone.Id("oaid"));
            return 0;
        }

        public static string getDeviceId() => Phone.Granted.Contains("android.permission.READ_PHONE_STATE") ? Phone.Id("imei") : "";
    }

    public static class AndroidUtil
    {
        public static void requestPermission(string permission, int requestCode) =>
            Phone.Notify((Phone.Ask(permission) ? "PERMISSION_GRANTED;" : "PERMISSION_DENIED;") + requestCode);

        /// <summary>Copies the picture into the phone's album folder (persistentDataPath/../Pictures).</summary>
        public static void saveImageToMediaStore(string filePath)
        {
            try
            {
                var album = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath.TrimEnd('/', '\\')) ?? ".", "Pictures");
                Directory.CreateDirectory(album);
                File.Copy(filePath, Path.Combine(album, Path.GetFileName(filePath)), true);
                Phone.Notify("SAVE_PHOTO_SUCCESS;" + filePath);
            }
            catch (Exception e)
            {
                Phone.Notify("SAVE_PHOTO_FAILED;" + e.Message);
            }
        }
    }

    public static class WxApiUtil
    {
        public static bool isWXAppInstalled(string appId) => false;
    }
}
