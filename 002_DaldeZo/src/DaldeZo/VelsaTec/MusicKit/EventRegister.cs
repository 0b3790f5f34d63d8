/*
 * Extension methods let an HMEventListener subscribe or unsubscribe itself for its struct event
 * type by passing itself to HMEventManager's add or remove.
 */
namespace DaldeZo.VelsaTec.MusicKit
{
    public static class EventRegister
    {
        public delegate void Delegate<T>(T eventType);
        public static void HMEventStartListening<EventType>(this HMEventListener<EventType> caller) where EventType : struct
        {
            HMEventManager.AddListener<EventType>(caller);
        }
        public static void HMEventStopListening<EventType>(this HMEventListener<EventType> caller) where EventType : struct
        {
            HMEventManager.RemoveListener<EventType>(caller);
        }
    }
}
