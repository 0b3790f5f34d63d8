// Stand-in of UnityEngine.Playables (graph, playables, behaviours, assets) and of UnityEngine's exposed references.
// A graph is a set of nodes with weighted inputs; an evaluation runs PrepareFrame from the roots down over playing
// nodes, then ProcessFrame over each output's subtree (inputs first) with the output's player data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct PropertyName : IEquatable<PropertyName>
    {
        readonly string value;

        public PropertyName(string name) { value = name ?? ""; }

        public static bool IsNullOrEmpty(PropertyName prop) => string.IsNullOrEmpty(prop.value);
        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public static bool operator ==(PropertyName a, PropertyName b) => a.Equals(b);
        public static bool operator !=(PropertyName a, PropertyName b) => !a.Equals(b);
        public bool Equals(PropertyName other) => (value ?? "") == (other.value ?? "");
        public override bool Equals(object other) => other is PropertyName p && Equals(p);
        public override int GetHashCode() => (value ?? "").GetHashCode();
        public override string ToString() => value ?? "";
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }

    /// <summary>A reference from an asset to a scene object, looked up by name in the resolver (the director). A GameObject
    /// registered for a component reference gives its component of type T.</summary>
    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                var value = resolver.GetReferenceValue(exposedName, out bool valid);
                // When the table holds a valid entry that is a GameObject and T is a component
                // type, this stub returns that object's T component. Unity's
                // ExposedReference.Resolve casts the entry to T directly, so the same entry gives
                // null there.
                if (valid) return value as T ?? (value is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent(typeof(T)) as T : null);
            }
            return defaultValue as T;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1, Delayed = 2 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

    public struct FrameData
    {
        public enum EvaluationType { Evaluate, Playback }

        public ulong frameId { get; internal set; }
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public float effectiveWeight { get; internal set; }
        public double effectiveSpeed { get; internal set; }
        public EvaluationType evaluationType { get; internal set; }
        public bool seekOccurred { get; internal set; }
        public bool timeLooped { get; internal set; }
        public bool timeHeld { get; internal set; }
        public PlayState effectivePlayState { get; internal set; }
    }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    [Serializable]
    public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() => MemberwiseClone();
    }

    internal sealed class PlayableNode
    {
        public GraphData graph;
        public IPlayableBehaviour behaviour;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public readonly List<float> weights = new List<float>();
        public readonly List<PlayableNode> outputs = new List<PlayableNode>();
        public double time, previousTime, speed = 1, duration = double.MaxValue;
        public PlayState state = PlayState.Playing;
        public bool done, destroyed, effectiveOn, graphStarted;

        public Playable AsPlayable => new Playable(new PlayableHandle(this));
    }

    internal sealed class PlayableOutputData
    {
        public PlayableNode source;
        public Object referenceObject;
        public object userData;
        public bool hasUserData;
    }

    internal sealed class GraphData
    {
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
        public readonly List<PlayableOutputData> outputs = new List<PlayableOutputData>();
        public IExposedPropertyTable resolver;
        public Func<Object, object> bindingResolver;
        public DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
        public string name;
        public bool valid = true, playing, started, ownedByDirector;
        public ulong frameId;
        public FrameData context;

        public PlayableNode AddNode(IPlayableBehaviour behaviour, int inputCount)
        {
            if (!valid) throw new InvalidOperationException("The PlayableGraph is invalid");
            var node = new PlayableNode { graph = this, behaviour = behaviour };
            for (int i = 0; i < inputCount; i++)
            {
                node.inputs.Add(null);
                node.weights.Add(0f);
            }
            nodes.Add(node);
            return node;
        }

        public IEnumerable<PlayableNode> Roots => nodes.Where(n => !n.destroyed && n.outputs.Count == 0);

        public static void Call(PlayableNode node, Action<IPlayableBehaviour, Playable> action)
        {
            if (node.behaviour == null) return;
            try { action(node.behaviour, node.AsPlayable); }
            catch (Exception e) { Debug.LogException(e); }
        }

        FrameData Info(PlayableNode node, float weight, float effectiveWeight, double speed)
        {
            var info = context;
            info.frameId = frameId;
            info.weight = weight;
            info.effectiveWeight = effectiveWeight;
            info.effectiveSpeed = speed;
            info.deltaTime = (float)(context.deltaTime * speed);
            info.effectivePlayState = playing && node.state == PlayState.Playing ? PlayState.Playing : PlayState.Paused;
            return info;
        }

        /// <summary>Sends OnBehaviourPlay/OnBehaviourPause when a node starts or stops being played (its own state and the graph's).</summary>
        public void SyncEffective(PlayableNode node)
        {
            bool on = valid && playing && !node.destroyed && node.state == PlayState.Playing;
            if (on == node.effectiveOn) return;
            node.effectiveOn = on;
            var info = Info(node, 1f, 1f, node.speed);
            if (on) Call(node, (b, p) => b.OnBehaviourPlay(p, info));
            else Call(node, (b, p) => b.OnBehaviourPause(p, info));
        }

        void StartNodes()
        {
            started = true;
            foreach (var n in nodes.ToArray())
            {
                if (n.graphStarted || n.destroyed) continue;
                n.graphStarted = true;
                Call(n, (b, p) => b.OnGraphStart(p));
            }
        }

        public void SetPlaying(bool value)
        {
            if (!valid) return;
            playing = value;
            if (value) StartNodes();
            context.deltaTime = 0f;
            foreach (var n in nodes.ToArray()) SyncEffective(n);
        }

        public void StopGraph()
        {
            SetPlaying(false);
            if (!started) return;
            started = false;
            foreach (var n in nodes.ToArray())
            {
                if (!n.graphStarted) continue;
                n.graphStarted = false;
                Call(n, (b, p) => b.OnGraphStop(p));
            }
        }

        public void Destroy()
        {
            if (!valid) return;
            StopGraph();
            foreach (var n in nodes.ToArray()) DestroyNode(n);
            valid = false;
            PlayablesRuntime.Unregister(this);
        }

        public void DestroyNode(PlayableNode n)
        {
            if (n.destroyed) return;
            n.state = PlayState.Paused;
            SyncEffective(n);
            Call(n, (b, p) => b.OnPlayableDestroy(p));
            n.destroyed = true;
            for (int i = 0; i < n.inputs.Count; i++)
            {
                n.inputs[i]?.outputs.Remove(n);
                n.inputs[i] = null;
            }
            foreach (var o in n.outputs.ToArray())
                for (int i = 0; i < o.inputs.Count; i++)
                    if (o.inputs[i] == n) o.inputs[i] = null;
            n.outputs.Clear();
        }

        /// <summary>One evaluation: advance playing nodes' time when asked, PrepareFrame from the roots, ProcessFrame per output.</summary>
        public void Evaluate(float deltaTime, bool advance, FrameData.EvaluationType type, bool seek = false, bool looped = false, bool held = false)
        {
            if (!valid) return;
            frameId++;
            if (!started) StartNodes();
            context = new FrameData { deltaTime = deltaTime, evaluationType = type, seekOccurred = seek, timeLooped = looped, timeHeld = held };
            foreach (var n in nodes.ToArray())
            {
                if (!n.graphStarted && !n.destroyed)
                {
                    n.graphStarted = true;
                    Call(n, (b, p) => b.OnGraphStart(p));
                }
                SyncEffective(n);
            }
            if (advance)
            {
                foreach (var n in nodes.ToArray())
                {
                    if (n.destroyed || n.state != PlayState.Playing) continue;
                    n.previousTime = n.time;
                    n.time += deltaTime * n.speed;
                    if (n.duration != double.MaxValue && n.time >= n.duration) n.done = true;
                }
            }
            foreach (var root in Roots.ToArray()) Prepare(root, 1f, 1f, root.speed, new HashSet<PlayableNode>());
            foreach (var output in outputs.ToArray())
            {
                if (output.source == null || output.source.destroyed) continue;
                object data = output.hasUserData ? output.userData : bindingResolver?.Invoke(output.referenceObject);
                Process(output.source, 1f, 1f, output.source.speed, data, new HashSet<PlayableNode>());
            }
        }

        void Prepare(PlayableNode node, float weight, float effective, double speed, HashSet<PlayableNode> seen)
        {
            if (node.destroyed || node.state != PlayState.Playing || !seen.Add(node)) return;
            var info = Info(node, weight, effective, speed);
            Call(node, (b, p) => b.PrepareFrame(p, info));
            for (int i = 0; i < node.inputs.Count; i++)
            {
                var input = node.inputs[i];
                if (input != null) Prepare(input, node.weights[i], effective * node.weights[i], speed * input.speed, seen);
            }
        }

        void Process(PlayableNode node, float weight, float effective, double speed, object playerData, HashSet<PlayableNode> seen)
        {
            if (node.destroyed || node.state != PlayState.Playing || !seen.Add(node)) return;
            for (int i = 0; i < node.inputs.Count; i++)
            {
                var input = node.inputs[i];
                if (input != null) Process(input, node.weights[i], effective * node.weights[i], speed * input.speed, playerData, seen);
            }
            var info = Info(node, weight, effective, speed);
            Call(node, (b, p) => b.ProcessFrame(p, info, playerData));
        }
    }

    public struct PlayableHandle : IEquatable<PlayableHandle>
    {
        internal readonly PlayableNode node;
        internal PlayableHandle(PlayableNode node) { this.node = node; }

        public static PlayableHandle Null => default;
        public bool IsValid() => node != null && !node.destroyed && node.graph.valid;
        public bool Equals(PlayableHandle other) => node == other.node;
        public override bool Equals(object other) => other is PlayableHandle h && Equals(h);
        public override int GetHashCode() => node?.GetHashCode() ?? 0;
        public static bool operator ==(PlayableHandle a, PlayableHandle b) => a.node == b.node;
        public static bool operator !=(PlayableHandle a, PlayableHandle b) => a.node != b.node;
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        readonly PlayableHandle handle;
        internal Playable(PlayableHandle handle) { this.handle = handle; }

        public static Playable Null => default;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(new PlayableHandle(graph.Data.AddNode(null, inputCount)));

        public PlayableHandle GetHandle() => handle;
        public bool IsPlayableOfType<T>() where T : struct, IPlayable
        {
            var t = typeof(T);
            if (t == typeof(Playable)) return handle.IsValid();
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ScriptPlayable<>) && t.GetGenericArguments()[0].IsInstanceOfType(handle.node?.behaviour);
        }
        public Type GetPlayableType() => handle.node?.behaviour != null ? typeof(ScriptPlayable<>).MakeGenericType(handle.node.behaviour.GetType()) : typeof(Playable);
        public bool Equals(Playable other) => handle == other.handle;
        public override bool Equals(object other) => other is Playable p && Equals(p);
        public override int GetHashCode() => handle.GetHashCode();
    }

    public struct ScriptPlayable<T> : IPlayable, IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        readonly PlayableHandle handle;
        internal ScriptPlayable(PlayableHandle handle)
        {
            if (handle.node != null && !(handle.node.behaviour is T))
                throw new InvalidCastException($"Incompatible handle: {handle.node.behaviour?.GetType().Name ?? "Playable"} is not a ScriptPlayable<{typeof(T).Name}>");
            this.handle = handle;
        }

        public static ScriptPlayable<T> Null => default;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Make(graph, new T(), inputCount);

        /// <summary>The behaviour is a copy of template (a fresh T when template is null), as Unity clones it.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var behaviour = template == null ? new T() : template is ICloneable c ? (T)c.Clone() : template;
            return Make(graph, behaviour, inputCount);
        }

        static ScriptPlayable<T> Make(PlayableGraph graph, T behaviour, int inputCount)
        {
            var node = graph.Data.AddNode(behaviour, inputCount);
            var playable = new ScriptPlayable<T>(new PlayableHandle(node));
            GraphData.Call(node, (b, p) => b.OnPlayableCreate(p));
            return playable;
        }

        public T GetBehaviour() => handle.node?.behaviour as T;
        public PlayableHandle GetHandle() => handle;
        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.handle);
        public static explicit operator ScriptPlayable<T>(Playable playable) => new ScriptPlayable<T>(playable.GetHandle());
        public bool Equals(ScriptPlayable<T> other) => handle == other.handle;
        public override bool Equals(object other) => other is ScriptPlayable<T> p && Equals(p);
        public override int GetHashCode() => handle.GetHashCode();
    }

    public static class PlayableExtensions
    {
        static PlayableNode Node<U>(U playable) where U : struct, IPlayable
        {
            var node = playable.GetHandle().node;
            if (node == null || node.destroyed || !node.graph.valid) throw new InvalidOperationException("This Playable is invalid (null or destroyed)");
            return node;
        }

        public static bool IsNull<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().node == null;
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().IsValid();
        public static void Destroy<U>(this U playable) where U : struct, IPlayable
        {
            var node = Node(playable);
            node.graph.DestroyNode(node);
        }
        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable => new PlayableGraph(Node(playable).graph);
        public static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable => Node(playable).state;
        public static void Play<U>(this U playable) where U : struct, IPlayable => SetState(Node(playable), PlayState.Playing);
        public static void Pause<U>(this U playable) where U : struct, IPlayable => SetState(Node(playable), PlayState.Paused);

        internal static void SetState(PlayableNode node, PlayState state)
        {
            if (node.state == state) return;
            node.state = state;
            node.graph.SyncEffective(node);
        }

        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable => Node(playable).speed;
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).speed = value;
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => Node(playable).duration;
        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).duration = value;
        public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable).time;
        public static double GetPreviousTime<U>(this U playable) where U : struct, IPlayable => Node(playable).previousTime;
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            var node = Node(playable);
            node.previousTime = value;
            node.time = value;
        }
        public static bool IsDone<U>(this U playable) where U : struct, IPlayable => Node(playable).done;
        public static void SetDone<U>(this U playable, bool value) where U : struct, IPlayable => Node(playable).done = value;

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => Node(playable).inputs.Count;
        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
        {
            var node = Node(playable);
            while (node.inputs.Count > value)
            {
                node.inputs[^1]?.outputs.Remove(node);
                node.inputs.RemoveAt(node.inputs.Count - 1);
                node.weights.RemoveAt(node.weights.Count - 1);
            }
            while (node.inputs.Count < value)
            {
                node.inputs.Add(null);
                node.weights.Add(0f);
            }
        }
        public static int GetOutputCount<U>(this U playable) where U : struct, IPlayable => Node(playable).outputs.Count;

        /// <summary>The playable connected at the port; Playable.Null for an empty or missing port.</summary>
        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable
        {
            var node = Node(playable);
            if (inputPort < 0 || inputPort >= node.inputs.Count || node.inputs[inputPort] == null) return Playable.Null;
            return node.inputs[inputPort].AsPlayable;
        }
        public static Playable GetOutput<U>(this U playable, int outputPort) where U : struct, IPlayable
        {
            var node = Node(playable);
            return outputPort >= 0 && outputPort < node.outputs.Count ? node.outputs[outputPort].AsPlayable : Playable.Null;
        }
        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            var node = Node(playable);
            return inputIndex >= 0 && inputIndex < node.weights.Count ? node.weights[inputIndex] : 0f;
        }
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            var node = Node(playable);
            if (inputIndex < 0 || inputIndex >= node.weights.Count) throw new ArgumentOutOfRangeException(nameof(inputIndex));
            node.weights[inputIndex] = weight;
        }
        public static void SetInputWeight<U, V>(this U playable, V input, float weight) where U : struct, IPlayable where V : struct, IPlayable
        {
            var node = Node(playable);
            int index = node.inputs.IndexOf(input.GetHandle().node);
            if (index >= 0) node.weights[index] = weight;
        }
        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f) where U : struct, IPlayable where V : struct, IPlayable
        {
            playable.GetGraph().Connect(sourcePlayable, sourceOutputIndex, playable, inputIndex);
            playable.SetInputWeight(inputIndex, weight);
        }
        public static void DisconnectInput<U>(this U playable, int inputPort) where U : struct, IPlayable => playable.GetGraph().Disconnect(playable, inputPort);
        public static int AddInput<U, V>(this U playable, V sourcePlayable, int sourceOutputIndex, float weight = 0f) where U : struct, IPlayable where V : struct, IPlayable
        {
            int index = playable.GetInputCount();
            playable.SetInputCount(index + 1);
            playable.ConnectInput(index, sourcePlayable, sourceOutputIndex, weight);
            return index;
        }
    }

    public struct PlayableGraph
    {
        readonly GraphData data;
        internal PlayableGraph(GraphData data) { this.data = data; }

        internal GraphData Data => data != null && data.valid ? data : throw new InvalidOperationException("The PlayableGraph is invalid");

        public static PlayableGraph Create() => Create(null);
        public static PlayableGraph Create(string name) => new PlayableGraph(new GraphData { name = name });

        public bool IsValid() => data != null && data.valid;
        public void Destroy() => data?.Destroy();
        public string GetEditorName() => data?.name;
        public IExposedPropertyTable GetResolver() => data?.resolver;
        public void SetResolver(IExposedPropertyTable value) => Data.resolver = value;
        public int GetPlayableCount() => data == null ? 0 : data.nodes.Count(n => !n.destroyed);
        public int GetRootPlayableCount() => data == null ? 0 : data.Roots.Count();
        public Playable GetRootPlayable(int index)
        {
            var root = data?.Roots.ElementAtOrDefault(index);
            return root == null ? Playable.Null : root.AsPlayable;
        }
        public int GetOutputCount() => data?.outputs.Count ?? 0;
        public bool IsPlaying() => data != null && data.valid && data.playing;
        public bool IsDone() => data == null || data.Roots.All(n => n.done);
        public DirectorUpdateMode GetTimeUpdateMode() => Data.updateMode;
        public void SetTimeUpdateMode(DirectorUpdateMode value) => Data.updateMode = value;

        /// <summary>A graph played on its own (not by a director) is evaluated every frame, its playing nodes advancing in time.</summary>
        public void Play()
        {
            Data.SetPlaying(true);
            if (!data.ownedByDirector) PlayablesRuntime.Register(data);
        }

        public void Stop()
        {
            Data.StopGraph();
            PlayablesRuntime.Unregister(data);
        }

        public void Evaluate() => Evaluate(0f);
        public void Evaluate(float deltaTime) => Data.Evaluate(deltaTime, true, FrameData.EvaluationType.Evaluate);

        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort) where U : struct, IPlayable where V : struct, IPlayable
        {
            var src = source.GetHandle().node;
            var dst = destination.GetHandle().node;
            if (src == null || dst == null || src.destroyed || dst.destroyed) return false;
            if (destinationInputPort < 0) return false;
            if (destinationInputPort >= dst.inputs.Count) destination.SetInputCount(destinationInputPort + 1);
            if (dst.inputs[destinationInputPort] != null) return false;
            dst.inputs[destinationInputPort] = src;
            src.outputs.Add(dst);
            return true;
        }

        public void Disconnect<U>(U input, int inputPort) where U : struct, IPlayable
        {
            var node = input.GetHandle().node;
            if (node == null || inputPort < 0 || inputPort >= node.inputs.Count) return;
            node.inputs[inputPort]?.outputs.Remove(node);
            node.inputs[inputPort] = null;
            node.weights[inputPort] = 0f;
        }

        /// <summary>Adds an output fed by source whose ProcessFrame player data is userData.</summary>
        internal void AddOutput(Playable source, object userData)
        {
            Data.outputs.Add(new PlayableOutputData { source = source.GetHandle().node, userData = userData, hasUserData = true });
        }

        /// <summary>Adds an output whose player data is looked up each frame from its reference object (a track) by the graph's binding resolver.</summary>
        internal void AddBoundOutput(Playable source, Object referenceObject)
        {
            Data.outputs.Add(new PlayableOutputData { source = source.GetHandle().node, referenceObject = referenceObject });
        }
    }

    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = new PlayableBinding[0];
        public static readonly double DefaultDuration = double.PositiveInfinity;

        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public Type outputTargetType { get; internal set; }
    }

    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    [Serializable]
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => PlayableBinding.DefaultDuration;
        public virtual IEnumerable<PlayableBinding> outputs => PlayableBinding.None;
    }

    public interface INotification
    {
        PropertyName id { get; }
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    /// <summary>Per-frame work: directors advance their time, graphs played on their own are evaluated.</summary>
    internal static class PlayablesRuntime
    {
        static readonly List<PlayableDirector> directors = new List<PlayableDirector>();
        static readonly List<GraphData> graphs = new List<GraphData>();

        static PlayablesRuntime()
        {
            PlayerLoop.OnFrame += Tick;
            PlayerLoop.ResetHandlers += () =>
            {
                directors.Clear();
                graphs.Clear();
            };
        }

        public static void Register(PlayableDirector director)
        {
            if (!directors.Contains(director)) directors.Add(director);
        }

        public static void Unregister(PlayableDirector director) => directors.Remove(director);

        public static void Register(GraphData graph)
        {
            if (!graphs.Contains(graph)) graphs.Add(graph);
        }

        public static void Unregister(GraphData graph) => graphs.Remove(graph);

        static float Delta(DirectorUpdateMode mode) => mode == DirectorUpdateMode.GameTime ? Time.deltaTime : mode == DirectorUpdateMode.Manual ? 0f : Time.unscaledDeltaTime;

        static void Tick()
        {
            foreach (var d in directors.ToArray())
            {
                if (ReferenceEquals(d, null) || d.destroyed) { directors.Remove(d); continue; }
                try { d.Tick(Delta(d.timeUpdateMode)); }
                catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var g in graphs.ToArray())
            {
                if (!g.valid) { graphs.Remove(g); continue; }
                if (g.playing && g.updateMode != DirectorUpdateMode.Manual) g.Evaluate(Delta(g.updateMode), true, FrameData.EvaluationType.Playback);
            }
        }
    }
}
