/*
 * Loads game activities, caches them per ActivityInfo, and drives a single current game through
 * start, pause, resume, restart and quit. Start creates the shared stage object if needed, records
 * a start time, sends an "enter" track event and awaits Load; DoStart then puts the game object
 * under the stage and calls StartGame. Pause and UnPause switch Time.timeScale and Status and
 * raise pause and resume events. RegistEvent hooks these, Restart and Quit to EventCenter, and the
 * isRegist flag stops listeners being added twice. Quit unloads every cached game, while
 * QuitCurrent unloads only the current one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.UI;
using LightKit;
using LightKit.UI;
using UnityEngine;
using VEngine;
using Asset = VEngine.Asset;


namespace DaldeZo.VelsaTec.MusicKit
{
	public class HMGameManager : Singleton<HMGameManager>, HMEventListener<HMGameEndEvent>
	{
		/// <summary>
		/// Load returns the stored entry when the key is already present. Quit unloads and clears
		/// all entries, and QuitCurrent removes only the current one.
		/// </summary>
		private Dictionary<ActivityInfo, HMLoadedGameInfo> loadedGames = new Dictionary<ActivityInfo, HMLoadedGameInfo>();

		private string gameStagePath = "Assets/Resource/RuntimeRes/Common/Prefabs/Game/GameStage.prefab";

		public enum GameStatus
		{
			GameLoaded,
			GameInProgress,
			Paused,
			GameOver
		}

		/// <summary>
		/// Starts as GameLoaded, the first enum member, until SetStatus changes it.
		/// </summary>
		public GameStatus Status { get; protected set; }

		private Transform parent;

		/// <summary>
		/// Pause only proceeds from GameInProgress, so after a pause this always holds
		/// GameInProgress for UnPause to restore.
		/// </summary>
		protected GameStatus statusBeforePause;

		/// <summary>
		/// True while the listeners added by RegistEvent are attached. Both RegistEvent and
		/// UnRegistEvent check it, so each listener is added and removed at most once.
		/// </summary>
		private bool isRegist;

		private HMLoadedGameInfo currentGame;

		private static HMGamePauseEvent gamePauseEvent;
		private static HMGameResumeEvent gameResumeEvent;

		/// <summary>
		/// Unix time in milliseconds, set by Start and Restart. EndGameTrackEvent and ExitSection
		/// subtract it to report Duration.
		/// </summary>
		private long startTime;

		/// <summary>
		/// One instance is reused for every SendTrackEvent, and each call overwrites all four
		/// fields before posting.
		/// </summary>
		private TrackEventInfo trackEventInfo = new TrackEventInfo();

		public override void Init()
		{
		}

		/// <summary>
		/// Instantiates the stage prefab and keeps it across scene loads. Its transform becomes the
		/// parent that DoStart places every game under.
		/// </summary>
		private void CreateStage()
		{
			GameObject go = GameObject.Instantiate(Singleton<ResManager>.Instance.LoadPrefab(gameStagePath));
			GameObject.DontDestroyOnLoad(go);
			go.name = "GameStage";
			parent = go.transform;
		}

		public void SetStatus(GameStatus newStatus)
		{
			Status = newStatus;
		}

		/// <summary>
		/// The parameter hides the parent field, so the stage is left as it is and a later DoStart
		/// moves the game back under the stage.
		/// </summary>
		public void SetParent(Transform parent)
		{
			if (currentGame != null)
			{
				if (currentGame.GameGo != null)
				{
					currentGame.GameGo.transform.SetParent(parent);
					currentGame.GameGo.transform.localPosition = Vector3.zero;
				}
			}
		}

		/// <summary>
		/// Returns null for a null activity or a failed load. Otherwise it returns the cached entry
		/// or caches the new one.
		/// </summary>
		public async Task<HMLoadedGameInfo> Load(ActivityInfo activityInfo)
		{
			if (activityInfo == null)
			{
				return null;
			}

			HMLoadedGameInfo loadedGameInfo;
			if (loadedGames.TryGetValue(activityInfo, out loadedGameInfo))
			{
				return loadedGameInfo;
			}

			if (parent == null)
			{
				CreateStage();
			}

			HMLoadedGameInfo res = await HMGameLoader.LoadAsync(activityInfo);
			if (res == null)
			{
				return null;
			}

			// Checks the cache again after the await, because another Load for the same activity
			// may have finished in the meantime. The first stored result is kept, and Add would
			// throw on a duplicate key.
			if (loadedGames.TryGetValue(activityInfo, out loadedGameInfo))
			{
				return loadedGameInfo;
			}

			loadedGames.Add(activityInfo, res);
			RegistEvent();
			return res;
		}

		private void SendTrackEvent(string target, string type, string detail)
		{
			trackEventInfo.time = TimeHelper.GetCurUnixTimeMS();
			trackEventInfo.type = type;
			trackEventInfo.target = target;
			trackEventInfo.detail = detail;
			Singleton<NetManager>.Instance.PostTrackEvent(trackEventInfo);
		}

		/// <summary>
		/// Does nothing for a null activity or while a game is already in progress.
		/// </summary>
		public async Task Start(ActivityInfo activityInfo, float delayTime, bool fromTimeline = true)
		{
			if (activityInfo == null)
			{
				return;
			}

			if (Status == GameStatus.GameInProgress)
			{
				return;
			}

			if (parent == null)
			{
				CreateStage();
			}

			// The timestamp and the "enter" event come before Load, so they are recorded even if
			// loading fails.
			startTime = TimeHelper.GetCurUnixTimeMS();
			string detail = $"CourseId={activityInfo.courseId}&ActivityId={activityInfo.activityId}";
			SendTrackEvent(activityInfo.activityName, "enter", detail);

			HMLoadedGameInfo res = await Load(activityInfo);
			if (res == null)
			{
				return;
			}

			res.FromTimeline = fromTimeline;
			res.DelayTime = delayTime;
			// The delay is stored on the loaded info as well as the gameplay, so Restart can read
			// it back later.
			res.GamePlay.DelayTime = delayTime;

			currentGame = res;
			DoStart();
		}

		// 暂停
		public void Pause()
		{
			if (Singleton<HMGameManager>.Instance.Status != GameStatus.GameInProgress)
			{
				return;
			}

			// Freezes Unity time. UnPause sets the scale to 1, not to any value it had before.
			Time.timeScale = 0;
			statusBeforePause = Singleton<HMGameManager>.Instance.Status;
			Singleton<HMGameManager>.Instance.SetStatus(GameStatus.Paused);
			HMEventManager.TriggerEvent(gamePauseEvent);
		}

		// 继续
		public void UnPause()
		{
			if (Singleton<HMGameManager>.Instance.Status != GameStatus.Paused)
			{
				return;
			}

			Time.timeScale = 1;
			SetStatus(statusBeforePause);
			HMEventManager.TriggerEvent(gameResumeEvent);
		}

		// 重玩
		public void Restart()
		{
			if (currentGame == null)
			{
				return;
			}

			ActivityInfo activityInfo = currentGame.ActivityInfo;
			string detail = $"CourseId={activityInfo.courseId}&ActivityId={activityInfo.activityId}";
			SendTrackEvent(activityInfo.activityName, "restart", detail);

			// The timestamp and "restart" event are updated even for timeline games, which then
			// stop here.
			startTime = TimeHelper.GetCurUnixTimeMS();
			if (currentGame.FromTimeline)
			{
				return;
			}

			// Read before Quit, because Quit clears currentGame.
			float delayTime = currentGame.DelayTime;
			
			// Quit unloads all cached games, so the Start run inside the loading view loads the
			// activity again, this time with fromTimeline false.
			Quit();
			UIManager.Show<HMView_HakLoading,LoadingLayer>(new HMView_HakLoading.LoadingDomain()
			{
				act = async () =>
				{
					UIManager.HideLayer<DefaultLayer>();
					UIManager.Show<HMView_SettlementView, TimelineUILayer>();
					UIManager.Show<HMView_MenuView, TimelineUILayer>(activityInfo.section);
					await Start(activityInfo, delayTime, false);
					UIManager.Hide<HMView_HakLoading>();
				}
			});
		}

		private void DoStart()
		{
			// Returns silently if any loaded part is missing.
			if (currentGame == null || currentGame.PrefabAsset == null || currentGame.GameGo == null || currentGame.GamePlay == null)
			{
				return;
			}

			currentGame.GameGo.transform.SetParent(parent);
			currentGame.GameGo.transform.localPosition = Vector3.zero;
			currentGame.GameGo.SetActive(true);

			currentGame.GamePlay.StartGame();
			// Resets time to normal speed in case an earlier Pause left it at 0.
			Time.timeScale = 1;
			RegistEvent();
		}

        public void Quit()
		{
			// Once Status is GameOver, later calls do nothing, including repeated Exit events.
			if (Singleton<HMGameManager>.Instance.Status == GameStatus.GameOver)
			{
				return;
			}

			if (currentGame != null)
			{
				currentGame.GamePlay.QuitGame();
				currentGame = null;
			}

			SetStatus(GameStatus.GameOver);
			UnRegistEvent();
			
			foreach (var kv in loadedGames)
			{
				HMGameLoader.Unload(kv.Value);
			}
			
			loadedGames.Clear();
		}

		/// <summary>
		/// Unlike Quit, this removes only the current game and leaves other cache entries loaded.
		/// It also does not check Status first.
		/// </summary>
		public void QuitCurrent()
		{
			if (currentGame == null)
			{
				return;
			}

			currentGame.GamePlay.QuitGame();
			SetStatus(GameStatus.GameOver);
			UnRegistEvent();
			HMGameLoader.Unload(currentGame);
			loadedGames.Remove(currentGame.ActivityInfo);
			currentGame = null;
		}

		private void RegistEvent()
		{
			if (isRegist)
			{
				return;
			}

			isRegist = true;
			Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.Pause, Pause);
			Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.Resume, UnPause);
			Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.ReStart, Restart);
			Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.Exit, Quit);
			EventRegister.HMEventStartListening<HMGameEndEvent>(this);
		}

		private void UnRegistEvent()
		{
			if (!isRegist)
			{
				return;
			}

			isRegist = false;
			Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.Pause, Pause);
			Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.Resume, UnPause);
			Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.ReStart, Restart);
			Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.Exit, Quit);
			EventRegister.HMEventStopListening<HMGameEndEvent>(this);
		}

		/// <summary>
		/// Ignored when there is no current game or it came from a timeline. Otherwise it may show
		/// the final settlement view, then posts only the sectionId to update the course level.
		/// </summary>
		public void OnHMEvent(HMGameEndEvent eventType)
		{
			if (currentGame == null || currentGame.FromTimeline)
			{
				return;
			}

			if (eventType.ActivityInfo.needFinalSettlement == 1)
			{
				UIManager.Show<HMView_FinalSettlementView, TimelineUILayer>(eventType.SettlementInfo);
			}

			SectionInfo sectionInfo = currentGame.ActivityInfo.section;
			Singleton<NetManager>.Instance.Post<SectionInfo, CourseLevelStatus>("student_level/update_course",
			new NetReq<SectionInfo>(new SectionInfo()
			{
				sectionId = sectionInfo.sectionId
			}), OnUpdateCourseLevelStatus, null);
		}

		private void OnUpdateCourseLevelStatus(NetRet<CourseLevelStatus> result)
		{
			// Course level data is replaced only on success with a non-null payload. On failure
			// the old value stays.
			if (result.Success() && result.data != null)
			{
				Singleton<DataManager>.Instance.CourseLevel = result.data;
			}
		}

		public void EndGameTrackEvent(ActivityInfo info)
		{
			long durationTime = TimeHelper.GetCurUnixTimeMS() - startTime;
			string detail =$"CourseId={info.courseId}&ActivityId={info.activityId}&Duration={durationTime}";
			SendTrackEvent(info.activityName, "end", detail);
		}

		/// <summary>
		/// The info argument is not used. This only restores orientation and swaps the game view
		/// for the selection view.
		/// </summary>
		public void ExitActivity(ActivityInfo info)
		{
			UIManager.ChangeOrientation(false, () =>
			{
				UIManager.Hide<HMView_FreeModeGameView>();
				UIManager.Show<HMView_GameSelectView>();
			});
		}
		public void ExitSection(SectionInfo fromSectionInfo)
		{
			long durationTime = TimeHelper.GetCurUnixTimeMS() - startTime;
			// Uses the section's first activity for the ids, so the section needs at least one
			// activity.
			ActivityInfo info = fromSectionInfo.activities[0];
			string detail =$"CourseId={info.courseId}&ActivityId={info.activityId}&Duration={durationTime}";
			SendTrackEvent(info.activityName, "quit", detail);
			
			UIManager.ChangeOrientation(false, () =>
			{
				UIManager.Hide<HMView_FreeModeGameView>();
				UIManager.Show<HMView_GameSelectView>();
			});
		}

	}
}
