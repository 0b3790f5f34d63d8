using System;
using System.Collections.Generic;
using UnityEngine;

namespace DaldeZo.VelsaTec.Common.Manager
{
    /// <summary>
    /// Main-thread timers ticked by GameLoop's update. A task runs its callback every delay, count
    /// times, or until deleted when count is 0. Time is unscaled, so a paused game (timeScale 0)
    /// does not hold the timers. Ids start at 1 and are never reused; deleting an id that has
    /// already run out does nothing.
    /// </summary>
    public class TimingManager : Singleton<TimingManager>
    {
        private class TimerTask
        {
            public int id;
            public Action callback;
            public float interval;
            public float remaining;
            // 0 repeats until deleted.
            public int count;
        }

        private readonly Dictionary<int, TimerTask> tasks = new Dictionary<int, TimerTask>();
        private readonly List<TimerTask> running = new List<TimerTask>();
        private int lastId;
        private GameLoop gameLoop;

        public int AddTimerTask(Action callback, float delay, int count, TimerUnit unit)
        {
            HookGameLoop();
            float seconds = ToSeconds(delay, unit);
            var task = new TimerTask
            {
                id = ++lastId,
                callback = callback,
                interval = seconds,
                remaining = seconds,
                count = count
            };
            tasks.Add(task.id, task);
            return task.id;
        }

        public void DeleteTimerTask(int id)
        {
            tasks.Remove(id);
        }

        private void HookGameLoop()
        {
            // GameLoop is a MonoSingleton: if its object was destroyed, Instance makes a new one,
            // which has to be hooked again.
            if (gameLoop == null)
            {
                gameLoop = MonoSingleton<GameLoop>.Instance;
                gameLoop.updateAct += Tick;
            }
        }

        private void Tick()
        {
            if (tasks.Count == 0)
                return;
            float delta = Time.unscaledDeltaTime;
            // A callback may add or delete tasks, so the frame works on a copy.
            running.Clear();
            running.AddRange(tasks.Values);
            for (int i = 0; i < running.Count; i++)
            {
                TimerTask task = running[i];
                if (!tasks.ContainsKey(task.id))
                    continue;
                task.remaining -= delta;
                if (task.remaining > 0)
                    continue;
                // At most one call per frame; the next one is due an interval after this one was,
                // or an interval from now after a long stall, so missed calls do not pile up.
                task.remaining += task.interval;
                if (task.remaining <= 0)
                    task.remaining = task.interval;
                if (task.count > 0 && --task.count == 0)
                {
                    tasks.Remove(task.id);
                }
                try
                {
                    task.callback?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            running.Clear();
        }

        private static float ToSeconds(float delay, TimerUnit unit)
        {
            switch (unit)
            {
                case TimerUnit.Millisecond:
                    return delay / 1000f;
                case TimerUnit.Minute:
                    return delay * 60f;
                case TimerUnit.Hour:
                    return delay * 3600f;
                case TimerUnit.Day:
                    return delay * 86400f;
                default:
                    return delay;
            }
        }
    }
}
