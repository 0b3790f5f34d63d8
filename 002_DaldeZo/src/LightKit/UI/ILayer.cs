using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LightKit.UI
{
    /// <summary>
    /// UI Layer
    /// </summary>
    public interface ILayer
    {
        /// <summary>
        /// 排序
        /// </summary>
        int SortingOder { get; set; }
        /// <summary>
        /// 是否可见
        /// </summary>
        bool IsVisible { get; set; }

        //一些使用操作
        /// <summary>
        /// 显示View
        /// </summary>
        /// <param name="id"></param>
        void ShowView(string id);
        /// <summary>
        /// 显示View
        /// </summary>
        /// <param name="id"></param>
        void ShowView(string id, object data);
        /// <summary>
        /// 隐藏View
        /// </summary>
        /// <param name="id"></param>
        void HideView(string id);
        /// <summary>
        /// 释放View
        /// </summary>
        /// <param name="id"></param>
        void ReleaseView(string id);
        /// <summary>
        /// 包含View
        /// </summary>
        /// <param name="id"></param>
        bool ContainsView(string id);

        //一些基本操作
        /// <summary>
        /// 创建View
        /// </summary>
        void CreateView(string viewID, string assetPath);
        /// <summary>
        /// 创建View
        /// </summary>
        void CreateView(string viewID, string assetPath, object data);
        /// <summary>
        /// 显示
        /// </summary>
        void Show();
        /// <summary>
        /// 隐藏
        /// </summary>
        void Hide();
        /// <summary>
        /// 获取View
        /// </summary>
        /// <param name="viewID"></param>
        /// <returns></returns>
        ViewBase GetView(string viewID);
    }
}
