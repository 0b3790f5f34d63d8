using UnityEngine;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// The public, parameterless method lets an animation event call it.
    /// </summary>
    public class DemoGhost : MonoBehaviour
    {
        /// <summary>
        /// On animation end, we disable our ghost
        /// </summary>
        public virtual void OnAnimationEnd()
        {
            gameObject.SetActive(false);
        }
    }
}
