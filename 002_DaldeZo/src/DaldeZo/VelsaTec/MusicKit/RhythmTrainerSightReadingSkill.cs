/*
 * Runs a sight-reading rhythm exercise one measure at a time, keeping an optional backing track
 * (scoreData.ScoreMusic) in step with the measure being played. A score switch starts the first
 * measure. That measure shows three measures of notes, starts the metronome and the music, waits
 * through a count-in, then starts evaluating and spawning notes. Each measure end pauses the music
 * (except after the last measure), seeks it, counts passed measures and begins the next measure,
 * and tick events resume the music. Track time is note position plus countDownTime, the length of
 * the first measure. After the last measure it waits for the track to finish before ending the
 * game.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using System.Diagnostics;
using DaldeZo.VelsaTec.Common;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// 识谱练习器
    /// </summary>
    public class RhythmTrainerSightReadingSkill : RhythmTrainerSkillBase
    {
        #region param

        /// <summary>
        /// Set true once a measure has started, which lets OnUpdate compute drift; nothing in this
        /// class resets it.
        /// </summary>
        private bool begin;
        /// <summary>
        /// Timer-based time minus music playback time, recomputed on each OnUpdate.
        /// </summary>
        private float off;

        /// <summary>
        /// Number of measures that passed, used as the numerator of the measure progress.
        /// </summary>
        private int completeIndex;
        
        private Stopwatch sw;

        /// <summary>
        /// Length of the first measure, which serves as the count-in; it is added to note positions
        /// to convert them to track time.
        /// </summary>
        private float countDownTime;

        #endregion
        public RhythmTrainerSightReadingSkill(RhythmTrainerSkillData data) : base(data)
        {
        }

        public override void OnScoreSwitch(HMScoreSwitchEvent data)
        {
            base.OnScoreSwitch(data);
            BeginMeasure(curIndex, true);
        }
        
        private void OnUpdate()
        {
            if (!begin)
            {
                return;
            }
            // Adds the count-in length and subtracts 0.2 s from the timer seconds before comparing
            // with the track time.
            var time = HMTimer.Instance.ElapsedSeconds + countDownTime-0.2f;
            var musicTime = scoreData.ScoreMusic.GetTime();
            off = (time - musicTime);
            Log.Error($"{time}=={musicTime}=={off}");
        }
        
        
        protected override async void BeginMeasure(int index, bool isFirstMeasure)
        {
            base.BeginMeasure(index, isFirstMeasure);
            // The measure's first note supplies the time signature and the measure duration, so
            // curMeasureNotes must not be empty.
            HMNoteInfo noteInfo = curMeasureNotes[0];
            ShowTimeSignature(noteInfo);
            if (isFirstMeasure)
            {
                countDownTime = noteInfo.GetMeasureTime();
                // Shows the current measure and the next two, passing i as the display slot.
                for (int i = 0; i <= 2; i++)
                {
                    List<HMNoteInfo> noteInfos = GetMeasureNoteList(curIndex + i);
                    ShowMultiNotes(noteInfos, i);
                }
                
                OpenMetronome(noteInfo);
                if (scoreData.ScoreMusic != null)
                {
                    scoreData.ScoreMusic.Play();
                }
                // Times the count-in await so the rest of the count-in measure can be waited out
                // afterwards.
                sw = new Stopwatch();
                sw.Start();
                await OpenCountDown(noteInfo);
                StartEvaluator(curMeasureNotes,0);
                sw.Stop();
                // Time left of the count-in measure after the count-in await, in milliseconds.
                // With a 2.0 s measure and 1.35 s already elapsed, remainingMs = (2.0 - 1.35) * 1000 = 650,
                // so the delay covers the remaining 650 ms.
                var remainingMs = (noteInfo.GetMeasureTime() -(float)sw.ElapsedMilliseconds/1000f) * 1000;
                if (remainingMs > 0)
                {
                    await Task.Delay((int)remainingMs);
                }

                // Seeks the track to the start of the first measure's notes, just after the
                // count-in.
                SetTime(countDownTime);
                spawner.StartSpawn(curMeasureNotes, null);
                SetTouchStatus(true);
                OpenMetronome(noteInfo);
            }
            else
            {
                StartEvaluator(curMeasureNotes,0f);
                // Later measures seek the track to their first note's position, shifted by the
                // count-in.
                SetTime(countDownTime+noteInfo.NotePosition);
                spawner.StartSpawn(curMeasureNotes, null);
                SetTouchStatus(true);
                OpenMetronome(noteInfo);

            }
            UpdateBeatProgress(noteInfo);
            // On the first measure this runs only after the count-in and delay awaits, so drift
            // logging starts only once notes are playing.
            begin = true;
        }

        public override void OnTickReach(HMTickReachEvent data)
        {
            SetBeatProgressSlider(data);
            if (scoreData.ScoreMusic != null)
            {
                scoreData.ScoreMusic.Resume();
            }
        }

        public override void OnEvaluation(HMOnEvaluationEvent data)
        {
            // A long-press press goes to the long-press handler, and a press-up goes through base
            // evaluation and ends the long press.
            if (IsNeedLongPress(data))
            {
                OnSingleHandLongPressDown(data);
            }
            else if (GetPressType(data) == PressTypeEnum.PressUp)
            {
                base.OnEvaluation(data);
                OnSingleHandLongPressUp();
                if (data.Result == HMEvaluationResult.MISS)
                {
                    ShowPoint(data);
                }
            }

            // This is separate from the branch above, so every non-press-up event, including a
            // long-press down, is also evaluated, sounded and scored.
            if (GetPressType(data) != PressTypeEnum.PressUp)
            {
                base.OnEvaluation(data);
                PlayTapAudio(data);
                ShowPoint(data);
            }
        }

        public override async void OnNoteReach(HMNoteReachEvent data)
        {
            
            base.OnNoteReach(data);
            PlayNoteElementsAnim(data.NoteInfo);
            // Seeks the track to each reached note so timing drift doesn't build up across the
            // measure.
            SetTime(countDownTime+data.NoteInfo.NotePosition);
            if (data.NoteInfo.GetIsMeasureLastNote)
            {
                // Subtracts the 0.12 s that is awaited next. A further 0.18 s is taken off for the
                // row move.
                var noteElementDuration = data.NoteInfo.NoteDurationTime  -0.12f;
                // Gives evaluation 0.12 s before an unplayed or missed non-rest note is marked as
                // missing.
                await Awaiters.Seconds(0.12f);
                if (!data.NoteInfo.Note.IsRest)
                {
                    if (data.NoteInfo.Result == HMEvaluationResult.NONE ||
                        data.NoteInfo.Result == HMEvaluationResult.MISS)
                    {
                        ShowMissingPoint(data.NoteInfo);
                    }
                }
                SetTouchStatus(false);
                VerticalGameStartMoveRow(noteElementDuration-0.18f);
            }
            else
            {
                if (!data.NoteInfo.Note.IsRest)
                {
                    await Awaiters.Seconds(0.12f);
                    if (data.NoteInfo.Result == HMEvaluationResult.NONE || data.NoteInfo.Result == HMEvaluationResult.MISS)
                    {
                        ShowMissingPoint(data.NoteInfo);
                    }
                }
            }
        }

        public override async void OnMeasureEnd(HMMeasureEndEvent data)
        {
            // Taken before curIndex is incremented. The music pauses between measures and
            // OnTickReach resumes it.
            var last = IsLastMeasure();
            if (!last)
            {
                if(scoreData.ScoreMusic!=null)
                    scoreData.ScoreMusic.Pause();
            }
            base.OnMeasureEnd(data);
            
            
            var lastNote = curMeasureNotes[curMeasureNotes.Count - 1];
            // End of the measure in track time, e.g. countDownTime 2.0, last note at 1.5 lasting
            // 0.5 gives 4.0.
            var time = countDownTime+lastNote.NotePosition+lastNote.NoteDurationTime;
            SetTime(time);

            curIndex++;
            if (IsPassTheMeasure(curMeasureNotes))
            {
                completeIndex++;
            }
            // Float division, so a maxMeasureCount of zero gives infinity or NaN rather than an
            // exception.
            SetMeasureProgress((float) completeIndex / maxMeasureCount);
            if (!last)
            {
                BeginMeasure(curIndex,false);
            }
            else
            {
                // Waits out the rest of the track before final settlement. Without music the game
                // ends at once.
                if(scoreData.ScoreMusic!=null)
                    await Awaiters.Seconds(scoreData.ScoreMusic.GetClipLength()-scoreData.ScoreMusic.GetTime());
                rhythmTrainerSettlementType = RhythmTrainerSettlementViewEnum.FinalSettlement;
                OnGameEnd();

            }
        }

        protected override  void SetMeasureProgress(float progress)
        {
            base.SetMeasureProgress(progress);
        }

        /// <summary>
        /// Pausing and resuming only affect the track and do nothing when there is no music.
        /// </summary>
        public override void OnGamePause()
        {
            if (scoreData.ScoreMusic == null)
            {
                return;
            }
            scoreData.ScoreMusic.Pause();
        }

        public override void OnGameResume()
        {
            if (scoreData.ScoreMusic == null)
            {
                return;
            }
            scoreData.ScoreMusic.Resume();
        }

        /// <summary>
        /// Seeks the track in seconds and does nothing when the score has no music.
        /// </summary>
        void SetTime(float time)
        {
            if (scoreData.ScoreMusic == null)
            {
                return;
            }
            scoreData.ScoreMusic.SetTime(time);
        }
    }
}
