/*
 * Keeps one combined delegate per event type. AddListener and RemoveListener fold a listener into
 * it or out of it with Delegate.Combine and Delegate.Remove. Broadcast walks the invocation list
 * and calls only the listeners whose delegate type matches the form of the call.
 */
using System;
using System.Collections.Generic;

namespace DaldeZo.VelsaTec.Common.Manager
{
    /// <summary>
    /// The app's event bus. A listener is a CallBack, or a CallBack of the event's argument type;
    /// listeners may be added or removed while an event is being broadcast.
    /// </summary>
    public class EventCenter : Singleton<EventCenter>
    {
        public enum EventType
        {
            Exit,
            Pause,
            Resume,
            ReStart,
            PlayNextMode,
            TimelinePause,
            TimelineResume,
            HideCoverView,
            BroadMetronomeData,
            MetronomeSetIsPuase,
            MetronomeThemeIndexChange,
            MetronomeLoginOut,
            GetRecommendListByScene_APP_HOME_BUTTON,
            OnLogReceive,
            PERMISSION_GRANTED,
            PERMISSION_DENIED,
            OAID_SUCCESS,
            OAID_FAILED,
            SAVE_PHOTO_SUCCESS,
            SAVE_PHOTO_FAILED,
        }

        public delegate void CallBack();
        public delegate void CallBack<T>(T arg);

        /// <summary>
        /// All listeners of one event type must share one delegate type, since Delegate.Combine
        /// throws ArgumentException when the types differ, as with a CallBack and a
        /// CallBack&lt;int&gt; both on Pause.
        /// </summary>
        private readonly Dictionary<EventType, Delegate> listeners = new Dictionary<EventType, Delegate>();

        private void Add(EventType type, Delegate listener)
        {
            // On a miss current stays null, and Combine(null, listener) returns the listener
            // itself.
            listeners.TryGetValue(type, out var current);
            listeners[type] = Delegate.Combine(current, listener);
        }

        private void Remove(EventType type, Delegate listener)
        {
            if (listeners.TryGetValue(type, out var current))
            {
                // Delegate.Remove drops only the last matching occurrence; removing the last
                // listener stores null, which Broadcast treats as no listeners.
                listeners[type] = Delegate.Remove(current, listener);
            }
        }

        public void AddListener(EventType type, CallBack listener) => Add(type, listener);
        public void AddListener(EventType type, CallBack<string> listener) => Add(type, listener);
        public void AddListener<T>(EventType type, CallBack<T> listener) => Add(type, listener);
        public void RemoveListener(EventType type, CallBack listener) => Remove(type, listener);
        public void RemoveListener(EventType type, CallBack<string> listener) => Remove(type, listener);
        public void RemoveListener<T>(EventType type, CallBack<T> listener) => Remove(type, listener);

        public void Broadcast(EventType type)
        {
            if (listeners.TryGetValue(type, out var current))
            {
                // GetInvocationList returns a fresh array, so a listener added during this
                // broadcast is not called in it and one removed during it is still called; the
                // as-cast skips delegates of any other type.
                foreach (var listener in current?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    (listener as CallBack)?.Invoke();
                }
            }
        }

        public void Broadcast<T>(EventType type, T arg)
        {
            if (listeners.TryGetValue(type, out var current))
            {
                // Only exact CallBack<T> listeners run, with T taken from the call:
                // Broadcast(type, 5) reaches CallBack<int> but not CallBack<long> or a plain
                // CallBack.
                foreach (var listener in current?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    (listener as CallBack<T>)?.Invoke(arg);
                }
            }
        }
    }
}
