namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// Common type of every HMEventListener&lt;T&gt;, so HMEventManager can keep listeners of all event
    /// types in one table.
    /// </summary>
    public interface HMEventListenerBase
    {
    }

    /// <summary>
    /// 目前event一旦触发，通过obsever，所有的callback都会收到。想要观测某个EventType只能自己在回调中判断下。
    /// </summary>
    public interface HMEventListener<T> : HMEventListenerBase
    {
        /// <summary>
        /// Every listener of T gets every event of T. To react to one kind only, check the value
        /// inside this method.
        /// </summary>
        void OnHMEvent(T eventType);
    }
}
