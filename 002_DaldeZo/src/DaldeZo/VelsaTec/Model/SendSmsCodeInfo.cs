namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Request body for sending an SMS code.
	/// </summary>
	public class SendSmsCodeInfo
	{
		/// <summary>
		/// 手机号
		/// </summary>
		public string mobile;
	}
}
