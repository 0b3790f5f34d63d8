/*
 * Subscribes to note-reach, evaluation and score-ready events while enabled and unsubscribes on
 * disable. All three handlers have empty bodies, so the events reach this component but change
 * nothing.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.MusicKit;
using Spine.Unity;
using UnityEngine;


namespace DaldeZo.VelsaTec
{
    public class GameMusicCreationGamePlay : MonoBehaviour, HMEventListener<HMNoteReachEvent>, HMEventListener<HMOnEvaluationEvent>, HMEventListener<HMScoreReadyEvent>
    {
        private void OnEnable()
        {
            EventRegister.HMEventStartListening<HMNoteReachEvent>(this);
            EventRegister.HMEventStartListening<HMOnEvaluationEvent>(this);
            EventRegister.HMEventStartListening<HMScoreReadyEvent>(this);
        }

        private void OnDisable()
        {
            // Each stop call mirrors a start call in OnEnable, so a disabled component is no
            // longer registered for any of the three events.
            EventRegister.HMEventStopListening<HMNoteReachEvent>(this);
            EventRegister.HMEventStopListening<HMOnEvaluationEvent>(this);
            EventRegister.HMEventStopListening<HMScoreReadyEvent>(this);
        }


        public void OnHMEvent(HMNoteReachEvent eventType)
        {
        }
        public void OnHMEvent(HMOnEvaluationEvent eventType)
        {
        }

        public void OnHMEvent(HMScoreReadyEvent eventType)
        {
        }
    }
}
