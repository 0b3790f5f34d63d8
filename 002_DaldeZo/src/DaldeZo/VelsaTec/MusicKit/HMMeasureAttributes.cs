/*
 * Builds the attributes that apply to a measure by carrying the previous measure's values forward
 * and overriding only the ones this measure sets. GetMeasureAttributes copies
 * curMeasureAttributes, then replaces division, beat type, beat count and tempo wherever the
 * measure gives a positive or non-blank value. It logs an error when division or tempo is still
 * zero after that.
 */
using MusicXml.Domain;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class HMMeasureAttributes
    {
        public int division = 0;        //每个音符占有的时间长度，XML中表示音符时长的数字便是基于该值换算成时间长度
        public int beats = 0;           //每小节包含音符数量
        public int beatType = 0;        //表示每小节数值的音符类型，比如4 表示以四分音符为每小节计数单位
        public int bpmUnit = 0;         //每分钟的节拍单位
        public int bpm = 0;             //每分钟的节奏数量
        public static HMMeasureAttributes GetMeasureAttributes(Measure measure, HMMeasureAttributes curMeasureAttributes)
        {
            // A measure without attributes returns null rather than a copy of
            // curMeasureAttributes.
            if (measure == null || measure.Attributes == null)
            {
                return null;
            }
            MeasureAttributes measureAttributes = measure.Attributes;
            HMMeasureAttributes hmMeasureAttributes = new HMMeasureAttributes();
            // For example, a 4/4 measure at bpm 120 followed by a measure that only sets Divisions
            // 8 yields 4/4, bpm 120, division 8.
            if (curMeasureAttributes != null)
            {
                hmMeasureAttributes.division = curMeasureAttributes.division;
                hmMeasureAttributes.beats = curMeasureAttributes.beats;
                hmMeasureAttributes.beatType = curMeasureAttributes.beatType;
                hmMeasureAttributes.bpm = curMeasureAttributes.bpm;
                hmMeasureAttributes.bpmUnit = curMeasureAttributes.bpmUnit;
            }
            if (measureAttributes.Divisions > 0)
            {
                hmMeasureAttributes.division = measureAttributes.Divisions;
            }
            if (hmMeasureAttributes.division == 0)
            {
                Debug.LogError("No division info");
            }
            if (!string.IsNullOrWhiteSpace(measureAttributes.Time.Mode))
            {
                // int.Parse throws a FormatException if Mode is not a whole number.
                hmMeasureAttributes.beatType = int.Parse(measureAttributes.Time.Mode);
            }
            if (measureAttributes.Time.Beats > 0)
            {
                hmMeasureAttributes.beats = measureAttributes.Time.Beats;
            }
            BPMInfo bmpInfo = measure.BpmInfo;
            if (bmpInfo != null)
            {
                hmMeasureAttributes.bpm = bmpInfo.bpm;
                hmMeasureAttributes.bpmUnit = bmpInfo.unit.GetBpmUnit();
            }
            if (hmMeasureAttributes.bpm == 0 || hmMeasureAttributes.bpmUnit == 0)
            {
                // These errors are only logged; the object is still returned with the zero values.
                Debug.LogError("No bpm info");
            }

            return hmMeasureAttributes;
        }
    }
}
