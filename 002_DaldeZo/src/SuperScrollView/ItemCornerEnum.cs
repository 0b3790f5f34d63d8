/*
 * Four item corners, listed clockwise starting from the left bottom.
 */
namespace SuperScrollView
{
    public enum ItemCornerEnum
    {
        LeftBottom,
        LeftTop,
        RightTop,
        RightBottom,
    }
}
