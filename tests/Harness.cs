using System;
using System.IO;
using System.Linq;
using DaldeZo.Start;
using Stubs.Backend;
using UnityEngine;
using UnityEngine.EventSystems;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DaldeZo.Tests
{
    /// <summary>
    /// One run of the app as the start program joins it: a fresh persistentDataPath, the backend stand-in on a
    /// free loopback port, the start scene, and frames stepped without sleeping.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public readonly BackendServer Backend;
        public readonly string DataPath;

        public Harness(string dataPath = null)
        {
            PlayerLoop.Reset();
            ForgetGameSingletons();
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "daldezo-test-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = DataPath;
            Backend = Host.StartBackend();
            Host.LoadStartScene();
        }

        /// <summary>
        /// A new process starts without the game's singletons (Singleton, EZSingleton, LightKit's UIManager): their
        /// instances are forgotten so the next use builds them again.
        /// </summary>
        static void ForgetGameSingletons()
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            foreach (var t in typeof(SplashController).Assembly.GetTypes())
                for (var type = t; type != null && !type.ContainsGenericParameters; type = type.BaseType)
                    if (type.GetField("_instance", flags) is { IsInitOnly: false } field && !field.FieldType.IsValueType) field.SetValue(null, null);
        }

        /// <summary>Runs frames until the condition holds; fails after the given game time.</summary>
        public void RunUntil(Func<bool> condition, float seconds = 20f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("condition not reached");
                PlayerLoop.Step(1f / 60f);
                System.Threading.Thread.Sleep(1);
            }
        }

        public void Run(float seconds) => PlayerLoop.Run(seconds);

        public static GameObject Node(string path) => Host.FindNode(path) ?? throw new InvalidOperationException("no node " + path);

        public void Tap(string path) => TouchInput.Tap(Node(path));

        public static T View<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault();

        public void Dispose()
        {
            PlayerLoop.Reset();
            Backend.Stop();
        }
    }
}
