/*
 * Covers the game list and one free-mode game section (HMA_TrainDogs) through the harness. The
 * class listens for HMOnEvaluationEvent and keeps every judgment in order, marked as guide or
 * player note. With that list, tests can assert what the demo graded on its own and what each tap
 * earned. Sections start from the list's first item, which begins in the demo; a mode button then
 * switches. Helpers tap when the next bone is a given number of seconds away, or when the wait
 * note holds the bones. The backend's activity_log/add requests are read back as JSON, so what was
 * uploaded can be checked against the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.UI;
using LightKit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// J17-J19: the game list, a free-mode game section (HMA_TrainDogs: demo, try, official play) and its tap-along
    /// notes, from the home bar's games entry. The kit's clock follows the loop's audio clock so that frames stepped without sleeping are
    /// game time for the notes too.
    /// </summary>
    public sealed class GamesTests : IDisposable, HMEventListener<HMOnEvaluationEvent>
    {
        /// <summary>
        /// Readonly here: no test in this class restarts the app.
        /// </summary>
        readonly Harness app = new Harness();
        /// <summary>
        /// Filled by OnHMEvent in the order judgments arrive; guide flags guide notes, which the
        /// demo plays by itself.
        /// </summary>
        readonly List<(bool guide, HMEvaluationResult result)> judged = new List<(bool, HMEvaluationResult)>();

        public GamesTests()
        {
            // Turned off for every test here and turned back on in Dispose.
            HMTimer.USE_STOP_WATCH = false;
            app.RunUntil(() => Harness.View<HMView_UserAgreement>() != null);
            app.Tap("AgreeBtn");
            // The home bar's games entry shows once the home screen's own login chain (and its course request) is over.
            app.RunUntil(() => DaldeZo.Start.Host.FindNode("GamesTog") != null);
            app.Tap("GamesTog");
            app.RunUntil(() => Harness.View<GameSelectItem>() != null);
            // Registered last, so nothing judged during the constructor's navigation lands in the
            // list.
            HMEventManager.AddListener(this);
        }

        public void Dispose()
        {
            HMTimer.USE_STOP_WATCH = true;
            app.Dispose();
        }

        void HMEventListener<HMOnEvaluationEvent>.OnHMEvent(HMOnEvaluationEvent e) => judged.Add((e.NoteInfo.isGuide(), e.Result));

        /// <summary>
        /// -1 while no activity is set, so a wait on a real mode never passes early.
        /// </summary>
        static int Mode => HMGameLogger.Instance.GetActivityInfo()?.activityMode ?? -1;
        static bool Active(string path) => Harness.Node(path).activeInHierarchy;
        /// <summary>
        /// The true argument also finds inactive objects, so views that are hidden but still loaded
        /// can be checked for being hidden.
        /// </summary>
        static T Any<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>(true);
        /// <summary>
        /// Only the body of each activity_log/add request, so tests read fields such as excellent
        /// or settlement straight off it.
        /// </summary>
        IEnumerable<JsonObject> Logs => app.Backend.Calls.Where(c => c.Cmd == "activity_log/add").Select(c => c.Request["body"].AsObject());

        void OpenSectionAndPlay(string modeButton, int mode)
        {
            // The first list item always opens in mode 2, the demo. A null modeButton leaves the
            // section there; otherwise the button is tapped and the test waits for the given mode
            // to be in progress.
            TouchInput.Tap(Harness.Node("Viewport/Content").GetComponentsInChildren<GameSelectItem>()[0].bg.gameObject);
            app.RunUntil(() => Mode == 2 && HMGameManager.Instance.Status == HMGameManager.GameStatus.GameInProgress);
            if (modeButton == null) return;
            app.Tap(modeButton);
            app.RunUntil(() => Mode == mode && HMGameManager.Instance.Status == HMGameManager.GameStatus.GameInProgress);
        }

        /// <summary>The bone the player has to jump next: on screen, to be tapped, not judged yet.</summary>
        static HMNote Due() => UnityEngine.Object.FindObjectsOfType<HMNote>()
            .Where(n => n.GetNoteInfo() is HMNoteInfo i && i.NeedEvaluate && !i.isGuide() && i.Result == HMEvaluationResult.NONE)
            .OrderBy(n => n.GetNoteInfo().ReachTime).FirstOrDefault();

        /// <summary>Taps the game's button once the next bone is this many seconds from the dog (negative: late).</summary>
        void TapAt(float reachTime)
        {
            // Waits until the due bone's ReachTime has fallen to reachTime, then taps. With 0.1,
            // the tap lands when the bone is still 0.1 s early; with -0.2, it lands 0.2 s late.
            app.RunUntil(() => Due() is HMNote n && n.GetNoteInfo().ReachTime <= reachTime);
            app.Tap("TapButton");
        }

        /// <summary>The score's 等待 note: the bones stop until a good tap.</summary>
        void TapTheWait()
        {
            // The tap waits for the wait tip, because only a tap while the bones are stopped
            // clears it.
            app.RunUntil(() => Waiting);
            app.Tap("TapButton");
        }

        /// <summary>
        /// The spawner's WaitTips object is the sign that the bones are stopped on the wait note.
        /// </summary>
        static bool Waiting => UnityEngine.Object.FindObjectOfType<HMNoteSpawner>().WaitTips.activeSelf;

        [Fact]
        public void J17_TheListShowsTheGamesCourseLessonsAndOpensOne()
        {
            var lessons = DataManager.Instance.CourseInfo.units[0].lessons;
            var items = Harness.Node("Viewport/Content").GetComponentsInChildren<GameSelectItem>();
            // Only units[0] is used: the list shows that unit's lessons, one item each.
            Assert.Equal(lessons.Count, items.Length);
            Assert.Equal(lessons[0].lessonName, items[0].redGameName.text);
            Assert.Equal("HMA_TrainDogs", items[0].icon.sprite.name);
            Assert.Equal("RedBorder", items[0].bg.sprite.name);
            // The user/get call shows the list's own sign-in has run before a section is opened.
            app.RunUntil(() => app.Backend.Calls.Any(c => c.Cmd == "user/get"));

            OpenSectionAndPlay(null, 0);
            // The game forces landscape, and the status text reads 示范中 while the demo plays.
            Assert.Equal(ScreenOrientation.LandscapeLeft, UnityEngine.Screen.orientation);
            Assert.Equal("示范中", Harness.Node("Frame/Status/Text").GetComponent<TextMeshProUGUI>().text);
            // The logger's activity must be the section's mode 2 activity, the one the demo plays.
            Assert.Equal(lessons[0].sections[0].activities.First(a => a.activityMode == 2), HMGameLogger.Instance.GetActivityInfo());
        }

        [Fact]
        public void J17_ACourseRequestThatFailsTakesItsSpinnerDownAndALaterRequestGetsOnlyItsOwnCourse()
        {
            // Spinner shown means the CycleLoading view exists, even inactive, and is active.
            static bool Spinning() => Any<HMView_CycleLoading>() is HMView_CycleLoading v && v.gameObject.activeSelf;
            // The home screen's second sign-in (2 s after it shows) asks for the games course once more.
            app.RunUntil(() => app.Backend.Calls.Count(c => c.Cmd == "student_level/get") == 2 && !Spinning());
            var courseGet = NetManager.Instance.CourseGet;
            var refused = new List<NetRet<CourseInfo>>();
            // A course id the backend refuses: the callback must get a failed result, and the
            // spinner must come down.
            courseGet.GetInfo(99, refused.Add, l => { });
            app.RunUntil(() => refused.Count > 0);
            Assert.False(refused[0].Success());
            Assert.False(Spinning());

            var first = new List<long>();
            var second = new List<long>();
            bool levels = false;
            courseGet.GetInfo(14, i => first.Add(i.data.courseId), l => { });
            // Two requests in a row: only the later one's course reaches a callback, so first
            // stays empty. levels is the second request's level callback, which the wait also
            // needs.
            courseGet.GetInfo(15, i => second.Add(i.data.courseId), l => levels = true);
            // The five course/get calls include the earlier ones in this test. The extra 0.2 s
            // gives a late answer to the first request time to show up if it were delivered.
            app.RunUntil(() => levels && app.Backend.Calls.Count(c => c.Cmd == "course/get") == 5);
            app.Run(0.2f);
            Assert.Equal(new long[] { 15 }, second);
            Assert.Empty(first);

            // With the backend stopped, a request shows the spinner at once; the spinner must
            // still come down once the request fails.
            app.Backend.Stop();
            courseGet.GetInfo(15, i => { }, l => { });
            Assert.True(Spinning());
            app.RunUntil(() => !Spinning());
        }

        [Fact]
        public void J18_TheDemoPlaysItselfThenOfficialPlayIsSettledAndOkGoesBackToTheList()
        {
            OpenSectionAndPlay(null, 0);
            // The demo grades itself: every judgment so far, guide and player notes alike, is
            // EXCELLENT. Both mode buttons are then offered.
            app.RunUntil(() => judged.Count(j => !j.guide) >= 2);
            Assert.All(judged, j => Assert.Equal(HMEvaluationResult.EXCELLENT, j.result));
            Assert.True(Active("TryItBtn") && Active("OfficalPlayBtn"));

            app.Tap("OfficalPlayBtn");
            app.RunUntil(() => Mode == 1 && HMGameManager.Instance.Status == HMGameManager.GameStatus.GameInProgress);
            // The frame image is hidden during official play.
            Assert.False(Any<HMView_FreeModeGameView>().frameImg.gameObject.activeSelf);
            // Eight notes: the fifth (i == 4) is the score's wait note, which needs a tap while
            // the bones stand still; the rest are tapped on time.
            for (int i = 0; i < 8; i++)
            {
                if (i == 4) TapTheWait();
                else TapAt(0f);
            }
            app.RunUntil(() => Harness.View<HMView_FinalSettlementView>() != null);

            // The demo uploads no log. Only the settled official play posts one, with eight
            // excellent taps, no poor field and eight entries of data.
            Assert.DoesNotContain(Logs, l => (int)l["activityMode"] == 2);
            var settled = Logs.Single(l => (int?)l["settlement"] == 1);
            Assert.Equal("1501010103", settled["activityId"].ToString());
            Assert.Equal(8, (int)settled["excellent"]);
            Assert.Null(settled["poor"]);
            Assert.Equal(8, settled["data"].AsArray().Count);
            // Scene 8002's recommendation request runs as part of the final settlement. Waiting
            // 3.5 s more lets the stars animate to full.
            app.RunUntil(() => app.Backend.Calls.Any(c => c.Cmd == "recommend/gets_by_scene" && (int)c.Request["body"]["scene"] == 8002));
            app.Run(3.5f);
            Assert.All(Harness.Node("HMView_SettlementView(Clone)/SafeArea/Stars").GetComponentsInChildren<Image>(), s => Assert.Equal(1f, s.fillAmount));
            var final = Harness.View<HMView_FinalSettlementView>();
            // Rank 1 for all-excellent: its text and background show and the second rank's
            // background stays hidden.
            Assert.True(final.rankTexts[0].gameObject.activeSelf && final.rankBG[0].activeSelf && !final.rankBG[1].activeSelf);
            Assert.All(Harness.Node("HMView_FinalSettlementView(Clone)/Stars").GetComponentsInChildren<Image>(), s => Assert.Equal(1f, s.fillAmount));

            app.Tap("OkBtn");
            app.Run(0.5f);
            Assert.Null(Harness.View<HMView_FinalSettlementView>());
            // OK returns to the game list on its layer, hides the game view and restores portrait.
            Assert.True(Harness.View<HMView_GameSelectView>().IsVisible && Active("UIStage/DefaultLayer"));
            Assert.False(Any<HMView_FreeModeGameView>().IsVisible);
            Assert.Equal(ScreenOrientation.Portrait, UnityEngine.Screen.orientation);
        }

        [Fact]
        public void J19_NotesCountInMoveAreDemonstratedGradedWaitedForAndLogged()
        {
            // Try mode (3) opens on a countdown whose first number is 4.
            OpenSectionAndPlay("TryItBtn", 3);
            app.RunUntil(() => Harness.Node("Countdown/count").GetComponentsInChildren<TextMeshPro>().Any());
            Assert.Equal("4", Harness.Node("Countdown/count").GetComponentsInChildren<TextMeshPro>().Single().text);
            app.RunUntil(() => UnityEngine.Object.FindObjectsOfType<HMNote>().Any());
            var bone = UnityEngine.Object.FindObjectsOfType<HMNote>().Single().transform;
            float x = bone.position.x;
            app.Run(0.5f);
            // In 0.5 s the bone moves about 2 units left, so notes scroll at about 4 units per
            // second of game time.
            Assert.InRange(x - bone.position.x, 1.9f, 2.1f);

            TapAt(0f);
            // One tap on time: the two guide notes before it were already graded EXCELLENT, then
            // the player's note.
            Assert.Equal(new[] { (true, HMEvaluationResult.EXCELLENT), (true, HMEvaluationResult.EXCELLENT), (false, HMEvaluationResult.EXCELLENT) }, judged);
            app.RunUntil(() => Waiting);
            // The notes left untapped until the wait note are missed: three MISS judgments by the
            // time the bones stop.
            Assert.Equal(3, judged.Count(j => j.result == HMEvaluationResult.MISS));
            var waiting = Due().transform;
            x = waiting.position.x;
            app.Run(1f);
            // While waiting, the bone stays exactly where it was for a full second.
            Assert.Equal(x, waiting.position.x);
            app.Tap("TapButton");
            Assert.False(Waiting);
            Assert.Equal(HMEvaluationResult.EXCELLENT, judged.Last().result);

            app.RunUntil(() => Logs.Any());
            var log = Logs.Single();
            Assert.Equal(3, (int)log["activityMode"]);
            Assert.Null(log["settlement"]);
            // Try mode's log is not a settlement. It counts 8 notes: 2 excellent (the first tap
            // and the wait) and 6 missed.
            Assert.Equal((8, 2, 6), ((int)log["total"], (int)log["excellent"], (int)log["miss"]));
        }

        [Fact]
        public void TapsAreGradedByTheirDistanceFromTheBoneAndTheUploadCarriesTheCounts()
        {
            OpenSectionAndPlay("OfficalPlayBtn", 1);
            // The first tap 0.1 s early is EXCELLENT. The tap 0.4 s early leaves its note ungraded
            // (NONE), and the note later turns MISS.
            TapAt(0.1f);
            TapAt(0.4f);
            var poor = Due().GetNoteInfo();
            Assert.Equal(HMEvaluationResult.NONE, poor.Result);
            app.RunUntil(() => poor.Result == HMEvaluationResult.MISS);
            // A tap 0.2 s late and one 0.25 s early both grade GOOD. The wait note is EXCELLENT,
            // and the three notes after it are never tapped.
            TapAt(-0.2f);
            TapAt(0.25f);
            TapTheWait();
            app.RunUntil(() => Harness.View<HMView_FinalSettlementView>() != null && Logs.Any());

            Assert.Equal(new[] { HMEvaluationResult.EXCELLENT, HMEvaluationResult.MISS, HMEvaluationResult.GOOD, HMEvaluationResult.GOOD,
                HMEvaluationResult.EXCELLENT, HMEvaluationResult.MISS, HMEvaluationResult.MISS, HMEvaluationResult.MISS }, judged.Where(j => !j.guide).Select(j => j.result));
            var log = Logs.Single();
            // The early 0.4 s tap is counted as one poor in the upload even though its note is
            // judged a miss. That gives 2, 2, 1 and 4.
            Assert.Equal((2, 2, 1, 4), ((int)log["excellent"], (int)log["good"], (int)log["poor"], (int)log["miss"]));
            var answer = app.Backend.Calls.Single(c => c.Cmd == "activity_log/add").Response["data"];
            app.Run(3.5f);
            float stars = Harness.Node("HMView_SettlementView(Clone)/SafeArea/Stars").GetComponentsInChildren<Image>().Sum(s => s.fillAmount);
            // The stars' fill amounts add up to the score the backend returned, to two decimals,
            // and the rank text shown matches the returned rank.
            Assert.Equal((float)answer["score"], stars, 2);
            Assert.True(Harness.View<HMView_FinalSettlementView>().rankTexts[(int)answer["rank"] - 1].gameObject.activeSelf);

            // Retry restarts the section from its demo, mode 2, with the game view and its try
            // button back.
            app.Tap("RetryBtn");
            app.RunUntil(() => Mode == 2 && HMGameManager.Instance.Status == HMGameManager.GameStatus.GameInProgress);
            Assert.Null(Harness.View<HMView_FinalSettlementView>());
            Assert.True(Harness.View<HMView_FreeModeGameView>().IsVisible && Active("TryItBtn"));
        }

        [Fact]
        public void ScoresWithoutNotesOrFileAreLeftOutAndThePlayEndsAfterTheOtherScore()
        {
            // A score file with a part and one measure but no notes, plus a second entry pointing
            // at a path that does not exist.
            var empty = Path.Combine(app.DataPath, "Empty.xml");
            File.WriteAllText(empty, "<score-partwise><part-list><score-part id=\"P1\"><part-name>P</part-name></score-part></part-list>" +
                "<part id=\"P1\"><measure number=\"1\"><attributes><divisions>1</divisions></attributes></measure></part></score-partwise>");
            // Both are appended to the official activity's score list, after its real score.
            DataManager.Instance.CourseInfo.units[0].lessons[0].sections[0].activities.First(a => a.activityMode == 1).scoreList
                .AddRange(new[] { new ScoreInfo { scoreId = 1, xmlPath = empty }, new ScoreInfo { scoreId = 2, xmlPath = empty + ".missing" } });

            OpenSectionAndPlay("OfficalPlayBtn", 1);
            // Only the real score's notes play: tapping its wait note is enough to reach the final
            // settlement, so the empty and missing scores add nothing.
            TapTheWait();
            app.RunUntil(() => Harness.View<HMView_FinalSettlementView>() != null);
        }

        [Fact]
        public void ARefusedSettlementLeavesNoEarlierGamesResult()
        {
            // The private static settlementEvent is shared by every game. Seeding it with a score
            // of 3 stands for an earlier game's result.
            var shared = typeof(HMBaseGamePlay).GetField("settlementEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            shared.SetValue(null, new HMSettlementEvent { SettlementInfo = new ActivitySettlementInfo { score = 3f } });
            OpenSectionAndPlay("OfficalPlayBtn", 1);
            // After this handler is set, the backend answers user/logout for the current token.
            // The settlement upload then comes back with a non-zero code.
            app.Backend.Handle("user/logout", DataManager.Instance.UserInfo.token, null);
            TapTheWait();
            app.RunUntil(() => Harness.View<HMView_FinalSettlementView>() != null);
            Assert.NotEqual(0, (int)app.Backend.Calls.Last(c => c.Cmd == "activity_log/add").Response["code"]);
            // A refused settlement must clear SettlementInfo, so the earlier score of 3 is not
            // shown as this game's.
            Assert.Null(((HMSettlementEvent)shared.GetValue(null)).SettlementInfo);
        }

        [Fact]
        public void ASettlementAfterASaveWithNothingNewIsStillPostedAndAnswered()
        {
            var logger = HMGameLogger.Instance;
            logger.SetActivityInfo(DataManager.Instance.CourseInfo.units[0].lessons[0].sections[0].activities.First(a => a.activityMode == 1));
            // One logged action, then saved, so the following settlement has nothing new to send.
            logger.LogAction("0_1_0_0_0_0");
            logger.Save();
            DaldeZo.VelsaTec.Net.NetRet<ActivitySettlementInfo> answer = null;
            logger.DoSettlement(r => answer = r);
            // Up to 5 s for the answer. The settlement must still be posted once and answered
            // successfully.
            app.RunUntil(() => answer != null, 5f);
            Assert.True(answer.Success());
            Assert.Single(Logs, l => (int?)l["settlement"] == 1);
        }

        [Fact]
        public void AResultWithoutSettlementDataShowsThePromotionLaterUnlessOkWasPressedFirst()
        {
            // Shown with no settlement data, as a game without one would show it.
            UIManager.Show<HMView_FinalSettlementView, TimelineUILayer>(null);
            app.RunUntil(() => DataManager.Instance.RecommendInfoDict.ContainsKey(DaldeZo.VelsaTec.Model.RecommendSceneEnum.APP_FINAL_SETTLEMENT));
            app.Tap("OkBtn");
            // OK is tapped before the promotion's delay runs out, so 3 s later neither the result
            // view nor the promotion panel is open.
            app.Run(3f);
            Assert.Null(Harness.View<HMView_FinalSettlementView>());
            Assert.Null(Harness.View<HMView_VelsaTecADPanel>());

            UIManager.Show<HMView_FinalSettlementView, TimelineUILayer>(null);
            // Left open past the delay, the view shows the promotion panel.
            app.Run(3.5f);
            Assert.NotNull(Harness.View<HMView_VelsaTecADPanel>());
        }

        [Fact]
        public void LeavingTheAppOpensThePausedMenuWhichResumesRestartsAndExits()
        {
            OpenSectionAndPlay("OfficalPlayBtn", 1);
            app.RunUntil(() => Due() != null);
            var bone = Due();
            // A pause followed at once by a resume is how the app is left and re-entered. Within
            // 2.5 s the game pauses, with the time scale at 0.
            PlayerLoop.SetPaused(true);
            PlayerLoop.SetPaused(false);
            app.Run(0.5f);
            float x = bone.transform.position.x, reach = bone.GetNoteInfo().ReachTime;
            app.Run(2f);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(HMGameManager.GameStatus.Paused, HMGameManager.Instance.Status);
            // Position and ReachTime are both unchanged over the 2 s paused, and no player note
            // was judged meanwhile.
            Assert.Equal((x, reach), (bone.transform.position.x, bone.GetNoteInfo().ReachTime));
            Assert.DoesNotContain(judged, j => !j.guide);

            app.Tap("ResumeBtn");
            app.Run(0.5f);
            Assert.Equal(1f, Time.timeScale);
            // Resuming sets the time scale back to 1, and the bone moves its usual 2 units in half
            // a second.
            Assert.InRange(x - bone.transform.position.x, 1.9f, 2.1f);

            var game = UnityEngine.Object.FindObjectOfType<HMBaseGamePlay>();
            app.Tap("MenuBtn");
            app.Run(0.5f);
            app.Tap("RewindBtn");
            // Restart builds a new game object. The wait compares it to the old one, so the old
            // game still in progress is not taken for the new one.
            app.RunUntil(() => UnityEngine.Object.FindObjectOfType<HMBaseGamePlay>() is HMBaseGamePlay g && g != game
                && HMGameManager.Instance.Status == HMGameManager.GameStatus.GameInProgress);
            Assert.Equal(1, Mode);
            Assert.Equal(1f, Time.timeScale);

            app.Tap("MenuBtn");
            app.Run(0.5f);
            app.Tap("CloseBtn");
            app.Run(0.5f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<HMBaseGamePlay>());
            // Closing from the menu destroys the game, marks it over and returns to the game list.
            Assert.Equal(HMGameManager.GameStatus.GameOver, HMGameManager.Instance.Status);
            Assert.True(Harness.View<HMView_GameSelectView>().IsVisible && !Any<HMView_FreeModeGameView>().IsVisible);
        }
    }
}
