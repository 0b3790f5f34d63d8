/*
 * Song types, with None as zero and one named kind.
 */
namespace TabToySpace
{
    public enum SongTypeEnum
    {
        None,
        ChildSongAViolin
    }
}
