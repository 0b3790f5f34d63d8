/*
 * Holds the selected toggle index for the free-mode selection view; it starts at -1, outside any
 * valid list index.
 */
namespace DaldeZo.VelsaTec.Model
{
    public class FreeModeActivitySelectViewData
    {
        public int SelectToggleIndex = -1;
    }
}
