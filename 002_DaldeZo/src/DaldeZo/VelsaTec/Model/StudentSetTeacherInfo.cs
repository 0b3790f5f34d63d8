namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Request that binds a student to a teacher.
	/// </summary>
	public class StudentSetTeacherInfo
	{
		/// <summary>
		/// 老师ID
		/// </summary>
		public long teacherId;
	}
}
