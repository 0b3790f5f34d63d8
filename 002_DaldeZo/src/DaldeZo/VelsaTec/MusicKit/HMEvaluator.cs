/*
 * Judges the player's timing against a first-in, first-out queue of notes, where only the note at
 * the head is ever judged. Init hooks Update into the game loop. While evaluating, each frame
 * turns a head note whose ReachTime has fallen below -GoodTimeGap into a MISS. Taps come through
 * Evaluate, which grades the head note's ReachTime against the two gaps. OnEvaluationResult then
 * consumes the note, triggers and logs the event, and notifies the note and the result view.
 * StartEvalutor clears the queue, so notes must be enqueued after it is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class HMEvaluator : Singleton<HMEvaluator>
    {
        /// <summary>
        /// Timegap between 0 and this, evaluates as EXCELLENT
        /// </summary>
        public float ExcellentTimeGap = 0.15f;

        /// <summary>
        /// Timegap between 0 and this, evaluates as GOOD
        /// </summary>
        public float GoodTimeGap = 0.3f;

        /// <summary>
        /// Notes waiting to be judged, in enqueue order. They leave one at a time only through
        /// OnEvaluationResult, or all at once when StartEvalutor clears the queue.
        /// </summary>
        private Queue<HMNote> noteComponents = new Queue<HMNote>();
        public HMGameResult GameResult { get; set; }

        /// <summary>
        /// Whether player can be evaluated
        /// </summary>
        private bool evaluating;

        /// <summary>
        /// Reused for every result: its fields are overwritten before each trigger and log, and
        /// NoteInfo is set to null for results that consume no note.
        /// </summary>
        private static HMOnEvaluationEvent onEvaluationEvent;

        public override void Init()
        {
            // Subscribes once; Update then runs every game-loop tick but does nothing until
            // StartEvalutor sets evaluating.
            GameLoop.Instance.updateAct += Update;
        }

        /// <summary>
        /// Start evaluating
        /// </summary>
        public void StartEvalutor()
        {
            evaluating = true;
            // Drops notes left from a previous round, so any note enqueued before this call is
            // lost.
            noteComponents.Clear();
        }

        /// <summary>
        /// Stop evaluating
        /// </summary>
        public void StopEvalutor()
        {
            evaluating = false;
        }

        public void Enqueue(HMNote note)
        {
            noteComponents.Enqueue(note);
        }

        private void Update()
        {
            if (!evaluating)
            {
                return;
            }

            CheckMiss();
        }

        private void CheckMiss()
        {
            if (noteComponents.Count == 0)
            {
                return;
            }

            HMNote note = noteComponents.Peek();
            if (note == null)
            {
                return;
            }

            // With the default gaps, a head note at ReachTime -0.31 is past -0.3 and becomes a
            // MISS, while exactly -0.3 is not yet missed. A MISS dequeues the note, so several
            // overdue notes are missed on successive frames, one per frame.
            if (note.GetNoteInfo().ReachTime < -1 * GoodTimeGap)
            {
                OnEvaluationResult(HMEvaluationResult.MISS);
            }
        }

        /// <summary>
        /// Evaluate certain moment
        /// </summary>
        public void Evaluate(bool isGuide = false)
        {
            // A guide press grades EXCELLENT once the head note's ReachTime is below
            // ExcellentTimeGap, which includes any negative value; otherwise it is ignored. The
            // evaluating flag is not checked on this path.
            if (isGuide)
            {
                if (noteComponents.Count == 0)
                {
                    return;
                }

                HMNote note = noteComponents.Peek();
                if (note != null && note.GetNoteInfo().ReachTime < ExcellentTimeGap)
                {
                    OnEvaluationResult(HMEvaluationResult.EXCELLENT);
                }
            }
            else
            {
                HMEvaluationResult result = GetEvaluationResult();
                
                // NONE: a tap on a guide note (the demonstration's own press) is not judged.
                if (result != HMEvaluationResult.NONE)
                {
                    OnEvaluationResult(result);
                }
            }
        }

        // 根据时间计算评价
        private HMEvaluationResult GetEvaluationResult()
        {
            // A tap while stopped or with nothing queued is POOR, which OnEvaluationResult only
            // logs.
            if (!evaluating || noteComponents.Count == 0)
            {
                return HMEvaluationResult.POOR;
            }

            HMNote note = noteComponents.Peek();
            if (note == null)
            {
                return HMEvaluationResult.POOR;
            }

            HMNoteInfo noteInfo = note.GetNoteInfo();
            if (noteInfo.isGuide())
            {
                return HMEvaluationResult.NONE;
            }

            // Both windows are open intervals. With the defaults, ReachTime 0.1 is EXCELLENT, 0.15
            // or -0.2 is GOOD, and 0.3 or -0.3 is POOR.
            if (-GoodTimeGap < noteInfo.ReachTime && noteInfo.ReachTime < GoodTimeGap)
            {
                if (-ExcellentTimeGap < noteInfo.ReachTime && noteInfo.ReachTime < ExcellentTimeGap)
                {
                    return HMEvaluationResult.EXCELLENT;
                }
                else
                {
                    return HMEvaluationResult.GOOD;
                }
            }
            else
            {
                return HMEvaluationResult.POOR;
            }
        }

        private void OnEvaluationResult(HMEvaluationResult result)
        {
            // POOR, or any result with an empty queue, is only logged: no note is consumed and no
            // event is triggered. A too-early tap therefore leaves the head note to be hit or
            // missed later.
            if (result == HMEvaluationResult.POOR || noteComponents.Count == 0)
            {
                onEvaluationEvent.NoteInfo = null;
                onEvaluationEvent.Result = result;
                Singleton<HMGameLogger>.Instance.LogAction(onEvaluationEvent);
                return;
            }

            HMNote component = noteComponents.Dequeue();
            if (component == null)
            {
                // A null entry is dropped from the queue with no event or log.
                return;
            }

            HMNoteInfo noteInfo = component.GetNoteInfo();

            onEvaluationEvent.NoteInfo = noteInfo;
            onEvaluationEvent.NoteInfo.Result = result;
            onEvaluationEvent.Result = result;
            // TimeGap is ReachTime with its sign flipped, so ReachTime 0.1 is recorded as TimeGap
            // -0.1.
            onEvaluationEvent.TimeGap = -1 * noteInfo.ReachTime;
            onEvaluationEvent.EvaluationTime = Singleton<HMTimer>.Instance.ElapsedSeconds;
            HMEventManager.TriggerEvent(onEvaluationEvent);
            Singleton<HMGameLogger>.Instance.LogAction(onEvaluationEvent);

            if (result == HMEvaluationResult.EXCELLENT || result == HMEvaluationResult.GOOD)
            {
                component.OnHit(result);
            }
            else if (result == HMEvaluationResult.MISS)
            {
                component.OnMiss();
            }

            // The result view is shown only for notes flagged NeedEvaluate, and only once
            // GameResult is assigned, which HMGame.StartGameDelay does.
            if (noteInfo.NeedEvaluate && GameResult != null)
            {
                GameResult.ShowResult(result);
            }
            
            // After the last note, Update stops checking for misses and GetEvaluationResult grades
            // any later tap POOR.
            if (noteInfo.IsLastNote)
            {
                StopEvalutor();
            }
        }
    }
}
