// Stand-in of the rest of VEngine (the xasset resource system; its enums and Assets are in 002_DaldeZo/src/VEngine).
// Assets load from the project folder through the engine stand-in. Content download: the server's bundle folder
// (Versions.DownloadURL) holds "manifest.txt", one file a line: "group name size"; a file is downloaded into
// persistentDataPath/Bundles, and the download size of a group is what is listed there and not yet on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace VEngine
{
    public class Operation
    {
        public OperationStatus status { get; protected set; } = OperationStatus.Processing;
        public string error { get; protected set; }
        public bool isDone => status == OperationStatus.Success || status == OperationStatus.Failed;
        public float progress { get; protected set; }
        Action<Operation> completedHandlers;

        public event Action<Operation> completed
        {
            add { if (isDone) value(this); else completedHandlers += value; }
            remove { completedHandlers -= value; }
        }

        protected void Finish(string failure = null)
        {
            error = failure;
            progress = 1f;
            status = failure == null ? OperationStatus.Success : OperationStatus.Failed;
            var handlers = completedHandlers;
            completedHandlers = null;
            handlers?.Invoke(this);
        }

        /// <summary>Finishes on the main thread in a later frame, as VEngine's updater does.</summary>
        protected void FinishLater(string failure = null) => PlayerLoop.Post(() => Finish(failure));
    }

    public sealed class InitializeVersions : Operation
    {
        public string[] manifests { get; } = { "Base" };
        internal InitializeVersions() { FinishLater(); }
    }

    public sealed class UpdateVersions : Operation
    {
        internal UpdateVersions() { FinishLater(); }
        public void Override() { }
        public void Dispose() { }
    }

    public sealed class DownloadInfo
    {
        public string group;
        public string name;
        public long size;
        public string url => Versions.DownloadURL + name;
        public string savePath => Path.Combine(Versions.DownloadDataPath, name);
    }

    public sealed class GetDownloadSize : Operation
    {
        public readonly List<DownloadInfo> result = new List<DownloadInfo>();
        public long totalSize => result.Sum(r => r.size);

        internal GetDownloadSize(string[] groups)
        {
            Versions.Fetch("manifest.txt").ContinueWith(t =>
            {
                if (t.IsFaulted) { FinishLater(t.Exception.GetBaseException().Message); return; }
                foreach (var line in t.Result.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                {
                    var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var info = new DownloadInfo { group = parts[0], name = parts[1], size = long.Parse(parts[2]) };
                    if (groups.Contains(info.group) && !(File.Exists(info.savePath) && new FileInfo(info.savePath).Length == info.size)) result.Add(info);
                }
                FinishLater();
            });
        }
    }

    public sealed class DownloadVersions : Operation
    {
        internal DownloadVersions(DownloadInfo[] items)
        {
            Download.Working = true;
            Download.TotalSize = items.Sum(i => i.size);
            Download.TotalDownloadedBytes = 0;
            Task.Run(async () =>
            {
                string failure = null;
                foreach (var item in items)
                {
                    try
                    {
                        var data = await Versions.http.GetByteArrayAsync(item.url);
                        Directory.CreateDirectory(Path.GetDirectoryName(item.savePath));
                        File.WriteAllBytes(item.savePath, data);
                        Download.TotalDownloadedBytes += data.Length;
                    }
                    catch (Exception e) { failure = e.Message; break; }
                }
                PlayerLoop.Post(() => { Download.Working = false; Finish(failure); });
            });
        }
    }

    public static class Download
    {
        public static bool Working { get; internal set; }
        public static long TotalDownloadedBytes { get; internal set; }
        public static long TotalSize { get; internal set; }
        public static long TotalBandwidth => Working ? TotalDownloadedBytes : 0;
    }

    public static class Versions
    {
        internal static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        public static string DownloadURL { get; set; }
        public static string DownloadDataPath => Path.Combine(Application.persistentDataPath, "Bundles");

        internal static Task<string> Fetch(string name) => string.IsNullOrEmpty(DownloadURL)
            ? Task.FromException<string>(new InvalidOperationException("Versions.DownloadURL is not set"))
            : http.GetStringAsync(DownloadURL + name);

        public static InitializeVersions InitializeAsync() => new InitializeVersions();
        public static UpdateVersions UpdateAsync(params string[] manifests) => new UpdateVersions();
        public static GetDownloadSize GetDownloadSizeAsync(GetDownloadSizeMode mode, params string[] items) => new GetDownloadSize(items);
        public static DownloadVersions DownloadAsync(DownloadInfo[] items) => new DownloadVersions(items);

        /// <summary>The asset at path, or null when the project has no such file.</summary>
        public static UnityEngine.Object GetAsset(ref string path) => AssetLoader.Load(path, typeof(UnityEngine.Object));
    }

    public class Asset
    {
        public string pathOrURL { get; private set; }
        public Type type { get; private set; }
        public UnityEngine.Object asset { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public LoadableStatus status { get; private set; } = LoadableStatus.Wait;
        public float progress => isDone ? 1f : 0f;
        public event Action<Asset> completed;

        void Load()
        {
            asset = AssetLoader.Load(pathOrURL, type);
            error = asset == null ? "File not found: " + pathOrURL : null;
            status = asset == null ? LoadableStatus.FailedToLoad : LoadableStatus.SuccessToLoad;
            if (error != null) UnityEngine.Debug.LogError(error);
            isDone = true;
            var c = completed;
            completed = null;
            c?.Invoke(this);
        }

        public T Get<T>() where T : UnityEngine.Object => asset as T;

        public void Release()
        {
            status = LoadableStatus.Unloaded;
        }

        public static Asset Load(string path, Type type)
        {
            var a = new Asset { pathOrURL = path, type = type };
            a.Load();
            return a;
        }

        public static Asset LoadAsync(string path, Type type, Action<Asset> completed = null)
        {
            var a = new Asset { pathOrURL = path, type = type, status = LoadableStatus.Loading };
            a.completed += completed;
            PlayerLoop.Post(a.Load);
            return a;
        }
    }

    public static class Logger
    {
        public static bool Loggable { get; set; }
    }

    public static class Utility
    {
        public static string FormatBytes(this long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double v = bytes;
            int i = 0;
            while (v >= 1024 && i < units.Length - 1) { v /= 1024; i++; }
            return $"{v:f2}{units[i]}";
        }
    }
}
