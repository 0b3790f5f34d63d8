using DG.Tweening;
using UnityEngine;

namespace DaldeZo.VelsaTec.Audio
{
    /// <summary>
    /// Both methods take the same TeltavikAudioData, so each player works out what to play from
    /// that data, not from a clip.
    /// </summary>
    public interface AudioPlayInterface
    {
        void Play(TeltavikAudioData data);
        void PlayOneShot(TeltavikAudioData data);
    }
}
