// Stand-in of Unity's asset database: a path the code loads resolves under 002_DaldeZo/ (DALDEZO_ROOT overrides
// where that folder is). Prefabs are read from the plain-text format of Prefab.cs, timelines (.playable) from that of
// Timeline/TimelineFile.cs; media are placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class AssetLoader
    {
        static string root;
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        /// <summary>The folder 002_DaldeZo: DALDEZO_ROOT, else found upward from the program's folder or the working folder.</summary>
        public static string ProjectRoot
        {
            get
            {
                if (root != null) return root;
                var env = Environment.GetEnvironmentVariable("DALDEZO_ROOT");
                if (!string.IsNullOrEmpty(env)) return root = env;
                foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "002_DaldeZo", "Assets"))) return root = Path.Combine(d.FullName, "002_DaldeZo");
                throw new DirectoryNotFoundException("002_DaldeZo/Assets not found; set DALDEZO_ROOT");
            }
            set => root = value;
        }

        public static string FullPath(string path) => Path.Combine(ProjectRoot, path.Replace('\\', '/'));

        public static bool Exists(string path) => !string.IsNullOrEmpty(path) && File.Exists(FullPath(path));

        /// <summary>Loads the asset at path as type (null when the file is missing). Assets are shared, as Unity's are.</summary>
        public static Object Load(string path, Type type)
        {
            if (!Exists(path)) return null;
            type ??= typeof(Object);
            lock (cache)
            {
                if (cache.TryGetValue((path, type), out var hit) && hit != null) return hit;
                var asset = LoadFile(path, type);
                if (asset != null) cache[(path, type)] = asset;
                return asset;
            }
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        static Object LoadFile(string path, Type type)
        {
            var full = FullPath(path);
            var ext = Path.GetExtension(path).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(path);
            Object asset;
            switch (ext)
            {
                case ".prefab":
                    var go = Prefab.Load(full, path);
                    asset = typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
                    break;
                case ".png":
                case ".jpg":
                case ".jpeg":
                    var tex = Texture2D.FromFile(full);
                    // Any other requested type, Object included, gets a Sprite here, while Unity's
                    // Resources.Load with type Object returns the Texture2D.
                    asset = type == typeof(Texture2D) || type == typeof(Texture) ? tex : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    break;
                case ".wav":
                case ".ogg":
                case ".mp3":
                    asset = AudioClip.FromFile(full);
                    break;
                case ".playable":
                    asset = Timeline.TimelineFile.Load(full, path);
                    break;
                case ".signal":
                    // The file is not read: a new SignalAsset stands for it, where Unity
                    // deserialises the saved asset.
                    asset = ScriptableObject.CreateInstance<Timeline.SignalAsset>();
                    break;
                case ".mp4":
                case ".mov":
                case ".webm":
                    asset = Video.VideoClip.FromFile(full);
                    break;
                default:
                    if (ext == ".asset" && typeof(Spine.Unity.SkeletonDataAsset).IsAssignableFrom(type)) asset = Spine.Unity.SkeletonDataAsset.Load(full, path);
                    else if (typeof(ScriptableObject).IsAssignableFrom(type) && ext == ".asset") asset = Prefab.LoadScriptable(full, path, type);
                    else asset = new TextAsset(File.ReadAllBytes(full));
                    break;
            }
            if (asset != null && !(asset is Component)) asset.name = name;
            return asset;
        }
    }

    public static class Resources
    {
        static string Find(string path)
        {
            var dir = Path.GetDirectoryName(AssetLoader.FullPath(Path.Combine("Assets", "Resources", path)));
            if (!Directory.Exists(dir)) return null;
            // Takes the first file of that name whatever its extension or asset type, while Unity
            // returns one whose asset matches the requested type.
            var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"));
            return file == null ? null : Path.GetRelativePath(AssetLoader.ProjectRoot, file).Replace('\\', '/');
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type) { var f = Find(path); return f == null ? null : AssetLoader.Load(f, type); }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // The load runs at once and is already done on return, unlike Unity, which loads in
            // the background and sets isDone in a later frame.
            var r = new ResourceRequest { asset = Load<T>(path) };
            r.isDone = true;
            return r;
        }
        /// <summary>
        /// Frees nothing here, unlike Unity, which unloads the asset's data from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.isDone = true; return op; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes => data;
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Find(type, "Awake")?.Invoke(so, null);
            Messages.Find(type, "OnEnable")?.Invoke(so, null);
            return so;
        }
    }
}
