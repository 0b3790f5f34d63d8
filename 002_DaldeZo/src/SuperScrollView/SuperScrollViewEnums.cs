/*
 * Enums for list arrange direction, loading tip progress, message kind and snap progress;
 * LoadingTipStatus has no access modifier, so it is internal to the assembly.
 */
namespace SuperScrollView
{
    public enum ListItemArrangeType
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft,
    }

    enum LoadingTipStatus
    {
        None,
        WaitRelease,
        WaitLoad,
        Loaded,
    }

    public enum MsgTypeEnum
    {
        Str,
        Picture,
        Count,
    }

    public enum SnapStatus
    {
        NoTargetSet,
        TargetHasSet,
        SnapMoving,
        SnapMoveFinish,
    }
}
