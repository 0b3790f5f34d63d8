/*
 * Shows a pooled loading indicator inside a given transform. Init must run first to get the pool
 * from ObjectPoolManager. OpenCycleLoading takes an object from the pool and parents it, and
 * Recycle returns it.
 */
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine;

namespace DaldeZo.VelsaTec.Common.Manager
{
    //循环加载管理器
    public class CycleloadingManager : Singleton<CycleloadingManager>
    {

        private readonly string cycleloadingPath =
            $"Assets/Resource/RuntimeRes/Common/Prefabs/HMView/Common/CycleloadingGreyImage.prefab";
        
        private ObjectPoolData cyclePool;

        public override void Init()
        {
            // Until this runs, cyclePool is null and both OpenCycleLoading and Recycle throw
            // NullReferenceException.
            cyclePool = ObjectPoolManager.Instance.TryGetPool("CycleloadingGreyImage", cycleloadingPath, 0f, 5, 20);
        }

        public GameObject OpenCycleLoading(Transform tran)
        {
            var cycleObj = cyclePool.GetObject();
            var traCycle = cycleObj.transform;
            traCycle.SetParent(tran);
            traCycle.localScale = Vector3.one;
            traCycle.localPosition = Vector3.zero;
            // Unit scale and zero local position put it at the parent's origin at its own size,
            // and being the last sibling makes it draw over its siblings in the UI.
            traCycle.SetAsLastSibling();
            return cycleObj;
        }

        public void Recycle(GameObject go)
        {
            cyclePool.Recycle(go);
        }
    }
}
