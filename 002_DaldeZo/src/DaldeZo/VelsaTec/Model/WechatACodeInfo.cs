namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Request for a mini-program code image, together with optional style parameters.
	/// </summary>
	public class WechatACodeInfo
	{
		/// <summary>
		/// 小程序路径
		/// </summary>
		public string mpPath;
		/// <summary>
		/// 回传的A码地址
		/// </summary>
		public string aCodeUrl;
		/// <summary>
		/// 可选 默认430px
		/// </summary>
		public int width;
		/// <summary>
		/// 可选 false
		/// </summary>
		public bool autoColor;
		/// <summary>
		/// 可选{"r":0,"g":0,"b":0} 十进制表示
		/// </summary>
		public int lineColorRed;
		/// <summary>
		/// Green and blue parts of the line colour, paired with the red part above.
		/// </summary>
		public int lineColorGreen;
		public int lineColorBlue;
		/// <summary>
		/// 可选 false
		/// </summary>
		public bool isHyaline;
	}
}
