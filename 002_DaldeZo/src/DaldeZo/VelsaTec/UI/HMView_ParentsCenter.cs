/*
 * Runs the parent-centre screen. On show, it works out the login state from the stored user's
 * type, shows the phone number or an underlined login prompt, shows the version, and pauses the
 * metronome after recording whether it was already paused. The button handlers open other views,
 * or show a message when the user is not logged in. Going back resumes the metronome only if it
 * was running before this screen opened.
 */
using System.Collections.Generic;
using LightKit.UI;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Constant;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Toast;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_ParentsCenter/HMView_ParentsCenter.prefab")]
    public class HMView_ParentsCenter : ViewBase
    {

        public TextMeshProUGUI PhoneNumber;
        public Button PhoneNumberBtn;

        public Button SystemSettingBtn;
        public Button UserPreferenceBtn;
        public Button LoginBtn;
        public Button BackBtn;
        public TextMeshProUGUI VersionNumber;
        public RectTransform SafeAreaRoot;
        public Button PurchaseOrderBtn;
        public Button TeacherBtn;

        /// <summary>
        /// Recomputed in OnShow only when a UserInfo is stored; otherwise the earlier value stays.
        /// </summary>
        bool isLogin = false;

        //节拍器是否是暂停的
        bool metronomeIsPause;

        /// <summary>
        /// Reused for every trip to the login view; the only field set is ViewTypeName, which is
        /// set to this class's name.
        /// </summary>
        LoginViewData lvd = new LoginViewData();

        protected override void OnAwake(object data)
        {
            this.BackBtn.onClick.AddListener(this.BackBtnClick);
            this.PhoneNumberBtn.onClick.AddListener(this.PhoneNumberBtnClick);
            this.SystemSettingBtn.onClick.AddListener(this.SystemSettingClick);
            this.LoginBtn.onClick.AddListener(this.LoginBtnClick);
            this.UserPreferenceBtn.onClick.AddListener(this.UserPreferenceBtnClick);
            this.PurchaseOrderBtn.onClick.AddListener(this.PurchaseOrderBtnClick);
            this.TeacherBtn.onClick.AddListener(this.TeacherBtnClick);
        }

        protected override void OnShow(object data)
        {
            this.SafeAreaRoot.NotchUISafeAreaSize();

            UserInfo userInfo = Singleton<DataManager>.Instance.UserInfo;
            if (userInfo != null)
            {
                // Any user type at or below GUEST counts as not logged in.
                if (userInfo.userType <= (int)UserInfo.UserTypeEnum.GUEST)
                {
                    isLogin = false;
                }
                else
                {
                    isLogin = true;
                }

                if (!string.IsNullOrEmpty(userInfo.phone))
                {
                    string phoneNumber = userInfo.phone;
                    // Three characters are removed from the front, so this expects +86 to appear
                    // as a prefix.
                    if (userInfo.phone.Contains("+86"))
                    {
                        phoneNumber = userInfo.phone.Remove(0, 3);
                    }

                    this.PhoneNumber.text = phoneNumber;
                    this.PhoneNumber.fontStyle = FontStyles.Normal;
                    
                }
                else
                {
                    // With no phone number, the label becomes an orange, underlined login prompt.
                    this.PhoneNumber.text = "<color=orange>登录</color>";
                    this.PhoneNumber.fontStyle = FontStyles.Underline;    //下划线
                }

                
            }

            // The version text is the app version followed by the build number; dev builds get a
            // suffix.
            this.VersionNumber.text = $"V {Application.version}.{AppConfig.BuildNumber}";
            if (AppConfig.CheckIsDev())
            {
                VersionNumber.text += " (DEV)";
            }

            //暂停节拍器记录
            metronomeIsPause = Singleton<DataManager>.Instance.MetronomeData.IsPause;
            // The pause state is read before pausing so that going back can restore it.
            Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.MetronomeSetIsPuase,true);
        }

        /// <summary>
        /// 返回按钮点击
        /// </summary>
        void BackBtnClick()
        {
            // Hiding the view and resuming the metronome wait for the orientation change to
            // finish, inside its callback.
            UIManager.ChangeOrientation(false, () => {
                UIManager.Hide<HMView_ParentsCenter>();

                
                if (!metronomeIsPause)
                {
                    Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.MetronomeSetIsPuase,false);
                }
            });
        }

        /// <summary>
        /// 手机号点击
        /// </summary>
        void PhoneNumberBtnClick()
        {
            // Acts only when the user is not logged in; unlike LoginBtnClick, it leaves this view
            // open under the login view.
            if (!isLogin)
            {
                lvd.ViewTypeName = this.GetType().Name;
                UIManager.Show<HMView_Login>(lvd);
            }
        }
        
        /// <summary>
        /// 系统设置按钮点击
        /// </summary>
        void SystemSettingClick()
        {
            if (isLogin)
            {
                // Replaces this view; the back button on the settings screen shows it again.
                UIManager.Hide<HMView_ParentsCenter>();
                UIManager.Show<HMView_SystemSetting>();
            }
            else
            {
                HMview_MessageBoxPanel.ShowNoMessage("您还没有登录哟！");
            }
        }

        //登录按钮点击
        void LoginBtnClick()
        {
            if (isLogin)
            {
                HMview_MessageBoxPanel.ShowNoMessage("您已经登录了哟！");
            }
            else
            {

                UIManager.Hide<HMView_ParentsCenter>();


                lvd.ViewTypeName = this.GetType().Name;
                UIManager.Show<HMView_Login>(lvd);
            }
        }

        /// <summary>
        /// 用户偏好点击
        /// </summary>
        void UserPreferenceBtnClick()
        {
            if (isLogin)
            {
                // Opens on top of this view and passes this class's name as the origin.
                UIManager.Show<HMView_UserPreference>(new HMView_UserPreference.Domain()
                {
                    FormViewTypeName = this.GetType().Name
                });
            }
            else
            {
                HMview_MessageBoxPanel.ShowNoMessage("您还没有登录哟！");
            }
        }

        /// <summary>
        /// 关联老师点击: the teacher page reads the current child, so it opens only when there is one.
        /// </summary>
        void TeacherBtnClick()
        {
            // Checks for a student rather than isLogin, and reads UserInfo without a null check,
            // so a stored user is required.
            if (Singleton<DataManager>.Instance.UserInfo.IsHaveStudent())
            {
                UIManager.Hide<HMView_ParentsCenter>();
                UIManager.Show<HMView_RelevanceTeacherPhoneNumber>();
            }
            else
            {
                HMview_MessageBoxPanel.ShowNoMessage("您还没有登录哟！");
            }
        }

        /// <summary>
        /// 购买记录点击: the order list shows only the orders handed to it, so they are queried first.
        /// </summary>
        void PurchaseOrderBtnClick()
        {
            // Sends an empty body; the list screen opens only on success, with the returned list,
            // and a failure shows the server's message as a toast.
            Singleton<NetManager>.Instance.Post<NetManager.EmptyBody, List<PaymentInfo>>(NetCommand.QueryPayments, new NetReq<NetManager.EmptyBody>(), result =>
            {
                if (result.Success())
                {
                    UIManager.Show<HMView_PurchaseOrderList>(new HMView_PurchaseOrderList.Domain { infos = result.data });
                }
                else
                {
                    Toast.Toast.Show(result.message);
                }
            });
        }
    }
}
