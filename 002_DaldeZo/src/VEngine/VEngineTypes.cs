/*
 * Status and mode enums for downloads, download-size queries, asset loading and operations, plus
 * ISerializable, whose Serialize returns a string and whose Deserialize reads one string line.
 * Each enum's first member is its zero default.
 */
namespace VEngine
{
    public enum DownloadStatus
    {
        Wait,
        Progressing,
        Success,
        Failed,
    }

    public enum GetDownloadSizeMode
    {
        Groups,
        Assets,
    }

    public interface ISerializable
    {
        void Deserialize(string line);
        string Serialize();
    }

    public enum LoadMode
    {
        LoadByName,
        LoadByNameWithoutExtension,
        LoadByCustom,
    }

    public enum LoadableStatus
    {
        Wait,
        Loading,
        DependentLoading,
        SuccessToLoad,
        FailedToLoad,
        Unloaded,
        CheckVersion,
        Downloading,
    }

    public enum OperationStatus
    {
        Idle,
        Processing,
        Success,
        Failed,
    }
}
