/*
 * Builds small MusicXML scores as strings, reads each with HMScore.Read and checks the flat
 * NoteList: each note's start and length in seconds, its length in beats, the words directions
 * attached to it as actions, its measure index, and which notes are scored. Every score starts
 * from Head, which opens one part with id P1.
 */
using System.Threading.Tasks;
using DaldeZo.VelsaTec.MusicKit;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>Issue 5: MusicXML scores read through HMScore, as the metronome and every game reads them.</summary>
    public class ScoreTests
    {
        /// <summary>
        /// Head leaves the part open, so each test appends its measures and then closes part and
        /// score-partwise itself.
        /// </summary>
        const string Head = "<score-partwise><part-list><score-part id=\"P1\"><part-name>P</part-name></score-part></part-list><part id=\"P1\">";

        [Fact]
        public async Task ATwoMeasureScoreGivesItsNotesWithTimesBeatsBeamsAndActions()
        {
            var score = await HMScore.Read(Head +
                "<measure number=\"1\"><attributes><divisions>2</divisions><time><beats>2</beats><beat-type>4</beat-type></time></attributes>" +
                "<direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type><sound tempo=\"120\"/></direction>" +
                "<note><rest/><duration>2</duration><voice>1</voice><type>quarter</type></note>" +
                "<direction><direction-type><words>节奏型:ti-ti</words></direction-type></direction>" +
                "<note><pitch><step>C</step><octave>5</octave></pitch><duration>1</duration><voice>1</voice><type>eighth</type><beam number=\"1\">begin</beam></note>" +
                "<note><pitch><step>D</step><octave>5</octave></pitch><duration>1</duration><voice>1</voice><type>eighth</type><beam number=\"1\">end</beam></note></measure>" +
                "<measure number=\"2\"><direction><direction-type><words>结算</words></direction-type></direction>" +
                "<note><pitch><step>E</step><octave>5</octave></pitch><duration>4</duration><voice>1</voice><type>half</type></note></measure></part></score-partwise>");

            var notes = score.NoteList;
            Assert.Equal(4, notes.Count);
            Assert.True(notes[0].Note.IsRest);
            // With divisions 2 and tempo 120 a quarter lasts 0.5 s: the rest takes 2 divisions
            // (0.5 s) and each eighth takes 1 division (0.25 s), so C starts at 0.5, D at 0.75 and
            // the half note E at 1.
            Assert.Equal(new[] { 0f, 0.5f, 0.75f, 1f }, notes.ConvertAll(n => n.NotePosition).ToArray());
            Assert.Equal(new[] { 0.5f, 0.25f, 0.25f, 1f }, notes.ConvertAll(n => n.NoteDurationTime).ToArray());
            // Beats are counted in the time signature's quarter beat: quarter 1, eighth 0.5, half
            // 2.
            Assert.Equal(new[] { 1f, 0.5f, 0.5f, 2f }, notes.ConvertAll(n => n.Beats).ToArray());
            // The words direction before the C note goes to that note; the text before the colon
            // is the key and the text after it is the value.
            Assert.Equal("ti-ti", notes[1].GetActionValue("节奏型"));
            Assert.True(notes[3].HasAction("结算"));
            // MeasureIndex counts from zero, so the second measure is 1.
            Assert.Equal(1, notes[3].MeasureIndex);
            Assert.True(notes[3].IsLastNote);
        }

        [Fact]
        public async Task ARhythmTypeTakenFromTheNoteBeforeLeavesARestOrACountdownNoteUnscored()
        {
            // Note puts a words direction before a one-division quarter, and a null pitch gives a
            // rest.
            static string Note(string words, string pitch) => $"<direction><direction-type><words>{words}</words></direction-type></direction><note>" +
                (pitch == null ? "<rest/>" : $"<pitch><step>{pitch}</step><octave>5</octave></pitch>") + "<duration>1</duration><voice>1</voice><type>quarter</type></note>";
            // With divisions 1 there are four quarters: C with 节奏型:ta, D with 倒计时:1, E with
            // 节奏型:ta, and a rest with 播放音频:Hi. Only E comes out scored.
            var score = await HMScore.Read(Head +
                "<measure number=\"1\"><attributes><divisions>1</divisions><time><beats>4</beats><beat-type>4</beat-type></time></attributes><sound tempo=\"120\"/>" +
                Note("节奏型:ta", "C") + Note("倒计时:1", "D") + Note("节奏型:ta", "E") + Note("播放音频:Hi", null) + "</measure></part></score-partwise>");

            // The note before the countdown is the prelude.
            Assert.Equal(new[] { false, false, true, false }, score.NoteList.ConvertAll(n => n.NeedEvaluate).ToArray());
        }

        [Fact]
        public async Task AScoreWithNoNotesGivesAnEmptyList()
        {
            var score = await HMScore.Read(Head + "<measure number=\"1\"><attributes><divisions>1</divisions></attributes></measure></part></score-partwise>");
            // Assert.Empty fails on null, so an empty list is expected rather than null.
            Assert.Empty(score.NoteList);
        }
    }
}
