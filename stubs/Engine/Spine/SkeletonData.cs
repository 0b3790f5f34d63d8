// Stand-in of spine-csharp's data side: ExposedList, Animation, Skin, SkeletonData, AnimationStateData, Skeleton.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>A list whose backing array is public: Items may be longer than Count and may hold nulls.</summary>
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items;
        public int Count;

        public ExposedList() : this(4) { }
        public ExposedList(int capacity) { Items = new T[Math.Max(capacity, 1)]; }

        public T this[int index]
        {
            get => index < Count ? Items[index] : throw new ArgumentOutOfRangeException(nameof(index));
            set { if (index >= Count) throw new ArgumentOutOfRangeException(nameof(index)); Items[index] = value; }
        }

        public void Add(T item)
        {
            EnsureCapacity(Count + 1);
            Items[Count++] = item;
        }

        /// <summary>Sets Count to newSize; new slots are default, dropped slots are cleared.</summary>
        public ExposedList<T> Resize(int newSize)
        {
            EnsureCapacity(newSize);
            if (newSize < Count) Array.Clear(Items, newSize, Count - newSize);
            Count = newSize;
            return this;
        }

        public void EnsureCapacity(int min)
        {
            if (Items.Length < min) Array.Resize(ref Items, Math.Max(min, Items.Length * 2));
        }

        public void Clear(bool clearArray = true)
        {
            if (clearArray) Array.Clear(Items, 0, Count);
            Count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return Items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Animation
    {
        /// <summary>
        /// An Animation holds only a name and a duration, without the timelines spine-csharp's
        /// Animation is built from, so applying it changes nothing.
        /// </summary>
        public Animation(string name, float duration)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Duration = duration;
        }

        public string Name { get; }
        /// <summary>Length in seconds.</summary>
        public float Duration { get; set; }
        public override string ToString() => Name;
    }

    public class Skin
    {
        public Skin(string name) { Name = name ?? throw new ArgumentNullException(nameof(name)); }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class SkeletonData
    {
        public string Name { get; set; }
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
        public Skin DefaultSkin { get; set; }

        /// <summary>The animation of that name, or null.</summary>
        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            foreach (var a in Animations)
                if (a.Name == animationName) return a;
            return null;
        }

        public Skin FindSkin(string skinName)
        {
            if (skinName == null) throw new ArgumentNullException(nameof(skinName));
            foreach (var s in Skins)
                if (s.Name == skinName) return s;
            return null;
        }

        public override string ToString() => Name ?? base.ToString();
    }

    /// <summary>Mix durations between pairs of animations, used when one animation replaces another on a track.</summary>
    public class AnimationStateData
    {
        readonly Dictionary<(Animation, Animation), float> mixes = new Dictionary<(Animation, Animation), float>();

        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData ?? throw new ArgumentNullException(nameof(skeletonData));
        }

        public SkeletonData SkeletonData { get; }
        public float DefaultMix { get; set; }

        public void SetMix(string fromName, string toName, float duration)
        {
            var from = SkeletonData.FindAnimation(fromName) ?? throw new ArgumentException("Animation not found: " + fromName, nameof(fromName));
            var to = SkeletonData.FindAnimation(toName) ?? throw new ArgumentException("Animation not found: " + toName, nameof(toName));
            SetMix(from, to, duration);
        }

        public void SetMix(Animation from, Animation to, float duration)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));
            mixes[(from, to)] = duration;
        }

        /// <summary>The mix set for the pair, else DefaultMix.</summary>
        public float GetMix(Animation from, Animation to)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));
            return mixes.TryGetValue((from, to), out var d) ? d : DefaultMix;
        }
    }

    /// <summary>An instance of skeleton data: its skin and tint. There are no bones to pose in the stand-in.</summary>
    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public SkeletonData Data { get; }
        /// <summary>Null means the data's default skin.</summary>
        public Skin Skin { get; private set; }
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;

        public void SetSkin(string skinName)
        {
            var skin = Data.FindSkin(skinName) ?? throw new ArgumentException("Skin not found: " + skinName, nameof(skinName));
            SetSkin(skin);
        }

        /// <summary>
        /// This only stores the skin. spine-csharp's SetSkin also attaches the new skin's
        /// attachments to the slots, which the Skeleton here lacks.
        /// </summary>
        public void SetSkin(Skin newSkin) => Skin = newSkin;
    }
}
