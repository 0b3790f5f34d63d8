// Stand-in of More Effective Coroutines' Timing (its enums are in 002_DaldeZo/src/MEC). A coroutine yields the
// Timing time at which it resumes (WaitForSeconds gives LocalTime + delay); WaitUntilDone holds it until the
// operation is done. Coroutines run once a frame from the engine stand-in's player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        internal readonly int id;
        internal CoroutineHandle(int id) { this.id = id; }
        public bool IsValid => id != 0;
        public bool IsRunning => Timing.IsRunning(this);
        public bool Equals(CoroutineHandle other) => id == other.id;
        public override bool Equals(object obj) => obj is CoroutineHandle h && Equals(h);
        public override int GetHashCode() => id;
        public static bool operator ==(CoroutineHandle a, CoroutineHandle b) => a.id == b.id;
        public static bool operator !=(CoroutineHandle a, CoroutineHandle b) => a.id != b.id;
    }

    public static class Timing
    {
        sealed class Routine
        {
            public int id;
            public IEnumerator<float> body;
            public float resumeAt;
            public AsyncOperation waitFor;
        }

        static readonly List<Routine> routines = new List<Routine>();
        static int nextId;
        static bool hooked;
        static AsyncOperation pendingWait;

        public static float LocalTime => Time.time;
        public static float DeltaTime => Time.deltaTime;

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            PlayerLoop.OnFrame += Update;
            PlayerLoop.ResetHandlers += () => routines.Clear();
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            Hook();
            var r = new Routine { id = ++nextId, body = coroutine };
            routines.Add(r);
            Advance(r);
            return new CoroutineHandle(r.id);
        }

        public static float WaitForSeconds(float waitTime) => LocalTime + (float.IsNaN(waitTime) ? 0f : waitTime);

        public static float WaitUntilDone(AsyncOperation operation)
        {
            pendingWait = operation;
            return float.NaN;
        }

        public static int KillCoroutines(CoroutineHandle handle) => routines.RemoveAll(r => r.id == handle.id);
        public static int KillCoroutines() { int n = routines.Count; routines.Clear(); return n; }
        internal static bool IsRunning(CoroutineHandle handle) => routines.Exists(r => r.id == handle.id);

        static void Advance(Routine r)
        {
            bool more;
            try { more = r.body.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more) { routines.Remove(r); return; }
            r.resumeAt = r.body.Current;
            r.waitFor = float.IsNaN(r.resumeAt) ? pendingWait : null;
            pendingWait = null;
        }

        /// <summary>
        /// Every coroutine here is stepped once a frame from the player loop, whereas MEC's Timing
        /// runs separate segments such as Update, FixedUpdate and LateUpdate.
        /// </summary>
        static void Update()
        {
            foreach (var r in routines.ToArray())
            {
                if (!routines.Contains(r)) continue;
                if (r.waitFor != null ? !r.waitFor.isDone : r.resumeAt > LocalTime) continue;
                Advance(r);
            }
        }
    }
}
