namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Recommended content. directJump picks between going to the app market and jumping to the URL
	/// directly.
	/// </summary>
	public class RecommendInfo
	{
		/// <summary>
		/// 推荐ID
		/// </summary>
		public long recommendId;
		/// <summary>
		/// 标题
		/// </summary>
		public string title;
		/// <summary>
		/// 副标题
		/// </summary>
		public string subTitle;
		/// <summary>
		/// 简介
		/// </summary>
		public string desc;
		/// <summary>
		/// 介绍图
		/// </summary>
		public string introImg;
		/// <summary>
		/// URL跳转链接
		/// </summary>
		public string jumpUrl;
		/// <summary>
		/// 0跳转市场，1直接跳转
		/// </summary>
		public int directJump;
		/// <summary>
		/// 市场包名
		/// </summary>
		public string marketPackage;


	}

	/// <summary>
	/// Scene id used when querying recommendations.
	/// </summary>
	public class RecommendScene
	{
		public int scene;
	}
}
