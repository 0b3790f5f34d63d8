using Newtonsoft.Json;

namespace DaldeZo.VelsaTec.Net
{
    /// <summary>
    /// Endpoint paths, relative to the base URL returned by NetManager.GetUrl. Changing a value
    /// changes the server route called.
    /// </summary>
    public class NetCommand
    {
        /// <summary> 激活用户信息 </summary>
        public const string Activate = "device/activate";
        /// <summary> 登录接口, 获取用户信息 </summary>
        public const string Login = "user/login";
        /// <summary> 退出登录接口 </summary>
        public const string Logout = "user/logout";
        /// <summary> 注销账户接口 </summary>
        public const string Cancel = "user/cancel";
        /// <summary> 获取手机短信验证码 </summary>
        public const string SendSmsCaptcha = "user/sms_captcha";
        /// <summary> 手机号关联设备账号 </summary>
        public const string BindPhone = "user/bind_phone";
        /// <summary> 获取用户信息接口 </summary>
        public const string GetUser = "user/get";
        /// <summary> 获取学员列表 </summary>
        public const string GetStudent = "student/get";
        /// <summary> 添加儿童学员 </summary>
        public const string AddChild = "student/add";
        /// <summary> 兼容老版本接口 已废弃 </summary>
        public const string SkipAddChild = "student/auto_add";
        /// <summary> 学员割接 </summary>
        public const string SetTeacher = "student/set_teacher";
        /// <summary> 获取专属规律师详情 </summary>
        public const string GetDedicatedTeacher = "teacher/get_dedicated";
        /// <summary> 获取销售老师信息 </summary>
        public const string GetSalesTeacher = "teacher/get_sales";
        /// <summary> 手机号搜索老师 </summary>
        public const string GetTeacherByPhone = "teacher/get_by_phone";
        /// <summary> 规律师暗号搜索老师 接口已废弃 </summary>
        public const string GetTeacherByTeacherNo = "teacher/get_by_teacher_no";
        /// <summary> 获取课程包 </summary>
        public const string GetBundleConfig = "bundle_config/get";
        /// <summary> 获取课程定义 </summary>
        public const string GetCourse = "course/get";
        /// <summary> 添加课程活动日志 </summary>
        public const string AddActivityLog = "activity_log/add";
        /// <summary> 更新课程活动日志 </summary>
        public const string UpdateActivityLog = "activity_log/update";
        /// <summary> 获取课程成绩 </summary>
        public const string GetCourseLevel = "student_level/get";
        /// <summary> 更新课程学习状态 </summary>
        public const string UpdateCourseLevel = "student_level/update_course";
        /// <summary> 添加学员个性化设定 </summary>
        public const string AddStudentCreation = "student_creation/add";
        /// <summary> 获取公众号信息 </summary>
        public const string GetOfficialAccount = "official_account/get";
        /// <summary> 获取助教信息 </summary>
        public const string GetCustomerService = "customer_service/get";
        /// <summary> 获取微信JSSDK的签名 </summary>
        public const string GetWechatSignature = "wechat_oauth/sign";
        /// <summary> 获取微信小程序吗 </summary>
        public const string GetWechatACode = "wechat_acode/get";
        /// <summary> 上传文件 </summary>
        public const string UploadFile = "file/upload";
        /// <summary> 获取商品列表 </summary>
        public const string GetGoodsList = "goods/get_online_goods";
        /// <summary> 获取商品详情 </summary>
        public const string GetGoodsDetail = "goods/get";
        /// <summary> 获取指定场景的商品列表 </summary>
        public const string GetGoodsListByScene = "goods/gets_by_scene";

        /// <summary>
        /// Lists payments for the current user.
        /// </summary>
        public const string QueryPayments = "payment/user/query";
        
        /// <summary> 节拍器配置 </summary>
        public const string GetMetronomeConfig = "metronome/get_config";
        /// <summary> 设置节拍器音色 </summary>
        public const string SetMetronomeTimbre = "metronome/set_timbre";
        /// <summary> 获取用户节拍器配置 </summary>
        public const string GetMetronomePreference = "metronome/get_preference";
        /// <summary> 设置用户节拍器配置 </summary>
        public const string SetMetronomePreference = "metronome/set_preference";
        /// <summary> 事件统计 </summary>
        public const string TrackEvent = "track/event";

        /// <summary>
        /// Gets recommendations for a scene, in the same style as GetGoodsListByScene.
        /// </summary>
        public const string GetRecommendListByScene = "recommend/gets_by_scene";
    }


    /// <summary>
    /// Passed to the error callback only for transport or HTTP failures, never for a non-zero code
    /// in the response body.
    /// </summary>
    public class NetErr
    {
        public string cmd;

        public string error;

        public bool isNetworkError;

        public bool isHttpError;
    }
}
