/*
 * Exercises the metronome home screen, its four theme pages and the home bar through the harness.
 * Home starts the app, either fresh through the agreement or later from a saved data path, and
 * waits for a ready metronome. Tick events from EventCenter are recorded with their DSP clock
 * time, so tempo and accent are checked as measured intervals and beat indexes. The actual Oboe
 * players and the audio filter are reached by reflection, where sound must be checked. Some tests
 * skip the harness and drive PlayerLoop directly, and must reset it themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DaldeZo.Start;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.UI;
using LightKit.UI;
using Oboe.Clip;
using Stubs.Backend;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>The metronome home screen (J04), its theme pages (J05) and the home bar (J06).</summary>
    public class MetronomeTests
    {
        /// <summary>A first run (agreement accepted, guest) up to a ready metronome and the home bar's own sign-in
        /// done, or a later start on dataPath up to a ready metronome.</summary>
        static Harness Home(string dataPath = null)
        {
            // A null dataPath makes a fresh start, which stops at the agreement.
            var app = new Harness(dataPath);
            if (dataPath == null)
            {
                app.RunUntil(() => Harness.View<HMView_UserAgreement>() != null);
                app.Tap("AgreeBtn");
            }
            // A fresh start also waits for the home bar's own sign-in: two recommendation calls
            // and the promotion tab. A later start only waits for the metronome and its play
            // button's sprite.
            app.RunUntil(() => Harness.View<HMView_Metronome>() != null && Image("PauseBtn").sprite != null
                && (dataPath != null || app.Backend.Calls.Count(c => c.Cmd == "recommend/gets_by_scene") == 2 && Host.FindNode("ADTog") != null));
            return app;
        }

        static string Text(string path) => Harness.Node(path).GetComponent<TMP_Text>().text;
        static Image Image(string path) => Harness.Node(path).GetComponent<Image>();
        static MetronomeData Settings => DataManager.Instance.MetronomeData;
        static bool Ticking => Harness.View<AudioFilterMetronome>().running;
        static bool Shown<T>() where T : ViewBase => Harness.View<T>()?.IsVisible == true;

        static List<(double time, bool strong, int index, bool first)> RecordTicks()
        {
            // Each entry holds the DSP time when the tick was broadcast, its accent, its beat
            // index and whether it is the first tick of its beat.
            var ticks = new List<(double, bool, int, bool)>();
            EventCenter.Instance.AddListener<BroadMetronomeData>(EventCenter.EventType.BroadMetronomeData,
                d => ticks.Add((AudioSettings.dspTime, d.isStrong, d.index, d.isFirstInTypes)));
            return ticks;
        }

        /// <summary>The Oboe player AudioManager holds for the clip of that name.</summary>
        static OboeAudioClipPlayer Player(string clip)
        {
            // Reflection reads private fields on AudioManager and AudioPlayBase to reach the Oboe
            // source whose clip has that name. Single throws if the clip is loaded twice or not at
            // all.
            const BindingFlags Own = BindingFlags.Instance | BindingFlags.NonPublic;
            var oboe = typeof(AudioManager).GetField("teltavikOboeAudioPlay", Own).GetValue(AudioManager.Instance);
            var sources = (Dictionary<int, TeltavikAudioSource>)typeof(AudioPlayBase).GetField("sourceDic", Own).GetValue(oboe);
            return sources.Values.OfType<TeltavikOboeAudioSource>().Single(s => s.teltavikAudioData.audioClip.name == clip).GetPlayer();
        }

        static List<BackendServer.Call> Logs(Harness app) => app.Backend.Calls.Where(c => c.Cmd == "activity_log/add").ToList();

        static string Printed(Action act)
        {
            // Console output is captured while act runs, and the old writer is put back in finally
            // even if act throws.
            var old = System.Console.Out;
            var text = new StringWriter();
            System.Console.SetOut(text);
            try { act(); }
            finally { System.Console.SetOut(old); }
            return text.ToString();
        }

        [Fact]
        public void PlayTicksAtTheTempoWithTheAccentThroughOboe()
        {
            using var app = Home();
            Assert.Equal("80", Text("BtnBpmSeclect/Number"));
            Assert.Equal("Andante", Text("BtnBpmSeclect/Title"));
            Assert.Equal("Play", Image("PauseBtn").sprite.name);
            app.Tap("BeatBtn");
            // Beat option 2 gives four beats, shown as 4. The accent is then switched on, so beat
            // 0 is strong.
            app.Tap("BeatSeclect/Content/2");
            app.Tap("BeatSeclect/GoBtn");
            app.Tap("Accent/Btn");
            Assert.Equal("4", Text("BeatBtn/Icon/High"));
            var strong = Player("Click_strong");
            var weak = Player("Click_weak");
            var sounding = new List<(bool strong, bool weak)>();
            var ticks = RecordTicks();
            // Added after RecordTicks, so at each tick it samples which Oboe player is already
            // sounding.
            EventCenter.Instance.AddListener<BroadMetronomeData>(EventCenter.EventType.BroadMetronomeData, d => sounding.Add((strong.Playing, weak.Playing)));

            app.Tap("PauseBtn");
            app.Run(3.1f);
            app.Tap("PauseBtn");

            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, ticks.Select(t => t.index));
            Assert.All(ticks, t => Assert.Equal(t.index == 0, t.strong));
            // Each gap between ticks must be within 0.02 s of 0.75.
            Assert.All(ticks.Zip(ticks.Skip(1)), p => Assert.InRange(p.Second.time - p.First.time, 0.73, 0.77));
            Assert.All(ticks.Zip(sounding), p => Assert.True(p.First.strong ? p.Second.strong : p.Second.weak));
            app.RunUntil(() => Logs(app).Count == 1);
            var log = Logs(app)[0].Request["body"];
            Assert.Equal("1601010101", log["activityId"].ToString());
            // Stopping sends one play log for the activity, marked complete.
            Assert.Equal(1, (int)log["complete"]);
            Assert.False(Ticking);
            // the mixer plays each clip to its end, which stops its player
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while ((strong.Playing || weak.Playing) && clock.Elapsed.TotalSeconds < 5) System.Threading.Thread.Sleep(5);
            // Stopping the metronome leaves the clips sounding. Each player only stops when its
            // clip runs out, so this waits up to 5 s of real time.
            Assert.False(strong.Playing || weak.Playing);

            // without the accent, beat 1 sounds weak too
            sounding.Clear();
            // Accent off: 1 s gives ticks at 0 and 0.75, and both sound only the weak click.
            app.Tap("Accent/Btn");
            app.Tap("PauseBtn");
            app.Run(1f);
            Assert.Equal(new[] { (false, true), (false, true) }, sounding);
        }

        [Fact]
        public void MemberMovesOverTheFourThemePagesOncePreferencesAreSet()
        {
            using var app = Home();
            const string phone = "13800000006";
            // An SMS sign-in with the backend's last code for this number turns the guest into a
            // member, with userType above 1.
            NetManager.Instance.Post<SendSmsCodeInfo, SmsCodeInfo>("user/sms_captcha", new NetReq<SendSmsCodeInfo>(new SendSmsCodeInfo { mobile = phone }), null);
            app.RunUntil(() => app.Backend.LastSmsCode(phone) != null);
            NetManager.Instance.Post<LoginInfo, UserInfo>("user/login", new NetReq<LoginInfo>(new LoginInfo { loginType = 3, phone = phone, code = app.Backend.LastSmsCode(phone) }),
                r => DataManager.Instance.UserInfo = r.data);
            app.RunUntil(() => DataManager.Instance.UserInfo?.userType > 1);
            var content = (RectTransform)Harness.Node("Themes/Content").transform;

            app.Tap("RButton");
            app.Tap("RButton");
            app.Run(1f);
            Assert.Equal(2, Settings.ThemeIndex);
            // Pages are 1080 wide, so theme index 2 puts the content at 2 × -1080 = -2160.
            Assert.Equal(-2160f, content.anchoredPosition.x, 0.5f);
            // Moving past page 2 needs preferences. The swipe leaves the page where it is and
            // opens the preference view.
            TouchInput.Drag(Harness.Node("Themes"), -600, 0);
            app.Run(1f);
            Assert.Equal(2, Settings.ThemeIndex);
            Assert.Equal(-2160f, content.anchoredPosition.x, 0.5f);
            Assert.True(Shown<HMView_UserPreference>());

            UIManager.Hide<HMView_UserPreference>();
            // Setting a role through the backend unlocks the pages beyond 2; the callback also
            // triggers a new home-button recommendation request.
            NetManager.Instance.Post<MetronomePreferenceInfo, NetManager.EmptyBody>("metronome/set_preference",
                new NetReq<MetronomePreferenceInfo>(new MetronomePreferenceInfo { role = "音乐老师" }),
                r => EventCenter.Instance.Broadcast(EventCenter.EventType.GetRecommendListByScene_APP_HOME_BUTTON));
            app.RunUntil(() => DataManager.Instance.MetronomePreferenceInfo?.role != null);
            app.Tap("RButton");
            app.Run(1f);
            Assert.Equal(3, Settings.ThemeIndex);
            Assert.Equal(-3240f, content.anchoredPosition.x, 0.5f);
            // Page 3 is the last (-3240), so the right arrow hides there.
            Assert.False(Harness.Node("SafeArea0").transform.Find("RButton").gameObject.activeSelf);
            app.Tap("LButton");
            // Left arrow to 2, then a right swipe to 1 at -1080.
            TouchInput.Drag(Harness.Node("Themes"), 600, 0);
            app.Run(1f);
            Assert.Equal(1, Settings.ThemeIndex);
            Assert.Equal(-1080f, content.anchoredPosition.x, 0.5f);
        }

        [Fact]
        public void HomeBarPausesForTheGamesAndOpensThePromotion()
        {
            using var app = Home();
            // Starts the metronome, then waits for both home-bar tabs.
            app.Tap("PauseBtn");
            app.RunUntil(() => Host.FindNode("GamesTog") != null && Host.FindNode("ADTog") != null);

            app.Tap("GamesTog");
            // Switching to games pauses the metronome. Coming back to the metronome tab resumes
            // it, because the pause came from the tab and not from the user.
            Assert.True(Settings.IsPause);
            Assert.False(Ticking);
            app.Tap("MetronomeTog");
            Assert.False(Settings.IsPause);
            Assert.True(Ticking);

            // The promotion tab stops ticking while its panel is open. Its market button logs an
            // OpenURL line, and closing the panel resumes ticking.
            app.Tap("ADTog");
            app.Run(1f);
            Assert.False(Ticking);
            Assert.Equal("DaldeZo 音乐课", Text("Frame/Title"));
            Assert.Equal("AD_AppHome", Image("Frame/AdImage").sprite.name);
            Assert.Contains("[OpenURL] market://details?id=com.daldezo.velsatec.course", Printed(() => app.Tap("Frame/GoToAppMarketBtn")));
            app.Tap("Frame/BackBtn");
            app.Run(1f);
            Assert.False(Shown<HMView_VelsaTecADPanel>());
            Assert.True(Ticking);
        }

        [Fact]
        public void DirectJumpOpensTheMarketWithoutThePanel()
        {
            using var app = Home();
            app.Tap("PauseBtn");
            app.RunUntil(() => Host.FindNode("ADTog") != null);
            // With directJump set on the first home-button recommendation, the tab opens the
            // market straight away and never shows the panel.
            DataManager.Instance.RecommendInfoDict[RecommendSceneEnum.APP_HOME_BUTTON][0].directJump = 1;
            Assert.Contains("[OpenURL] market://details?id=com.daldezo.velsatec.course", Printed(() => app.Tap("ADTog")));
            app.Run(1f);
            Assert.False(Shown<HMView_VelsaTecADPanel>());
            Assert.True(Ticking);
        }

        [Fact]
        public void TempoStaysBetween30And280()
        {
            using var app = Home();
            // Dragging the slider handle to one end clamps at 280; BpmAdd at 280 stays 280.
            TouchInput.Drag(Harness.Node("Slider/Handle"), 0, -1000);
            Assert.Equal("280", Text("BtnBpmSeclect/Number"));
            app.Tap("BtnBpmSeclect");
            app.Tap("BpmAdd");
            Assert.Equal("280", Text("BpmSeclect/Bpm"));
            // Dragging to the other end clamps at 30, shown as Larghissimo. Holding reduce for 1.5
            // s keeps it at 30.
            TouchInput.Drag(Harness.Node("Slider/Handle"), 0, 1000);
            Assert.Equal("30", Text("BtnBpmSeclect/Number"));
            Assert.Equal("Larghissimo", Text("BtnBpmSeclect/Title"));
            app.Tap("BtnBpmSeclect");
            app.Tap("BpmReduce");
            TouchInput.Press(Harness.Node("BpmReduce"));
            app.Run(1.5f);
            TouchInput.Release(Harness.Node("BpmReduce"));
            Assert.Equal("30", Text("BpmSeclect/Bpm"));
            // Holding add for 1.5 s repeats the step, from 30 to 40.
            TouchInput.Press(Harness.Node("BpmAdd"));
            app.Run(1.5f);
            TouchInput.Release(Harness.Node("BpmAdd"));
            Assert.Equal(40, Settings.Bpm);
            Assert.Equal("40", Text("BtnBpmSeclect/Number"));
        }

        [Fact]
        public void TipShowsAbove208OnlyWhileRunning()
        {
            using var app = Home();
            TouchInput.Drag(Harness.Node("Slider/Handle"), 0, -1000);
            app.Tap("BtnBpmSeclect");
            while (Settings.Bpm > 208) app.Tap("BpmReduce");
            app.Tap("PauseBtn");
            app.Run(0.6f);
            Assert.False(Shown<HMView_MetronomeTip>());
            // 209 while running shows the tip. It hides again within 2 s.
            app.Tap("BpmAdd");
            app.Run(0.6f);
            Assert.True(Shown<HMView_MetronomeTip>());
            Assert.StartsWith("你的速度太快了", Text("DownBg/ContentText"));
            app.Run(2f);
            Assert.False(Shown<HMView_MetronomeTip>());
        }

        [Fact]
        public void EverySettingIsRestoredOnTheNextStart()
        {
            string data;
            using (var first = Home())
            {
                data = first.DataPath;
                // Beat option 1 and rhythm type option 1, accent on, the next click sound, one
                // BpmAdd (80 to 81), one theme page right, then play. set_timbre must send timbre
                // 1.
                first.Tap("BeatBtn");
                first.Tap("BeatSeclect/Content/1");
                first.Tap("BeatSeclect/GoBtn");
                first.Tap("RhythmTypeBtn");
                first.Tap("RhythmTypeSeclect/Content/1");
                first.Tap("RhythmTypeSeclect/GoBtn");
                first.Tap("Accent/Btn");
                first.Tap("ChangeMetronomeAudioBtn");
                first.Tap("BtnBpmSeclect");
                first.Tap("BpmAdd");
                first.Tap("BpmSeclect/OkBtn");
                first.Tap("RButton");
                first.Tap("PauseBtn");
                first.RunUntil(() => first.Backend.Calls.Any(c => c.Cmd == "metronome/set_timbre"));
                Assert.Equal(1, first.Backend.Calls.Single(c => c.Cmd == "metronome/set_timbre").Request["body"]["timbreId"].GetValue<int>());
            }
            using var app = Home(data);
            // A restored running state plays at once, so this tap stops it and the next one starts
            // it with ticks recorded.
            app.Tap("PauseBtn");
            var ticks = RecordTicks();
            app.Tap("PauseBtn");
            app.Run(2.2f);
            // Every setting comes back: 81 BPM, three beats, ti-ti, accent on, Click1, theme page
            // 1 at -1080. Play was left on, so the button shows Pause.
            Assert.Equal("81", Text("BtnBpmSeclect/Number"));
            Assert.Equal("3", Text("BeatBtn/Icon/High"));
            Assert.Equal("ti-ti", Image("RhythmTypeBtn/Icon").sprite.name);
            Assert.Equal("开", Text("Accent/Btn/Text1"));
            Assert.Equal("Click1", Image("ChangeMetronomeAudioBtn/Icon").sprite.name);
            Assert.Equal(-1080f, ((RectTransform)Harness.Node("Themes/Content").transform).anchoredPosition.x, 0.5f);
            Assert.Equal("Pause", Image("PauseBtn").sprite.name);
            // one 3/4 measure of ti-ti: each beat and its half
            Assert.Equal(new[] { 0, 0, 1, 1, 2, 2 }, ticks.Take(6).Select(t => t.index));
            // At 81 BPM a beat is about 0.74 s. The first 6 ticks, two per beat, come within the
            // 2.2 s run.
            Assert.Equal(new[] { true, false, true, false, true, false }, ticks.Take(6).Select(t => t.first));
        }

        [Fact]
        public void ARhythmTypeChangedBeforeItsHalfBeatKeepsTheClicksGoing()
        {
            // Runs without the harness, driving the filter's OnAudioFilterRead directly with
            // stereo buffers.
            PlayerLoop.Reset();
            PlayerLoop.Init();
            var go = new GameObject("AudioFilter");
            var filter = go.AddComponent<AudioFilterMetronome>();
            filter.audioSource = go.AddComponent<AudioSource>();
            // One frame steps the new component into life before it is disabled.
            PlayerLoop.Step(1f / 60f);
            filter.enabled = false; // the buffers are handed over here, with the audio clock standing still
            var read = typeof(AudioFilterMetronome).GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.NonPublic);
            // Asks the filter to fill frames × 2 interleaved samples, as the audio thread would.
            float[] Buffer(int frames)
            {
                var data = new float[frames * 2];
                read.Invoke(filter, new object[] { data, 2 });
                return data;
            }
            // 60 BPM with a half beat at progress 0.5 (ti-ti); the first 1000 frames pass the
            // start of the beat.
            filter.SetBPM(60);
            filter.SetRhythmTypeProgress(new[] { 0f, 0.5f });
            filter.Begin();
            Buffer(1000);
            // ti-ti becomes ta while the half beat is pending: the next beat (1 s on) still clicks
            filter.SetRhythmTypeProgress(new float[1]);
            // Frame 48000 of the next buffer is sample 96000. A click above 0.1 in the 200 samples
            // there shows the next beat still sounds after the change.
            var data = Buffer(60000);
            Assert.InRange(data.Skip(2 * 48000).Take(200).Max(), 0.1f, 1f);
            PlayerLoop.Reset();
        }

        [Fact]
        public void AnOboeSourcePlayedAgainCompletesOnceAndUnmutesToItsVolume()
        {
            PlayerLoop.Reset();
            PlayerLoop.Init();
            // A one-second clip: 48000 samples at 48000 Hz, loaded at volume 0.5.
            var source = AudioManager.Instance.LoadAudio(AudioClip.Create("Second", 48000, 1, 48000, false), 0.5f);
            int completed = 0;
            source.OnComplete = () => completed++;
            source.Play();
            PlayerLoop.Run(0.5f);
            // Playing again at 0.5 s restarts the clip. 0.75 s later it is not done, but 0.5 s
            // after that, 1.25 s into the second play, it completes exactly once.
            source.Play();
            PlayerLoop.Run(0.75f);
            Assert.Equal(0, completed);
            PlayerLoop.Run(0.5f);
            Assert.Equal(1, completed);

            var player = ((TeltavikOboeAudioSource)source).GetPlayer();
            // Unmuting restores the loaded volume, 0.5, even after being muted twice in a row.
            source.mute = false;
            Assert.Equal(0.5f, player.Volume);
            source.mute = true;
            source.mute = true;
            source.mute = false;
            Assert.Equal(0.5f, player.Volume);
            source.Release();
            // The harness is never used, so the player loop is reset here for later tests.
            PlayerLoop.Reset();
        }

        [Fact]
        public void HeartbeatIsOneBeatOfTa()
        {
            using var app = Home();
            Assert.True(Harness.Node("BeatBtn/Heart").activeSelf);
            Assert.True(Harness.Node("RhythmTypeBtn/Heart").activeSelf);
            app.Tap("BeatBtn");
            app.Tap("BeatSeclect/Content/2");
            // Heart options for both the beat and the rhythm type.
            app.Tap("BeatSeclect/HertButton");
            app.Tap("BeatSeclect/GoBtn");
            app.Tap("RhythmTypeBtn");
            app.Tap("RhythmTypeSeclect/Content/2");
            app.Tap("RhythmTypeSeclect/HertButton");
            app.Tap("RhythmTypeSeclect/GoBtn");
            var ticks = RecordTicks();
            app.Tap("PauseBtn");
            app.Run(1.6f);
            Assert.True(Settings.BeatIsHert && Settings.RhythmTypeIsUseHert);
            Assert.True(Harness.Node("BeatBtn/Heart").activeSelf && Harness.Node("RhythmTypeBtn/Heart").activeSelf);
            // In 1.6 s at 80 BPM, ticks at 0, 0.75 and 1.5 are each index 0 and each the first of
            // their beat: one beat of ta.
            Assert.Equal(new[] { (0, true), (0, true), (0, true) }, ticks.Select(t => (t.index, t.first)));
        }

        [Fact]
        public void ARhythmTypeOfOneNoteInTheLastMeasureIsRead()
        {
            using var app = Home();
            // The 1/8 beat's rhythm types with the one-note type last: tiri | ti.
            var read = HMScore.Read("<score-partwise><part-list><score-part id=\"P1\"><part-name>P</part-name></score-part></part-list><part id=\"P1\">" +
                "<measure number=\"1\"><attributes><divisions>4</divisions><time><beats>1</beats><beat-type>8</beat-type></time></attributes>" +
                "<direction><direction-type><words>节奏型:tiri</words></direction-type><sound tempo=\"60\"/></direction>" +
                "<note><duration>1</duration><type>16th</type></note><note><duration>1</duration><type>16th</type></note></measure>" +
                "<measure number=\"2\"><direction><direction-type><words>节奏型:ti</words></direction-type></direction>" +
                "<note><duration>2</duration><type>eighth</type></note></measure></part></score-partwise>");
            // HMScore.Read returns a task; the wait lets the app finish the parse on its own
            // frames.
            app.RunUntil(() => read.IsCompleted);
            const BindingFlags Own = BindingFlags.Instance | BindingFlags.NonPublic;
            var ctrl = Harness.View<DaldeZo.VelsaTec.MetronomeUICtrl>();
            // GetRhythmTypeDataList is private on the private game-play field, so both are reached
            // by reflection.
            var play = ctrl.GetType().GetField("metronomeGamePlay", Own).GetValue(ctrl);
            var types = (System.Threading.Tasks.Task<List<MetronomeGamePlay.RhythmTypeData>>)typeof(MetronomeGamePlay)
                .GetMethod("GetRhythmTypeDataList", Own).Invoke(play, new object[] { read.Result.NoteList });
            app.RunUntil(() => types.IsCompleted);
            Assert.Equal(new[] { "tiri", "ti" }, types.Result.Select(t => t.rhythmTypeName));
            // tiri in the 1/8 beat has two notes, at progress 0 and 0.5. The one-note ti has no
            // progress list but still gets its image.
            Assert.Equal(new[] { 0f, 0.5f }, types.Result[0].beatProgress);
            Assert.Null(types.Result[1].beatProgress);
            Assert.NotNull(types.Result[1].imageAsset);
        }

        [Fact]
        public void GuestIsHeldOnThemePageOneAndAskedToSignIn()
        {
            using var app = Home();
            var content = (RectTransform)Harness.Node("Themes/Content").transform;
            // A guest asking for page 2 stays on page 1 (-1080) and is asked to sign in. A swipe
            // after the login view is hidden does the same.
            app.Tap("RButton");
            app.Tap("RButton");
            app.Run(1f);
            Assert.Equal(1, Settings.ThemeIndex);
            Assert.Equal(-1080f, content.anchoredPosition.x, 0.5f);
            Assert.True(Shown<HMView_Login>());
            UIManager.Hide<HMView_Login>();
            app.Run(1f);
            TouchInput.Drag(Harness.Node("Themes"), -600, 0);
            app.Run(1f);
            Assert.Equal(1, Settings.ThemeIndex);
            Assert.Equal(-1080f, content.anchoredPosition.x, 0.5f);
            Assert.True(Shown<HMView_Login>());
        }

        [Fact]
        public void AppPauseClosesThePlayLogAndResumeOpensANewOne()
        {
            using var app = Home();
            app.Tap("PauseBtn");
            app.Run(1f);
            // Pausing the app while playing posts the play log and a track event with paused=1.
            PlayerLoop.SetPaused(true);
            app.RunUntil(() => Logs(app).Count == 1 && app.Backend.Calls.Any(c => c.Cmd == "track/event" && c.Request["body"]["detail"].ToString().Contains("paused=1")));
            PlayerLoop.SetPaused(false);
            app.Run(1f);
            app.Tap("PauseBtn");
            app.RunUntil(() => Logs(app).Count == 2);
            // Resuming and stopping posts a second log under a new session id.
            var sessions = Logs(app).Select(c => c.Request["body"]["sessionId"].ToString()).ToList();
            Assert.NotEqual(sessions[0], sessions[1]);
        }
    }
}
