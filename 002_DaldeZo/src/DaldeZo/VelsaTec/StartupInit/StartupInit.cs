using DaldeZo.VelsaTec.Common.Data;
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;
using VEngine;

namespace DaldeZo.VelsaTec.StartupInit
{
    /// <summary>
    /// Sits in the start scene beside the splash and sets going what the rest of the app expects to be
    /// running: the frame loop, VEngine's versions (handed to DownloadInfo) and the app's background music,
    /// which plays again when a game is left.
    /// </summary>
    public class StartupInit : MonoBehaviour
    {
        private AudioData audioData;

        private void Awake()
        {
            MonoSingleton<GameLoop>.Instance.Init();
            DataManager.Instance.DownloadInfo.SetOperation(Versions.InitializeAsync());
            audioData = new AudioData();
        }
    }
}
