// Stand-in of UnityEngine.Rendering: SortingGroup, which gives a GameObject's renderers one shared sorting place.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public int sortingOrder;
    }
}
