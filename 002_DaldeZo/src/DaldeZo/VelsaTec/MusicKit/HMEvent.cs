using System.Collections.Generic;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Model;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// Sent when a whole score finishes, with every note and the audio source.
    /// </summary>
    public struct HMScoreEndEvent
    {
        /// <summary>
        /// 曲目的所有音符
        /// </summary>
        public List<HMNoteInfo> NoteList;

        /// <summary>
        /// 曲目的音源
        /// </summary>
        public TeltavikAudioSource ScoreMusic;
    }

    public struct HMMeasureEndEvent
    {
        /// <summary>
        /// 小节的所有音符
        /// </summary>
        public List<HMNoteInfo> NoteList;
    }

    public struct HMNoteEndEvent
    {
        /// <summary>
        /// 结束音符通知
        /// </summary>
        public HMNoteInfo NoteInfo;
    }

    public struct HMNoteReachEvent
    {
        /// <summary>
        /// 到达音符通知
        /// </summary>
        public HMNoteInfo NoteInfo;
    }

    /// <summary>
    /// Carries the loaded score info together with the full note list and audio source.
    /// </summary>
    public struct HMScoreReadyEvent
    {
        public HMLoadedScoreInfo LoadedScore;

        /// <summary>
        /// 曲目的所有音符
        /// </summary>
        public List<HMNoteInfo> NoteList;

        /// <summary>
        /// 曲目的音源
        /// </summary>
        public TeltavikAudioSource ScoreMusic;
    }

    public struct HMScoreSwitchEvent
    {
        public HMLoadedScoreInfo LoadedScore;
        public int SeqInGame;
        public string ScorePath;
        public TeltavikAudioSource ScoreMusic;
    }

    public struct HMSettlementEvent
    {
        /// <summary>
        /// 活动信息
        /// </summary>
        public ActivityInfo ActivityInfo;

        /// <summary>
        /// 结算信息
        /// </summary>
        public ActivitySettlementInfo SettlementInfo;
    }

    /// <summary>
    /// Sent by HMGameManager.Pause when a game in progress is paused.
    /// </summary>
    public struct HMGamePauseEvent
    {
    }

    /// <summary>
    /// Sent by HMGameManager.UnPause when a paused game goes on.
    /// </summary>
    public struct HMGameResumeEvent
    {
    }

    public struct HMGameEndEvent
    {
        public ActivityInfo ActivityInfo;
        public ActivitySettlementInfo SettlementInfo;
        public string finalSettlementViewName;
    }

    /// <summary>
    /// Part and actionType are plain ints, not enums, so checks compare numbers: 0, 1 or 2 for
    /// each.
    /// </summary>
    public struct HMOnEvaluationEvent
    {
        /// <summary>
        /// 评测到的音符
        /// </summary>
        public HMNoteInfo NoteInfo;

        /// <summary>
        /// 评测结果
        /// </summary>
        public HMEvaluationResult Result;

        /// <summary>
        /// 点击评测到的时间
        /// </summary>
        public float EvaluationTime;

        /// <summary>
        /// 时间差
        /// </summary>
        public float TimeGap;

        /// <summary>
        /// 0=单手 1=左手 2=右手
        /// </summary>
        public int Part;

        /// <summary>
        /// 0=正常 1=提示开始 2=提示结束
        /// </summary>
        public int actionType;
    }

    /// <summary>
    /// Values follow declaration order, None 0 through HMA_RhythmTrainer 19. Add new games at the
    /// end to keep the existing numbers.
    /// </summary>
    public enum HMGameEnum
    {
        None,
        HMA_MusicCreation,
        HMA_PerFormers,
        HMA_TracingWord,
        HMA_BuildHouse,
        HMA_ClimbVines,
        HMA_FindHammers,
        HMA_FindStar,
        HMA_FruitFactory,
        HMA_GolfBadminton,
        HMA_IntroduceDrum,
        HMA_PartyTime_01,
        HMA_RepairHouse_01,
        HMA_RepairHouse_02,
        HMA_RepairHouse_03,
        HMA_TrainDogs,
        HMA_TurnOverCard,
        HMA_UpToMountain,
        HMA_FindHammersVoice,
        HMA_RhythmTrainer
    }

    /// <summary>
    /// NONE is 0, the value of a result never evaluated.
    /// </summary>
    public enum HMEvaluationResult
    {
        NONE,

        /// <summary>
        /// 优秀
        /// </summary>
        EXCELLENT,

        /// <summary>
        /// 良
        /// </summary>
        GOOD,

        /// <summary>
        /// 不及格
        /// </summary>
        MISS,

        /// <summary>
        /// 没有得分
        /// </summary>
        POOR,
    }

    /// <summary>
    /// Notes use 1–8 and rests 11–16, leaving 9 and 10 unused. For thirtysecond through whole, a
    /// rest is its note plus 10: Quarter 4 gives QuarterRest 14. MeasureRest and EighthBeam have no
    /// such pair.
    /// </summary>
    public enum HMNoteType
    {
        None = 0,
        Thirtysecond = 1,
        Sixteenth = 2,
        Eighth = 3,
        Quarter = 4,
        Half = 5,
        Whole = 6,
        MeasureRest = 7,
        EighthBeam = 8,
        ThirtysecondRest = 11,
        SixteenthRest = 12,
        EighthRest = 13,
        QuarterRest = 14,
        HalfRest = 15,
        WholeRest = 16,
    }

    /// <summary>
    /// Part uses the same 0/1/2 single, left, right convention as HMOnEvaluationEvent.Part.
    /// </summary>
    public struct HMTickReachEvent
    {
        /// <summary>
        /// 小节序号
        /// </summary>
        public int BeatIndex;

        /// <summary>
        /// Tick序号
        /// </summary>
        public int TickIndex;

        /// <summary>
        /// 拍内的Tick序号
        /// </summary>
        public int TickIndexInBeat;

        /// <summary>
        /// 总Tick数
        /// </summary>
        public int TickCount;

        /// <summary>
        /// 响度类型
        /// </summary>
        public RhythmVolumeTypeEnum VolumeType;

        /// <summary>
        /// 音类型
        /// </summary>
        public RhythmVoiceTypeEnum VoiceType;

        /// <summary>
        /// 拆分时，标记是左手还是右手，0表示单手，1表示左手，2表示右手
        /// </summary>
        public int Part;

        /// <summary>
        /// Tick在总谱中的位置
        /// </summary>
        public float TickPosition;
    }
    
    public enum HitEffectTimeType
    {
        None,
        ReachTime,
        NoteDurationTime,
    }
    
    /// <summary>
    /// Starts at 1, so default(PressTypeEnum) is 0, which no member names.
    /// </summary>
    public enum PressTypeEnum
    {
        Normal=1,
        PressDown=2,
        PressUp=3
    }

    /// <summary>
    /// Shares the NONE, BEGIN, END, CONTINUE layout at 0–3 with the guide, question and try enums.
    /// </summary>
    public enum AnswerActionType
    {
        NONE,

        /// <summary>
        /// 回答开始
        /// </summary>
        ANSWER_BEGIN,

        /// <summary>
        /// 回答结束
        /// </summary>
        ANSWER_END,

        /// <summary>
        /// 回答正在继续
        /// </summary>
        ANSWER_CONTINUE
    }

    public enum GuideActionType
    {
        NONE,

        /// <summary>
        /// 引导开始
        /// </summary>
        GUIDE_BEGIN,

        /// <summary>
        /// 引导结束
        /// </summary>
        GUIDE_END,

        /// <summary>
        /// 引导正在继续
        /// </summary>
        GUIDE_CONTINUE
    }

    /// <summary>
    /// Same members and numbers as GuideActionType, but a separate type: converting between them
    /// needs a cast.
    /// </summary>
    public enum HMGuideEnum
    {
        NONE,

        /// <summary>
        /// 引导开始
        /// </summary>
        GUIDE_BEGIN,

        /// <summary>
        /// 引导结束
        /// </summary>
        GUIDE_END,

        /// <summary>
        /// 引导正在继续
        /// </summary>
        GUIDE_CONTINUE
    }

    public enum QuestionActionType
    {
        NONE,

        /// <summary>
        /// 提问开始
        /// </summary>
        QUESTION_BEGIN,

        /// <summary>
        /// 提问结束
        /// </summary>
        QUESTION_END,

        /// <summary>
        /// 提问正在继续
        /// </summary>
        QUESTION_CONTINUE
    }

    public enum TryActionType
    {
        NONE,

        /// <summary>
        /// 尝试开始
        /// </summary>
        TRY_BEGIN,

        /// <summary>
        /// 尝试结束
        /// </summary>
        TRY_END,

        /// <summary>
        /// 尝试正在继续
        /// </summary>
        TRY_CONTINUE
    }
}
