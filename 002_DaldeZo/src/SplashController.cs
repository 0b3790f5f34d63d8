/*
 * Decides where the app goes after the splash video by logging the user in and checking bundle
 * downloads. The constructor reads the stored user and branches at once: with no device info it
 * shows the user agreement, with a stored user it logs in by token, and otherwise it logs in as a
 * guest. Both logins end in OnLogin. A successful login with students fetches the bundle config
 * path and then the download size of the "Base" bundle. The app reaches the metronome view
 * directly, or through the download view when there is something to download. Failed requests and
 * logins also go straight to the metronome.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using VEngine;
using LightKit.UI;
using DaldeZo.VelsaTec.UI;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Util;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;

public class SplashController {
	/// <summary>
	/// Starts as the stored user and is replaced by the login response in OnLogin, so the token
	/// login reads the stored values.
	/// </summary>
	UserInfo userInfo;
	public SplashController() {
		userInfo = DataManager.Instance.UserInfo;
		CheckLocalUserInfo();
	}

	void GetBundleConfig(NetRet<BundleConfigInfo> info) {
		Log.Print("----------------");
		Log.Print(info.data.bundlesUrl);
		Log.Print("----------------");
	}

	/// <summary>
	/// Filled through the out parameter of Extension.GetDownloadSize before OnDownloadSizeChecked
	/// runs, which reads its result.
	/// </summary>
	GetDownloadSize getDownloadSize;
	void OnDownloadSizeChecked(Operation operation) {
		// A non-empty result means Base has content still to fetch, so the download view is shown
		// first.
		if (getDownloadSize.result.Count > 0) {
			AfterDownloadAct();
		} else {
			UIManager.ChangeOrientation(false, () => {
				UIManager.Show<HMView_Metronome>();
			});
		}
	}

	void AfterDownloadAct() {
		// The callback passed to the download view changes orientation and opens the metronome,
		// the same end state as when nothing needs downloading.
		UIManager.Show<HMView_Download>((
			new DownloadViewInfo(
				() => {
					UIManager.ChangeOrientation(false, () => {
						UIManager.Show<HMView_Metronome>();
					});
				},
				new string[] { "Base" }
			)));
	}
	void CheckLocalUserInfo() {
		if (DataManager.Instance.DeviceInfo != null) {
			if (!DataManager.Instance.UserInfoIsNull()) {
				//本地有账号信息
				UseTokenAutoLogin();

			} else {
				OnLoginSkipBtnClick();
			}
		} else {
			UIManager.Show<HMView_UserAgreement>();
		}
	}
	
	void OnLoginSkipBtnClick() {
		Log.Print("游客登录");
		// loginType 5 is the guest login; a failed request goes to the metronome, as a failed login
		// does in OnLogin.
		NetManager.Instance.Post<LoginInfo, UserInfo>(
			"user/login",
			new NetReq<LoginInfo>(new LoginInfo() { loginType = (int)LoginInfo.LoginTypeEnum.SKIP_LOGIN }),
			(NetRet<UserInfo> ret) => {
				OnLogin(ret);
			},
			(NetErr netErr) => {
				UIManager.Show<HMView_Metronome>();
			}
		);
	}

	void UseTokenAutoLogin() {
		// The stored token is sent as the code, together with the stored user id.
		NetReq<LoginInfo> loginInfo = new NetReq<LoginInfo>(new LoginInfo() { loginType = (int)LoginInfo.LoginTypeEnum.TOKEN, code = userInfo.token, userId = userInfo.userId });
		NetManager.Instance.Post<LoginInfo, UserInfo>("user/login", loginInfo, OnLogin, (NetErr netErr) => UIManager.Show<HMView_Metronome>());
	}

	void OnLogin(NetRet<UserInfo> ret) {
		if (ret.Success() && ret.data != null) {
			Log.Print("登录");
			// Replaces the stored user, and the userInfo field with it (it is null on the guest path).
			DataManager.Instance.UserInfo = userInfo = ret.data;

			// A user with no students skips the bundle check and goes straight to the metronome.
			if (ret.data.students != null && ret.data.students.Length > 0) {
				if (!userInfo.GetUserIsGuest()) {
					userInfo.GetUserIsNoAddChild();
				}
				// The config path must be resolved before the download size can be checked, so the
				// size check runs in its callback.
				DataManager.Instance.DownloadInfo.GetBundleConfigPath(() => {
					Extension.GetDownloadSize(out getDownloadSize, OnDownloadSizeChecked, new string[] { "Base" });
				});
			} else {
				UIManager.Show<HMView_Metronome>();
			}
		} else {
			UIManager.Show<HMView_Metronome>();
		}
	}
}
