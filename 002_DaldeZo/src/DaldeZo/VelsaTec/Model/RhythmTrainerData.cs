/*
 * Carries the context a rhythm-trainer screen is opened with: which view pushed it, the unit and
 * lesson indexes, the unit tag, and a settlement result used for test reviews. GetString turns
 * that context into a label whose format depends on the source view.
 */
using System.Text;

namespace DaldeZo.VelsaTec.Model
{
    public class RhythmTrainerData
    {
        /// <summary>
        /// Source view of the push. GetString formats only ActivitySelectView,
        /// ActivitySelectViewForChallenge and HMView_RhythmTrainerActivitySelectViewPRChallenge.
        /// </summary>
        public enum OpenUIType
        {
            /// <summary>
            /// 未知标识
            /// </summary>
            None,
            /// <summary>
            /// 节奏练习选择界面，节奏练习推谱
            /// </summary>
            ActivitySelectView,
            /// <summary>
            /// 节奏痛行启动界面
            /// </summary>
            TestSelectView,
            /// <summary>
            /// 节奏练习选择界面，节奏冲关推谱
            /// </summary>
            ActivitySelectViewForChallenge,
            /// <summary>
            /// 节奏练习选择界面，节奏终评推谱
            /// </summary>
            HMView_RhythmTrainerActivitySelectViewPRChallenge,
            /// <summary>
            /// 曲库详情推谱，曲库详情节奏练习
            /// </summary>
            HMView_SongLibraryScoreDetails,
            /// <summary>
            /// 测评评价界面，节奏测评
            /// </summary>
            HMView_TestReviewResult,
            /// <summary>
            /// 自由模式界面推谱
            /// </summary>
            HMView_FreeModeActivitySelectView,
        }

        /// <summary>
        /// 从哪个界面推来的。
        /// </summary>
        public OpenUIType MOpenUIType;
        /// <summary>
        /// 自动打开（全程自己跳转）
        /// </summary>
        public bool IsAutoOpen;
        /// <summary>
        /// Unit索引
        /// </summary>
        public int UnitIndex;
        /// <summary>
        /// 课程Activity索引
        /// </summary>
        public int LessonIndex;
        /// <summary>
        /// unitTag，以区分不同推谱来源
        /// </summary>
        public string UnitTag;
        /// <summary>
        /// 只有测评需要
        /// </summary>
        public ActivitySettlementInfo SettlementInfo;


        /// <summary>
        /// Builds the label from MOpenUIType. Every other type, including None, gives an empty
        /// string.
        /// </summary>
        public string GetString()
        {
            StringBuilder sb = new StringBuilder();
            switch (MOpenUIType)
            {
                case OpenUIType.ActivitySelectView:
                    sb.Append(UnitTag);
                    sb.Append("-");
                    // UnitIndex is written as it is, while LessonIndex is shown one-based: tag
                    // "A", unit 2 and lesson index 0 give "A-Unit2-P1".
                    sb.Append(string.Format("Unit{0}-P{1}", UnitIndex, LessonIndex + 1));
                    break;
                case OpenUIType.ActivitySelectViewForChallenge:
                    sb.Append(UnitTag);
                    sb.Append("-");
                    // Challenge label: tag "A" and unit 3 give "A-Unit3冲关".
                    sb.Append(string.Format("Unit{0}冲关", UnitIndex));
                    break;
                case OpenUIType.HMView_RhythmTrainerActivitySelectViewPRChallenge:
                    sb.Append(UnitTag);
                    // No separator is added here: tag "A" gives "A终评".
                    sb.Append("终评");
                    break;
            }
            return sb.ToString();
        }
    }
}
