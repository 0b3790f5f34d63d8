/*
 * Drives the rhythm trainer end to end through the app harness and checks its timing, grading, row
 * scrolling and settlement. The nested Trainer signs in, opens the games course's second entry in
 * the chosen mode, subscribes to reach, grading and end events, and steps through the count-in.
 * Tests then schedule drum presses against the recorded reach times and read the grades, the
 * progress bar and the last settlement upload. Heard collects what a bare spawner sends, for the
 * spawner test. Trainer takes HMTimer off its stopwatch and only its Dispose puts it back, so
 * every test must dispose it, which the using declarations do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DaldeZo.VelsaTec;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace DaldeZo.Tests
{
    public class RhythmTrainerTests
    {
        /// <summary>
        /// The sight-reading activity of the games course, started as the section player's
        /// FreeModeTimelineController.OpenHMA starts it (HMGameManager.Start with the course's ActivityInfo)
        /// after the first-run sign-in. The kit's HMTimer follows the audio clock so frames can be stepped
        /// without sleeping; only the count-in's real-time wait (Task.Delay) is let pass without game time.
        /// </summary>
        sealed class Trainer : IDisposable, HMEventListener<HMNoteReachEvent>, HMEventListener<HMOnEvaluationEvent>,
            HMEventListener<HMGameEndEvent>
        {
            /// <summary>
            /// Owns the app for the test's life; Dispose tears it down last, after the game has
            /// quit and the listeners are gone.
            /// </summary>
            public readonly Harness App = new Harness();
            /// <summary>
            /// Every reach, in arrival order, with the game time it came at; Press schedules from
            /// these times and takes the latest matching entry.
            /// </summary>
            public readonly List<(HMNoteInfo note, float time)> Reached = new List<(HMNoteInfo, float)>();
            /// <summary>
            /// Every grading event in order, including both grades of a held note, which are told
            /// apart by actionType.
            /// </summary>
            public readonly List<HMOnEvaluationEvent> Graded = new List<HMOnEvaluationEvent>();
            /// <summary>
            /// Stays null until the game's end event arrives; tests wait on it to know the result
            /// and the settlement are done.
            /// </summary>
            public HMGameEndEvent? End;
            /// <summary>
            /// Game times at which the count-in became fully opaque and then fully transparent;
            /// CountInEnd stays 0 until the fade is seen.
            /// </summary>
            public float CountInStart, CountInEnd;

            /// <param name="lastMeasure">MusicXML of a measure that takes the place of the score's last one.</param>
            public Trainer(ActivityInfo.ActivityModeEnum mode = ActivityInfo.ActivityModeEnum.Normal, string lastMeasure = null)
            {
                // Any failure below disposes before rethrowing, because a using declaration never
                // disposes an object whose constructor threw, and the harness, listeners and timer
                // flag would otherwise be left set for the next test.
                try
                {
                    // The first-run agreement has to be accepted before sign-in goes on; UserInfo
                    // being set marks sign-in as done.
                    App.RunUntil(() => Harness.View<HMView_UserAgreement>() != null);
                    App.Tap("AgreeBtn");
                    App.RunUntil(() => DataManager.Instance.UserInfo != null);
                    // From here HMTimer no longer follows a stopwatch, so frames stepped without
                    // sleeping still advance the kit's clock; Dispose sets it back.
                    HMTimer.USE_STOP_WATCH = false;
                    // The home bar's games entry shows once the course is loaded; the list opens the section's timeline:
                    // the demo first, the mode buttons for the others.
                    App.RunUntil(() => DaldeZo.Start.Host.FindNode("GamesTog") != null);
                    // Done before the games entry is tapped, so the activity that opens uses the
                    // patched score.
                    if (lastMeasure != null)
                    {
                        // The score is cut just before its last opening measure tag and the
                        // replacement appended with the part and score closing tags, so everything
                        // before the last measure is kept and only that measure is swapped.
                        var xml = File.ReadAllText(AssetLoader.FullPath("Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Scores/SightReading_01.xml"));
                        var score = Path.Combine(App.DataPath, "score.xml");
                        File.WriteAllText(score, xml.Substring(0, xml.LastIndexOf("<measure ")) + lastMeasure + "</part></score-partwise>");
                        // Every trainer activity in every unit, lesson and section is pointed at
                        // the patched copy, so whichever one the list opens uses it.
                        foreach (var a in DataManager.Instance.CourseInfo.units.SelectMany(u => u.lessons).SelectMany(l => l.sections).SelectMany(s => s.activities))
                            if (a.activityName == "HMA_RhythmTrainer") a.scoreList[0].xmlPath = score;
                    }
                    App.Tap("GamesTog");
                    App.RunUntil(() => Harness.View<GameSelectItem>() != null);
                    // Index 1 is the second game item in the list; tapping its background opens
                    // that entry's timeline.
                    TouchInput.Tap(Harness.Node("Viewport/Content").GetComponentsInChildren<GameSelectItem>()[1].bg.gameObject);
                    // Guide mode is awaited first whatever mode was asked for.
                    App.RunUntil(() => HMGameLogger.Instance.GetActivityInfo()?.activityMode == (int)ActivityInfo.ActivityModeEnum.Guide);
                    // Only normal mode needs the button; in guide mode the next wait is already
                    // satisfied.
                    if (mode == ActivityInfo.ActivityModeEnum.Normal) App.Tap("OfficalPlayBtn");
                    App.RunUntil(() => HMGameLogger.Instance.GetActivityInfo()?.activityMode == (int)mode);
                    // Listeners are added before the count-in so the first reach is never missed.
                    HMEventManager.AddListener<HMNoteReachEvent>(this);
                    HMEventManager.AddListener<HMOnEvaluationEvent>(this);
                    HMEventManager.AddListener<HMGameEndEvent>(this);
                    App.RunUntil(() => DaldeZo.Start.Host.FindNode("CountDown") != null);
                    var countDown = Harness.Node("CountDown").GetComponent<CanvasGroup>();
                    // The count-in's start is taken when the overlay is fully opaque; the tests' 1
                    // s expectation is measured from this point.
                    App.RunUntil(() => countDown.alpha == 1f);
                    CountInStart = Time.time;
                    // The first measure waits out the rest of its count-in on a real-time clock (Task.Delay), so game
                    // time keeps to real time until the first note.
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    // Leaves once the first note is reached, or after 5 s of real time so a
                    // stalled game cannot hang the constructor.
                    while (Reached.Count == 0 && clock.Elapsed.TotalSeconds < 5)
                    {
                        // Game time is stepped in 1/60 s frames only while it lags real time,
                        // otherwise the thread sleeps 1 ms, which keeps Time.time within a frame
                        // of the real-time wait. For example, with 0.51 s of real time gone and
                        // Time.time at 0.50, one more frame is stepped.
                        if (Time.time - CountInStart < clock.Elapsed.TotalSeconds) PlayerLoop.Step(1f / 60f);
                        else Thread.Sleep(1);
                        // The first frame with the overlay fully transparent marks the end of the
                        // count-in.
                        if (countDown.alpha == 0f && CountInEnd == 0f) CountInEnd = Time.time;
                    }
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Reach times are game time, the same clock Press and Release schedule against.
            /// </summary>
            public void OnHMEvent(HMNoteReachEvent e) => Reached.Add((e.NoteInfo, Time.time));
            public void OnHMEvent(HMOnEvaluationEvent e) => Graded.Add(e);
            public void OnHMEvent(HMGameEndEvent e) => End = e;

            /// <summary>
            /// Looked up by name on every use rather than kept.
            /// </summary>
            static GameObject Drum => Harness.Node("DrumBtn");

            /// <summary>Waits for note <paramref name="index"/> of the measure and presses the drum <paramref name="late"/> s after it.</summary>
            public void Press(int measure, int index, float late = 0f)
            {
                // Steps frames until the note has been reached, so the press is scheduled from a
                // known reach time.
                App.RunUntil(() => Reached.Any(r => r.note.MeasureIndex == measure && r.note.NoteIndex == index));
                // The latest matching reach is used and late shifts it: a reach at 3.50 with late
                // 0.25 presses on the first frame at or past 3.749.
                float at = Reached.Last(r => r.note.MeasureIndex == measure && r.note.NoteIndex == index).time + late;
                // The 1 ms tolerance absorbs rounding in the summed frame times, so a press due
                // exactly on a frame is not pushed one frame later.
                App.RunUntil(() => Time.time >= at - 0.001f);
                TouchInput.Press(Drum);
            }

            public void Release(float after = 0f)
            {
                // The release is timed from the current game time, so after is how long the drum
                // stays held; 0 releases on the same frame as the press.
                float at = Time.time + after;
                App.RunUntil(() => Time.time >= at - 0.001f);
                TouchInput.Release(Drum);
            }

            /// <summary>
            /// A plain hit: pressed at the note's reach plus late and released on that same frame.
            /// </summary>
            public void Tap(int measure, int index, float late = 0f)
            {
                Press(measure, index, late);
                Release();
            }

            /// <summary>
            /// Takes the latest grade of the note with the given action type and throws if there is
            /// none, which fails the test; taps are read with the default 1, and the held note's
            /// release grade with 3.
            /// </summary>
            public HMOnEvaluationEvent GradeOf(int measure, int index, int actionType = 1) =>
                Graded.Last(g => g.NoteInfo.MeasureIndex == measure && g.NoteInfo.NoteIndex == index && g.actionType == actionType);

            /// <summary>
            /// Found afresh on every read.
            /// </summary>
            public static RhythmTraineUINoteCrtl_Vertical Ui => Harness.View<RhythmTraineUINoteCrtl_Vertical>();

            /// <summary>
            /// Counts only active note objects under the row's NoteParent, so inactive ones left in
            /// the row are ignored.
            /// </summary>
            public static int NotesInRow(int row) =>
                Harness.Node("Rows").GetComponent<RhythmTrainerVerticalMove>().GetItem(row).NoteParent.Cast<Transform>().Count(t => t.gameObject.activeSelf);

            /// <summary>The body of the settlement post; counts left at 0 are not sent.</summary>
            public System.Text.Json.Nodes.JsonNode Settlement() =>
                App.Backend.Calls.Last(c => c.Cmd == "activity_log/add" && Count(c.Request["body"], "settlement") == 1).Request["body"];

            /// <summary>
            /// A key left out of the body counts as 0, matching a settlement post that omits counts
            /// of 0.
            /// </summary>
            public static int Count(System.Text.Json.Nodes.JsonNode body, string key) => body[key] == null ? 0 : (int)body[key];

            public void Dispose()
            {
                // The game quits before the listeners are removed, then the stopwatch clock the
                // other tests expect is restored, and the app goes last.
                HMGameManager.Instance.Quit();
                HMEventManager.RemoveListener<HMNoteReachEvent>(this);
                HMEventManager.RemoveListener<HMOnEvaluationEvent>(this);
                HMEventManager.RemoveListener<HMGameEndEvent>(this);
                HMTimer.USE_STOP_WATCH = true;
                App.Dispose();
            }
        }

        /// <summary>What a rhythm spawner sends: notes reached and ended, measures ended, and the ticks' volume.</summary>
        sealed class Heard : HMEventListener<HMNoteReachEvent>, HMEventListener<HMNoteEndEvent>, HMEventListener<HMMeasureEndEvent>,
            HMEventListener<HMTickReachEvent>
        {
            /// <summary>
            /// Names in the order the spawner sends them, such as reach C, end C, measure end.
            /// </summary>
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// The volume of each tick, in order.
            /// </summary>
            public readonly List<RhythmVolumeTypeEnum> Ticks = new List<RhythmVolumeTypeEnum>();
            /// <summary>
            /// Rests are named rest, other notes by their pitch step alone.
            /// </summary>
            static string Name(HMNoteInfo n) => n.Note.IsRest ? "rest" : n.Note.Pitch.Step.ToString();
            public void OnHMEvent(HMNoteReachEvent e) => Events.Add("reach " + Name(e.NoteInfo));
            public void OnHMEvent(HMNoteEndEvent e) => Events.Add("end " + Name(e.NoteInfo));
            public void OnHMEvent(HMMeasureEndEvent e) => Events.Add("measure end");
            public void OnHMEvent(HMTickReachEvent e) => Ticks.Add(e.VolumeType);
        }

        [Fact]
        public async System.Threading.Tasks.Task TheRhythmSpawnerEndsEachNoteTicksEveryMeasureAndRestartsItsClock()
        {
            // 2/4 at 120: C quarter, D E eighths | a quarter rest, F G eighths.
            const string Note = "<note><pitch><step>{0}</step><octave>5</octave></pitch><duration>1</duration><voice>1</voice><type>eighth</type></note>";
            // Divisions 2 makes a quarter 2 units long and an eighth 1; at 120 a quarter lasts 0.5
            // s, so each 2/4 measure lasts 1 s and the score 2 s.
            var score = await HMScore.Read("<score-partwise><part-list><score-part id=\"P1\"><part-name>P</part-name></score-part></part-list><part id=\"P1\">" +
                "<measure number=\"1\"><attributes><divisions>2</divisions><time><beats>2</beats><beat-type>4</beat-type></time></attributes>" +
                "<direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type><sound tempo=\"120\"/></direction>" +
                "<note><pitch><step>C</step><octave>5</octave></pitch><duration>2</duration><voice>1</voice><type>quarter</type></note>" +
                string.Format(Note, "D") + string.Format(Note, "E") + "</measure><measure number=\"2\">" +
                "<note><rest/><duration>2</duration><voice>1</voice><type>quarter</type></note>" +
                string.Format(Note, "F") + string.Format(Note, "G") + "</measure></part></score-partwise>");
            // Starts from an empty player loop so no component left by another test runs in these
            // frames.
            PlayerLoop.Reset();
            HMTimer.USE_STOP_WATCH = false;
            // Status is set by reflection so the spawner sees a game in progress without one being
            // started; the old value is put back in finally.
            var status = typeof(HMGameManager).GetProperty(nameof(HMGameManager.Status));
            var oldStatus = HMGameManager.Instance.Status;
            status.SetValue(HMGameManager.Instance, HMGameManager.GameStatus.GameInProgress);
            var heard = new Heard();
            HMEventManager.AddListener<HMNoteReachEvent>(heard);
            HMEventManager.AddListener<HMNoteEndEvent>(heard);
            HMEventManager.AddListener<HMMeasureEndEvent>(heard);
            HMEventManager.AddListener<HMTickReachEvent>(heard);
            try
            {
                // Spawned from the note list alone; running 2.2 s goes 0.2 s past the score's end
                // so the last note end and measure end are sent.
                var spawner = new GameObject("Spawner").AddComponent<HMRhythmSpawner>();
                spawner.StartSpawn(score.NoteList, null);
                PlayerLoop.Run(2.2f);
                // Each note ends where the next begins, and both measures end.
                Assert.Equal(new[] { "reach C", "end C", "reach D", "end D", "reach E", "end E", "measure end", "reach rest", "end rest",
                    "reach F", "end F", "reach G", "end G", "measure end" }, heard.Events);
                // Eighth ticks: stressed on the notes of either measure, silent through the rest.
                var S = RhythmVolumeTypeEnum.Stress;
                var L = RhythmVolumeTypeEnum.Light;
                var N = RhythmVolumeTypeEnum.None;
                // Four eighth ticks per measure: the C quarter takes a stressed then a light tick,
                // D and E one stressed each; the rest takes two silent ticks, F and G one stressed
                // each.
                Assert.Equal(new[] { S, L, S, S, N, N, S, S }, heard.Ticks);

                // Started again while its clock runs, paused, then started once more: the clock starts from zero.
                spawner.StartSpawn(score.NoteList, null);
                spawner.PauseSpawn();
                // Cleared so only events from the final start are counted.
                heard.Events.Clear();
                spawner.StartSpawn(score.NoteList, null);
                // With the clock at zero, C, the note at time 0, is reached at once and nothing
                // after it yet.
                Assert.Equal("reach C", heard.Events.Single());
            }
            finally
            {
                // Listeners, status and timer flag are restored in finally so a failed assertion
                // cannot leave the shared managers changed for other tests.
                HMEventManager.RemoveListener<HMNoteReachEvent>(heard);
                HMEventManager.RemoveListener<HMNoteEndEvent>(heard);
                HMEventManager.RemoveListener<HMMeasureEndEvent>(heard);
                HMEventManager.RemoveListener<HMTickReachEvent>(heard);
                status.SetValue(HMGameManager.Instance, oldStatus);
                HMTimer.USE_STOP_WATCH = true;
                PlayerLoop.Reset();
            }
        }

        [Fact]
        public void SightReadingCountsInScrollsTheRowsGradesTheDrumAndSettles()
        {
            using var t = new Trainer();
            // One count-in measure (2/4 at 120: two beats of 0.5 s), then the first note.
            Assert.InRange(t.CountInEnd - t.CountInStart, 0.95f, 1.05f);
            // The first note comes right as the count-in ends, also about 1 s after it began.
            Assert.InRange(t.Reached[0].time - t.CountInStart, 0.95f, 1.05f);
            Assert.Equal("120", Harness.Node("Bpm").GetComponent<TextMeshProUGUI>().text);
            // At the start each of the three rows shows two active notes.
            Assert.Equal(new[] { 2, 2, 2 }, new[] { 0, 1, 2 }.Select(Trainer.NotesInRow));
            Assert.True(Harness.Node("Pop").activeSelf);

            // Every tap falls on its note's reach time, so each should grade EXCELLENT.
            t.Tap(0, 0);
            t.Tap(0, 1);
            for (int i = 0; i < 3; i++) t.Tap(1, i);
            t.Tap(2, 0);
            // Two measures done: the rows moved up twice, the bottom one filled with measure 4.
            Assert.Equal(new[] { 2, 1, 2 }, new[] { 0, 1, 2 }.Select(Trainer.NotesInRow));
            // The held note of measure 3 is pressed on time and released 0.75 s later, giving it a
            // press grade and a release grade.
            t.Press(3, 0);
            t.Release(0.75f);
            for (int i = 0; i < 3; i++) t.Tap(4, i);
            // The last note carries the end video: the full-screen player shows it.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<VideoPlayer>(), v => v.isPlaying && v.name.StartsWith("FullScreenPlayer"));
            // At the game's end it is still on, now with its controls; the result waits for it.
            t.App.RunUntil(() => Harness.View<HMView_VideoControllView>() != null);
            // A full bar: every measure passed.
            Assert.Equal(1f, Trainer.Ui.ProgressSlider.value);
            // Full marks: after the video the progress bar gives way to the burst and fireworks.
            t.App.RunUntil(() => Trainer.Ui.RhythmTrainerCompleteAnim.BoomSpine.gameObject.activeSelf);
            Assert.Null(Harness.View<HMView_VideoControllView>());
            Assert.False(Trainer.Ui.RhythmTrainerCompleteAnim.ProgressParent.activeSelf);
            // No end event yet: the result waits for the video and the burst.
            Assert.Null(t.End);
            t.App.RunUntil(() => t.End != null);

            Assert.All(t.Graded, g => Assert.Equal(HMEvaluationResult.EXCELLENT, g.Result));
            // The held note's release is graded with action type 3.
            Assert.Equal(3, t.GradeOf(3, 0, 3).actionType);
            var log = t.Settlement();
            Assert.Equal(11, Trainer.Count(log, "excellent"));
            Assert.Equal(0, Trainer.Count(log, "miss"));
            Assert.Equal(3f, t.End.Value.SettlementInfo.score);
            Assert.Equal(1, t.End.Value.SettlementInfo.rank);
            Assert.Equal("HMView_FinalSettlementView", t.End.Value.finalSettlementViewName);
        }

        [Fact]
        public void TapsAreGradedByTimingRestsAndShortHoldsMissAndFourFailedMeasuresSwitchToPulsation()
        {
            using var t = new Trainer();
            // 0.1 s late grades GOOD and 0.25 s late grades MISS.
            t.Tap(0, 0, 0.1f);
            t.Tap(0, 1, 0.25f);
            // Note 1 of measure 1 is skipped; it gets no grade at all, as asserted below.
            t.Tap(1, 0);
            t.Tap(1, 2);
            t.Tap(2, 0);
            // This tap on note 1 of measure 2 grades MISS.
            t.Tap(2, 1);
            t.Press(3, 0);
            // Released after 0.3 s the hold is too short: the press grades EXCELLENT, the release
            // MISS.
            t.Release(0.3f);
            for (int i = 0; i < 3; i++) t.Tap(4, i);
            t.App.RunUntil(() => Harness.View<HMView_VideoControllView>() != null);
            // Only the last measure passed; the four failed ones before it put its evaluation in pulsation.
            Assert.Equal(0.2f, Trainer.Ui.ProgressSlider.value, 3);
            t.App.RunUntil(() => t.End != null);

            Assert.Equal(HMEvaluationResult.GOOD, t.GradeOf(0, 0).Result);
            Assert.Equal(HMEvaluationResult.MISS, t.GradeOf(0, 1).Result);
            Assert.DoesNotContain(t.Graded, g => g.NoteInfo.MeasureIndex == 1 && g.NoteInfo.NoteIndex == 1);
            Assert.Equal(HMEvaluationResult.MISS, t.GradeOf(2, 1).Result);
            Assert.Equal(HMEvaluationResult.EXCELLENT, t.GradeOf(3, 0, 2).Result);
            Assert.Equal(HMEvaluationResult.MISS, t.GradeOf(3, 0, 3).Result);
            var log = t.Settlement();
            // Only the per-measure entries, those starting with RT_, in the order they were sent.
            var measures = log["data"].AsArray().Select(d => (string)d).Where(d => d.StartsWith("RT_")).ToList();
            Assert.Equal(new[] { "RT_0_0_0_0_1_1_4", "RT_0_1_0_2_0_1_4", "RT_0_2_0_1_0_1_4", "RT_0_3_0_0_0_1_4", "RT_0_4_0_3_0_0_1" }, measures);
            Assert.Equal(1, Trainer.Count(log, "good"));
            Assert.Equal(3, Trainer.Count(log, "miss"));
            // Less than the 3 the full-marks run scores.
            Assert.True(t.End.Value.SettlementInfo.score < 3f);
        }

        [Fact]
        public void TheDemoTapsTheDrumItselfAndHandsOnToTheNextModeWithoutUploading()
        {
            using var t = new Trainer(ActivityInfo.ActivityModeEnum.Guide);
            bool next = false;
            void OnNext() => next = true;
            // The demo hands on by raising PlayNextMode; the test only steps frames until it
            // arrives.
            EventCenter.Instance.AddListener(EventCenter.EventType.PlayNextMode, OnNext);
            t.App.RunUntil(() => next);
            EventCenter.Instance.RemoveListener(EventCenter.EventType.PlayNextMode, OnNext);

            // Ten press grades, with release grades (action type 3) left out of the count.
            Assert.Equal(10, t.Graded.Count(g => g.actionType != 3));
            Assert.All(t.Graded, g => Assert.Equal(HMEvaluationResult.EXCELLENT, g.Result));
            // No end event and no log upload: the demo's results are not settled.
            Assert.Null(t.End);
            Assert.DoesNotContain(t.App.Backend.Calls, c => c.Cmd == "activity_log/add");
        }

        [Fact]
        public void ADemoEndingOnOneHeldNoteHandsOnWithoutAVideoNote()
        {
            // The demo's video note is the third from the end of the last measure; this one holds a single note.
            using var t = new Trainer(ActivityInfo.ActivityModeEnum.Guide, "<measure number=\"5\"><direction><direction-type><words>节奏型:ta-m</words>" +
                "</direction-type></direction><note><unpitched/><duration>4</duration><type>half</type></note></measure>");
            bool next = false;
            void OnNext() => next = true;
            EventCenter.Instance.AddListener(EventCenter.EventType.PlayNextMode, OnNext);
            t.App.RunUntil(() => next);
            EventCenter.Instance.RemoveListener(EventCenter.EventType.PlayNextMode, OnNext);
            // The last note reached is the replacement's half note, so the run got through the
            // held note before handing on.
            Assert.Equal(MusicXml.Domain.Note.NoteType.half, t.Reached.Last().note.Note.Type);
        }

        [Fact]
        public void RowsScrolledDownPutTheBottomRowOnTop()
        {
            // Reset then Init so this test's thread drives the frames.
            PlayerLoop.Reset();
            PlayerLoop.Init();
            // Each row has a RectTransform at height y, the row note component, and ItemParent and
            // Mask children; the name includes y, so Row(-200) is named Row-200.
            string Row(int y) => $"  Row{y}\n    + RectTransform\n      anchoredPosition = (0, {y})\n    + RhythmTrainerVerticalRowNote\n" +
                "    ItemParent\n      + RectTransform\n    Mask\n      + RectTransform\n";
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".prefab");
            // Three rows 200 apart, written to a temporary prefab that is loaded, instantiated and
            // then deleted.
            File.WriteAllText(file, "Rows\n  + RectTransform\n  + RhythmTrainerVerticalMove\n    HYLimit = 400\n" + Row(200) + Row(0) + Row(-200));
            var rows = UnityEngine.Object.Instantiate(AssetLoader.Load<GameObject>(file)).GetComponent<RhythmTrainerVerticalMove>();
            File.Delete(file);
            bool moved = false;
            // A negative speed moves the rows down; the callback marks the move complete.
            rows.StartMove(-0.1f, () => moved = true);
            // At most 30 frames, half a second.
            for (int i = 0; i < 30 && !moved; i++) PlayerLoop.Step(1f / 60f);
            Assert.True(moved);
            // Row200 and Row0 each moved down 200, and Row-200, pushed below the bottom, wrapped
            // to the top at 200.
            Assert.Equal(new[] { ("Row-200", 200f), ("Row200", 0f), ("Row0", -200f) }, rows.GetItems().Select(r => (r.name, r.RectTransform.anchoredPosition.y)));
            PlayerLoop.Reset();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ARefusedSettlementStillEndsTheGame(bool serverOutOfReach)
        {
            using var t = new Trainer();
            // An earlier game's result is still in the kit's shared settlement event; the server forgets the
            // session's token, so it refuses the uploads, or it cannot be reached at all.
            typeof(HMBaseGamePlay).GetField("settlementEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .SetValue(null, new HMSettlementEvent { SettlementInfo = new ActivitySettlementInfo { score = 3f } });
            // Either the backend stops so uploads cannot connect, or the session's token is logged
            // out so the server refuses them.
            if (serverOutOfReach)
                t.App.Backend.Stop();
            else
                t.App.Backend.Handle("user/logout", DataManager.Instance.UserInfo.token, null);
            // Waits up to 30 s for the end event.
            t.App.RunUntil(() => t.End != null, 30f);
            if (!serverOutOfReach)
                Assert.NotEqual(0, (int)t.App.Backend.Calls.Last(c => c.Cmd == "activity_log/add").Response["code"]);
            Assert.Null(t.End.Value.SettlementInfo);
        }
    }
}
