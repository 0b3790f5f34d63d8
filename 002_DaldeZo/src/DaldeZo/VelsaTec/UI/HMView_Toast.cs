/*
 * Takes every behaviour from ToastHandler and adds no members of its own.
 */
using DaldeZo.VelsaTec.Common.Manager;
using LightKit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DaldeZo.VelsaTec.Toast;
using DG.Tweening;

namespace DaldeZo.VelsaTec.UI
{
    public class HMView_Toast : ToastHandler
    {
    }
}
