using System;
using System.Linq;
using System.Reflection;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Timeline;
using DaldeZo.VelsaTec.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Video;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// J24: the games course's lesson with videos (节奏课), opened from the game list after the first-run sign-in. Its
    /// first section plays the opening (footage, then a teaching clip on the video track) and the practice (a clip,
    /// then the rhythm trainer, whose closing video comes with the video controls); its second section is closing
    /// footage. The kit's clock follows the loop's audio clock.
    /// </summary>
    public sealed class LessonTests : IDisposable
    {
        readonly Harness app = new Harness();

        public LessonTests()
        {
            HMTimer.USE_STOP_WATCH = false;
            app.RunUntil(() => Harness.View<HMView_UserAgreement>() != null);
            app.Tap("AgreeBtn");
            app.RunUntil(() => DaldeZo.Start.Host.FindNode("GamesTog") != null);
            app.Tap("GamesTog");
            app.RunUntil(() => Harness.View<GameSelectItem>() != null);
            TouchInput.Tap(Item("节奏课").btn.gameObject);
        }

        static GameSelectItem Item(string name) => UnityEngine.Object.FindObjectsOfType<GameSelectItem>().Single(i => i.blueGameName.text + i.redGameName.text == name);

        public void Dispose()
        {
            HMTimer.USE_STOP_WATCH = true;
            app.Dispose();
        }

        static TimelineController Controller => TimelineManager.Instance.GetCurrentTimelineController();
        static PlayableDirector Director => Controller.GetCurTimeline();
        static VideoPlayer Video(string clip) => UnityEngine.Object.FindObjectsOfType<VideoPlayer>().FirstOrDefault(v => v.clip != null && v.clip.name == clip);
        static bool Playing(string clip) => Video(clip) is VideoPlayer v && v.isPlaying;

        [Fact]
        public void J24_TheLessonPlaysItsTimelinesInOrderWithTheirVideosAndGameThenItsNextSection()
        {
            app.RunUntil(() => Playing("Intro"));
            Assert.Equal("Intro", Director.name);
            Assert.True(Video("Intro").targetMaterialRenderer.enabled);
            app.RunUntil(() => Playing("Teach"));
            Assert.Equal("Intro", Director.name);
            // The footage is over and hidden; the track's clip shows on its own player.
            Assert.False(Video("Intro").targetMaterialRenderer.enabled);
            Assert.True(Video("Teach").targetMaterialRenderer.enabled);

            app.RunUntil(() => Playing("Demo"));
            Assert.Equal("Play", Director.name);
            Assert.Null(Video("Teach"));
            app.RunUntil(() => HMGameManager.Instance.Status == HMGameManager.GameStatus.GameInProgress);
            // The practice timeline ends while the game goes on: the next section waits for the game's end.
            app.RunUntil(() => Director.state == PlayState.Paused);
            Assert.StartsWith("RhythmLesson_Timeline", Controller.name);
            app.RunUntil(() => Playing("LessonEnd"));

            app.RunUntil(() => Playing("Outro"));
            Assert.StartsWith("RhythmLesson_Outro", Controller.name);
            Assert.Contains(app.Backend.Calls, c => c.Cmd == "activity_log/add" && c.Request["body"]["activityId"].ToString() == "1501030101");
            // After the lesson's last timeline the section is closed: the lesson is over.
            app.RunUntil(() => Controller == null);

            // Only the menu is left: its exit brings the list back in portrait, and the next item opens and plays.
            app.Tap("MenuBtn");
            app.Run(0.5f);
            app.Tap("CloseBtn");
            app.RunUntil(() => Harness.View<HMView_GameSelectView>() is HMView_GameSelectView list && list.IsVisible
                && !UnityEngine.Object.FindObjectOfType<HMView_FreeModeGameView>(true).IsVisible);
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
            Assert.Contains(app.Backend.Calls, c => c.Cmd == "track/event" && (string)c.Request["body"]["type"] == "quit");
            TouchInput.Tap(Item("小狗训练营").btn.gameObject);
            app.RunUntil(() => HMGameManager.Instance.Status == HMGameManager.GameStatus.GameInProgress
                && HMGameLogger.Instance.GetActivityInfo()?.section.sectionName == "小狗训练营");
        }

        [Fact]
        public void ThePracticeClipsSettingsTakeEffect()
        {
            // The practice timeline as the editor sets it up otherwise: the demonstration fades out at its end, and
            // the game's clip (with no first-note timecodes) is muted and starts 0.5 s into its score.
            app.RunUntil(() => UnityEngine.Object.FindObjectsOfType<PlayableDirector>().Any(d => d.name == "Play"));
            var clips = ((TimelineAsset)UnityEngine.Object.FindObjectsOfType<PlayableDirector>().Single(d => d.name == "Play").playableAsset)
                .GetOutputTracks().SelectMany(t => t.GetClips()).Select(c => c.asset).ToList();
            var demo = clips.OfType<HMVideoScriptPlayableAsset>().Single().videoExtension;
            var game = clips.OfType<HMAScriptPlayableAsset>().Single();
            var endFade = demo.endCrossFade;
            try
            {
                demo.useEndCrossFade = true;
                demo.endCrossFade = new EndFootageCrossFade { Duration = 0.3f };
                game.mute = true;
                game.clipInTime = 0.5;
                app.RunUntil(() => Playing("Demo"), 30);
                var render = Video("Demo").targetMaterialRenderer;
                render.material = new Material(Shader.Find("Sprites/Default"));
                app.RunUntil(() => !Playing("Demo"));
                Assert.True(render.enabled);
                app.Run(0.4f);
                Assert.True(render == null || !render.enabled);

                app.RunUntil(() => HMGameManager.Instance.Status == HMGameManager.GameStatus.GameInProgress);
                var loaded = (HMLoadedGameInfo)typeof(HMGameManager).GetField("currentGame", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(HMGameManager.Instance);
                Assert.True(loaded.Mute);
                Assert.Equal(0.5f, loaded.ClipInTime);
            }
            finally
            {
                demo.useEndCrossFade = false;
                demo.endCrossFade = endFade;
                game.mute = false;
                game.clipInTime = 0;
            }
        }

        [Fact]
        public void TheMenusPauseFreezesTheTimelineWithItsFootageOrVideoAndResumeGoesOnFromThere()
        {
            foreach (var clip in new[] { "Intro", "Teach" })
            {
                app.RunUntil(() => Playing(clip) && Video(clip).time > 0.3);
                app.Tap("MenuBtn");
                var video = Video(clip);
                double at = video.time, timelineAt = Director.time;
                app.Run(1f);
                Assert.False(video.isPlaying);
                Assert.Equal(PlayState.Paused, Director.state);
                Assert.Equal(at, video.time);
                Assert.Equal(timelineAt, Director.time);

                app.Tap("ResumeBtn");
                app.Run(0.2f);
                Assert.True(video.isPlaying);
                Assert.InRange(video.time, at + 0.1, at + 0.3);
                Assert.InRange(Director.time, timelineAt + 0.1, timelineAt + 0.3);
            }
        }

        [Fact]
        public void TheVideoControlsSeekTheGamesClosingVideoAndSkipEndsItSoTheLessonGoesOn()
        {
            app.RunUntil(() => Harness.View<HMView_VideoControllView>() != null, 30);
            var controls = Harness.View<HMView_VideoControllView>();
            var video = Video("LessonEnd");
            Assert.True(video.isPlaying);
            Assert.False(controls.contentCanvasGroup.blocksRaycasts);
            app.Tap("HMView_VideoControllView(Clone)/Panel");
            Assert.True(controls.contentCanvasGroup.blocksRaycasts);

            // A touch in the middle of the slider seeks to the middle of the video.
            app.Tap("TimeSlider");
            Assert.Equal(video.length / 2, video.time, 3);
            app.Run(0.5f);
            Assert.InRange(controls.timeSlider.value, 0.6f, 0.7f);

            // A drag back seeks back on release, and the slider follows the playback again.
            TouchInput.Drag(Harness.Node("TimeSlider"), -200, 0);
            float dragged = controls.timeSlider.value;
            Assert.InRange(video.time, video.length / 4, video.length / 2);
            app.Run(0.5f);
            Assert.True(controls.timeSlider.value > dragged);
            Assert.InRange(controls.timeSlider.value, video.time / video.length - 0.01, video.time / video.length);

            app.Tap("SkipBtn");
            app.RunUntil(() => Harness.View<HMView_VideoControllView>() == null);
            Assert.True(video == null || !video.isPlaying);
            app.RunUntil(() => Playing("Outro"));
        }
    }
}
