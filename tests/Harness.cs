using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
            ForgetSingletons();
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "daldezo-test-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = DataPath;
            Backend = Host.StartBackend();
            Host.LoadStartScene();
        }

        /// <summary>A new run of the program starts without the game's singletons (static instance slots of its types).</summary>
        static void ForgetSingletons()
        {
            foreach (var type in typeof(SplashController).Assembly.GetTypes())
                for (var t = type; t != null && t.Assembly == type.Assembly && !t.ContainsGenericParameters; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsLiteral && (f.FieldType == t || t.IsGenericType && t.GetGenericArguments().Contains(f.FieldType)))
                            f.SetValue(null, null);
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
