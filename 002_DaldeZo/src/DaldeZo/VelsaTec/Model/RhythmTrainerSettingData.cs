/*
 * Stores the meter language type chosen in the rhythm-trainer settings, as a
 * RhythmTrainerMeterAudio enum value.
 */
using DaldeZo.VelsaTec.MusicKit;

namespace DaldeZo.VelsaTec.Model
{
    /// <summary>
    /// 节奏练习设置里的字段
    /// </summary>
    public class RhythmTrainerSettingData
    {
        public RhythmTrainerMeterAudio.RhythmTrainerMeterLanguageTypeEnum rhythmTrainerMeterLanguageTypeEnum;
    }
}
