/*
 * Declares native functions linked into the iOS app binary and reached through the "__Internal"
 * import name, so these calls resolve only in an iOS build. They cover Wx login, QR code auth,
 * mini program launch, photo saving and device identifiers.
 */
using System.Runtime.InteropServices;

namespace DaldeZo.VelsaTec.Plugins
{
    public class IOSPlugin
    {
        /// <summary>
        /// Unlike the Android bridge, this check takes no appId.
        /// </summary>
        [DllImport("__Internal")]
        public static extern bool isWXAppInstalled();

        [DllImport("__Internal")]
        public static extern void sendAuth(string appId);
        
        [DllImport("__Internal")]
        public static extern void checkUniversalLinkReady(string appId);

        /// <summary>
        /// Here qrcodeAuth returns a bool, while launchMiniProgram returns nothing; the Android
        /// side is the other way round.
        /// </summary>
        [DllImport("__Internal")]
        public static extern bool qrcodeAuth(string appId, string nonce, string timeStamp, string signature, string filePath);

        [DllImport("__Internal")]
        public static extern bool stopQrcodeAuth();
        
        [DllImport("__Internal")]
        public static extern void launchMiniProgram(string appId, string mpUserName, string mpPath, int mpType);

        [DllImport("__Internal")]
        public static extern void savePhoto(string filePath);
        
        [DllImport("__Internal")]
        public static extern string getIDFA();

        [DllImport("__Internal")]
        public static extern string getIDFV();
        
        [DllImport("__Internal")]
        public static extern string getUUID();

        [DllImport("__Internal")]
        public static extern string getSystemVersion();
        
        [DllImport("__Internal")]
        public static extern string getSystemName();

        [DllImport("__Internal")]
        public static extern string getModel();

        [DllImport("__Internal")]
        public static extern string getDeviceModel();
    }
}
