/*
 * Plays a score through an HMScoreSpawner. Play stores the note list and hands the spawner a lazy
 * sequence from GetNoteInfos, and each note-reach event plays the instrument sound for non-rest
 * notes. With loop set, the last note schedules DoPlay again after its duration. UpdateScore holds
 * a new list that the sequence swaps in during play at the next note whose BeamIndex is not 1,
 * continuing after the current position. GetScore converts the current list back into a
 * single-part Score.
 */
using System.Collections.Generic;
using UnityEngine;
using DaldeZo.VelsaTec.Audio;
using MusicXml.Domain;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// 乐谱播放器.
    /// </summary>
    public class HMScorePlayer : MonoBehaviour, HMEventListener<HMNoteReachEvent>, HMEventListener<HMGamePauseEvent>, HMEventListener<HMGameResumeEvent> {
        /// <summary>
        /// Play does nothing while this is null, and the other controls skip the spawner.
        /// </summary>
        public HMScoreSpawner spawner;
        /// <summary>
        /// Played for each non-rest note reached.
        /// </summary>
        public TeltavikAudioSource instrumentAudio;
        public bool loop;

        /// <summary>
        /// The current list, read by GetNoteInfos and GetScore; it is replaced by newNoteList
        /// during play.
        /// </summary>
        private List<HMNoteInfo> noteList;
        private TeltavikAudioSource scoreMusic;
        /// <summary>
        /// 更新后 新的节奏
        /// </summary>
        private List<HMNoteInfo> newNoteList;

        /// <summary>
        /// The last note yielded by GetNoteInfos; DoUpdateScore resumes the new list after its
        /// position.
        /// </summary>
        private HMNoteInfo curNoteInfo;

        /// <summary>
        /// Applied to the instrument after each Play, separately from the spawner's music mute.
        /// </summary>
        private bool isMute;

        public void Play(List<HMNoteInfo> noteList, TeltavikAudioSource scoreMusic) {
            if(spawner == null) {
                return;
            }
            this.noteList = noteList;
            this.scoreMusic = scoreMusic;
            DoPlay();
        }

        public void Stop() {
            // A replay the last note queued would start the play again.
            CancelInvoke("DoPlay");
            if (spawner != null)
            {
                spawner.StopSpawn();
            }
        }

        public void Pause() {
            if(spawner != null) {
                spawner.PauseSpawn();
            }
        }

        public void UnPause() {
            if(spawner != null) {
                spawner.ResumeSpawn();
            }
        }

        public void Mute() {
            // Mute silences both the instrument and the score music; BgmMute below touches only
            // the score music.
            isMute = true;
            if(spawner != null) {
                spawner.Mute();
            }
        }

        public void UnMute() {
            isMute = false;
            if(spawner != null) {
                spawner.UnMute();
            }
        }

        public void BgmMute()
        {
            if(spawner != null) {
                spawner.Mute();
            }
        }

        public void BgmUnMute()
        {
            if(spawner != null) {
                spawner.UnMute();
            }
        }

        public void UpdateScore(List<HMNoteInfo> newNoteList) {
            // Ignored before Play has set a list. The new list takes effect only when GetNoteInfos
            // next advances.
            if(noteList == null || newNoteList == null) {
                return;
            }
            this.newNoteList = newNoteList;
        }

        /// <summary>
        /// 获取当前乐谱
        /// </summary>
        /// <returns></returns>
        public Score GetScore()
        {
            // Reads the noteList set by Play. A new Measure starts whenever MeasureIndex changes,
            // and attributes are written whenever MeasureAttributes compares unequal to the
            // previous note's.
            Score score = new Score();
            score.Parts = new List<Part>();

            Part part = new Part();
            List<Measure> measures = new List<Measure>();
            part.Measures = measures;
            score.Parts.Add(part);

            HMNoteInfo preNote = null;
            Measure measure = null;
            foreach (HMNoteInfo noteInfo in noteList)
            {
                if (preNote == null || noteInfo.MeasureIndex != preNote.MeasureIndex)
                {
                    measure = new Measure();
                    measure.MeasureElements = new List<MeasureElement>();
                    measures.Add(measure);
                }
                if (preNote == null || noteInfo.MeasureAttributes != preNote.MeasureAttributes)
                {
                    measure.Attributes = new MeasureAttributes();
                    measure.Attributes.Divisions = noteInfo.MeasureAttributes.division;
                    measure.Attributes.Time = new MusicXml.Domain.Time();
                    measure.Attributes.Time.Beats = noteInfo.MeasureAttributes.beats;
                    measure.Attributes.Time.Mode = noteInfo.MeasureAttributes.beatType.ToString();
                    measure.BpmInfo = new BPMInfo();
                    measure.BpmInfo.bpm = noteInfo.MeasureAttributes.bpm;
                    // Only bpmUnit values 2, 4 and 8 are mapped; any other value leaves unit
                    // unset.
                    if (noteInfo.MeasureAttributes.bpmUnit == 2)
                    {
                        measure.BpmInfo.unit = "half";
                    }
                    else if (noteInfo.MeasureAttributes.bpmUnit == 4)
                    {
                        measure.BpmInfo.unit = "quarter";
                    }
                    else if (noteInfo.MeasureAttributes.bpmUnit == 8)
                    {
                        measure.BpmInfo.unit = "eighth";
                    }
                }
                MeasureElement measureElement = new MeasureElement();
                measureElement.Type = MeasureElementType.Note;
                measureElement.Element = noteInfo.Note;
                measure.MeasureElements.Add(measureElement);
                preNote = noteInfo;
            }
            return score;
        }

        private void DoPlay()
        {
            // The iterator is created here but runs step by step as the spawner advances it, so
            // list swaps from UpdateScore take effect during play.
            spawner.StartSpawn(GetNoteInfos(), scoreMusic);
        }

        protected virtual void OnEnable() {
            EventRegister.HMEventStartListening<HMNoteReachEvent>(this);
            EventRegister.HMEventStartListening<HMGamePauseEvent>(this);
            EventRegister.HMEventStartListening<HMGameResumeEvent>(this);
        }
        protected virtual void OnDisable() {
            EventRegister.HMEventStopListening<HMNoteReachEvent>(this);
            EventRegister.HMEventStopListening<HMGamePauseEvent>(this);
            EventRegister.HMEventStopListening<HMGameResumeEvent>(this);
        }

        public void OnHMEvent(HMNoteReachEvent eventType)
        {
            HMNoteInfo noteInfo = eventType.NoteInfo;

            //播放音符
            if (!noteInfo.Note.IsRest && instrumentAudio != null)
            {
                instrumentAudio.Play();
                instrumentAudio.mute = isMute;
            }

            //真循环播放节奏
            if (noteInfo.IsLastNote && loop)
            {
                // Invoke calls DoPlay by name after the last note's duration, so the next pass
                // begins when that note ends. Renaming DoPlay breaks both looping and the
                // CancelInvoke in Stop.
                Invoke("DoPlay", noteInfo.NoteDurationTime);
                //打断歌词行动画
                if(scoreMusic != null)
                    HMGameEvent.Trigger("BGMPlayComplete"); //scoreMusic可能是伴奏 不一定代表播放结束了
            }
        }

        public void OnHMEvent(HMGamePauseEvent eventType)
        {
            Pause();
        }

        public void OnHMEvent(HMGameResumeEvent eventType)
        {
            UnPause();
        }

        /// <summary>
        /// 乐谱迭代器 是否还存在下一小节音符
        /// </summary>
        /// <returns></returns>
        public IEnumerable<HMNoteInfo> GetNoteInfos()
        {
            int noteIndex = 0;
            // The condition rereads noteList on each step, so after a swap by DoUpdateScore the
            // loop continues in the new list.
            while (noteList != null && noteIndex < noteList.Count)
            {
                curNoteInfo = noteList[noteIndex++];

                //抵达一个节的结尾（删除歌词面板） 并且有的新数据(谱面需要的修改 修改歌词的状态)
                if (curNoteInfo.BeamIndex != 1 && newNoteList != null)
                {
                    // The current note is still yielded from the old list; the next index already
                    // points into the new one.
                    DoUpdateScore(out noteIndex);
                }

                yield return curNoteInfo;
            }
        }

        private void DoUpdateScore(out int noteIndex)
        {
            //在当前所处音符位置处 开始添加新的节奏
            int i = 0;
            // Finds the first new note strictly after the current note's position. Example: the
            // current note at 4.0 and new positions 3.5, 4.0 and 4.5 give index 2, so the next
            // note yielded is the one at 4.5.
            for (; i < newNoteList.Count; i++)
            {
                if (newNoteList[i].NotePosition > curNoteInfo.NotePosition)
                    break;
            }
            noteIndex = i;

            noteList = newNoteList;
            // Clearing the pending list limits each update to a single swap.
            newNoteList = null;
        }

    }
}
