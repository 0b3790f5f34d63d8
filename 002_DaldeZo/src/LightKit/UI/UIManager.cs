/*
 * Static entry points for UI calls. Each one forwards to a single lazily built Screen and turns
 * type arguments into ids. The Screen and the static UI camera are created together on first
 * access to the Screen property, so GetUICamera returns null until some other call here has run.
 */
using System;
using UnityEngine;
using LightKit;
using DaldeZo.VelsaTec.Logs;

namespace LightKit.UI
{
    /// <summary>
    /// Static facade over a lazily created Screen. View ids are the simple Name of the type
    /// arguments, layer ids their full name (ToString), as Screen keys its layers.
    /// </summary>
    public class UIManager
    {
        private static UIManager _instance;
        private Screen _screen;

        /// <summary>
        /// Created on first access; it holds the single Screen reference.
        /// </summary>
        private static UIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UIManager();
                }
                return _instance;
            }
        }

        public Screen Screen
        {
            get
            {
                // Unity's bool conversion is also false for a destroyed component, so a destroyed
                // Screen is replaced by a new stage.
                if (!_screen)
                {
                    _screen = LightKit.UI.Screen.CreateScreen();
                    uiCamera = _screen.GetUICamera();
                }
                return _screen;
            }
        }

        private static Camera uiCamera;
        public static Camera GetUICamera() { return uiCamera; }

        /// <summary>
        /// The type parameters named IView and ILayer are unconstrained placeholders that shadow
        /// the interfaces: any type works and only its name is used, so Show&lt;Foo&gt;() looks up
        /// view id "Foo".
        /// </summary>
        public static void Show<IView>()
        {
            Instance.Screen.Show(typeof(IView).Name);
        }

        public static void Show<IView>(object data)
        {
            Instance.Screen.Show(typeof(IView).Name, data);
        }

        public static void Show<IView, ILayer>()
        {
            // Layer ids use ToString, the namespace-qualified name, to match Screen's layer keys;
            // view ids use the bare Name to match FindAssetPaths.
            Instance.Screen.Show(typeof(IView).Name, typeof(ILayer).ToString());
        }

        public static ViewBase GetView<IView, ILayer>()
        {
            // Returns null when the layer exists but lacks the view.
            return Instance.Screen.GetView(typeof(IView).Name, typeof(ILayer).ToString());
        }

        public static void Show<IView, ILayer>(object data)
        {
            Instance.Screen.Show(typeof(IView).Name, typeof(ILayer).ToString(), data);
        }

        /// <summary>
        /// The view id is given directly as text, while the layer still comes from a type.
        /// </summary>
        public static void Show<ILayer>(string viewName, object data)
        {
            Instance.Screen.Show(viewName, typeof(ILayer).ToString(), data);
        }

        public static void Hide<IView>()
        {
            Instance.Screen.Hide(typeof(IView).Name);
        }

        public static void Hide<IView, ILayer>()
        {
            Instance.Screen.Hide(typeof(IView).Name, typeof(ILayer).ToString());
        }

        public static void Release<IView>()
        {
            Instance.Screen.Release(typeof(IView).Name);
        }

        public static void ShowLayer<ILayer>()
        {
            Instance.Screen.ShowLayer(typeof(ILayer).ToString());
        }

        public static void HideLayer<ILayer>()
        {
            Instance.Screen.HideLayer(typeof(ILayer).ToString());
        }

        public static void ChangeOrientation(bool isLandScape, Action act = null)
        {
            Instance.Screen.ChangeOrientation(isLandScape, act);
        }

        public static void Show(string name)
        {
            // Unregistered names only produce a warning here instead of reaching Screen's error
            // log.
            if (Instance.Screen.ViewAssetPaths.ContainsKey(name))
            {
                Instance.Screen.Show(name);
            }
            else
            {
                Log.Warning($"UI {name} 不存在，请检查!");
            }
        }

        public static void Hide(string name)
        {
            // A registered view that was never created still passes this check, and Screen.Hide
            // then logs it as an error.
            if (Instance.Screen.ViewAssetPaths.ContainsKey(name))
            {
                Instance.Screen.Hide(name);
            }
            else
            {
                Log.Warning($"UI {name} 不存在，请检查!");
            }
        }
    }
}
