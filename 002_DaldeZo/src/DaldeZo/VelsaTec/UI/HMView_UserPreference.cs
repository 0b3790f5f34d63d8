/*
 * Lets the user pick instruments, years of study and roles as sets of toggles, and saves them to
 * the server as '|'-joined strings. On show, Init labels each toggle from the fixed label lists
 * and checks the ones found in the cached DataManager preference. OK builds the strings and posts
 * metronome/set_preference; its callback re-fetches with metronome/get_preference on success or
 * shows a toast with the error, and hides the view either way. Back re-fetches and hides without
 * saving. The fetch callback replaces the cached preference, or sets it to null on failure.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using   DaldeZo.VelsaTec.Common.Manager;
using   DaldeZo.VelsaTec.Model;
using   DaldeZo.VelsaTec.Net;
using   DaldeZo.VelsaTec.Toast;
using   LightKit.UI;

namespace DaldeZo.VelsaTec.UI
{
	///文件路径
	[ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_UserPreference/HMView_UserPreference.prefab")]
	public class HMView_UserPreference : ViewBase
	{
		public Button BackBtn;
		public Button OkBtn;
		
		
		#region Data

		/// <summary>
		/// The label lists are positional: entry i labels the toggle at index i of the matching
		/// toggle list, so each toggle list needs at least as many entries as its label list.
		/// </summary>
		List<string> InstrumentsStr = new List<string>() { "钢琴", "吉他", "尤克里里", "提琴", "古筝", "管乐器", "打击乐", "其他乐器", };

		List<string> LearnStageStr = new List<string>() { "1年以下", "1-3年", "4-7年", "8年以上" };

		List<string> RoleStr = new List<string>() { "小学生", "初中生", "艺考生", "业余爱好者", "音乐老师", "其他", "音乐专业在读", "非音乐专业在读" };

		private Domain domain;

		/// <summary>
		/// One instance is reused for every save, and its three strings are overwritten before each
		/// post.
		/// </summary>
		private MetronomePreferenceInfo mMetronomePreferenceInfo = new MetronomePreferenceInfo();

		public List<HMView_UserPreferenceToggle> InstrumentsTog;
		public List<HMView_UserPreferenceToggle> LearnStageTog;
		public List<HMView_UserPreferenceToggle> RoleTog;
		public Dictionary<string, HMView_UserPreferenceToggle> TogDict = new Dictionary<string, HMView_UserPreferenceToggle>();
		#endregion

		#region override

		protected override void OnAwake(object data)
		{
			BackBtn.onClick.AddListener(BackBtnClick);
			OkBtn.onClick.AddListener(OkBtnClick);
		}
		
		protected override void OnShow(object data)
		{
			// Data that is not a Domain leaves the previous domain in place, because nothing in
			// this class clears it.
			if (data is Domain)
			{
				this.domain = data as Domain;
			}
			Init();
		}
		#endregion

		#region Click

		private void BackBtnClick()
		{
			NetManager.Instance.Post<NetManager.EmptyBody, MetronomePreferenceInfo>("metronome/get_preference", new NetReq<NetManager.EmptyBody>(), GetMetronomePreferenceCallBack);

			UIManager.Hide<HMView_UserPreference>();
		}

		private void OkBtnClick()
		{
			SendPreFerenceRequest();
		}

		#endregion

		#region NetEvent

		private void GetMetronomePreferenceCallBack(NetRet<MetronomePreferenceInfo> result)
		{
			var dataManager = DataManager.Instance;

			// Both success and a non-null body are required; otherwise the cached preference
			// becomes null, so the next Init shows every toggle off.
			if (result.Success() && result.data != null)
			{
				dataManager.MetronomePreferenceInfo = result.data;
				//隐藏详情页后请求偏好数据，为了显示更改后的主题显示
				if (domain != null && domain.FormViewTypeName == nameof(MetronomeUICtrl))
				{
					// This runs only when the view was opened from MetronomeUICtrl: the stored
					// theme index is set to 3, saved, and the change is broadcast.
					DataManager.Instance.MetronomeData.ThemeIndex = 3;
					DataManager.Instance.SaveMetronomeData();
					EventCenter.Instance.Broadcast(EventCenter.EventType.MetronomeThemeIndexChange);
				}
			}
			else
			{
				dataManager.MetronomePreferenceInfo = null;
			}
		}

		#endregion

		private void Init()
		{
			MetronomePreferenceInfo prefenceInfo = DataManager.Instance.MetronomePreferenceInfo;

			for (int i = 0; i < InstrumentsStr.Count; i++)
			{
				InstrumentsTog[i].SetText(InstrumentsStr[i]);
				// Instruments and learning stages match by substring containment in the stored
				// string, while roles below are split on '|' and must match a whole entry.
				if (prefenceInfo != null && !string.IsNullOrEmpty(prefenceInfo.instruments))
				{
					bool isOn = prefenceInfo.instruments.Contains(InstrumentsStr[i]);
					InstrumentsTog[i].SetIsOn(isOn);
				}
				else
				{
					InstrumentsTog[i].SetIsOn(false);
				}
			}

			for (int i = 0; i < LearnStageStr.Count; i++)
			{
				LearnStageTog[i].SetText(LearnStageStr[i]);
				if (prefenceInfo != null && !string.IsNullOrEmpty(prefenceInfo.learnStage))
				{
					bool isOn = prefenceInfo.learnStage.Contains(LearnStageStr[i]);
					LearnStageTog[i].SetIsOn(isOn);
				}
				else
				{
					LearnStageTog[i].SetIsOn(false);
				}
			}

			for (int i = 0; i < RoleStr.Count; i++)
			{
				RoleTog[i].SetText(RoleStr[i]);
				if (prefenceInfo != null && !string.IsNullOrEmpty(prefenceInfo.role))
				{
					bool isOn = System.Array.IndexOf(prefenceInfo.role.Split('|'), RoleStr[i]) >= 0;
					RoleTog[i].SetIsOn(isOn);
				}
				else
				{
					RoleTog[i].SetIsOn(false);
				}
			}

		}

		private void SendPreFerenceRequest()
		{
			// Each group joins the labels of checked toggles with '|', placing the separator only
			// between entries; for example, toggles 0 and 2 checked give label0|label2, and none
			// checked gives an empty string.
			StringBuilder instruments = new StringBuilder();
			for (int i = 0; i < InstrumentsStr.Count; i++)
			{
				if (InstrumentsTog[i].IsOn)
				{
					if (instruments.Length > 0)
					{
						instruments.Append("|");
					}
					instruments.Append(InstrumentsTog[i].GetText());
				}
			}

			StringBuilder learnStage = new StringBuilder();
			for (int i = 0; i < LearnStageStr.Count; i++)
			{
				if (LearnStageTog[i].IsOn)
				{
					if (learnStage.Length > 0)
					{
						learnStage.Append("|");
					}
					learnStage.Append(LearnStageTog[i].GetText());
				}
			}

			StringBuilder roleStr = new StringBuilder();
			for (int i = 0; i < RoleStr.Count; i++)
			{
				if (RoleTog[i].IsOn)
				{
					if (roleStr.Length > 0)
					{
						roleStr.Append("|");
					}
					roleStr.Append(RoleTog[i].GetText());
				}
			}

			mMetronomePreferenceInfo.instruments = instruments.ToString();
			mMetronomePreferenceInfo.learnStage = learnStage.ToString();
			mMetronomePreferenceInfo.role = roleStr.ToString();

			NetManager.Instance.Post<MetronomePreferenceInfo, NetManager.EmptyBody>("metronome/set_preference", new NetReq<MetronomePreferenceInfo>(mMetronomePreferenceInfo), SetMetronomePreferenceCallBack);
		}

		private void SetMetronomePreferenceCallBack(NetRet<NetManager.EmptyBody> result)
		{
			if (result.Success())
			{
				// This re-fetch updates the cache and, through the fetch callback, the metronome
				// theme to match what was saved.
				NetManager.Instance.Post<NetManager.EmptyBody, MetronomePreferenceInfo>("metronome/get_preference", new NetReq<NetManager.EmptyBody>(), GetMetronomePreferenceCallBack);
			}
			else
			{
				Toast.Toast.Show(result.message);
			}

			UIManager.Hide<HMView_UserPreference>();
		}
		public class Domain
		{
			public string FormViewTypeName;
		}

	}
}
