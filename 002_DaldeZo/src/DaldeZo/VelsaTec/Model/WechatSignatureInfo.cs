namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// 微信签名信息
	/// </summary>
	public class WechatSignatureInfo
	{
		/// <summary>
		/// APPID
		/// </summary>
		public string appId;
		/// <summary>
		/// 随机串
		/// </summary>
		public string nonceStr;
		/// <summary>
		/// 时间戳
		/// </summary>
		public string timestamp;
		/// <summary>
		/// 签名
		/// </summary>
		public string signature;
	}
}
