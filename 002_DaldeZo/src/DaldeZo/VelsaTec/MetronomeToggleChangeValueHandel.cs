/*
 * Toggle handler contract with one method for true and one for false, each given the toggle.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
// 设置节拍器理论设置器
// 这是接口，各类型的toggle只需要实现对应的两个方法
namespace DaldeZo.VelsaTec
{
    interface MetronomeToggleChangeValueHandel
    {
        void TrueHandel(Toggle toggle);
        void FalseHandel(Toggle toggle);
    }
}
