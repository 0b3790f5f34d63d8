/*
 * Enums for MusicXML measure element kinds, lyric syllable positions and time signature symbols.
 */
namespace MusicXml.Domain
{
    public enum MeasureElementType
    {
        Note,
        Backup,
        Forward,
    }

    public enum Syllabic
    {
        None,
        Begin,
        Single,
        End,
        Middle,
    }

    public enum TimeSymbol
    {
        Normal,
        Common,
        Cut,
        SingleNumber,
    }
}
