using MusicXml.Domain;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// A student work together with its parsed MusicXML score.
	/// </summary>
	public class StudentCreation
	{
		/// <summary>
		/// 会话ID
		/// </summary>
		public string sessionId;
		/// <summary>
		/// 作品ID
		/// </summary>
		public long studentCreationId;
		/// <summary>
		/// 小节ID
		/// </summary>
		public long sectionId;
		/// <summary>
		/// 活动ID
		/// </summary>
		public long activityId;
		/// <summary>
		/// 1硬拍节奏 2节奏创作 3视奏模块 4列表创作
		/// </summary>
		public int instrumentType;
		/// <summary>
		/// 乐器
		/// </summary>
		public int instrument;
		/// <summary>
		/// 乐器名称
		/// </summary>
		public string instrumentName;
		/// <summary>
		/// 乐谱
		/// </summary>
		public Score score;
		
	}
}
