/*
 * Judges taps against note timing, keeping one Evaluator per part index, with the singleton
 * forwarding each call by part. StartEvalutor sets a baseline on the shared HMTimer. A tap
 * (Evaluate) or release (EvaluateUp) turns the timer reading into time since that baseline, picks
 * the nearest unjudged note and grades it EXCELLENT, GOOD or MISS, then raises an event and logs
 * it. StopEvalutor writes per-measure tallies to the game log, and Reset clears and drops every
 * evaluator.
 */
using System;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Model;
using UnityEngine;
using Object = System.Object;
using DaldeZo.VelsaTec.Common.Manager;

namespace DaldeZo.VelsaTec.MusicKit
{
  public class HMRhythmEvaluator : Singleton<HMRhythmEvaluator>
  {
    /// <summary>
    /// Gaps are absolute seconds between a tap and a note start; a gap equal to a limit still
    /// counts.
    /// </summary>
    public const float ExcellentTimeGap = 0.0625f;
    public const float GoodTimeGap = 0.15f;

    public void Reset()
    {
      foreach (Evaluator eval in evaluators.Values)
      {
        eval.Reset();
      }
      evaluators.Clear();
    }

    #region 和谱子展示部分的交互管理，可能会更换到其他单前……
    /// <summary>
    /// An entry is created on the first StartEvalutor for a part and kept until Reset; the other
    /// calls do nothing for a part that was never started.
    /// </summary>
    private Dictionary<int, Evaluator> evaluators = new Dictionary<int, Evaluator>();
    public void StartEvalutor(
        List<HMNoteInfo> noteList, float delayTime,
        RhythmSkillTypeEnum skillTypeEnum = RhythmSkillTypeEnum.None, int part = 0)
    {
      Evaluator evaluator = null;
      if (!evaluators.TryGetValue(part, out evaluator))
      {
        evaluator = new Evaluator(part);
        evaluators.Add(part, evaluator);
      }
      // The inner method ignores its part argument; the evaluator's part comes from its
      // constructor.
      evaluator.StartEvalutor(noteList, delayTime, skillTypeEnum, 0);
    }

    public void StopEvalutor(int part = 0)
    {
      Evaluator evaluator = null;
      if (evaluators.TryGetValue(part, out evaluator))
      {
        evaluator.StopEvalutor();
      }
    }


    public void StopAllEvalutor()
    {
      foreach (Evaluator evaluator in evaluators.Values)
      {
        evaluator.StopEvalutor();
      }
    }

    public void Evaluate(int part = 0)
    {
      Evaluator evaluator = null;
      if (evaluators.TryGetValue(part, out evaluator))
      {
        evaluator.Evaluate();
      }
    }

    public void EvaluateUp(int part = 0)
    {
      Evaluator evaluator = null;
      if (evaluators.TryGetValue(part, out evaluator))
      {
        evaluator.EvaluateUp();
      }
    }

    /// <summary>
    /// 设置当前 part 当前小节开始时间
    /// </summary>
    /// <param name="part"></param>
    public void SetMeasureStartTime(int part = 0)
    {
      Evaluator evaluator = null;
      if (evaluators.TryGetValue(part, out evaluator))
      {
        evaluator.SetMeasureStartTime();
      }
    }

    /// <summary>
    /// 一个part的噗噗专门用一个内部类进行判定。
    /// 理想设计是Evaluation绑定在每个part上面。
    /// </summary>
    private class Evaluator
    {

      private int part;
      private bool evaluating = false;
      private float measureStartTime = 0F;
      /// <summary>
      /// Measure indices of the previous and current list, compared when logging to flag a retry of
      /// the same measure.
      /// </summary>
      private int lastMeasureIndex = -1;
      private int curMeasureIndex = -1;

      private List<HMNoteInfo> noteList = null;
      private HMOnEvaluationEvent onEvaluationEvent;
      /// <summary>
      /// Taps that landed after the final note's window, stored as seconds past that note's end;
      /// wrapTime holds the timer reading of the latest one.
      /// </summary>
      private List<float> evaluationTimes = new List<float>();
      private float wrapTime = 0;
      private RhythmSkillTypeEnum skillTypeEnum = RhythmSkillTypeEnum.None;

      public Evaluator(int part)
      {
        this.part = part;
        onEvaluationEvent.Part = part;
      }

      public void Reset()
      {
        evaluating = false;
        measureStartTime = 0F;
        noteList = null;

        onEvaluationEvent.NoteInfo = null;
        onEvaluationEvent.EvaluationTime = 0;
        onEvaluationEvent.Result = HMEvaluationResult.NONE;
        onEvaluationEvent.TimeGap = 0;
        lastMeasureIndex = -1;
        curMeasureIndex = -1;
        evaluationTimes.Clear();
        wrapTime = 0;
        skillTypeEnum = RhythmSkillTypeEnum.None;
      }

      /// <summary>
      /// 传入当前评估的音符组，改变指定噗噗上面的基线开始时间。
      /// </summary>
      /// <param name="noteList">音符组</param>
      /// <param name="delayTime">延时value值，单位秒，如果播放自动暂行的情况下，击打噗噗需注意传入该参数。</param>
      public void StartEvalutor(List<HMNoteInfo> noteList, float delayTime,
          RhythmSkillTypeEnum skillTypeEnum = RhythmSkillTypeEnum.None, int part = 0)
      {
        this.skillTypeEnum = skillTypeEnum;
        // A second start while evaluating only moves the baseline; the note list and results stay
        // as they are.
        if (evaluating)
        {
          measureStartTime = Singleton<HMTimer>.Instance.ElapsedSeconds + delayTime;
          return;
        }

        // The shared timer is reset only when it is stopped, so a running clock keeps its reading
        // across sessions.
        if (!Singleton<HMTimer>.Instance.IsRunning)
        {
          //启动 计时器
          Singleton<HMTimer>.Instance.Reset();
          Singleton<HMTimer>.Instance.Start();
        }

        SetMeasureInfo(noteList, delayTime);
        StartEvalutor();
      }

      private void StartEvalutor()
      {
        if (evaluating)
        {
          return;
        }
        evaluating = true;
        //处理提前点击
        if (Singleton<HMTimer>.Instance.ElapsedSeconds - wrapTime < 1F)
        {
          for (int i = 0; i < evaluationTimes.Count; i++)
          {
            Evaluate(evaluationTimes[i]);
          }
        }
        evaluationTimes.Clear();
      }

      /// <summary>
      /// 传入需要改变的基线开始时间和下一小节索引，音符组，动态小节计算的下一个小节信息
      /// </summary>
      /// <param name="noteList"></param>
      private void SetMeasureInfo(List<HMNoteInfo> noteList, float delayTime, int index = -1)
      {
        if (noteList == null)
        {
          return;
        }
        lastMeasureIndex = curMeasureIndex;

        //一个 part 表示的是一行，每次开启噗噗应该都是读取的第一个小节
        curMeasureIndex = noteList[0].MeasureIndex;

        this.noteList = noteList;
        for (int i = 0; i < noteList.Count; i++)
        {
          // Clearing results lets a repeated list be judged afresh, since EXCELLENT and GOOD go
          // only to notes still at NONE.
          noteList[i].Result = HMEvaluationResult.NONE;
        }

        measureStartTime = Singleton<HMTimer>.Instance.ElapsedSeconds + delayTime;
      }

      /// <summary>
      /// 停止播放噗噗
      /// </summary>
      public void StopEvalutor()
      {
        if (!evaluating)
        {
          return;
        }

        // Clearing the flag before logging makes a second stop a no-op, so the summary is written
        // once.
        evaluating = false;

        LogMeasureResult();
      }

      public void SetMeasureStartTime()
      {
        measureStartTime = Singleton<HMTimer>.Instance.ElapsedSeconds;
      }

      /// <summary>
      /// 当用户触摸屏幕时进行判定
      /// </summary>
      public void Evaluate()
      {
        if (!evaluating)
        {
          return;
        }

        // Negative during the delay before the baseline, which makes the first note the next one.
        float evaluationTime = Singleton<HMTimer>.Instance.ElapsedSeconds - measureStartTime;

        Evaluate(evaluationTime);
      }

      /// <summary>
      /// 当用户离开屏幕时
      /// </summary>
      public void EvaluateUp()
      {
        if (!evaluating)
        {
          return;
        }

        float evaluationTime = Singleton<HMTimer>.Instance.ElapsedSeconds - measureStartTime;

        EvaluateUp(evaluationTime);
      }

      private void Evaluate(float evaluationTime)
      {
        float curTime = evaluationTime;

        //最后一个小节的长按不作判定了。
        int nextId = 0;
        // nextId becomes the first note starting at or after the tap, so nextId - 1 is the note
        // just passed.
        for (; nextId < noteList.Count; nextId++)
        {
          float notePosition = getRelatvieNotePosition(noteList[nextId]);
          if (curTime <= notePosition)
          {
            break;
          }
        }

        HMNoteInfo preNote = null, nextNote = null;
        float preTimeGap = float.MaxValue, nextTimeGap = float.MaxValue;
        // Before the first note, preTimeGap stays MaxValue, so the checks below cannot pick the
        // absent previous note.
        if (nextId == 0)
        {
          nextNote = noteList[0];
          nextTimeGap = getRelatvieNotePosition(nextNote) - curTime;
        }
        else if (nextId == noteList.Count)
        {
          preNote = noteList[noteList.Count - 1];
          preTimeGap = curTime - getRelatvieNotePosition(preNote);
          float noteEndPos = getRelatvieNotePosition(preNote) + preNote.NoteDurationTime;
          // After the final note, a tap later than its end minus min(0.2 s, half its length) is
          // stored rather than judged. Example: a 1 s note at 3 s ends at 4 s, so taps after 3.8 s
          // are stored, one at 4.1 s as 0.1.
          float maxEvaluationTime = noteEndPos - Math.Min(0.2F, preNote.NoteDurationTime / 2);
          if (curTime > maxEvaluationTime)
          {
            evaluationTimes.Add(curTime - noteEndPos);
            wrapTime = Singleton<HMTimer>.Instance.ElapsedSeconds;
            return;
          }
        }
        else
        {
          preNote = noteList[nextId - 1];
          nextNote = noteList[nextId];
          preTimeGap = curTime - getRelatvieNotePosition(preNote);
          nextTimeGap = getRelatvieNotePosition(nextNote) - curTime;
        }

        // EXCELLENT on either side beats GOOD on either side, and within a tier the earlier note
        // wins. Example: 0.05 s after one note and 0.03 s before the next gives EXCELLENT to the
        // earlier one.
        if (preTimeGap <= ExcellentTimeGap && preNote.Result == HMEvaluationResult.NONE)
        {
          onEvaluationEvent.NoteInfo = preNote;
          onEvaluationEvent.Result = HMEvaluationResult.EXCELLENT;
        }
        else if (nextTimeGap <= ExcellentTimeGap && nextNote.Result == HMEvaluationResult.NONE)
        {
          onEvaluationEvent.NoteInfo = nextNote;
          onEvaluationEvent.Result = HMEvaluationResult.EXCELLENT;
        }
        else if (preTimeGap <= GoodTimeGap && preNote.Result == HMEvaluationResult.NONE)
        {
          onEvaluationEvent.NoteInfo = preNote;
          onEvaluationEvent.Result = HMEvaluationResult.GOOD;
        }
        else if (nextTimeGap <= GoodTimeGap && nextNote.Result == HMEvaluationResult.NONE)
        {
          onEvaluationEvent.NoteInfo = nextNote;
          onEvaluationEvent.Result = HMEvaluationResult.GOOD;
        }
        else if (preTimeGap <= nextTimeGap)
        {
          onEvaluationEvent.NoteInfo = preNote;
          onEvaluationEvent.Result = HMEvaluationResult.MISS;
        }
        else
        {
          onEvaluationEvent.NoteInfo = nextNote;
          onEvaluationEvent.Result = HMEvaluationResult.MISS;
        }

        onEvaluationEvent.actionType = (int)PressTypeEnum.Normal;

        if (onEvaluationEvent.NoteInfo != null)
        {
          //如果是休止符则 miss
          if (onEvaluationEvent.NoteInfo.Note.IsRest)
          {
            onEvaluationEvent.Result = HMEvaluationResult.MISS;
          }
          // Writing the result back keeps later taps from earning EXCELLENT or GOOD on this note.
          onEvaluationEvent.NoteInfo.Result = onEvaluationEvent.Result;
          onEvaluationEvent.TimeGap = evaluationTime - getRelatvieNotePosition(onEvaluationEvent.NoteInfo);
          // Long-press notes are sent as press-down so the release can be judged in EvaluateUp
          // against the same note.
          if (onEvaluationEvent.NoteInfo.LongPressNoteData != null)
          {
            onEvaluationEvent.actionType = (int)PressTypeEnum.PressDown;
          }
        }

        onEvaluationEvent.EvaluationTime = evaluationTime;

        HMEventManager.TriggerEvent(onEvaluationEvent);

        HMGameLogger.Instance.LogAction(onEvaluationEvent);
      }

      private void EvaluateUp(float evaluationTime)
      {
        HMNoteInfo noteInfo = onEvaluationEvent.NoteInfo;
        if (noteInfo == null)
        {
          return;
        }

        if (noteInfo.LongPressNoteData == null)
        {
          return;
        }
        LongPressNoteData longPressNoteData = noteInfo.LongPressNoteData;
        // A release is EXCELLENT from note start plus the hold duration up to, but not including,
        // the note's end. Example: a note at 2 s lasting 1 s with a 0.6 s hold accepts releases
        // from 2.6 s to just before 3.0 s.
        float minEvalTime = getRelatvieNotePosition(noteInfo) + longPressNoteData.duration;
        float maxEvalTime = getRelatvieNotePosition(noteInfo) + noteInfo.NoteDurationTime;
        float curTime = evaluationTime;
        float timegap = curTime - minEvalTime;
        HMEvaluationResult result = HMEvaluationResult.MISS;
        if (minEvalTime <= curTime && curTime < maxEvalTime)
        {
          result = HMEvaluationResult.EXCELLENT;
        }
        // When the press was judged and the release is in range, Result keeps the value left by
        // the press, so a timely release never raises a GOOD press.
        if (noteInfo.Result == HMEvaluationResult.NONE || noteInfo.Result == HMEvaluationResult.MISS || result == HMEvaluationResult.MISS)
        {
          onEvaluationEvent.Result = HMEvaluationResult.MISS;
        }
        onEvaluationEvent.TimeGap = timegap;
        onEvaluationEvent.NoteInfo.Result = onEvaluationEvent.Result;
        onEvaluationEvent.EvaluationTime = curTime;
        onEvaluationEvent.actionType = (int)PressTypeEnum.PressUp;

        HMEventManager.TriggerEvent(onEvaluationEvent);

        HMGameLogger.Instance.LogAction(onEvaluationEvent);
      }

      private float getRelatvieNotePosition(HMNoteInfo noteInfo)
      {
        // Positions are offsets from the list's first note, which sits at 0, matching times
        // measured from the baseline.
        return noteInfo.NotePosition - noteList[0].NotePosition;
      }

      private bool IsRetry()
      {
        return curMeasureIndex == lastMeasureIndex;
      }

      private void LogMeasureResult()
      {
        // Groups consecutive notes until one is flagged as its measure's last note, logs that
        // group, then starts a new one.
        List<HMNoteInfo> measureNotes = new List<HMNoteInfo>();
        for (int i = 0; i < noteList.Count; i++)
        {
          HMNoteInfo noteInfo = noteList[i];
          measureNotes.Add(noteInfo);
          curMeasureIndex = noteInfo.MeasureIndex;
          if (noteInfo.GetIsMeasureLastNote)
          {
            if (measureNotes.Count > 0)
            {
              // Retry is 1 when the measure index equals the one tracked before it, as when the
              // same measure is played again.
              LogMeasureResult(measureNotes, noteInfo.MeasureIndex, curMeasureIndex == lastMeasureIndex ? 1 : 0);
            }

            lastMeasureIndex = curMeasureIndex;
            measureNotes.Clear();
          }
        }
      }

      private void LogMeasureResult(List<HMNoteInfo> measureNotes, int measureIndex, int retry)
      {
        int excellentCount = 0;
        int goodCount = 0;
        int missCount = 0;
        for (int i = 0; i < measureNotes.Count; i++)
        {
          HMNoteInfo noteInfo = measureNotes[i];
          // Only notes flagged NeedEvaluate count; a rest scores EXCELLENT when no tap was judged
          // on it and MISS otherwise.
          if (noteInfo.NeedEvaluate)
          {
            if (noteInfo.Note.IsRest)
            {
              if (noteInfo.Result == HMEvaluationResult.NONE)
              {
                excellentCount++;
              }
              else
              {
                missCount++;
              }
            }
            else if (noteInfo.Result == HMEvaluationResult.EXCELLENT)
            {
              excellentCount++;
            }
            else if (noteInfo.Result == HMEvaluationResult.GOOD)
            {
              goodCount++;
            }
            else
            {
              missCount++;
            }
          }

        }
        // Example: part 0, measure 3, first try, 4 excellent, 1 good, 0 miss and skill type 0 give
        // RT_0_3_0_4_1_0_0.
        string logstr = string.Format("RT_{0}_{1}_{2}_{3}_{4}_{5}_{6}",
            part, measureIndex, retry, excellentCount, goodCount, missCount, (int)skillTypeEnum);
        HMGameLogger.Instance.LogAction(logstr);
      }
    }
    #endregion
  }
}
