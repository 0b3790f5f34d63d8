namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Login request. The code field holds the SMS code when logging in by phone.
	/// </summary>
	public class LoginInfo
	{
		/// <summary>
		/// 用户ID
		/// </summary>
		public long userId;
		/// <summary>
		/// 登录类型（1微信直登 2微信扫码 3手机号 4token 5游客登录）
		/// </summary>
		public int loginType;
		/// <summary>
		/// 手机号
		/// </summary>
		public string phone;
		/// <summary>
		/// 短信验证码
		/// </summary>
		public string code;

		/// <summary>
		/// Values match loginType. EDITOR, which is 6, is not listed in the field's summary.
		/// </summary>
		public enum LoginTypeEnum
		{
			WECHAT_DIRECT=1,
			WECHAT_SCAN=2,
			PHONE=3,
			TOKEN=4,
			SKIP_LOGIN=5,
			EDITOR=6
		}
	}
}
