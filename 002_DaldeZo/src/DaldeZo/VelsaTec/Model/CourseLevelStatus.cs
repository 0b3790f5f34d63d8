using System.Collections.Generic;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Unlock and progress state for a course, together with per-lesson status.
	/// </summary>
	public class CourseLevelStatus
	{
		/// <summary>
		/// 课程ID
		/// </summary>
		public long courseId;
		/// <summary>
		/// 软件商品展现状态（0初始、1上架、2下架）
		/// </summary>
		public int levelStatus;
		/// <summary>
		/// 课程数组
		/// </summary>
		public List<LessonLevelStatus> lessons;
		/// <summary>
		/// 当前unit ID
		/// </summary>
		public long curUnitId;
		/// <summary>
		/// 当前unit Tag
		/// </summary>
		public string curUnitTag;
		/// <summary>
		/// 最大解锁课程ID
		/// </summary>
		public long curLessonId;
		/// <summary>
		/// 最大解锁章节ID
		/// </summary>
		public long curSectionId;
	}
}
