namespace DaldeZo.VelsaTec.Model
{
    /// <summary>
    /// Numbers are explicit and must stay as they are when renaming. New client scenes belong in
    /// 2000–2999; TRIAL and GIFT members come in pairs.
    /// </summary>
    public enum GoodsSceneEnum
    {
        // 未知
        UNKNOWN = 0,

        // 2000 ~ 2999 留给C端

        // 首页弹窗页
        APP_HOME_GIFT = 2001,

        // APP首页弹出付费 NORMAL 0
        APP_HOME_POPUP_TRIAL = 2011,

        // APP首页弹出付费 GIFT 彩金 1
        APP_HOME_POPUP_GIFT = 2012,

        // APP首页气泡付费 NORMAL 0
        APP_HOME_BUBBLE_TRIAL = 2021,

        // APP首页气泡付费 GIFT 彩金 1
        APP_HOME_BUBBLE_GIFT = 2022,

        // 节奏训练营栏目气泡付费 NORMAL 0
        RHYTHM_TRAINER_BUBBLE_TRIAL = 2023,
        // 节奏训练营栏目气泡付费 GIFT 彩金 1
        RHYTHM_TRAINER_BUBBLE_GIFT = 2024,

        // 找乐谱栏目气泡付费 NORMAL 0
        SHEET_MUSIC_BUBBLE_TRIAL = 2025,
        // 找乐谱栏目气泡付费 GIFT 彩金 1
        SHEET_MUSIC_BUBBLE_GIFT = 2026,

        // 自由模式栏目气泡付费 NORMAL 0
        FREE_MODE_BUBBLE_TRIAL = 2027,
        // 自由模式栏目气泡付费 GIFT 彩金 1
        FREE_MODE_BUBBLE_GIFT = 2028,

        // 音乐冒险栏目气泡付费 NORMAL 0
        MUSIC_ADVENTURE_BUBBLE_TRIAL = 2029,
        // 音乐冒险栏目气泡付费 GIFT 彩金 1
        MUSIC_ADVENTURE_BUBBLE_GIFT = 2030,
    }

    /// <summary>
    /// UNKNOWN means no server reply has arrived yet. Treat 0 as not loaded, not as locked.
    /// </summary>
    public enum LevelStatusEnum
    {
        /// <summary>
        /// 未知，未获得过服务端返回
        /// </summary>
        UNKNOWN = 0,

        /// <summary>
        /// 未支付
        /// </summary>
        UNPAID = 1,

        /// <summary>
        /// 锁住的
        /// </summary>
        LOCKED = 2,

        /// <summary>
        /// 未完成的
        /// </summary>
        INCOMPLETE = 3,

        /// <summary>
        /// 已经完成的
        /// </summary>
        COMPLETED= 4
    }

    /// <summary>
    /// RELEASE is 0 and so is the default.
    /// </summary>
    public enum MiniProgramTypeEnum
    {
        /// <summary>
        /// 已发布的版本。
        /// </summary>
        RELEASE = 0,
        /// <summary>
        /// 体验版小程序。
        /// </summary>
        TEST = 1,
        /// <summary>
        /// 预览版小程序。
        /// </summary>
        PREVIEW = 2
    }

    public enum PlatformTypeEnum
    {
        None,
        ANDROID,
        IOS,
        H5,
        WINDOWS,
        MAC,
        LINUX
    }

    /// <summary>
    /// Client scene values stay within 8000–8999, next to the explicit codes.
    /// </summary>
    public enum RecommendSceneEnum
    {
        // 未知
        UNKNOWN = 0,

        // 8000 ~ 8999 留给C端

        // APP首页集成按钮场景值
        APP_HOME_BUTTON = 8001,

        // APP游戏结束场景值
        APP_FINAL_SETTLEMENT = 8002,
    }

    /// <summary>
    /// Values after Pulsation count up by one, so Create is 10. ReadingChallenge jumps to 13,
    /// leaving 11 and 12 unused. Inserting a member before Create renumbers those after it.
    /// </summary>
    public enum RhythmSkillTypeEnum
    {
        None = 0,

        // 脉动
        Pulsation = 1,

        // 回声
        Echo,

        // 伴奏图形谱读谱
        Reading,

        // 视唱
        SightReading,

        // 双手合奏
        DoubleHandReading,

        // 完整演奏
        CompletePerform,

        // 听音模仿
        ListenRepeat,

        // 听音记谱
        ListenWrite,

        // 即兴创作
        Improvisation,

        // 词曲创作
        Create,

        // 读谱挑战
        ReadingChallenge = 13,
    }

    public enum RhythmVolumeTypeEnum
    {
        None,

        /// <summary>
        /// 轻 强拍
        /// </summary>
        Light,

        /// <summary>
        /// 重 弱拍
        /// </summary>
        Stress
    }

    /// <summary>
    /// Spoken count of a rhythm tick: the beat number on a beat, then "and" for halves,
    /// "trip-let" for triplets and "e-an-d" for sixteenths. The lower-cased name is the Meter clip's
    /// name.
    /// </summary>
    public enum RhythmVoiceTypeEnum
    {
        None,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        And,
        Trip,
        let,
        e,
        an,
        d
    }

    /// <summary>
    /// Values follow declaration order, from show at 0 to scroll at 3.
    /// </summary>
    public enum TrackEventActionTypeEnum
    {
        show,
        hide,
        click,
        scroll,
    }
}
