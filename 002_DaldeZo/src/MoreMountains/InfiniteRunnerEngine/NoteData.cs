/*
 * Plain data for one note of a score: its timing, note type, measure and note position, rest and
 * creation flags, and a debug tip that NoteMove appends to.
 */
using System;
using System.Collections.Generic;
using MusicXml.Domain;

namespace MoreMountains.InfiniteRunnerEngine
{
    public class NoteData
    {
        public float duration; //倒数第二个音的时间
        public float realReachedTime; //实际按下的时间
        public List<Action> actions; //和弦 多个音 多个点击
        public Note.NoteType type;
        public float time;
        public float occupy;

        public string tip;

        public int measureIndex; //小节
        public int noteIndex; //音符
        public bool isRest;
    
        public bool isCreate;
        /// <summary>
        /// NoteMove.Init divides the travel distance by this value, so it acts as the note's travel
        /// time in seconds.
        /// </summary>
        public float currentTime;
    }
}
