/*
 * Base for beat-driven swings: Init starts at a bpm, Stop halts them.
 */
using UnityEngine;

namespace DaldeZo.VelsaTec
{
    public abstract class YoYoSwayBase : MonoBehaviour
    {
        public abstract void Init(int bpm);
        public abstract void Stop();
    }
}
