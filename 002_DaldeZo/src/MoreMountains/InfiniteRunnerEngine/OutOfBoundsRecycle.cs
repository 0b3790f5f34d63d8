using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.InfiniteRunnerEngine
{
    /// <summary>
    /// This class detects when a game object is outside of its level bounds, and when it's considered it's the case,
    /// destroys the object's poolable object component.
    /// It does so by comparing the position of the object with the level's bounds.
    /// </summary>
    [RequireComponent (typeof(MMPoolableObject))]
    public class OutOfBoundsRecycle : MonoBehaviour 
    {
        /// The extra distance to add at the level bounds position to get the kill level
        public float DestroyDistanceBehindBounds = 5f;
    
        /// <summary>
        /// Compares the object's position with the level bounds
        /// </summary>
        protected virtual void Update()
        {
            // RequireComponent keeps the poolable component present, so this lookup is not null;
            // recycling waits until the object is DestroyDistanceBehindBounds beyond the bounds.
            if (LevelManager.Instance.CheckRecycleCondition(GetComponent<MMPoolableObject>().GetBounds(), DestroyDistanceBehindBounds))
            {
                GetComponent<MMPoolableObject>().Destroy();
            }
        }
    }
}
