using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// 乐谱自定义行为常量值
    /// </summary>
    public class HMNoteAction {
        //倒计时
        public const string COUNTDOWN = "倒计时";
        //开始示范指导语
        public const string GUIDE_BEGIN = "示范开始";
        //结束示范指导语
        public const string GUIDE_END = "示范结束";
        //开始试玩
        public const string TRY_BEGIN = "试玩开始";
        //结束试玩
        public const string TRY_END = "试玩结束";
        //开始题目
        public const string QUESTION_BEGIN = "题目开始";
        //结束题目
        public const string QUESTION_END = "题目结束";
        //开始答案
        public const string ANSWER_BEGIN = "答案开始";
        //结束答案
        public const string ANSWER_END = "答案结束";
        //显示
        public const string VISIBLE = "显示";
        //不显示
        public const string INVISIBLE = "不显示";
        //结算
        public const string SETTLEMENT = "结算";
        //等待
        public const string WAIT="等待";
        //音频
        public const string PLAY_AUDIO="播放音频";
        //视频
        public const string PLAY_VIDEO="播放视频";
        //节奏型
        public const string RHYTHM_TYPE="节奏型";
        //重复小节
        public const string REPEAT_MEASURE="重复小节";
        //动画
        public const string PLAY_ANIM="播放动画";
        //切换背景
        public const string RHYTHM_CHANGEBG="切换背景";
        //强引导
        public const string RHYTHM_STRONGGUIDE="强引导";
        //弱引导
        public const string RHYTHM_WEAKGUIDE="弱引导";
    }
}
