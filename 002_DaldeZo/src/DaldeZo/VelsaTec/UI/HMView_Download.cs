/*
 * Provides the download prompt view. OnShow resets to the prompt state and, when given a
 * DownloadViewInfo, measures the size of its groups. If there is nothing to download, the view
 * completes at once; otherwise it shows the size and waits for confirm or cancel. Confirming
 * downloads the measured list while OnUpdate draws progress. Success runs the caller's onComplete
 * and hides the view, while failure returns to the prompt. Cancel hides the view without calling
 * onComplete.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using LightKit.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VEngine;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Preload/Prefabs/HMView/DownloadView/HMView_Download.prefab")]
    public class HMView_Download : ViewBase
    {
        public TextMeshProUGUI downloadSize;
        public TextMeshProUGUI downLoadingText;
        public RectTransform DownTip;
        public RectTransform DowningInfo;
        public SlicedFilledImage bar;
        private DownloadViewInfo viewInfo;
        public RectTransform SafeAreaRoot;
        public GameObject downloadBg;

        private GetDownloadSize getDownloadSize;

        /// <summary>
        /// 下一个场景名
        /// </summary>
        public string nextScene;

        public List<Button> btns;

        public void OnClick(bool isConfirm)
        {
            // Confirm swaps the prompt panel for the progress panel before the download starts.
            if (isConfirm)
            {
                DownTip.gameObject.SetActive(false);
                DowningInfo.gameObject.SetActive(true);
                OnClickConfirm();
            }
            else
            {
                OnClickCancel();
            }
        }

        private void OnDownloadSizeChecked(Operation operation)
        {
            // An empty result means everything is already present: the bar is filled and
            // completion runs immediately, without the user confirming.
            if (getDownloadSize.result.Count > 0)
            {
                var totalSize = getDownloadSize.totalSize;
                var tip = $"发现内容更新，<br>总计需要下载 {totalSize.FormatBytes()} 内容";
                downloadSize.text = tip;
                Debug.Log(tip);
            }
            else
            {
                bar.DOPause();
                bar.fillAmount = 1;
                OnDownloadComplete();
            }
        }

        private void CheckDownloadSize()
        {
            Extension.GetDownloadSize(out getDownloadSize, OnDownloadSizeChecked, viewInfo.groupName);
        }

        private void OnDownloadComplete()
        {
            viewInfo.onComplete?.Invoke();
            // Clearing viewInfo means that a later show without data logs instead of rerunning the
            // old callback. Cancel does not clear it.
            viewInfo = null;
            Hide();
        }

        protected override void OnAwake(object data)
        {
        }

        protected override void OnShow(object data)
        {
            Extension.NotchUISafeAreaSize(SafeAreaRoot);
            downloadBg.SetActive(false);
            DownTip.gameObject.SetActive(true);
            DowningInfo.gameObject.SetActive(false);
            bar.fillAmount = 0;
            // Data that is not a DownloadViewInfo leaves viewInfo as it was from the previous
            // show.
            if (data is DownloadViewInfo downloadViewInfo) viewInfo = downloadViewInfo;

            if (viewInfo != null)
            {
                CheckDownloadSize();
            }
            else
            {
                Debug.Log("没有传下载相关参数");
            }
        }

        protected override void OnUpdate()
        {
            // This reads the global download state, so it tracks whatever download is running. For
            // example, 25 MB of 100 MB gives a fill of 0.25.
            if (Download.Working)
            {
                var downloadedBytes = Download.TotalDownloadedBytes;
                var totalSize = Download.TotalSize;
                var bandwidth = Download.TotalBandwidth;
                downLoadingText.text = "已下载" + downloadedBytes.FormatBytes() + ",共" + totalSize.FormatBytes();
                bar.fillAmount = (downloadedBytes * 1.0f) / totalSize;
            }
        }


        private void OnClickConfirm()
        {
            downloadBg.SetActive(true);
            // Downloads exactly the list measured in the size check, so the confirm path relies on
            // that check having completed. A failed download goes back to the prompt.
            Versions.DownloadAsync(getDownloadSize.result.ToArray()).completed += (Operation download) =>
            {
                if (download.status == OperationStatus.Success)
                {
                    OnDownloadComplete();
                    return;
                }
                // On failure the prompt returns, and getDownloadSize is unchanged, so confirming
                // again downloads the same list.
                downloadBg.SetActive(false);
                DowningInfo.gameObject.SetActive(false);
                DownTip.gameObject.SetActive(true);
            };
        }

        private void OnClickCancel()
        {
            UIManager.Hide<HMView_Download>();
        }

        private void OnDisable()
        {
        }
    }
}
