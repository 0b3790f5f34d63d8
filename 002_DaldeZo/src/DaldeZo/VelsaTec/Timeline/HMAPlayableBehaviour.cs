/*
 * A per-clip behaviour that loads one HMA game ahead of its clip, reshapes the clip so it ends
 * when the first action note should land, and then opens the game once. The scheduler mixer calls
 * LoadHMA every frame up to the clip start and OpenHMA after it. isLoading, loadedGame and
 * isOpened make both calls take effect only once. While the graph runs, it listens for
 * HMScoreSwitchEvent and sets each later score's delay from the authored timecodes.
 */
using System;
using UnityEngine.Playables;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine.Timeline;
using UnityEngine.Video;

namespace DaldeZo.VelsaTec.Timeline
{
    // A behaviour that is attached to a playable
    public class HMAPlayableBehaviour : PlayableBehaviour, HMEventListener<HMScoreSwitchEvent>
    {
        internal PlayableDirector director
        {
            get { return m_Director; }
            set { m_Director = value; }
        }

        public HMGameEnum gameEnum;
        public ExposedReference<Transform> hmaTransform;
        public bool mute;
        public double delayTime = 0.3;
        public double clipInTime;

        /// <summary>
        /// Holds one timecode per score, parsed by GetSecondsFromTimecode; index 0 positions the
        /// clip and later indexes time the score switches.
        /// </summary>
        public List<string> firstActionNoteTimecodes;

        bool isLoading; //判断是否正在加载中
        HMLoadedGameInfo loadedGame;
        PlayableDirector m_Director;
        bool isOpened; // 是否已经发送OpenHMA开播乐谱了

        public override void PrepareFrame(Playable playable, FrameData info)
        {
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }

        public void OpenHMA()
        {
            // Does nothing until LoadHMA has produced a game, and isOpened stops repeated
            // per-frame calls from opening it twice.
            if (loadedGame != null && !isOpened)
            {
                isOpened = true;
                Log.Print(
                    $"OpenHMA time={director.time}, HMA={gameEnum.FastEnumToString()}");
                Singleton<TimelineManager>.Instance.GetCurrentTimelineController()
                    .OpenHMA(gameEnum.FastEnumToString(), (float)this.delayTime);
                if (_hmaTransform != null)
                {
                    Singleton<HMGameManager>.Instance.SetParent(_hmaTransform);
                }
            }
        }

        internal async void LoadHMA(TimelineClip clip)
        {
            // Outside play mode, and while a load is pending or done, the per-frame calls return
            // at once, so only the first call loads.
            if (!Application.isPlaying)
            {
                return;
            }
            if (loadedGame != null)
            {
                return;
            }
            if (isLoading)
            {
                return;
            }
            isLoading = true;
            loadedGame = await Singleton<TimelineManager>.Instance.GetCurrentTimelineController().LoadHMA(gameEnum.FastEnumToString());
            // The clip's settings go to every loaded game.
            if (loadedGame != null)
            {
                loadedGame.FromTimeline = true;
                loadedGame.GameEnum = gameEnum;
                loadedGame.Parent = _hmaTransform;
                loadedGame.Mute = this.mute;
                loadedGame.DelayTime = (float)this.delayTime;
                loadedGame.ClipInTime = (float)this.clipInTime;
            }
            if (loadedGame != null && loadedGame.LoadedScores != null && loadedGame.LoadedScores.Count > 0 &&
                firstActionNoteTimecodes != null && firstActionNoteTimecodes.Count > 0)
            {
                var firstScore = loadedGame.LoadedScores[0];
                var firstActionNoteSeconds = GetSecondsFromTimecode(firstActionNoteTimecodes[0]);
                // Places the clip so it ends at the first note. A note at 10 s with reach time 2 s
                // and delay 0.3 s gives start 7.7 s and duration 2.3 s, so the clip ends at 10.0
                // s. If the subtraction goes negative, the start clamps to 0 and the clip ends
                // after the note.
                clip.start = Math.Max(0, firstActionNoteSeconds - firstScore.FirstActionNoteReachTime - delayTime);
                clip.duration = firstScore.FirstActionNoteReachTime + delayTime;
            }
            // isLoading is reset only after the await completes; if the load returned null, the
            // next frame tries again.
            isLoading = false;
            Log.Print(
                $"LoadHMA director.time={director.time}, HMA={gameEnum.FastEnumToString()}, clip.start={clip.start}, clip.duration={clip.duration}");
        }

        private double GetSecondsFromTimecode(string timecode)
        {
            if (string.IsNullOrEmpty(timecode))
            {
                return 0;
            }
            var fps = (director.playableAsset as TimelineAsset).editorSettings.frameRate;
            var strings = timecode.Split(':');
            // A bare number counts frames, so "45" at 30 fps gives 1.5 s. With a colon the form is
            // seconds:frames, so "3:15" gives 3 + 15/30 = 3.5 s.
            if (strings.Length == 1)
            {
                return double.Parse(strings[0]) / fps;
            }
            else if (strings.Length == 2)
            {
                return int.Parse(strings[0]) + int.Parse(strings[1]) / fps;
            }
            else
            {
                Debug.LogError("Bad HMA timecode format");
                return 0;
            }
        }

        private Transform _hmaTransform;
        public override void OnGraphStart(Playable playable)
        {
            this.HMEventStartListening<HMScoreSwitchEvent>();
            // Resolved once per graph start through the graph's resolver; LoadHMA and OpenHMA then
            // use it as the game's parent.
            _hmaTransform = hmaTransform.Resolve(playable.GetGraph().GetResolver());
        }

        public override void OnGraphStop(Playable playable)
        {
            this.HMEventStopListening<HMScoreSwitchEvent>();
        }

        public override void OnPlayableDestroy(Playable playable)
        {

        }

        private void SyncVideoToPlayable(Playable playable)
        {
           
        }

        public void OnHMEvent(HMScoreSwitchEvent eventType)
        {
            // Only switches within this clip's own loaded game are handled.
            if (eventType.LoadedScore == null || eventType.LoadedScore.LoadedGame != loadedGame)
            {
                return;
            }
            var seqInGame = eventType.SeqInGame;

            if (seqInGame == 0)
            {
                // The first score keeps the clip's fixed delay, because the clip itself was placed
                // around its first note.
                eventType.LoadedScore.DelayTime = (float)this.delayTime;
            }
            else if (firstActionNoteTimecodes != null && loadedGame.LoadedScores != null &&
                seqInGame < firstActionNoteTimecodes.Count && firstActionNoteTimecodes.Count <= loadedGame.LoadedScores.Count)
            {
                // Later scores need a timecode at their index and no more timecodes than loaded
                // scores. The delay is the time left until the note minus its reach time: a note
                // at 40 s with the director at 35 s and reach 2 s gives 3 s, and a late switch
                // clamps to 0.
                var firstActionNoteSeconds = GetSecondsFromTimecode(firstActionNoteTimecodes[seqInGame]);
                var loadedScore = loadedGame.LoadedScores[seqInGame];
                loadedScore.DelayTime = (float)Math.Max(0, firstActionNoteSeconds - director.time - loadedScore.FirstActionNoteReachTime);
            }
        }
    }
}
