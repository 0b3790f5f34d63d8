using System;
using System.Collections;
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
            ForgetGameStatics();
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "daldezo-test-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = DataPath;
            Backend = Host.StartBackend();
            Host.LoadStartScene();
        }

        /// <summary>
        /// The game's static state as a new process has it: the static instance slots of its types (Singleton&lt;T&gt;,
        /// MonoSingleton&lt;T&gt;, DeviceInfo: they hold the user, device, pools of destroyed objects) and the toast pool.
        /// </summary>
        static void ForgetGameStatics()
        {
            const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var type in typeof(SplashController).Assembly.GetTypes())
                for (var t = type; t != null && t.Assembly == type.Assembly && !t.ContainsGenericParameters; t = t.BaseType)
                    foreach (var f in t.GetFields(Static | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsLiteral && (f.FieldType == t || t.IsGenericType && t.GetGenericArguments().Contains(f.FieldType)))
                            f.SetValue(null, null);
            var toast = typeof(DaldeZo.VelsaTec.Toast.Toast);
            toast.GetField("toastPool", Static).SetValue(null, null);
            ((IList)toast.GetField("toastList", Static).GetValue(null)).Clear();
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
