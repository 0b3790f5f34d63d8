using UnityEngine;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// 本地存储-当前节奏琴行解锁数据
	/// </summary>
	public class CurRhythmTrainUnLockData
	{
		/// <summary>
		/// 课程ID
		/// </summary>
		public long curLessonId;
		/// <summary>
		/// 小节ID
		/// </summary>
		public long curSectionId;
		
	}
}
