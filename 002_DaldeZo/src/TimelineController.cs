/*
 * Plays a section as an ordered list of PlayableDirector timelines. LoadTimeline stores the
 * section, disables play-on-awake and indexes activities by name. It then preloads footage videos,
 * the clips of HMVideoScriptPlayableAsset tracks and each activity's game before playing index 0.
 * A director's stopped event reaches OnStepComplete, which advances unless a game started through
 * OpenHMA is running. In that case the HMGameEndEvent handler advances or resumes. Once the index
 * passes the list, TimelineManager's PlayNext takes over. SetStatus tracks pause, wait and stop
 * flags that Play resets for every timeline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Timeline;
using DaldeZo.VelsaTec.UI;
using LightKit.UI;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Video;

public class TimelineController : MonoBehaviour, HMEventListener<HMGameEndEvent>
{
	/// <summary>
	/// Pause/Resume and Wait/UnWait are separate pairs tracked by isPaused and isWaiting, so each
	/// must be released before playback continues.
	/// </summary>
	public enum TimelineStatus
	{
		Pause,
		Resume,
		Wait,
		UnWait,
		Stop
	}

	[Serializable]
	public class FootagePathDictionary : SerializableDictionary<MMFeedbackFootage, string>
	{
	}

	[Serializable]
	public class ActivityInfoDictionary : SerializableDictionary<string, ActivityInfo>
	{
	}

	public List<PlayableDirector> Timelines;

	/// <summary>
	/// Keyed by activityName; rebuilt on every load and used by OpenHMA and LoadHMA.
	/// </summary>
	public ActivityInfoDictionary activityInfoDic;

	protected PlayableDirector currentTimeline;

	protected SectionInfo sectionInfo;

	protected PlayState beforeState;

	/// <summary>
	/// Once Stop sets this, SetStatus ignores every status until Play clears it.
	/// </summary>
	private bool isStopped;

	private bool isPaused;

	private bool isWaiting;

	/// <summary>
	/// Set by OpenHMA and cleared by Play and OnHMEvent; while true, OnStepComplete leaves
	/// advancing to OnHMEvent.
	/// </summary>
	protected bool isGameInProgress;

	/// <summary>
	/// Blocks only the Resume status; Pause, Wait and UnWait still apply.
	/// </summary>
	public bool isRealPause;

	/// <summary>
	/// Stays -1 until Play(int) sets it.
	/// </summary>
	protected int index = -1;

	private void OnEnable()
	{
		EventRegister.HMEventStartListening(this);
	}

	private void OnDisable()
	{
		EventRegister.HMEventStopListening(this);
	}

	public virtual async Task LoadTimeline(SectionInfo info)
	{
		sectionInfo = info;
		// Play deactivates currentTimeline before switching, so on the first Play(0) it
		// deactivates and then reactivates Timelines[0].
		currentTimeline = Timelines[0];
		CloseTimelinesPlayOnAwake();
		// Each stage is awaited in turn; playback starts and the loading view hides only after all
		// preloading.
		await ActivityInfoDictionaryParse(info);
		await PreloadVideo();
		await PreloadHMA();
		Play(0);
		UIManager.Hide<HMView_HakLoading>();
	}

	protected void CloseTimelinesPlayOnAwake()
	{
		foreach (PlayableDirector timeline in Timelines)
		{
			timeline.playOnAwake = false;
		}
	}

	protected virtual async Task ActivityInfoDictionaryParse(SectionInfo info)
	{
		// Built off the main thread; the count comes from info while items are read from
		// sectionInfo, which LoadTimeline has just set to the same object.
		await Task.Run(delegate
		{
			activityInfoDic = new ActivityInfoDictionary();
			int count = info.activities.Count;
			for (int i = 0; i < count; i++)
			{
				ActivityInfo activityInfo = sectionInfo.activities[i];
				activityInfoDic.Add(activityInfo.activityName, activityInfo);
			}
		});
	}

	/// <summary>
	/// Builds an activity with exactly one score entry; activityInfoDic must already exist.
	/// </summary>
	private void AddActivity(string prefabName, string path, string audioPath, string xmlPath)
	{
		ActivityInfo activityInfo = new ActivityInfo();
		activityInfo.activityName = prefabName;
		activityInfo.prefabPath = path;
		activityInfo.scoreList = new List<ScoreInfo>();
		ScoreInfo scoreInfo = new ScoreInfo();
		scoreInfo.audioPath = audioPath;
		scoreInfo.xmlPath = xmlPath;
		activityInfo.scoreList.Add(scoreInfo);
		activityInfoDic.Add(activityInfo.activityName, activityInfo);
	}

	private void ReleaseVideo()
	{
		// Includes inactive children, so footage on disabled timelines is covered too.
		MMFeedbackFootage[] list = GetComponentsInChildren<MMFeedbackFootage>(includeInactive: true);
		int count = list.Length;
		Log.Error(count);
		for (int i = 0; i < count; i++)
		{
			list[i].Release();
		}
	}

	private async Task PreloadHMV()
	{
		// Without includeInactive, only active directors are scanned.
		PlayableDirector[] directors = GetComponentsInChildren<PlayableDirector>();
		int count = directors.Length;
		for (int i = 0; i < count; i++)
		{
			PlayableDirector director = directors[i];
			if (!(director.playableAsset == null))
			{
				using IEnumerator<PlayableBinding> bindingEnumerator = director.playableAsset.outputs.GetEnumerator();
				while (bindingEnumerator.MoveNext())
				{
					PlayableBinding playableBinding = bindingEnumerator.Current;
					TrackAsset trackAsset = playableBinding.sourceObject as TrackAsset;
					if (!(trackAsset != null))
					{
						continue;
					}
					using IEnumerator<TimelineClip> clipEnumerator = trackAsset.GetClips().GetEnumerator();
					while (clipEnumerator.MoveNext())
					{
						// Skips clips that are not HMVideoScriptPlayableAsset or that have a blank
						// videoPath.
						if (!(clipEnumerator.Current.asset is HMVideoScriptPlayableAsset videoAsset) || !(videoAsset != null) || string.IsNullOrWhiteSpace(videoAsset.videoExtension.videoPath))
						{
							continue;
						}
						// The controller is resolved through the director's exposed reference;
						// clips without one are skipped.
						VideoController videoController = director.GetReferenceValue(videoAsset.videoController.exposedName, out var _) as VideoController;
						Log.Error(videoController == null);
						if (!(videoController != null))
						{
							continue;
						}
						VideoPlayer vp = videoController.GetVideoPlayer(videoAsset);
						Log.Error("HMVideoScriptPlayableAsset");
						Log.Error(videoAsset.videoExtension.videoPath);
						// Each clip is loaded, assigned and prepared, and the loop waits for
						// isPrepared, so videos get ready one at a time.
						videoAsset.videoClip = await videoAsset.videoExtension.LoadVideo();
						vp.clip = videoAsset.videoClip;
						vp.Prepare();
						await Awaiters.Until(() => vp.isPrepared);
					}
				}
			}
		}
	}

	public async Task PreloadVideo()
	{
		MMFeedbackFootage[] list = GetComponentsInChildren<MMFeedbackFootage>(includeInactive: true);
		int count = list.Length;
		Log.Error(count);
		for (int i = 0; i < count; i++)
		{
			MMFeedbackFootage footage = list[i];
			// The footage gets its back-reference before its video loads.
			footage.timelineController = this;
			await footage.LoadVideo();
		}
		// Footage components load first, then timeline video clips.
		await PreloadHMV();
		Log.Error("视频已经准备完成");
	}

	public async Task PreloadHMA()
	{
		foreach (ActivityInfo activity in sectionInfo.activities)
		{
			// Games load one after another in activity order.
			await Singleton<HMGameManager>.Instance.Load(activity);
		}
	}

	public PlayableDirector GetCurTimeline()
	{
		return currentTimeline;
	}

	public virtual void PlayNextByMode(ActivityInfo.ActivityModeEnum mode)
	{
	}

	public virtual void Play(int num)
	{
		index = num;
		Play();
	}

	protected virtual bool IsShowSettlementView(SectionInfo info)
	{
		foreach (ActivityInfo activity in sectionInfo.activities)
		{
			if (activity.needSettlement == 1 || activity.needFinalSettlement == 1)
			{
				return true;
			}
		}
		return false;
	}

	public bool Play()
	{
		// With 3 timelines, index 2 gives true and plays; index 3 gives false, changes nothing,
		// and PlayNext then calls OnFinish.
		bool hasNext = Timelines.Count - 1 >= index;
		if (hasNext)
		{
			// Checks the section's activities on every timeline switch, so the view is shown each
			// time any activity has either flag equal to 1.
			if (IsShowSettlementView(sectionInfo))
			{
				UIManager.Show<HMView_SettlementView, TimelineUILayer>();
			}
			if (currentTimeline != null)
			{
				// The old timeline is deactivated before the new one is activated.
				currentTimeline.gameObject.SetActive(value: false);
			}
			currentTimeline = Timelines[index];
			currentTimeline.gameObject.SetActive(value: true);
			currentTimeline.stopped += OnStepComplete;
			beforeState = PlayState.Playing;
			currentTimeline.Play();
			Log.Error(currentTimeline.gameObject.name);
			// The cleared flags let SetStatus act on the new timeline.
			isWaiting = false;
			isPaused = false;
			isStopped = false;
			isGameInProgress = false;
		}
		return hasNext;
	}

	protected virtual void OnStepComplete(PlayableDirector play)
	{
		print($"当前完成了 {play.duration}  ||  {play.time}");
		// While TimelineManager is paused, a stop is ignored entirely: no status change and no
		// advance.
		if (!Singleton<TimelineManager>.Instance.isPause)
		{
			// Stop sets isStopped, which later tells OnHMEvent to advance instead of resume.
			SetStatus(TimelineStatus.Stop);
			if (!isGameInProgress)
			{
				PlayNext();
			}
		}
	}

	private void PlayNext()
	{
		index++;
		if (!Play())
		{
			OnFinish();
		}
	}

	private void OnFinish()
	{
		print("已经全部完成了");
		Singleton<TimelineManager>.Instance.PlayNext();
	}

	protected void OnUpdateCourseLevelStatus(NetRet<CourseLevelStatus> result)
	{
		if (!result.Success() || result.data == null)
		{
			return;
		}
		_ = Singleton<DataManager>.Instance;
		// Only course 12 triggers a follow-up request for course 14.
		if (result.data.courseId == 12)
		{
			CourseInfo courseInfo = new CourseInfo();
			courseInfo.courseId = 14L;
			Singleton<NetManager>.Instance.Post<CourseInfo, CourseLevelStatus>("student_level/get", new NetReq<CourseInfo>(courseInfo), OnGetBeatTrainerCourseLevelStatus);
		}
	}

	private void OnGetBeatTrainerCourseLevelStatus(NetRet<CourseLevelStatus> result)
	{
		if (result.Success())
		{
			_ = result.data;
		}
	}

	public void SetRealPause(bool b)
	{
		isRealPause = b;
	}

	public void SetStatus(TimelineStatus status)
	{
		if (!(currentTimeline == null))
		{
			// Recorded before the isStopped check, so it updates even when the status is ignored.
			beforeState = currentTimeline.state;
			if (!isStopped)
			{
				switch (status)
				{
				case TimelineStatus.Pause:
					Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.TimelinePause);
					currentTimeline.Pause();
					isPaused = true;
					break;
				case TimelineStatus.Resume:
					// Resumes only after a Pause, and not while waiting or real-paused; otherwise
					// the flags stay as they are.
					if (isPaused && !isWaiting && !isRealPause)
					{
						Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.TimelineResume);
						currentTimeline.Resume();
						isPaused = false;
					}
					break;
				case TimelineStatus.Wait:
					currentTimeline.Pause();
					isWaiting = true;
					break;
				case TimelineStatus.UnWait:
					// Resumes only if not also paused, but isWaiting is cleared either way.
					if (isWaiting && !isPaused)
					{
						currentTimeline.Resume();
					}
					isWaiting = false;
					break;
				case TimelineStatus.Stop:
					currentTimeline.Stop();
					isStopped = true;
					break;
				}
			}
		}
	}

	public virtual void OpenHMA(string hmaName, float delayTime)
	{
		// Ignored while TimelineManager is paused; an unknown name or a missing dictionary also
		// leaves isGameInProgress false.
		if (Singleton<TimelineManager>.Instance.isPause)
		{
			return;
		}
		if (activityInfoDic != null && activityInfoDic.TryGetValue(hmaName, out var value))
		{
			Singleton<HMGameManager>.Instance.Start(value, delayTime, fromTimeline: true);
			isGameInProgress = true;
		}
	}

	public async Task<HMLoadedGameInfo> LoadHMA(string hmaName)
	{
		// Returns null when the name is not found.
		if (activityInfoDic != null && activityInfoDic.TryGetValue(hmaName, out var value))
		{
			return await Singleton<HMGameManager>.Instance.Load(value);
		}
		return null;
	}

	public virtual void OnHMEvent(HMGameEndEvent eventType)
	{
		Log.Error("GameOver");
		beforeState = PlayState.Playing;
		isGameInProgress = false;
		Singleton<HMGameManager>.Instance.Quit();
		// If the timeline finished during the game, advance now; otherwise resume, subject to
		// Resume's conditions.
		if (isStopped)
		{
			PlayNext();
		}
		else
		{
			SetStatus(TimelineStatus.Resume);
		}
		// The final settlement view receives the event's SettlementInfo when the ended activity
		// has the flag set.
		if (eventType.ActivityInfo.needFinalSettlement == 1)
		{
			UIManager.Show<HMView_FinalSettlementView, TimelineUILayer>(eventType.SettlementInfo);
		}
	}
}
