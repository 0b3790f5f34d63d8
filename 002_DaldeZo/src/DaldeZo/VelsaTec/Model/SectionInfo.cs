using System.Collections.Generic;
using Newtonsoft.Json;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// A section inside a lesson. The lesson back-link is JsonIgnore and is used to compute totals.
	/// </summary>
	public class SectionInfo
	{
		/// <summary>
		/// 小节课程父类，用于计算总量。
		/// </summary>
		[JsonIgnore]
		public LessonInfo lesson;
		
		
		/// <summary>
		/// 课程ID
		/// </summary>
		public long courseId;
		/// <summary>
		/// 小节ID
		/// </summary>
		public long sectionId;
		/// <summary>
		/// 序号
		/// </summary>
		public int seqInLesson;
		/// <summary>
		/// 小节名称
		/// </summary>
		public string sectionName;
		/// <summary>
		/// 副标题
		/// </summary>
		public string sectionSubName;
		/// <summary>
		/// 0测试1练习2游戏 3游戏闯关
		/// </summary>
		public int sectionType;
		/// <summary>
		/// 图标
		/// </summary>
		public string iconPath;
		/// <summary>
		/// 小节组件路径
		/// </summary>
		public string prefabPath;
		/// <summary>
		/// 小节等级
		/// </summary>
		public long level;
		/// <summary>
		/// 细分练习
		/// </summary>
		public List<ActivityInfo> activities;


		/// <summary>
		/// Matches sectionType. Value 0 is named None here, while the field summary calls 0 a test.
		/// </summary>
		public enum SectionTypeEnum
		{
			None = 0,
			Timeline = 1,
			Game = 2,
			GameSuite = 3
		}
	}
}
