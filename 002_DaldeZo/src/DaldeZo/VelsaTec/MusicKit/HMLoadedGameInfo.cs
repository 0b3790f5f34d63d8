/*
 * Data holders for a loaded activity and its scores. HMGameManager caches HMLoadedGameInfo per
 * ActivityInfo and reads its FromTimeline, DelayTime, GameGo, GamePlay and PrefabAsset. Each
 * HMLoadedScoreInfo points back to its game through LoadedGame.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using UnityEngine;
using VEngine;
using Asset = VEngine.Asset;
using Newtonsoft.Json;

namespace DaldeZo.VelsaTec.MusicKit
{
	public class HMLoadedGameInfo
	{
		public ActivityInfo ActivityInfo;
		/// <summary>
		/// When true, HMGameManager's Restart stops after tracking and game-end handling is
		/// skipped.
		/// </summary>
		public bool FromTimeline;
		public HMGameEnum GameEnum;
		public Transform Parent;
		public bool Mute;
		/// <summary>
		/// Written by HMGameManager.Start and read back by Restart to start the game again with the
		/// same delay.
		/// </summary>
		public float DelayTime;
		public float ClipInTime;

		public Asset PrefabAsset;
		public List<HMLoadedScoreInfo> LoadedScores;
		public List<Asset> Assets;

		public GameObject GameGo;
		public HMBaseGamePlay GamePlay;

		public Dictionary<string, int> ResourceRef;

		public Dictionary<string, Asset> VideoResources;
		public Dictionary<string, TeltavikAudioSource> AudioResources;
		public Asset VideoPlayerAsset;
		public bool IsGuideMode;
	}

	public class HMLoadedScoreInfo
	{
		public long scoreId;
		public HMLoadedGameInfo LoadedGame;
		public int SeqInGame;
		public bool Mute;
		public float DelayTime;
		public string ScorePath;
		public TeltavikAudioSource ScoreMusic;
		public HMScore Score;
		public int FirstActionNoteIndex;
		public float FirstActionNoteReachTime;
	}

}
