using System.Collections.Generic;
using Newtonsoft.Json;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// A lesson inside a unit. The unit back-link is not serialized.
	/// </summary>
	public class LessonInfo
	{
		[JsonIgnore]
		public UnitInfo unit;
		
		/// <summary>
		/// 系列课ID
		/// </summary>
		public long courseId;
		/// <summary>
		/// 课程ID
		/// </summary>
		public long lessonId;
		/// <summary>
		/// 序号
		/// </summary>
		public int seqInUnit;
		/// <summary>
		/// 课程名
		/// </summary>
		public string lessonName;
		/// <summary>
		/// 副标题
		/// </summary>
		public string lessonSubName;
		/// <summary>
		/// 标记
		/// </summary>
		public string lessonTag;
		/// <summary>
		/// 课程描述
		/// </summary>
		public string lessonDesc;
		/// <summary>
		/// 课程图标
		/// </summary>
		public string iconPath;
		/// <summary>
		/// 课程等级
		/// </summary>
		public long level;
		/// <summary>
		/// 课程章节数组
		/// </summary>
		public List<SectionInfo> sections;
	}
}
