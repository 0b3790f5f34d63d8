/*
 * Turns a list of notes into timed events for a rhythm game. Each frame it compares the shared
 * HMTimer's elapsed time with the note start times and with a tick grid built up front, then
 * triggers note-reach, note-end, measure-end and tick-reach events through HMEventManager.
 * StartSpawn must run first: it fixes the time origin, builds the ticks with InitTicks and resets
 * the indexes that Update then advances. The score music starts once its delay has passed. Pause,
 * resume, mute and stop act on the shared timer and the stored audio source, and pause and resume
 * also follow the game's pause events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MusicXml.Domain;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// 模仿音游的方式生成节奏谱.
    /// 该类会按时间顺序派发HMNoteInfo、HMTickInfo事件, 音符生成器监听HMNoteInfo事件, 生成节拍器监听HMTickInfo事件, 从而达到节拍和音符生成同步.
    /// </summary>
    public class HMRhythmSpawner : MonoBehaviour, HMEventListener<HMGamePauseEvent>, HMEventListener<HMGameResumeEvent> {
        /// <summary>
        /// 是否打印日志.
        /// </summary>
        [Space(10)]
        [Header("调试 - 打印日志")]
        public bool log;
        /// <summary>
        /// 谱面进行时间.
        /// </summary>
        [SerializeField]
        [Space(10)]
        [Header("调试信息 - 谱面进行时间")]
        protected float currentTime;
        /// <summary>
        /// 节奏数据.
        /// </summary>
        private List<HMNoteInfo> noteList;
        /// <summary>
        /// 音符索引.
        /// </summary>
        private int noteIndex;
        /// <summary>
        /// 节拍索引.
        /// </summary>
        private int tickIndex;
        /// <summary>
        /// 是否生成节奏谱.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// 是否生成完节奏谱.
        /// </summary>
        private bool isAllSpawned;
        /// <summary>
        /// 音符达到事件.
        /// </summary>
        private HMNoteReachEvent noteReachEvent;
        /// <summary>
        /// 音符结束事件.
        /// </summary>
        private HMNoteEndEvent noteEndEvent;
        /// <summary>
        /// 一小节的音符生成完毕事件.
        /// </summary>
        private HMMeasureEndEvent measureEndEvent;
        /// <summary>
        /// 节拍点达到事件.
        /// </summary>
        private HMTickReachEvent tickReachEvent;
        /// <summary>
        /// 乐谱音频.
        /// </summary>
        private TeltavikAudioSource scoreMusicSource;
        /// <summary>
        /// 播放乐谱音频的延时.
        /// </summary>
        private float scoreMusicDelayTime;
        /// <summary>
        /// 已播放乐谱音频.
        /// </summary>
        private bool scoreMusicPlayed;
        /// <summary>
        /// 下一个音符结束的时间.
        /// </summary>
        private float nextEndTime;
        /// <summary>
        /// 节拍点是否全部派发.
        /// </summary>
        private bool isAllTicked;
        /// <summary>
        /// 谱面播放进度时间偏移.
        /// </summary>
        private float timeOffset;
        /// <summary>
        /// 乐器索引.
        /// </summary>
        private int part;

        /// <summary>
        /// 开始生成符点.
        /// </summary>
        /// <param name="noteInfos">节奏数据.</param>
        /// <param name="scoreMusic">乐谱音频.</param>
        /// <param name="delayTime">播放乐谱音频的延时(单位：秒).</param>
        /// <param name="resetMusic">重置乐谱音频 默认不重置（在乐器已经处于播放状态的情况下切换切换节奏需要再播放时需要置重置乐谱音频为ture）</param>
        public void StartSpawn(List<HMNoteInfo> noteInfos, TeltavikAudioSource scoreMusic, float delayTime = 0, bool resetMusic = false)
        {
            // A null or empty list returns before any state changes, so a spawn already in
            // progress keeps running unchanged.
            if(noteInfos == null || noteInfos.Count == 0) {
                return;
            }
            // The music settings are replaced only for a different source or when resetMusic is
            // set. Otherwise scoreMusicPlayed keeps its value, so music that already started is
            // not played again and the new delayTime does not apply to the music.
            if(scoreMusicSource != scoreMusic || resetMusic) {
                scoreMusicPlayed = false;
                scoreMusicDelayTime = delayTime;
                scoreMusicSource = scoreMusic;
            }
            noteList = noteInfos;
            isActive = true;
            // When the shared timer is stopped, it is restarted from zero and notes count from
            // that moment. When it is already running, the origin moves to now plus delayTime, so
            // the first note waits delayTime seconds. Example: elapsed 12.0 s and delayTime 2 give
            // timeOffset 14, and currentTime reaches 0 at elapsed 14.0.
            if(!Singleton<HMTimer>.Instance.IsRunning) {
                Singleton<HMTimer>.Instance.Reset();
                Singleton<HMTimer>.Instance.Start();
                timeOffset = 0;
            }
            else {
                timeOffset = Singleton<HMTimer>.Instance.ElapsedSeconds + delayTime;
            }
            // The return value is dropped; this class measures progress from ElapsedSeconds, not
            // from DeltaTime.
            Singleton<HMTimer>.Instance.DeltaTime(this);
            isAllSpawned = false;
            isAllTicked = false;
            currentTime = 0;
            // Clearing the held note keeps Update from sending an end event for a note of the
            // previous list.
            noteReachEvent.NoteInfo = null;
            nextEndTime = 0;
            noteIndex = 0;
            tickIndex = 0;
            // Every tick event carries the part index of the first note.
            part = noteList[0].Part.PartIndex;
            // Ticks are rebuilt from noteList, so noteList must be assigned before this call.
            InitTicks();
            // Running Update once now dispatches whatever is due at the current time without
            // waiting for the next frame, provided the game is in progress.
            Update();
        }
        /// <summary>
        /// Pause and resume game events are handled only while the component is enabled.
        /// </summary>
        protected virtual void OnEnable() {
            EventRegister.HMEventStartListening<HMGamePauseEvent>(this);
            EventRegister.HMEventStartListening<HMGameResumeEvent>(this);
        }
        protected virtual void OnDisable() {
            EventRegister.HMEventStopListening<HMGamePauseEvent>(this);
            EventRegister.HMEventStopListening<HMGameResumeEvent>(this);
        }

        public  void OnHMEvent(HMGamePauseEvent eventType)
        {
            PauseSpawn();
        }

        public void OnHMEvent(HMGameResumeEvent eventType)
        {
            ResumeSpawn();
        }

        /// <summary>
        /// 停止生成.
        /// </summary>
        public void StopSpawn() {
            // Only isActive is cleared; the timer keeps running and the indexes stay, so a new
            // StartSpawn is needed to continue.
            isActive = false;
            if(scoreMusicSource != null) {
                scoreMusicSource.Stop();
            }
        }

        /// <summary>
        /// 暂停生成.
        /// </summary>
        public void PauseSpawn() {
            // The timer is shared through the singleton, so stopping it affects every component
            // that checks IsRunning. Update here returns early until ResumeSpawn starts it again.
            Singleton<HMTimer>.Instance.Stop();
            if(scoreMusicSource != null) {
                scoreMusicSource.Pause();
            }
        }

        /// <summary>
        /// 继续生成.
        /// </summary>
        public void ResumeSpawn() {
            if(scoreMusicSource != null) {
                scoreMusicSource.Resume();
            }
            Singleton<HMTimer>.Instance.Start();
        }
        
        /// <summary>
        /// 静音.
        /// </summary>
        public void Mute() {
            // Only the score music is muted; tick and note events keep firing.
            if(scoreMusicSource != null) {
                scoreMusicSource.mute = true;
            }
        }

        /// <summary>
        /// 取消静音.
        /// </summary>
        public void UnMute() {
            if(scoreMusicSource != null) {
                scoreMusicSource.mute = false;
            }
        }

        /// <summary>
        /// Each frame handles at most one new note and one tick, so when several are due at once
        /// they go out on successive frames.
        /// </summary>
        private void Update()
        {
            // Nothing advances unless the game manager reports a game in progress, even while the
            // timer runs.
            if(Singleton<HMGameManager>.Instance.Status != HMGameManager.GameStatus.GameInProgress) {
                return;
            }
            if(!Singleton<HMTimer>.Instance.IsRunning) {
                return;
            }
            if(isActive) {
                // currentTime is recomputed from the timer each frame rather than summed, so it
                // cannot drift from ElapsedSeconds. It is negative during a start delay.
                currentTime = Singleton<HMTimer>.Instance.ElapsedSeconds - timeOffset;
                // The music starts once currentTime reaches scoreMusicDelayTime; the flag limits
                // it to one Play per start.
                if(scoreMusicDelayTime <= currentTime && !scoreMusicPlayed) {
                    OnPlayScoreMusic();
                }
                // The held note ends before the next one is spawned, so a note that ends where the
                // next begins still sends its end events.
                if(noteReachEvent.NoteInfo != null && nextEndTime <= currentTime) {
                    OnEndNote();
                }
                // Notes are spawned before ticks so that OnTick sees the note and the nextEndTime
                // that this frame may have just set.
                if(!isAllSpawned) {
                    OnSpawnNote();
                }
                if(!isAllTicked) {
                    OnTick();
                }
            }
        }

        /// <summary>
        /// 派发节拍点事件.
        /// </summary>
        private void OnTick()
        {
            // ticks[tickIndex] is the next tick not yet sent; it fires once currentTime passes its
            // position.
            HMTickInfo tickInfo = ticks[tickIndex];
            if (tickInfo.TickPosition <= currentTime) {
                int division = tickInfo.Division;
                tickReachEvent.TickPosition = tickInfo.TickPosition;
                tickReachEvent.Part = part;
                tickReachEvent.BeatIndex = tickInfo.BeatIndex;
                tickReachEvent.TickIndex = tickInfo.TickIndex;
                tickReachEvent.TickCount = ticks.Count;
                tickReachEvent.TickIndexInBeat = tickInfo.TickIndexInBeat;
                // A tick on which a note starts, as marked by InitTicks, is stressed; the others
                // are light.
                if(tickInfo.noteInfo == null) {
                    tickReachEvent.VolumeType = RhythmVolumeTypeEnum.Light;
                } else {
                    tickReachEvent.VolumeType = RhythmVolumeTypeEnum.Stress;
                }
                
                // 是否为音符休止.
                if(noteReachEvent.NoteInfo != null && noteReachEvent.NoteInfo.Note.IsRest && tickInfo.TickPosition < nextEndTime) {
                    // While a rest is held, every tick before its end is silenced in both volume
                    // and voice.
                    tickReachEvent.VolumeType = RhythmVolumeTypeEnum.None;
                    tickReachEvent.VoiceType = RhythmVoiceTypeEnum.None;
                }
                //拍号
                else if(tickInfo.TickIndexInBeat == 0) {
                    // On-beat ticks get a count from the beat index; only beat indexes 0 to 5 set
                    // a count here.
                    if(tickInfo.BeatIndex == 0) {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.One;
                    }
                    else if(tickInfo.BeatIndex == 1) {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.Two;
                    }
                    else if(tickInfo.BeatIndex == 2) {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.Three;
                    }
                    else if(tickInfo.BeatIndex == 3) {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.Four;
                    }
                    else if(tickInfo.BeatIndex == 4) {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.Five;
                    }
                    else if(tickInfo.BeatIndex == 5) {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.Six;
                    }
                }
                //一拍分二等分
                else if(division == 2) {
                    // With two ticks per beat the only off-beat tick is index 1, sounded as And.
                    tickReachEvent.VoiceType = RhythmVoiceTypeEnum.And;
                }
                //一拍分三等分(三连音)
                else if(division == 3) {
                    // Only divisions 2, 3 and 4 assign an off-beat voice; any other division
                    // leaves VoiceType as the previous tick set it.
                    if(tickInfo.TickIndexInBeat == 1) {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.Trip;
                    }
                    else if(tickInfo.TickIndexInBeat == 2) {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.let;
                    }
                }
                //一拍分四等分
                else if(division == 4) {
                    if(tickInfo.TickIndexInBeat == 1) {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.e;
                    }
                    else if(tickInfo.TickIndexInBeat == 2)
                    {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.an;
                    }
                    else if(tickInfo.TickIndexInBeat == 3)
                    {
                        tickReachEvent.VoiceType = RhythmVoiceTypeEnum.d;
                    }
                }
                // The same event field is reused for every tick, so any field not set above keeps
                // its earlier value.
                HMEventManager.TriggerEvent(tickReachEvent);
                tickIndex++;
                // After the last tick, isAllTicked stops further OnTick calls, which also keeps
                // ticks[tickIndex] in range.
                if(tickIndex == ticks.Count) {
                    isAllTicked = true;
                }
            }
        }

        /// <summary>
        /// 派发音符结束时间.
        /// </summary>
        private void OnEndNote()
        {
            // The held note is cleared before the event is triggered, so Update does not end it a
            // second time.
            HMNoteInfo endedNote = noteReachEvent.NoteInfo;
            noteReachEvent.NoteInfo = null;
            noteEndEvent.NoteInfo = endedNote;
            HMEventManager.TriggerEvent(noteEndEvent);
            // 每小节最后一个音符结束时派发一次小节音符结束事件.
            if(endedNote.Next == null || (endedNote.Next != null && endedNote.MeasureIndex != endedNote.Next.MeasureIndex)) {
                // Measure end fires when the next note is missing or lies in another measure. It
                // passes the whole note list, not only the finished measure.
                measureEndEvent.NoteList = noteList;
                HMEventManager.TriggerEvent(measureEndEvent);
            }
        }

        /// <summary>
        /// 播放乐谱.
        /// </summary>
        private void OnPlayScoreMusic() {
            if(scoreMusicSource != null) {
                scoreMusicSource.Play();
            }
            // The flag is set even without a source, so a null source is not retried every frame.
            scoreMusicPlayed = true;
            Log(string.Format("playScoreMusic: currentTime={0}", currentTime));
        }

        /// <summary>
        /// 派发达到的音符.
        /// </summary>
        private void OnSpawnNote() {
            // Positions are taken relative to the first note, so a list cut from the middle of a
            // score still starts at currentTime 0. Example: a first note at 8.0 s and this note at
            // 9.5 s make this note due at 1.5.
            HMNoteInfo noteInfo = noteList[noteIndex];
            float relativePosition = noteInfo.NotePosition - noteList[0].NotePosition;
            if(currentTime >= relativePosition) {
                noteReachEvent.NoteInfo = noteInfo;
                // The evaluator gets a measure start only for the first note of the list, using
                // that note's part.
                if(noteIndex == 0) {
                    Singleton<HMRhythmEvaluator>.Instance.SetMeasureStartTime(noteInfo.Part.PartIndex);
                }
                HMEventManager.TriggerEvent(noteReachEvent);
                // Update ends this note once currentTime reaches its start plus its duration; for
                // example, a start of 1.5 and a duration of 0.5 end it at 2.0.
                nextEndTime = (relativePosition + noteInfo.NoteDurationTime);
                noteIndex++;
                if(noteIndex == noteList.Count) {
                    isAllSpawned = true;
                }
                // This broadcast is sent whether or not log is set, and reports progress in
                // measures as currentTime divided by this note's GetMeasureTime.
                Singleton<EventCenter>.Instance.Broadcast<string>(EventCenter.EventType.OnLogReceive, string.Format("spawnNote: currentTime={0}", currentTime / noteInfo.GetMeasureTime()));
            }
        }

        /// <summary>
        /// 打印日志.
        /// </summary>
        /// <param name="l">日志.</param>
        private void Log(string l) {
            if(log) {
                DaldeZo.VelsaTec.Logs.Log.Print(l);
            }
        }

        /// <summary>
        /// 节拍点列表.
        /// </summary>
        private List<HMTickInfo> ticks = new List<HMTickInfo>();

        /// <summary>
        /// 生成节拍点.
        /// </summary>
        private void InitTicks() {
            // Notes are grouped into measures, each closed by a note with GetIsMeasureLastNote.
            // Notes after the last such note get no ticks.
            ticks.Clear();
            List<HMNoteInfo> measureNotes = new List<HMNoteInfo>();
            for (int i = 0; i < noteList.Count; i++) {
                HMNoteInfo item = noteList[i];
                measureNotes.Add(item);
                if (item.GetIsMeasureLastNote) {
                    InitTicks(measureNotes);
                    measureNotes.Clear();
                }
            }
        }

        /// <summary>
        /// 生成节拍点.
        /// </summary>
        private void InitTicks(List<HMNoteInfo> measureNotes) {
            // The beat count, the tick length and the division all come from the measure's first
            // note.
            int beats = measureNotes[0].MeasureAttributes.beats;

            float nextTickPosition = 0;
            // Ticks continue from the end of the previous tick, so the grid starts at 0 and runs
            // on without gaps across measures.
            if (ticks.Count > 0) {
                HMTickInfo lastTick = ticks[ticks.Count - 1];
                nextTickPosition = lastTick.TickPosition + lastTick.TickDuration;
            }

            int division = GetDivision(measureNotes);
            
            // 创建节拍点
            for (int i = 0; i < beats; i++) {
                for (int j = 0; j < division; j++) {
                    HMTickInfo tickInfo = new HMTickInfo();
                    ticks.Add(tickInfo);
                    tickInfo.TickPosition = nextTickPosition;
                    // Example: a beat unit lasting 0.5 s with division 2 gives 0.25 s ticks, and 4
                    // beats give 8 ticks spanning 2 s.
                    float tickDuration = measureNotes[0].GetBeatUnitDurationTime() / division;

                    // 1小节中的节拍点时长必然等于小节的时长(都计算为毫秒后再和小节毫秒时长对比，必然相等).
                    tickInfo.TickDuration = tickDuration;
                    nextTickPosition += tickDuration;
                    tickInfo.BeatIndex = i;
                    tickInfo.TickIndexInBeat = j;
                    tickInfo.TickIndex = ticks.Count - 1;
                    tickInfo.Division = division;
                }
            }

            // Matching starts at this measure's first tick. Each note's position relative to the
            // list's first note is compared with tick positions within 0.0001. The index never
            // goes back, so notes must be in time order, and a note off the grid pushes it past
            // the end, leaving the later notes of the measure unmarked.
            int tickIndex = ticks.Count - beats * division;
            for (int noteIndex = 0; noteIndex < measureNotes.Count; noteIndex++) {
                while (tickIndex < ticks.Count && Math.Abs(measureNotes[noteIndex].NotePosition - noteList[0].NotePosition - ticks[tickIndex].TickPosition) > 0.0001d) {
                    tickIndex++;
                }
                if(tickIndex < ticks.Count) {
                    ticks[tickIndex].noteInfo = measureNotes[noteIndex];
                }
            }
        }

        /// <summary>
        /// 节拍点如何等分.
        /// division为1, 只生成节拍点.
        /// division为2, 每拍等分为2, 那么节拍点之间生成1个"和"的点.
        /// division为3, 每拍等分为3, 那么节拍点之间生成2个三连音的点.
        /// division为4, 每拍等分为4, 那么节拍点之间生成3个点.
        /// division为6, 每拍等分为6, 那么节拍点之间生成5个点.
        /// </summary>
        /// <returns></returns>
        private int GetDivision(List<HMNoteInfo> measureNotes) {
            // Returns the actualNotes of the first tuplet found in the measure. Otherwise it
            // returns the largest GetNoteTypeInt value in the measure divided by beatType, with a
            // minimum of 1.
            HMNoteInfo item = measureNotes[0];
            int beatType = item.MeasureAttributes.beatType;
            int maxNoteType = item.GetNoteTypeInt();
            // The walk follows Next from the measure's first note and stops after the note marked
            // as the measure's last.
            while (item != null) {
                if(item.Note.TimeModification != null) {
                    // 小节内存在节奏连音,则直接返回actualNotes, 类似三连音actualNotes则为3.
                    return item.Note.TimeModification.actualNotes;
                }
                if(item.GetNoteTypeInt() > maxNoteType) {
                    maxNoteType = item.GetNoteTypeInt();
                }
                if (item.GetIsMeasureLastNote) {
                    break;
                }
                item = item.Next;
            }

            // 小节内不存在节奏连音: 用小节内最短音符类型除以拍子单位, 得到每拍的等分数.
            int division = maxNoteType / beatType;
            if (division <= 1) {
                return 1;
            }

            // 大于1时, 拍子间生成更短的节拍点.
            return division;
        }
    }
}
