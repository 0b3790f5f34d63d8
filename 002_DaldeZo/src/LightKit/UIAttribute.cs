/*
 * Reflection helpers over the executing assembly. FindAssetPaths maps each view class's simple
 * name to its ViewPathAttribute path, and FindLayers maps each layer class to its LayerAttribute
 * sorting order. FindTransformPaths fills a view's fields tagged with TransformPathAttribute from
 * children of its Rect. Screen uses the first two to create layers and resolve views.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;
using LightKit.UI;

namespace LightKit
{
    public class UIAttribute
    {

        public static Dictionary<string, string> FindAssetPaths()
        {
            Dictionary<string, string> tempPaths = new Dictionary<string, string>();
            foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
            {
                // GetInterface matches by simple name, so any interface called IView qualifies;
                // the attribute is read without inheritance, so each subclass needs its own.
                if (type.IsClass && type.GetInterface(nameof(IView)) != null)
                {
                    ViewPathAttribute attribute = type.GetCustomAttribute(typeof(ViewPathAttribute), false) as ViewPathAttribute;
                    if (attribute != null)
                    {
                        // Add throws ArgumentException if two view classes in different namespaces
                        // share a simple name.
                        tempPaths.Add(type.Name, attribute._path);
                    }
                }
            }
            return tempPaths;
        }


        public static Dictionary<Type, int> FindLayers()
        {
            Dictionary<Type, int> tempLayers = new Dictionary<Type, int>();
            foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.IsClass && type.GetInterface(nameof(ILayer)) != null)
                {
                    LayerAttribute layerAttribute = type.GetCustomAttribute(typeof(LayerAttribute), false) as LayerAttribute;
                    if (layerAttribute != null)
                    {
                        tempLayers.Add(type, layerAttribute.SortingOrder);
                    }
                }
            }
            return tempLayers;
        }

        private static readonly Type checkType = typeof(object);

        /// <summary>
        /// 自动查找寻找所有RectTransform，并且采用谁声明，找到对应GameObject上的组件
        /// </summary>
        public static void FindTransformPaths(IView view)
        {
            var type = view.GetType();

            // Returns instance fields of every visibility, though private fields declared in base
            // classes are not returned.
            var members = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            var viewTransform = view.Rect;

            foreach (var member in members)
            {
                // Every type except object itself derives from object, so only object-typed and
                // interface-typed fields are skipped.
                if (member.FieldType.IsSubclassOf(checkType))
                {
                    var anyAttributes = member.GetCustomAttributes(typeof(TransformPathAttribute), false);
                    if (anyAttributes.Length != 0)
                    {
                        var path = anyAttributes.ToList().Find((a) => a is TransformPathAttribute) as TransformPathAttribute; // 找到自定义了路径绑定的属性

                        if (path != null)
                        {
                            // The path is relative to the view's Rect, e.g. "Panel/Title" for a
                            // grandchild.
                            var target = (viewTransform).Find(path.Path);
                            if (target == null)
                            {
                                Debug.LogError($"自动设置节点失败：{type.FullName} - {path.Path}");
                                continue;
                            }
                            var targetComponet = target.GetComponent(member.FieldType);
                            if (targetComponet == null)
                            {
                                Debug.LogError($"节点没有对应组件：type【{member.FieldType}】 - {path.Path}");
                            }
                            // Runs even when the component is missing, so the field is set to null
                            // after the log.
                            member.SetValue(view, targetComponet);
                        }
                    }
                }
            }
        }
    }
}
