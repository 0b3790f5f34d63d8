/*
 * Collects Android device details into the shared DeviceInfo.INSTANCE and sends a single
 * "device/activate" post once both the phone-state identifier and the OAID have arrived. Those
 * values come either directly or through EventCenter permission and OAID events. A successful
 * activation saves the record, hides the agreement view and performs a guest login. A login for a
 * user with students then checks the "Base" bundle download size. The code then shows either
 * HMView_Download or HMView_Metronome. Every failure along the way ends at HMView_Metronome,
 * except a failed activation, which stops silently.
 */
using System;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Plugins;
using DaldeZo.VelsaTec.UI;
using LightKit.UI;
using UnityEngine;
using UnityEngine.Android;
using VEngine;

public class DeviceInfoBehaviour : MonoBehaviour
{
	/// <summary>
	/// Shared object filled by Start, getDeviceID and the event handlers, and polled by Update.
	/// </summary>
	private DeviceInfo deviceInfo;

	/// <summary>
	/// Set once the activation post goes out, so Update sends it only once for this component, even
	/// if activation fails.
	/// </summary>
	private bool isPost;

	/// <summary>
	/// Filled through the out parameter of Extension.GetDownloadSize and read in its completion
	/// callback.
	/// </summary>
	private GetDownloadSize getDownloadSize;

	private void Awake()
	{
		// Awake runs before Start, so these handlers are in place before getDeviceID asks for the
		// OAID and the permission.
		Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.PERMISSION_GRANTED, PERMISSION_GRANTED);
		Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.PERMISSION_DENIED, PERMISSION_DENIED);
		Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.OAID_SUCCESS, OAID_SUCCESS);
		Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.OAID_FAILED, OAID_FAILED);
	}

	private void OnDestroy()
	{
		// Mirrors the Awake registrations so EventCenter stops calling into a destroyed component.
		Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.PERMISSION_GRANTED, PERMISSION_GRANTED);
		Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.PERMISSION_DENIED, PERMISSION_DENIED);
		Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.OAID_SUCCESS, OAID_SUCCESS);
		Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.OAID_FAILED, OAID_FAILED);
	}

	public void Start()
	{
		deviceInfo = DeviceInfo.INSTANCE;
		Log.IsDebuger = true;
		deviceInfo.platformType = (int)PlatformTypeEnum.ANDROID;
		deviceInfo.brand = AndroidPlugin.GetBrand();
		deviceInfo.model = AndroidPlugin.GetModel();
		deviceInfo.osVersion = "Android " + AndroidPlugin.GetRelease();
		deviceInfo.deviceType = AndroidPlugin.IsPad() ? (int)DeviceTypeEnum.PAD : (int)DeviceTypeEnum.PHONE;
		getDeviceID();
	}

	private void Update()
	{
		// Both fields stay null until filled; the denial and failure handlers store "" instead, so
		// the post still goes out without those values.
		if (!isPost && deviceInfo.deviceUniqIdentifier != null && deviceInfo.oaid != null)
		{
			Singleton<NetManager>.Instance.Post<DeviceInfo, DeviceInfo>("device/activate", new NetReq<DeviceInfo>(deviceInfo), OnActivate);
			isPost = true;
		}
	}

	private void OnActivate(NetRet<DeviceInfo> ret)
	{
		Log.Print("OnActivate: code=" + ret.code + " message=" + ret.message);
		// Any other result ends the flow here with no retry, because isPost is already true.
		if (ret.Success() && ret.data != null)
		{
			Log.Print("OnActivate: code=" + ret.code + " udid=" + ret.data.deviceId);
			deviceInfo.deviceId = ret.data.deviceId;
			deviceInfo.loginMode = ret.data.loginMode;
			Log.Print(ret.data.deviceId);
			// Saved under DeviceInfo.RecordKey before the guest login starts.
			Singleton<RecordManager>.Instance.SaveSystemRecord(DeviceInfo.RecordKey, deviceInfo);
			UIManager.Hide<HMView_UserAgreement>();
			OnLoginSkipBtnClick();
		}
	}

	private void OnLoginSkipBtnClick()
	{
		Log.Print("游客登录");
		// Guest sign-in uses loginType 5; a failed request goes to the main view, as a failed
		// login does in OnLogin.
		Singleton<NetManager>.Instance.Post<LoginInfo, UserInfo>("user/login", new NetReq<LoginInfo>(new LoginInfo
		{
			loginType = (int)LoginInfo.LoginTypeEnum.SKIP_LOGIN
		}), delegate(NetRet<UserInfo> ret)
		{
			// OnLogin runs first, then the home recommendation event is broadcast regardless of
			// the login result.
			OnLogin(ret);
			Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.GetRecommendListByScene_APP_HOME_BUTTON);
		}, delegate(NetErr netErr)
		{
			UIManager.Show<HMView_Metronome>();
		});
	}

	private void OnDownloadSizeChecked(Operation operation)
	{
		// A non-empty result means "Base" content needs downloading; the download view's callback
		// then does the same orientation change and view as the else branch.
		if (getDownloadSize.result.Count > 0)
		{
			AfterDownloadAct();
		}
		else
		{
			UIManager.ChangeOrientation(false, delegate
			{
				UIManager.Show<HMView_Metronome>();
			});
		}
	}

	private void AfterDownloadAct()
	{
		UIManager.Show<HMView_Download>(new DownloadViewInfo(delegate
		{
			UIManager.ChangeOrientation(false, delegate
			{
				UIManager.Show<HMView_Metronome>();
			});
		}, "Base"));
	}

	private void OnLogin(NetRet<UserInfo> ret)
	{
		if (ret.Success() && ret.data != null)
		{
			Log.Print("登录");
			Singleton<DataManager>.Instance.UserInfo = ret.data;
			// Only users with at least one student go on to the bundle check; a null or empty
			// array goes straight to HMView_Metronome.
			if (ret.data.students != null && ret.data.students.Length != 0)
			{
				Singleton<DataManager>.Instance.DownloadInfo.GetBundleConfigPath(delegate
				{
					// The size check waits until the bundle config path has been resolved.
					Extension.GetDownloadSize(out getDownloadSize, OnDownloadSizeChecked, new string[] { "Base" });
				});
			}
			else
			{
				UIManager.Show<HMView_Metronome>();
			}
		}
		else
		{
			UIManager.Show<HMView_Metronome>();
		}
	}

	public void getDeviceID()
	{
		deviceInfo.platformType = (int)PlatformTypeEnum.ANDROID;
		deviceInfo.androidId = AndroidPlugin.GetAndroidId();
		// A fresh GUID on each call, so repeated calls replace the uuid.
		deviceInfo.uuid = Guid.NewGuid().ToString();
		// The result arrives later through OAID_SUCCESS or OAID_FAILED.
		AndroidPlugin.getOAID();
		Debug.Log("gameObject.name=" + gameObject.name);
		Debug.Log("mac=" + deviceInfo.mac);
		Debug.Log("androidId=" + deviceInfo.androidId);
		Debug.Log("uuid=" + deviceInfo.uuid);
		// If the permission is already held, the identifier is read now; otherwise
		// PERMISSION_GRANTED or PERMISSION_DENIED fills it after the request.
		if (Permission.HasUserAuthorizedPermission(AndroidPlugin.PERMISSION_READ_PHONE_STATE))
		{
			Debug.Log("deviceUniqIdentifier=" + deviceInfo.deviceId);
			deviceInfo.deviceUniqIdentifier = AndroidPlugin.getDeviceId();
		}
		else
		{
			AndroidPlugin.RequestReadPhoneStatePermission();
		}
	}

	private void PERMISSION_GRANTED(string s)
	{
		// The payload is a permission code as text; unparsable or unrelated codes are ignored,
		// leaving the identifier null.
		if (int.TryParse(s, out var result) && result == AndroidPlugin.PERMISSION_READ_PHONE_STATE_CODE)
		{
			deviceInfo.deviceUniqIdentifier = AndroidPlugin.getDeviceId();
		}
	}

	private void PERMISSION_DENIED(string s)
	{
		if (int.TryParse(s, out var result) && result == AndroidPlugin.PERMISSION_READ_PHONE_STATE_CODE)
		{
			// An empty string, not null, so Update's readiness check can pass.
			deviceInfo.deviceUniqIdentifier = "";
		}
	}

	private void OAID_SUCCESS(string oaid)
	{
		deviceInfo.oaid = oaid;
		Debug.Log("oaid=" + deviceInfo.oaid);
	}

	private void OAID_FAILED(string oaid)
	{
		// Empty rather than null, for the same reason as in PERMISSION_DENIED.
		deviceInfo.oaid = "";
		Debug.Log("oaid=" + deviceInfo.oaid);
	}
}
