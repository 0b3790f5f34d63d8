/*
 * Runs a multi-round music game on top of HMGame. LoadGame gives each preloaded score to HMGame
 * and prepares a VideoPlayer for every video resource. StartGame then starts round 0 and
 * subscribes a private Listener to score-end, note, pause and resume events. Each score end saves
 * the game log and, by default, starts the next round: guide and try modes wrap back to round 0,
 * and other modes end after the last round. In normal mode the game-end event carries whatever
 * settlement result the shared static settlement event holds. Await LoadGame before StartGame,
 * because rounds, videos and audio are read from the loaded info.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Net;
using UnityEngine;
using UnityEngine.Video;
using DG.Tweening;
using DaldeZo.VelsaTec.Model;
using System.Threading.Tasks;
using VEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class HMBaseGamePlay : MonoBehaviour
	{
        public HMGame HMGame;
        public string[] musicXmlPaths;  // musicXml的地址
        public string[] bgmClipPaths; //刻录的伴奏
        /// <summary>
        /// Indexed by round alongside musicXmlPaths; StartRound reads bgms[index] only when no
        /// preloaded score exists for that round.
        /// </summary>
        public TeltavikAudioSource[] bgms;   //刻录的伴奏
        /// <summary>
        /// Passed to HMGame.StartGame only for round 0 on the musicXmlPaths path; later rounds
        /// start with no delay.
        /// </summary>
        public float DelayTime = 1f;
        /// <summary>
        /// The Listener checks this and isPlayVideo before acting on PLAY_AUDIO and PLAY_VIDEO note
        /// actions.
        /// </summary>
        protected bool isPlayAudio = true;
        protected bool isPlayVideo = true;
        protected ActivityInfo activityInfo;
        /// <summary>
        /// These event objects are static, so every instance shares them and overwrites their
        /// fields before each trigger.
        /// </summary>
        protected static HMGameEndEvent gameEndEvent;
        protected static HMSettlementEvent settlementEvent;
        static HMScoreSwitchEvent scoreSwitchEvent;
        /// <summary>
        /// Zero-based index of the current round, advanced by StartNextRound and reset to 0 when a
        /// looping game wraps.
        /// </summary>
        protected int curRound;
        private float score;
        /// <summary>
        /// Lets OnEnable and StartGame both call AddListeners without registering the listener
        /// twice.
        /// </summary>
        private bool hasAdded;
        private Listener listener;
        private HMLoadedGameInfo loadedGameInfo;
        private bool started;
        /// <summary>
        /// Set for Guide and Try modes; when set, rounds repeat instead of ending the game.
        /// </summary>
        private bool loop;
        /// <summary>
        /// Players started by OnPlayVideo, so pause and resume can reach them; a player leaves this
        /// set when its clip reaches the end.
        /// </summary>
        private HashSet<VideoPlayer> playingVideos = new HashSet<VideoPlayer>();
        /// <summary>
        /// Prepared players keyed by video name; PrepareVideoPlayer fills it and ClearVideoResource
        /// removes an entry once its reference count hits zero.
        /// </summary>
        private Dictionary<string, VideoPlayer> gameVideoDic = new Dictionary<string, VideoPlayer>();
        /// <summary>
        /// Scores are handed to HMGame from last to first, and the videos are prepared one at a
        /// time, each awaited before the next starts.
        /// </summary>
        public async Task LoadGame(HMLoadedGameInfo loadedGameInfo)
        {
            this.loadedGameInfo = loadedGameInfo;
            this.activityInfo = loadedGameInfo.ActivityInfo;

            var activityMode = (ActivityInfo.ActivityModeEnum)loadedGameInfo.ActivityInfo.activityMode;

            loadedGameInfo.IsGuideMode = activityMode == ActivityInfo.ActivityModeEnum.Guide;

            // Guide and Try both loop, but only Guide also marks the loaded info as guide mode.
            loop = activityMode == ActivityInfo.ActivityModeEnum.Guide ||
                   activityMode == ActivityInfo.ActivityModeEnum.Try;

            for (int i = loadedGameInfo.LoadedScores.Count - 1; i >= 0; i--)
            {
                HMGame.LoadGame(loadedGameInfo.LoadedScores[i]);
            }

            foreach (var videoPair in this.loadedGameInfo.VideoResources)
            {
                await PrepareVideoPlayer(videoPair.Key, videoPair.Value);
            }
        }

        public virtual void StartGame()
        {
            // A second call is ignored, and nothing shown here clears started, so one component
            // starts once.
            if (started)
            {
                return;
            }

            started = true;
            curRound = 0;
            StartRound(curRound);
            // The hasAdded flag makes this harmless when OnEnable has already registered the
            // listener.
            AddListeners();
        }

        public virtual void QuitGame()
        {
            loadedGameInfo.ResourceRef.Clear();
            ClearAllVideos();
            // Deactivating the object runs OnDisable, which removes the listeners if the object
            // was active, so RemoveListeners below then returns at its hasAdded check.
            gameObject.SetActive(false);

            Singleton<HMGameLogger>.Instance.Save();
            Singleton<HMGameLogger>.Instance.SetActivityInfo(null);
            RemoveListeners();
        }

        protected virtual void OnEnable()
        {
            AddListeners();
        }

        protected virtual void OnDisable()
        {
            RemoveListeners();
        }

        /// <summary>
        /// Called by the Listener when a score ends; the log is saved before OnRoundEnd, which may
        /// start another round or end the game.
        /// </summary>
        public void OnHMEvent(HMScoreEndEvent eventType)
        {
            Singleton<HMGameLogger>.Instance.Save();
            
            OnRoundEnd();
        }

        private void AddListeners()
        {
            if (hasAdded)
            {
                return;
            }

            // The Listener is created once and reused, so the same instance passed to
            // start-listening is later passed to stop-listening.
            if (listener == null)
            {
                listener = new Listener(this);
            }

            EventRegister.HMEventStartListening<HMScoreEndEvent>(listener);
            EventRegister.HMEventStartListening<HMNoteReachEvent>(listener);
            EventRegister.HMEventStartListening<HMNoteEndEvent>(listener);
            EventRegister.HMEventStartListening<HMGamePauseEvent>(listener);
            EventRegister.HMEventStartListening<HMGameResumeEvent>(listener);

            hasAdded = true;
        }

        private void RemoveListeners()
        {
            if (!hasAdded)
            {
                return;
            }

            EventRegister.HMEventStopListening<HMScoreEndEvent>(listener);
            EventRegister.HMEventStopListening<HMNoteReachEvent>(listener);
            EventRegister.HMEventStopListening<HMNoteEndEvent>(listener);
            EventRegister.HMEventStopListening<HMGamePauseEvent>(listener);
            EventRegister.HMEventStopListening<HMGameResumeEvent>(listener);

            hasAdded = false;
        }

        protected virtual void OnGamePause()
        {
            // Pauses only the players tracked as playing; OnResumeSpawn restarts the same set.
            foreach (var item in playingVideos)
            {
                item.Pause();
            }
        }

        protected virtual void OnResumeSpawn()
        {
            foreach (var item in playingVideos)
            {
                item.Play();
            }
        }

        /// <summary>
        /// 播放视频
        /// </summary>
        /// <param name="videoName"></param>
        /// <returns></returns>
        protected VideoPlayer OnPlayVideo(string videoName)
        {
            // Returns null for a name that was never prepared, or whose player was removed after
            // its last reference finished.
            if (gameVideoDic != null && gameVideoDic.TryGetValue(videoName, out var videoPlayer))
            {
                playingVideos.Add(videoPlayer);
                PlayVideo(videoPlayer);
                return videoPlayer;
            }

            return null;
        }

        /// <summary>
        /// 播放音频
        /// </summary>
        /// <param name="audioName"></param>
        protected void OnPlayAudio(string audioName)
        {
            // An audio name not among the loaded audio resources is ignored.
            if (loadedGameInfo != null && loadedGameInfo.AudioResources.TryGetValue(audioName, out var audioSource))
            {
                PlayAudio(audioSource);
            }
        }

        protected void RemovePlayingVideo(VideoPlayer vp)
        {
            if (vp == null)
            {
                return;
            }

            if (!playingVideos.Contains(vp))
            {
                return;
            }

            playingVideos.Remove(vp);
        }

        private void StartRound(int index)
        {
            if (index == 0)
            {
                // Round 0 attaches the activity info to the logger, so everything logged in later
                // rounds belongs to this activity.
                Singleton<HMGameLogger>.Instance.SetActivityInfo(activityInfo);
            }

            // Preloaded scores take precedence; an index past their count falls back to
            // musicXmlPaths and bgms, which then need an entry at that index.
            if (loadedGameInfo != null && loadedGameInfo.LoadedScores != null && loadedGameInfo.LoadedScores.Count > index)
            {
                var info = loadedGameInfo.LoadedScores[index];
                scoreSwitchEvent.LoadedScore = info;
                scoreSwitchEvent.SeqInGame = index;
                scoreSwitchEvent.ScorePath = info.ScorePath;
                scoreSwitchEvent.ScoreMusic = info.ScoreMusic;
                HMEventManager.TriggerEvent<HMScoreSwitchEvent>(scoreSwitchEvent);
                HMGame.StartGame(info);  
            }
            else
            {
                scoreSwitchEvent.ScorePath = musicXmlPaths[index];
                scoreSwitchEvent.ScoreMusic = bgms[index];
                scoreSwitchEvent.SeqInGame = index;
                HMEventManager.TriggerEvent<HMScoreSwitchEvent>(scoreSwitchEvent);
                HMGame.StartGame(musicXmlPaths[index], bgms[index], index == 0 ? DelayTime : 0);
            }
        }

        protected void TriggerSettlement(ActivitySettlementInfo settlementInfo)
        {
            // Stores the result and raises the settlement event at once; SetSettlementInfo below
            // only stores it for TriggerGameEnd to pick up.
            settlementEvent.SettlementInfo = settlementInfo;
            settlementEvent.ActivityInfo = activityInfo;
            HMEventManager.TriggerEvent(settlementEvent);
        }

        protected void SetSettlementInfo(ActivitySettlementInfo settlementInfo)
        {
            settlementEvent.SettlementInfo = settlementInfo;
            settlementEvent.ActivityInfo = activityInfo;
        }

        private void DoSettlement(HMNoteInfo noteInfo)
        {
            // The subclass hook runs in every mode, but only Normal mode submits the log; its
            // result comes back in OnSaveActivityLog.
            OnSettlement(noteInfo);
            if (activityInfo.activityMode == (int)ActivityInfo.ActivityModeEnum.Normal)
            {
                Singleton<HMGameLogger>.Instance.DoSettlement(OnSaveActivityLog);
            }
        }

        protected virtual void OnSettlement(HMNoteInfo noteInfo)
        {
        }

        protected virtual void OnRoundEnd()
        {
            // The default moves straight to the next round; an override can delay this or replace
            // it.
            StartNextRound();
        }

        private void OnSaveActivityLog(NetRet<ActivitySettlementInfo> result)
        {
            // A result is used only when the call succeeded and carried data.
            if (result.Success() && result.data != null)
            {
                TriggerSettlement(result.data);
            }
            else
            {
                // The settlement event is shared by all games: a failed settlement leaves no
                // earlier game's result for the game end.
                SetSettlementInfo(null);
            }
        }

        protected virtual IEnumerator TriggerGameEnd()
        {
            // Waits one second, then sends the stored settlement result, which can be null if
            // settlement failed or never ran, with the game-end event.
            yield return new WaitForSeconds(1f);

            gameEndEvent.ActivityInfo = activityInfo;
            if (settlementEvent.SettlementInfo != null)
            {
                settlementEvent.SettlementInfo.ActivityInfo = activityInfo;
            }
            gameEndEvent.SettlementInfo = settlementEvent.SettlementInfo;
            HMEventManager.TriggerEvent<HMGameEndEvent>(gameEndEvent);
            Debug.Log("GameEnd");
        }

        protected virtual void OnGameEnd()
        {
            // Modes other than Normal raise nothing when the rounds run out.
            if (activityInfo.activityMode == (int)ActivityInfo.ActivityModeEnum.Normal)
            {
                StartCoroutine(TriggerGameEnd());
            }
        }

        // Rounds come from the preloaded scores when the game was loaded, otherwise from
        // musicXmlPaths.
        private int RoundCount => loadedGameInfo != null && loadedGameInfo.LoadedScores != null ? loadedGameInfo.LoadedScores.Count : musicXmlPaths.Length;

        protected bool HasNextRound()
        {
            // With 3 rounds, curRound 1 gives true; curRound 2 gives true only when loop is set.
            return curRound < RoundCount - 1 || loop;
        }

        protected void StartNextRound()
        {
            // With 2 rounds, going from curRound 1 to 2 reaches RoundCount, so a looping game
            // restarts at round 0 and a normal game ends without starting a round.
            curRound++;

            if (curRound >= RoundCount)
            {
                if (!loop)
                {
                    OnGameEnd();
                    return;
                }
                curRound = 0;
            }
            StartRound(curRound);
        }

        protected virtual void PlayVideo(VideoPlayer videoPlayer)
        {
            // Reparents the player under this object, starts it, and shows its renderer, which
            // PrepareVideoPlayer hid.
            videoPlayer.transform.SetParent(transform);
            videoPlayer.Play();
            videoPlayer.targetMaterialRenderer.enabled = true;
        }

        async public Task PrepareVideoPlayer(string videoName, Asset videoAsset)
        {
            // Each video gets its own player instance from the shared prefab, with the renderer
            // hidden until PlayVideo.
            var videoPlayer = GetVideoPlayer();
            videoPlayer.clip = videoAsset.asset as VideoClip;
            // When the clip ends, the player leaves the playing set and releases one reference to
            // its resource.
            videoPlayer.loopPointReached += source => 
            {
                RemovePlayingVideo(source);
                ClearVideoResource(videoName, source);
            };
            videoPlayer.waitForFirstFrame = true;
            videoPlayer.targetMaterialRenderer.enabled = false;
            videoPlayer.Prepare();
            // The name becomes playable only after preparation finishes; a duplicate videoName
            // makes Dictionary.Add throw.
            await Awaiters.Until(() => videoPlayer.isPrepared);
            gameVideoDic.Add(videoName, videoPlayer);
        }

        protected void ClearVideoResource(string videoName, VideoPlayer video)
        {
            // The "video_" + name entry must already exist in ResourceRef. With a count of 2, one
            // finish leaves 1 and keeps the player; the next reaches 0 and releases the asset,
            // forgets it everywhere and destroys the player object.
            if (loadedGameInfo != null && loadedGameInfo.VideoResources.TryGetValue(videoName, out var asset))
            {
                var key = "video_" + videoName;
                loadedGameInfo.ResourceRef[key] -= 1;
                if (loadedGameInfo.ResourceRef[key] <= 0)
                {
                    asset.Release();
                    loadedGameInfo.Assets.Remove(asset);
                    loadedGameInfo.VideoResources.Remove(videoName);
                    gameVideoDic.Remove(videoName);
                    DestroyImmediate(video.gameObject);
                }
                else 
                {
                    // While references remain, the player is kept and its children are moved to
                    // the SceneStage layer.
                    foreach (Transform child in video.transform)
                    {
                        child.gameObject.layer = LayerMask.NameToLayer("SceneStage");
                    }
                }
            }
        }

        void ClearAllVideos()
        {
            foreach (var video in gameVideoDic.Values)
            {
                // Skips players whose objects are already destroyed, which Unity reports as null.
                if (video != null)
                {
                    DestroyImmediate(video.gameObject);
                }
            }
        }

        VideoPlayer GetVideoPlayer()
        {
            // The prefab needs a child named FullScreenRender, which SetVideoPlayerScale scales,
            // and a VideoPlayer component on its root.
            var go = GameObject.Instantiate(loadedGameInfo.VideoPlayerAsset.asset as GameObject);
            go.transform.Find("FullScreenRender").SetVideoPlayerScale();
            return go.GetComponent<VideoPlayer>();
        }

        protected virtual void PlayAudio(TeltavikAudioSource audioSource)
        {
            audioSource.Play();
        }

        /// <summary>
        /// Routes the five subscribed event types to the owning game's handlers; the game owns one
        /// instance and uses it for both subscribing and unsubscribing.
        /// </summary>
        private class Listener :
            HMEventListener<HMScoreEndEvent>,
            HMEventListener<HMNoteReachEvent>,
            HMEventListener<HMNoteEndEvent>,
            HMEventListener<HMGamePauseEvent>,
            HMEventListener<HMGameResumeEvent>
        {
            HMBaseGamePlay gamePlay;

            public Listener(HMBaseGamePlay gamePlay)
            {
                this.gamePlay = gamePlay;
            }

            public void OnHMEvent(HMScoreEndEvent eventType)
            {
                gamePlay.OnHMEvent(eventType);
            }

            public void OnHMEvent(HMNoteReachEvent eventType)
            {
                // A reached note can carry both a video and an audio action; each runs on its own,
                // and empty action values are skipped.
                if (gamePlay.isPlayVideo && eventType.NoteInfo.HasAction(HMNoteAction.PLAY_VIDEO))
                {
                    var videoName = eventType.NoteInfo.GetActionValue(HMNoteAction.PLAY_VIDEO);

                    if (!string.IsNullOrEmpty(videoName))
                    {
                        gamePlay.OnPlayVideo(videoName);
                    }
                }

                if (gamePlay.isPlayAudio && eventType.NoteInfo.HasAction(HMNoteAction.PLAY_AUDIO))
                {
                    var audioName = eventType.NoteInfo.GetActionValue(HMNoteAction.PLAY_AUDIO);

                    if (!string.IsNullOrEmpty(audioName))
                    {
                        gamePlay.OnPlayAudio(audioName);
                    }
                }
            }

            public void OnHMEvent(HMNoteEndEvent eventType)
            {
                // Settlement starts only for notes that end with a SETTLEMENT action.
                if (eventType.NoteInfo.HasAction(HMNoteAction.SETTLEMENT))
                {
                    gamePlay.DoSettlement(eventType.NoteInfo);
                }
            }

            public void OnHMEvent(HMGamePauseEvent eventType)
            {
                gamePlay.OnGamePause();
            }

            public void OnHMEvent(HMGameResumeEvent eventType)
            {
                gamePlay.OnResumeSpawn();
            }
        }
    }
}
