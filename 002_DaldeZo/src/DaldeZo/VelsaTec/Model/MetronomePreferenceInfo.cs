namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Practice preferences sent as strings.
	/// </summary>
	public class MetronomePreferenceInfo
	{
		/// <summary>
		/// 练习的乐器
		/// </summary>
		public string instruments;
		/// <summary>
		/// 当前阶段
		/// </summary>
		public string learnStage;
		/// <summary>
		/// 扮演的角色
		/// </summary>
		public string role;
	}
}
