using UnityEngine;

namespace DaldeZo.VelsaTec.UI
{
    /// <summary>
    /// The star of HMR_FX_FlyingStar: PlayFlyStar flies it on an arc from where it stands to the
    /// target in the given seconds, then hides it until the next settlement.
    /// </summary>
    public class SettlementFlyStar : MonoBehaviour
    {
        [Header("弧线高度")] public float ArcHeight = 2f;

        private bool inited;
        private bool flying;
        private Vector3 startPosition;
        private Transform target;
        private float duration;
        private float elapsed;

        private void Awake()
        {
            Init();
            if (!flying)
            {
                gameObject.SetActive(false);
            }
        }

        private void Init()
        {
            if (inited)
            {
                return;
            }

            inited = true;
            startPosition = transform.position;
        }

        public void PlayFlyStar(Transform target, float duration)
        {
            Init();
            this.target = target;
            this.duration = Mathf.Max(duration, 0.0001f);
            elapsed = 0;
            flying = true;
            transform.position = startPosition;
            gameObject.SetActive(true);
        }

        private void Update()
        {
            if (!flying)
            {
                return;
            }

            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            Vector3 end = target != null ? target.position : startPosition;
            Vector3 control = (startPosition + end) * 0.5f + Vector3.up * ArcHeight;
            // Quadratic Bezier from the start through the raised middle to the target.
            transform.position = (1 - t) * (1 - t) * startPosition + 2 * (1 - t) * t * control + t * t * end;
            if (t >= 1)
            {
                flying = false;
                gameObject.SetActive(false);
            }
        }
    }
}
