// Stand-in of MoreMountains.Tools object pooling: MMObjectPooler, MMMultipleObjectPooler and MMPoolableObject.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// Keeps inactive copies of prefabs under a holder GameObject (the "waiting pool") and hands out an inactive one
    /// on request; an object goes back to the pool by being deactivated.
    /// </summary>
    public abstract class MMObjectPooler : MonoBehaviour
    {
        /// <summary>When set the holder is made a child of the pooler, else it is a root object of its own.</summary>
        public bool NestWaitingPool;

        [NonSerialized] protected GameObject _waitingPool;

        protected virtual void Awake()
        {
            FillObjectPool();
        }

        public abstract GameObject GetPooledGameObject();

        /// <summary>Creates the pooled objects; a pool already filled is left as it is.</summary>
        public virtual void FillObjectPool()
        {
        }

        protected virtual string DetermineObjectPoolName() => "[" + GetType().Name + "] " + name;

        protected virtual void CreateWaitingPool()
        {
            if (_waitingPool != null)
            {
                return;
            }
            _waitingPool = new GameObject(DetermineObjectPoolName());
            if (NestWaitingPool)
            {
                _waitingPool.transform.SetParent(transform, false);
            }
        }

        protected GameObject AddOneObjectToThePool(GameObject original)
        {
            if (original == null)
            {
                return null;
            }
            CreateWaitingPool();
            var copy = Instantiate(original, _waitingPool.transform);
            copy.SetActive(false);
            copy.name = original.name;
            return copy;
        }

        protected virtual void OnDestroy()
        {
            if (_waitingPool != null)
            {
                Destroy(_waitingPool);
            }
        }
    }

    [Serializable]
    public class MMMultipleObjectPoolerObject
    {
        public GameObject GameObjectToPool;
        public int PoolSize;
        public bool PoolCanExpand = true;
        public bool Enabled = true;

        [NonSerialized] internal List<GameObject> Instances = new List<GameObject>();
    }

    public enum MMMultipleObjectPoolerMethods { OriginalOrder, RandomBetweenObjects }

    public class MMMultipleObjectPooler : MMObjectPooler
    {
        public List<MMMultipleObjectPoolerObject> Pool;
        public MMMultipleObjectPoolerMethods PoolingMethod = MMMultipleObjectPoolerMethods.OriginalOrder;

        [NonSerialized] bool _filled;
        [NonSerialized] int _next;

        public override void FillObjectPool()
        {
            if (_filled || Pool == null || Pool.Count == 0)
            {
                return;
            }
            _filled = true;
            foreach (var entry in Pool)
            {
                entry.Instances ??= new List<GameObject>();
                if (!entry.Enabled)
                {
                    continue;
                }
                for (int i = 0; i < entry.PoolSize; i++)
                {
                    var go = AddOneObjectToThePool(entry.GameObjectToPool);
                    if (go != null)
                    {
                        entry.Instances.Add(go);
                    }
                }
            }
        }

        /// <summary>
        /// An inactive object of the next entry (entries taken in turn, or at random); an entry with none left grows
        /// if it may, else the other entries are tried. Null when nothing is available.
        /// </summary>
        public override GameObject GetPooledGameObject()
        {
            FillObjectPool();
            if (Pool == null || Pool.Count == 0)
            {
                return null;
            }
            int start = PoolingMethod == MMMultipleObjectPoolerMethods.RandomBetweenObjects ? UnityEngine.Random.Range(0, Pool.Count) : _next % Pool.Count;
            for (int pass = 0; pass < 2; pass++)
            {
                for (int k = 0; k < Pool.Count; k++)
                {
                    int index = (start + k) % Pool.Count;
                    var entry = Pool[index];
                    if (!entry.Enabled)
                    {
                        continue;
                    }
                    entry.Instances ??= new List<GameObject>();
                    entry.Instances.RemoveAll(x => x == null);
                    GameObject found = pass == 0 ? entry.Instances.Find(x => !x.activeSelf) : null;
                    if (found == null && pass == 1 && entry.PoolCanExpand)
                    {
                        found = AddOneObjectToThePool(entry.GameObjectToPool);
                        if (found != null)
                        {
                            entry.Instances.Add(found);
                        }
                    }
                    if (found != null)
                    {
                        _next = index + 1;
                        return found;
                    }
                }
            }
            return null;
        }
    }

    public class MMPoolableObject : MonoBehaviour
    {
        public enum WaysToDetermineBounds { Collider, Collider2D, Renderer, Undefined }

        public delegate void Events();

        [field: NonSerialized]
        public event Events OnSpawnComplete;

        public WaysToDetermineBounds BoundsBasedOn = WaysToDetermineBounds.Collider2D;
        /// <summary>Size used for Undefined bounds (or when the chosen component is missing).</summary>
        public Vector3 Size;
        /// <summary>Seconds after which the object returns to its pool by itself; 0 keeps it until Destroy.</summary>
        public float LifeTime;

        protected virtual void OnEnable()
        {
            if (LifeTime > 0f)
            {
                Invoke(nameof(Destroy), LifeTime);
            }
        }

        protected virtual void OnDisable()
        {
            CancelInvoke(nameof(Destroy));
        }

        /// <summary>Returns the object to its pool: it is deactivated, not destroyed.</summary>
        public virtual void Destroy()
        {
            gameObject.SetActive(false);
        }

        public virtual void TriggerOnSpawnComplete()
        {
            OnSpawnComplete?.Invoke();
        }

        /// <summary>World bounds from the component chosen by BoundsBasedOn (the stand-in has no 3D colliders; Collider falls back to Size).</summary>
        public virtual Bounds GetBounds()
        {
            switch (BoundsBasedOn)
            {
                case WaysToDetermineBounds.Collider2D:
                    var collider2D = GetComponent<Collider2D>();
                    if (collider2D != null)
                    {
                        return collider2D.bounds;
                    }
                    break;
                case WaysToDetermineBounds.Renderer:
                    var renderer = GetComponent<Renderer>();
                    if (renderer != null)
                    {
                        return renderer.bounds;
                    }
                    break;
            }
            return new Bounds(transform.position, Size);
        }
    }
}
