/*
 * Shows one marker for an evaluation result by activating a single entry of resultList and hiding
 * all others. NONE picks entry 2, EXCELLENT picks entry 1, and every other result picks entry 0,
 * so the list needs at least three objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{

    public class RhythmTrainerCyclePoint : MonoBehaviour
    {
        [SerializeField] List<GameObject> resultList;

        private void SetIndex(int selectIndex)
        {
            int count = resultList.Count;
            for (int i = 0; i < count; i++)
            {
                resultList[i].SetActive(false);
            }
            resultList[selectIndex].SetActive(true);
        }

        public void SetStatus(HMEvaluationResult result)
        {
            int index = 0;
            switch (result)
            {
                case HMEvaluationResult.NONE:
                    index = 2;
                    break;
                case HMEvaluationResult.EXCELLENT:
                    index = 1;
                    break;
                default:
                    index = 0;
                    break;
            }

            SetIndex(index);
        }
    }
}
