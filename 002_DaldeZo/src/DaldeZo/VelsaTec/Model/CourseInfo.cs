using System.Collections.Generic;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// A course tree: the course contains units, units contain lessons, lessons contain sections,
	/// and sections contain activities.
	/// </summary>
	public class CourseInfo
	{
		/// <summary>
		/// 课程ID
		/// </summary>
		public long courseId;
		/// <summary>
		/// 系列课名称
		/// </summary>
		public string courseName;
		/// <summary>
		/// 副标题
		/// </summary>
		public string courseSubName;
		/// <summary>
		/// 系列课简介
		/// </summary>
		public string courseDesc;
		/// <summary>
		/// 年级
		/// </summary>
		public int grade;
		/// <summary>
		/// 等级
		/// </summary>
		public long level;
		/// <summary>
		/// Unit数组
		/// </summary>
		public List<UnitInfo> units;
	}
}
