/*
 * Records one play session of an activity and posts it to "activity_log/add". SetActivityInfo
 * starts a session, first flushing any unsent data from the previous one. LogAction, SetComplete
 * and SetAudioUrl then add to the log and mark it unsaved. Save or DoSettlement send the log
 * through NetManager. The saved flag decides whether a plain Save has anything to send, and seq
 * numbers each post within a session.
 */
using DaldeZo.VelsaTec.Common;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class HMGameLogger : Singleton<HMGameLogger>
    {
        private const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";
        private static DateTime timeStampStartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private ActivityInfo activityInfo;
        private string sessionId;
        private bool saved = true;
        private ActivityLogInfo activityLogInfo;
        private Action<NetRet<ActivitySettlementInfo>> callback;
        private int seq = 0;

        /// <summary>
        /// Passing null only clears activityInfo. The old log stays and LogAction still writes to
        /// it, but DoSave sends nothing until a new session starts.
        /// </summary>
        public void SetActivityInfo(ActivityInfo activityInfo)
        {
            if (activityInfo == null)
            {
                this.activityInfo = null;
            }
            else
            {
                if (!saved)
                {
                    // This must run before the fields are replaced, because DoSave posts the
                    // current activityLogInfo.
                    Save();
                }
                this.activityInfo = activityInfo;
                sessionId = Guid.NewGuid().ToString();
                activityLogInfo = new ActivityLogInfo();
                activityLogInfo.sessionId = sessionId;
                activityLogInfo.total = activityInfo.totalEvaluation;
                activityLogInfo.activityId = activityInfo.activityId;
                activityLogInfo.activityMode = activityInfo.activityMode;
                activityLogInfo.startTime = DateTime.Now.ToString(TIME_FORMAT);
                activityLogInfo.baseTime = DateTimeToLongTimeStamp(DateTime.Now);
                activityLogInfo.data = new List<string>();
                callback = null;
                seq = 0;
                // A new session has nothing to send yet, so a Save right after this does nothing.
                saved = true;
            }
        }

        public ActivityInfo GetActivityInfo()
        {
            return activityInfo;
        }

        public void LogAction(HMOnEvaluationEvent onEvaluationEvent)
        {
            if (activityLogInfo == null)
            {
                return;
            }
            // Guide notes are skipped entirely and leave the counters untouched.
            if (onEvaluationEvent.NoteInfo != null && onEvaluationEvent.NoteInfo.isGuide())
            {
                return;
            }
            ActivityLogInfo.Action action = new ActivityLogInfo.Action();
            // Milliseconds since the session started. With baseTime 1000 and now 3500, the action
            // is logged at 2500.
            action.time = DateTimeToLongTimeStamp(DateTime.Now) - activityLogInfo.baseTime;
            action.result = (int)onEvaluationEvent.Result;
            if (onEvaluationEvent.NoteInfo != null)
            {
                action.measureIndex = onEvaluationEvent.NoteInfo.MeasureIndex;
                action.noteIndex = onEvaluationEvent.NoteInfo.NoteIndex;
                // Set to 1 when no later note in the chain still needs evaluation, so the value
                // follows the most recently evaluated note.
                activityLogInfo.complete = isComplete(onEvaluationEvent.NoteInfo) ? 1 : 0;
                action.isRest = onEvaluationEvent.NoteInfo.Note.IsRest ? 1 : 0;
                // Written with three decimals, so a gap of 0.12345 becomes 0.123.
                action.timeGap = onEvaluationEvent.TimeGap.ToString("f3");
                action.partIndex = onEvaluationEvent.NoteInfo.Part.PartIndex;
                action.actionType = onEvaluationEvent.actionType;
                activityLogInfo.data.Add($"{action.time}_{action.result}_{action.partIndex}_{action.measureIndex}_{action.noteIndex}_{action.isRest}_{action.timeGap}_{action.actionType}");
            }
            else
            {
                // Without a note, only six fields are written: time, result and four zeros.
                activityLogInfo.data.Add($"{action.time}_{action.result}_0_0_0_0");
            }
            
            activityLogInfo.endTime = DateTime.Now.ToString(TIME_FORMAT);
            // A result not matched by these cases is still added to data but counts toward no
            // counter.
            switch (onEvaluationEvent.Result)
            {
                case HMEvaluationResult.EXCELLENT:
                    activityLogInfo.excellent++;
                    break;
                case HMEvaluationResult.GOOD:
                    activityLogInfo.good++;
                    break;
                case HMEvaluationResult.MISS:
                    activityLogInfo.miss++;
                    break;
                case HMEvaluationResult.POOR:
                    activityLogInfo.poor++;
                    break;
            }
            saved = false;
        }

        public void SetComplete(bool completed)
        {
            if (activityLogInfo != null)
            {
                activityLogInfo.complete = completed ? 1 : 0;
                saved = false;
            }
        }

        public void LogAction(string data)
        {
            if (activityLogInfo == null || string.IsNullOrEmpty(data))
            {
                return;
            }
            activityLogInfo.data.Add(data);
            saved = false;
        }

        public void DoSettlement(Action<NetRet<ActivitySettlementInfo>> callback)
        {
            DoSave(callback, true);
        }

        public void Save()
        {
            DoSave(null, false);
        }
        private void DoSave(Action<NetRet<ActivitySettlementInfo>> callback, bool doSettlement)
        {
            // Nothing is sent when there is no session, no change since the last post (a
            // settlement is still sent), or activityMode is 2.
            if (activityLogInfo == null || (saved && !doSettlement) || activityInfo == null || activityInfo.activityMode == (int)ActivityInfo.ActivityModeEnum.Guide)
            {
                return;
            }
            this.callback = callback;
            NetReq<ActivityLogInfo> netReq = new NetReq<ActivityLogInfo>();
            activityLogInfo.endTime = DateTime.Now.ToString(TIME_FORMAT);
            activityLogInfo.settlement = doSettlement ? 1 : 0;
            // Numbers start at 0 in each session and rise by one with every post.
            activityLogInfo.seq = seq++;
            netReq.body = activityLogInfo;
            // saved is set when the post goes out, not when it succeeds, so a later Save only
            // sends again after new data is logged.
            saved = true;
            // A post that cannot be sent is answered as a failed one, so a settlement's caller still hears back.
            Singleton<NetManager>.Instance.Post<ActivityLogInfo, ActivitySettlementInfo>("activity_log/add", netReq, OnSave,
                err => OnSave(new NetRet<ActivitySettlementInfo> { code = -1, message = err.error }));
        }

        /// <summary>
        /// Does nothing for plain saves, whose callback is null. On success it stores the returned
        /// activityLogId on the log, so later posts in the session carry it.
        /// </summary>
        private void OnSave(NetRet<ActivitySettlementInfo> result)
        {
            if (callback != null)
            {
                if (result.Success() && result.data != null)
                {
                    activityLogInfo.activityLogId = result.data.activityLogId;
                }
                callback(result);
            }
        }

        /// <summary>
        /// Milliseconds since the Unix epoch, computed after converting the value to UTC. One
        /// second past the epoch gives 1000.
        /// </summary>
        private static long DateTimeToLongTimeStamp(DateTime dateTime)
        {
            return (long)dateTime.ToUniversalTime().Subtract(timeStampStartTime).TotalMilliseconds;
        }

        public void SetAudioUrl(string audioUrl)
        {
            if (string.IsNullOrEmpty(audioUrl) || activityLogInfo == null)
            {
                return;
            }
            activityLogInfo.audioUrl = audioUrl;
            saved = false;
        }

        /// <summary>
        /// Starts from the note after the given one. The last note in the chain, or a note followed
        /// only by notes that need no evaluation, counts as complete.
        /// </summary>
        private bool isComplete(HMNoteInfo noteInfo)
        {
            noteInfo = noteInfo.Next;
            while (noteInfo != null)
            {
                if (noteInfo.NeedEvaluate)
                {
                    return false;
                }
                noteInfo = noteInfo.Next;
            }
            return true;
        }
    }
}
