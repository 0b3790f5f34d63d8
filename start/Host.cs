using System;
using System.Linq;
using DaldeZo.VelsaTec.StartupInit;
using DaldeZo.VelsaTec.Util;
using Stubs.Backend;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;

namespace DaldeZo.Start
{
    /// <summary>
    /// What Unity and the start scene provide: the backend stand-in mapped in for the app's server address, and
    /// the scene's objects (the splash with its renderer and video, the NativeProxy the Java side calls, and the app's StartupInit).
    /// </summary>
    public static class Host
    {
        public const string AppServer = "https://prod-api.example/";
        public const string SplashClip = "Assets/Resource/Video/Splash.mp4";

        public static BackendServer StartBackend()
        {
            int.TryParse(Environment.GetEnvironmentVariable("DALDEZO_BACKEND_PORT"), out var port);
            // The server's state lives beside the phone's data, so a later start finds the accounts it made.
            var backend = BackendServer.Start(port, null, System.IO.Path.Combine(Application.persistentDataPath, "backend-state.json"));
            AddressMap.Map(AppServer, backend.BaseUrl);
            return backend;
        }

        public static void LoadStartScene()
        {
            PlayerLoop.Init();
            var splash = new GameObject("Splash");
            splash.SetActive(false);
            var controller = splash.AddComponent<SplashVideoController>();
            controller.render = splash.AddComponent<SpriteRenderer>();
            controller.player = splash.AddComponent<VideoPlayer>();
            controller.player.clip = AssetLoader.Load<VideoClip>(SplashClip);
            splash.SetActive(true);
            new GameObject("NativeProxy").AddComponent<NativeProxy>();
            new GameObject("StartupInit").AddComponent<StartupInit>();
        }

        /// <summary>A node by hierarchy path, else the one active node of that name; NAME#N is the N-th (from 1) of several.</summary>
        public static GameObject FindNode(string path)
        {
            int hash = path.LastIndexOf('#');
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out int nth))
            {
                var name = path.Substring(0, hash);
                return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name || Path(t).EndsWith("/" + name)).ElementAtOrDefault(nth - 1)?.gameObject;
            }
            var go = GameObject.Find(path);
            if (go != null) return go;
            var matches = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == path || Path(t).EndsWith("/" + path)).ToArray();
            return matches.Length == 1 ? matches[0].gameObject : null;
        }

        public static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
