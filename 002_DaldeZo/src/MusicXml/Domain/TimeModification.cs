/*
 * Two note counts, both 0 unless set within the assembly.
 */
namespace MusicXml.Domain
{
    public class TimeModification
    {
        public int actualNotes { get; internal set; }
        public int normalNotes { get; internal set; }
    }
}
