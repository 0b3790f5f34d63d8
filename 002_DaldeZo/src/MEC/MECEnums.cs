/*
 * Two enums: a debug info type and a singleton behavior, each starting at zero.
 */
namespace MEC
{
    public enum DebugInfoType
    {
        None,
        SeperateCoroutines,
        SeperateTags,
    }

    public enum SingletonBehavior
    {
        Abort,
        Overwrite,
        Wait,
        AbortAndUnpause,
    }
}
