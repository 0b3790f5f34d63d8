// Stand-in of MoreMountains.InfiniteRunnerEngine.Spawner, GameManager, LevelManager and ReactivateOnSpawn.
using System;
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.InfiniteRunnerEngine
{
    /// <summary>Takes objects out of the MMObjectPooler on the same GameObject and places them.</summary>
    public class Spawner : MonoBehaviour
    {
        public bool OnlySpawnWhileGameInProgress = true;

        [NonSerialized] protected MMObjectPooler _objectPooler;

        protected virtual void Awake()
        {
            _objectPooler = GetComponent<MMObjectPooler>();
        }

        /// <summary>
        /// Puts a pooled object at the position and activates it; with triggerObjectActivation its MMPoolableObject
        /// is told the spawn is complete and children with ReactivateOnSpawn are switched back on. Null when the
        /// game is not in progress (if required) or the pool has nothing left.
        /// </summary>
        public virtual GameObject Spawn(Vector3 spawnPosition, bool triggerObjectActivation = true)
        {
            if (OnlySpawnWhileGameInProgress && GameManager.Instance.Status != GameManager.GameStatus.GameInProgress)
            {
                return null;
            }
            if (_objectPooler == null)
            {
                _objectPooler = GetComponent<MMObjectPooler>();
            }
            GameObject next = _objectPooler != null ? _objectPooler.GetPooledGameObject() : null;
            if (next == null)
            {
                return null;
            }
            var poolable = next.GetComponent<MMPoolableObject>();
            if (poolable == null)
            {
                throw new Exception(gameObject.name + " is trying to spawn objects that don't have a PoolableObject component.");
            }
            next.transform.position = spawnPosition;
            next.SetActive(true);
            if (triggerObjectActivation)
            {
                poolable.TriggerOnSpawnComplete();
                foreach (Transform child in next.transform)
                {
                    var reactivate = child.GetComponent<ReactivateOnSpawn>();
                    if (reactivate != null)
                    {
                        reactivate.Reactivate();
                    }
                }
            }
            return next;
        }
    }

    public class GameManager : MMSingleton<GameManager>
    {
        public enum GameStatus { BeforeGameStart, GameInProgress, Paused, GameOver, LifeLost }

        [SerializeField]
        GameStatus status = GameStatus.BeforeGameStart;

        public GameStatus Status => status;

        public virtual void SetStatus(GameStatus newStatus)
        {
            status = newStatus;
        }
    }

    public class LevelManager : MMSingleton<LevelManager>
    {
        /// <summary>The playing area, in world space; objects far enough outside it are recycled.</summary>
        public Bounds RecycleBounds;

        /// <summary>True when the object lies wholly beyond one side of RecycleBounds by more than the distance (x and y only: the level is 2D).</summary>
        public virtual bool CheckRecycleCondition(Bounds objectBounds, float destroyDistanceBehindBounds)
        {
            float d = destroyDistanceBehindBounds;
            return objectBounds.max.x < RecycleBounds.min.x - d
                || objectBounds.min.x > RecycleBounds.max.x + d
                || objectBounds.max.y < RecycleBounds.min.y - d
                || objectBounds.min.y > RecycleBounds.max.y + d;
        }
    }

    /// <summary>Marks a child (a death animation, a hidden part) to be switched back on when its pooled parent is spawned.</summary>
    public class ReactivateOnSpawn : MonoBehaviour
    {
        public bool ShouldReactivate = true;

        public virtual void Reactivate()
        {
            if (ShouldReactivate)
            {
                gameObject.SetActive(true);
            }
        }
    }
}
