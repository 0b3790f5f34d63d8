// Stand-in of spine-csharp's AnimationState and TrackEntry.
// Tracks of playing and queued animations, their timing, mixing and Start/Interrupt/End/Dispose/Complete events.
// Update advances time (starting queued entries, ending mixed-out and emptied ones); Apply raises Complete.
using System;
using System.Collections.Generic;

namespace Spine
{
    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    public class TrackEntry
    {
        internal float lastTime = -1f;

        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        /// <summary>Seconds (in the previous entry's track time) to wait before this entry starts.</summary>
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        /// <summary>Track time at which the track is cleared; float.MaxValue unless an empty animation set it.</summary>
        public float TrackEnd { get; set; } = float.MaxValue;
        public float AnimationStart { get; set; }
        public float AnimationEnd { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float Alpha { get; set; } = 1f;
        public float MixDuration { get; set; }
        public float MixTime { get; set; }
        public TrackEntry Next { get; internal set; }
        public TrackEntry Previous { get; internal set; }
        public TrackEntry MixingFrom { get; internal set; }
        public TrackEntry MixingTo { get; internal set; }
        public bool IsEmptyAnimation => Animation == AnimationState.EmptyAnimation;

        /// <summary>The animation's time for the track time: wrapped when looping, held at AnimationEnd otherwise.</summary>
        public float AnimationTime
        {
            get
            {
                if (Loop)
                {
                    float duration = AnimationEnd - AnimationStart;
                    return duration == 0 ? AnimationStart : TrackTime % duration + AnimationStart;
                }
                return Math.Min(TrackTime + AnimationStart, AnimationEnd);
            }
        }

        /// <summary>True once the track time has reached the animation's length (stays true while looping).</summary>
        public bool IsComplete => TrackTime >= AnimationEnd - AnimationStart;

        /// <summary>Track time of the next completion: the end of the current loop, or of the animation.</summary>
        public float TrackComplete
        {
            get
            {
                float duration = AnimationEnd - AnimationStart;
                if (duration != 0)
                {
                    if (Loop) return duration * (1 + (int)(TrackTime / duration));
                    if (TrackTime < duration) return duration;
                }
                return TrackTime;
            }
        }

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;

        internal void Raise(AnimationState.EventType type)
        {
            switch (type)
            {
                case AnimationState.EventType.Start: Start?.Invoke(this); break;
                case AnimationState.EventType.Interrupt: Interrupt?.Invoke(this); break;
                case AnimationState.EventType.End: End?.Invoke(this); break;
                case AnimationState.EventType.Dispose: Dispose?.Invoke(this); break;
                case AnimationState.EventType.Complete: Complete?.Invoke(this); break;
            }
        }

        public override string ToString() => Animation == null ? "<none>" : Animation.Name;
    }

    public class AnimationState
    {
        internal enum EventType { Start, Interrupt, End, Dispose, Complete }

        internal static readonly Animation EmptyAnimation = new Animation("<empty>", 0);

        readonly ExposedList<TrackEntry> tracks = new ExposedList<TrackEntry>();
        readonly List<(EventType type, TrackEntry entry)> queue = new List<(EventType, TrackEntry)>();
        bool draining;

        public AnimationState(AnimationStateData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public AnimationStateData Data { get; }
        /// <summary>Current entry per track index; unused indices hold null.</summary>
        public ExposedList<TrackEntry> Tracks => tracks;
        public float TimeScale { get; set; } = 1f;

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;

        public TrackEntry GetCurrent(int trackIndex) => trackIndex >= 0 && trackIndex < tracks.Count ? tracks.Items[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) => SetAnimation(trackIndex, Find(animationName), loop);

        /// <summary>Replaces the track's current entry (which is interrupted and mixed out) and drops its queue.</summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            bool interrupt = true;
            var current = ExpandToIndex(trackIndex);
            if (current != null)
            {
                if (current.lastTime == -1f)
                {
                    // Never applied: drop it at once instead of mixing from it.
                    tracks.Items[trackIndex] = current.MixingFrom;
                    Queue(EventType.Interrupt, current);
                    Queue(EventType.End, current);
                    ClearNext(current);
                    current = current.MixingFrom;
                    interrupt = false;
                }
                else ClearNext(current);
            }
            var entry = NewEntry(trackIndex, animation, loop, current);
            SetCurrent(trackIndex, entry, interrupt);
            Drain();
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay) => AddAnimation(trackIndex, Find(animationName), loop, delay);

        /// <summary>
        /// Queues an animation after the track's last entry. delay > 0 is seconds after the previous entry started;
        /// delay <= 0 starts it when the previous entry completes (its next loop end if looping), minus the mix
        /// duration, plus delay. On an empty track it starts at once (after a positive delay).
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            var last = ExpandToIndex(trackIndex);
            if (last != null)
                while (last.Next != null) last = last.Next;
            var entry = NewEntry(trackIndex, animation, loop, last);
            if (last == null)
            {
                SetCurrent(trackIndex, entry, true);
                Drain();
                if (delay < 0) delay = 0;
            }
            else
            {
                last.Next = entry;
                entry.Previous = last;
                if (delay <= 0) delay = Math.Max(delay + last.TrackComplete - entry.MixDuration, 0);
            }
            entry.Delay = delay;
            return entry;
        }

        /// <summary>Mixes the track out to the setup pose over mixDuration, then clears it.</summary>
        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            var entry = SetAnimation(trackIndex, EmptyAnimation, false);
            entry.MixDuration = mixDuration;
            entry.TrackEnd = mixDuration;
            return entry;
        }

        public void SetEmptyAnimations(float mixDuration)
        {
            for (int i = 0, n = tracks.Count; i < n; i++)
                if (tracks.Items[i] != null) SetEmptyAnimation(i, mixDuration);
        }

        /// <summary>Ends the track's current and mixing entries at once and disposes its queue.</summary>
        public void ClearTrack(int trackIndex)
        {
            if (trackIndex >= tracks.Count) return;
            var current = tracks.Items[trackIndex];
            if (current == null) return;
            Queue(EventType.End, current);
            ClearNext(current);
            for (var entry = current; entry.MixingFrom != null;)
            {
                var from = entry.MixingFrom;
                Queue(EventType.End, from);
                entry.MixingFrom = null;
                from.MixingTo = null;
                entry = from;
            }
            tracks.Items[trackIndex] = null;
            Drain();
        }

        public void ClearTracks()
        {
            bool wasDraining = draining;
            draining = true;
            for (int i = 0, n = tracks.Count; i < n; i++) ClearTrack(i);
            tracks.Clear();
            draining = wasDraining;
            Drain();
        }

        /// <summary>Advances every track by delta seconds (times TimeScale): delays, queued entries, mixes, track ends.</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                var current = tracks.Items[i];
                if (current == null) continue;
                float currentDelta = delta * current.TimeScale;
                if (current.Delay > 0)
                {
                    current.Delay -= currentDelta;
                    if (current.Delay > 0) continue;
                    currentDelta = -current.Delay;
                    current.Delay = 0;
                }
                var next = current.Next;
                if (next != null)
                {
                    float nextTime = current.lastTime - next.Delay;
                    if (nextTime >= 0)
                    {
                        // The queued entry takes over, keeping the time by which its start was passed.
                        next.Delay = 0;
                        next.TrackTime += current.TimeScale == 0 ? 0 : (nextTime / current.TimeScale + delta) * next.TimeScale;
                        current.TrackTime += currentDelta;
                        SetCurrent(i, next, true);
                        for (var e = next; e.MixingFrom != null; e = e.MixingFrom) e.MixTime += delta;
                        continue;
                    }
                }
                else if (current.lastTime >= current.TrackEnd && current.MixingFrom == null)
                {
                    tracks.Items[i] = null;
                    Queue(EventType.End, current);
                    ClearNext(current);
                    continue;
                }
                if (current.MixingFrom != null && UpdateMixingFrom(current, delta))
                {
                    var from = current.MixingFrom;
                    current.MixingFrom = null;
                    if (from != null) from.MixingTo = null;
                    for (; from != null; from = from.MixingFrom) Queue(EventType.End, from);
                }
                current.TrackTime += currentDelta;
            }
            Drain();
        }

        /// <summary>Raises Complete for entries that reached an end since the last Apply (there is no pose to set).</summary>
        public bool Apply(Skeleton skeleton)
        {
            if (skeleton == null) throw new ArgumentNullException(nameof(skeleton));
            bool applied = false;
            for (int i = 0; i < tracks.Count; i++)
            {
                var current = tracks.Items[i];
                if (current == null || current.Delay > 0) continue;
                applied = true;
                QueueCompletes(current, true);
            }
            Drain();
            return applied;
        }

        /// <summary>Queues Complete when the entry passed an end since it was last applied; entries being mixed out
        /// (deepest first) raise it too while the mix has a duration.</summary>
        void QueueCompletes(TrackEntry entry, bool events)
        {
            if (entry.MixingFrom != null) QueueCompletes(entry.MixingFrom, entry.MixDuration > 0);
            float duration = entry.AnimationEnd - entry.AnimationStart;
            bool complete;
            if (entry.Loop)
                complete = duration == 0 || (int)(entry.TrackTime / duration) > Math.Max(0, (int)(entry.lastTime / duration));
            else complete = entry.TrackTime >= duration && entry.lastTime < duration;
            if (complete && events) Queue(EventType.Complete, entry);
            entry.lastTime = entry.TrackTime;
        }

        bool UpdateMixingFrom(TrackEntry to, float delta)
        {
            var from = to.MixingFrom;
            if (from == null) return true;
            bool finished = UpdateMixingFrom(from, delta);
            if (to.lastTime != -1f && to.MixTime >= to.MixDuration)
            {
                // The mix is over: the entry mixed out ends.
                to.MixingFrom = from.MixingFrom;
                if (from.MixingFrom != null) from.MixingFrom.MixingTo = to;
                from.MixingTo = null;
                Queue(EventType.End, from);
                return finished;
            }
            from.TrackTime += delta * from.TimeScale;
            to.MixTime += delta;
            return false;
        }

        void SetCurrent(int index, TrackEntry current, bool interrupt)
        {
            var from = ExpandToIndex(index);
            tracks.Items[index] = current;
            current.Previous = null;
            if (from != null)
            {
                if (interrupt) Queue(EventType.Interrupt, from);
                current.MixingFrom = from;
                from.MixingTo = current;
                current.MixTime = 0;
            }
            Queue(EventType.Start, current);
        }

        TrackEntry NewEntry(int trackIndex, Animation animation, bool loop, TrackEntry last) => new TrackEntry
        {
            TrackIndex = trackIndex,
            Animation = animation,
            Loop = loop,
            AnimationEnd = animation.Duration,
            MixDuration = last == null ? 0 : Data.GetMix(last.Animation, animation),
        };

        TrackEntry ExpandToIndex(int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), "trackIndex must be >= 0.");
            if (index < tracks.Count) return tracks.Items[index];
            tracks.Resize(index + 1);
            return null;
        }

        void ClearNext(TrackEntry entry)
        {
            for (var next = entry.Next; next != null; next = next.Next) Queue(EventType.Dispose, next);
            entry.Next = null;
        }

        Animation Find(string animationName) =>
            Data.SkeletonData.FindAnimation(animationName) ?? throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));

        void Queue(EventType type, TrackEntry entry)
        {
            queue.Add((type, entry));
            if (type == EventType.End) queue.Add((EventType.Dispose, entry));
        }

        /// <summary>Raises queued events, the entry's handlers before the state's. Events queued by handlers run in the same pass.</summary>
        void Drain()
        {
            if (draining) return;
            draining = true;
            try
            {
                for (int i = 0; i < queue.Count; i++)
                {
                    var (type, entry) = queue[i];
                    entry.Raise(type);
                    switch (type)
                    {
                        case EventType.Start: Start?.Invoke(entry); break;
                        case EventType.Interrupt: Interrupt?.Invoke(entry); break;
                        case EventType.End: End?.Invoke(entry); break;
                        case EventType.Dispose: Dispose?.Invoke(entry); break;
                        case EventType.Complete: Complete?.Invoke(entry); break;
                    }
                }
            }
            finally
            {
                queue.Clear();
                draining = false;
            }
        }
    }
}
