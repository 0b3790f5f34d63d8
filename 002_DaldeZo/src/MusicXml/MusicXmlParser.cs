/*
 * GetScore parses on a thread-pool task. Parse loads the text, checks the root, gathers part names
 * from the part-list and hands each part to ReadPart. ReadPart walks every measure's children in
 * document order, so where a direction stands among the notes decides which note gets its actions
 * and which tempo counts first. The kept voice and any pending actions carry over from one measure
 * to the next. The small converters turn missing or unreadable values into 0, an empty string or
 * None instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using MusicXml.Domain;

namespace MusicXml
{
    // Reads score-partwise MusicXML text into a Score.
    //
    // Note actions (Note.NoteActs) are written as staff text: a direction whose words read "KEY" or
    // "KEY:VALUE" (split at the first ':' or full-width '：'; key and value trimmed; no value gives "").
    // The words of one direction-type are joined and each non-empty line is one action. Actions go to
    // the next note kept in the part, in a later measure if the measure has no note after them:
    //   <direction placement="above"><direction-type><words>节奏型:ta</words></direction-type></direction>
    //   <note>...</note>
    // Words in a direction that also holds a metronome are tempo text, not actions.
    //
    // Tempo (Measure.BpmInfo): the measure's first tempo mark, a metronome with per-minute (a dotted
    // beat unit is restated in the next smaller unit: dotted quarter 60 = eighth 180) or else a sound
    // tempo (quarters per minute). The kit reads the tempo only with the attributes, so a measure with
    // a tempo and no attributes gets empty ones.
    //
    // One voice per part is kept (the voice of the part's first note); chord tones, grace notes,
    // other voices, backup and forward are left out.
    public static class MusicXmlParser
    {
        /// <summary>
        /// Digits with an optional fraction; a sign or an exponent is not part of the match.
        /// </summary>
        static readonly Regex NumberPattern = new Regex(@"\d+(\.\d+)?");
        static readonly char[] ActSeparators = { ':', '：' };

        public static Task<Score> GetScore(string xmlText)
        {
            // Parse errors, including the null check, come out when the returned task is awaited,
            // not from this call.
            return Task.Run(() => Parse(xmlText));
        }

        static Score Parse(string xmlText)
        {
            if (xmlText == null)
            {
                throw new ArgumentNullException(nameof(xmlText));
            }
            // DTDs are skipped and no resolver is given, so a MusicXML DOCTYPE is neither read nor
            // fetched.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XDocument document;
            // XmlReader rejects any character before the XML declaration, so a byte order mark or
            // leading white space left in the string is cut first.
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlText.TrimStart('\uFEFF', ' ', '\t', '\r', '\n')), settings))
            {
                document = XDocument.Load(reader);
            }
            XElement root = document.Root;
            // Only the local name is compared, so a namespaced root still passes; XDocument.Load
            // has already thrown if there is no root.
            if (root.Name.LocalName != "score-partwise")
            {
                throw new NotSupportedException("Only score-partwise MusicXML is read, not " + root.Name.LocalName);
            }

            Score score = new Score();
            score.MovementTitle = Text(root.Element("movement-title"));
            // Only the presence of identification is kept; none of its content is read.
            if (root.Element("identification") != null)
            {
                score.Identification = new Identification();
            }
            Dictionary<string, string> partNames = new Dictionary<string, string>();
            XElement partList = root.Element("part-list");
            if (partList != null)
            {
                foreach (XElement scorePart in partList.Elements("score-part"))
                {
                    // A score-part without an id is filed under the empty string, and a repeated
                    // id keeps the last name.
                    partNames[(string)scorePart.Attribute("id") ?? string.Empty] = Text(scorePart.Element("part-name"));
                }
            }
            foreach (XElement partElement in root.Elements("part"))
            {
                score.Parts.Add(ReadPart(partElement, partNames));
            }
            return score;
        }

        static Part ReadPart(XElement partElement, Dictionary<string, string> partNames)
        {
            Part part = new Part();
            part.Id = (string)partElement.Attribute("id") ?? string.Empty;
            part.Name = partNames.TryGetValue(part.Id, out string name) ? name : string.Empty;
            string partVoice = null;
            // Declared outside the measure loop so that actions written at the end of a measure
            // reach the first kept note of a later one; actions after the part's last kept note
            // are never attached.
            List<Note.NoteAct> pendingActs = null;
            foreach (XElement measureElement in partElement.Elements("measure"))
            {
                Measure measure = new Measure();
                foreach (XElement child in measureElement.Elements())
                {
                    switch (child.Name.LocalName)
                    {
                        case "attributes":
                            ReadAttributes(child, measure);
                            break;
                        case "direction":
                            ReadDirection(child, measure, ref pendingActs);
                            break;
                        case "sound":
                            // ??= keeps the measure's first tempo, whether it came from a sound or
                            // from a direction.
                            measure.BpmInfo ??= ReadSoundTempo(child);
                            break;
                        case "note":
                            // Chords and grace notes are passed over before the voice test, so
                            // they never set the part's voice and never take the pending actions.
                            if (child.Element("chord") != null || child.Element("grace") != null)
                            {
                                break;
                            }
                            string voice = Text(child.Element("voice"));
                            // A note without a voice counts as voice 1, so a file with no voice
                            // elements keeps all its notes.
                            voice = voice.Length == 0 ? "1" : voice;
                            partVoice ??= voice;
                            if (voice != partVoice)
                            {
                                break;
                            }
                            Note note = ReadNote(child);
                            // Rests are notes too and take pending actions; a note with no actions
                            // gets null, not an empty list.
                            note.NoteActs = pendingActs;
                            pendingActs = null;
                            measure.MeasureElements.Add(new MeasureElement { Type = MeasureElementType.Note, Element = note });
                            break;
                    }
                }
                if (measure.BpmInfo != null && measure.Attributes == null)
                {
                    measure.Attributes = new MeasureAttributes();
                }
                part.Measures.Add(measure);
            }
            return part;
        }

        /// <summary>
        /// With several attributes elements in a measure, the first divisions and the first time win.
        /// </summary>
        static void ReadAttributes(XElement attributesElement, Measure measure)
        {
            // Reusing the measure's attributes merges several attributes elements; a Divisions of
            // 0 counts as not yet set, so a later element may still fill it.
            MeasureAttributes attributes = measure.Attributes ?? new MeasureAttributes();
            XElement divisions = attributesElement.Element("divisions");
            if (divisions != null && attributes.Divisions == 0)
            {
                attributes.Divisions = ToInt(divisions.Value);
            }
            XElement time = attributesElement.Element("time");
            if (time != null && attributes.Time.Beats == 0 && attributes.Time.Mode.Length == 0)
            {
                attributes.Time = ReadTime(time);
            }
            measure.Attributes = attributes;
        }

        static Time ReadTime(XElement timeElement)
        {
            Time time = new Time();
            // Additive beats are summed, so 3+2 gives 5; a missing beats element splits into one
            // empty piece, which reads as 0.
            time.Beats = Text(timeElement.Element("beats")).Split('+').Sum(ToInt);
            time.Mode = Text(timeElement.Element("beat-type"));
            // A missing symbol attribute casts to null and falls through to Normal.
            switch ((string)timeElement.Attribute("symbol"))
            {
                case "common":
                    time.Symbol = TimeSymbol.Common;
                    break;
                case "cut":
                    time.Symbol = TimeSymbol.Cut;
                    break;
                case "single-number":
                    time.Symbol = TimeSymbol.SingleNumber;
                    break;
                default:
                    time.Symbol = TimeSymbol.Normal;
                    break;
            }
            return time;
        }

        static void ReadDirection(XElement direction, Measure measure, ref List<Note.NoteAct> pendingActs)
        {
            List<XElement> directionTypes = direction.Elements("direction-type").ToList();
            // The first metronome among all the direction-types counts, even when several are
            // given.
            XElement metronome = directionTypes.Select(t => t.Element("metronome")).FirstOrDefault(m => m != null);
            if (measure.BpmInfo == null)
            {
                // The tempo comes from the metronome first, else from the direction's own sound
                // tempo, and only if the measure has none yet; a metronome still stops its words
                // from becoming actions when the measure already has a tempo.
                measure.BpmInfo = ReadMetronome(metronome) ?? ReadSoundTempo(direction.Element("sound"));
            }
            if (metronome != null)
            {
                return;
            }
            foreach (XElement directionType in directionTypes)
            {
                // Words elements of one direction-type are joined with nothing between them, so
                // only line breaks inside the text split actions; Trim also drops the '\r' of a
                // CRLF line.
                string text = string.Concat(directionType.Elements("words").Select(w => w.Value));
                foreach (string line in text.Split('\n'))
                {
                    string act = line.Trim();
                    if (act.Length == 0)
                    {
                        continue;
                    }
                    // The first separator of either kind splits: "a:b:c" gives key "a" and value
                    // "b:c", "x:" gives value "", and ":y" has an empty key and is dropped.
                    int separator = act.IndexOfAny(ActSeparators);
                    Note.NoteAct noteAct = new Note.NoteAct();
                    noteAct.ActKey = separator < 0 ? act : act.Substring(0, separator).Trim();
                    noteAct.ActValue = separator < 0 ? string.Empty : act.Substring(separator + 1).Trim();
                    if (noteAct.ActKey.Length > 0)
                    {
                        pendingActs ??= new List<Note.NoteAct>();
                        pendingActs.Add(noteAct);
                    }
                }
            }
        }

        static BPMInfo ReadMetronome(XElement metronome)
        {
            XElement beatUnit = metronome?.Element("beat-unit");
            XElement perMinute = metronome?.Element("per-minute");
            if (beatUnit == null || perMinute == null)
            {
                return null;
            }
            // The unit must match an entry of UnitNames exactly after trimming; an unknown unit or
            // a per-minute of 0 or less gives null, so ReadDirection falls back to the sound
            // tempo.
            int unitIndex = Array.IndexOf(BPMInfoExtensions.UnitNames, beatUnit.Value.Trim());
            double bpm = ToNumber(perMinute.Value);
            if (unitIndex < 0 || bpm <= 0)
            {
                return null;
            }
            // Dots are the beat-unit-dot elements directly after the beat-unit, and counting stops
            // at the first other element.
            int dots = beatUnit.ElementsAfterSelf().TakeWhile(e => e.Name.LocalName == "beat-unit-dot").Count();
            // The clamp keeps unitIndex + dots inside UnitNames, and the multiplier below uses the
            // clamped count.
            dots = Math.Min(dots, BPMInfoExtensions.UnitNames.Length - 1 - unitIndex);
            BPMInfo info = new BPMInfo();
            info.unit = BPMInfoExtensions.UnitNames[unitIndex + dots];
            // With d dots the beat lasts 2^(d+1)-1 of the unit d places on in UnitNames, so bpm is
            // multiplied by that: one dot gives ×3 and two dots ×7, so a double-dotted beat at 60
            // becomes 420.
            info.bpm = (int)Math.Round(bpm * ((1 << (dots + 1)) - 1), MidpointRounding.AwayFromZero);
            return info;
        }

        static BPMInfo ReadSoundTempo(XElement sound)
        {
            // A missing sound or tempo attribute reaches ToNumber as null and reads as 0, so the
            // result is null.
            double bpm = ToNumber((string)sound?.Attribute("tempo"));
            if (bpm <= 0)
            {
                return null;
            }
            BPMInfo info = new BPMInfo();
            info.unit = "quarter";
            // tempo="92.5" gives 93, since halves round away from zero.
            info.bpm = (int)Math.Round(bpm, MidpointRounding.AwayFromZero);
            return info;
        }

        static Note ReadNote(XElement noteElement)
        {
            Note note = new Note();
            note.IsRest = noteElement.Element("rest") != null;
            note.Type = ToNoteType(Text(noteElement.Element("type")));
            note.Duration = ToInt(Text(noteElement.Element("duration")));
            // Prefers the beam numbered 1 or carrying no number, else the note's first beam; no
            // beam reads as "" and so maps to None.
            XElement beam = noteElement.Elements("beam").FirstOrDefault(b => ((string)b.Attribute("number") ?? "1") == "1")
                ?? noteElement.Element("beam");
            note.Beam = ToBeamType(Text(beam));
            XElement pitchElement = noteElement.Element("pitch");
            if (pitchElement != null)
            {
                Pitch pitch = new Pitch();
                string step = Text(pitchElement.Element("step"));
                // Only the first letter of step is kept, upper-cased; an empty step leaves '\0'.
                pitch.Step = step.Length > 0 ? char.ToUpperInvariant(step[0]) : default(char);
                pitch.Octave = ToInt(Text(pitchElement.Element("octave")));
                // Alter goes through ToInt, so a quarter-tone alter of 0.5 becomes 1 and -0.5
                // becomes -1.
                pitch.Alter = ToInt(Text(pitchElement.Element("alter")));
                note.Pitch = pitch;
            }
            XElement modification = noteElement.Element("time-modification");
            if (modification != null)
            {
                TimeModification timeModification = new TimeModification();
                timeModification.actualNotes = ToInt(Text(modification.Element("actual-notes")));
                timeModification.normalNotes = ToInt(Text(modification.Element("normal-notes")));
                note.TimeModification = timeModification;
            }
            return note;
        }

        /// <summary>
        /// Types not listed here, such as 64th or breve, map to None.
        /// </summary>
        static Note.NoteType ToNoteType(string type)
        {
            switch (type)
            {
                case "32nd":
                    return Note.NoteType.thirtysecond;
                case "16th":
                    return Note.NoteType.sixteenth;
                case "eighth":
                    return Note.NoteType.eighth;
                case "quarter":
                    return Note.NoteType.quarter;
                case "half":
                    return Note.NoteType.half;
                case "whole":
                    return Note.NoteType.whole;
                default:
                    return Note.NoteType.None;
            }
        }

        static Note.BeamType ToBeamType(string beam)
        {
            switch (beam)
            {
                case "begin":
                    return Note.BeamType.Begin;
                case "continue":
                    return Note.BeamType.Continue;
                case "end":
                    return Note.BeamType.End;
                default:
                    return Note.BeamType.None;
            }
        }

        static string Text(XElement element)
        {
            return element == null ? string.Empty : element.Value.Trim();
        }

        /// <summary>
        /// Whole numbers parse directly; "2.5" falls through to the double parse and rounds to 3;
        /// empty or unreadable text gives 0.
        /// </summary>
        static int ToInt(string text)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                return value;
            }
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                ? (int)Math.Round(number, MidpointRounding.AwayFromZero) : 0;
        }

        /// <summary>
        /// The first number in the text ("c. 72" gives 72); 0 when there is none.
        /// </summary>
        static double ToNumber(string text)
        {
            // Only the first number is read: "60-66" gives 60, and "1,000" gives 1.
            Match match = NumberPattern.Match(text ?? string.Empty);
            return match.Success ? double.Parse(match.Value, CultureInfo.InvariantCulture) : 0;
        }
    }
}
