using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// A background layer that scrolls along Direction at Speed on the game clock (HMTimer, so it
    /// stops with the notes when the game pauses), jumping back by LoopLength to repeat; moved
    /// once a frame by HMParallaxUpdater.
    /// </summary>
    public class HMParallax : MonoBehaviour
    {
        public Vector3 Direction = Vector3.left;
        public float Speed = 1f;

        [Header("循环长度，0为不循环")] public float LoopLength = 0f;

        private bool inited;
        private Vector3 startPosition;
        private float distance;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (inited)
            {
                return;
            }

            inited = true;
            startPosition = transform.localPosition;
        }

        public void MoveUpdate()
        {
            Init();
            float deltaTime = Singleton<HMTimer>.Instance.DeltaTime(this);
            if (!gameObject.activeInHierarchy || deltaTime <= 0)
            {
                return;
            }

            distance += Speed * deltaTime;
            if (LoopLength > 0)
            {
                distance = Mathf.Repeat(distance, LoopLength);
            }

            transform.localPosition = startPosition + Direction.normalized * distance;
        }
    }
}
