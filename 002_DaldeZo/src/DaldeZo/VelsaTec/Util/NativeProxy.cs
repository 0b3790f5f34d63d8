/*
 * Turns a native callback string into an EventCenter broadcast. The text before the first
 * semicolon is the event name and the text after it is the content.
 */
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;
using System;
using DaldeZo.VelsaTec.Logs;


namespace DaldeZo.VelsaTec.Util
{
    public class NativeProxy : MonoBehaviour
    {
        public void OnNativeCallback(string message)
        {
            Debug.Log("OnNativeCallback: " + message);

            if (message != null && message.Length > 0)
            {
                // "Name;a;b" broadcasts content "a"; anything after a second semicolon is dropped,
                // and a message with no semicolon gives null content.
                var data = message.Split(';');
                if (Enum.TryParse<EventCenter.EventType>(data[0], out var eventType))
                {
                    string content = null;
                    if (data.Length > 1)
                    {
                        content = data[1];
                    }
                    Singleton<EventCenter>.Instance.Broadcast(eventType, content);
                }
                else
                {
                    Log.Error("Native Message Error!Message:" + message);
                }
            }
        }
    }
}
