namespace DaldeZo.VelsaTec.Model
{
    /// <summary>
    /// Locally stored metronome settings. BeatIsHert and RhythmTypeIsUseHert carry the same summary
    /// text but are separate flags, one for the beat and one for the rhythm type.
    /// </summary>
    public class MetronomeData
    {
        /// <summary>
        /// 音色ID
        /// </summary>
        public int TimbreId;
        /// <summary>
        /// 速度
        /// </summary>
        public int Bpm;
        /// <summary>
        /// 节拍
        /// </summary>
        public int BeatIndex;
        /// <summary>
        /// 是否使用赫歌
        /// </summary>
        public bool BeatIsHert;
        /// <summary>
        /// 节奏型Index
        /// </summary>
        public int RhythmTypeIndex;
        /// <summary>
        /// 是否使用赫歌
        /// </summary>
        public bool RhythmTypeIsUseHert;
        /// <summary>
        /// 是否加重音
        /// </summary>
        public bool BeatTheStress;
        /// <summary>
        /// 主题
        /// </summary>
        public int ThemeIndex;
        /// <summary>
        /// 是否暂停
        /// </summary>
        public bool IsPause;
    }
}
