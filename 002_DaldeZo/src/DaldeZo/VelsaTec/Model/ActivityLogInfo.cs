using System;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Logs;
using UnityEngine;


namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// One practice log reported to the server. The data field holds the trail of actions as
	/// strings.
	/// </summary>
	public class ActivityLogInfo
	{
		/// <summary>
		/// 记录ID
		/// </summary>
		public long activityLogId;
		/// <summary>
		/// 练习ID
		/// </summary>
		public long activityId;
		/// <summary>
		/// 0中断 1完成
		/// </summary>
		public int complete;
		/// <summary>
		/// 练习轨迹
		/// </summary>
		public List<String> data;
		/// <summary>
		/// 录音保存地址
		/// </summary>
		public string audioUrl;
		/// <summary>
		/// Session identifier for the practice run.
		/// </summary>
		public string sessionId;
		/// <summary>
		/// 学生进入下面进入下一设备时间
		/// </summary>
		public long baseTime;
		/// <summary>
		/// 开始时间
		/// </summary>
		public string startTime;
		/// <summary>
		/// 结束时间
		/// </summary>
		public string endTime;
		/// <summary>
		/// 总个数
		/// </summary>
		public int total;
		/// <summary>
		/// 完美个数
		/// </summary>
		public int excellent;
		/// <summary>
		/// 良好个数
		/// </summary>
		public int good;
		/// <summary>
		/// 漏掉个数
		/// </summary>
		public int miss;
		/// <summary>
		/// 一般
		/// </summary>
		public int poor;
		/// <summary>
		/// 练习模式 0无 1普通（学会测试），2强化（技巧训练），3体验
		/// </summary>
		public int activityMode;
		/// <summary>
		/// 第几次练习
		/// </summary>
		public int seq;
		/// <summary>
		/// 为1则弹窗结束，游戏直接退出
		/// </summary>
		public int settlement;


		/// <summary>
		/// 用户动作
		/// </summary>
		public class Action
		{
			/// <summary>
			/// 启动作以后已经经过的时间
			/// </summary>
			public long time;
			/// <summary>
			/// 1excellent 2good 3miss
			/// </summary>
			public int result;
			/// <summary>
			/// 声部Id
			/// </summary>
			public int partIndex;
			/// <summary>
			/// 小节Id
			/// </summary>
			public int measureIndex;
			/// <summary>
			/// 音符Id
			/// </summary>
			public int noteIndex;
			/// <summary>
			/// 是否为休止符
			/// </summary>
			public int isRest;
			/// <summary>
			/// 时间间隔
			/// </summary>
			public string timeGap;
			/// <summary>
			/// 动作类型：0无意义，1敲击时间，2演奏出音符
			/// </summary>
			public int actionType;
		}
	}
}
