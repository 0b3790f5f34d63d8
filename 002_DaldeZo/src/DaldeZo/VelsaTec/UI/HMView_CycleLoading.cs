/*
 * Loading view whose OnAwake and OnShow do nothing, so only its prefab is shown.
 */
using LightKit.UI;

namespace DaldeZo.VelsaTec.UI {
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_CycleLoading/HMView_CycleLoading.prefab")]
    public class HMView_CycleLoading : ViewBase {
        protected override void OnAwake(object data) { }

        protected override void OnShow(object data) { }

    }
}
