/*
 * Keeps one spawned video player per timeline playable asset, keyed by the asset's instance ID,
 * and runs in edit mode too. GetVideoPlayer returns a live entry if there is one. Otherwise it
 * drops any destroyed entry, instantiates the prefab under this transform, and records the
 * VideoPlayer found on the instance's second child. DestroyTrack and ClearTrack destroy the whole
 * instance, the player's parent, with DestroyImmediate, which also works outside play mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;
using UnityEngine.Video;
using DaldeZo.VelsaTec.Timeline;
using MoreMountains.Tools;
using LightKit.UI;

[ExecuteInEditMode]
public class VideoController : MonoBehaviour
{
	[System.Serializable]
	public class VideoPlayerDic : SerializableDictionary<int, VideoPlayer> { };

	public GameObject videoPlayer;
	public SpriteRenderer VideoRenderer;

	public VideoPlayerDic videoDic;

	void OnEnable()
	{
		VideoRenderer.enabled = false;
	}

	void Awake()
	{
		VideoRenderer.enabled = false;
	}

	public VideoPlayer GetVideoPlayer(HMVideoScriptPlayableAsset playableAsset)
	{
		int id = playableAsset.GetInstanceID();
		Debug.LogError(string.Format("CreatePlayableId--{0}",id));
		VideoPlayer videoPlayer;
		if (videoDic.TryGetValue(id, out videoPlayer))
		{
			// Unity's null check is also true for a destroyed player, so a stale entry is removed
			// and recreated.
			if (videoPlayer != null)
			{
				Debug.LogError($"{id}已经存在了");
				return videoPlayer;
			}
			else
			{
				videoDic.Remove(id);
			}
		}

		// With no prefab assigned, null is returned and nothing is recorded.
		if (this.videoPlayer == null)
		{
			return null;
		}

		videoPlayer = GameObject.Instantiate(this.videoPlayer, transform).transform.GetChild(1).GetComponent<VideoPlayer>();
		videoDic.Add(id,videoPlayer);
		return videoPlayer;
	}

	public void DestroyTrack(int playableAssetId)
	{
		Debug.LogError(string.Format("DestroyId--{0}", playableAssetId));
		VideoPlayer videoPlayer;
		if (videoDic.TryGetValue(playableAssetId, out videoPlayer))
		{
			if (videoPlayer!=null)
				DestroyImmediate(videoPlayer.transform.parent.gameObject);
			videoDic.Remove(playableAssetId);
		}
	}

	public void ClearTrack()
	{
		foreach (var item in videoDic)
		{
			if (item.Value != null)
				DestroyImmediate(item.Value.transform.parent.gameObject);
		}
		videoDic.Clear();
	}
}
