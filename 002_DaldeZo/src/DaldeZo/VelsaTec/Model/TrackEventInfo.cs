namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// Analytics event. time is given in milliseconds.
	/// </summary>
	public class TrackEventInfo
	{
		/// <summary>
		/// 时间戳 毫秒数
		/// </summary>
		public long time;
		/// <summary>
		/// 事件被触发物体的《名字》+《id》，前端自定义
		/// </summary>
		public string target;
		/// <summary>
		/// id+type+detail 表是事件全集。type1-7
		/// </summary>
		public string type;
		/// <summary>
		/// 事件的一些属性，列如点击物体对于的感情色彩
		/// </summary>
		public string detail;
	}
}
