using System.Collections.Generic;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Per-lesson unlock status, with the stars earned out of the full star count.
	/// </summary>
	public class LessonLevelStatus
	{
		/// <summary>
		/// 课程ID
		/// </summary>
		public long lessonId;
		/// <summary>
		/// 软件商品展现状态（0初始、1上架、2下架）
		/// </summary>
		public int levelStatus;
		/// <summary>
		/// 小节数组
		/// </summary>
		public List<SectionLevelStatus> sections;
		/// <summary>
		/// 获得星级
		/// </summary>
		public float score;
		/// <summary>
		/// 满分星级
		/// </summary>
		public float fullScore;
	}
}
