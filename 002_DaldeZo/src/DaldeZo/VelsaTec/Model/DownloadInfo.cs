/*
 * Fetches the bundle configuration once and points asset downloads at it. GetBundleConfigPath runs
 * its callback at once when a config is already stored; otherwise it posts the request. On success
 * it first runs a version update against the manifests of the operation given to SetOperation,
 * then stores the config, sets Versions.DownloadURL and runs the callback. On failure it still
 * runs the callback but leaves the config unset, so the next call requests again.
 */
using System;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Net;
using VEngine;

namespace DaldeZo.VelsaTec.Model
{
	public class DownloadInfo
	{
		
		private BundleConfigInfo bundleConfig;
		
		/// <summary>
		/// SetOperation must be called before a successful response arrives, because
		/// GetVersionUpdate reads this operation's manifests.
		/// </summary>
		private InitializeVersions operation;


		
		/// <summary>
		/// Only one pending callback is kept. A call made while a request is outstanding overwrites
		/// it, and both responses then invoke the newer callback.
		/// </summary>
		private Action tempAction;
		
		public BundleConfigInfo GetBundleConfig()
		{
			return bundleConfig;
		}

		public  void GetBundleConfigPath(Action act=null)
		{
			if (IsBundleConfigExist())
			{
				act?.Invoke();
			}
			else
			{
				tempAction = act;
				Singleton<NetManager>.Instance.Post<BundleConfigInfo>(NetCommand.GetBundleConfig, OnGetBundleConfig, err => tempAction?.Invoke());
			}
		}

		public void SetOperation(InitializeVersions op)
		{
			operation = op;
		}

		/// <summary>
		/// 检查bundle配置文件是否存在
		/// </summary>
		/// <returns>true：存在，false：不存在</returns>
		public bool IsBundleConfigExist()
		{
			return  bundleConfig != null;
		}

		/// <summary>
		/// When the request fails, nothing is stored and the pending callback still runs, with no new
		/// download URL.
		/// </summary>
		private void OnGetBundleConfig(NetRet<BundleConfigInfo> info)
		{
			if (info.Success())
			{
				GetVersionUpdate(()=>
				{
					// The config is stored only after the version update completes, whether that
					// update failed or succeeded.
					bundleConfig = info.data;
					
					Versions.DownloadURL = bundleConfig.bundlesUrl;
					tempAction?.Invoke();
					
				});
			}
			else
			{
				tempAction?.Invoke();
			}
		}

		private void GetVersionUpdate(Action act = null)
		{
			var update = Versions.UpdateAsync(this.operation.manifests);
			update.completed += (o) =>
			{
				if (update.status == OperationStatus.Failed)
				{
					Log.Error("Failed to initialize Runtime with error: " + update.error);
				}
				else
				{
					Log.Print("Success to update versions with:");
					// Override applies the updated versions only when the update did not fail; in
					// both cases the update is then disposed and the callback runs.
					update.Override();
				}

				update.Dispose();
				act?.Invoke();
			};
		}
	}
}
