/*
 * A music-game player character that replaces the runner engine's per-frame update with nothing
 * and reacts only to its main action. Each main action is judged either by the time-based
 * evaluator singleton or, when that is off, by enabling the 2D box collider for 0.05 seconds. It
 * can also play a short jump tween up to JumpHeight above the start height and back. While enabled
 * it listens for MMGameEvent and calls GameStart when the event named "GameStart" arrives.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using MoreMountains.InfiniteRunnerEngine;
using MoreMountains.Tools;


namespace DaldeZo.VelsaTec.MusicKit {
    public class HMCharacter : PlayableCharacter,
        HMEventListener<MMGameEvent>
    {
        /// <summary>
        /// When true, timing decides each hit and the collider stays disabled.
        /// </summary>
        public bool UseTimeBasedEvaluator = true;
        public float JumpHeight;
        private BoxCollider2D boxCollider2D;
        private float maxY, orginalY;

        protected override void Start()
        {
            SelfInit();

            // A kinematic body is not moved by physics, so only the jump tween changes the
            // character's position.
            if (_rigidbodyInterface != null)
            {
                _rigidbodyInterface.IsKinematic(true);
            }

            // Rest and peak heights are taken once from the starting position; moving the
            // character later does not update them.
            maxY = transform.position.y + JumpHeight;
            orginalY = transform.position.y;
        }

        private void SelfInit()
        {
            boxCollider2D = GetComponent<BoxCollider2D>();
            if (boxCollider2D != null)
            {
                boxCollider2D.enabled = false;
            }
        }

        protected override void Update()
        {
            /* no-op to prevent execution*/
        }

        public override void MainActionStart()
        {
            if (UseTimeBasedEvaluator)
            {
                Singleton<HMEvaluator>.Instance.Evaluate(false);
            }
            else if (boxCollider2D != null)
            {
                boxCollider2D.enabled = true;
                StartCoroutine(WaitDisbleCollider());
            }

            if (JumpHeight > 0)
            {
                transform.DOPause();
                // Durations scale with the distance left. With JumpHeight 2 the full rise takes
                // 0.2 s; pressing again halfway up pauses the running tweens and rises the
                // remaining 1 unit in 0.1 s.
                transform.DOMoveY(maxY, (maxY - transform.position.y) / JumpHeight * 0.2f).OnComplete(() =>
                {
                    transform.DOMoveY(orginalY, (transform.position.y - orginalY) / JumpHeight * 0.2f);
                });
            }
        }

        private IEnumerator WaitDisbleCollider()
        {
            yield return new WaitForSeconds(0.05f);
            boxCollider2D.enabled = false;
        }

        public override void MainActionEnd()
        {
        }

        protected override void UpdateAllMecanimAnimators()
        {
            base.UpdateAllMecanimAnimators();
        }

        public virtual void GameStart()
        {
        }

        public virtual void OnHMEvent(MMGameEvent gameEvent)
        {
            if (gameEvent.EventName == "GameStart")
            {
                GameStart();
            }
        }
        
        protected virtual void OnEnable() {
            EventRegister.HMEventStartListening<MMGameEvent>(this);
        }
        
        protected virtual void OnDisable() {
            EventRegister.HMEventStopListening<MMGameEvent>(this);
        }
    }
}
