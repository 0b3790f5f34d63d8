/*
 * Drives the whole app through Harness with a fake backend and checks start, agreement, device
 * registration, guest and token sign-in, and the content download. Each test runs frames until a
 * condition holds, then reads the backend's recorded calls, the views, DataManager and the data
 * folder. Tests that need an earlier start call FirstRun, and the data folder it returns carries
 * state into the next Harness.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.UI;
using UnityEngine;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>J01 start and sign in, J02 first run, J03 content download, and the rules they rest on.</summary>
    public class SignInTests : IDisposable
    {
        readonly List<string> logs = new List<string>();
        /// <summary>
        /// Kept so that Dispose can put the previous sink back. Without it, later tests would keep
        /// writing into this instance's list.
        /// </summary>
        readonly Action<LogType, string> sink = Debug.Sink;

        /// <summary>
        /// Every log text goes into logs under the same lock that HomeRequested takes to read it.
        /// </summary>
        public SignInTests() => Debug.Sink = (type, text) => { lock (logs) logs.Add(text); };

        public void Dispose() => Debug.Sink = sink;

        /// <summary>The home screen is another job's: reaching it means its view was asked for.</summary>
        bool HomeRequested()
        {
            // A log line naming the metronome prefab counts as well as a loaded view, so a home
            // screen that is still loading already counts.
            lock (logs) return Harness.View<HMView_Metronome>() != null || logs.Any(l => l.Contains("HMView_Metronome.prefab"));
        }

        /// <summary>The home screen may be asked for while the sign-in is still on its way.</summary>
        static bool Sent(Harness app, string cmd) => app.Backend.Calls.Any(c => c.Cmd == cmd);

        /// <summary>
        /// Gives the loginType of every user/login call in order. In these tests 5 is the guest
        /// sign-in and 4 is the saved-token sign-in.
        /// </summary>
        static int[] LoginTypes(Harness app) => app.Backend.Calls.Where(c => c.Cmd == "user/login").Select(c => (int)c.Request["body"]["loginType"]).ToArray();

        static bool Shown<T>() where T : Component => Harness.View<T>() is T view && view.gameObject.activeInHierarchy;

        /// <summary>A first start through the agreement to the guest sign-in; returns the data folder.</summary>
        string FirstRun(bool addChild = false)
        {
            // The harness is disposed when FirstRun returns, but its data folder stays for the
            // next Harness(data).
            using var app = new Harness();
            app.RunUntil(() => Shown<HMView_UserAgreement>());
            app.Tap("AgreeBtn");
            app.RunUntil(() => HomeRequested() && DataManager.Instance.UserInfo != null);
            // Adding a child through the backend with the new token makes later starts see an
            // account with children, and that account leads to the download screen.
            if (addChild) app.Backend.Handle("student/auto_add", DataManager.Instance.UserInfo.token, "{}");
            // Clearing drops this run's home request from logs, so the next harness's
            // HomeRequested waits for a request of its own.
            logs.Clear();
            return app.DataPath;
        }

        [Fact]
        public void FirstRunAgreeRegistersTheDeviceThenSignsInAsGuest()
        {
            using var app = new Harness();
            app.RunUntil(() => Shown<HMView_UserAgreement>());
            Assert.False(File.Exists(Path.Combine(app.DataPath, "DeviceInfoKey")));
            app.Tap("AgreeBtn");
            app.RunUntil(() => HomeRequested() && DataManager.Instance.UserInfo != null);
            var activate = app.Backend.Calls.Single(c => c.Cmd == "device/activate");
            Assert.NotEmpty((string)activate.Request["body"]["oaid"]);
            Assert.NotEmpty((string)activate.Request["body"]["deviceUniqIdentifier"]);
            // The deviceId the backend returned is the one DataManager keeps.
            Assert.Equal((long)activate.Response["data"]["deviceId"], DataManager.Instance.DeviceInfo.deviceId);
            Assert.Contains("DeviceInfo_RecordKey", File.ReadAllText(Path.Combine(app.DataPath, "DeviceInfoKey")));
            Assert.Equal(new[] { 5 }, LoginTypes(app));
            Assert.True(DataManager.Instance.UserInfo.GetUserIsGuest());
            Assert.False(Shown<HMView_UserAgreement>());
        }

        [Fact]
        public void AgreementCancelShowsTheHintACancelThereQuitsAndALinkOpensTheWebPage()
        {
            using var app = new Harness();
            app.RunUntil(() => Shown<HMView_UserAgreement>());
            // TapLink is true when the tap hit the link; the log then names the web view.
            Assert.True(UnityEngine.EventSystems.TouchInput.TapLink(Harness.Node("Content"), "https://www.daldezo.example/privacy.html"));
            Assert.Contains(logs, l => l.Contains("HMView_UIWeb"));
            var hint = Harness.View<HMView_UserAgreement>().transform.Find("BG/SafeAreaRoot/HintPanel").gameObject;
            app.Tap("Agreement/CancelBtn");
            Assert.True(hint.activeSelf);
            app.Tap("HintPanel/AgreeBtn");
            Assert.False(hint.activeSelf);
            app.Tap("Agreement/CancelBtn");
            // Cancelling the agreement a second time does not quit. Only the hint's cancel quits,
            // and no device is registered on the way.
            Assert.False(PlayerLoop.QuitRequested);
            app.Tap("HintPanel/CancelBtn");
            Assert.True(PlayerLoop.QuitRequested);
            Assert.DoesNotContain(app.Backend.Calls, c => c.Cmd == "device/activate");
        }

        [Fact]
        public void SecondStartSignsInWithTheSavedToken()
        {
            string data = FirstRun();
            using var app = new Harness(data);
            // Captured before any frame runs, so the login is compared with the user left from the
            // first run.
            var saved = DataManager.Instance.UserInfo;
            app.RunUntil(() => HomeRequested() && Sent(app, "user/login"));
            var login = app.Backend.Calls.Single(c => c.Cmd == "user/login");
            // Type 4 sends the saved token as code and the user id as a string; code 0 means the
            // server took it.
            Assert.Equal(4, (int)login.Request["body"]["loginType"]);
            Assert.Equal(saved.token, (string)login.Request["body"]["code"]);
            Assert.Equal(saved.userId.ToString(), (string)login.Request["body"]["userId"]);
            Assert.Equal(0, (int)login.Response["code"]);
            // Null rather than hidden: on a second start the agreement view is never created.
            Assert.Null(Harness.View<HMView_UserAgreement>());
        }

        [Fact]
        public void WithTheDeviceButNoSavedUserTheGuestSignInReachesTheDownloadOfAnAccountWithChildren()
        {
            string data = FirstRun(addChild: true);
            long userId = DataManager.Instance.UserInfo.userId;
            // Drops the saved user but keeps the data folder and its device file. The next start
            // then signs in as guest (type 5) and gets back the same user, now with a current
            // student.
            DataManager.Instance.DeletLocaData();
            using var app = new Harness(data);
            app.RunUntil(() => Shown<HMView_Download>());
            Assert.Equal(new[] { 5 }, LoginTypes(app));
            Assert.Equal(userId, DataManager.Instance.UserInfo.userId);
            Assert.NotNull(DataManager.Instance.UserInfo.curStudentInfo);
        }

        [Fact]
        public void AnAccountWithChildrenDownloadsTheBaseGroupThenGoesHome()
        {
            using var app = new Harness(FirstRun(addChild: true));
            // The Size text is filled once the size check is done, and the backend must have been
            // asked for bundle_config/get by then.
            app.RunUntil(() => Shown<HMView_Download>() && Harness.Node("Size").GetComponent<TMPro.TextMeshProUGUI>().text != "");
            Assert.Contains(app.Backend.Calls, c => c.Cmd == "bundle_config/get");
            // 6.00KB is the three base bundles added up: 2048 + 1024 + 3072 = 6144 bytes, divided
            // by 1024.
            Assert.Equal("发现内容更新，<br>总计需要下载 6.00KB 内容", Harness.Node("Size").GetComponent<TMPro.TextMeshProUGUI>().text);
            app.Tap("ConfirmBtn");
            // One 60 fps frame after confirming is enough for the progress text to show.
            PlayerLoop.Step(1f / 60f);
            Assert.StartsWith("已下载", Harness.Node("Progress").GetComponent<TMPro.TextMeshProUGUI>().text);
            app.RunUntil(HomeRequested);
            Assert.False(Shown<HMView_Download>());
            var bundles = Path.Combine(app.DataPath, "Bundles");
            Assert.Equal(new long[] { 2048, 1024, 3072 }, new[] { "base_audio.bundle", "base_config.bundle", "base_ui.bundle" }.Select(f => new FileInfo(Path.Combine(bundles, f)).Length));
        }

        [Fact]
        public void WithTheServerOutOfReachEachSignInStillGoesHomeAndTheDownloadCheckGoesOn()
        {
            string data = FirstRun(addChild: true);
            // The saved token's sign-in, then the bundle config the download check waits for.
            using (var app = new Harness(data))
            {
                // Stopped before the first frame, so every request fails. The sign-in must still
                // go home, and the bundle config callback must still run.
                app.Backend.Stop();
                app.RunUntil(HomeRequested);
                bool sizeChecked = false;
                DataManager.Instance.DownloadInfo.GetBundleConfigPath(() => sizeChecked = true);
                app.RunUntil(() => sizeChecked);
            }
            // The guest sign-in of a known device.
            DataManager.Instance.DeletLocaData();
            logs.Clear();
            using (var app = new Harness(data))
            {
                app.Backend.Stop();
                app.RunUntil(HomeRequested);
            }
            // The guest sign-in that follows the device's registration after the agreement.
            logs.Clear();
            using (var app = new Harness())
            {
                app.Backend.Stop();
                app.RunUntil(() => Shown<HMView_UserAgreement>());
                var device = new GameObject("Device").AddComponent<DeviceInfoBehaviour>();
                // OnLoginSkipBtnClick is non-public, so it is invoked by reflection on a fresh
                // DeviceInfoBehaviour to start the guest sign-in while the backend is down.
                typeof(DeviceInfoBehaviour).GetMethod("OnLoginSkipBtnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(device, null);
                app.RunUntil(HomeRequested);
            }
        }

        [Fact]
        public void ADownloadCutOffGoesBackToTheAskAndNotHome()
        {
            using var app = new Harness(FirstRun(addChild: true));
            app.RunUntil(() => Shown<HMView_Download>() && Harness.Node("Size").GetComponent<TMPro.TextMeshProUGUI>().text != "");
            // Stopped after the size is shown and before confirming, so the download itself fails.
            app.Backend.Stop();
            app.Tap("ConfirmBtn");
            app.RunUntil(() => !VEngine.Download.Working);
            // Half a second more after the download stops gives any late home request time to
            // appear.
            app.Run(0.5f);
            Assert.False(HomeRequested());
            Assert.True(Shown<HMView_Download>() && Harness.Node("ConfirmBtn").activeInHierarchy);
        }

        [Fact]
        public void DecliningTheDownloadHidesItAndARefusedTokenStillGoesHome()
        {
            string data = FirstRun(addChild: true);
            string token = DataManager.Instance.UserInfo.token;
            using (var app = new Harness(data))
            {
                app.RunUntil(() => Shown<HMView_Download>());
                app.Tap("CancelBtn");
                app.Run(1f);
                Assert.False(Shown<HMView_Download>());
                Assert.False(HomeRequested());
                Assert.False(Directory.Exists(Path.Combine(data, "Bundles")));
                // Logging out on the backend makes the saved token refused on the next start.
                app.Backend.Handle("user/logout", token, "{}");
            }
            using (var app = new Harness(data))
            {
                app.RunUntil(() => HomeRequested() && Sent(app, "user/login"));
                // 1002 is the refused token's code. The app still goes home, keeps the token and
                // shows no download.
                Assert.Equal(1002, (int)app.Backend.Calls.Single(c => c.Cmd == "user/login").Response["code"]);
                Assert.False(Shown<HMView_Download>());
                Assert.Equal(token, DataManager.Instance.UserInfo.token);
            }
        }
    }
}
