using System;
using System.Collections.Generic;
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine;

namespace DaldeZo.VelsaTec.Timeline
{
    // A PlayableAsset is a Project asset that Timeline uses to create content in a timeline.
    // A PlayableAsset can create one or more Playables, which are attached to specific tracks.
    //
    // PlayableAssets can also handle data gathered from interaction with the Timeline Editor.
    // This Asset demonstrates how to save and restore user-adjustable properties.
    //
    // To see this script in action, add it as a clip to a track in Timeline's UI
    // Then, select the clip your track in Timeline to tweak its properties.
    //

    [Serializable]
    public class HMAScriptPlayableAsset : PlayableAsset
    {
        /// <summary>
        /// Fields are NotKeyable and copied into the behaviour in CreatePlayable, so changes show
        /// up only when the graph is rebuilt.
        /// </summary>
        [SerializeField] [NotKeyable]
        public HMGameEnum gameEnum;
        [SerializeField] [NotKeyable]
        public ExposedReference<Transform> hmaTransform;
        [SerializeField] [NotKeyable]
        public bool mute;
        [SerializeField] [NotKeyable]
        public double delayTime = 0.3;
        [SerializeField] [NotKeyable]
        public double clipInTime;

        [SerializeField] [NotKeyable]
        public List<string> firstActionNoteTimecodes;

        // Factory method that generates a playable based on this asset
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            // Director comes from the bound GameObject and may be null if it has no
            // PlayableDirector.
            var director = go.GetComponent<PlayableDirector>();
            var playable = ScriptPlayable<HMAPlayableBehaviour>.Create(graph);

            var behaviour = playable.GetBehaviour();
            behaviour.hmaTransform = hmaTransform;
            behaviour.gameEnum = gameEnum;
            behaviour.mute = mute;
            behaviour.delayTime = delayTime;
            behaviour.clipInTime = clipInTime;
            // The list is shared by reference, not copied.
            behaviour.firstActionNoteTimecodes = firstActionNoteTimecodes;
            behaviour.director = director;
            return playable;
        }
    }
}
