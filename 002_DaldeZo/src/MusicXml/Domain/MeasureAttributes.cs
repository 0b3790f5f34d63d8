namespace MusicXml.Domain
{
    public class MeasureAttributes
    {
        /// <summary>
        /// Divisions 0 and an empty Time mean "not given here"; Time is never null.
        /// </summary>
        internal MeasureAttributes()
        {
            Divisions = 0;
            Time = new Time();
        }

        public int Divisions { get; internal set; }
        public Time Time { get; internal set; }
    }
}
