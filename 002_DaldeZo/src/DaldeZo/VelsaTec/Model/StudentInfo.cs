namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Marked for Easy Save 3 so it can be stored as part of the saved user record.
	/// </summary>
	[ES3Serializable]
	public class StudentInfo
	{
		/// <summary>
		/// 学生ID
		/// </summary>
		public long studentId;
		/// <summary>
		/// 学生编号
		/// </summary>
		public string studentNo;
		/// <summary>
		/// 昵称
		/// </summary>
		public string nickname;
		/// <summary>
		/// 年龄
		/// </summary>
		public int age;
		/// <summary>
		/// 生日
		/// </summary>
		public int birth;
		/// <summary>
		/// 性别（0女，1男）
		/// </summary>
		public int gender;
		/// <summary>
		/// 老师ID
		/// </summary>
		public long teacherId;
		/// <summary>
		/// 老师手机号
		/// </summary>
		public string teacherPhone;
		/// <summary>
		/// 老师编号
		/// </summary>
		public string teacherNo;
		/// <summary>
		/// 老师名称
		/// </summary>
		public string teacherNickname;
	}
}
