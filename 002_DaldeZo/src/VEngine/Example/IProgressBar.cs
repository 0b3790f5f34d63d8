/*
 * Contract for a progress display: visibility, progress value and message text.
 */
namespace VEngine.Example
{
    public interface IProgressBar
    {
        void SetVisible(bool visible);
        void SetProgress(float progress);
        void SetMessage(string message);
    }
}
