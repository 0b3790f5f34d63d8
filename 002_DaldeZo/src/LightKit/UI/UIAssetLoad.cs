/*
 * Loads a prefab at the given path through the ResManager singleton and hands back the resulting
 * Asset.
 */
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;
using VEngine;

namespace LightKit.UI
{
    public class UIAssetLoad
    {
        public static Asset Load(string path) 
        {
            return Singleton<ResManager>.Instance.LoadPrefabAR(path);
        }
    }
}
