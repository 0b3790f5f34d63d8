/*
 * Runs a phone-binding screen in two steps. Typing exactly 11 characters enables the code button.
 * Pressing it posts the number to "user/sms_captcha" and starts a 60-second countdown that
 * OnUpdate ticks down each frame. A successful reply reveals the save button, and a failed one
 * cancels the countdown. Save posts the number captured at request time with the typed code to
 * "user/bind_phone". On success it shows a message box whose close returns to the parents center,
 * and it re-fetches user info into DataManager.
 */
using DG.Tweening;
using DaldeZo.VelsaTec;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Model;
using LightKit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_BindPhoneNumber/HMView_BindPhoneNumber.prefab")]
    public class HMView_BindPhoneNumber : ViewBase
    {
        public Button BackBtn;
        public Button GetVerificationCodeBtn;
        public TextMeshProUGUI GetVerificationCodeBtnText;
        public TMP_InputField PhoneNumberIF;
        public TMP_InputField InputCerificationCode;
        public Button SaveBtn;
        public RectTransform SafeAreaRoot;

        /// <summary>
        /// Seconds left in the retry countdown. It is put back to 60 whenever the countdown ends,
        /// is cancelled or starts again.
        /// </summary>
        float timer = 60;
        bool isWaitingRrTry;
        /// <summary>
        /// Captured when the code is requested, so later edits to the phone field are not what gets
        /// bound.
        /// </summary>
        private string phoneNumber;
        
        protected override void OnAwake(object data)
        {
            BackBtn.onClick.AddListener(BackBtnClick);
            GetVerificationCodeBtn.onClick.AddListener(GetVerificationCodeBtnClick);
            SaveBtn.onClick.AddListener(SaveBtnClick);
            PhoneNumberIF.onValueChanged.AddListener(PhoneNumberIFValueChange);
        }

        protected override void OnShow(object data)
        {
            SafeAreaRoot.NotchUISafeAreaSize();
            // Stays disabled until PhoneNumberIFValueChange sees an 11-character input.
            GetVerificationCodeBtn.interactable = false;
            GetVerificationCodeBtnText.text = "获取验证码";
            PhoneNumberIF.text = "";
            InputCerificationCode.text = "";
            // Hidden until an SMS request succeeds, so binding cannot be tried without a code
            // having been sent.
            SaveBtn.gameObject.SetActive(false);
            isWaitingRrTry = false;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (isWaitingRrTry)
            {
                timer -= Time.deltaTime;
                // "f0" rounds to whole seconds, e.g. 59.6 left shows as "60秒后重试".
                var str = timer.ToString("f0")+"秒后重试";
                GetVerificationCodeBtnText.text = str;
                // Once the countdown reaches zero, the button text and interactability are
                // restored so a new code can be requested.
                if (timer <= 0)
                {
                    isWaitingRrTry = false;
                    timer = 60;
                    GetVerificationCodeBtnText.text = "获取验证码";
                    GetVerificationCodeBtn.interactable = true;
                }
            }
        }

        private void BackBtnClick()
        {
            this.Hide();
            UIManager.Show<HMView_ParentsCenter>();
        }

        private void GetVerificationCodeBtnClick()
        {
            // The number is taken from the field here and reused by SaveBtnClick.
            phoneNumber = PhoneNumberIF.text;
            Singleton<NetManager>.Instance.Post<SendSmsCodeInfo, SmsCodeInfo>(
                "user/sms_captcha", new NetReq<SendSmsCodeInfo>(new SendSmsCodeInfo
                {
                    mobile = phoneNumber,
                }), SendSmsCodeInfoCallBack);
            
            // The countdown starts at once, without waiting for the response.
            // SendSmsCodeInfoCallBack undoes it if the request fails.
            GetVerificationCodeBtnText.text = "60秒后重试";
            GetVerificationCodeBtn.interactable = false;
            isWaitingRrTry = true;
            timer = 60;
        }

        private void SendSmsCodeInfoCallBack(NetRet<SmsCodeInfo> result)
        {
            if (result.Success())
            {
                SaveBtn.gameObject.SetActive(true);
            }
            else
            {
                // A failed request cancels the countdown so the user can retry immediately.
                isWaitingRrTry = false;
                timer = 60;
                Log.Print($"获取验证码错误！code:{result.code}");
                GetVerificationCodeBtnText.text = "获取验证码";
                GetVerificationCodeBtn.interactable = true;
            }
        }

        private void PhoneNumberIFValueChange(string inputValue)
        {
            // Only the length is checked, so any 11 characters enable the button.
            if (inputValue.Length == 11)
            {
                GetVerificationCodeBtn.interactable = true;
            }
            else
            {
                GetVerificationCodeBtn.interactable = false;
            }
        }

        private void SaveBtnClick()
        {
            var code = InputCerificationCode.text;
            // An empty code sends nothing and gives no feedback.
            if (code.Length > 0)
            {
                Singleton<NetManager>.Instance.Post<UserBindPhoneInfo, UserBindPhoneInfo>(
                    "user/bind_phone", new NetReq<UserBindPhoneInfo>(new UserBindPhoneInfo
                    {
                        mobile = phoneNumber,
                        smsCode = code
                    }), UserBindPhoneCallBack);
            }
        }

        private void UserBindPhoneCallBack(NetRet<UserBindPhoneInfo> result)
        {
            if (result.Success())
            {
                // Closing the success box runs BackBtnClick, hiding this view and showing
                // HMView_ParentsCenter.
                HMview_MessageBoxPanel.ShowNoMessage("绑定成功", () =>
                {
                    BackBtnClick();
                });
                // Re-fetches the user info after a successful bind and caches it through
                // GetUserCallBack.
                Singleton<NetManager>.Instance.Post<UserInfo,UserInfo>(
                    "user/get", new NetReq<UserInfo>(null), GetUserCallBack);
            }
            else
            {
                HMview_MessageBoxPanel.ShowNoMessage("绑定失败，请重试！",null);
            }
        }
        
        private void GetUserCallBack(NetRet<UserInfo> result)
        {
            if (result.Success())
            {
                // A failed request or null data leaves the cached UserInfo unchanged.
                if (result.data != null)
                {
                    Singleton<DataManager>.Instance.UserInfo = result.data;
                }
            }
        }
    }
}
