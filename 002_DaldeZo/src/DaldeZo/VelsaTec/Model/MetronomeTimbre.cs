namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// 节拍器音色
	/// </summary>
	public class MetronomeTimbre
	{
		/// <summary>
		/// 音色ID
		/// </summary>
		public int timbreId;
		/// <summary>
		/// 音色名称
		/// </summary>
		public string name;
		/// <summary>
		/// 强拍音频文件路径
		/// </summary>
		public string strongPath;
		/// <summary>
		/// 弱拍音频文件路径
		/// </summary>
		public string weakPath;
		/// <summary>
		/// 是否锁定（仅会员可用）
		/// </summary>
		public bool locked;
	}
}
