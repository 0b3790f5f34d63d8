/*
 * Shows an official-account page. On show it clears the account text and posts for the account
 * info. A successful reply is stored, its name is displayed, and the QR image is downloaded from
 * its URL into a sprite. Save captures a screenshot to the album. If the storage-write permission
 * is missing, it also starts a coroutine that polls each frame and saves again once the permission
 * is granted. Results arrive as shared events, copy puts the account name on the clipboard, and
 * back returns to the parents center.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Util;
using LightKit.UI;
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{

    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_OfficialAccounts/HMView_OfficialAccounts.prefab")]
    public class HMView_OfficialAccounts : ViewBase
    {
        /// <summary>
        /// Read and Write join this name directly onto Application.persistentDataPath to form the
        /// file path.
        /// </summary>
        string textureName = "QRCodeOfficialAccounts";
        public Button SaveBtn;
        public Image QRCode;
        public Button BackBtn;
        public Button CopyBtn;
        public TextMeshProUGUI OfficialAccountText;
        public RectTransform SafeAreaRoot;
        protected override void OnAwake(object data)
        {
            SaveBtn.onClick.AddListener(SaveBtnClick);
            BackBtn.onClick.AddListener(BackBtnClick);
            CopyBtn.onClick.AddListener(CopyBtnClick);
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
            // HMView_OnlineService handles the same shared save events, so the active check keeps
            // a view that is not showing from popping a message.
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
        /// Null until a successful reply arrives; until then Copy does nothing.
        /// </summary>
        private OfficialAccountInfo info;
        protected override void OnShow(object data)
        {
            Extension.NotchUISafeAreaSize(SafeAreaRoot);
            // Cleared so the last account name does not show while the new request is pending.
            OfficialAccountText.text = "";
            NetManager.Instance.Post<OfficialAccountInfo>("official_account/get", GetQRCode);
        }

        /// <summary>
        /// Tracks only the permission-polling coroutine; the screenshot coroutines are not stored,
        /// so OnHideOver can stop only the poll.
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
                coroutine = StartCoroutine(NotPermission());
            }
            // Runs whether or not the permission is held; when it is missing, the poll above tries
            // the save again after the permission is granted.
            StartCoroutine(ScreenshotUtil.SaveScreenshotToAlbum());
        }

        IEnumerator NotPermission()
        {
            // The loop waits one frame per check and exits only once the permission is granted, so
            // the check after it always passes when it is reached.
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

        private void CopyBtnClick()
        {
            if (info != null)
            {
                GUIUtility.systemCopyBuffer = info.accountName;
                HMview_MessageBoxPanel.ShowNoMessage("复制成功,快去微信内关注吧！", null);
            }
        }

        /// <summary>
        /// 获取二维码图片数据
        /// </summary>
        /// <param name="result"></param>
        private void GetQRCode(NetRet<OfficialAccountInfo> result)
        {
            // On failure nothing changes: the text stays empty and the QR image keeps its current
            // sprite.
            if (result.Success())
            {
                info = result.data;
                OfficialAccountText.text = info.accountName;
                StartCoroutine(Dowmload(info));
            }
        }
        IEnumerator Dowmload(OfficialAccountInfo info)
        {
            // The using declaration disposes the request when the iterator finishes.
            using var request = UnityWebRequestTexture.GetTexture(info.qrcodeUrl);
            yield return request.SendWebRequest();

            // An error is only logged, and the sprite is left as it was.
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
            // File.ReadAllBytes throws if no file exists at the joined path.
            return File.ReadAllBytes(Application.persistentDataPath + textureName);
        }
        void Write(byte[] buffer)
        {
            string filepath = Application.persistentDataPath + textureName;
            // Writes only when no directory has that path; an existing file at the path is
            // overwritten.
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
            // 600×600 is only the initial size: LoadImage resizes the texture to the decoded
            // image, so the Rect covers the whole picture. The pivot at Vector2.zero is the
            // bottom-left corner.
            var texture = new Texture2D(600, 600);
            texture.LoadImage(buffer);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        }


    }
}
