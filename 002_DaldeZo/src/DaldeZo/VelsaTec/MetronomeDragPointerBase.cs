/*
 * Shared contract for tempo pointers: take a value range, then display a given BPM.
 */
using UnityEngine;

namespace DaldeZo.VelsaTec
{
    public abstract class MetronomeDragPointerBase : MonoBehaviour
    {
        public abstract void Init(float maxValue, float minValue);
        public abstract void SetBpm(int Bpm);
    }
}
