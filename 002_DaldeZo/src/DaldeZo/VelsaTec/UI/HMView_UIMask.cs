/*
 * A view tied to its prefab path whose awake and show hooks do nothing, so showing it adds only
 * what the prefab and ViewBase provide.
 */
using DaldeZo.VelsaTec.Common.Manager;
using LightKit.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_UIMask/HMView_UIMask.prefab")]
    public class HMView_UIMask : ViewBase
    {
        protected override void OnAwake(object data)
        {
            
        }

        protected override void OnShow(object data)
        {
            
        }
    }
}
