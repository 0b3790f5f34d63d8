/*
 * A UI layer component that owns the views instantiated under its transform, keyed by view id, and
 * the loaded asset behind each id. CreateView loads the prefab once per id and instantiates it as
 * a child. It then registers the child's IView and shows it. ShowView, HideView and GetView look
 * the view up by id. ReleaseView releases both the view and its asset and forgets the id. Show and
 * Hide toggle the whole layer's GameObject.
 */
using UnityEngine;
using LightKit;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Logs;
using VEngine;
using Sirenix.OdinInspector;

namespace LightKit.UI
{
    public class LayerBase : SerializedMonoBehaviour, ILayer
    {
        /// <summary>
        /// Wraps the serialized sortingOrder; Screen sets it from the layer's LayerAttribute value
        /// when it creates the layer.
        /// </summary>
        public int SortingOder
        {
            get { return sortingOrder; }
            set { sortingOrder = value; }
        }

        public bool IsVisible { get; set; }

        [SerializeField]
        private int sortingOrder;

        Transform tr;
        GameObject go;

        void Awake()
        {
            // Cached because CreateView parents new views to tr and Show/Hide toggle go; both stay
            // null until Awake has run.
            tr = transform;
            go = gameObject;
            IsVisible = true;
        }

        public void ShowView(string id)
        {
            // The indexer throws KeyNotFoundException for an id that was never created here or was
            // already released, so Screen checks ContainsView or IsViewExist first.
            Views[id].Show();
        }

        public void ShowView(string id, object data)
        {
            Views[id].Show(data);
        }

        public void HideView(string id)
        {
            Views[id].Hide();
        }

        public void ReleaseView(string id)
        {
            Views[id].Release();
            Views.Remove(id);
            // The asset is released only after the view, and its id is removed, so a later
            // CreateView for the same id loads it afresh.
            if (viewAssets.TryGetValue(id, out var asset))
            {
                asset.Release();
                viewAssets.Remove(id);
            }
        }

        /// <summary>
        /// 是否包含该 view
        /// </summary>
        public bool ContainsView(string id)
        {
            return Views.ContainsKey(id);
        }

        /// <summary>
        /// 动态创建 View
        /// </summary>
        public void CreateView(string viewID, string assetPath)
        {
            GameObject asset =GetViewGameObject(viewID,assetPath) ;
            if (asset)
            {
                // worldPositionStays false keeps the prefab's local layout relative to the layer.
                asset = GameObject.Instantiate(asset, tr, false);
                var view = asset.GetComponent<IView>();
                // Add throws if viewID is already registered; Screen calls CreateView only after
                // finding the id absent from this layer.
                Views.Add(viewID, view);
                // 显示该 View，并用于初始化
                ShowView(viewID);
            }
            else
            {
                Log.Error($"未找到路径为 {assetPath} 的 View");
            }
        }

        private GameObject GetViewGameObject(string viewID,string assetPath)
        {
            // One asset entry per view id: the prefab is loaded on first use and reused while the
            // id stays registered.
            if (viewAssets.TryGetValue(viewID, out var asset))
            {
                return asset.asset as GameObject;
            }

            var loadedAsset=UIAssetLoad.Load(assetPath);
            viewAssets.Add(viewID,loadedAsset);
            return loadedAsset.asset as GameObject;
        }

        /// <summary>
        /// 动态创建 View(带参数)
        /// </summary>
        public void CreateView(string viewID, string assetPath, object data)
        {
            GameObject asset =GetViewGameObject(viewID,assetPath) ;
            if (asset)
            {
                asset = GameObject.Instantiate(asset, tr, false);
                var view = asset.GetComponent<IView>();
                Views.Add(viewID, view);
                // 显示该 View，并用于初始化
                ShowView(viewID, data);
            }
            else
            {
                Log.Error($"未找到路径为 {assetPath} 的 View");
            }
        }

        public void Show()
        {
            // The guard keeps IsVisible and the GameObject's active state in step and turns
            // repeated calls into no-ops.
            if (IsVisible) return;

            IsVisible = true;
            go.SetActive(true);
        }

        public void Hide()
        {
            if (!IsVisible) return;

            IsVisible = false;
            go.SetActive(false);
        }

        Dictionary<string, IView> Views = new Dictionary<string, IView>();

        private Dictionary<string, Asset> viewAssets = new Dictionary<string, Asset>();

        public ViewBase GetView(string viewID)
        {
            return Views[viewID].Rect.GetComponent<ViewBase>();
        }
    }
}
