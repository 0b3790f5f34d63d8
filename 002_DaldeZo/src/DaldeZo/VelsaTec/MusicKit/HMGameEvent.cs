/*
 * Carries an event name. Trigger reuses one static instance, and because it is a struct, each
 * listener receives a copy.
 */
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public struct HMGameEvent
    {
        public string EventName;

        public HMGameEvent(string newName)
        {
            EventName = newName;
        }

        static HMGameEvent e;
        public static void Trigger(string newName)
        {
            e.EventName = newName;
            HMEventManager.TriggerEvent<HMGameEvent>(e);
        }
    }
}
