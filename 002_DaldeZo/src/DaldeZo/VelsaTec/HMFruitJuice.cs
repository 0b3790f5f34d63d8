/*
 * Shows a juice level as a sprite whose Y scale and local Y position move between the Min and Max
 * values as a 0 to 1 progress changes. Callers pass a change, not a target. SetProgress applies it
 * at once, ChangeProgress tweens it over Duration, and both drop the request while a tween is
 * running.
 */
using DG.Tweening;
using UnityEngine;

namespace DaldeZo.VelsaTec
{
    public class HMFruitJuice : MonoBehaviour
    {
        public float MaxScale;
        public float MaxYPos;
        
        public float MinScale;
        public float MinYpos;
        
        [SerializeField]
        public float Duration = 0.75f;
        
        float offsetScale;
        float offsetYPos;
        [SerializeField]
        private float curProgress = 1;
        public float CurProgress{get { return curProgress; }}

        bool isPlaying;
        private SpriteRenderer spriteRenderer;
        private void Awake() {
            spriteRenderer = GetComponent<SpriteRenderer>();
            // The ranges are read only here, so later edits to the Min and Max fields have no
            // effect.
            offsetScale = MaxScale - MinScale;
            offsetYPos = MaxYPos - MinYpos;
        }
        
        public void SetProgress(float progress)
        {
            if (isPlaying)
            {
                return;
            }

            var targetValues = CaculateTargetValue(progress);
            transform.localScale = new(transform.localScale.x, transform.localScale.y + targetValues[0], transform.localScale.z);
            transform.localPosition = new(transform.localPosition.x, transform.localPosition.y + targetValues[1], transform.localPosition.z);
        }

        public void ChangeProgress(float progress){
            if(isPlaying){
                return;
            }
            isPlaying = true;

            var targetValues = CaculateTargetValue(progress);

            // isPlaying clears only when the scale tween ends; the move tween uses the same
            // Duration.
            transform.DOScaleY(transform.localScale.y + targetValues[0], Duration).OnComplete(() =>
            {
                isPlaying = false;
            });
            transform.DOLocalMoveY(transform.localPosition.y + targetValues[1], Duration);
        }
        
        /// <summary>
        /// Adds the change to curProgress, clamps the sum to 0..1 and returns offsets for the part
        /// actually applied. Example: scale range 0.2 to 1, progress 0.5 and a change of +0.75
        /// clamp at 1, so step 0.5 gives +0.4 scale.
        /// </summary>
        private float[] CaculateTargetValue(float progress)
        {
            var old = curProgress;
            curProgress += progress;
            if (curProgress >= 1)
            {
                curProgress = 1;
            }
            else if (curProgress <= 0)
            {
                curProgress = 0;
            }

            float step = Mathf.Abs(old - curProgress);
            float targetScaleY = offsetScale * step;
            float targetYPos = offsetYPos * step;
            //判断是果汁变多还是变少,用正值和负值确定
            int sign = progress >= 0 ? 1 : -1;
            targetScaleY *= sign;
            targetYPos *= sign;
            return new[] { targetScaleY, targetYPos };
        }
        
        public void SetColor(Color color)
        {
            spriteRenderer.color = color;
        }
    }
}
