/*
 * An abstract component that shows one of four evaluation markers. Awake collects the markers that
 * are assigned, and ShowResult hides them all before passing the one matching the result to the
 * subclass's DoShow. A result with no matching case leaves every marker hidden.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public abstract class HMGameResult : MonoBehaviour
    {
        public GameObject Excellent;
        public GameObject Good;
        public GameObject Miss;
        public GameObject Poor;

        protected List<GameObject> resultGos = new List<GameObject>();

        /// <summary>
        /// Can receive null when the matching marker field is unassigned, so implementations must
        /// check for it.
        /// </summary>
        protected abstract void DoShow(GameObject go);
        /// <summary>
        /// Subclasses that override this must call base first so that resultGos is filled.
        /// </summary>
        protected virtual void Awake()
        {
            if (Excellent != null)
            {
                resultGos.Add(Excellent);
            }
            if (Good != null)
            {
                resultGos.Add(Good);
            }
            if (Miss != null)
            {
                resultGos.Add(Miss);
            }
            if (Poor != null)
            {
                resultGos.Add(Poor);
            }
        }

        public void ShowResult(HMEvaluationResult result)
        {
            // Hiding every marker first means only the newly chosen one can be visible afterwards.
            foreach (GameObject resultGo in resultGos)
            {
                if (resultGo != null)
                {
                    resultGo.SetActive(false);
                }
            }
            switch (result)
            {
                case HMEvaluationResult.EXCELLENT:
                    DoShow(Excellent);
                    break;
                case HMEvaluationResult.GOOD:
                    DoShow(Good);
                    break;
                case HMEvaluationResult.MISS:
                    DoShow(Miss);
                    break;
                case HMEvaluationResult.POOR:
                    DoShow(Poor);
                    break;
            }
        }
    }
}
