// Stand-in of UnityEngine.Playables.PlayableDirector: builds a graph from its playable asset (a TimelineAsset:
// one mixer per track fed by the clips' playables), advances its time every frame while playing and raises
// played/paused/stopped. Bindings (track -> object) and exposed references (name -> object) are serialized lists
// so that prefabs can set them:
//   bindings = [ { track = "Video", value = @Stage/Video:VideoController } ]
//   exposedReferences = [ { name = "GameParent", value = @Stage/GameParent } ]
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour, IExposedPropertyTable, IEnableHandler, IDestroyHandler
    {
        [Serializable]
        public class ExposedReferenceEntry
        {
            public string name;
            public Object value;
        }

        [Serializable]
        public class BindingEntry
        {
            /// <summary>The track's name, used when key is not set (prefab data).</summary>
            public string track;
            public Object key;
            public Object value;
        }

        public PlayableAsset playableAsset { get; set; }
        public bool playOnAwake { get; set; } = true;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public double initialTime { get; set; }
        public List<BindingEntry> bindings = new List<BindingEntry>();
        public List<ExposedReferenceEntry> exposedReferences = new List<ExposedReferenceEntry>();

        [NonSerialized] double currentTime;
        [NonSerialized] PlayableGraph graph;
        [NonSerialized] bool firstFrame, seekPending;

        [field: NonSerialized] public event Action<PlayableDirector> played;
        [field: NonSerialized] public event Action<PlayableDirector> paused;
        [field: NonSerialized] public event Action<PlayableDirector> stopped;

        public double time
        {
            get => currentTime;
            set
            {
                currentTime = value;
                seekPending = true;
            }
        }

        public double duration => playableAsset == null ? 0 : playableAsset.duration;
        public PlayState state => graph.IsPlaying() ? PlayState.Playing : PlayState.Paused;
        public PlayableGraph playableGraph => graph;

        public void Play(PlayableAsset asset)
        {
            if (asset != playableAsset && graph.IsValid()) Stop();
            playableAsset = asset;
            Play();
        }

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            extrapolationMode = mode;
            Play(asset);
        }

        /// <summary>Starts playback: a new graph from the current time when stopped (its first frame evaluates that time without
        /// advancing), or the paused graph again.</summary>
        public void Play()
        {
            if (playableAsset == null || !isActiveAndEnabled) return;
            if (graph.IsPlaying()) return;
            bool fresh = !graph.IsValid();
            if (fresh) BuildGraph();
            if (!graph.IsValid()) return;
            firstFrame = fresh;
            graph.Data.SetPlaying(true);
            PlayablesRuntime.Register(this);
            played?.Invoke(this);
        }

        public void Pause()
        {
            if (!graph.IsPlaying()) return;
            graph.Data.SetPlaying(false);
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (graph.IsValid() && !graph.IsPlaying()) Play();
        }

        /// <summary>Destroys the graph (OnBehaviourPause, OnGraphStop, OnPlayableDestroy), rewinds to initialTime and raises stopped.</summary>
        public void Stop()
        {
            if (!graph.IsValid()) return;
            DestroyGraph();
            currentTime = initialTime;
            stopped?.Invoke(this);
        }

        /// <summary>Evaluates the graph at the current time now (building it, not playing, when there is none).</summary>
        public void Evaluate()
        {
            if (!graph.IsValid()) BuildGraph();
            if (!graph.IsValid()) return;
            SetRootTime(currentTime);
            graph.Data.Evaluate(0f, false, FrameData.EvaluationType.Evaluate, seekPending);
            seekPending = false;
        }

        public void RebuildGraph()
        {
            if (!graph.IsValid()) return;
            bool wasPlaying = graph.IsPlaying();
            DestroyGraph();
            BuildGraph();
            if (wasPlaying && graph.IsValid())
            {
                graph.Data.SetPlaying(true);
                PlayablesRuntime.Register(this);
            }
        }

        /// <summary>
        /// This evaluates at once, whereas the real PlayableDirector defers the evaluation until
        /// later in the frame.
        /// </summary>
        public void DeferredEvaluate() => Evaluate();

        void BuildGraph()
        {
            graph = PlayableGraph.Create(name);
            seekPending = false;
            var data = graph.Data;
            data.ownedByDirector = true;
            data.resolver = this;
            data.updateMode = timeUpdateMode;
            data.bindingResolver = ResolveBinding;
            var root = playableAsset.CreatePlayable(graph, gameObject);
            if (root.IsValid()) root.SetTime(currentTime);
            else if (graph.GetPlayableCount() == 0)
            {
                graph.Destroy();
                graph = default;
            }
        }

        void DestroyGraph()
        {
            PlayablesRuntime.Unregister(this);
            var old = graph;
            graph = default;
            old.Destroy();
        }

        object ResolveBinding(Object key)
        {
            var value = GetGenericBinding(key);
            if (value == null && key is MarkerTrack track && track.timelineAsset != null && track.timelineAsset.markerTrack == track) return gameObject;
            return value;
        }

        void SetRootTime(double t)
        {
            for (int i = 0; i < graph.GetRootPlayableCount(); i++) graph.GetRootPlayable(i).SetTime(t);
        }

        /// <summary>Called once a frame while registered: advances time by dt, wraps at the end, evaluates.</summary>
        internal void Tick(float dt)
        {
            if (!graph.IsPlaying()) return;
            if (!isActiveAndEnabled) return;
            if (timeUpdateMode == DirectorUpdateMode.Manual) return;
            if (firstFrame)
            {
                dt = 0f;
                firstFrame = false;
            }
            double t = currentTime + dt;
            double end = duration;
            bool looped = false, held = false;
            if (t >= end)
            {
                switch (extrapolationMode)
                {
                    case DirectorWrapMode.Loop:
                        t = end > 0 ? t % end : 0;
                        looped = true;
                        break;
                    case DirectorWrapMode.Hold:
                        t = end;
                        held = true;
                        break;
                    default:
                        currentTime = end;
                        EvaluateAt(end, dt, false, false);
                        if (graph.IsValid()) Stop();
                        return;
                }
            }
            EvaluateAt(t, dt, looped, held);
        }

        void EvaluateAt(double t, float dt, bool looped, bool held)
        {
            currentTime = t;
            SetRootTime(t);
            bool seek = seekPending;
            seekPending = false;
            graph.Data.Evaluate(dt, false, FrameData.EvaluationType.Playback, seek, looped, held);
        }

        public Object GetGenericBinding(Object key)
        {
            var entry = FindBinding(key);
            return entry?.value;
        }

        public void SetGenericBinding(Object key, Object value)
        {
            var entry = FindBinding(key);
            if (entry == null) bindings.Add(entry = new BindingEntry { track = key == null ? null : key.name });
            entry.key = key;
            entry.value = value;
        }

        public void ClearGenericBinding(Object key)
        {
            var entry = FindBinding(key);
            if (entry != null) bindings.Remove(entry);
        }

        BindingEntry FindBinding(Object key)
        {
            if (ReferenceEquals(key, null)) return null;
            foreach (var b in bindings)
                if (ReferenceEquals(b.key, key)) return b;
            // Falling back to an entry with no key whose track name matches the key's name is this
            // stub's own rule for prefab data. The real PlayableDirector binds by the track object
            // only.
            foreach (var b in bindings)
                if (ReferenceEquals(b.key, null) && b.track == key.name) return b;
            return null;
        }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            foreach (var e in exposedReferences)
            {
                if (new PropertyName(e.name) != id) continue;
                idValid = true;
                return e.value;
            }
            idValid = false;
            return null;
        }

        public void SetReferenceValue(PropertyName id, Object value)
        {
            foreach (var e in exposedReferences)
            {
                if (new PropertyName(e.name) != id) continue;
                e.value = value;
                return;
            }
            exposedReferences.Add(new ExposedReferenceEntry { name = id.ToString(), value = value });
        }

        public void ClearReferenceValue(PropertyName id) => exposedReferences.RemoveAll(e => new PropertyName(e.name) == id);

        void IEnableHandler.OnEnabledChanged(bool enabled)
        {
            if (enabled)
            {
                if (playOnAwake && playableAsset != null) Play();
            }
            else Stop();
        }

        void IDestroyHandler.OnDestroyed()
        {
            if (graph.IsValid()) Stop();
        }
    }
}
