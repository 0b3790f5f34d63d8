namespace MusicXml.Domain
{
    public class BPMInfo
    {
        internal BPMInfo()
        {
            bpm = 0;
            unit = string.Empty;
        }

        /// <summary>
        /// Beats per minute, counted in unit.
        /// </summary>
        public int bpm { get; internal set; }
        /// <summary>
        /// MusicXML note-type name of the beat: "whole", "half", "quarter", "eighth", "16th", ...
        /// </summary>
        public string unit { get; internal set; }
    }

    public static class BPMInfoExtensions
    {
        /// <summary>
        /// Note-type names from the whole note down; the name at index i is a 1/2^i note.
        /// </summary>
        internal static readonly string[] UnitNames = { "whole", "half", "quarter", "eighth", "16th", "32nd", "64th" };

        /// <summary>
        /// The divisor of a whole note for a beat-unit name ("quarter" gives 4); 0 when unknown.
        /// </summary>
        public static int GetBpmUnit(this string unit)
        {
            if (string.IsNullOrWhiteSpace(unit))
            {
                return 0;
            }
            int index = System.Array.IndexOf(UnitNames, unit.Trim().ToLowerInvariant());
            return index < 0 ? 0 : 1 << index;
        }
    }
}
