/*
 * Static bridge from C# to Android Java helper classes and to the speexdsp echo canceller. The
 * three helper classes are looked up once, when this class is first used, and held for the app's
 * lifetime. Build fields are read through short-lived AndroidJavaClass objects that are disposed
 * after each call. Each permission request passes a fixed request code for its permission. The
 * Speex functions share one native state pointer, which the caller creates, passes to every call
 * and destroys.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Android;
using System;

namespace DaldeZo.VelsaTec.Plugins
{
    public class AndroidPlugin
    {
        /// <summary>
        /// These are created in the static initializer, which runs on first use of any member of
        /// this class, the Speex calls included.
        /// </summary>
        private static AndroidJavaClass AndroidUtilJavaClass = new AndroidJavaClass("com.daldezo.velsatec.utils.AndroidUtil");
        private static AndroidJavaClass WxApiUtilJavaClass = new AndroidJavaClass("com.daldezo.velsatec.utils.WxApiUtil");
        private static AndroidJavaClass DeviceInfoUtilJavaClass = new AndroidJavaClass("com.daldezo.velsatec.utils.DeviceInfoUtil");

        public const string  PERMISSION_WRITE_EXTERNAL_STORAGE        = "android.permission.WRITE_EXTERNAL_STORAGE";
        /// <summary>
        /// Each permission has its own code (100, 110 or 120), which is passed along with it to the
        /// Java requestPermission.
        /// </summary>
        public const int     PERMISSION_WRITE_EXTERNAL_STORAGE_CODE   = 100;
        public const string  PERMISSION_READ_PHONE_STATE              = "android.permission.READ_PHONE_STATE";
        public const int     PERMISSION_READ_PHONE_STATE_CODE         = 110;
        public const string  PERMISSION_RECORD_AUDIO                  = "android.permission.RECORD_AUDIO";
        public const int     PERMISSION_RECORD_AUDIO_CODE             = 120;

        /// <summary>
        /// Returns a native echo state for frames of frameSize samples and a filter of filterLength
        /// samples; the pointer must be passed to SpeexEchoStateDestroy when done.
        /// </summary>
        [DllImport("speexdsp", EntryPoint = "speex_echo_state_init")]
        public static extern IntPtr SpeexEchoStateInit(int frameSize, int filterLength);
        [DllImport("speexdsp", EntryPoint = "speex_echo_state_destroy")]
        public static extern void SpeexEchoStateDestroy(IntPtr st);
        /// <summary>
        /// recorded is the microphone frame, played is the far-end frame, and echoRemoved receives
        /// the output; each one points to frameSize samples.
        /// </summary>
        [DllImport("speexdsp", EntryPoint = "speex_echo_cancellation")]
        public static extern void SpeexEchoCancellation(IntPtr st, IntPtr recorded, IntPtr played, IntPtr echoRemoved);
        /// <summary>
        /// Sends a control request id and a value pointer to the state, and returns the speexdsp
        /// status code.
        /// </summary>
        [DllImport("speexdsp", EntryPoint = "speex_echo_ctl")]
        public static extern int  SpeexEchoCtl(IntPtr st, int id, IntPtr val);
        
        /// <summary>
        /// Reads Build.VERSION.SDK_INT, the device's platform API level.
        /// </summary>
        public static int GetSdkInt()
        {
            using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
            {
                return version.GetStatic<int>("SDK_INT");
            }
        }

        public static string GetModel()
        {
            using (var build = new AndroidJavaClass("android.os.Build"))
            {
                return build.GetStatic<string>("MODEL");
            }
        }
        
        public static string GetBrand()
        {
            using (var build = new AndroidJavaClass("android.os.Build"))
            {
                return build.GetStatic<string>("BRAND");
            }
        }
        
        /// <summary>
        /// Reads Build.VERSION.RELEASE, the user-visible Android version string.
        /// </summary>
        public static string GetRelease()
        {
            using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
            {
                return version.GetStatic<string>("RELEASE");
            }
        }

        public static bool IsPad()
        {
            return DeviceInfoUtilJavaClass.CallStatic<bool>("isPad");
        }
        
        public static string GetWifiMac()
        {
            return DeviceInfoUtilJavaClass.CallStatic<string>("getWifiMac");
        }

        public static string GetAndroidId()
        {
            return DeviceInfoUtilJavaClass.CallStatic<string>("getAndroidId");
        }
        
        public static int getOAID() {
            return DeviceInfoUtilJavaClass.CallStatic<int>("getOAID");
        }

        public static string getDeviceId() {
            return DeviceInfoUtilJavaClass.CallStatic<string>("getDeviceId");
        }

        /// <summary>
        /// Forwards the request to the Java helper; the grant result is not returned here.
        /// </summary>
        public static void RequestPermission(string permission, int requestCode) {
            AndroidUtilJavaClass.CallStatic("requestPermission", permission, requestCode);
        }
        
        public static void RequestWriteExternalStoragePermission() {
            RequestPermission(PERMISSION_WRITE_EXTERNAL_STORAGE, PERMISSION_WRITE_EXTERNAL_STORAGE_CODE);
        }
        
        public static void RequestReadPhoneStatePermission() {
            RequestPermission(PERMISSION_READ_PHONE_STATE, PERMISSION_READ_PHONE_STATE_CODE);
        }
        
        public static void RequestRecordAudioPermission() {
            RequestPermission(PERMISSION_RECORD_AUDIO, PERMISSION_RECORD_AUDIO_CODE);
        }

        /// <summary>
        /// Saves only when write permission is already granted. Otherwise it requests the
        /// permission and returns without saving, so the caller must call again after the grant.
        /// </summary>
        public static void SaveImageToMediaStore(string filePath) {
            if (Permission.HasUserAuthorizedPermission(PERMISSION_WRITE_EXTERNAL_STORAGE)) {
                AndroidUtilJavaClass.CallStatic("saveImageToMediaStore", filePath);
            } else {
                RequestWriteExternalStoragePermission();
            }
        }

        /// <summary>
        /// The Wx methods pass their arguments unchanged to the Java class and return whatever the
        /// Java side returns.
        /// </summary>
        public static bool IsWXAppInstalled(string appId) {
            return WxApiUtilJavaClass.CallStatic<bool>("isWXAppInstalled", appId);
        }

        public static void SendAuth(string appId) {
            WxApiUtilJavaClass.CallStatic("sendAuth", appId);
        }

        public static void QrcodeAuth(string appId, string nonceStr, string timestamp, string signature, string qrcodeFilePath) {
            WxApiUtilJavaClass.CallStatic("qrcodeAuth", appId, nonceStr, timestamp, signature, qrcodeFilePath);
        }
        
        public static bool StopQrcodeAuth() {
            return WxApiUtilJavaClass.CallStatic<bool>("stopQrcodeAuth");
        }

        public static bool LaunchMiniProgram(string appId, string mpUserName, string mpPath, int mpType) {
            return WxApiUtilJavaClass.CallStatic<bool>("launchMiniProgram", appId, mpUserName, mpPath, mpType);
        }
    }
}
