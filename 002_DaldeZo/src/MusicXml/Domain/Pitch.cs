/*
 * Pitch data with zero alter and octave; Step stays the null character until set.
 */
namespace MusicXml.Domain
{
    public class Pitch
    {
        internal Pitch()
        {
            Alter = 0;
            Octave = 0;
            Step = default(char);
        }

        public int Alter { get; internal set; }
        public int Octave { get; internal set; }
        public char Step { get; internal set; }
    }
}
