/*
 * The root UI component. On Awake it builds one child layer per class found by
 * UIAttribute.FindLayers, in ascending sorting order, and keys each layer by its type's full name.
 * Show, Hide and Release send a view id to the layer already holding it, found by IsViewExist.
 * When the view does not exist yet, Show creates it from the reflected id-to-asset-path map, in a
 * named layer or in the first layer enumerated. CreateScreen instantiates the stage prefab that
 * carries this component. ChangeOrientation rotates the screen and updates the CanvasScaler over
 * several frames.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LightKit;
using System.Collections.Generic;
using System.Linq;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using Sirenix.OdinInspector;

namespace LightKit.UI
{
    public class Screen : SerializedMonoBehaviour
    {

        [SerializeField]
        private Dictionary<string, ILayer> Layers;

        [SerializeField]
        private  Dictionary<string, string> _viewAssetPaths;
        public Dictionary<string, string> ViewAssetPaths
        {
            get
            {
                // Filled lazily by reflection when nothing was serialized or the serialized map is
                // empty; an empty scan result is rescanned on every access.
                if (_viewAssetPaths == null || _viewAssetPaths.Count == 0)
                {
                    _viewAssetPaths = UIAttribute.FindAssetPaths();
                }

                return _viewAssetPaths;
            }
        }
        private CanvasScaler canvasScaler;

        void Awake()
        {
            // Replaces any serialized Layers value, so the layers come only from CreateLayers.
            Layers = new Dictionary<string, ILayer>();
            // Expects a CanvasScaler on the same GameObject; SetCanvasScaler writes to it.
            canvasScaler = GetComponent<CanvasScaler>();
            CreateLayers();
        }

        public static Screen CreateScreen()
        {
            // Loads the UIStage prefab from a Resources folder. The instance survives scene loads,
            // and its transform is kept statically for GetUICamera.
            GameObject stage = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("UIStage"));
            GameObject.DontDestroyOnLoad(stage);
            stage.name = "UIStage";
            uiStage = stage.transform;
            return stage.GetComponent<Screen>();
        }

        /// <summary>
        /// 界面摄像机
        /// </summary>
        static Transform uiStage;
        Camera uiCamera;
        public Camera GetUICamera()
        {
            // uiStage is set only by CreateScreen, so this must run after it; the camera is found
            // by the child name UICamera and then cached.
            if (uiCamera == null)
            {
                uiCamera = uiStage.Find("UICamera").GetComponent<Camera>();
            }
            return uiCamera;
        }

        public void Show(string viewID)
        {
            ILayer layer = null;

            // IsViewExist stops at the first layer holding the id and sets layer only when it
            // finds one.
            if (IsViewExist(viewID, ref layer))
            {
                layer.ShowView(viewID);
            }
            else
            {
                // 不存在，则自动到已经注册的类中查找
                if (ViewAssetPaths.ContainsKey(viewID))
                {
                    // First throws InvalidOperationException when no layer was created; otherwise
                    // the view goes into whichever layer Layers enumerates first.
                    var layerItem = Layers.First().Value;
                    layerItem.CreateView(viewID, ViewAssetPaths[viewID]);
                }
                else
                {
                    Log.Error($"不存在 Key 为 {viewID} 的 View，请检查是否正确配置了 AssetPath 属性");
                }
            }
        }

        /// <summary>
        /// 显示某个 View
        /// </summary>
        public void Show(string viewID, object data)
        {
            ILayer layer = null;

            if (IsViewExist(viewID, ref layer))
            {
                layer.ShowView(viewID, data);
            }
            else
            {
                // 不存在，则自动到已经注册的类中查找
                if (ViewAssetPaths.ContainsKey(viewID))
                {
                    var layerItem = Layers.First().Value;
                    layerItem.CreateView(viewID, ViewAssetPaths[viewID], data);
                }
                else
                {
                    Log.Error($"不存在 Key 为 {viewID} 的 View，请检查是否正确配置了 AssetPath 属性");
                }
            }
        }

        /// <summary>
        /// 显示某个 View
        /// </summary>
        public void Show(string viewID, string layerID)
        {
            //判断layerID是否存在
            if (Layers.ContainsKey(layerID))
            {
                //判断ViewID是否存在
                if (Layers[layerID].ContainsView(viewID))
                {
                    Layers[layerID].ShowView(viewID);
                }
                else
                {
                    // 不存在，则自动到已经注册的类中查找
                    if (ViewAssetPaths.ContainsKey(viewID))
                    {
                        Layers[layerID].CreateView(viewID, ViewAssetPaths[viewID]);
                    }
                    else
                    {
                        Log.Error($"不存在 Key 为 {viewID} 的 View，请检查是否正确配置了 AssetPath 属性");
                    }
                }
            }
            else
            {
                Log.Error($"不存在 Key 为 {layerID} 的 Layer，请检查是否正确配置了 Layer 属性");
            }
        }

        /// <summary>
        /// 显示某个 View
        /// </summary>
        public void Show(string viewID, string layerID, object data)
        {
            //判断layerID是否存在
            if (Layers.ContainsKey(layerID))
            {
                //判断ViewID是否存在
                if (Layers[layerID].ContainsView(viewID))
                {
                    Layers[layerID].ShowView(viewID, data);
                }
                else
                {
                    // 不存在，则自动到已经注册的类中查找
                    if (ViewAssetPaths.ContainsKey(viewID))
                    {
                        Layers[layerID].CreateView(viewID, ViewAssetPaths[viewID], data);
                    }
                    else
                    {
                        Log.Error($"不存在 Key 为 {viewID} 的 View");
                    }
                }
            }
            else
            {
                Log.Error($"不存在 Key 为 {layerID} 的 Layer");
            }
        }

        /// <summary>
        /// 隐藏某个 View
        /// </summary>
        public void Hide(string viewID)
        {
            ILayer layer = null;
            // Views never created, including registered ones not yet shown, reach the error
            // branch.
            if (IsViewExist(viewID, ref layer))
            {
                layer.HideView(viewID);
            }
            else
            {
                Log.Error($"不存在 Key 为 {viewID} 的 View");
            }
        }

        /// <summary>
        /// 隐藏某个 View
        /// </summary>
        public void Hide(string viewID, string layerID)
        {
            if (Layers.ContainsKey(layerID))
            {
                if (Layers[layerID].ContainsView(viewID))
                {
                    Layers[layerID].HideView(viewID);
                }
                else
                {
                    Log.Error($"{layerID} 中不存在 Key 为 {viewID} 的 View");
                }
            }
            else
            {
                Log.Error($"不存在 Key 为 {layerID} 的 Layer");
            }
        }

        /// <summary>
        /// 彻底释放某个 View
        /// </summary>
        public void Release(string viewID)
        {
            ILayer layer = null;
            if (IsViewExist(viewID, ref layer))
            {
                layer.ReleaseView(viewID);
            }
            else
            {
                Log.Error($"不存在 Key 为 {viewID} 的 View");
            }
        }

        /// <summary>
        /// 显示某个层级
        /// </summary>
        public void ShowLayer(string layerID)
        {
            if (Layers.ContainsKey(layerID))
            {
                Layers[layerID].Show();
            }
            else
            {
                Log.Error($"不存在 Key 为 {layerID} 的 Layer");
            }
        }

        /// <summary>
        /// 隐藏某个层级
        /// </summary>
        public void HideLayer(string layerID)
        {
            if (Layers.ContainsKey(layerID))
            {
                Layers[layerID].Hide();
            }
            else
            {
                Log.Error($"不存在 Key 为 {layerID} 的 Layer");
            }
        }

        /// <summary>
        /// 参数 layer 若存在，则返回所在的层级
        /// </summary>
        public bool IsViewExist(string viewID, ref ILayer layer)
        {
            // Linear scan over all layers; when the same id exists in two layers, the first one
            // enumerated wins.
            foreach (ILayer item in Layers.Values)
            {
                if (item.ContainsView(viewID))
                {
                    layer = item;
                    return true;
                }
            }
            return false;
        }

        private void CreateLayers()
        {
            //按排序顺序创建图层  
            foreach (var entry in UIAttribute.FindLayers().OrderBy(entry => entry.Value))
            {
                CreateLayer(entry.Key, entry.Value);
            }
        }

        private void CreateLayer(Type type, int sortingOrder)
        {
            // Named by the type's full name, which is also its Layers key and the layer id
            // UIManager passes in.
            var go = new GameObject(type.ToString(), typeof(RectTransform));
            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0, 0);
            rect.anchorMax = new Vector2(1, 1);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.SetParent(transform, false);
            // Anchors 0..1 with a zero sizeDelta make the layer fill its parent exactly at any
            // resolution.
            rect.sizeDelta = Vector3.zero;

            // The component added is the attribute-marked type itself, cast to LayerBase to set
            // its sorting order.
            LayerBase layer = go.AddComponent(type) as LayerBase;

            layer.SortingOder = sortingOrder;
            Layers.Add(type.ToString(), layer);
        }

        public ViewBase GetView(string viewID, string layerID)
        {
            if (Layers.ContainsKey(layerID))
            {
                // A missing view in an existing layer returns null without logging; only a missing
                // layer is logged.
                if (Layers[layerID].ContainsView(viewID))
                {
                    return Layers[layerID].GetView(viewID);
                }
            }
            else
            {
                Log.Error($"不存在 Key 为 {layerID} 的 Layer");
            }
            return null;
        }

        public void ChangeOrientation(bool isLandScape, Action act = null)
        {
            SetCanvasScaler(isLandScape, act);
        }

        /// <summary>
        /// async void: ChangeOrientation returns before any of this finishes, so act is the only
        /// signal that the new resolution is in place.
        /// </summary>
        async void SetCanvasScaler(bool isLandScape, Action act)
        {
            // The resolution is read before the orientation request and applied one frame after
            // it.
            var resolution = DataManager.Instance.SettingData.GetResolution(isLandScape);
            Extension.ChangeOrientation(isLandScape);

            await Awaiters.EndOfFrame; // 屏幕方向还没纠正好
            canvasScaler.referenceResolution = resolution;

            await Awaiters.EndOfFrame; // 屏幕方向还没纠正好
            Log.Error(UnityEngine.Screen.orientation);
            // act runs two frames and 0.1 s after the orientation request.
            await Awaiters.Seconds(0.1f);

            act?.Invoke();
        }
    }
}
