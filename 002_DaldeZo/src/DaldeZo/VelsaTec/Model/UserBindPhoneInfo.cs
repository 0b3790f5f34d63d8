namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// 用户绑定信息
	/// </summary>
	public class UserBindPhoneInfo
	{
		/// <summary>
		/// 手机号
		/// </summary>
		public string mobile;
		/// <summary>
		/// 短信验证码
		/// </summary>
		public string smsCode;
	}
}
