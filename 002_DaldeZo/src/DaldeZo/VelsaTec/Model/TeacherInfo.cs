namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Teacher profile and contact QR code.
	/// </summary>
	public class TeacherInfo
	{
		/// <summary>
		/// 老师ID
		/// </summary>
		public long teacherId;
		/// <summary>
		/// 昵称
		/// </summary>
		public string nickname;
		/// <summary>
		/// 手机号
		/// </summary>
		public string phone;
		/// <summary>
		/// 老师编号
		/// </summary>
		public string teacherNo;
		/// <summary>
		/// 二维码地址
		/// </summary>
		public string qrcodeUrl;
		/// <summary>
		/// 微信公众号
		/// </summary>
		public string wxId;
	}
}
