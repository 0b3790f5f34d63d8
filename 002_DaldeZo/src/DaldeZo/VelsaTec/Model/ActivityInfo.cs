using System.Collections.Generic;
using Newtonsoft.Json;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// One activity inside a section. The section back-reference and totalEvaluation are marked
	/// JsonIgnore, so they are never read from the server and must be filled in locally.
	/// </summary>
	public class ActivityInfo
	{
		/// <summary>
		/// 父小节
		/// </summary>
		[JsonIgnore]
		public SectionInfo section;

		/// <summary>
		/// 当前练习在数据库中的ID没统计当前课程一共有几个小节
		/// </summary>
		[JsonIgnore]
		public int totalEvaluation;


		/// <summary>
		/// 前练习ID
		/// </summary>
		public long activityId;
		/// <summary>
		/// 序号
		/// </summary>
		public int seqInSection;
		/// <summary>
		/// 练习名称
		/// </summary>
		public string activityName;
		/// <summary>
		/// 副标题
		/// </summary>
		public string activitySubName;
		/// <summary>
		/// 练习指导语
		/// </summary>
		public string activityGuide;
		/// <summary>
		/// 1节奏类1 2音调类1 3音色类2 4素养类
		/// </summary>
		public int activityType;
		/// <summary>
		/// 组件路径
		/// </summary>
		public string prefabPath;
		/// <summary>
		/// 方式
		/// </summary>
		public List<ScoreInfo> scoreList;
		/// <summary>
		/// 需要弹出详细评价
		/// </summary>
		public int needSettlement;
		/// <summary>
		/// 需要弹出总结完成界面
		/// </summary>
		public int needFinalSettlement;
		/// <summary>
		/// 练习模式 0无 1普通（学会测试），2强化（技巧训练），3体验
		/// </summary>
		public int activityMode;
		/// <summary>
		/// 需要课程ID
		/// </summary>
		public long courseId;

		/// <summary>
		/// 0无 1普通（学会测试），2强化（技巧训练），3体验
		/// </summary>
		public enum ActivityModeEnum
		{
			/// <summary>
			/// Mirrors the int activityMode field. Cast before comparing, because the field itself
			/// is a plain int.
			/// </summary>
			None = 0,
			Normal = 1,
			Guide = 2,
			Try = 3
		}

		/// <summary>
		/// Mirrors the int activityType field. Timbre is 3 here, which differs from the numbers
		/// given in the field's own summary.
		/// </summary>
		public enum ActivityTypeEnum
		{
			None = 0,
			Rhythm = 1,
			Pitch = 2,
			Timbre = 3,
			Literacy = 4
		}
		
	}

	/// <summary>
	/// A score used by an activity, with its MusicXML path and demo audio path.
	/// </summary>
	public class ScoreInfo
	{
		/// <summary>
		/// 乐谱ID
		/// </summary>
		public long scoreId;
		/// <summary>
		/// 乐谱文件地址
		/// </summary>
		public string xmlPath;
		/// <summary>
		/// 乐谱演奏音频
		/// </summary>
		public string audioPath;

	}
}
