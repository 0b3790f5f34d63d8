using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Measure
    {
        /// <summary>
        /// Attributes and BpmInfo stay null when the measure has none; the element list is empty.
        /// </summary>
        internal Measure()
        {
            MeasureElements = new List<MeasureElement>();
        }

        public MeasureAttributes Attributes { get; internal set; }
        public BPMInfo BpmInfo { get; internal set; }
        public List<MeasureElement> MeasureElements { get; internal set; }
    }
}
