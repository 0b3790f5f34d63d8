// Stand-in of spine-unity's components SkeletonRenderer, SkeletonAnimation and SkeletonGraphic.
// Each holds a skeleton and an AnimationState built from the SkeletonDataAsset, advanced once a frame
// (PlayerLoop.OnFrame) by deltaTime * timeScale while the component is active and enabled. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    internal interface ISpineAnimated
    {
        void Tick();
    }

    /// <summary>Advances every initialized skeleton component once a frame, as their Update does in Unity.</summary>
    internal static class SpineTicker
    {
        static readonly List<Behaviour> live = new List<Behaviour>();

        static SpineTicker()
        {
            PlayerLoop.OnFrame += Tick;
            PlayerLoop.ResetHandlers += live.Clear;
        }

        public static void Register(Behaviour component)
        {
            if (!live.Contains(component)) live.Add(component);
        }

        static void Tick()
        {
            live.RemoveAll(b => b == null);
            foreach (var b in live.ToArray())
            {
                if (b == null || !b.isActiveAndEnabled) continue;
                try { ((ISpineAnimated)b).Tick(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static float DeltaTime(bool unscaled) => unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        [NonSerialized] public bool valid;
        [NonSerialized] public Skeleton skeleton;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
        public bool IsValid => valid;

        public virtual void Awake() => Initialize(false);

        public virtual void ClearState()
        {
            valid = false;
            skeleton = null;
        }

        /// <summary>Builds the skeleton from skeletonDataAsset with initialSkinName; overwrite rebuilds a valid one.</summary>
        public virtual void Initialize(bool overwrite, bool quiet = false)
        {
            if (valid && !overwrite) return;
            ClearState();
            if (skeletonDataAsset == null)
            {
                if (!quiet) Debug.LogError($"Missing SkeletonData asset on {name}.");
                return;
            }
            var data = skeletonDataAsset.GetSkeletonData(quiet);
            if (data == null) return;
            var newSkeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") newSkeleton.SetSkin(initialSkinName);
            skeleton = newSkeleton;
            valid = true;
        }
    }

    public class SkeletonAnimation : SkeletonRenderer, ISpineAnimated
    {
        [NonSerialized] public AnimationState state;
        [SerializeField] protected string _animationName;
        public bool loop;
        public float timeScale = 1f;
        public bool unscaledTime;

        public AnimationState AnimationState { get { Initialize(false); return state; } }

        /// <summary>The animation on track 0; setting it plays that animation (with loop) on track 0, or clears the track.</summary>
        public string AnimationName
        {
            get => valid ? state.GetCurrent(0)?.Animation.Name : _animationName;
            set
            {
                var current = valid ? state.GetCurrent(0) : null;
                if (current != null && _animationName == value && current.Animation.Name == value && current.Loop == loop) return;
                _animationName = value;
                if (!valid) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else if (skeleton.Data.FindAnimation(value) is Animation animation) state.SetAnimation(0, animation, loop);
            }
        }

        public override void ClearState()
        {
            base.ClearState();
            state?.ClearTracks();
        }

        /// <summary>Also makes a new AnimationState (the old one's tracks are cleared) and starts AnimationName on track 0.</summary>
        public override void Initialize(bool overwrite, bool quiet = false)
        {
            if (valid && !overwrite) return;
            base.Initialize(overwrite, quiet);
            state = null;
            if (!valid) return;
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(_animationName) && skeleton.Data.FindAnimation(_animationName) is Animation animation)
            {
                state.SetAnimation(0, animation, loop);
                Advance(0);
            }
            SpineTicker.Register(this);
        }

        void Advance(float deltaTime)
        {
            if (!valid) return;
            state.Update(deltaTime * timeScale);
            // Applying the state poses nothing, because the Skeleton here has no bones.
            // spine-unity also updates world transforms and rebuilds the mesh after this.
            state.Apply(skeleton);
        }

        void ISpineAnimated.Tick() => Advance(SpineTicker.DeltaTime(unscaledTime));
    }

    /// <summary>UI variant of SkeletonAnimation. In spine-unity it is a MaskableGraphic; here a MonoBehaviour with its own color.</summary>
    public class SkeletonGraphic : MonoBehaviour, ISpineAnimated
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;
        public bool unscaledTime;
        /// <summary>
        /// The color is only stored: nothing tints the skeleton with it or draws it. In spine-unity
        /// the Graphic color is applied to the generated mesh.
        /// </summary>
        [SerializeField] Color m_Color = Color.white;
        [NonSerialized] Skeleton skeleton;
        [NonSerialized] AnimationState state;

        /// <summary>Tint of the whole skeleton (Graphic.color).</summary>
        public Color color { get => m_Color; set => m_Color = value; }
        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
        public SkeletonData SkeletonData { get { Initialize(false); return skeleton?.Data; } }
        public AnimationState AnimationState { get { Initialize(false); return state; } }
        public bool IsValid => skeleton != null;

        void Awake()
        {
            if (!IsValid) Initialize(false);
        }

        public void Clear()
        {
            state?.ClearTracks();
            state = null;
            skeleton = null;
        }

        /// <summary>Builds skeleton and AnimationState and starts startingAnimation on track 0; overwrite rebuilds.</summary>
        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite) return;
            Clear();
            if (skeletonDataAsset == null) return;
            var data = skeletonDataAsset.GetSkeletonData(false);
            if (data == null) return;
            var newSkeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") newSkeleton.SetSkin(initialSkinName);
            skeleton = newSkeleton;
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(startingAnimation) && data.FindAnimation(startingAnimation) is Animation animation)
            {
                state.SetAnimation(0, animation, startingLoop);
                Advance(0);
            }
            SpineTicker.Register(this);
        }

        void Advance(float deltaTime)
        {
            if (!IsValid) return;
            state.Update(deltaTime * timeScale);
            state.Apply(skeleton);
        }

        void ISpineAnimated.Tick()
        {
            if (!freeze) Advance(SpineTicker.DeltaTime(unscaledTime));
        }
    }
}
