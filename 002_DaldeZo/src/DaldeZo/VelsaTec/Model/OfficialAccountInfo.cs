namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// 公众号信息
	/// </summary>
	public class OfficialAccountInfo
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
		/// 公众号名称
		/// </summary>
		public string accountName;
	}
}
