using System;

namespace LightKit.UI
{
    /// <summary>
    /// The prefab a view is made from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewPathAttribute : Attribute
    {
        public readonly string _path;

        public ViewPathAttribute(string path)
        {
            _path = path;
        }
    }

    /// <summary>
    /// The node, under the view's root, whose component the field is bound to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TransformPathAttribute : Attribute
    {
        public string Path { get; }

        public TransformPathAttribute(string path)
        {
            Path = path;
        }
    }

    /// <summary>
    /// Marks a layer class; layers are created in ascending sorting order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LayerAttribute : Attribute
    {
        public int SortingOrder { get; }

        public LayerAttribute(int sortingOrder)
        {
            SortingOrder = sortingOrder;
        }
    }
}
