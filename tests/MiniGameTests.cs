/*
 * Drives three mini-games of course 15 end to end through a harness that steps frames and records
 * backend calls, and checks what is shown, judged and posted to the server. The constructor
 * accepts the user agreement and waits for user info. Each test then calls Open, which loads the
 * course, registers this instance for five event types and starts the section's timeline until the
 * game is in progress. The listeners only record into the fields below, and TapNotes drains the
 * reached queue every frame, tapping for the player's notes that a predicate picks. Dispose
 * restores the timer flag and disposes the harness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaldeZo.VelsaTec;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Timeline;
using DaldeZo.VelsaTec.UI;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// J21 fruit factory, J22 up to mountain, J23 music creation. Each section of course 15 is opened the way the
    /// game view does it (free mode set, TimelineManager.ShowTimeline): its timeline opens the game through
    /// HMGameManager. The kit's clock follows the loop's audio clock, so stepped frames are game time for the notes.
    /// </summary>
    public sealed class MiniGameTests : IDisposable, HMEventListener<HMNoteReachEvent>, HMEventListener<HMOnEvaluationEvent>,
        HMEventListener<HMGameEvent>, HMEventListener<HMSettlementEvent>, HMEventListener<HMGameEndEvent>
    {
        /// <summary>
        /// Owns the frame loop, the UI nodes found by path and the log of backend calls; disposed
        /// in Dispose.
        /// </summary>
        readonly Harness app;
        /// <summary>
        /// Notes in the order they arrive. TapNotes dequeues them, and tests clear the queue to
        /// count from a chosen moment.
        /// </summary>
        readonly Queue<HMNoteInfo> reached = new Queue<HMNoteInfo>();
        /// <summary>
        /// Every evaluation in arrival order, demo notes included; never cleared within a test.
        /// </summary>
        readonly List<HMEvaluationResult> judged = new List<HMEvaluationResult>();
        readonly List<string> gameEvents = new List<string>();
        /// <summary>
        /// Stays null until a settlement event arrives, so RunUntil can wait on it.
        /// </summary>
        ActivitySettlementInfo settlement;
        /// <summary>
        /// Nullable so a test can wait until the end event arrives and can assert that it has not
        /// arrived yet.
        /// </summary>
        HMGameEndEvent? ended;

        public MiniGameTests()
        {
            app = new Harness();
            // Cleared for the whole test and set back in Dispose, so every test starts and ends
            // with the same flag.
            HMTimer.USE_STOP_WATCH = false;
            // The agreement must be accepted before user info loads; Open and the expired-token
            // test rely on UserInfo being non-null.
            app.RunUntil(() => Harness.View<HMView_UserAgreement>() != null);
            app.Tap("AgreeBtn");
            app.RunUntil(() => DataManager.Instance.UserInfo != null);
        }

        public void Dispose()
        {
            HMTimer.USE_STOP_WATCH = true;
            app.Dispose();
        }

        void HMEventListener<HMNoteReachEvent>.OnHMEvent(HMNoteReachEvent e) => reached.Enqueue(e.NoteInfo);
        void HMEventListener<HMOnEvaluationEvent>.OnHMEvent(HMOnEvaluationEvent e) => judged.Add(e.Result);
        void HMEventListener<HMGameEvent>.OnHMEvent(HMGameEvent e) => gameEvents.Add(e.EventName);
        void HMEventListener<HMSettlementEvent>.OnHMEvent(HMSettlementEvent e) => settlement = e.SettlementInfo;
        void HMEventListener<HMGameEndEvent>.OnHMEvent(HMGameEndEvent e) => ended = e;

        /// <summary>Course 15 from the server, then the section of the game opened in its official play mode.</summary>
        void Open(string game)
        {
            // The reply replaces CourseInfo inside the callback, and the RunUntil below waits for
            // its units to appear.
            NetManager.Instance.Post<CourseInfo, CourseInfo>("course/get", new NetReq<CourseInfo>(new CourseInfo { courseId = 15 }),
                r => DataManager.Instance.CourseInfo = r.data);
            app.RunUntil(() => DataManager.Instance.CourseInfo.units != null);
            // Takes the first section of each lesson in the first unit and keeps the last one
            // whose first activity has the given name; Last throws if none matches.
            var section = DataManager.Instance.CourseInfo.units[0].lessons.Select(l => l.sections[0]).Last(s => s.activities[0].activityName == game);
            // Listeners are added before the timeline is shown, so no event from the opening
            // frames is missed.
            HMEventManager.AddListener<HMNoteReachEvent>(this);
            HMEventManager.AddListener<HMOnEvaluationEvent>(this);
            HMEventManager.AddListener<HMGameEvent>(this);
            HMEventManager.AddListener<HMSettlementEvent>(this);
            HMEventManager.AddListener<HMGameEndEvent>(this);
            // The mode is set before ShowTimeline, which is how the game view opens a section.
            DataManager.Instance.FreeModeData.SetMode(ActivityInfo.ActivityModeEnum.Normal);
            TimelineManager.Instance.ShowTimeline(section);
            app.RunUntil(() => HMGameManager.Instance.Status == HMGameManager.GameStatus.GameInProgress);
        }

        /// <summary>
        /// Passing true also finds inactive objects.
        /// </summary>
        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>(true);
        /// <summary>
        /// Animation names on tracks 0 and 1; an empty track gives null.
        /// </summary>
        static string[] Spine(string node) => Harness.Node(node).GetComponent<SkeletonAnimation>().state.Tracks.Items.Take(2).Select(e => e?.Animation.Name).ToArray();
        static bool Interactable(string node) => Harness.Node(node).GetComponent<Button>().interactable;

        /// <summary>Plays until `over`, tapping the button as each of the player's notes arrives: the first `hits`
        /// of them, the others are let pass.</summary>
        void TapNotes(int hits, Func<bool> over, Action<HMNoteInfo> onReach = null) => TapNotes(i => i < hits, over, onReach);

        /// <summary>
        /// The predicate gets a running index over the player's notes only, because seen++ runs
        /// only after the first two checks pass. For example, i =&gt; i != 2 taps every player note
        /// except the third. Waits for at most 60 per the RunUntil argument.
        /// </summary>
        void TapNotes(Func<int, bool> tap, Func<bool> over, Action<HMNoteInfo> onReach = null)
        {
            int seen = 0;
            app.RunUntil(() =>
            {
                while (reached.Count > 0)
                {
                    var note = reached.Dequeue();
                    onReach?.Invoke(note);
                    // A demo note was judged as it arrived; a player's note waits for the tap.
                    if (note.NeedEvaluate && note.Result == HMEvaluationResult.NONE && tap(seen++))
                        app.Tap("TapButton");
                }
                // Checked after draining, so notes that arrive on the final frame still get their
                // taps.
                return over();
            }, 60f);
        }

        /// <summary>
        /// Returns the single active heart, or null while none is shown; SingleOrDefault throws if
        /// two are active.
        /// </summary>
        static GameObject Heart()
        {
            var hearts = Harness.Node("Chat/Heart").transform;
            return Enumerable.Range(0, hearts.childCount).Select(i => hearts.GetChild(i).gameObject).SingleOrDefault(h => h.activeSelf);
        }

        [Fact]
        public void J21_FruitIsJuicedOnTheTapsAndTheRoundEndsWithTheJuiceDrunkAndAHappyHeart()
        {
            Open("HMA_FruitFactory");
            bool fingerShown = false;
            float tankBeforePour = 0;
            TapNotes(8, () => Heart() != null, n =>
            {
                fingerShown |= Find<HMFruitFactoryGamePlay>().FingerSppineAnim.gameObject.activeSelf;
                // Overwritten on every note, so after the loop it holds the tank level when the
                // last note arrived.
                tankBeforePour = Harness.Node("Machine/Tank/Juice").GetComponent<HMFruitJuice>().CurProgress;
            });
            // The demo bar judged itself, then all eight taps were on time.
            Assert.Equal(12, judged.Count(r => r == HMEvaluationResult.EXCELLENT));
            Assert.DoesNotContain(HMEvaluationResult.MISS, judged);
            Assert.True(fingerShown);
            Assert.Equal(0.9f, tankBeforePour, 3);
            Assert.Equal("Happy", Heart().name);
            // Once the heart is shown, both the tank and the glass are empty.
            Assert.Equal(0f, Harness.Node("Machine/Tank/Juice").GetComponent<HMFruitJuice>().CurProgress);
            Assert.Equal(0f, Harness.Node("Chat/Glass/Juice").GetComponent<HMFruitJuice>().CurProgress);
            app.RunUntil(() => settlement != null);
            // The body of the most recent activity log post.
            var log = app.Backend.Calls.Last(c => c.Cmd == "activity_log/add").Request["body"];
            Assert.Equal(1, (int)log["settlement"]);
            Assert.Equal(12, (int)log["excellent"]);
            Assert.Equal(3f, settlement.score);
            app.RunUntil(() => ended != null);
            Assert.Equal(HMGameManager.GameStatus.GameOver, HMGameManager.Instance.Status);
        }

        [Theory]
        [InlineData(6, "Happy")]
        [InlineData(5, "Sad")]
        public void FruitHeartIsHappyWhenHitsOutweighMissesByHalfTheTapsNotCountingTheDemo(int hits, string heart)
        {
            Open("HMA_FruitFactory");
            // With the eight player notes of J21, six hits and two misses differ by four, which is
            // half of eight, so the heart is happy; five hits and three misses differ by only two,
            // so it is sad.
            TapNotes(hits, () => Heart() != null);
            Assert.Equal(heart, Heart().name);
        }
    
        [Fact]
        public void J22_TapsSetHaksFaceTheTrolleyRollsBeforeEachNoteAndTheClimbEndsWithTheSummitAnimation()
        {
            Open("HMA_UpToMountain");
            var roll = Find<MoreMountains.Feedbacks.MMFeedbackSpineMix>();
            var faces = new List<string>();
            // Skips the third player note, so the third result should be a miss.
            TapNotes(i => i != 2, () => settlement != null, n =>
            {
                // The face is read when a note arrives, before any tap for that note.
                faces.Add(Spine("Hak")[1]);
                // The roll started in the last half of the note's beat, for what was left of it.
                Assert.Equal("Wheel/WheelRun", Spine("Trolley")[0]);
                Assert.InRange(roll.FeedbackDuration, 0.01f, 0.25f);
            });
            Assert.Equal(new[] { HMEvaluationResult.EXCELLENT, HMEvaluationResult.EXCELLENT, HMEvaluationResult.MISS }, judged.Take(3));
            Assert.Equal(13, judged.Count(r => r == HMEvaluationResult.EXCELLENT));
            // Faces when notes 3 and 4 arrive: regret for the missed one, happy again after the next tap.
            Assert.Equal(new[] { "FaceMotion/Regret", "FaceMotion/Happy" }, faces.Skip(3).Take(2));
            var log = app.Backend.Calls.Last(c => c.Cmd == "activity_log/add").Request["body"];
            // The three logged counts are compared together as a tuple.
            Assert.Equal((1, 13, 1), ((int)log["settlement"], (int)log["excellent"], (int)log["miss"]));

            // Waits for the summit face; the body, trolley and flag checks that follow are made on
            // that same frame.
            app.RunUntil(() => Spine("Hak")[1] == "BodyMotion/Front_Happy");
            Assert.Equal("BodyMotion/Front_Cheer", Spine("Hak")[0]);
            Assert.Equal("Wheel/WheelStop", Spine("Trolley")[1]);
            Assert.True(Harness.Node("Summit/Flag").activeSelf);
            // The game has not ended when the summit animation starts; the end comes later.
            Assert.Null(ended);
            app.RunUntil(() => ended != null);
            Assert.Equal(HMGameManager.GameStatus.GameOver, HMGameManager.Instance.Status);
        }

        /// <summary>
        /// Asserts that the drag landed. In these tests palette 0 gives a quarter note and palette
        /// 1 gives a rest.
        /// </summary>
        static void Drop(int palette, int slot) => Assert.True(TouchInput.DragTo(Harness.Node($"Palette/Icon_{palette}"), Harness.Node($"Slots/Icon_{slot}")));
        /// <summary>
        /// Sprite names of the four slot icons; an empty slot gives null.
        /// </summary>
        static string[] Slots() => Enumerable.Range(0, 4).Select(i => Harness.Node($"Slots/Icon_{i}/Icon").GetComponent<Image>().sprite?.name).ToArray();

        /// <summary>The rests and notes of each measure of the creation the server received.</summary>
        string[] Posted() => app.Backend.Calls.Last(c => c.Cmd == "student_creation/add").Request["body"]["score"]["Parts"][0]["Measures"].AsArray()
            .Select(m => string.Concat(m["MeasureElements"].AsArray().Select(e => e["Element"]["IsRest"] != null ? "r" : "q"))).ToArray();

        /// <summary>Taps save between two notes of a loop: the play stops until the server answers.</summary>
        void SaveInTheMiddleOfALoop()
        {
            // Clears the queue and waits for two new notes, so save is tapped between two notes of
            // a loop.
            reached.Clear();
            app.RunUntil(() => reached.Count == 2);
            app.Tap("BtnSave");
            // The timer stops on the same frame as the tap.
            Assert.False(HMTimer.Instance.IsRunning);
        }

        [Fact]
        public void J23_NotesDraggedIntoTheSlotsLoopWithTheDrumPlayWithTheBackingAndTheSavedCreationIsSettled()
        {
            Open("HMA_MusicCreation");
            Drop(0, 0);
            Drop(1, 1);
            Drop(0, 2);
            Drop(0, 3);
            Assert.Equal(new[] { "Quarter", "Rest", "Quarter", "Quarter" }, Slots());
            // Each drop logs Drag_ followed by the slot and then the palette index plus one. The
            // backing event follows only after the fourth slot is filled.
            Assert.Equal(new[] { "Drag_0_1", "Drag_1_2", "Drag_2_1", "Drag_3_1", "BGMAlolowStart" }, gameEvents);
            app.Tap("Item1");
            // Item1 picks the first drum, shown on the drum button's icon.
            Assert.Equal("Drum1", Harness.Node("BtnDrum/CycleBG/Icon").GetComponent<Image>().sprite.name);

            // The CD is tapped as the loop reaches its last note, before the loop would play again.
            reached.Clear();
            // Waits for the last note of the loop.
            app.RunUntil(() => reached.Any(n => n.IsLastNote));
            app.Tap("BtnCD");
            float started = Time.time;
            reached.Clear();
            app.RunUntil(() => Interactable("BtnSave"));
            // The whole template (two measures) played once with the backing before saving was allowed.
            Assert.InRange(Time.time - started, 3.5f, 3.6f);
            // The four slots, "qrqq", played twice.
            Assert.Equal("qrqqqrqq", string.Concat(reached.Select(n => n.Note.IsRest ? "r" : "q")));
            Assert.True(Interactable("BtnSound"));

            SaveInTheMiddleOfALoop();
            app.RunUntil(() => settlement != null);
            reached.Clear();
            // A further second with no arriving notes shows that the loop stays stopped after
            // settlement.
            app.Run(1f);
            Assert.Empty(reached);
            var body = app.Backend.Calls.Last(c => c.Cmd == "student_creation/add").Request["body"];
            // The instrument name, instrument type and activity id in the posted creation body.
            Assert.Equal(("大鼓", 1, "1501120101"), ((string)body["instrumentName"], (int)body["instrumentType"], (string)body["activityId"]));
            // Both posted measures repeat the four slots.
            Assert.Equal(new[] { "qrqq", "qrqq" }, Posted());
            app.RunUntil(() => ended != null);
            // The score is read from the end event's own settlement info.
            Assert.Equal(3f, ended.Value.SettlementInfo.score);
        }

        [Fact]
        public void ACreationFromLaterMeasuresRepeatsThemAndAnEmptyStartKeepsThePlayGoing()
        {
            // 2/4 at 120: C half | D E quarters | F half.
            const string Note = "<note><pitch><step>{0}</step><octave>5</octave></pitch><duration>{1}</duration><voice>1</voice><type>{2}</type></note>";
            // In 2/4 with one division per quarter, a half note lasts 2 and a quarter lasts 1, so
            // the measures hold C, then D E, then F.
            var read = HMScore.Read("<score-partwise><part-list><score-part id=\"P1\"><part-name>P</part-name></score-part></part-list><part id=\"P1\">" +
                "<measure number=\"1\"><attributes><divisions>1</divisions><time><beats>2</beats><beat-type>4</beat-type></time></attributes>" +
                "<direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type><sound tempo=\"120\"/></direction>" +
                string.Format(Note, "C", 2, "half") + "</measure><measure number=\"2\">" + string.Format(Note, "D", 1, "quarter") + string.Format(Note, "E", 1, "quarter") +
                "</measure><measure number=\"3\">" + string.Format(Note, "F", 2, "half") + "</measure></part></score-partwise>");
            // Read completes asynchronously, so frames are stepped until its task is done.
            app.RunUntil(() => read.IsCompleted);
            var notes = read.Result.NoteList;

            // The second and third measures fill the three measures of the score in turn.
            var created = new HMScoreCreator().Create(notes, notes.Skip(1).ToList());
            Assert.Equal("0D 0E 1F 2D 2E", string.Join(" ", created.Select(n => n.MeasureIndex + "" + n.Note.Pitch.Step)));

            // Status is set through reflection without calling Open, so the spawner runs outside
            // an opened game.
            typeof(HMGameManager).GetProperty(nameof(HMGameManager.Status)).SetValue(HMGameManager.Instance, HMGameManager.GameStatus.GameInProgress);
            HMEventManager.AddListener<HMNoteReachEvent>(this);
            var spawner = new GameObject("Spawner").AddComponent<HMScoreSpawner>();
            spawner.StartSpawn(notes, null);
            app.Run(0.1f);
            // The second call uses an empty list.
            spawner.StartSpawn(new List<HMNoteInfo>(), null);
            app.Run(1f);
            // At 120 quarters a minute, C lasts one second, so D falls at about 1.0 s and E at 1.5
            // s. Over the 1.1 s stepped, C and D arrive and E does not, which shows the empty
            // start did not stop the first play.
            Assert.Equal("CD", string.Concat(reached.Select(n => n.Note.Pitch.Step)));
        }

        [Fact]
        public void TheChosenDrumStillSoundsAfterTheCreationScreenIsHiddenAndShownAgain()
        {
            Open("HMA_MusicCreation");
            var screen = Find<HMAMusicCreationUICtrl>().gameObject;
            // Hiding and showing the screen runs its disable and enable paths before the drum is
            // chosen.
            screen.SetActive(false);
            screen.SetActive(true);
            app.Tap("Item1");
            Assert.True(Find<HMScorePlayer>().instrumentAudio.IsPlaying());
        }

        [Fact]
        public void CreationSlotsAreOverwrittenPlayWaitsForAllFourAndAFailedSaveResumesThePlay()
        {
            Open("HMA_MusicCreation");
            Drop(0, 0);
            // Dropping onto a filled slot replaces it, so slot 0 ends as a rest.
            Drop(1, 0);
            Drop(0, 1);
            Drop(0, 2);
            Assert.Equal(new[] { "Rest", "Quarter", "Quarter", null }, Slots());
            // Play stays disabled while any slot is empty.
            Assert.False(Interactable("BtnCD"));
            Drop(1, 3);
            Assert.True(Interactable("BtnCD"));
            app.Tap("BtnCD");
            // Save stays disabled until the loop has played once.
            Assert.False(Interactable("BtnSave"));
            app.RunUntil(() => Interactable("BtnSave"));

            // The token is replaced so that the save request fails.
            DataManager.Instance.UserInfo.token = "expired";
            SaveInTheMiddleOfALoop();
            app.RunUntil(() => app.Backend.Calls.Any(c => c.Cmd == "student_creation/add"));
            Assert.Equal(new[] { "rqqr", "rqqr" }, Posted());
            reached.Clear();
            // After the failure, notes arrive again with the timer running and no settlement.
            app.RunUntil(() => reached.Count > 0);
            Assert.True(HMTimer.Instance.IsRunning);
            Assert.Null(settlement);
        }
    }
}
