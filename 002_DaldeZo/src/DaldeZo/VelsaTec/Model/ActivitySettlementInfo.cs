using Newtonsoft.Json;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Evaluation result returned after a practice log. ActivityInfo is ignored by JSON, so the
	/// caller must attach it.
	/// </summary>
	public class ActivitySettlementInfo
	{
		[JsonIgnore] public ActivityInfo ActivityInfo;

		/// <summary>
		/// 练习记录ID，上报练习log时返回数据
		/// </summary>
		public long activityLogId;
		/// <summary>
		/// 最终得分在满分中的占比
		/// </summary>
		public float score;
		/// <summary>
		/// 最后准确率
		/// </summary>
		public float accuracy;
		/// <summary>
		/// 最终评级（UNKNOWN, EXCELLENT, GOOD, FAIR）
		/// </summary>
		public int rank;
		/// <summary>
		/// 生成评语
		/// </summary>
		public string comments;

		/// <summary>
		/// 评级（UNKNOWN, EXCELLENT, GOOD, FAIR）
		/// </summary>
		public enum RankEnum
		{
			/// <summary>
			/// Matches the int rank field. Zero means unknown.
			/// </summary>
			UNKNOWN = 0,
			EXCELLENT = 1,
			GOOD = 2,
			FAIR = 3
		}

	}
}
