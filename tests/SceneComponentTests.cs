/*
 * Places single scene components from prefab-format text and drives them frame by frame to check
 * camera sizing, manual scaling, text filling, rich-text links, frame animation, the date picker,
 * the timeline menu, legacy music creation, note spawning and hitting, the count-in, event
 * dispatch, audio release and note movement. Each test writes its prefabs, scores and sprites into
 * a per-instance temporary folder, places them with Place and advances time with Frames, Until or
 * single PlayerLoop steps. The constructor resets and starts the player loop on this thread.
 * Dispose resets it again, restores the portrait 1080x1920 screen that the camera and scale tests
 * change, and deletes the folder. N and Score build the MusicXML the score-driven tests use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DaldeZo.VelsaTec;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Timeline;
using DaldeZo.VelsaTec.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace DaldeZo.Tests
{
    /// <summary>
    /// The components only a scene places: each is put on an object from text in the prefab format (fields set
    /// before Awake, as a scene loads them) and run by the player loop.
    /// </summary>
    public class SceneComponentTests : IDisposable
    {
        /// <summary>
        /// A unique folder per instance, since xUnit builds a new instance for every test.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "daldezo-scene-" + Guid.NewGuid().ToString("N"));

        public SceneComponentTests()
        {
            PlayerLoop.Reset();
            PlayerLoop.Init(); // this test's thread runs the frames, and awaits resume on it
            Directory.CreateDirectory(dir);
            AppDomain.CurrentDomain.Load("DaldeZo"); // component types are found by name in the loaded assemblies
        }

        public void Dispose()
        {
            // The loop is reset before the screen is put back, and the screen is put back because
            // several tests change the orientation and resolution.
            PlayerLoop.Reset();
            Screen.orientation = ScreenOrientation.Portrait;
            Screen.SetResolution(1080, 1920, true);
            Directory.Delete(dir, true);
        }

        GameObject Place(string text)
        {
            // Each prefab text gets its own random file name, so placements never overwrite one
            // another; the loaded asset is instantiated, so the test works on the copy.
            var file = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".prefab");
            File.WriteAllText(file, text);
            return Object.Instantiate(AssetLoader.Load<GameObject>(file));
        }

        static void Frames(float seconds)
        {
            // Whole 1/60 s frames until the sum reaches seconds; float rounding in the sum can add
            // one frame, so 0.5 s is about 30 frames.
            for (float t = 0; t < seconds; t += 1f / 60f) PlayerLoop.Step(1f / 60f);
        }

        // Runs frames until the condition holds (a score is read on a worker thread, as the kit does).
        static void Until(Func<bool> done)
        {
            // Caps the wait at 10 s of real time and sleeps 1 ms per frame so worker threads get a
            // turn; the final assert fails the test if the condition never held.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 10) { PlayerLoop.Step(1f / 60f); System.Threading.Thread.Sleep(1); }
            Assert.True(done());
        }

        static string Output(Action act)
        {
            // Console.Out is put back in finally even when the action throws, so later output does
            // not go into the capture.
            var old = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { act(); } finally { Console.SetOut(old); }
            return log.ToString();
        }

        [Fact]
        public void CamerasTakeTheirSizeFromTheScreen()
        {
            float Size(string component, string fields = "")
            {
                // Each camera is placed fresh and stepped one frame, so its size is worked out for
                // the current screen.
                var cam = Place($"Cam\n  + Camera\n  + {component}\n{fields}").GetComponent<Camera>();
                PlayerLoop.Step(1f / 60f);
                return cam.orthographicSize;
            }
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Screen.SetResolution(1920, 1080, true);
            // At 16:9 a 16-unit width spans 9 units of height, and half of that is the 4.5
            // asserted.
            Assert.Equal(4.5f, Size("CameraAdapter", "    vaildWidth = 16"), 3);
            Assert.Equal(4.5f, Size("CameraAutoSize"), 3);
            // A wider phone (19.5:9) shrinks towards the 4.1 target, a 4:3 tablet takes 6, narrower ones shrink towards 5.5.
            Screen.SetResolution(2340, 1080, true);
            Assert.Equal(4.096f, Size("CameraAutoSize"), 3);
            Screen.SetResolution(2048, 1536, true);
            Assert.Equal(6f, Size("CameraAutoSize"), 3);
            Screen.SetResolution(2000, 1300, true);
            Assert.Equal(5.615f, Size("CameraAutoSize"), 3);

            // CameraFit keeps the 16:9 design's width in view (5 at 16:9, whatever the pixel count), and refits when
            // the width or the height changes.
            var fit = Place("Cam\n  + Camera\n  + CameraFit").GetComponent<Camera>();
            PlayerLoop.Step(1f / 60f);
            Assert.Equal(5.778f, fit.orthographicSize, 3);
            Screen.SetResolution(960, 540, true);
            PlayerLoop.Step(1f / 60f);
            // 960x540 is exactly 16:9, so the size is back to 5.
            Assert.Equal(5f, fit.orthographicSize, 3);
            Screen.SetResolution(960, 720, true);
            PlayerLoop.Step(1f / 60f);
            // 960x720 is 4:3: 5 x (16/9) / (4/3) is about 6.667.
            Assert.Equal(6.667f, fit.orthographicSize, 3);

            // The portrait variant is checked on the same kinds of screen turned upright.
            Screen.orientation = ScreenOrientation.Portrait;
            Screen.SetResolution(1080, 1920, true);
            Assert.Equal(4.096f, Size("CameraAutoSizePortrait"), 3);
            Screen.SetResolution(1080, 2340, true);
            Assert.Equal(4.5f, Size("CameraAutoSizePortrait"), 3);
            Screen.SetResolution(1536, 2048, true);
            Assert.Equal(6f, Size("CameraAutoSizePortrait"), 3);
            Assert.Equal(3.375f, Size("CameraAdapter", "    vaildWidth = 5.0625"), 3);
        }

        [Fact]
        public void ManualScaleTakesTheEntryOfTheScreenRatio()
        {
            float Scale(int w, int h)
            {
                Screen.SetResolution(w, h, true);
                // Each call sets the resolution first and then places a new panel, so the scale is
                // picked for that screen.
                return Place("Panel\n  + RectTransform\n  + UIManualScale\n    scaleData = [{ width = 1920, height = 1080, scale = 1.2 }, { width = 2436, height = 1125, scale = 0.9 }]")
                    .transform.localScale.x;
            }
            // A portrait screen matches a landscape entry; wider than 2:1 falls back to the 2436x1125 entry; no match keeps 1.
            Assert.Equal(1.2f, Scale(1080, 1920));
            // 1125x2436 turned to landscape is exactly the 2436x1125 entry.
            Assert.Equal(0.9f, Scale(1125, 2436));
            Assert.Equal(0.9f, Scale(1080, 2400));
            // 1200x1600 is 4:3 and matches neither entry.
            Assert.Equal(1f, Scale(1200, 1600));
        }

        [Fact]
        public void MultiLanguageTextFillsItsTextMesh()
        {
            // The text carries escaped sequences rather than the characters; the asserted text
            // shows them turned into a real line break and U+3000, with LanExtra appended.
            var own = Place("Label\n  + TextMesh\n    text = \"Do\\\\nRe\\\\u3000\"\n  + MultiLanTextMesh\n    LanExtra = \"Mi\"\n    是否使用控件中字符 = true\n    是否换行 = true\n    是否带空格 = true");
            Assert.Equal("Do\nRe\u3000Mi", own.GetComponent<TextMesh>().text);

            // A text by id comes from ConfigManager's language lookup: the project has no language table.
            var byId = Place("Label\n  + RectTransform\n  + TextMeshProUGUI\n    text = \"placeholder\"\n  + MultiLanTextMesh\n    LanId = 10170203\n    是否是UI = true");
            // With no entry for the id the placeholder is replaced by an empty text.
            Assert.Equal("", byId.GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void RichTextLinkOpensItsUrl()
        {
            // The app supplies the UI stage and input the link tap needs; the agreement view
            // showing marks it as started.
            using var app = new Harness();
            app.RunUntil(() => Harness.View<HMView_UserAgreement>() != null);
            var text = Place("Rich\n  + RectTransform\n    sizeDelta = (800, 200)\n  + TextMeshProUGUI\n    text = \"See <link=\\\"https://www.daldezo.example/help.html\\\">help</link>.\"\n  + TestClickRichText\n    text = @.:TextMeshProUGUI");
            // Parented under the UI stage so taps reach it.
            text.transform.SetParent(Harness.Node("UIStage").transform, false);
            // A URL being opened is seen through the line it writes to the console.
            Assert.Contains("[OpenURL] https://www.daldezo.example/help.html", Output(() => TouchInput.TapLink(text, "https://www.daldezo.example/help.html")));
            // 390 px left of the centre of an 800-wide text is 10 px from its left edge, on the
            // plain words before the link, so nothing opens.
            Assert.DoesNotContain("[OpenURL]", Output(() => TouchInput.TapAt(text, TouchInput.ScreenPoint(text) - new Vector2(390, 0))));
        }

        [Fact]
        public void FrameAnimatorStepsItsFramesThenFinishes()
        {
            // Empty files are enough as sprite sources; sprite names come from the file names.
            foreach (var name in new[] { "walk_0", "walk_1", "walk_2", "jump_0" }) File.WriteAllBytes(Path.Combine(dir, name + ".png"), new byte[0]);
            // The jump frame sits between walk frames in the list, yet only the walk frames play.
            var go = Place($"Walker\n  + SpriteRenderer\n    sprite = <{dir}/walk_0.png>\n  + FrameAnimator\n" +
                $"    animateSprite = [<{dir}/walk_0.png>, <{dir}/jump_0.png>, <{dir}/walk_1.png>, <{dir}/walk_2.png>]\n" +
                "    AnimationNames = [\"walk\", \"jump\"]\n    defaultAnim = \"walk\"\n    framerate = 10\n    loop = false");
            var animator = go.GetComponent<FrameAnimator>();
            var renderer = go.GetComponent<SpriteRenderer>();
            int finished = 0;
            animator.FinishEvent += () => finished++;
            var shown = new List<string>();
            // 60 frames of 1/60 s make one second, enough at 10 frames per second to show three
            // frames and finish; each change of sprite is recorded once.
            for (int i = 0; i < 60; i++)
            {
                PlayerLoop.Step(1f / 60f);
                if (renderer.sprite.name != shown.LastOrDefault()) shown.Add(renderer.sprite.name);
            }
            Assert.Equal(new[] { "walk_0", "walk_1", "walk_2" }, shown);
            Assert.Equal(1, finished);
            // Without looping, finishing hides the renderer and disables the animator.
            Assert.False(renderer.enabled);
            Assert.False(animator.enabled);

            animator.Loop = true;
            animator.Replay();
            // 0.3 s at 10 frames per second is one pass of the three walk frames, which raises
            // FinishEvent again while looping and brings the sprite back to walk_0.
            Frames(0.3f);
            Assert.Equal(2, finished);
            Assert.True(renderer.enabled);
            Assert.Equal("walk_0", renderer.sprite.name);
        }

        [Fact]
        public void DatePickerReportsTheYearInFocus()
        {
            // Six rows 90 high, centred from 225 down to -225, fill the picker's 540 height.
            var rows = string.Concat(new[] { 225, 135, 45, -45, -135, -225 }.Select((y, i) =>
                $"    Row{i}\n      + RectTransform\n        anchoredPosition = (0, {y})\n        sizeDelta = (200, 90)\n      + TextMeshProUGUI\n      + DateItem\n"));
            var root = Place("Canvas\n  + Canvas\n  Picker\n    + RectTransform\n      sizeDelta = (200, 540)\n    + DragSelectDate\n      HYLimit = 270\n" + rows);
            var picker = root.GetComponentInChildren<DragSelectDate>();
            // Row2, centred at 45, is the row that is tapped and dragged.
            var row = root.transform.Find("Picker/Row2").gameObject;
            int arrived = 0;
            picker.ArriveCallBack = () => arrived++;

            picker.InitDate(DragSelectDate.DragSelectDateType.Year, 2000);
            Assert.Equal(2000, picker.GetFocusInt());
            Assert.Equal("2000", picker.GetFocusText());
            // Tapping raises ArriveCallBack once but keeps the year.
            TouchInput.Tap(row);
            Frames(0.1f);
            Assert.Equal(1, arrived);
            Assert.Equal(2000, picker.GetFocusInt());

            // A short swipe down turns the wheel to the year before; one up from the last year wraps to the first.
            TouchInput.Drag(row, 0, -162, 10);
            // 3 s lets the wheel coast and settle.
            Frames(3f);
            Assert.Equal(2, arrived);
            Assert.Equal(1999, picker.GetFocusInt());
            // Reset to 2000 before dragging the other way.
            picker.InitDate(DragSelectDate.DragSelectDateType.Year, 2000);
            TouchInput.Drag(row, 0, 162, 10);
            Frames(3f);
            // Going up from 2000 wraps round to 1911.
            Assert.Equal(1911, picker.GetFocusInt());
            Assert.Equal("1911", picker.GetFocusText());

            picker.InitDate(DragSelectDate.DragSelectDateType.Month, 12);
            Assert.Equal("03", picker.GetFocusText());
        }

        [Fact]
        public void TimelineMenuViewPausesAndResumesTheTimeline()
        {
            // A 60 s fixed-length playable keeps the timeline playing for the whole test.
            File.WriteAllText(Path.Combine(dir, "Section.playable"), "durationMode = FixedLength\nfixedDuration = 60\n");
            File.WriteAllText(Path.Combine(dir, "Section.prefab"), $@"Section
  + TimelineController
    Timelines = [@Director:PlayableDirector]
  Director
    + PlayableDirector
      playableAsset = <{dir}/Section.playable>
  Menu
    + Canvas
    + CanvasGroup
    + TimelineMenuView
      menuCanvasGroup = @Menu:CanvasGroup
");
            // The shared TimelineManager loads the section's prefab from its path and shows it.
            var timelines = Singleton<TimelineManager>.Instance;
            var section = new SectionInfo { prefabPath = Path.Combine(dir, "Section.prefab"), activities = new List<ActivityInfo>() };
            timelines.ShowTimeline(new List<SectionInfo> { section }, 0);
            TimelineMenuView menu = null;
            UnityEngine.Playables.PlayableDirector director = null;
            void Shown()
            {
                // Sets menu and director as it polls, and waits until the menu exists, the current
                // controller has a timeline, and that timeline is playing.
                Until(() => (menu = Object.FindObjectOfType<TimelineMenuView>()) != null && (director = timelines.GetCurrentTimelineController()?.GetCurTimeline()) != null && director.state == UnityEngine.Playables.PlayState.Playing);
            }
            Shown();
            // The menu starts hidden.
            Assert.Equal(0f, menu.menuCanvasGroup.alpha);

            menu.OnClickMenuBtn();
            Frames(0.5f);
            Assert.True(timelines.isPause);
            // Pausing also stops game time.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(UnityEngine.Playables.PlayState.Paused, director.state);
            Assert.Equal(1f, menu.menuCanvasGroup.alpha);
            Assert.True(menu.menuCanvasGroup.interactable);

            menu.OnClickResumeBtn();
            Frames(0.5f);
            Assert.False(timelines.isPause);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(UnityEngine.Playables.PlayState.Playing, director.state);
            Assert.Equal(0f, menu.menuCanvasGroup.alpha);

            // A second of play first, so a time under 1 s after the rewind shows it went back.
            Frames(1f);
            var first = menu;
            // Rewinding replaces the section, so a different menu object is expected.
            menu.OnClickRewindBtn();
            Shown();
            Assert.NotSame(first, menu);
            Assert.True(director.time < 1);

            menu.OnClickCloseBtn();
            // Closing removes the section along with its menu.
            Frames(0.1f);
            Assert.Null(Object.FindObjectOfType<TimelineMenuView>());
        }

        /// <summary>
        /// The score head shared by every test score: one part, P1.
        /// </summary>
        const string Head = "<score-partwise><part-list><score-part id=\"P1\"><part-name>P</part-name></score-part></part-list><part id=\"P1\">";
        /// <summary>
        /// One division per quarter, 4/4 at 120, so each measure is four quarters of 0.5 s, 2 s in
        /// all.
        /// </summary>
        const string Attr = "<attributes><divisions>1</divisions><time><beats>4</beats><beat-type>4</beat-type></time></attributes><sound tempo=\"120\"/>";

        // A quarter note (0.5 s at 120 bpm), or a rest, after staff text carrying the note's actions.
        static string N(string acts = null, bool rest = false) =>
            (acts == null ? "" : $"<direction><direction-type><words>{acts}</words></direction-type></direction>") +
            $"<note>{(rest ? "<rest/>" : "<pitch><step>C</step><octave>4</octave></pitch>")}<duration>1</duration><voice>1</voice><type>quarter</type></note>";

        /// <summary>
        /// Measures are numbered from 1 and only the first carries Attr: Score(a, b) gives measure
        /// 1 with Attr then a, and measure 2 with b.
        /// </summary>
        static string Score(params string[] measures) =>
            Head + string.Concat(measures.Select((m, i) => $"<measure number=\"{i + 1}\">{(i == 0 ? Attr : "")}{m}</measure>")) + "</part></score-partwise>";

        /// <summary>
        /// Layout lines shared by the palette and slot rows: spacing 50, children keep their own
        /// 100x100 size.
        /// </summary>
        const string Row = "      spacing = 50\n      childControlWidth = false\n      childControlHeight = false\n";

        // The legacy creation scene: palette and slot rows under the drag manager, and a play button. Chips are
        // dragged onto slots, play is tapped, and the audio source's clip is read at the given times after it.
        List<string> Create(string score, string[] chips, params float[] at)
        {
            // The score and the chip prefab go into the test folder; the scene text refers to both
            // by path.
            File.WriteAllText(Path.Combine(dir, "score.xml"), score);
            File.WriteAllText(Path.Combine(dir, "Icon.prefab"), "Icon\n  + RectTransform\n    sizeDelta = (100, 100)\n  + Image\n  + MusicCreationUIIcon\n  Text (TMP)\n    + RectTransform\n    + TextMeshProUGUI\n");
            // The Play button's click is wired to GameMusicCreation.PlayMusic on the root.
            var root = Place($@"Canvas
  + Canvas
  + MusicCreationUIMgr
    IconPrefab = <{dir}/Icon.prefab>
    DragIconParent = @Palette
    DragEndIconParent = @Slots
  + GameMusicCreation
    ScoreText = <{dir}/score.xml>
    MusicCreationUIMgr = @.:MusicCreationUIMgr
  Palette
    + RectTransform
      anchoredPosition = (0, 300)
      sizeDelta = (800, 100)
    + HorizontalLayoutGroup
{Row}  Slots
    + RectTransform
      anchoredPosition = (0, -300)
      sizeDelta = (800, 100)
    + HorizontalLayoutGroup
{Row}  Play
    + RectTransform
      anchoredPosition = (0, -600)
      sizeDelta = (200, 100)
    + Image
    + Button
      onClick += @.:DaldeZo.VelsaTec.GameMusicCreation.PlayMusic
");
            var slots = root.transform.Find("Slots");
            // Slots appear only once the score has been read on its worker thread.
            Until(() => slots.childCount > 0);
            // One more frame so the layout groups place chips and slots before any drag.
            PlayerLoop.Step(1f / 60f);
            for (int i = 0; i < chips.Length; i++)
            {
                // A null entry leaves that slot empty.
                if (chips[i] == null) continue;
                // The palette chip is found by its info text, such as Violin; First throws if no
                // chip carries it.
                var chip = root.transform.Find("Palette").Cast<Transform>().First(t => t.GetComponent<MusicCreationUIIcon>().GetInfo() == chips[i]);
                TouchInput.DragTo(chip.gameObject, slots.GetChild(i).gameObject);
                // Half a second for each drop to settle before the next drag.
                Frames(0.5f);
            }
            TouchInput.Tap(root.transform.Find("Play").gameObject);
            var source = root.GetComponent<AudioSource>();
            var heard = new List<string>();
            // time carries across samples, so each entry of at is a time after the tap, not a gap
            // from the last sample.
            float time = 0;
            foreach (var when in at)
            {
                // Frames are stepped up to each sample time; at 1/60 s the clip is read on the
                // first frame at or past it.
                for (; time < when; time += 1f / 60f) PlayerLoop.Step(1f / 60f);
                // A dash stands for no clip on the source.
                heard.Add(source.clip == null ? "-" : source.clip.name);
            }
            return heard;
        }

        [Fact]
        public void LegacyCreationPlaysEachSlotsInstrumentClip()
        {
            // Two slots: notes 1-2 (1 s) and note 3 (0.5 s); slot n plays the chosen instrument's clip n.
            var score = Score(N("乐器:Piano#Violin\n音频开始") + N("音频结束") + N("音频开始\n音频结束") + N());
            // At 0.5 s the first slot plays Violin1; at 1.25 s, inside note 3 (1.0 to 1.5 s),
            // Piano2; at 2.5 s, past the last slot, the source still holds Piano2.
            Assert.Equal(new[] { "Violin1", "Piano2", "Piano2" }, Create(score, new[] { "Violin", "Piano" }, 0.5f, 1.25f, 2.5f));
        }

        [Fact]
        public void LegacyCreationRepeatsTheRhythmWithItsRests()
        {
            // A one-measure pattern opening with a rest, repeated over the score's two measures, then silent.
            var score = Score(N("节奏:Drum#Clap", true) + N() + N() + N("音频结束"), N() + N() + N() + N());
            // Samples fall midway through each quarter: 0.25 to 1.75 s is measure 1 and 2.25 to
            // 3.75 s its repeat in measure 2, each opening silent on the rest; at 4.5 s, past
            // both, the last clip, Drum, is still on the source.
            Assert.Equal(new[] { "-", "Drum", "Clap", "Drum", "-", "Drum", "Clap", "Drum", "Drum" },
                Create(score, new[] { null, "Drum", "Clap", "Drum" }, 0.25f, 0.75f, 1.25f, 1.75f, 2.25f, 2.75f, 3.25f, 3.75f, 4.5f));
        }

        /// <summary>
        /// Forwards each event to On, so a test can subscribe a lambda to any struct event type.
        /// </summary>
        sealed class Listener<T> : HMEventListener<T> where T : struct
        {
            public Action<T> On;
            public void OnHMEvent(T e) => On(e);
        }

        [Fact]
        public void TapGamePlacedWithAScorePathLoadsAndStartsIt()
        {
            File.WriteAllText(Path.Combine(dir, "game.xml"), Score(N() + N() + N() + N()));
            var ready = new List<HMScoreReadyEvent>();
            // Ready events are collected so the load can be awaited with Until.
            var listener = new Listener<HMScoreReadyEvent> { On = ready.Add };
            HMEventManager.AddListener(listener);
            // DelayTime 0 starts the game as soon as the score is read.
            Place($"Game\n  + HMGame\n    ScorePath = \"{dir}/game.xml\"\n    DelayTime = 0");
            Until(() => ready.Count > 0);
            HMEventManager.RemoveListener(listener);
            // The four quarters of the single measure.
            Assert.Equal(4, ready[0].NoteList.Count);
        }

        [Fact]
        public void NotesThatStandStillAreDueOnTheBeatsTheSpawnerReachesWhateverTheFrameRate()
        {
            File.WriteAllText(Path.Combine(dir, "static.xml"), Score(N() + N() + N() + N(), N() + N() + N() + N()));
            var reached = new Dictionary<HMNoteInfo, float>();
            var due = new Dictionary<HMNoteInfo, float>();
            // Reach times are read from the same HMTimer clock the due times are worked out on.
            var listener = new Listener<HMNoteReachEvent> { On = e => reached[e.NoteInfo] = HMTimer.Instance.ElapsedSeconds };
            HMEventManager.AddListener(listener);
            // Off the stopwatch so HMTimer follows the stepped frames; restored in finally.
            HMTimer.USE_STOP_WATCH = false;
            try
            {
                Place($"Game\n  + HMGame\n    ScorePath = \"{dir}/static.xml\"\n    DelayTime = 0\n  + HMNoteSpawner");
                // Long frames: each spawn comes up to a frame late.
                for (int i = 0; i < 300 && reached.Count < 8; i++)
                {
                    // 0.07 s frames are over four times 1/60 s; the loop ends once all eight notes
                    // are reached or after 300 frames.
                    PlayerLoop.Step(0.07f);
                    System.Threading.Thread.Sleep(1);
                    foreach (var note in Object.FindObjectsOfType<HMNote>())
                        if (note.GetNoteInfo() is HMNoteInfo info && !due.ContainsKey(info)) due[info] = HMTimer.Instance.ElapsedSeconds + info.ReachTime;
                }
            }
            finally
            {
                HMTimer.USE_STOP_WATCH = true;
                HMEventManager.RemoveListener(listener);
            }
            // Read the frame after its spawn, a note is due up to that frame after the reach.
            Assert.Equal(8, due.Count);
            // Each note is reached at most 1 ms after its due time and at most 0.08 s, just over
            // one 0.07 s frame, before it.
            Assert.All(due, d => Assert.InRange(reached[d.Key] - d.Value, -0.08f, 0.001f));
        }

        [Fact]
        public void ANoteThatStandsStillAndIsHitEarlyShowsItsHitUntilItWasDueThenLeaves()
        {
            File.WriteAllText(Path.Combine(dir, "hit.xml"), Score(N() + N() + N() + N()));
            HMTimer.USE_STOP_WATCH = false;
            try
            {
                // The spawner builds its notes from the inactive Note template, whose quarter hit
                // object is the inactive Hit child.
                Place($"Game\n  + HMGame\n    ScorePath = \"{dir}/hit.xml\"\n    DelayTime = 0\n  + HMNoteSpawner\n    MusicNote = @Note\n" +
                    "  Note [inactive]\n    + HMNote\n      HitNotes = [{ key = Quarter, value = @Note/Hit }]\n    Hit [inactive]\n");
                HMNote note = null;
                Until(() => (note = Object.FindObjectsOfType<HMNote>().FirstOrDefault(n => n.GetNoteInfo()?.NoteIndex == 0)) != null);
                while (note.GetNoteInfo().ReachTime > 0.1f) PlayerLoop.Step(1f / 60f);
                // Evaluate grades on the current frame; 0.1 s early still grades EXCELLENT.
                Singleton<HMEvaluator>.Instance.Evaluate();
                Assert.Equal(HMEvaluationResult.EXCELLENT, note.GetNoteInfo().Result);
                Assert.True(note.transform.Find("Hit").gameObject.activeSelf);
                // 0.2 s takes the clock past the note's due time.
                Frames(0.2f);
                // Gone, or pooled again for a later note.
                Assert.False(note.gameObject.activeSelf && note.GetNoteInfo().NoteIndex == 0);
            }
            finally
            {
                HMTimer.USE_STOP_WATCH = true;
            }
        }

        [Fact]
        public void TheCountInShowsEachBeatThenStart()
        {
            // Two measures give the count-in a score to lead into; the staff text sits on the
            // first note.
            File.WriteAllText(Path.Combine(dir, "count.xml"), Score(N("倒计时:4") + N() + N() + N(), N() + N() + N() + N()));
            HMTimer.USE_STOP_WATCH = false;
            var shown = new List<string>();
            try
            {
                var count = Place($"Game\n  + HMGame\n    ScorePath = \"{dir}/count.xml\"\n    DelayTime = 0\n  + HMNoteSpawner\n    Countdown = @Countdown\n  Countdown\n    count\n")
                    .transform.Find("Countdown/count");
                // Waits for the first count label, since the score loads on a worker thread.
                Until(() => count.GetComponentsInChildren<TextMeshPro>().Any());
                // 240 frames make 4 s, enough for the labels to run out; each distinct joined
                // label is recorded once, an empty string when none shows.
                for (int i = 0; i < 240; i++)
                {
                    string label = string.Concat(count.GetComponentsInChildren<TextMeshPro>().Select(t => t.text));
                    if (label != shown.LastOrDefault()) shown.Add(label);
                    PlayerLoop.Step(1f / 60f);
                }
            }
            finally
            {
                HMTimer.USE_STOP_WATCH = true;
            }
            Assert.Equal(new[] { "4", "3", "2", "1", "开始", "" }, shown);
        }

        /// <summary>
        /// An empty event type used only by the dispatch test.
        /// </summary>
        struct Ping { }

        [Fact]
        public void AListenerThatStopsListeningWhileHandlingAnEventLeavesTheNextOneItsCall()
        {
            var heard = new List<string>();
            Listener<Ping> first = null;
            // first removes itself while its own event is being dispatched.
            first = new Listener<Ping> { On = e => { heard.Add("first"); HMEventManager.RemoveListener(first); } };
            var second = new Listener<Ping> { On = e => heard.Add("second") };
            HMEventManager.AddListener(first);
            HMEventManager.AddListener(second);
            // Both are called once each: the removal during dispatch must not skip second.
            HMEventManager.TriggerEvent(new Ping());
            // Only second needs removing by hand; first already removed itself.
            HMEventManager.RemoveListener(second);
            Assert.Equal(new[] { "first", "second" }, heard);
        }

        [Fact]
        public void AudioBinderPlaysItsClip()
        {
            // 2400 samples at 48 kHz last 0.05 s, so the 200 ms sleep below outlasts the clip.
            var clip = AudioClip.Create("Chime", 2400, 1, 48000, false);
            // Another user of the clip shares the binder's source.
            var source = Singleton<AudioManager>.Instance.LoadAudio(clip);
            var binder = new TeltavikAudioDataBinder { clip = clip, volume = 0.5f };
            binder.Load();
            binder.Play();
            // Played through the binder, the shared source reports playing at the binder's 0.5
            // volume.
            Assert.True(source.IsPlaying());
            Assert.Equal(0.5f, ((TeltavikOboeAudioSource)source).GetPlayer().Volume);
            System.Threading.Thread.Sleep(200);
            Assert.False(source.IsPlaying());
            binder.Dispose();
            // Disposing gives back only the binder's reference, leaving the test's one.
            Assert.Equal(1, source.referenceCount);

            // Binders left to the collector: a disposed one is not released again, and one never disposed is
            // released by the next frame of the main thread, not on the finalizer's thread.
            Abandon(clip, true);
            Abandon(clip, false);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Finalizers have run and the count is still 2, so the release did not happen on the
            // finalizer thread.
            Assert.Equal(2, source.referenceCount);
            PlayerLoop.Step(1f / 60f);
            Assert.Equal(1, source.referenceCount);
            // Gives back the test's own reference.
            source.Release();
        }

        /// <summary>
        /// No inlining keeps each binder local to Abandon's frame, so nothing in the calling test
        /// keeps it reachable when GC.Collect runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void Abandon(AudioClip clip, bool dispose)
        {
            var binder = new TeltavikAudioDataBinder { clip = clip };
            binder.Load();
            if (dispose) binder.Dispose();
        }

        [Fact]
        public void NoteMoveReachesItsTargetInTheNotesTime()
        {
            var go = Place("Note\n  + MoreMountains.InfiniteRunnerEngine.NoteMove");
            var move = go.GetComponent<MoreMountains.InfiniteRunnerEngine.NoteMove>();
            // currentTime 0.5 gives the note half a second to reach its target.
            var data = new MoreMountains.InfiniteRunnerEngine.NoteData { currentTime = 0.5f };
            MoreMountains.InfiniteRunnerEngine.NoteData reached = null;
            move.Init(new Vector3(3, 0, 0), data, d => reached = d);
            // Not there at 0.45 s; by 0.55 s the callback has handed back the same data object.
            Frames(0.45f);
            Assert.Null(reached);
            Frames(0.1f);
            Assert.Same(data, reached);

            // Moved at half the way per second: there after two seconds, and then done.
            bool done = false;
            // Frames count from the coroutine's start: 1.9 s is short of 2 s and 2.1 s past it.
            move.StartCoroutine(move.MoveObject(go.transform.position, Vector3.zero, go.transform, 0.5f, null, () => done = true));
            Frames(1.9f);
            Assert.False(done);
            Frames(0.2f);
            Assert.True(done);
        }
    }
}
