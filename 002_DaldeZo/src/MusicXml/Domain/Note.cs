using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Note
    {
        /// <summary>
        /// The enum values are stored in serialized data (prefab dictionaries), so they must not change.
        /// None is a note without a type element, as in a whole-measure rest.
        /// </summary>
        public enum NoteType
        {
            None = 0,
            thirtysecond = 1,
            sixteenth = 2,
            eighth = 3,
            quarter = 4,
            half = 5,
            whole = 6,
        }

        public enum BeamType
        {
            None = 0,
            Begin,
            Continue,
            End,
        }

        /// <summary>
        /// An action attached to the note: ActKey is its name (such as "节奏型"), ActValue its argument or "".
        /// </summary>
        public class NoteAct
        {
            internal NoteAct()
            {
                ActKey = string.Empty;
                ActValue = string.Empty;
            }

            public string ActKey { get; internal set; }
            public string ActValue { get; internal set; }
        }

        /// <summary>
        /// Pitch, TimeModification and NoteActs stay null when the note has none.
        /// </summary>
        internal Note()
        {
            IsRest = false;
            Type = NoteType.None;
            Duration = 0;
            Beam = BeamType.None;
        }

        public bool IsRest { get; internal set; }
        public NoteType Type { get; internal set; }
        /// <summary>
        /// Length in divisions of a quarter note (the measure attributes' Divisions).
        /// </summary>
        public int Duration { get; internal set; }
        public BeamType Beam { get; internal set; }
        public Pitch Pitch { get; internal set; }
        public TimeModification TimeModification { get; internal set; }
        public List<NoteAct> NoteActs { get; internal set; }
    }
}
