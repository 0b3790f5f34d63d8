using System;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine;

namespace DaldeZo.VelsaTec.Timeline
{
    // A PlayableTrack is a Project asset that Timeline uses to generate playable content.
    // TrackClipType can only contain PlayableAsset-derived classes.
    [Serializable]
    [TrackColor(0.847f, 0.2666f, 0.23529f)]
    [TrackClipType(typeof(HMAScriptPlayableAsset))]
    public class HMAScriptPlayableTrack : TrackAsset
    {
        // Factory method that generates a playable based on this asset
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var director = go.GetComponent<PlayableDirector>();

            // The mixer gets the track clips and the director so that it can schedule each input
            // clip.
            var playable = ScriptPlayable<HMASchedulerPlayableBehaviour>.Create(graph, inputCount);
            var behaviour = playable.GetBehaviour();
            if (behaviour != null)
            {
                behaviour.director = director;
                behaviour.clips = GetClips();
            }
            return playable;
        }
    }
}
