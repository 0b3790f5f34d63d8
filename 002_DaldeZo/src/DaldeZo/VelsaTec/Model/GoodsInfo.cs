namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Store item. The prices are floats, and goodsType is a string code.
	/// </summary>
	public class GoodsInfo
	{
		/// <summary>
		/// 商品ID
		/// </summary>
		public long goodsId;
		/// <summary>
		/// 商品名称
		/// </summary>
		public string goodsName;
		/// <summary>
		/// 商品副标题
		/// </summary>
		public string goodsSubName;
		/// <summary>
		/// 商品简介
		/// </summary>
		public string goodsDesc;
		/// <summary>
		/// 原价
		/// </summary>
		public float orgPrice;
		/// <summary>
		/// 优惠价
		/// </summary>
		public float salePrice;
		/// <summary>
		/// 介绍图
		/// </summary>
		public string introImg;
		/// <summary>
		/// 场景介绍图
		/// </summary>
		public string sceneIntroImg;
		/// <summary>
		/// 详情图
		/// </summary>
		public string detailImg;
		/// <summary>
		/// 缩略图
		/// </summary>
		public string thumbImg;
		/// <summary>
		/// 分享图
		/// </summary>
		public string shareImg;
		/// <summary>
		/// 分享文案
		/// </summary>
		public string shareText;
		/// <summary>
		/// 开放日期
		/// </summary>
		public string openingDate;
		/// <summary>
		/// 名额
		/// </summary>
		public int quota;
		/// <summary>
		/// 已售
		/// </summary>
		public int sold;
		/// <summary>
		/// 小程序路径
		/// </summary>
		public string mpPath;
		/// <summary>
		/// 小程序原始ID
		/// </summary>
		public string mpUserName;
		/// <summary>
		/// 商品类型(0正式课,1限时免费课,2体验课)
		/// </summary>
		public string goodsType;
		
	}

	/// <summary>
	/// Scene id sent when querying goods.
	/// </summary>
	public class GoodsScene
	{
		/// <summary>
		/// 获取商品的场景ID
		/// </summary>
		public int scene;
		
	}
}
