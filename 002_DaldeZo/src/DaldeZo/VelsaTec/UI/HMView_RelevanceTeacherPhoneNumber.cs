/*
 * Shows the teacher nickname and number stored for the current student; going back reopens the
 * parent-centre screen.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using LightKit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_RelevanceTeacherPhoneNumber/HMView_RelevanceTeacherPhoneNumber.prefab")]
    public class HMView_RelevanceTeacherPhoneNumber : ViewBase
    {
        public Button BackBtn;
        public RectTransform SafeAreaRoot;
        public TextMeshProUGUI NameText;
        public TextMeshProUGUI IDText;
        protected override void OnAwake(object data)
        {
            this.BackBtn.onClick.AddListener(this.BackBtnClick);
        }

        protected override void OnShow(object data)
        {
            this.SafeAreaRoot.NotchUISafeAreaSize();
            // Needs a stored user with a current student; the parent-centre screen opens this view
            // only when IsHaveStudent is true.
            StudentInfo info = Singleton<DataManager>.Instance.UserInfo.curStudentInfo;
            NameText.text = info.teacherNickname;
            IDText.text = info.teacherNo;
        }

        void BackBtnClick()
        {
            // Reopening the parent centre runs its OnShow again, which refreshes the login state
            // and pauses the metronome.
            Hide();
            UIManager.Show<HMView_ParentsCenter>();
        }

        void SaveBtnClick()
        {

        }
    }
}
