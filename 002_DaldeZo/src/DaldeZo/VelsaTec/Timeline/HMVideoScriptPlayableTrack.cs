/*
 * Lets a Timeline track of video clips stop each clip's video once the director's time leaves that
 * clip's window. This covers the director being dragged or scrubbed as well as normal playback.
 * The track builds a scheduler playable whose behaviour receives the track's director and clip
 * list. On every frame the behaviour walks the clips alongside the mixer inputs and stops any
 * video outside its clip range, including the clip's preload time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace DaldeZo.VelsaTec.Timeline
{
    //自定义一个视频音频轨道并重写mixer为解决自动滚动问题
    //音频轨道道被禁用的视频轨道的音频会一直播放
    [Serializable]
    [TrackClipType(typeof(HMVideoScriptPlayableAsset))]
    [TrackBindingType(typeof(VideoController))]
    [TrackColor(0.2f, 0.40392f, 0.83921f)]
    public class HMVideoScriptPlayableTrack : TrackAsset
    {
        //TrackAsset基类实现
        override public Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            PlayableDirector playableDirector = go.GetComponent<PlayableDirector>();
            // The mixer gets one input per clip (inputCount), and the scheduler later reads them
            // back as HMVideoPlayableBehaviour inputs.
            ScriptPlayable<HMVideoSchedulerPlayableBehaviour> scriptPlayable  = ScriptPlayable<HMVideoSchedulerPlayableBehaviour>.Create(graph, inputCount);
            HMVideoSchedulerPlayableBehaviour playableBehaviour = scriptPlayable.GetBehaviour();
            if (playableBehaviour != null)
            {
                playableBehaviour.director = playableDirector;
                // ProcessFrame pairs the n-th clip from GetClips() with input port n, so clip
                // order must match the input port order.
                playableBehaviour.clips = GetClips();
            }
            return scriptPlayable;
        }

        public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            base.GatherProperties(director, driver);
        }
    }
    public class HMVideoSchedulerPlayableBehaviour: PlayableBehaviour
    {
        IEnumerable<TimelineClip> m_Clips;
        PlayableDirector m_Director;

        internal PlayableDirector director
        {
            get { return m_Director; }
            set { m_Director = value; }
        }

        internal IEnumerable<TimelineClip> clips
        {
            get { return m_Clips; }
            set { m_Clips = value; }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (m_Clips == null)
            {
                return;
            }

            // Port counter advanced in step with the clip enumeration, so clip and input stay
            // paired.
            int inputPort = 0;
            foreach (var item in m_Clips)
            {
                var inputPlayable = (ScriptPlayable<HMVideoPlayableBehaviour>)playable.GetInput(inputPort);
                HMVideoPlayableBehaviour playableBehaviour = inputPlayable.GetBehaviour();
                //如果直接拖动时间轴，director也会回调ProcessFrame,需要根据视频长度停止播放
                if (playableBehaviour != null)
                {
                    // A negative preload time is clamped to 0, so the window never starts after
                    // the clip does.
                    double preloadTime = Math.Max(0.0, playableBehaviour.preloadTime);
                    // Example: start 10, duration 5, preload 2 gives a window of 8 to 15; at a
                    // time of 15 or more, or of 8 or less, the video is stopped.
                    if (m_Director.time >= item.start + item.duration || m_Director.time <= item.start - preloadTime)
                    {
                        playableBehaviour.StopVideo();
                    }
                }
                inputPort++;
            }
        }
    }
}
