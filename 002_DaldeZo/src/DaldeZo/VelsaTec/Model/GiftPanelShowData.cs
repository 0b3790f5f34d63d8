namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// 本地存储-礼物面板显示数据
	/// </summary>
	public class GiftPanelShowData
	{
		/// <summary>
		/// 获取礼物数据
		/// </summary>
		public string ShowAppHomeGiftData;
		/// <summary>
		/// 是否显示App首页实时试听
		/// </summary>
		public string ShowIsShowAppHomeRtTrialData;
	}
}
