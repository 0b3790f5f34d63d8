/*
 * Shows one lesson entry with its name, icon and lock state, and opens that lesson's activity
 * selection when clicked. Init stores the lesson and fills the entry. The icon loads
 * asynchronously, and its handle is kept in iconAR so the opened view can reuse the sprite and
 * ClearIconRes can release it. A click first asks for the download size of the lesson's first
 * activity group. When content must be downloaded, the download view is shown with the open action
 * as its completion callback; otherwise the selection view opens at once.
 */
using System;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using LightKit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VEngine;

namespace DaldeZo.VelsaTec.UI
{
    public class ExerciseItem : MonoBehaviour
    {
        public GameObject lockGo;
        public Image icon;
        public TextMeshProUGUI lessonName;
        public Button btn;
        private Asset iconAR;
        private LessonInfo lessonInfo;
        private GetDownloadSize getDownloadSize;

        private HMView_FreeModeActivitySelectView.HMView_FreeModeActivitySelectViewDomain
            freeModeActivitySelectViewDomain =
                new HMView_FreeModeActivitySelectView.HMView_FreeModeActivitySelectViewDomain();

        /// <summary>
        /// 正常初始化
        /// </summary>
        /// <param name="info">传入的lesson的数据</param>
        public void Init(LessonInfo info)
        {
            lessonInfo = info;
            LessonInfoHandler(lessonInfo);
        }

        /// <summary>
        /// The name, click listener and lock are set before the first await, while the icon arrives
        /// later. A null iconPath leaves whatever sprite the Image already has.
        /// </summary>
        private async void LessonInfoHandler(LessonInfo info)
        {
            lessonName.text = info.lessonName;
            btn.AddListener(() => { OnClickBtn(info); });
            // The lesson counts as locked while its status orders below COMPLETED.
            lockGo.SetActive(DataManager.Instance.GetLessonStatus(info.lessonId) < LevelStatusEnum.COMPLETED);

            if (info.iconPath == null) return;
            iconAR = await ResManager.Instance.LoadSpriteARAsync(info.iconPath);
            if (iconAR != null) icon.sprite = iconAR.asset as Sprite;
        }


        private void OnDisable()
        {
            btn.RemoveAllListeners();
        }

        private void OnClickBtn(LessonInfo info)
        {
            // Only the first activity of the first section names the group to check. A lesson with
            // no sections, or a first section with no activities, throws here.
            var groupName = info.sections[0].activities[0].activityName;
            CheckDownloadSize(new string[] { groupName }, () => { OpenActivitySelectView(info); });
        }

        /// <summary>
        /// 检查要下载的大小
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="notDownloadAct"></param>
        private void CheckDownloadSize(string[] groupName, Action notDownloadAct = null)
        {
            // The callback reads the getDownloadSize field that this call assigns through its out
            // parameter.
            Extension.GetDownloadSize(out getDownloadSize, o =>
            {
                if (getDownloadSize.result.Count > 0)
                {
                    var totalSize = getDownloadSize.totalSize;
                    print($"发现内容更新，总计需要下载 {totalSize.FormatBytes()} 内容");
                    UIManager.Show<HMView_Download>(
                        new DownloadViewInfo(notDownloadAct, groupName));
                }
                else
                {
                    notDownloadAct?.Invoke();
                }
            }, groupName);
        }

        private void OpenActivitySelectView(LessonInfo info)
        {
            // The free-mode mode is reset to None before the selection view opens.
            DataManager.Instance.FreeModeData.SetMode(ActivityInfo.ActivityModeEnum.None);
            freeModeActivitySelectViewDomain.lessonInfo = info;
            // This is null when the icon has not finished loading or failed, so the view then
            // receives no icon.
            freeModeActivitySelectViewDomain.lessonIcon = iconAR?.asset as Sprite;
            UIManager.Show<HMView_FreeModeActivitySelectView>(
                freeModeActivitySelectViewDomain);
        }


        public void ClearIconRes()
        {
            iconAR?.Release();
        }
    }
}
