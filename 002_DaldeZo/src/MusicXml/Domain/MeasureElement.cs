namespace MusicXml.Domain
{
    public class MeasureElement
    {
        internal MeasureElement()
        {
        }

        public MeasureElementType Type { get; internal set; }
        /// <summary>
        /// A Note when Type is Note.
        /// </summary>
        public object Element { get; internal set; }
    }
}
