/*
 * Builds new note lists from a template score. One overload repeats the measures of a given
 * creation across the template's measure count; the other turns a list of rhythm cells into notes,
 * one cell per beat. Both link each new HMNoteInfo to the one before it, number the output
 * measures from 0 and flag the final note as IsLastNote. A null or empty template returns null.
 */
using System.Collections.Generic;
using MusicXml.Domain;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class HMScoreCreator
    {
        public List<HMNoteInfo> Create(List<HMNoteInfo> templateScore, List<HMNoteInfo> creationScore)
        {
            if (templateScore == null || templateScore.Count == 0 ||
                creationScore == null)
            {
                return null;
            }

            List<HMNoteInfo> result = new List<HMNoteInfo>();

            // The count is the last note's MeasureIndex + 1, which assumes the notes are ordered
            // by measure; the creation's count starts at its first measure.
            int templateMeasureCount = getMeasureCount(templateScore);
            int creationMeasureCount = getMeasureCount(creationScore) - creationScore[0].MeasureIndex;
            int creationStartMeasure = creationScore[0].MeasureIndex;

            HMNoteInfo preNote = null;
            for (int i = 0; i < templateMeasureCount; i++)
            {
                // The % binds before the +, so the creation's measures are cycled. Example: a
                // template of 5 measures and creation measures 2 and 3 give targets 2, 3, 2, 3, 2.
                int targetMeasure = creationStartMeasure + i % creationMeasureCount;

                for (int j = 0; j < creationScore.Count; j++)
                {
                    // Notes are copied in list order, and the scan stops at the first note past
                    // the target measure, which relies on ascending MeasureIndex.
                    if (targetMeasure == creationScore[j].MeasureIndex)
                    {
                        HMNoteInfo source = creationScore[j];

                        // Each copy takes template measure number i, keeps the source's Note,
                        // NoteIndex and attributes, and links to the previous copy.
                        HMNoteInfo targetNote = new HMNoteInfo(source.Note, i, source.NoteIndex, source.MeasureAttributes, preNote);
                        result.Add(targetNote);
                        preNote = targetNote;
                    }
                    else if (targetMeasure < creationScore[j].MeasureIndex)
                    {
                        break;
                    }
                }
            }

            result[result.Count - 1].IsLastNote = true;

            return result;
        }

        /// <summary>
        /// 根据节奏类型创建乐谱.
        /// </summary>
        public List<HMNoteInfo> Create(List<HMNoteInfo> templateScore, List<CellType> cells)
        {
            if (templateScore == null || templateScore.Count == 0 ||
                cells == null || cells.Count == 0)
            {
                return null;
            }

            return CreateNoteInfos(templateScore, cells);
        }

        /// <summary>
        /// 根据节奏类型创建节奏数据.
        /// </summary>
        /// <param name="templateScore">乐谱.</param>
        /// <param name="cells">节奏类型.</param>
        /// <returns></returns>
        private List<HMNoteInfo> CreateNoteInfos(List<HMNoteInfo> templateScore, List<CellType> cells)
        {
            List<HMNoteInfo> result = new List<HMNoteInfo>();

            int beats = templateScore[0].MeasureAttributes.beats;
            HMNoteInfo preNote = null;
            for (int i = 0; i < cells.Count; i++)
            {
                // Each cell fills one beat. Example: with 4 beats, cells 0 to 3 go to measure 0
                // and cell 5 goes to measure 1.
                int measureIndex = i / beats; // 计算小节索引
                // A Titi cell yields two notes, so the result can be longer than the cell list.
                List<Note> notes = CreateNote(cells[i], templateScore[0].MeasureAttributes);
                for (int j = 0; j < notes.Count; j++)
                {
                    // NoteIndex counts up across the whole result rather than per measure, and
                    // every note carries forward the template's first measure attributes through
                    // preNote.
                    int noteIndex = preNote == null ? 0 : preNote.NoteIndex + 1;
                    HMMeasureAttributes measureAttributes = preNote == null ? templateScore[0].MeasureAttributes : preNote.MeasureAttributes;
                    HMNoteInfo noteInfo = new HMNoteInfo(notes[j], measureIndex, noteIndex, measureAttributes, preNote);
                    result.Add(noteInfo);
                    preNote = noteInfo;
                }
            }

            result[result.Count - 1].IsLastNote = true;
            return result;
        }

        /// <summary>
        /// 创建音符或休止符.
        /// </summary>
        /// <param name="cell">节奏类型.</param>
        /// <param name="measureAttributes">小节属性.</param>
        /// <returns></returns>
        private List<Note> CreateNote(CellType cell, HMMeasureAttributes measureAttributes)
        {
            List<Note> notes = new List<Note>();
            switch (cell)
            {
                case CellType.None:
                    Note rest = new Note();
                    rest.IsRest = true;
                    // The None rest lasts one beat of the time signature, computed as division * 4
                    // / beatType. With division 4, it lasts 4 for beatType 4 and 2 for beatType 8.
                    rest.Type = measureAttributes.beatType == 4 ? Note.NoteType.quarter : Note.NoteType.eighth;
                    rest.Duration = measureAttributes.division * 4 / measureAttributes.beatType;
                    notes.Add(rest);
                    break;
                case CellType.Ta:
                    Note ta = new Note();
                    ta.Type = Note.NoteType.quarter;
                    // Durations are in division units, so Ta lasts exactly division and each Titi
                    // eighth lasts half of it.
                    ta.Duration = measureAttributes.division;
                    notes.Add(ta);
                    break;
                case CellType.Titi:
                    Note ti1 = new Note();
                    ti1.Type = Note.NoteType.eighth;
                    ti1.Beam = Note.BeamType.Begin;
                    ti1.Duration = measureAttributes.division / 2;
                    notes.Add(ti1);

                    Note ti2 = new Note();
                    ti2.Type = Note.NoteType.eighth;
                    ti2.Beam = Note.BeamType.End;
                    ti2.Duration = measureAttributes.division / 2;
                    notes.Add(ti2);
                    break;
                case CellType.QuarterRest:
                    Note r = new Note();
                    r.IsRest = true;
                    r.Type = Note.NoteType.quarter;
                    r.Duration = measureAttributes.division;
                    notes.Add(r);
                    break;
            }
            return notes;
        }

        private int getMeasureCount(List<HMNoteInfo> noteInfos)
        {
            return noteInfos[noteInfos.Count - 1].MeasureIndex + 1;
        }

        /// <summary>
        /// 节奏类型.
        /// </summary>
        public enum CellType
        {
            None,
            Ta,
            Titi,
            QuarterRest
        }
    }
}
