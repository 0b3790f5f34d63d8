/*
 * Builds the playback data for one MusicXML note. Notes are constructed in score order, each given
 * the previous one, so they form a doubly linked list and each note adds its predecessor's beats
 * and seconds to get its own position, both overall and within the measure. The note's key/value
 * actions are copied into a dictionary, and each key found in actionHandlers runs its static
 * handler. Every context handler then runs to carry guide, try, question and answer sections and
 * countdowns over from the previous note. Those handlers set visibility, scoring, countdown, waits
 * and attached media. The class also derives times from the measure's tempo and time signature and
 * maps the note's type to an HMNoteType.
 */
using MusicXml.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// 乐谱中单个音符信息
    /// </summary>
    public class HMNoteInfo
    { 
        /// <summary>
        /// 0 for a note without a beam. Within a run of beamed notes it alternates 1, 2, 1, 2,
        /// because each note takes 1 + previous % 2.
        /// </summary>
        public int BeamIndex;
        public List<string> VideoResources;
        public List<string> AudioResources;
        public string rhythmType;
        public HMPart Part;
        /// <summary>
        /// Values of the rhythm type action that make a note a long-press note.
        /// </summary>
        string[] longPressRhythmTypeNames = { "ta-m", "too", "toom", "toe" };

        delegate void ActionHandler(HMNoteInfo noteInfo, Note.NoteAct action);
        /// <summary>
        /// Runs for every note after its own actions. The guide, try, question and answer handlers
        /// skip a note whose own action already set that state, so an explicit begin or end wins
        /// over continuation.
        /// </summary>
        static List<ActionHandler> contextActionHandlers = new List<ActionHandler> { GuideContinueActionHandler
                                                                                    , TryContinueActionHandler
                                                                                    , QuestionContinueActionHandler
                                                                                    , AnswerContinueActionHandler
                                                                                    , CountdownContinueHandler

        };
        /// <summary>
        /// Keys with no entry here, such as RHYTHM_TYPE or REPEAT_MEASURE, are only stored in
        /// noteActions for later lookup.
        /// </summary>
        static Dictionary<string, ActionHandler> actionHandlers = new Dictionary<string, ActionHandler>{
                {HMNoteAction.COUNTDOWN, CountdownActionHandler},

                {HMNoteAction.GUIDE_BEGIN, GuideBeginActionHandler},
                {HMNoteAction.GUIDE_END, GuideEndActionHandler},

                {HMNoteAction.TRY_BEGIN, TryBeginActionHandler},
                {HMNoteAction.TRY_END, TryEndActionHandler},

                {HMNoteAction.QUESTION_BEGIN, QuestionBeginActionHandler},
                {HMNoteAction.QUESTION_END, QuestionEndActionHandler},

                {HMNoteAction.ANSWER_BEGIN, AnswerBeginActionHandler},
                {HMNoteAction.ANSWER_END, AnswerEndActionHandler},
                {HMNoteAction.VISIBLE, VisibleActionHandler},
                {HMNoteAction.INVISIBLE, InvisibleActionHandler},

                {HMNoteAction.SETTLEMENT, SettlementActionHandler},
                {HMNoteAction.WAIT,WaitActionHandler },
                {HMNoteAction.PLAY_VIDEO, VideoResourceHandler},
                {HMNoteAction.PLAY_AUDIO, AudioResourceHandler},
        };



        //乐谱中的音符的名称
        public string NoteName { get; private set; }

        //乐谱中的音符的索引（基于谱子中的索引）
        public int NoteIndex { get; private set; }

        //对应的乐谱中的音符对象（Xml对象）
        public Note Note { get; private set; }

        //小节的索引
        public int MeasureIndex { get; private set; }

        //预备拍
        public bool IsPrelude { get; private set; }

        //音符对象是否可见
        public bool Visible { get; private set; }

        //音符对象是否需要评价
        public bool NeedEvaluate { get; set; }

        //是否需要等待指定时间
        public bool NeedWait { get; private set; }

        /// <summary>
        /// 需要等待多久
        /// 等到指定时间后，并将值清空
        /// </summary>
        public int WaitTime { get; set; }

        //小节的属性
        public HMMeasureAttributes MeasureAttributes { get; private set; }

        //音符的一个Duration所对应的谱速时间长度
        public float NoteDurationTime { get; set; }


        //击中时间（自动算）
        public float ReachTime { get; set; }

        //倒计时
        public int Countdown { get; private set; }

        //是否是全曲最后一个音符
        public bool IsLastNote { get; set; }

        //评价结果
        public HMEvaluationResult Result { get; set; }

        public HMNoteInfo Prev { get; private set; }
        /// <summary>
        /// Next is never set by this note. The following note's constructor sets it, so it stays
        /// null on the last note built.
        /// </summary>
        public HMNoteInfo Next { get; private set; }

        /// <summary>
        /// True when the next note belongs to another measure. On the final note it falls back to
        /// IsLastNote, which is only set from outside.
        /// </summary>
        public bool GetIsMeasureLastNote
        {
            get
            {
                if(Next != null)
                {
                    return MeasureIndex != Next.MeasureIndex;
                }

                return IsLastNote;
            }
        }

        /// <summary>
        /// Running beat count from the first note. NotePosition is the matching running time in
        /// seconds, and the InMeasure variants restart at 0 on each new measure.
        /// </summary>
        public float BeatIndex
        {
            get;
            private set;
        }

        public float Beats
        {
            get;
            private set;
        }

        public float NotePosition
        {
            get;
            private set;
        }

        public float BeatIndexInMeasure
        {
            get;
            private set;
        }

        public float NotePositionInMeasure
        {
            get;
            private set;
        }

        public LongPressNoteData LongPressNoteData
        {
            get;
            private set;
        }

        /// <summary>
        /// The order is required. Prev must be set before GetBeamIndex reads it, and
        /// MeasureAttributes before any timing call. The Visible and NeedEvaluate defaults come
        /// before the action handlers so that they can override them. LongPressNoteData is computed
        /// last because it reads noteActions.
        /// </summary>
        public HMNoteInfo(Note note, int measureIndex, int noteIndex, HMMeasureAttributes measureInfo, HMNoteInfo prev)
        {
            this.Prev = prev;
            if (prev != null)
            {
                prev.Next = this;
            }

            this.Note = note;
            this.MeasureIndex = measureIndex;
            this.NoteIndex = noteIndex;
            this.MeasureAttributes = measureInfo;
            this.NoteName = GetNoteName();
            this.NoteDurationTime = this.GetNoteDurationTime();
            this.Visible = !note.IsRest;
            this.NeedEvaluate = !note.IsRest;
            this.BeamIndex = GetBeamIndex();
            this.VideoResources = new List<string>();
            this.AudioResources = new List<string>();
            this.Beats = GetBeats();

            if(prev != null)
            {
                // Example: a previous quarter note in 4/4 with division 1 has Beats = 4*1/(4*1) =
                // 1, so this note's BeatIndex is one more than the previous note's.
                this.BeatIndex = prev.BeatIndex + prev.Beats;
                // The previous note's duration is recomputed here, so a value assigned later to
                // its NoteDurationTime does not shift the positions that follow.
                this.NotePosition = prev.NotePosition + prev.GetNoteDurationTime();
            }
            else
            {
                this.BeatIndex = 0;
                this.NotePosition = 0;
            }

            if(prev == null || prev.MeasureIndex != this.MeasureIndex)
            {
                this.BeatIndexInMeasure = 0;
                this.NotePositionInMeasure = 0;
            }
            else
            {
                this.BeatIndexInMeasure = prev.BeatIndexInMeasure + prev.Beats;
                this.NotePositionInMeasure = prev.NotePositionInMeasure + prev.GetNoteDurationTime();
            }

            HandleNodeActions();

            // A rhythm type turns evaluation back on, even for question notes. It is inherited
            // from the previous note only, and only if this note has actions of its own; an
            // inherited type leaves a rest or a countdown note unscored.
            if (this.noteActions != null)
            {
                if (this.noteActions.ContainsKey(HMNoteAction.RHYTHM_TYPE))
                {
                    rhythmType = this.noteActions[HMNoteAction.RHYTHM_TYPE];
                    this.NeedEvaluate = true;
                }
                else if (prev != null && prev.noteActions != null && prev.noteActions.ContainsKey(HMNoteAction.RHYTHM_TYPE))
                {
                    rhythmType = prev.noteActions[HMNoteAction.RHYTHM_TYPE];
                    this.NeedEvaluate |= !note.IsRest && this.Countdown == 0;
                }
            }

            this.LongPressNoteData = GetLongPressNoteData(note);
        }

        /// <summary>
        /// Returns null for anything that is not a long-press note. Example: bpm 60, bpmUnit 4,
        /// beatType 4, division 1 and a half note with Duration 2 give a note time of 2 s and a
        /// beat unit of 1 s, so duration = 1 s.
        /// </summary>
        public LongPressNoteData GetLongPressNoteData(Note note)
        {
            if (IsLongPressNote(note))
            {
                LongPressNoteData lpnd = new LongPressNoteData();
                //判定时间设为从小节线开始
                lpnd.duration = GetNoteDurationTime() - GetBeatUnitDurationTime();
                return lpnd;
            }
            return null;
        }

        /// <summary>
        /// Only the note's own rhythm type action counts here. The rhythmType inherited from the
        /// previous note is not consulted.
        /// </summary>
        bool IsLongPressNote(Note note)
        {
            if (note.IsRest) return false;
            string rhythmType;
            if(this.TryGetAction(HMNoteAction.RHYTHM_TYPE,out rhythmType))
            {
                return longPressRhythmTypeNames.Contains(rhythmType);
            }
            return false;
        }

        /// <summary>
        /// 是否是示范音符
        /// </summary>
        /// <returns></returns>
        public bool isGuide()
        {
            return guideAction != GuideActionType.NONE;
        }

        /// <summary>
        /// 是否是试玩音符
        /// </summary>
        /// <returns></returns>
        public bool IsTry()
        {
            return tryAction != TryActionType.NONE;
        }

        /// <summary>
        /// 是否是题目音符
        /// </summary>
        /// <returns></returns>
        public bool IsQuestion()
        {
            return questionAction != QuestionActionType.NONE;
        }

        /// <summary>
        /// 是否是答案音符
        /// </summary>
        /// <returns></returns>
        public bool IsAnswer()
        {
            return answerAction != AnswerActionType.NONE;
        }

        /// <summary>
        /// Called on a note that is already built, so it overrides whatever Visible and
        /// NeedEvaluate the actions had set.
        /// </summary>
        public void SetPrelude()
        {
            IsPrelude = true;
            Visible = false;
            NeedEvaluate = false;
        }

        /// <summary>
        /// 一个小节拍号对应的谱速的时间长度
        /// </summary>
        /// <returns></returns>
        public float GetBeatUnitDurationTime()
        {
            //小节节拍线之间的时间等于 beatUnit节拍对应的时间
            return 60.0f * MeasureAttributes.bpmUnit / MeasureAttributes.beatType / MeasureAttributes.bpm;
        }

        /// <summary>
        /// Example: a beat unit of 1 s in a measure with 4 beats gives 4 s.
        /// </summary>
        public float GetMeasureTime()
        {
            return GetBeatUnitDurationTime() * MeasureAttributes.beats;
        }


        #region Action

        /// <summary>
        /// Stays null when the note has no actions. For a repeated key, only the first value is
        /// kept.
        /// </summary>
        Dictionary<string, string> noteActions;

        //示范指令类型
        GuideActionType guideAction = GuideActionType.NONE;

        /// <summary>
        /// NONE outside a section. BEGIN and END come only from explicit actions, and CONTINUE is
        /// carried forward from the previous note.
        /// </summary>
        TryActionType tryAction = TryActionType.NONE;
        QuestionActionType questionAction = QuestionActionType.NONE;
        AnswerActionType answerAction = AnswerActionType.NONE;


        /// <summary>
        /// 尝试获得指令参数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public bool TryGetAction(string key, out string value)
        {
            // Returns "" in value when the note has no actions. Returns null when actions exist
            // but the key is absent, because Dictionary.TryGetValue then writes the default value.
            value = "";
            if (noteActions == null)
            {
                return false;
            }

            if (noteActions.TryGetValue(key, out value))
            {
                return true;
            }

            return false;
        }

        public bool HasAction(string action)
        {
            if (noteActions == null)
            {
                return false;
            }

            return noteActions.ContainsKey(action);
        }

        /// <summary>
        /// Returns null when the key is absent.
        /// </summary>
        public string GetActionValue(string key)
        {
            if (HasAction(key))
            {
                return noteActions[key];
            }

            return null;
        }

        #endregion

        /// <summary>
        /// An untyped rest is named "measure rest". Other notes use the enum member name, with "
        /// rest" added for rests, for example "quarter rest".
        /// </summary>
        string GetNoteName()
        {
            if (Note.IsRest)
            {
                if (Note.Type == Note.NoteType.None)
                {
                    return "measure rest";
                }
                else
                {
                    return Note.Type + " rest";
                }
            }

            return Note.Type.ToString();
        }

        /// <summary>
        /// Seconds for the note's Duration, where division is the number of duration units per
        /// quarter note. Example: bpm 120, bpmUnit 4, division 2, Duration 1 gives 4*120/4 = 120
        /// quarters per minute, then 1 * 0.5 / 2 = 0.25 s.
        /// </summary>
        float GetNoteDurationTime()
        {
            //一个四分音符的时间长度
            var quarterNotesPerMinute = 4 * MeasureAttributes.bpm / MeasureAttributes.bpmUnit;
            return Note.Duration * (60f / quarterNotesPerMinute) / MeasureAttributes.division;
        }

        /// <summary>
        /// Beats counted in the time signature's beat type. Example: in 6/8 with division 2, a
        /// quarter note with Duration 2 gives 8*2/(4*2) = 2 beats.
        /// </summary>
        float GetBeats()
        {
            return (float)MeasureAttributes.beatType * Note.Duration / (4 * MeasureAttributes.division);
        }

        int GetBeamIndex()
        {
            if (Note.Beam == Note.BeamType.None)
            {
                return 0;
            }

            if (Prev != null)
            {
                return 1 + Prev.BeamIndex % 2;
            }

            return 1;
        }

        /// <summary>
        /// A repeated key is ignored after the first, so its handler also runs only once. The
        /// context handlers run even for a note with no actions.
        /// </summary>
        void HandleNodeActions()
        {
            if (Note.NoteActs != null && Note.NoteActs.Count > 0)
            {
                noteActions = new Dictionary<string, string>();
                for (int i = 0; i < Note.NoteActs.Count; i++)
                {
                    Note.NoteAct noteAction = Note.NoteActs[i];

                    if (!noteActions.ContainsKey(noteAction.ActKey))
                    {
                        noteActions.Add(noteAction.ActKey, noteAction.ActValue);

                        if (actionHandlers.ContainsKey(noteAction.ActKey))
                        {
                            actionHandlers[noteAction.ActKey].Invoke(this, noteAction);
                        }
                    }
                }
            }
            contextActionHandlers.ForEach(actionHandler => actionHandler.Invoke(this, null));
        }

        #region 上下文行为

        /// <summary>
        /// 倒计时行为
        /// </summary>
        /// <param name="noteInfo"></param>
        /// <param name="action"></param>
        static void CountdownActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            if (!string.IsNullOrEmpty(action.ActValue))
            {
                // Convert.ToUInt16 throws on a value that is not a whole number from 0 to 65535.
                // An empty value gives a countdown of 4.
                noteInfo.Countdown = Convert.ToUInt16(action.ActValue);
            }
            else
            {
                noteInfo.Countdown = 4;
            }

            noteInfo.Visible = false;
            noteInfo.NeedEvaluate = false;
        }

        /// <summary>
        /// The count drops by the previous note's beats and is truncated to an integer. Example: 4
        /// on a note of 0.5 beats gives 3 on the next note. Carrying stops once the previous note's
        /// count is 1 or less.
        /// </summary>
        static void CountdownContinueHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            HMNoteInfo prevNoteInfo = noteInfo.Prev;
            if (prevNoteInfo == null) return;
            if (prevNoteInfo.Countdown > 1)
            {
                noteInfo.Countdown = (int)(prevNoteInfo.Countdown - prevNoteInfo.Beats);
            }
        }

        /// <summary>
        /// 示范开始行为
        /// </summary>
        /// <param name="noteInfo"></param>
        /// <param name="action"></param>
        static void GuideBeginActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.guideAction = GuideActionType.GUIDE_BEGIN;
        }

        //示范开始第二个开始
        static void GuideContinueActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            // A note takes CONTINUE only while the previous note is BEGIN or CONTINUE, so a note
            // after END falls back to NONE. The try, question and answer handlers follow the same
            // pattern.
            HMNoteInfo prevNoteInfo = noteInfo.Prev;
            if (noteInfo.guideAction != GuideActionType.NONE || prevNoteInfo == null)
            {
                return;
            }

            if (prevNoteInfo.guideAction == GuideActionType.GUIDE_BEGIN || prevNoteInfo.guideAction == GuideActionType.GUIDE_CONTINUE)
            {
                noteInfo.guideAction = GuideActionType.GUIDE_CONTINUE;
            }
        }

        /// <summary>
        /// 示范结束行为
        /// </summary>
        /// <param name="noteInfo"></param>
        /// <param name="action"></param>
        static void GuideEndActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.guideAction = GuideActionType.GUIDE_END;
        }

        static void TryBeginActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.tryAction = TryActionType.TRY_BEGIN;
        }

        static void TryContinueActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            HMNoteInfo prevNoteInfo = noteInfo.Prev;
            if (noteInfo.tryAction != TryActionType.NONE || prevNoteInfo == null)
            {
                return;
            }

            if (prevNoteInfo.tryAction == TryActionType.TRY_BEGIN || prevNoteInfo.tryAction == TryActionType.TRY_CONTINUE)
            {
                noteInfo.tryAction = TryActionType.TRY_CONTINUE;
            }
        }


        static void TryEndActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.tryAction = TryActionType.TRY_END;
        }

        /// <summary>
        /// Question notes are unscored from BEGIN through END. The constructor turns scoring back
        /// on afterwards for a note carrying its own rhythm type.
        /// </summary>
        static void QuestionBeginActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.questionAction = QuestionActionType.QUESTION_BEGIN;
            noteInfo.NeedEvaluate = false;
        }

        static void QuestionContinueActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            HMNoteInfo prevNoteInfo = noteInfo.Prev;
            if (noteInfo.questionAction != QuestionActionType.NONE || prevNoteInfo == null)
            {
                return;
            }

            if (prevNoteInfo.questionAction == QuestionActionType.QUESTION_BEGIN || prevNoteInfo.questionAction == QuestionActionType.QUESTION_CONTINUE)
            {
                noteInfo.questionAction = QuestionActionType.QUESTION_CONTINUE;
                noteInfo.NeedEvaluate = false;
            }
        }


        static void QuestionEndActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.questionAction = QuestionActionType.QUESTION_END;
            noteInfo.NeedEvaluate = false;
        }

        static void AnswerBeginActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.answerAction = AnswerActionType.ANSWER_BEGIN;
        }

        static void AnswerContinueActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            HMNoteInfo prevNoteInfo = noteInfo.Prev;
            if (noteInfo.answerAction != AnswerActionType.NONE || prevNoteInfo == null)
            {
                return;
            }

            if (prevNoteInfo.answerAction == AnswerActionType.ANSWER_BEGIN || prevNoteInfo.answerAction == AnswerActionType.ANSWER_CONTINUE)
            {
                noteInfo.answerAction = AnswerActionType.ANSWER_CONTINUE;
            }
        }

        static void AnswerEndActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.answerAction = AnswerActionType.ANSWER_END;
        }

        static void VisibleActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.Visible = true;
        }

        static void InvisibleActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            noteInfo.Visible = false;
        }

        static void SettlementActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
        }

        /// <summary>
        /// 附属视频资源
        /// </summary>
        /// <param name="noteInfo"></param>
        /// <param name="action"></param>
        static void VideoResourceHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            // Values that are empty are skipped. Because a repeated key is dropped, each note gets
            // at most one video, and likewise one audio, through this path.
            if(string.IsNullOrEmpty(action.ActValue))
            {
                return;
            }
            noteInfo.VideoResources.Add(action.ActValue);
        }

        /// <summary>
        /// 附属音频资源
        /// </summary>
        /// <param name="noteInfo"></param>
        /// <param name="action"></param>
        static void AudioResourceHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            if(string.IsNullOrEmpty(action.ActValue))
            {
                return;
            }
            noteInfo.AudioResources.Add(action.ActValue);
        }
        /// <summary>
        /// 等待相关信息
        /// </summary>
        static void WaitActionHandler(HMNoteInfo noteInfo, Note.NoteAct action)
        {
            // NeedWait is set even when no value is given, and WaitTime then stays 0. int.Parse
            // throws on a value that is not an integer.
            noteInfo.NeedWait = true;
            if (!String.IsNullOrWhiteSpace(action.ActValue))
            {
                noteInfo.WaitTime = int.Parse(action.ActValue);
            }
        }
        #endregion


        #region 音符类型
        //获得音符类型
        public int GetNoteTypeInt()
        {
            // Returns the note value's denominator, for example 8 for an eighth note, or 0 for
            // None and any other type.
            int divisor = 0;
            switch (Note.Type)
            {
                case Note.NoteType.thirtysecond:
                    divisor = 32;
                    break;
                case Note.NoteType.sixteenth:
                    divisor = 16;
                    break;
                case Note.NoteType.eighth:
                    divisor = 8;
                    break;
                case Note.NoteType.quarter:
                    divisor = 4;
                    break;
                case Note.NoteType.half:
                    divisor = 2;
                    break;
                case Note.NoteType.whole:
                    divisor = 1;
                    break;
            }
            return divisor;
        }

        /// <summary>
        /// An untyped rest maps to None. MeasureRest is returned only for rest types not listed. An
        /// eighth note becomes EighthBeam only when useBeam is set and it is the second note of a
        /// beamed pair.
        /// </summary>
        public HMNoteType GetNoteType(bool useBeam)
        {
            //获取休止符类型
            if (Note.IsRest)
            {
                switch (Note.Type)
                {
                    case Note.NoteType.None:
                        return HMNoteType.None;
                    case Note.NoteType.thirtysecond:
                        return HMNoteType.ThirtysecondRest;
                    case Note.NoteType.sixteenth:
                        return HMNoteType.SixteenthRest;
                    case Note.NoteType.eighth:
                        return HMNoteType.EighthRest;
                    case Note.NoteType.quarter:
                        return HMNoteType.QuarterRest;
                    case Note.NoteType.half:
                        return HMNoteType.HalfRest;
                    case Note.NoteType.whole:
                        return HMNoteType.WholeRest;
                    default:
                        return HMNoteType.MeasureRest;
                }
            }

            //获取音符类型
            switch (Note.Type)
            {
                case Note.NoteType.None:
                    return HMNoteType.None;
                case Note.NoteType.thirtysecond:
                    return HMNoteType.Thirtysecond;
                case Note.NoteType.sixteenth:
                    return HMNoteType.Sixteenth;
                case Note.NoteType.eighth:
                    return useBeam && BeamIndex == 2 ? HMNoteType.EighthBeam : HMNoteType.Eighth;
                case Note.NoteType.quarter:
                    return HMNoteType.Quarter;
                case Note.NoteType.half:
                    return HMNoteType.Half;
                case Note.NoteType.whole:
                    return HMNoteType.Whole;
                default:
                    return HMNoteType.None;
            }
        }

        #endregion
    }

    /// <summary>
    /// 长按音符结构体
    /// </summary>
    public class LongPressNoteData
    {
        /// <summary>
        /// Seconds of the note's length minus one beat unit.
        /// </summary>
        public float duration;
    }
}
