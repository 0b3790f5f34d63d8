/*
 * Singleton clock for score playback with three modes chosen by static flags: a Stopwatch (the
 * default), Unity's audio DSP clock, or Unity's Time values. ElapsedSeconds reads the stopwatch or
 * the accumulated DSP time. Start, Stop and Reset keep isRunning in step and pause or clear the
 * active source. DeltaTime returns, for each caller key, the time since that key's previous call.
 */
using DaldeZo.VelsaTec.Common.Manager;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
  /// <summary>
  /// 琴谱展示各类计时器（两种，DSPTime时钟，Unity Time时间）
  /// DSPTime 随音乐一起progress，Unity Time 随真实时间 progress
  /// 建议 DSPTime 的 Timer 使用音乐时间，其余使用Unity Time
  /// </summary>
  public class HMTimer : Singleton<HMTimer>
  {
    private bool isRunning;
    private double elapsedDspTime = 0;
    private double startDspTime = 0;
    private Stopwatch stopwatch = new Stopwatch();

    /// <summary>
    /// USE_TIME_DELTA_TIME takes precedence over USE_STOP_WATCH in IsRunning, Start, Stop, Reset
    /// and DeltaTime; ElapsedSeconds ignores it and falls back to the DSP path.
    /// </summary>
    public static bool USE_TIME_DELTA_TIME = false;
    public static bool USE_STOP_WATCH = true;

    private Dictionary<object, double> lastTimes = new Dictionary<object, double>();

    public float ElapsedSeconds
    {
      get
      {
        if (USE_STOP_WATCH)
        {
          // Whole milliseconds only, so readings step in 0.001 s increments.
          return stopwatch.ElapsedMilliseconds / 1000F;
        }
        // The DSP path keeps the total of finished runs plus the current run while running, so
        // Stop and Start act as pause and resume.
        return (float)(elapsedDspTime + (isRunning ? AudioSettings.dspTime - startDspTime : 0));
      }
    }

    public override void Init()
    {
    }

    public bool IsRunning
    {
      get
      {
        if (USE_TIME_DELTA_TIME)
        {
          return Time.timeScale > 0;
        }
        if (USE_STOP_WATCH)
        {
          return stopwatch.IsRunning;
        }
        return isRunning;
      }
    }

    public void Start()
    {
      if (isRunning)
      {
        return;
      }
      isRunning = true;
      if (USE_TIME_DELTA_TIME)
      {
        return;
      }
      if (USE_STOP_WATCH)
      {
        stopwatch.Start();
        return;
      }
      startDspTime = AudioSettings.dspTime;
    }

    public void Stop()
    {
      if (!isRunning)
      {
        return;
      }

      isRunning = false;
      if (USE_TIME_DELTA_TIME)
      {
        return;
      }
      if (USE_STOP_WATCH)
      {
        stopwatch.Stop();
        return;
      }
      elapsedDspTime += AudioSettings.dspTime - startDspTime;
      startDspTime = 0;
    }

    public void Reset()
    {
      isRunning = false;
      lastTimes.Clear();
      if (USE_TIME_DELTA_TIME)
      {
        return;
      }
      if (USE_STOP_WATCH)
      {
        stopwatch.Reset();
        return;
      }
      elapsedDspTime = 0;
      startDspTime = 0;
    }

    public float DeltaTime(object obj)
    {
      if (USE_TIME_DELTA_TIME)
      {
        return Time.deltaTime;
      }
      else
      {
        if (USE_STOP_WATCH)
        {
          // The first call for a key records the time and returns 0; each later call returns the
          // gap since the previous one. Keys are held until Reset clears them.
          double now = stopwatch.ElapsedMilliseconds / 1000F;
          double last = now;
          if (lastTimes.ContainsKey(obj))
          {
            last = lastTimes[obj];
            lastTimes[obj] = now;
          }
          else
          {
            lastTimes.Add(obj, now);
          }
          return (float)(now - last);
        }

        double dspNow = elapsedDspTime + (isRunning ? AudioSettings.dspTime - startDspTime : 0);
        double dspLast = dspNow;
        if (lastTimes.ContainsKey(obj))
        {
          dspLast = lastTimes[obj];
          lastTimes[obj] = dspNow;
        }
        else
        {
          lastTimes.Add(obj, dspNow);
        }

        return (float)(dspNow - dspLast);
      }
    }
  }
}
