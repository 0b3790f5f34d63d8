/*
 * Shows the online-service page with a QR code. On show it fits the safe area and posts for the
 * customer-service info. A successful reply starts a download of the QR image, which is then
 * turned into a sprite. The save, permission-poll, event and back handling follow the same pattern
 * as the official-account page. Save messages appear only while this view is active, and hiding
 * stops the pending permission poll.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Util;
using  DaldeZo.VelsaTec.Model;
using LightKit.UI;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_OnlineService/HMView_OnlineService.prefab")]
    public class HMView_OnlineService : ViewBase
    {
        /// <summary>
        /// Appended as-is to Application.persistentDataPath by Read and Write.
        /// </summary>
        string textureName = "QRCodeOnlineService";
        public Button SaveBtn;
        public Image QRCode;
        public Button BackBtn;
        public RectTransform SafeAreaRoot;

        protected override void OnAwake(object data)
        {
            SaveBtn.onClick.AddListener(SaveBtnClick);
            BackBtn.onClick.AddListener(BackBtnClick);
        }
        protected override void OnShow(object data)
        {

            Extension.NotchUISafeAreaSize(SafeAreaRoot);
            NetManager.Instance.Post<CustomerServiceInfo>("customer_service/get", GetQRCode);

        }
        protected override void AddListeners()
        {
            base.AddListeners();
            EventCenter.Instance.AddListener<string>(EventCenter.EventType.SAVE_PHOTO_FAILED, SAVE_PHOTO_FAILED);
            EventCenter.Instance.AddListener<string>(EventCenter.EventType.SAVE_PHOTO_SUCCESS, SAVE_PHOTO_SUCCESS);
        }
        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            EventCenter.Instance.RemoveListener<string>(EventCenter.EventType.SAVE_PHOTO_FAILED, SAVE_PHOTO_FAILED);
            EventCenter.Instance.RemoveListener<string>(EventCenter.EventType.SAVE_PHOTO_SUCCESS, SAVE_PHOTO_SUCCESS);
        }

        private void SAVE_PHOTO_SUCCESS(string s)
        {
            // Both QR pages listen to the same save events, so only the active one reports the
            // result.
            if (gameObject.activeSelf)
            {
                HMview_MessageBoxPanel.ShowNoMessage("保存成功！", null);
            }
           
        }
        private void SAVE_PHOTO_FAILED(string s)
        {
            if (gameObject.activeSelf)
            {
                HMview_MessageBoxPanel.ShowNoMessage("保存失败，请重试！", null);
            }
        }

        /// <summary>
        /// 获取二维码图片数据
        /// </summary>
        /// <param name="result"></param>
        private void GetQRCode(NetRet<CustomerServiceInfo> result)
        {
            // A failed reply leaves the QR image unchanged and starts no download.
            if (result.Success())
            {
                StartCoroutine(Dowmload(result.data));
            }
        }
        IEnumerator Dowmload(CustomerServiceInfo info)
        {
            // Disposed when the coroutine completes, through the using declaration.
            using var request = UnityWebRequestTexture.GetTexture(info.qrcodeUrl);
            yield return request.SendWebRequest();

            // Only logs on error; the sprite is set only on a completed request.
            if (request.isHttpError || request.isNetworkError)
            {
                Debug.LogError("Download Fail!!!");
            }
            else if (request.isDone)
            {

                QRCode.sprite = CreateSprite(request.downloadHandler.data);

            }
        }
        byte[] Read()
        {
            return File.ReadAllBytes(Application.persistentDataPath + textureName);
        }
        void Write(byte[] buffer)
        {
            string filepath = Application.persistentDataPath + textureName;
            // The bytes are skipped only if a directory occupies the path; otherwise any existing
            // file there is replaced.
            if (!Directory.Exists(filepath))
            {
                File.WriteAllBytes(filepath, buffer);
            }
        }
        /// <summary>
        /// 构建Sprite UI图片
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        Sprite CreateSprite(byte[] buffer)
        {
            // LoadImage replaces the placeholder 600×600 size with the image's own size before the
            // sprite rect is read.
            var texture = new Texture2D(600, 600);
            texture.LoadImage(buffer);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        }

        /// <summary>
        /// Holds the permission poll so that OnHideOver can stop it; without the stop, the poll
        /// would keep running after the view is hidden.
        /// </summary>
        Coroutine coroutine;
        protected override void OnHideOver()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            base.OnHideOver();
        }

        private void SaveBtnClick()
        {
            if (!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite))
            {
                // Both the poll and the immediate save start here, so a save is attempted now and
                // again once the permission arrives.
                coroutine = StartCoroutine(NotPermission());
            }
            StartCoroutine(ScreenshotUtil.SaveScreenshotToAlbum());
        }

        IEnumerator NotPermission()
        {
            while (!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite))
            {
                yield return null;
            }
            if (Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite))
            {
                StartCoroutine(ScreenshotUtil.SaveScreenshotToAlbum());
            }
        }

        private void BackBtnClick()
        {
            Hide();
            UIManager.Show<HMView_ParentsCenter>();
        }

    }
}
