/*
 * Keeps named pools of inactive copies of a prefab loaded through ResManager, so objects are
 * reused instead of being instantiated each time. ObjectPoolManager.Init must run first to create
 * the dictionary and a root object that persists across scenes. TryGetPool then returns the pool
 * stored under a name, or builds one under its own child container. A pool hands out objects from
 * its queue and refills it five at a time when it runs empty. Objects come back through Recycle,
 * or on a timer when recycleTime is positive. DestroyPool destroys the queued objects and the
 * container, then releases the asset.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Common;
using DaldeZo.VelsaTec.Logs;
using UnityEngine;
using VEngine;
using Object = UnityEngine.Object;

namespace DaldeZo.VelsaTec.Common.Manager
{
    public class ObjectPoolData
    {
        internal string objectPath;

        internal string poolName;
        /// <summary>
        /// 对象队列
        /// </summary>
        internal Queue<GameObject> ObjectList;
        /// <summary>
        /// 异步提供者
        /// </summary>
        internal Asset assetRequest;
        /// <summary>
        /// 父级
        /// </summary>
        internal Transform objectContent;
        /// <summary>
        /// 回收时间
        /// </summary>
        internal float recycleTime;

        /// <summary>
        /// 获取对象
        /// </summary>
        public GameObject GetObject()
        {
            // A pool whose Init failed or never ran has no asset, so it hands out nothing.
            if(assetRequest==null)
            {
                return null;
            }

            if (ObjectList.Count<=0)
            {
                // An empty queue grows by five fresh inactive copies, so a request is not refused
                // for lack of objects. For example, a pool made with initCount 10 that has all 10
                // objects out instantiates 5 more on the next call and hands out one of them.
                Add(5);
            }
            GameObject go= ObjectList.Dequeue();
            go.SetActive(true);
            // With a positive recycleTime, each handed-out object is put back in the queue after
            // that many seconds, whether or not the caller is still using it, unless it was
            // recycled already.
            if(recycleTime>0)
            {
                WaitForRecycle(go);
            }
            return go;
        }

        /// <summary>
        /// 增加对象
        /// </summary>
        /// <param name="count">增加数量</param>
        private void Add(int count)
        {
            // Each copy is parented to the pool container and deactivated before it is queued, so
            // queued objects stay hidden until GetObject activates them.
            GameObject prefab = assetRequest.asset as GameObject;
            for (int i = 0; i < count; i++)
            {
                var obj = GameObject.Instantiate(prefab, objectContent);
                obj.SetActive(false);
                ObjectList.Enqueue(obj);
            }
        }
        /// <summary>
        /// 初始化对象池
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="name">名称</param>
        /// <param name="content">父级</param>
        /// <param name="recycleTime">回收时间</param>
        /// <param name="initCount">预加载数量</param>
        /// <returns>this</returns>
        public  ObjectPoolData Init(string path, string name, Transform content,float recycleTime,int initCount)
        {
            // The first call loads the prefab and fixes the pool's settings. A later call on the
            // same instance keeps those settings and only instantiates initCount more copies.
            if (assetRequest == null)
            {
                assetRequest = Singleton<ResManager>.Instance.LoadPrefabAR(path);

                if (assetRequest == null)
                {
                    Log.Error("获取资源失败");
                    // Returning null tells TryGetPool to discard the container it made for this
                    // pool.
                    return null;
                }

                this.recycleTime = recycleTime;
                objectPath = path;
                poolName = name;
                objectContent = content;
                ObjectList= new Queue<GameObject>();
                Add(initCount);
            }
            else
            {
                Add(initCount);
            }

            return this;
        }

        /// <summary>
        /// 回收
        /// </summary>
        /// <param name="go">回收物体</param>
        public void Recycle(GameObject go)
        {
            // Reparenting undoes any SetParent the caller did, so a returned object sits under the
            // pool container again.
            go.transform.SetParent(objectContent);
            go.SetActive(false);
            ObjectList.Enqueue(go);
        }
        /// <summary>
        /// 回收池子
        /// </summary>
        public void Destroy()
        {
            objectPath = null;
            poolName = null;
            // The objects still in the queue are destroyed here. Destroying the container below
            // also removes any children still parented to it, but handed-out objects moved
            // elsewhere survive.
            if(ObjectList!=null&& ObjectList.Count>0)
            {
                foreach (GameObject go in ObjectList)
                {
                    if(go!=null)
                    {
                        Object.Destroy(go);
                    }
                }

                ObjectList = null;
            }

            if(objectContent!=null)
            {
                Object.Destroy(objectContent.gameObject);
                objectContent = null;
            }
            // The asset request is released last, after every queued instance and the container
            // have been passed to Object.Destroy.
            assetRequest.Release();
        }

        private async Task WaitForRecycle(GameObject go)
        {
            await Awaiters.Seconds(recycleTime);
            // An object the caller already recycled is not queued a second time.
            if (!ObjectList.Contains(go))
                Recycle(go);
        }
    }

    public class ObjectPoolManager : Singleton<ObjectPoolManager>
    {
        /// <summary>
        /// Pools are keyed by the name passed to TryGetPool, which is also stored as each pool's
        /// poolName.
        /// </summary>
        public Dictionary<string, ObjectPoolData> PoolDic;
        private Transform poolContent;
        /// <summary>
        /// 初始化字典
        /// </summary>
        public override void Init()
        {
            PoolDic = new Dictionary<string, ObjectPoolData>();
            // Every pool container is created under this one root.
            poolContent = CreateDontDestroy("PoolManager");
        }
        /// <summary>
        /// 尝试获取一个对象池
        /// </summary>
        /// <param name="name">对象池名称</param>
        /// <param name="path">资源路径</param>
        /// <param name="recycleTime">回收时间</param>
        /// <param name="initCount">初始化生成数量，默认10</param>
        public ObjectPoolData TryGetPool(string name,string path, float recycleTime = 0,int initCount=10, int maxCount = 20)
        {
            //如果存在对象池
            ObjectPoolData pool;
            // An existing pool is returned as it is, and the path, recycleTime and initCount
            // passed on this call are ignored for it.
            if(PoolDic.TryGetValue(name,out pool))
            {
                return pool;
            }

            // For name "Bullet" the container is called "BulletPool". It is created under the root
            // before the asset is loaded.
            Transform content = CreateDontDestroy(name + "Pool", poolContent);
            ObjectPoolData poolData = new ObjectPoolData().Init(path,name,content, recycleTime, initCount);
            if (poolData != null)
            {
                PoolDic.Add(name, poolData);
                return poolData;
            }
            else
            {
                // On failure the new container is destroyed and nothing is stored, so a later call
                // with the same name tries to build the pool again.
                Object.Destroy(content.gameObject);
                Log.Error("对象池创建失败,请检查Path和Name");
                return null;
            }
        }

        private Transform CreateDontDestroy(string name,Transform parent = null)
        {
            // Creates an empty object with the given name, parents it when a parent is given, and
            // marks it with DontDestroyOnLoad.
            GameObject go = new GameObject();
            Transform trans = go.transform;
            if (parent != null)
            {
                trans.SetParent(parent);
            }
            
            GameObject.DontDestroyOnLoad(go);
            go.name = name;
            return trans;
        }

        public void DestroyPool(ObjectPoolData pool)
        {
            // Goes through the name lookup, so the pool is also removed from PoolDic.
            DestroyPool(pool.poolName);
        }

        public void DestroyPool(string poolName)
        {
            // An unknown name is ignored. A known pool is destroyed first and then dropped from
            // the dictionary.
            if (PoolDic.TryGetValue(poolName,out ObjectPoolData pool))
            {
                pool.Destroy();
                PoolDic.Remove(poolName);
            }
        }
    }
}
