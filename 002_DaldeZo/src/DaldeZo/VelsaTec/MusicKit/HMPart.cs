/*
 * Turns one MusicXML part into a flat list of HMNoteInfo objects, expanding repeated measures into
 * copies and handing each new note the one before it. Parts form a doubly linked chain set up by
 * HMScore. Only the first part derives measure attributes from its own measures; later parts take
 * them by measure index from the previous part, so parts must be parsed in order. After parsing,
 * the last note is flagged and the notes before the first countdown note are marked as prelude.
 */
using System.Collections.Generic;
using MusicXml;
using MusicXml.Domain;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class HMPart
    {
        public HMScore Score;
        public HMPart Next;
        public HMPart Prev;
        /// <summary>
        /// Zero marks the part that computes measure attributes itself; any other value makes
        /// ParsePart read Prev's list.
        /// </summary>
        public int PartIndex = 0;
        // 从 part 解析出来的 NoteInfo 数组
        private List<HMNoteInfo> noteList = new List<HMNoteInfo>();
        public List<HMNoteInfo> NoteList => noteList;
        /// <summary>
        /// One entry per source measure, not per repeated copy, so the next part can look
        /// attributes up by source measure index.
        /// </summary>
        private List<HMMeasureAttributes> measureAttributes = new List<HMMeasureAttributes>();
        /// <summary>
        /// 对 Part 进行解析，返回音符组
        /// </summary>
        /// <param name="part"></param>
        public void ParsePart(Part part)
        {
            HMMeasureAttributes measureInfo = null;
            HMNoteInfo prev = null;
            int measureCount = part.Measures.Count;
            int expandedMeasureIndex = 0;
            for (int measureIndex = 0; measureIndex < measureCount; measureIndex++)
            {
                var measure = part.Measures[measureIndex];
                if (PartIndex == 0)
                {
                    // A null result keeps the previous measure's attributes, so attributes carry
                    // forward until a measure changes them.
                    HMMeasureAttributes curAttr = HMMeasureAttributes.GetMeasureAttributes(measure, measureInfo);
                    if (curAttr != null)
                    {
                        measureInfo = curAttr;
                    }
                }
                else
                {
                    measureInfo = Prev.measureAttributes[measureIndex];
                }
                measureAttributes.Add(measureInfo);
                int count = measure.MeasureElements.Count;
                int repeatCount = GetRepeatCount(measure);
                // Each repeat walks the same elements again, creating fresh HMNoteInfo objects
                // under a new expanded measure index.
                for (int re = 0; re < repeatCount; re++)
                {
                    int noteIndexInMeasure = 0;
                    for (int i = 0; i < count; i++)
                    {
                        var e = measure.MeasureElements[i];
                        if (e.Type != MeasureElementType.Note)
                        {
                            continue;
                        }
                        // expandedMeasureIndex counts measures including repeats and goes in as the measure
                        // index; noteIndexInMeasure is the note's place in that copy. A measure
                        // repeated twice gives indices 0 and 1; the next measure gets 2.
                        prev = this.ParseNote(measureInfo, e, expandedMeasureIndex, noteIndexInMeasure, prev);
                        prev.Part = this;
                        noteIndexInMeasure++;
                    }
                    expandedMeasureIndex++;
                }
            }

            // Flags the final note created, after all repeats.
            if (prev != null)
            {
                prev.IsLastNote = true;
            }

            HandlePrelude();
        }

        /// <summary>
        /// Only the first note element is inspected: its acts are searched for the repeat key and
        /// the value is parsed as the count, and a value that is not an integer makes int.Parse
        /// throw. With no acts or no matching key the measure plays once.
        /// </summary>
        private int GetRepeatCount(Measure measure)
        {
            for (int i = 0; i < measure.MeasureElements.Count; i++)
            {
                var e = measure.MeasureElements[i];
                if (e.Type != MeasureElementType.Note)
                {
                    continue;
                }
                Note note = e.Element as Note;
                if (note.NoteActs == null) break;
                for (int j = 0; j < note.NoteActs.Count; j++)
                {
                    if (note.NoteActs[j].ActKey == "重复小节")
                    {
                        return int.Parse(note.NoteActs[j].ActValue);
                    }
                }
                break;
            }
            return 1;
        }

        private HMNoteInfo ParseNote(HMMeasureAttributes measureInfo, MeasureElement e, int measureIndex, int noteIndex, HMNoteInfo prev)
        {
            Note note = e.Element as Note;
            if (note == null)
            {
                return null;
            }
            HMNoteInfo noteInfo = new HMNoteInfo(note, measureIndex, noteIndex, measureInfo, prev);
            this.noteList.Add(noteInfo);
            return noteInfo;
        }

        private void HandlePrelude()
        {
            // Finds the first note with a positive Countdown and walks back through Prev links,
            // marking every earlier note as prelude; the countdown note itself is not marked.
            var noteInfo = noteList.Find((noteInfo) =>
            {
                return noteInfo.Countdown > 0;
            });
            if (noteInfo != null)
            {
                for (var cur = noteInfo.Prev; cur != null; cur = cur.Prev)
                {
                    cur.SetPrelude();
                }
            }
        }
    }
}
