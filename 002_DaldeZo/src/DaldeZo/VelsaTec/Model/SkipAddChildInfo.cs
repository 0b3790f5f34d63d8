namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Pairs a user id with a udid.
	/// </summary>
	public class SkipAddChildInfo
	{
		/// <summary>
		/// 用户ID
		/// </summary>
		public long uid;
		/// <summary>
		/// udid
		/// </summary>
		public long udid;
	}
}
