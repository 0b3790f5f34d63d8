/*
 * Pairs a completion callback with bundle group names passed as params, so callers list the groups
 * right after the callback.
 */
using System;

namespace DaldeZo.VelsaTec.Model
{
	public class DownloadViewInfo
	{
		public string[] groupName;

		public Action onComplete;

		public DownloadViewInfo(Action act, params string[] name)
		{
			this.groupName = name;
			onComplete = act;
		}
	}
}
