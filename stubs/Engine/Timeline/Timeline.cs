// Stand-in of UnityEngine.Timeline: timeline assets with tracks, clips and markers, the playable a timeline builds
// (clip weights 1 inside a clip and 0 outside, clip playables playing only while the time is inside them, markers
// notified as the time passes them), activation tracks and signals (SignalEmitter -> SignalReceiver -> UnityEvent).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NotKeyableAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
        public Color color { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public readonly bool allowAutoCreate;
        public TrackClipTypeAttribute(Type clipClass) : this(clipClass, true) { }
        public TrackClipTypeAttribute(Type clipClass, bool allowAutoCreate)
        {
            inspectedType = clipClass;
            this.allowAutoCreate = allowAutoCreate;
        }
    }

    [Flags]
    public enum TrackBindingFlags { None = 0, AllowCreateComponent = 1, All = AllowCreateComponent }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public readonly TrackBindingFlags flags;
        public TrackBindingTypeAttribute(Type type) : this(type, TrackBindingFlags.All) { }
        public TrackBindingTypeAttribute(Type type, TrackBindingFlags flags)
        {
            this.type = type;
            this.flags = flags;
        }
    }

    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        AutoScale = 32,
        All = Looping | Extrapolation | ClipIn | SpeedMultiplier | Blending | AutoScale
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    /// <summary>Editor preview support: the Timeline window collects properties to restore; nothing collects at run time.</summary>
    public interface IPropertyCollector
    {
        void PushActiveGameObject(GameObject gameObject);
        void PopActiveGameObject();
        void AddFromName(string name);
        void AddFromName(GameObject obj, string name);
    }

    [Serializable]
    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
        public double clipIn { get; set; }
        public double timeScale { get; set; } = 1;
        public Object asset { get; set; }
        public string displayName { get; set; }
        public TrackAsset parentTrack { get; internal set; }
        public ClipCaps clipCaps => asset is ITimelineClipAsset a ? a.clipCaps : ClipCaps.None;

        public TrackAsset GetParentTrack() => parentTrack;
        public double ToLocalTime(double time) => (time - start) * timeScale + clipIn;
        public override string ToString() => displayName;
    }

    public interface IMarker
    {
        double time { get; set; }
        TrackAsset parent { get; }
        void Initialize(TrackAsset parent);
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        public double time { get; set; }
        public TrackAsset parent { get; private set; }
        public virtual void OnInitialize(TrackAsset aPent) { }

        void IMarker.Initialize(TrackAsset parentTrack)
        {
            parent = parentTrack;
            OnInitialize(parentTrack);
        }
    }

    [Flags]
    public enum NotificationFlags { TriggerInEditMode = 1, Retroactive = 2, TriggerOnce = 4 }

    public interface INotificationOptionProvider
    {
        NotificationFlags flags { get; }
    }

    [Serializable]
    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] internal List<TimelineClip> m_Clips = new List<TimelineClip>();
        [SerializeField] internal List<IMarker> m_Markers = new List<IMarker>();

        public bool muted { get; set; }
        public TimelineAsset timelineAsset { get; internal set; }
        public PlayableAsset parent => timelineAsset;
        public bool hasClips => m_Clips.Count > 0;
        public bool isEmpty => m_Clips.Count == 0 && m_Markers.Count == 0;
        public double start => m_Clips.Count == 0 ? 0 : m_Clips.Min(c => c.start);
        public double end
        {
            get
            {
                double e = m_Clips.Count == 0 ? 0 : m_Clips.Max(c => c.end);
                return m_Markers.Count == 0 ? e : Math.Max(e, m_Markers.Max(m => m.time));
            }
        }
        public override double duration => end - start;

        /// <summary>The clips in the order the mixer's inputs were made (never re-sorted: moving a clip keeps its port).</summary>
        public IEnumerable<TimelineClip> GetClips() => new ReadOnlyCollection<TimelineClip>(m_Clips);
        public IEnumerable<IMarker> GetMarkers() => new ReadOnlyCollection<IMarker>(m_Markers);
        public int GetMarkerCount() => m_Markers.Count;
        public IMarker GetMarker(int idx) => m_Markers[idx];

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                var binding = (TrackBindingTypeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TrackBindingTypeAttribute), true);
                yield return new PlayableBinding { streamName = name, sourceObject = this, outputTargetType = binding?.type };
            }
        }

        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = typeof(T).Name;
            double length = ((IPlayableAsset)asset).duration;
            return AddClip(new TimelineClip
            {
                asset = asset,
                start = end,
                duration = double.IsInfinity(length) || length <= 0 ? 5 : length,
                displayName = typeof(T).Name
            });
        }

        public bool DeleteClip(TimelineClip clip)
        {
            if (!m_Clips.Remove(clip)) return false;
            clip.parentTrack = null;
            return true;
        }

        public T CreateMarker<T>(double time) where T : ScriptableObject, IMarker => (T)CreateMarker(typeof(T), time);

        public IMarker CreateMarker(Type type, double time)
        {
            var marker = (IMarker)ScriptableObject.CreateInstance(type);
            marker.time = time;
            return AddMarker(marker);
        }

        public bool DeleteMarker(IMarker marker) => m_Markers.Remove(marker);

        internal TimelineClip AddClip(TimelineClip clip)
        {
            clip.parentTrack = this;
            m_Clips.Add(clip);
            return clip;
        }

        internal IMarker AddMarker(IMarker marker)
        {
            marker.Initialize(this);
            m_Markers.Add(marker);
            return marker;
        }

        /// <summary>A track itself plays nothing; the timeline asks it for a mixer.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => Playable.Null;

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver) { }

        /// <summary>The mixer with input i fed by clip i's playable (weight 0, paused until the time reaches the clip).</summary>
        internal Playable CreateMixerGraph(PlayableGraph graph, GameObject go, List<Playable> clipPlayables)
        {
            var mixer = CreateTrackMixer(graph, go, m_Clips.Count);
            for (int i = 0; i < m_Clips.Count; i++)
            {
                var playable = m_Clips[i].asset is IPlayableAsset a ? a.CreatePlayable(graph, go) : Playable.Null;
                clipPlayables.Add(playable);
                if (!mixer.IsValid() || !playable.IsValid()) continue;
                graph.Connect(playable, 0, mixer, i);
                mixer.SetInputWeight(i, 0f);
                playable.Pause();
            }
            return mixer;
        }
    }

    [Serializable]
    public class TimelineAsset : PlayableAsset, ITimelineClipAsset
    {
        public enum DurationMode { BasedOnClips, FixedLength }

        [Serializable]
        public class EditorSettings
        {
            public double frameRate = 60;
            public float fps { get => (float)frameRate; set => frameRate = value; }
        }

        [SerializeField] internal List<TrackAsset> m_Tracks = new List<TrackAsset>();
        [SerializeField] EditorSettings m_EditorSettings = new EditorSettings();
        [SerializeField] MarkerTrack m_MarkerTrack;

        public EditorSettings editorSettings => m_EditorSettings;
        public DurationMode durationMode { get; set; }
        public double fixedDuration { get; set; }
        public ClipCaps clipCaps => ClipCaps.None;
        public MarkerTrack markerTrack => m_MarkerTrack;

        public override double duration
        {
            get
            {
                if (durationMode == DurationMode.FixedLength) return fixedDuration;
                double d = 0;
                foreach (var t in m_Tracks) d = Math.Max(d, t.end);
                if (m_MarkerTrack != null) d = Math.Max(d, m_MarkerTrack.end);
                return d;
            }
        }

        public int outputTrackCount => m_Tracks.Count;
        public int rootTrackCount => m_Tracks.Count;
        /// <summary>
        /// Both output and root tracks here are the same flat list, since no track holds
        /// sub-tracks. In Unity, the output tracks also include tracks nested inside group tracks,
        /// and they leave out the group tracks themselves, so the two lists and their counts can
        /// differ.
        /// </summary>
        public IEnumerable<TrackAsset> GetOutputTracks() => m_Tracks.ToArray();
        public IEnumerable<TrackAsset> GetRootTracks() => m_Tracks.ToArray();
        public TrackAsset GetOutputTrack(int index) => m_Tracks[index];
        public TrackAsset GetRootTrack(int index) => m_Tracks[index];

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (var track in m_Tracks)
                    foreach (var binding in track.outputs) yield return binding;
                if (m_MarkerTrack != null && m_MarkerTrack.GetMarkerCount() > 0)
                    foreach (var binding in m_MarkerTrack.outputs) yield return binding;
            }
        }

        public T CreateTrack<T>() where T : TrackAsset, new() => CreateTrack<T>(null);
        public T CreateTrack<T>(string trackName) where T : TrackAsset, new() => (T)CreateTrack(typeof(T), trackName);

        public TrackAsset CreateTrack(Type type, string trackName)
        {
            var track = (TrackAsset)ScriptableObject.CreateInstance(type);
            track.name = string.IsNullOrEmpty(trackName) ? type.Name : trackName;
            track.timelineAsset = this;
            m_Tracks.Add(track);
            return track;
        }

        public bool DeleteTrack(TrackAsset track)
        {
            if (!m_Tracks.Remove(track)) return false;
            track.timelineAsset = null;
            return true;
        }

        /// <summary>The timeline's own marker track; its markers notify the director's GameObject.</summary>
        public void CreateMarkerTrack()
        {
            if (m_MarkerTrack != null) return;
            m_MarkerTrack = ScriptableObject.CreateInstance<MarkerTrack>();
            m_MarkerTrack.name = "Markers";
            m_MarkerTrack.timelineAsset = this;
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var root = ScriptPlayable<TimelinePlayable>.Create(graph);
            var timeline = root.GetBehaviour();
            timeline.asset = this;
            foreach (var track in m_Tracks)
            {
                if (track.muted) continue;
                timeline.markerTracks.Add(track);
                if (track is MarkerTrack && !track.hasClips) continue;
                var clipPlayables = new List<Playable>();
                var mixer = track.CreateMixerGraph(graph, go, clipPlayables);
                if (!mixer.IsValid()) continue;
                root.AddInput(mixer, 0, 1f);
                graph.AddBoundOutput(mixer, track);
                timeline.tracks.Add(new TimelinePlayable.TrackEntry { track = track, mixer = mixer, clips = track.m_Clips.ToList(), clipPlayables = clipPlayables });
            }
            if (m_MarkerTrack != null && !m_MarkerTrack.muted) timeline.markerTracks.Add(m_MarkerTrack);
            root.SetDuration(duration);
            return root;
        }
    }

    /// <summary>The root playable of a timeline: each frame it weights and plays or pauses the clips at its time and fires the markers passed.</summary>
    internal sealed class TimelinePlayable : PlayableBehaviour
    {
        internal sealed class TrackEntry
        {
            public TrackAsset track;
            public Playable mixer;
            public List<TimelineClip> clips;
            public List<Playable> clipPlayables;
        }

        internal TimelineAsset asset;
        internal readonly List<TrackEntry> tracks = new List<TrackEntry>();
        internal readonly List<TrackAsset> markerTracks = new List<TrackAsset>();
        readonly HashSet<IMarker> fired = new HashSet<IMarker>();
        bool evaluated;
        double lastTime;

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            double t = playable.GetTime();
            foreach (var entry in tracks)
            {
                int ports = entry.mixer.IsValid() ? entry.mixer.GetInputCount() : 0;
                for (int i = 0; i < entry.clips.Count; i++)
                {
                    if (!playable.IsValid()) return;
                    var clip = entry.clips[i];
                    bool active = clip.start <= t && (t < clip.end || info.timeHeld && t <= clip.end);
                    if (i < ports) entry.mixer.SetInputWeight(i, active ? 1f : 0f);
                    var cp = entry.clipPlayables[i];
                    if (!cp.IsValid()) continue;
                    if (active)
                    {
                        cp.SetTime(clip.ToLocalTime(t));
                        cp.Play();
                    }
                    else cp.Pause();
                }
            }
            // Markers fire only during Playback evaluations, and the TriggerInEditMode flag is
            // never read. In Unity, a notification with TriggerInEditMode also fires when the
            // timeline is evaluated for preview in the editor.
            if (playable.IsValid() && info.evaluationType == FrameData.EvaluationType.Playback) FireMarkers(playable, t, info);
            evaluated = true;
            lastTime = t;
        }

        void FireMarkers(Playable origin, double t, FrameData info)
        {
            bool first = !evaluated || info.seekOccurred;
            foreach (var track in markerTracks)
            {
                foreach (var marker in track.GetMarkers().ToArray())
                {
                    if (!origin.IsValid()) return;
                    if (!(marker is INotification notification)) continue;
                    var flags = marker is INotificationOptionProvider p ? p.flags : 0;
                    double m = marker.time;
                    bool fire;
                    if (first) fire = Math.Abs(m - t) < 1e-9 || (flags & NotificationFlags.Retroactive) != 0 && m < t;
                    else if (info.timeLooped) fire = m > lastTime || m <= t;
                    else fire = m > lastTime && m <= t;
                    if (!fire) continue;
                    if ((flags & NotificationFlags.TriggerOnce) != 0 && !fired.Add(marker)) continue;
                    Notify(origin, track, notification);
                }
            }
        }

        static void Notify(Playable origin, TrackAsset track, INotification notification)
        {
            var binding = origin.GetGraph().Data.bindingResolver?.Invoke(track);
            var go = binding as GameObject ?? (binding as Component)?.gameObject;
            if (go == null) return;
            foreach (var receiver in go.GetComponents<INotificationReceiver>())
            {
                try { receiver.OnNotify(origin, notification, binding); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class MarkerTrack : TrackAsset { }

    [TrackBindingType(typeof(SignalReceiver))]
    public class SignalTrack : MarkerTrack { }

    public class SignalAsset : ScriptableObject { }

    public class SignalEmitter : Marker, INotification, INotificationOptionProvider
    {
        public bool retroactive { get; set; }
        public bool emitOnce { get; set; }
        public SignalAsset asset { get; set; }
        public PropertyName id => new PropertyName(asset == null ? name : asset.name);
        NotificationFlags INotificationOptionProvider.flags =>
            (retroactive ? NotificationFlags.Retroactive : 0) | (emitOnce ? NotificationFlags.TriggerOnce : 0);
    }

    /// <summary>Runs the UnityEvent registered for the SignalAsset of each SignalEmitter it is notified of. Prefabs set one
    /// pair through signal/reaction (their format sets top-level fields); more pairs come through AddReaction.</summary>
    public class SignalReceiver : MonoBehaviour, INotificationReceiver
    {
        public SignalAsset signal;
        public UnityEvent reaction = new UnityEvent();
        public List<SignalAsset> signals = new List<SignalAsset>();
        public List<UnityEvent> events = new List<UnityEvent>();

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            if (!(notification is SignalEmitter emitter) || emitter.asset == null) return;
            if (signal != null && signal == emitter.asset) reaction?.Invoke();
            for (int i = 0; i < signals.Count; i++)
                if (signals[i] == emitter.asset) events[i]?.Invoke();
        }

        public void AddReaction(SignalAsset asset, UnityEvent reaction)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            if (signals.Contains(asset)) throw new ArgumentException($"SignalReceiver already contains a reaction for {asset.name}");
            signals.Add(asset);
            events.Add(reaction);
        }

        public void Remove(SignalAsset asset)
        {
            int i = signals.IndexOf(asset);
            if (i < 0) return;
            signals.RemoveAt(i);
            events.RemoveAt(i);
        }

        public UnityEvent GetReaction(SignalAsset key)
        {
            int i = signals.IndexOf(key);
            return i >= 0 ? events[i] : key != null && key == signal ? reaction : null;
        }

        public IEnumerable<SignalAsset> GetRegisteredSignals() => signal == null ? signals.ToArray() : signals.Prepend(signal).ToArray();
        public int Count() => signals.Count + (signal == null ? 0 : 1);
    }

    public class ActivationPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public ClipCaps clipCaps => ClipCaps.None;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => Playable.Create(graph);
    }

    /// <summary>Keeps its bound GameObject active while the time is inside one of its clips, inactive outside.</summary>
    [TrackClipType(typeof(ActivationPlayableAsset))]
    [TrackBindingType(typeof(GameObject))]
    public class ActivationTrack : TrackAsset
    {
        public enum PostPlaybackState { Active, Inactive, Revert, LeaveAsIs }

        public PostPlaybackState postPlaybackState { get; set; } = PostPlaybackState.LeaveAsIs;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var mixer = ScriptPlayable<ActivationMixer>.Create(graph, inputCount);
            mixer.GetBehaviour().track = this;
            return mixer;
        }

        internal sealed class ActivationMixer : PlayableBehaviour
        {
            public ActivationTrack track;
            GameObject bound;
            bool initial;

            public override void ProcessFrame(Playable playable, FrameData info, object playerData)
            {
                var go = playerData as GameObject;
                if (go == null) return;
                if (!ReferenceEquals(bound, go))
                {
                    bound = go;
                    initial = go.activeSelf;
                }
                bool active = false;
                for (int i = 0; i < playable.GetInputCount(); i++) active |= playable.GetInputWeight(i) > 0f;
                if (go.activeSelf != active) go.SetActive(active);
            }

            public override void OnGraphStop(Playable playable)
            {
                if (bound == null) return;
                switch (track.postPlaybackState)
                {
                    case PostPlaybackState.Active: bound.SetActive(true); break;
                    case PostPlaybackState.Inactive: bound.SetActive(false); break;
                    case PostPlaybackState.Revert: bound.SetActive(initial); break;
                }
            }
        }
    }
}
