using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Net;

namespace DaldeZo.VelsaTec.Model
{
	/// <summary>
	/// The logged-in user, saved locally under RecordKey.
	/// </summary>
	public class UserInfo
	{
		public const string RecordKey = "UserInfo";
		/// <summary>
		/// 用户ID
		/// </summary>
		public long userId;
		/// <summary>
		/// 用户名
		/// </summary>
		public string userName;
		/// <summary>
		/// 微信昵称
		/// </summary>
		public string wxNickname;
		
		/// <summary>
		/// 用户手机号
		/// </summary>
		public string phone;
		/// <summary>
		/// 登录token
		/// </summary>
		public string token;
		/// <summary>
		/// 1游客 2注册 3会员
		/// </summary>
		public int userType;
		/// <summary>
		/// 渠道ID
		/// </summary>
		public long channelId;

		/// <summary>
		/// Children on the account. This can be null or empty when none has been added.
		/// </summary>
		public StudentInfo[] students;
		/// <summary>
		/// 用户类型（1游客 2注册 3会员）
		/// </summary>
		public enum UserTypeEnum
		{
			/// <summary>
			/// Ordinals line up with the int userType field: GUEST is 1, MEMBER is 2 and PREMIUM is
			/// 3, so the order must not change.
			/// </summary>
			UNKNOWN,
			/// <summary>
			/// 游客
			/// </summary>
			GUEST,
			/// <summary>
			/// 已注册
			/// </summary>
			MEMBER,
			/// <summary>
			/// 高级会员
			/// </summary>
			PREMIUM,
			/// <summary>
			/// 评审员
			/// </summary>
			REVIEWER
		}

		#region 这些字段并不用于服务器交互
		/// <summary>
		/// 当前选择的孩子。
		/// </summary>
		[ES3Serializable]
		public StudentInfo curStudentInfo
        {
			get;
			set;
		}
		#endregion

		
		/// <summary>
		/// Saves right away so the chosen child survives a restart.
		/// </summary>
		public void SetStudentInfo(StudentInfo info)
		{
			curStudentInfo = info;
			SaveUserInfo();
		}

		public void SaveUserInfo()
		{
			Singleton<RecordManager>.Instance.SaveGameRecord(RecordKey,this);
		}

		/// <summary>
		/// 1游客 2注册
		/// </summary>
		/// <returns></returns>
		public bool GetUserIsRegist()
		{
			// True only for registered users. A premium user returns false here.
			return userType == (int)UserTypeEnum.MEMBER;
		}

		/// <summary>
		/// 3会员
		/// </summary>
		/// <returns></returns>
		public bool GetUserIsPremium()
		{
			return userType == (int)UserTypeEnum.PREMIUM;
		}

		/// <summary>
		/// 游客
		/// </summary>
		public bool GetUserIsGuest()
		{
			return userType == (int)UserTypeEnum.GUEST;
		}
		
		/// <summary>
		/// 获取无添加孩子，引导用户登录
		/// </summary>
		/// <returns></returns>
		public bool GetUserIsNoAddChild()
		{
			// A selected child wins even when the students array is empty.
			if (IsHaveStudent())
			{
				return false;
			}

			return students == null || students.Length == 0;
		}

		public bool IsHaveStudent()
		{
			return curStudentInfo != null;
		}
	}
}
