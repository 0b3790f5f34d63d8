/*
 * Drives the free-mode picker end to end through the harness. It starts from an accepted agreement
 * and the games tab, then opens the picker by playing a built MMFeedbacks button. It checks the
 * unit panels, lesson items, lock marks, level items and their selection ring, the Go button and
 * the way back. Each test leans on the constructor having reached the game list. Course progress
 * is changed only through the backend's update_course call, so the picker reads the statuses the
 * app itself would hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Timeline;
using DaldeZo.VelsaTec.UI;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>
    /// J25: the free-mode picker over the games course, opened from the game list by its picker button (an
    /// MMFeedbackOpenView closing the list and opening HMView_FreeModeSelectView, played here as the button plays it),
    /// its lessons' levels, Go, and Back through the store.
    /// </summary>
    public sealed class FreeModePickerTests : IDisposable
    {
        /// <summary>
        /// Not readonly, because the download test disposes this harness and restarts on the same
        /// data path.
        /// </summary>
        Harness app = new Harness();

        public FreeModePickerTests()
        {
            // Turned off for every test here and turned back on in Dispose, so later test classes
            // see the flag as it was.
            HMTimer.USE_STOP_WATCH = false;
            app.RunUntil(() => Harness.View<HMView_UserAgreement>() != null);
            app.Tap("AgreeBtn");
            OpenGameList();
        }

        /// <summary>
        /// The constructor and the download test's restart both use this. The games tab only exists
        /// once the home screen's login chain has finished, and tapping it is done once a
        /// GameSelectItem shows.
        /// </summary>
        void OpenGameList()
        {
            app.RunUntil(() => DaldeZo.Start.Host.FindNode("GamesTog") != null);
            app.Tap("GamesTog");
            app.RunUntil(() => Harness.View<GameSelectItem>() != null);
        }

        public void Dispose()
        {
            HMTimer.USE_STOP_WATCH = true;
            app.Dispose();
        }

        /// <summary>
        /// Builds the game list's picker button in code: one MMFeedbackOpenView that closes the
        /// game list and opens the free-mode view.
        /// </summary>
        void OpenPicker()
        {
            var button = new GameObject("FreeModeBtn");
            var open = button.AddComponent<MMFeedbackOpenView>();
            open.CloseViews = new List<string> { "HMView_GameSelectView" };
            open.OpenViews = new List<string> { "HMView_FreeModeSelectView" };
            var feedbacks = button.AddComponent<MMFeedbacks>();
            // One short run lets the new components initialise before the feedbacks are played;
            // playing at once would run them on an uninitialised button.
            app.Run(0.1f);
            feedbacks.PlayFeedbacks();
            // The first ExerciseItem marks the picker as filled. The extra 0.1 s lets its lessons'
            // statuses and icons settle before the tests read them.
            app.RunUntil(() => Harness.View<ExerciseItem>() != null);
            app.Run(0.1f);
        }

        /// <summary>
        /// Every lesson of every unit, in unit order. The picker must list ExerciseItems in this
        /// same order for the J25 sequence check to pass.
        /// </summary>
        static List<LessonInfo> Lessons => DataManager.Instance.CourseInfo.units.SelectMany(u => u.lessons).ToList();
        /// <summary>
        /// Single throws if no item or two items carry the lesson name, so a lesson shown twice
        /// fails the test here.
        /// </summary>
        static ExerciseItem Item(string lesson) => UnityEngine.Object.FindObjectsOfType<ExerciseItem>().Single(i => i.lessonName.text == lesson);
        void Open(string lesson) => TouchInput.Tap(Item(lesson).btn.gameObject);
        /// <summary>
        /// Null whenever the level view is closed, which the tests use both to wait for it and to
        /// prove it has gone.
        /// </summary>
        static HMView_FreeModeActivitySelectView Levels => Harness.View<HMView_FreeModeActivitySelectView>();
        static ActivityLevelItem[] LevelItems => Levels.levelContent.GetComponentsInChildren<ActivityLevelItem>();
        /// <summary>
        /// Null until a player holding a clip of that name exists; the Go checks wait on it instead
        /// of asserting at once.
        /// </summary>
        static VideoPlayer Video(string clip) => UnityEngine.Object.FindObjectsOfType<VideoPlayer>().FirstOrDefault(v => v.clip != null && v.clip.name == clip);

        [Fact]
        public void J25_ThePickerListsTheCoursesLessonsALessonShowsItsLevelsAndGoPlaysTheChosenSection()
        {
            OpenPicker();
            // Playing the button must also close the game list, as its CloseViews asks.
            Assert.Null(Harness.View<HMView_GameSelectView>());
            var units = DataManager.Instance.CourseInfo.units;
            var panels = UnityEngine.Object.FindObjectsOfType<FreeModeSelectPanel>();
            // One panel per course unit, in the same order as the units.
            Assert.Equal(units.Select(u => u.unitName), panels.Select(p => p.unitName.text));
            Assert.Equal(Lessons.Select(l => l.lessonName), UnityEngine.Object.FindObjectsOfType<ExerciseItem>().Select(i => i.lessonName.text));
            Assert.Equal("Lesson_Rhythm", Item("节奏课").icon.sprite.name);

            Open("节奏课");
            app.RunUntil(() => Levels != null);
            Assert.Equal("节奏课", Levels.title.text);
            Assert.Equal(new[] { "1", "2" }, LevelItems.Select(l => l.indexText.text));
            // The selection ring is parented under the chosen level item, so its parent shows
            // which level is selected; with nothing completed, that is the first.
            Assert.Same(LevelItems[0].transform, Levels.selectCycle.parent);

            TouchInput.Tap(LevelItems[1].gameObject);
            Assert.Same(LevelItems[1].transform, Levels.selectCycle.parent);
            // Go must start the section's timeline, whose Outro video plays, and close both the
            // picker and the level view.
            TouchInput.Tap(Levels.goBtn.gameObject);
            app.RunUntil(() => Video("Outro") is VideoPlayer v && v.isPlaying);
            Assert.StartsWith("RhythmLesson_Outro", TimelineManager.Instance.GetCurrentTimelineController().name);
            Assert.Null(Harness.View<HMView_FreeModeSelectView>());
            Assert.Null(Levels);
        }

        [Fact]
        public void LessonsNotCompletedShowTheLockAndACompletedOneNotEvenWhenThePickerOpensAgain()
        {
            OpenPicker();
            // On a fresh account no lesson is completed, so every lesson item shows its lock.
            Assert.All(Lessons, l => Assert.True(Item(l.lessonName).lockGo.activeSelf));
            Open("小狗训练营");
            app.RunUntil(() => Levels != null);
            // A locked level hides its index number and shows the lock instead.
            Assert.True(LevelItems[0].lockedGo.activeSelf);
            Assert.False(LevelItems[0].indexText.gameObject.activeSelf);

            // The first lesson's section is completed (as a finished game reports it), then the picker comes back.
            NetManager.Instance.Post<SectionInfo, CourseLevelStatus>("student_level/update_course",
                new NetReq<SectionInfo>(new SectionInfo { sectionId = Lessons[0].sections[0].sectionId }), r => DataManager.Instance.CourseLevel = r.data, null);
            // Waits for the posted result to reach DataManager as a lesson status, since
            // ReopenPicker rebuilds the items from it.
            app.RunUntil(() => DataManager.Instance.GetLessonStatus(Lessons[0].lessonId) == LevelStatusEnum.COMPLETED);
            ReopenPicker();

            // 小狗训练营 is Lessons[0], the lesson whose section was just completed, so only its lock
            // goes; all other lessons stay locked.
            Assert.False(Item("小狗训练营").lockGo.activeSelf);
            Assert.All(Lessons.Skip(1), l => Assert.True(Item(l.lessonName).lockGo.activeSelf));
            Open("小狗训练营");
            app.RunUntil(() => Levels != null);
            Assert.False(LevelItems[0].lockedGo.activeSelf);
            Assert.True(LevelItems[0].indexText.gameObject.activeSelf);

            // Opened again with the same statuses: the pooled items now show other lessons than before.
            ReopenPicker();
            // Each item must show the lock of the lesson it holds now, not the one it held before
            // pooling: unlocked only for Lessons[0].
            Assert.All(Lessons, l => Assert.Equal(l != Lessons[0], Item(l.lessonName).lockGo.activeSelf));
        }

        [Fact]
        public void ALessonOpensOnItsFirstSectionNotCompletedAndGoPlaysIt()
        {
            // Completes the first of the rhythm lesson's two sections before the picker first
            // opens.
            var sections = Lessons.Single(l => l.lessonName == "节奏课").sections;
            NetManager.Instance.Post<SectionInfo, CourseLevelStatus>("student_level/update_course",
                new NetReq<SectionInfo>(new SectionInfo { sectionId = sections[0].sectionId }), r => DataManager.Instance.CourseLevel = r.data, null);
            app.RunUntil(() => DataManager.Instance.GetSectionStatus(sections[0].sectionId) == LevelStatusEnum.COMPLETED);
            OpenPicker();
            Open("节奏课");
            app.RunUntil(() => Levels != null);
            // With section 0 completed, the ring starts on level item 1, the first section not
            // completed, instead of item 0.
            Assert.Same(LevelItems[1].transform, Levels.selectCycle.parent);
            TouchInput.Tap(Levels.goBtn.gameObject);
            app.RunUntil(() => Video("Outro") is VideoPlayer v && v.isPlaying);
        }

        /// <summary>From a lesson's levels back through the store to the game list, and the picker once more.</summary>
        void ReopenPicker()
        {
            // Two backs: the level view's own back button, then the picker's BackBtn, which leads
            // to the store.
            TouchInput.Tap(Levels.backBtn.gameObject);
            app.Tap("BackBtn");
            app.RunUntil(() => Harness.View<HMView_Store>() != null);
            app.Tap("BtnFreeMode");
            app.RunUntil(() => Harness.View<HMView_GameSelectView>() != null);
            OpenPicker();
        }

        [Fact]
        public void TheDownloadIsAskedForALessonWhoseGroupIsNotOnThePhoneAndDecliningOpensNothing()
        {
            // Content is checked only once its address is known: for an account with children, after sign-in.
            app.Backend.Handle("student/auto_add", DataManager.Instance.UserInfo.token, "{}");
            string data = app.DataPath;
            app.Dispose();
            // Same data path, so the new app starts with the account and agreement already saved.
            app = new Harness(data);
            app.RunUntil(() => Harness.View<HMView_Download>() != null);
            // Accepting the download offered at start-up lets the first lesson open later without
            // a prompt.
            app.Tap("ConfirmBtn");
            OpenGameList();
            OpenPicker();
            Open("小狗训练营");
            app.RunUntil(() => Levels != null);
            // 小狗训练营's group arrived with the start-up download, so its levels open without asking.
            Assert.Null(Harness.View<HMView_Download>());
            TouchInput.Tap(Levels.backBtn.gameObject);
            app.RunUntil(() => Levels == null);

            Open("节奏课");
            // The rhythm lesson's group is not on the phone yet, so opening it asks first and
            // shows the group's size.
            app.RunUntil(() => Harness.View<HMView_Download>() is HMView_Download asked && asked.downloadSize.text.Contains("2.00KB"));
            app.Tap("CancelBtn");
            // Half a second shows that declining opens no level view later either.
            app.Run(0.5f);
            Assert.Null(Levels);

            // Lessons of one group share its download: once it is on the phone, none of them asks.
            Open("节奏训练 视奏");
            app.RunUntil(() => Harness.View<HMView_Download>() != null);
            app.Tap("ConfirmBtn");
            app.RunUntil(() => Levels != null);
            Assert.Equal("节奏训练 视奏", Levels.title.text);
            TouchInput.Tap(Levels.backBtn.gameObject);
            app.RunUntil(() => Levels == null);
            Open("节奏课");
            app.RunUntil(() => Levels != null);
            // The rhythm lesson is in the group just downloaded, so it opens without a prompt.
            Assert.Null(Harness.View<HMView_Download>());
        }

        [Fact]
        public void BackLeadsThroughTheStoreToTheGameListOrTheParentsSide()
        {
            OpenPicker();
            // The picker's back leads to the store, not straight back to the game list.
            app.Tap("BackBtn");
            app.RunUntil(() => Harness.View<HMView_Store>() != null);
            Assert.Null(Harness.View<HMView_FreeModeSelectView>());

            app.Tap("BtnFreeMode");
            app.RunUntil(() => Harness.View<HMView_GameSelectView>() != null);
            Assert.Null(Harness.View<HMView_Store>());
            // The game list reached from the store shows one item for each lesson across all
            // units.
            Assert.Equal(Lessons.Count, UnityEngine.Object.FindObjectsOfType<GameSelectItem>().Length);

            OpenPicker();
            app.Tap("BackBtn");
            app.RunUntil(() => Harness.View<HMView_Store>() != null);
            // The store's parents' center button must close the store at once, without another
            // frame.
            app.Tap("BtnParentsCenter");
            Assert.Null(Harness.View<HMView_Store>());
        }
    }
}
