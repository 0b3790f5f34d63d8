namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// SMS verification code payload.
	/// </summary>
	public class SmsCodeInfo
	{
		/// <summary>
		/// 短信验证码
		/// </summary>
		public string smsCode;
	}
}
