namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Per-section unlock status, star scores and demo audio.
	/// </summary>
	public class SectionLevelStatus
	{
		/// <summary>
		/// 小节ID
		/// </summary>
		public long sectionId;
		/// <summary>
		/// 软件商品展现状态
		/// </summary>
		public int levelStatus;
		/// <summary>
		/// 获得星级
		/// </summary>
		public float score;
		/// <summary>
		/// 可得星级
		/// </summary>
		public float fullScore;
		/// <summary>
		/// 演示示范音频
		/// </summary>
		public string audioUrl;
	}
}
