using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LightKit.UI
{
    /// <summary>
    /// UI View
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// rectTransform
        /// </summary>
        RectTransform Rect { get; set; }
        /// <summary>
        /// 是否可见
        /// </summary>
        bool IsVisible { get; set; }
        /// <summary>
        /// 动画中
        /// </summary>
        bool IsAnimating { get; set; }

        /// <summary>
        /// 显示
        /// </summary>
        void Show();
        /// <summary>
        /// 显示
        /// </summary>
        void Show(object data);
        /// <summary>
        /// 隐藏
        /// </summary>
        void Hide();
        /// <summary>
        /// 释放
        /// </summary>
        void Release();
    }
}
