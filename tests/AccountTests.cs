/*
 * Drives the whole app through a Harness, tapping and typing into scene nodes by path and running
 * frames until a condition holds, to test phone sign-in, binding and deleting an account, and the
 * parents' centre pages. The tests read the backend's recorded calls and SMS codes. Most tests
 * start from Guest, which clears the first-run agreement and waits out the home screen's own login
 * before opening the centre, and then call Login to become a phone user. Assertions read
 * DataManager's user and preference data, the backend's calls, which views are visible and the
 * text of message boxes. Each Harness is disposed at the end of its test through using.
 */
using System.Linq;
using DaldeZo.VelsaTec;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Toast;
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
    /// Phone sign-in, the parents' centre and its pages. The home screen is another area's: the parents' centre is
    /// shown the way its button does it (UIManager.Show&lt;HMView_ParentsCenter&gt;()).
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// A shared singleton that the app's own code updates, so assertions read the user and
        /// preference state as it is at that moment.
        /// </summary>
        static DataManager Data => DataManager.Instance;

        /// <summary>The app after the first-run agreement and the guest login, with the parents' centre open.</summary>
        static Harness Guest()
        {
            var app = new Harness();
            // The agreement view appears only after some frames have run, so the tap waits until
            // it is present.
            app.RunUntil(() => Harness.View<HMView_UserAgreement>() != null);
            app.Tap("AgreeBtn");
            // The home bar's games entry shows once the home screen's own login chain is over.
            app.RunUntil(() => DaldeZo.Start.Host.FindNode("GamesTog") != null);
            UIManager.Show<HMView_ParentsCenter>();
            return app;
        }

        /// <summary>
        /// A view counts as shown only if an instance reports IsVisible, so a view that still
        /// exists but is hidden gives false.
        /// </summary>
        static bool Shown<T>() where T : ViewBase => Object.FindObjectsOfType<T>().Any(v => v.IsVisible);
        static void Type(string path, string text) => TouchInput.Type(Harness.Node(path), text);
        /// <summary>
        /// GetParsedText gives the text with TextMesh Pro's rich-text tags removed, so assertions
        /// compare what is displayed.
        /// </summary>
        static string Text(string path) => Harness.Node(path).GetComponent<TMP_Text>().GetParsedText();
        /// <summary>
        /// Null when no message box is visible, else its message; tests both wait for it to turn
        /// non-null and compare its text.
        /// </summary>
        static string Box => Shown<HMview_MessageBoxPanel>() ? Text("contentPanel/content") : null;
        /// <summary>
        /// Counts every call with that command, repeats included, so tests take a count first and
        /// compare later counts with it.
        /// </summary>
        static int Sent(Harness app, string cmd) => app.Backend.Calls.Count(c => c.Cmd == cmd);

        static string Code(Harness app, string phone)
        {
            // The code request is answered asynchronously, so this waits until the backend has
            // recorded a code for that number.
            app.RunUntil(() => app.Backend.LastSmsCode(phone) != null);
            return app.Backend.LastSmsCode(phone);
        }

        /// <summary>The login screen's whole path: number, code asked and typed, agreement, login.</summary>
        static void Login(Harness app, string phone)
        {
            Type("LoginPanel/PhoneNumber", phone);
            app.Tap("CountDownBtn");
            Type("LoginPanel/Code", Code(app, phone));
            // The agreement check is ticked before the login tap; with it unticked, the login only
            // shows a tip (see the countdown test).
            app.Tap("HMView_CheckButton");
            app.Tap("TempLoginBtn");
            // Waits until the signed-in user has this number and a current child, and either the
            // download prompt has come up or the login view is already gone.
            app.RunUntil(() => Data.UserInfo?.phone == phone && Data.UserInfo.curStudentInfo != null && (Shown<HMView_Download>() || !Shown<HMView_Login>()));
            if (Shown<HMView_Download>())
            {
                // The download prompt is confirmed so that the next wait can see the login view
                // close.
                app.Tap("ConfirmBtn");
            }
            app.RunUntil(() => !Shown<HMView_Login>());
        }

        [Fact]
        public void PhoneLoginSignsInWithTheChildAddedToTheNewAccount()
        {
            using var app = Guest();
            app.Tap("PhoneNumberBtn");
            Login(app, "13800001234");
            // Phone sign-in sets user type 2; the countdown test shows that it stays 1 when the
            // login is refused.
            Assert.Equal(2, Data.UserInfo.userType);
            // Single also fails if the child was added more than once; the call must carry the new
            // account's token, and its answered studentId must become the current child.
            var added = app.Backend.Calls.Single(c => c.Cmd == "student/auto_add");
            Assert.Equal(Data.UserInfo.token, added.Token);
            Assert.Equal((long)added.Response["data"]["studentId"], Data.UserInfo.curStudentInfo.studentId);
            app.RunUntil(() => Shown<HMView_ParentsCenter>());
            // Back in the centre, the phone button's label shows the number instead of the guest's
            // login prompt.
            Assert.Equal("13800001234", Text("PhoneNumberBtn/PhoneNumber"));
        }

        [Fact]
        public void ThemeGateScreensMoveTheThemeOnceSatisfied()
        {
            using var app = Guest();
            int changes = 0;
            // changes counts theme-change events from here on: 1 after the login below and 2 after
            // the preference save.
            EventCenter.Instance.AddListener(EventCenter.EventType.MetronomeThemeIndexChange, () => changes++);
            // the home bar fetches the preference after its own sign-ins too
            int fetched = Sent(app, "metronome/get_preference");
            // Login opened with the metronome's view name moves the theme on sign-in: index 2,
            // with the event raised once.
            UIManager.Show<HMView_Login>(new LoginViewData { ViewTypeName = nameof(MetronomeUICtrl) });
            Login(app, "13800005678");
            Assert.Equal(2, Data.MetronomeData.ThemeIndex);
            Assert.Equal(1, changes);
            // Signing in brings one more preference fetch, so the count must rise above the
            // baseline taken before the login.
            app.RunUntil(() => Sent(app, "metronome/get_preference") > fetched);

            // The preference page opened from the metronome moves the theme again once saved: role
            // 4 gives index 3 and the music teacher role label.
            UIManager.Show<HMView_UserPreference>(new HMView_UserPreference.Domain { FormViewTypeName = nameof(MetronomeUICtrl) });
            app.Tap("Role/4");
            app.Tap("OkBtn");
            app.RunUntil(() => changes == 2);
            Assert.Equal(3, Data.MetronomeData.ThemeIndex);
            Assert.Equal("音乐老师", Data.MetronomePreferenceInfo.role);
        }

        [Fact]
        public void LoginChecksItsFieldsCodeAndAgreementAndCountsDown()
        {
            using var app = Guest();
            app.Tap("PhoneNumberBtn");
            // Asked for with an empty number, no code request may be sent; this is checked half a
            // second later.
            app.Tap("CountDownBtn");
            Type("LoginPanel/PhoneNumber", "13800009999");
            // The check is ticked here, so the tap at the code step below unticks it.
            app.Tap("HMView_CheckButton");
            app.Tap("TempLoginBtn");
            app.Run(0.5f);
            Assert.Equal(0, Sent(app, "user/sms_captcha"));
            // Baseline of login calls; the refused code below must add exactly one.
            int logins = Sent(app, "user/login");

            app.Tap("CountDownBtn");
            // Time of the real code request, from which the countdown is measured.
            float asked = Time.time;
            var button = Harness.Node("CountDownBtn").GetComponent<Button>();
            Assert.False(button.enabled);
            // The button is disabled at once, and its label reads retry in 60 seconds.
            Assert.Equal("60秒后重试", Text("CountDownBtn/Text"));
            // Types a code that surely differs from the one sent: 1111 when the server sent 0000,
            // else 0000.
            Type("LoginPanel/Code", Code(app, "13800009999") == "0000" ? "1111" : "0000");
            // This tap unticks the agreement, so the login tap only shows the tip.
            app.Tap("HMView_CheckButton");
            app.Tap("TempLoginBtn");
            Assert.True(Harness.Node("LogoBG/Tip").activeSelf);
            // Ticked again, the login reaches the server and is refused with the
            // wrong-or-expired-code box.
            app.Tap("HMView_CheckButton");
            app.Tap("TempLoginBtn");
            app.RunUntil(() => Box != null);
            Assert.Equal("验证码错误或已失效", Box);
            Assert.Equal(logins + 1, Sent(app, "user/login"));
            Assert.Equal(1, Data.UserInfo.userType);
            // The waits for the server above also let game time pass.
            app.Run(asked + 59f - Time.time);
            // At 59 seconds after the request the button is still disabled; at 62 it is enabled
            // and its label is back to asking for a code.
            Assert.False(button.enabled);
            app.Run(3f);
            Assert.True(button.enabled);
            Assert.Equal("获取验证码", Text("CountDownBtn/Text"));
        }

        [Fact]
        public void ParentsCentreKeepsAccountPagesFromGuests()
        {
            using var app = Guest();
            var pauses = new System.Collections.Generic.List<bool>();
            // Records every pause value raised from here on; the test ends expecting one true and
            // then one false.
            EventCenter.Instance.AddListener<bool>(EventCenter.EventType.MetronomeSetIsPuase, pauses.Add);
            Data.MetronomeData.IsPause = false;
            app.Run(0.1f);
            Assert.Equal("登录", Text("PhoneNumberBtn/PhoneNumber"));
            Assert.Equal($"V {Application.version}.26", Text("SafeAreaRoot/VersionNumber"));
            // As a guest, both entries only show the not-logged-in box, and closing that box opens
            // neither page.
            foreach (var entry in new[] { "SystemSettingBtn", "UserPreferenceBtn" })
            {
                app.Tap(entry);
                Assert.Equal("您还没有登录哟！", Box);
                app.Tap("OK/okButton");
            }
            Assert.False(Shown<HMView_SystemSetting>() || Shown<HMView_UserPreference>());
            // The login button opens login and hides the centre.
            app.Tap("SafeAreaRoot/LoginBtn");
            Assert.True(Shown<HMView_Login>());
            Assert.False(Shown<HMView_ParentsCenter>());
            Login(app, "13800002468");
            app.RunUntil(() => Shown<HMView_ParentsCenter>());
            // Once signed in, the same button only shows the already-logged-in box.
            app.Tap("SafeAreaRoot/LoginBtn");
            Assert.Equal("您已经登录了哟！", Box);
            app.Tap("OK/okButton");
            // The full path names the centre's own back button among other nodes called BackBtn.
            app.Tap("HMView_ParentsCenter(Clone)/SafeAreaRoot/BackBtn");
            app.RunUntil(() => !Shown<HMView_ParentsCenter>());
            Assert.Equal(new[] { true, false }, pauses);
        }

        [Fact]
        public void PreferencesAreSavedAndShownAgainAndAFailureIsToasted()
        {
            using var app = Guest();
            app.Tap("SafeAreaRoot/LoginBtn");
            Login(app, "13800001357");
            app.RunUntil(() => Shown<HMView_ParentsCenter>());
            app.Tap("UserPreferenceBtn");
            // Instruments 0 and 2 are saved as their labels joined by |, and stage 1 and role 7 as
            // their labels.
            app.Tap("Instruments/0");
            app.Tap("Instruments/2");
            app.Tap("LearnStage/1");
            app.Tap("Role/7");
            app.Tap("OkBtn");
            app.RunUntil(() => Data.MetronomePreferenceInfo != null);
            Assert.Equal("钢琴|尤克里里", Data.MetronomePreferenceInfo.instruments);
            Assert.Equal("1-3年", Data.MetronomePreferenceInfo.learnStage);
            Assert.Equal("非音乐专业在读", Data.MetronomePreferenceInfo.role);
            Assert.False(Shown<HMView_UserPreference>());

            // Reopening the page restores the toggles from the saved preference: instrument 2 on
            // and instrument 1 off.
            app.Tap("UserPreferenceBtn");
            Assert.True(Harness.Node("Instruments/2").GetComponent<Toggle>().isOn);
            Assert.False(Harness.Node("Instruments/1").GetComponent<Toggle>().isOn);
            // the role's label holds another role's label, which stays off
            Assert.True(Harness.Node("Role/7").GetComponent<Toggle>().isOn);
            Assert.False(Harness.Node("Role/6").GetComponent<Toggle>().isOn);
            // Ends the session on the backend only, so the app still holds a token that the server
            // no longer accepts.
            app.Backend.Handle("user/logout", Data.UserInfo.token, "{}");
            app.Tap("Role/0");
            app.Tap("OkBtn");
            // Saving with that token shows a login-expired toast and still closes the page.
            app.RunUntil(() => Object.FindObjectsOfType<ToastHandler>().Any(t => t.tip.text == "登录已失效，请重新登录"));
            Assert.False(Shown<HMView_UserPreference>());
        }

        [Fact]
        public void LogOutDeletesTheLocalUserAndEndsTheSession()
        {
            using var app = Guest();
            app.Tap("SafeAreaRoot/LoginBtn");
            Login(app, "13800001111");
            string token = Data.UserInfo.token;
            bool loggedOut = false;
            EventCenter.Instance.AddListener(EventCenter.EventType.MetronomeLoginOut, () => loggedOut = true);
            app.RunUntil(() => Shown<HMView_ParentsCenter>());
            app.Tap("SystemSettingBtn");
            app.Tap("LoginOutBtn");
            Assert.Equal("退出登录？", Box);
            // Confirming clears the user and raises the logout event before any frame runs; the
            // server's logout call is waited for afterwards.
            app.Tap("YesNo/okButton");
            Assert.True(loggedOut);
            Assert.Null(Data.UserInfo);
            Assert.False(Shown<HMView_SystemSetting>());
            app.RunUntil(() => Sent(app, "user/logout") == 1);
            Assert.Equal(token, app.Backend.Calls.Single(c => c.Cmd == "user/logout").Token);
            // The old token sent as a login code of type 4 must now get code 1002 from the
            // backend.
            Assert.Contains("\"code\":1002", app.Backend.Handle("user/login", null, $"{{\"body\":{{\"loginType\":4,\"code\":\"{token}\"}}}}"));
        }

        [Fact]
        public void ABoxShownByAnAnswerStaysOpenAndADestroyedBoxLeavesTheFrameLoop()
        {
            using var app = new Harness();
            bool answered = false;
            // The yes callback opens a second box, so closing the first box must not take the new
            // one away.
            HMview_MessageBoxPanel.ShowYesNoMessage("退出登录？", () => HMview_MessageBoxPanel.ShowNoMessage("绑定成功", () => answered = true));
            app.Tap("YesNo/okButton");
            Assert.Equal("绑定成功", Box);
            app.Tap("OK/okButton");
            Assert.True(answered);
            Assert.Null(Box);

            // a shown box destroyed without Release leaves the frame loop
            HMview_MessageBoxPanel.ShowNoMessage("保存成功！");
            var box = Harness.View<HMview_MessageBoxPanel>();
            Object.Destroy(box.gameObject);
            app.Run(0.1f);
            // updateAct is null when nothing is registered, hence the empty array; no remaining
            // handler may target the destroyed box.
            Assert.DoesNotContain(GameLoop.Instance.updateAct?.GetInvocationList() ?? new System.Delegate[0], d => d.Target == (object)box);
        }

        [Fact]
        public void DeleteAccountNeedsTheAgreementAndSignsOut()
        {
            using var app = Guest();
            app.Tap("SafeAreaRoot/LoginBtn");
            Login(app, "13800002222");
            bool loggedOut = false;
            EventCenter.Instance.AddListener(EventCenter.EventType.MetronomeLoginOut, () => loggedOut = true);
            app.RunUntil(() => Shown<HMView_ParentsCenter>());
            app.Tap("SystemSettingBtn");
            app.Tap("CancelTheAccountBtn");
            var page = Harness.View<HMView_CancelTheAccount>();
            // Next without ticking the agreement, then the tip's next: the confirm panel must stay
            // closed and the tip stay up.
            app.Tap("NextBtn");
            app.Tap("TipNextBtn");
            Assert.False(page.ConfirmPanel.gameObject.activeSelf);
            Assert.True(page.TipRt.gameObject.activeSelf);
            // With the toggle ticked, next and yes delete the account, and the user is cleared
            // before the success panel's OK is tapped.
            app.Tap("AgreenToggle");
            app.Tap("NextBtn");
            app.Tap("YesBtn");
            app.RunUntil(() => page.CancelSuccesePanel.gameObject.activeSelf);
            Assert.Null(Data.UserInfo);
            // This OK raises the logout event and closes the page.
            app.Tap("CancelSuccesePanel/OkBtn");
            Assert.True(loggedOut);
            Assert.False(Shown<HMView_CancelTheAccount>());
        }

        [Fact]
        public void PolicyLinkOpensTheWebPageAndCloseReturns()
        {
            using var app = Guest();
            app.Tap("SafeAreaRoot/LoginBtn");
            Login(app, "13800003333");
            app.RunUntil(() => Shown<HMView_ParentsCenter>());
            app.Tap("SystemSettingBtn");
            // TapLink is expected to find and tap that link in the agreement text, after which a
            // frame opens the web page.
            Assert.True(TouchInput.TapLink(Harness.Node("AgreementTexts"), "https://www.daldezo.example/privacy.html"));
            app.Run(0.1f);
            var web = Object.FindObjectOfType<UniWebView>();
            Assert.Equal("https://www.daldezo.example/privacy.html", web.Url);
            Assert.True(web.Visible && Shown<HMView_UIWeb>());
            // The page's close button hides both the web view and its page, leaving the settings
            // page shown.
            app.Tap("BtnPanel/Button");
            Assert.False(web.Visible || Shown<HMView_UIWeb>());
            Assert.True(Shown<HMView_SystemSetting>());
        }

        [Fact]
        public void BindPhoneNeedsTheRightCodeThenShowsTheNumber()
        {
            using var app = Guest();
            // A guest can bind a phone; the bind page hides the centre.
            app.Tap("BindPhoneBtn");
            Assert.False(Shown<HMView_ParentsCenter>());
            Type("HMView_BindPhoneNumber(Clone)/SafeAreaRoot/PhoneNumber", "13900001234");
            app.Tap("GetCodeBtn");
            string code = Code(app, "13900001234");
            // A code that surely differs from the sent one: 4321 if the server sent 1234, else
            // 1234.
            Type("HMView_BindPhoneNumber(Clone)/SafeAreaRoot/Code", code == "1234" ? "4321" : "1234");
            app.RunUntil(() => Harness.View<HMView_BindPhoneNumber>().SaveBtn.gameObject.activeSelf);
            app.Tap("SaveBtn");
            app.RunUntil(() => Box != null);
            Assert.Equal("绑定失败，请重试！", Box);
            app.Tap("OK/okButton");
            // With the real code, saving gives the bound box and sets the user's phone; the centre
            // then shows the number and the user type is 2.
            Type("HMView_BindPhoneNumber(Clone)/SafeAreaRoot/Code", code);
            app.Tap("SaveBtn");
            app.RunUntil(() => Box == "绑定成功" && Data.UserInfo.phone == "13900001234");
            app.Tap("OK/okButton");
            Assert.True(Shown<HMView_ParentsCenter>());
            Assert.Equal("13900001234", Text("PhoneNumberBtn/PhoneNumber"));
            Assert.Equal(2, Data.UserInfo.userType);
        }

        [Fact]
        public void LinkedTeacherIsTheCurrentChildsTeacherAndAGuestWithoutAChildIsToldToLogIn()
        {
            using var app = Guest();
            // The guest has no child, so the teacher entry gives the not-logged-in box and the
            // teacher page stays closed.
            app.Tap("TeacherBtn");
            Assert.Equal("您还没有登录哟！", Box);
            app.Tap("OK/okButton");
            Assert.True(Shown<HMView_ParentsCenter>());
            Assert.False(Shown<HMView_RelevanceTeacherPhoneNumber>());

            app.Tap("SafeAreaRoot/LoginBtn");
            Login(app, "13800004444");
            app.RunUntil(() => Shown<HMView_ParentsCenter>());
            app.Tap("TeacherBtn");
            // After phone sign-in the page shows the current child's teacher name and ID as the
            // backend answered them.
            Assert.Equal("林老师", Text("HMView_RelevanceTeacherPhoneNumber(Clone)/SafeAreaRoot/Name"));
            Assert.Equal("T501", Text("HMView_RelevanceTeacherPhoneNumber(Clone)/SafeAreaRoot/ID"));
            app.Tap("HMView_RelevanceTeacherPhoneNumber(Clone)/SafeAreaRoot/BackBtn");
            Assert.True(Shown<HMView_ParentsCenter>());
        }

        [Fact]
        public void QrPagesShowTheServersCodeSaveItAndCopyTheName()
        {
            using var app = Guest();
            // Both QR pages go through the same steps; only the official accounts page has a name
            // to copy.
            foreach (var (entry, page) in new[] { ("OfficialAccountsBtn", "HMView_OfficialAccounts(Clone)"), ("OnlineServiceBtn", "HMView_OnlineService(Clone)") })
            {
                app.Tap(entry);
                var qr = Harness.Node(page + "/SafeAreaRoot/QRCode").GetComponent<Image>();
                // The QR image comes from the server, so saving waits until a sprite is set.
                app.RunUntil(() => qr.sprite != null);
                app.Tap("SaveBtn");
                app.RunUntil(() => Box != null);
                Assert.Equal("保存成功！", Box);
                app.Tap("OK/okButton");
                if (entry == "OfficialAccountsBtn")
                {
                    Assert.Equal("DaldeZo音乐", Text("AccountName"));
                    // Copying puts the name on the clipboard and shows a box, which the next tap
                    // closes.
                    app.Tap("CopyBtn");
                    Assert.Equal("DaldeZo音乐", GUIUtility.systemCopyBuffer);
                    app.Tap("OK/okButton");
                }
                app.Tap(page + "/SafeAreaRoot/BackBtn");
                Assert.True(Shown<HMView_ParentsCenter>());
            }
        }

        [Fact]
        public void PurchaseOrdersAreTheAccountsOrdersOrNone()
        {
            using var app = Guest();
            app.Tap("PurchaseOrderBtn");
            app.RunUntil(() => Shown<HMView_PurchaseOrderList>());
            // As a guest the list opens with the no-orders title.
            Assert.Equal("无订单记录", Text("ContentTitle"));
            app.Tap("HMView_PurchaseOrderList(Clone)/BG/SafeAreaRoot/BackBtn");
            app.Tap("SafeAreaRoot/LoginBtn");
            Login(app, "13812345678");
            app.RunUntil(() => Shown<HMView_ParentsCenter>());
            app.Tap("PurchaseOrderBtn");
            // The signed-in account has two orders; rows are sorted by sibling index because
            // FindObjectsOfType returns them in no list order.
            app.RunUntil(() => Object.FindObjectsOfType<PurchaseOrderItem>().Length == 2);
            var rows = Object.FindObjectsOfType<PurchaseOrderItem>().OrderBy(r => r.transform.GetSiblingIndex()).ToArray();
            Assert.Equal("节奏游戏年卡", rows[0].TitleText.text);
            Assert.Equal("2024-03-01", rows[0].RegistrationTime.text);
            Assert.Equal("2024-05-12至2024-06-11", rows[1].UsefulLife.text);
            app.Tap("HMView_PurchaseOrderList(Clone)/BG/SafeAreaRoot/BackBtn");
            Assert.False(Shown<HMView_PurchaseOrderList>());
            Assert.True(Shown<HMView_ParentsCenter>());
        }
    }
}
