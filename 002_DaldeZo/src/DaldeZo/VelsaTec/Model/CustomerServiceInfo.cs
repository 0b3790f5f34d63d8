namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Customer service configuration, with a QR code address and a WeChat id.
	/// </summary>
	public class CustomerServiceInfo
	{
		/// <summary>
		/// 配置ID
		/// </summary>
		public long configId;
		/// <summary>
		/// 二维码地址
		/// </summary>
		public string qrcodeUrl;
		/// <summary>
		/// 微信公众号
		/// </summary>
		public string wxId;
	}
}
