using System.Collections.Generic;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Metronome timbre configuration, with the selected id and all available timbres.
	/// </summary>
	public class MetronomeConfig
	{
		/// <summary>
		/// 音色ID
		/// </summary>
		public int timbreId;
		/// <summary>
		/// 所有音色
		/// </summary>
		public List<MetronomeTimbre> timbres;
	}
}
