using System.Collections.Generic;
using Newtonsoft.Json;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// A unit inside a course. The course back-link is not serialized.
	/// </summary>
	public class UnitInfo
	{
		[JsonIgnore]
		public CourseInfo course;
		
		
		/// <summary>
		/// UnitIndex
		/// </summary>
		public long unitId;
		/// <summary>
		/// unit序号
		/// </summary>
		public long seqInCourse;
		/// <summary>
		/// unit名称
		/// </summary>
		public string unitName;
		/// <summary>
		/// 副标题
		/// </summary>
		public string unitSubName;
		/// <summary>
		/// 标记tag
		/// </summary>
		public string unitTag;
		/// <summary>
		/// unit描述
		/// </summary>
		public string unitDesc;
		/// <summary>
		/// unit图标
		/// </summary>
		public string iconPath;
		/// <summary>
		/// unit等级
		/// </summary>
		public long level;
		/// <summary>
		/// Lesson课程数组
		/// </summary>
		public List<LessonInfo> lessons;
		/// <summary>
		/// Unit动画路径
		/// </summary>
		public string animationPath;
		/// <summary>
		/// Bundle资源包地址
		/// </summary>
		public string bundleGroups;
	}
}
