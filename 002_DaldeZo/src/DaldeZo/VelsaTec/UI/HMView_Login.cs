/*
 * Runs the phone-number and SMS-code login screen, sending the user on to the bundle download and
 * back to the view that opened it. OnShow clears the inputs, the countdown and the agreement
 * toggle. Typing an 11-character number shows the login button. The code button posts
 * user/sms_captcha and starts a 60-second MEC countdown that re-enables it when done. A login
 * needs both fields filled and the agreement toggle on, or else a tip pops up. OnLogin stores the
 * UserInfo, auto-adds a student when there is none, checks the "Base" bundle size and then hides
 * this view through an orientation change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Constant;
using LightKit;
using LightKit.UI;
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VEngine;
namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Preload/Prefabs/HMView/LoginView/HMView_Login_NewUI.prefab")]
    public class HMView_Login : ViewBase, IPointerClickHandler
    {
        public class RegistInfo
        {
            public int sex;
            public int phoneNum;
            public string name;
            public int age;
        }

        public event Action<Action> DownLoadBundleEvent;

        [TransformPath("SafeAreaRoot")] public RectTransform safeAreaRoot;
        [TransformPath("SafeAreaRoot/LoginPanel/LogoBG/HMView_CheckButton")]
        private Toggle agreementToggle;

        [TransformPath("SafeAreaRoot/LoginPanel/LogoBG/AgreementTexts")]
        private TextMeshProUGUI agreementTexts;

        public GameObject tip;
        public TextMeshProUGUI VersionCodeTex;
        /// <summary>
        /// Tinted with PhoneNumberInputColors: entry 0 when the number has exactly 11 characters,
        /// entry 1 otherwise.
        /// </summary>
        public Graphic[]     PhoneNumberInputNeedChangeColorGraphics;
        /// <summary>
        /// Needs at least two entries. Entry 1 is also the idle colour of the code button while the
        /// number is incomplete.
        /// </summary>
        public Color[]       PhoneNumberInputColors;
        public Button        BackBtn;
        [Header("TempLogin")] public Color inActiveColor;
        public           Color activeColor;
        public           TMP_InputField phoneNumberInput;
        public           TMP_InputField phoneCodeInput;
        public           Button         countDownBtn;
        public           TextMeshProUGUI countDownText;
        public           Button         tempLoginBtn;
        public           GameObject     tempLoginGameObject;
        /// <summary>
        /// Seconds handed to CountDown each time a code is requested.
        /// </summary>
        private          int            count             = 60;
        private          bool           _isCountDownClick = false;
        private          bool           _isEnoughToLogin  = false;
        private          bool           _isTempLoginClick = false;
        /// <summary>
        /// Killed before a new countdown starts and when the view is shown, so an old countdown
        /// cannot later reset the button label.
        /// </summary>
        private          CoroutineHandle countDownHandle;
        private          SendSmsCodeInfo tempSendSmsCodeInfo;
        private          LoginInfo       tempLoginInfo;
        private          LoginViewData   lvd;
        private          GetDownloadSize getDownloadSize;
        /// <summary>
        /// Shared by the scale-in and scale-out tweens of the tip.
        /// </summary>
        private          float           tipTweenDur = 0.25f;
        /// <summary>
        /// Set when the scale-in tween ends and cleared when the scale-out tween ends. Anything
        /// that stops it early must still let the tip hide.
        /// </summary>
        private          Coroutine       hideTipCoroutine;

        private TrackEventInfo trackEventInfo = new TrackEventInfo();
        /// <summary>
        /// The setter has a side effect: assigning any value, even false, builds the login info
        /// from the inputs and posts the login request.
        /// </summary>
        private bool           IsTempLoginClick
        {
            get => _isTempLoginClick;
            set
            {
                _isTempLoginClick = value;
                GetTempLoginInfo();
                ReqLogin(tempLoginInfo);
            }
        }

        /// <summary>
        /// Reuses one LoginInfo for every attempt and overwrites type, phone and code each time, so
        /// it always carries the current input text.
        /// </summary>
        private void GetTempLoginInfo()
        {
            if (tempLoginInfo == null) tempLoginInfo = new LoginInfo();
            tempLoginInfo.loginType = (int)LoginInfo.LoginTypeEnum.PHONE;
            tempLoginInfo.phone     = phoneNumberInput.text;
            tempLoginInfo.code      = phoneCodeInput.text;
        }

        /// <summary>
        /// The mask shown here is hidden again in OnLogin. When lvd is null the tracked detail is
        /// just "FormView=", because concatenating null adds nothing.
        /// </summary>
        private void ReqLogin(LoginInfo info)
        {
            UIManager.Show<HMView_UIMask>();
            NetManager.Instance.Post<LoginInfo, UserInfo>("user/login",
                new NetReq<LoginInfo>(info)
              , OnLogin
            );
            SendTrackEvent( "LOGIN_BTN","FormView=" + lvd?.ViewTypeName);
        }

        /// <summary>
        /// The getter recomputes readiness from the inputs on every read: both must be non-blank.
        /// The setter only recolours the login button from the value it is given.
        /// </summary>
        private bool IsEnoughToLogin
        {
            get
            {
                if (string.IsNullOrWhiteSpace(phoneNumberInput.text) ||
                    string.IsNullOrWhiteSpace(phoneCodeInput.text))
                    _isEnoughToLogin = false;
                else
                    _isEnoughToLogin = true;

                return _isEnoughToLogin;
            }
            set
            {
                _isEnoughToLogin = value;
                if (_isEnoughToLogin)
                    tempLoginBtn.targetGraphic.color = activeColor;
                else
                    tempLoginBtn.targetGraphic.color = inActiveColor;
            }
        }

        /// <summary>
        /// Set-only. True kills any running countdown, greys out and disables the button, then
        /// requests a code, which starts a new countdown. False re-enables the button, colours it
        /// by whether the number has 11 characters, and restores the idle label.
        /// </summary>
        private bool IsCountDownClick
        {
            set
            {
                _isCountDownClick = value;
                if (_isCountDownClick)
                {
                    Timing.KillCoroutines(countDownHandle);
                    countDownBtn.targetGraphic.color = inActiveColor;
                    countDownBtn.enabled             = false;
                    GetVerificationCode();
                }
                else
                {
                    countDownBtn.enabled = true;
                    if (phoneNumberInput.text.Length == 11)
                        countDownBtn.targetGraphic.color = activeColor;
                    else
                        countDownBtn.targetGraphic.color = PhoneNumberInputColors[1];
                    countDownText.text = "获取验证码";
                }
            }
        }

        /// <summary>
        /// With beginSeconds = 60 the label shows 60, 59, … down to 1, each for one second. After
        /// the last wait it resets the button through IsCountDownClick.
        /// </summary>
        private IEnumerator<float> CountDown(float beginSeconds)
        {
            for (int i = 0; i < beginSeconds; i++)
            {
                countDownText.text = (beginSeconds - i) + "秒后重试";
                yield return Timing.WaitForSeconds(1f);
            }

            IsCountDownClick = false;
        }


        /// <summary>
        /// The countdown starts as soon as the request is sent, whatever its result. GetCodeCb only
        /// logs the reply.
        /// </summary>
        private void GetVerificationCode()
        {
            if (tempSendSmsCodeInfo == null) tempSendSmsCodeInfo = new SendSmsCodeInfo();
            tempSendSmsCodeInfo.mobile = phoneNumberInput.text;
            NetManager.Instance.Post<SendSmsCodeInfo, SmsCodeInfo>("user/sms_captcha",
                new NetReq<SendSmsCodeInfo>(tempSendSmsCodeInfo), GetCodeCb);

            countDownHandle = Timing.RunCoroutine(CountDown(count));
        }

        private void GetCodeCb(NetRet<SmsCodeInfo> ret)
        {
            Debug.Log("GetCodeCb:" + ret.message + " " + ret.code);
        }


        /// <summary>
        /// Kills the countdown first, so the reset below is not overwritten by a countdown still
        /// running from an earlier showing.
        /// </summary>
        private void OnTempLoginShow()
        {
            Timing.KillCoroutines(countDownHandle);
            IsCountDownClick    = false;
            IsEnoughToLogin     = false;
            phoneNumberInput.text = "";
            phoneCodeInput.text   = "";
        }

        private void OnTempLoginAwake()
        {
        }

        /// <summary>
        /// Only rejects a blank number. The 11-character rule only affects colours, not whether a
        /// code can be requested.
        /// </summary>
        public void OnClickCountDownBtn()
        {
            if (string.IsNullOrWhiteSpace(phoneNumberInput.text)) return;
            IsCountDownClick = true;
        }

        /// <summary>
        /// Four cases: inputs filled and agreement on sends the login; filled and off shows the
        /// tip; not filled and off shows the tip; not filled and on does nothing.
        /// </summary>
        public void OnClickTempLoginBtn()
        {
            if (IsEnoughToLogin)
            {
                if (agreementToggle.isOn)
                {
                    IsTempLoginClick = true;
                }
                else
                {
                    ShowTip();
                }
            }
            else
            {
                if (!agreementToggle.isOn)
                {
                    ShowTip();
                }
            }
        }

        public void OnValueChanged(string str)
        {
            // Feeds the computed getter into the setter, so the login button colour follows the
            // current inputs.
            IsEnoughToLogin = IsEnoughToLogin;
        }

        protected override void OnAwake(object data)
        {
            // Turning the agreement on hides the tip at once. If a delayed hide is pending, it is
            // stopped and HideTip runs, so the scale tweens back to 0 and hideTipCoroutine is
            // cleared.
            agreementToggle.onValueChanged.AddListener((b) =>
            {
                if (b)
                {
                    tip.SetActive(false);
                    if (hideTipCoroutine != null)
                    {
                        StopCoroutine(hideTipCoroutine);
                        HideTip();
                    }
                }
            });
            phoneNumberInput.onValueChanged.AddListener(PhoneNumberInputOnValueChanged);

            BackBtn.onClick.AddListener(BackBtnClick);
        }

        /// <summary>
        /// Only exactly 11 characters count as complete: 10 or 12 both revert the colours and hide
        /// the login button.
        /// </summary>
        private void PhoneNumberInputOnValueChanged(string s)
        {
            if (s.Length == 11)
            {
                for (int i = 0; i < PhoneNumberInputNeedChangeColorGraphics.Length; i++)
                {
                    PhoneNumberInputNeedChangeColorGraphics[i].color = PhoneNumberInputColors[0];
                }

                tempLoginBtn.gameObject.SetActive(true);
                // Recoloured only while enabled, so a running countdown keeps its inactive colour.
                if (countDownBtn.enabled)
                    countDownBtn.targetGraphic.color = activeColor;
            }
            else
            {
                for (int i = 0; i < PhoneNumberInputNeedChangeColorGraphics.Length; i++)
                {
                    PhoneNumberInputNeedChangeColorGraphics[i].color = PhoneNumberInputColors[1];
                }

                tempLoginBtn.gameObject.SetActive(false);
                if (countDownBtn.enabled)
                    countDownBtn.targetGraphic.color = PhoneNumberInputColors[1];
            }
        }

        protected override void AddListeners()
        {
            base.AddListeners();
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
        }

        protected override void OnShow(object data)
        {
            UIManager.ChangeOrientation(false);
            safeAreaRoot.NotchUISafeAreaSize();
            // Null when no LoginViewData was passed; every later use of lvd checks for that.
            lvd = data as LoginViewData;

            // Shows the app version followed by the build number, with " (DEV)" appended in dev
            // builds.
            VersionCodeTex.text = "V " + Application.version + "." + AppConfig.BuildNumber;
            if (AppConfig.CheckIsDev())
            {
                VersionCodeTex.text += " (DEV)";
            }

            // The agreement must be accepted again each time the view is shown.
            agreementToggle.isOn = false;
            tip.SetActive(false);
            tempLoginGameObject.SetActive(true);
            OnTempLoginShow();
            for (int i = 0; i < PhoneNumberInputNeedChangeColorGraphics.Length; i++)
            {
                PhoneNumberInputNeedChangeColorGraphics[i].color = PhoneNumberInputColors[1];
            }

            tempLoginBtn.gameObject.SetActive(false);
        }

        void Update()
        {
        }

        /// <summary>
        /// Hides the mask from ReqLogin. On success with data there are three paths: a guest goes
        /// straight to the download check; a user with no students first gets an auto-added
        /// student, and OnAddChild then runs the download check; anyone else goes straight to the
        /// download check. The follow-ups for the opening view run right after this, without
        /// waiting for the download.
        /// </summary>
        private void OnLogin(NetRet<UserInfo> ret)
        {
            UIManager.Hide<HMView_UIMask>();
            Log.Print("OnActivate: code=" + ret.code + " message=" + ret.message);
            if (ret.Success() && ret.data != null)
            {
                Log.Print("OnActivate: uid=" + ret.data.userId + " username=" + ret.data.userName);
                Log.Print("登录");
                // OnAddChild writes the new student into this UserInfo, and the requests below are
                // sent as this user, so it must be assigned first.
                DataManager.Instance.UserInfo = ret.data;
                if (ret.data.userType == (int)UserInfo.UserTypeEnum.GUEST)
                {
                    CheckDownloadSize(LoginSucces);
                }
                else if (ret.data.students == null || ret.data.students.Length == 0)
                {
                    OnClickRegistSkipBtn();
                }
                else
                {
                    CheckDownloadSize(LoginSucces);
                }

                if (lvd != null)
                {
                    // Coming from the metronome, the saved preference is fetched, theme index 2 is
                    // stored and saved, and listeners are told the theme changed.
                    if (lvd.ViewTypeName == nameof(MetronomeUICtrl))
                    {
                        NetManager.Instance.Post<NetManager.EmptyBody, MetronomePreferenceInfo>(
                            "metronome/get_preference",
                            new NetReq<NetManager.EmptyBody>(),
                            GetMetronomePreferenceCallBack);
                        DataManager.Instance.MetronomeData.ThemeIndex = 2;
                        DataManager.Instance.SaveMetronomeData();
                        EventCenter.Instance.Broadcast(EventCenter.EventType.MetronomeThemeIndexChange);
                    }
                    else if (lvd.ViewTypeName == nameof(HMView_ParentsCenter))
                    {
                        // Hides then shows the parents center so it opens again for the user who
                        // just logged in.
                        UIManager.Hide<HMView_ParentsCenter>();
                        UIManager.Show<HMView_ParentsCenter>();
                    }
                }
            }
            else
            {
                // On failure, the message depends on the device's stored login mode, not on the
                // returned code.
                if (DataManager.Instance.DeviceInfo.loginMode == (int)LoginInfo.LoginTypeEnum.WECHAT_SCAN ||
                    DataManager.Instance.DeviceInfo.loginMode == (int)LoginInfo.LoginTypeEnum.PHONE)
                {
                    HMview_MessageBoxPanel.ShowNoMessage("验证码错误或已失效");
                }
                else
                {
                    HMview_MessageBoxPanel.ShowNoMessage("登录失败，请重试");
                }
            }
        }

        /// <summary>
        /// Replaces the stored preference only on success with data. A failed request leaves the
        /// previous preference in place.
        /// </summary>
        private void GetMetronomePreferenceCallBack(NetRet<MetronomePreferenceInfo> result)
        {
            DataManager datamgr = DataManager.Instance;
            if (result.Success() && result.data != null)
            {
                datamgr.MetronomePreferenceInfo = result.data;
            }
        }
        
        /// <summary>
        /// Builds a blank student: empty nickname and teacher number, birth parsed from "0" + "00"
        /// = "000", giving 0, and gender -1 + 1 = 0.
        /// </summary>
        private void StartAddChild()
        {
            string nicknameInput = "";
            int.TryParse($"{0}{0.ToString("D2")}", out var birthdayInput);

            string teacherNoInput = "";
            int    sex            = -1;
            var studentInfo = new StudentInfo()
            {
                nickname  = nicknameInput,
                birth     = birthdayInput,
                gender    = sex + 1,
                teacherNo = teacherNoInput
            };

            UIManager.Show<HMView_UIMask>();
            NetManager.Instance.Post<StudentInfo, StudentInfo>("student/add",
                new NetReq<StudentInfo>(studentInfo),
                OnAddChild);
        }

        /// <summary>
        /// Hides the mask on both paths. On success the new student is written into the current
        /// UserInfo before the download check. On failure the server message is shown and the login
        /// view stays open.
        /// </summary>
        private void OnAddChild(NetRet<StudentInfo> ret)
        {
            Log.Print("OnAddChild: code=" + ret.code + " message=" + ret.message);

            if (ret.Success() && ret.data != null)
            {
                Log.Print("OnAddChild: studentId=" + ret.data.studentId);
                UIManager.Hide<HMView_UIMask>();
                DataManager.Instance.UserInfo.SetStudentInfo(ret.data);
                CheckDownloadSize(LoginSucces);
            }
            else
            {
                UIManager.Hide<HMView_UIMask>();
                Toast.Toast.Show(ret.message);
            }
        }

        /// <summary>
        /// Hides the login view from the ChangeOrientation callback rather than straight away.
        /// </summary>
        void LoginSucces()
        {
            UIManager.ChangeOrientation(false, () =>
            {
                UIManager.Hide<HMView_Login>();
            });
        }

        /// <summary>
        /// First resolves the bundle config path, then measures the "Base" group. If any entries
        /// still need downloading, the download view is shown and given downloadAct to run
        /// afterwards. Otherwise downloadAct runs at once; when it is null, nothing follows.
        /// </summary>
        private void CheckDownloadSize(Action downloadAct = null)
        {
            DataManager.Instance.DownloadInfo.GetBundleConfigPath(() =>
            {
                Extension.GetDownloadSize(out getDownloadSize, (s) =>
                {
                    if (getDownloadSize.result.Count > 0)
                    {
                        UIManager.Show<HMView_Download>(new DownloadViewInfo(downloadAct, new[] { "Base" }));
                    }
                    else
                    {
                        downloadAct?.Invoke();
                    }
                }, new[] { "Base" });
            });
        }


        /// <summary>
        /// Posts an empty SkipAddChildInfo. The reply goes through OnAddChild, like a manually
        /// added student.
        /// </summary>
        private void OnClickRegistSkipBtn()
        {
            UIManager.Show<HMView_UIMask>();
            NetManager.Instance.Post<SkipAddChildInfo, StudentInfo>("student/auto_add",
                new NetReq<SkipAddChildInfo>(new SkipAddChildInfo()),
                OnAddChild
            );
        }

        /// <summary>
        /// Guest login. The mask is hidden in both the success and error callbacks; on error no
        /// message is shown and the view stays open.
        /// </summary>
        private void OnLoginSkipBtnClick()
        {
            Log.Print("游客登录");

            UIManager.Show<HMView_UIMask>();
            NetManager.Instance.Post<LoginInfo, UserInfo>("user/login",
                new NetReq<LoginInfo>(new LoginInfo() { loginType = (int)LoginInfo.LoginTypeEnum.SKIP_LOGIN }),
                (NetRet<UserInfo> ret) =>
                {
                    UIManager.Hide<HMView_UIMask>();
                    OnLogin(ret);
                },
                (NetErr netErr) =>
                {
                    UIManager.Hide<HMView_UIMask>();
                });
        }

        /// <summary>
        /// Turns the click into a point for TMP link hit-testing against the agreement text.
        /// FindIntersectingLink returns -1 when no link was hit.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            var pointerPos = new Vector3(eventData.position.x, eventData.position.y, 0);
            var linkIndex =
                TMP_TextUtilities.FindIntersectingLink(agreementTexts, pointerPos, UIManager.GetUICamera());
            if (linkIndex > -1)
            {
                TMP_LinkInfo linkInfo = agreementTexts.textInfo.linkInfo[linkIndex];
                // The link ID itself is used as the URL of the web view.
                UIManager.Show<HMView_UIWeb>(new UIWebViewData
                {
                    url            = linkInfo.GetLinkID(),
                    isLoca         = false,
                    immediately    = true,
                    closeText      = "关闭",
                    closeBtnCallBack = null,
                });
            }
        }

        /// <summary>
        /// Stops any pending delayed hide, so tapping again restarts the full show-then-wait cycle
        /// instead of hiding early.
        /// </summary>
        private void ShowTip()
        {
            if (hideTipCoroutine != null)
            {
                StopCoroutine(hideTipCoroutine);
            }

            tip.SetActive(true);
            // The delayed hide starts only after the scale-in finishes, so the tip stays fully
            // visible for the whole wait.
            tip.transform.DOScaleX(1, tipTweenDur).onComplete = () =>
            {
                hideTipCoroutine = StartCoroutine(DalayHideTip());
            };
        }

        IEnumerator DalayHideTip()
        {
            // One second of scaled time, as measured by WaitForSeconds.
            yield return new WaitForSeconds(1);
            HideTip();
        }

        private void HideTip()
        {
            // hideTipCoroutine is cleared only once the scale-out finishes.
            tip.transform.DOScaleX(0, tipTweenDur).onComplete = () =>
            {
                tip.SetActive(false);
                hideTipCoroutine = null;
            };
        }

        /// <summary>
        /// Hides first, then reopens the parents center when that view opened the login. The cancel
        /// is tracked only when lvd is set.
        /// </summary>
        void BackBtnClick()
        {
            UIManager.Hide<HMView_Login>();
            if (lvd != null)
            {
                if (lvd.ViewTypeName == nameof(HMView_ParentsCenter))
                {
                    UIManager.Show<HMView_ParentsCenter>();
                }
                
                SendTrackEvent("LOGIN_CANCEL_BTN","FormView=" + lvd.ViewTypeName);
            }
        }

        /// <summary>
        /// Reuses one TrackEventInfo and overwrites every field on each call. The time is Unix
        /// milliseconds, and the type is always "click".
        /// </summary>
        private void SendTrackEvent(string target, string detail)
        {
            trackEventInfo.time = TimeHelper.GetCurUnixTimeMS();
            trackEventInfo.type = "click";
            trackEventInfo.target = target;
            trackEventInfo.detail = detail;
            NetManager.Instance.PostTrackEvent(trackEventInfo);
        }

    }

    /// <summary>
    /// Carries the type name of the view that opened the login. It is compared with
    /// nameof(MetronomeUICtrl) and nameof(HMView_ParentsCenter).
    /// </summary>
    public class LoginViewData
    {
        public string ViewTypeName;
    }
}
