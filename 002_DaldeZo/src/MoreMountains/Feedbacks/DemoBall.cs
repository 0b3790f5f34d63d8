/*
 * Disables its GameObject LifeSpan seconds after Start, playing DeathFeedback first if one is
 * assigned.
 */
using System.Collections;
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;

namespace MoreMountains.Feedbacks
{
    public class DemoBall : MonoBehaviour
    {
        public float LifeSpan = 2;
        public MMFeedbacks DeathFeedback;

        protected virtual void Start()
        {
            StartCoroutine(ProgrammedDeath());
        }

        protected virtual IEnumerator ProgrammedDeath()
        {
            yield return MMCoroutine.WaitFor(LifeSpan);
            DeathFeedback?.PlayFeedbacks();
            // Start runs only once per object, so reactivating it later does not restart this
            // timer.
            gameObject.SetActive(false);
        }
    }
}
