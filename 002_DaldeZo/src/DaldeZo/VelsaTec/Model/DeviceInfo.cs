using DaldeZo.VelsaTec.Common.Manager;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// 设备信息
	/// </summary>
	public class DeviceInfo
	{
		/// <summary>
		/// Key under which the device info record is stored.
		/// </summary>
		public const string RecordKey = "DeviceInfo_RecordKey";
		private static DeviceInfo _inst;
		/// <summary>
		/// 设备ID
		/// </summary>
		public long deviceId;
		/// <summary>
		/// 设备类型（1手机 2Pad）
		/// </summary>
		public int deviceType;
		/// <summary>
		/// 平台（1Android 2IOS 3Harmony）
		/// </summary>
		public int platformType;
		/// <summary>
		/// 品牌
		/// </summary>
		public string brand;
		/// <summary>
		/// 型号
		/// </summary>
		public string model;
		/// <summary>
		/// 操作系统版本
		/// </summary>
		public string osVersion;
		/// <summary>
		/// 设备UUID
		/// </summary>
		public string uuid;
		/// <summary>
		/// 设备唯一标志
		/// </summary>
		public string deviceUniqIdentifier;
		/// <summary>
		/// OAID
		/// </summary>
		public string oaid;
		/// <summary>
		/// Android ID
		/// </summary>
		public string androidId;
		/// <summary>
		/// MAC地址
		/// </summary>
		public string mac;
		/// <summary>
		/// IDFA
		/// </summary>
		public string idfa;
		/// <summary>
		/// IDFV
		/// </summary>
		public string vendorId;
		/// <summary>
		/// 登录方式（1微信直登 2微信扫码 3手机号 4token）
		/// </summary>
		public int loginMode;
		
		
		/// <summary>
		/// Lazily creates a single shared instance. There is no locking, so it is meant for
		/// main-thread use.
		/// </summary>
		public static DeviceInfo INSTANCE
		{
			get
			{
				if (_inst == null)
				{
					_inst = new DeviceInfo();
				}
				return _inst;
			}
		}
	}
}
