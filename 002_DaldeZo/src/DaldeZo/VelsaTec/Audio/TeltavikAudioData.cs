/*
 * Holds one clip, its loop flag and its cache key, plus an optional Asset. With no Asset, Release
 * does nothing and GetRefCount returns 0.
 */
using System;
using DaldeZo.VelsaTec.Logs;
using UnityEngine;
using VEngine;

namespace DaldeZo.VelsaTec.Audio
{
	/// <summary>
	/// 音频数据
	/// </summary>
	[Serializable]
	public class TeltavikAudioData
	{
		public Asset audioAsset;
		public int audioId;

		public AudioClip audioClip;
		public bool isLoop;

		public void Release()
		{
			audioAsset?.Release();
		}

		public int GetRefCount()
		{
			return audioAsset?.referenceCount ?? 0 ;
		}
	}
}
