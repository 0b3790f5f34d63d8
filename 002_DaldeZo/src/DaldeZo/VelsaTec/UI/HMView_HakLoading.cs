/*
 * Shows a loading screen that fades in and then runs a caller-supplied action. OnShow stores the
 * LoadingDomain passed as show data, and OnLoadingBegin, handed to SetStatusAnim as its callback,
 * invokes that domain's act. OnDisable clears the domain, so a later show without a LoadingDomain
 * runs nothing.
 */
using DaldeZo.VelsaTec.Common.Manager;
using LightKit.UI;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
	///文件路径
	[ViewPath("Assets/Resource/RuntimeRes/Preload/Prefabs/HMView/LoadingView/HMView_HakLoading.prefab")]
	public class HMView_HakLoading : ViewBase
	{
		public RectTransform SafeAreaRoot;
		public CanvasGroup canvasGroup;
		
		
		#region Data

		private LoadingDomain domain;

		#endregion

		#region override

		protected override void OnAwake(object data)
		{
		}

		protected override void OnShow(object data)
		{
			SafeAreaRoot.NotchUISafeAreaSize();

			if (data is LoadingDomain domain)
			{
				this.domain = domain;
			}
			canvasGroup.SetStatus(false);
			canvasGroup.blocksRaycasts = true;
			canvasGroup.SetStatusAnim(true, 0.25f, true, OnLoadingBegin);
		}

		private async void OnLoadingBegin()
		{
			if (domain != null)
			{
				// act must be set, because a domain whose act is null makes Invoke throw.
				domain.act.Invoke();
			}
		}
		
		#endregion

		private void OnDisable()
		{
			domain = null;
		}

		public class LoadingDomain
		{
			
			public Action act;
		}
	}
}
