/*
 * Keeps a registry of listeners for each struct event type and dispatches events to them in the
 * order they subscribed. AddListener creates a type's list on first use and skips a listener that
 * is already in it. RemoveListener takes a listener out and drops the list once it is empty.
 * TriggerEvent calls every listener stored under the event's type. All state lives in one static
 * dictionary keyed by the event type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace  DaldeZo.VelsaTec.MusicKit
{
    [ExecuteAlways]
    public static class HMEventManager
    {
        //订阅者类型与订阅者列表的映射表
        private static Dictionary<Type, List<HMEventListenerBase>> _subscribersList;
        static HMEventManager()
        {
            _subscribersList = new Dictionary<Type, List<HMEventListenerBase>>();
        }

        /// <summary>
        /// Duplicates are found by comparing with == against the stored listeners, so adding the
        /// same listener twice keeps only one entry.
        /// </summary>
        public static void AddListener<HMEvent>(HMEventListener<HMEvent> listener) where HMEvent : struct
        {
            Type eventType = typeof(HMEvent);
            if (!_subscribersList.ContainsKey(eventType))
            {
                _subscribersList[eventType] = new List<HMEventListenerBase>();
            }
            if (!SubscriptionExists(eventType, listener))
            {
                _subscribersList[eventType].Add(listener);
            }
        }
        /// <summary>
        /// Only the first matching entry is removed. Removing a listener that is not registered, or
        /// one whose type has no list, does nothing.
        /// </summary>
        public static void RemoveListener<HMEvent>(HMEventListener<HMEvent> listener) where HMEvent : struct
        {
            Type eventType = typeof(HMEvent);
            if (!_subscribersList.ContainsKey(eventType))
            {
                return;
            }
            List<HMEventListenerBase> subscriberList = _subscribersList[eventType];
            for (int i = 0; i < subscriberList.Count; i++)
            {
                if (subscriberList[i] == listener)
                {
                    subscriberList.Remove(subscriberList[i]);
                    if (subscriberList.Count == 0)
                    {
                        // Once the entry is dropped, a later AddListener makes a new list, which a
                        // TriggerEvent still looping over the old list will not reach.
                        _subscribersList.Remove(eventType);
                    }
                    return;
                }
            }
        }
        public static void TriggerEvent<HMEvent>(HMEvent newEvent) where HMEvent : struct
        {
            List<HMEventListenerBase> list;
            if (!_subscribersList.TryGetValue(typeof(HMEvent), out list))
            {
                return;
            }
            // Reads Count on every pass, so a listener added while the event is being handled is
            // also called in the same pass. A listener that removed itself (or one before it)
            // shifted the rest down one place, so that place is read again.
            for (int i = 0; i < list.Count; i++)
            {
                HMEventListenerBase listener = list[i];
                (listener as HMEventListener<HMEvent>).OnHMEvent(newEvent);
                if (i < list.Count && list[i] != listener)
                {
                    i--;
                }
            }
        }

        private static bool SubscriptionExists(Type type, HMEventListenerBase receiver)
        {
            List<HMEventListenerBase> eventList;
            if (!_subscribersList.TryGetValue(type, out eventList))
                return false;

            bool exists = false;

            for (int i = 0; i < eventList.Count; i++)
            {
                if (eventList[i] == receiver)
                {
                    exists = true;
                    break;
                }
            }

            return exists;
        }
    }
}
