/*
 * Display settings for a rhythm-trainer score view: the pack type, book and song names, whether it
 * is a rhythm test, and a skill name for single-hand scores. The two setters fill the same fields,
 * except that only SetSingleHand writes SkillName.
 */
namespace DaldeZo.VelsaTec.Model
{
    /// <summary>
    /// RtSheetMusicDisplayController,单手谱子需要。
    /// </summary>
    public class RhythmTrainerDisplayData
    {
        public enum PackType
        {
            None,
            /// <summary>
            /// 节奏练习推谱或者节奏测评推谱。
            /// </summary>
            RhythmTrainer,
            /// <summary>
            /// 曲库谱子推谱。
            /// </summary>
            SheedMusicLib,
        }
        /// <summary>
        /// 打包类型。
        /// </summary>
        public PackType MPackType;
        /// <summary>
        /// 单手谱子显示需要，技巧名
        /// </summary>
        public string SkillName;
        /// <summary>
        /// 显示需要，书本Index
        /// </summary>
        public string BookName;
        /// <summary>
        /// 显示需要，曲名
        /// </summary>
        public string SongName;
        
        
        /// <summary>
        /// 是否是节奏测评
        /// </summary>
        public bool IsRhythmTest;

        /// <summary>
        /// 双手技巧通用
        /// </summary>
        public void SetBothHand(PackType packType,bool isRhythmTest, string bookName, string songName)
        { 
            // SkillName is left untouched, so a value from an earlier SetSingleHand call stays on
            // a reused instance.
            IsRhythmTest = isRhythmTest;
            MPackType = packType;
            BookName = bookName;
            SongName = songName;
        }
        /// <summary>
        /// 单手技巧特有
        /// </summary>
        public void SetSingleHand(PackType packType,bool isRhythmTest, string skillName, string bookName, string songName)
        {
            IsRhythmTest = isRhythmTest;
            MPackType = packType;
            BookName = bookName;
            SongName = songName;
            SkillName = skillName;
        }
    }
}
