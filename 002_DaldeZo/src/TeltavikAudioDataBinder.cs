using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using System;
using System.Threading;
using UnityEngine;
using static DaldeZo.VelsaTec.Audio.TeltavikAudioSource;

/// <summary>
/// 사운드 재생기 바인더
/// </summary>
[RequireComponent(typeof(Collider2D))]
[Serializable]
public class TeltavikAudioDataBinder : IDisposable
{
    /// <summary>
    /// 리소스
    /// </summary>
    public AudioClip clip;

    /// <summary>
    /// 음량 (0에서 1 사이)
    /// </summary>
    [Range(0, 1)]
    public float volume = 1;

    /// <summary>
    /// 반복재생 여부
    /// </summary>
    public bool isLoop;

    private TeltavikAudioSource source = null;

    /// <summary>
    /// The thread that loaded the source (the main thread); the finalizer hands the release to it.
    /// </summary>
    private SynchronizationContext loadContext;

    /// <summary>
    /// 재생
    /// </summary>
    public void Play()
    {
        // Play does nothing until Load has run with a clip assigned.
        if (source != null)
        {
            source.Play();
        }
    }

    /// <summary>
    /// 리소스 로드
    /// </summary>
    public void Load()
    {
        // With no clip, source stays null, so Play and Release both do nothing.
        if (clip != null)
        {
            source = Singleton<AudioManager>.Instance.LoadAudio(clip, volume, isLoop, true);
            loadContext = SynchronizationContext.Current;
        }
    }

    public void Dispose()
    {
        Release();
    }

    private void Release()
    {
        source?.Release();
        // Released once: a later Dispose or the finalizer does not release the shared source again.
        source = null;
    }

    /// <summary>
    /// Also releases the source when Dispose was never called. The finalizer thread must not touch
    /// engine audio, so the release is posted to the thread that loaded the source.
    /// </summary>
    ~TeltavikAudioDataBinder()
    {
        var loaded = source;
        loadContext?.Post(_ => loaded?.Release(), null);
    }
}
