/*
 * Routes audio requests from game code to one of two playback backends and returns a
 * TeltavikAudioSource handle. Path-based calls load an Asset through ResManager, while clip-based
 * calls use the clip directly. Both are wrapped in a TeltavikAudioData keyed by the clip's
 * instance ID and sent to the Oboe backend when isNative is true, or to the Unity AudioSource
 * backend otherwise. Each backend caches sources by that ID, so repeated requests for one clip
 * share a source and raise its reference count. Init must run before any other call because it
 * creates both backends, and every handle goes back through Release.
 */
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Plugins;
using UnityEngine;
using VEngine;

namespace DaldeZo.VelsaTec.Audio
{
    public class AudioManager : Singleton<AudioManager>
    {
        /// <summary>
        /// Unity AudioSource backend, chosen when isNative is false; it also hands out free
        /// AudioSource components through GetUnusedAudioSource.
        /// </summary>
        private TeltavikUnityAudioPlay teltavikUnityAudioPlay;
        /// <summary>
        /// Oboe backend, chosen when isNative is true, which is the default for every public play
        /// and load method.
        /// </summary>
        private TeltavikOboeAudioPlay teltavikOboeAudioPlay;

        /// <summary>
        /// Creates both backends. Every play, load, release and volume call dereferences these
        /// fields, so they are null until this runs.
        /// </summary>
        public override void Init()
        {
            teltavikUnityAudioPlay = new TeltavikUnityAudioPlay();
            teltavikOboeAudioPlay = new TeltavikOboeAudioPlay();
        }

        #region 对外暴露的功能

        /// <summary>
        /// 播放音效
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public TeltavikAudioSource PlaySE(string path, float volume = 1, bool isNative = true)
        {
            // SE plays never loop: isLoop is fixed to false, which also makes the Unity backend
            // take a component from its SE pool.
            return Play(path, volume, false, isNative);
        }

        /// <summary>
        /// 播放音效
        /// </summary>
        /// <param name="clip"></param>
        /// <returns></returns>
        public TeltavikAudioSource PlaySE(AudioClip clip, float volume = 1, bool isNative = true)
        {
            return Play(clip, volume, false, isNative);
        }

        /// <summary>
        /// 播放BGM
        /// </summary>
        /// <param name="path"></param>
        public TeltavikAudioSource PlayBGM(string path, float volume = 1, bool isNative = true)
        {
            // BGM plays loop: isLoop is true, which the Unity backend maps to its BGM AudioSource
            // pool.
            return Play(path, volume, true, isNative);
        }

        public TeltavikAudioSource PlayBGM(AudioClip clip, float volume = 1, bool isNative = true)
        {
            return Play(clip, volume, true, isNative);
        }

        /// <summary>
        /// 播放
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isLoop"></param>
        public TeltavikAudioSource Play(string path, float volume = 1, bool isLoop = false, bool isNative = true)
        {
            // ResManager loads the asset. A null result is passed on and ends as a null return
            // with an error logged by the final Play step.
            Asset audioAsset = GetAudioAsset(path);
            return Play(audioAsset, volume, isLoop, isNative);
        }

        private TeltavikAudioSource Play(Asset audioAsset, float volume = 1, bool isLoop = false, bool isNative = true)
        {
            TeltavikAudioSource source = LoadAudio(audioAsset, volume, isLoop, isNative);
            return Play(source, volume);
        }

        public TeltavikAudioSource Play(AudioClip audioClip, float volume = 1, bool isLoop = false, bool isNative = true)
        {
            TeltavikAudioSource source = LoadAudio(audioClip, volume, isLoop, isNative);
            return Play(source, volume);
        }

        /// <summary>
        /// Final step shared by every play overload: it sets the volume, then starts playback. A
        /// null source is only logged and returned, so callers must check the result.
        /// </summary>
        private TeltavikAudioSource Play(TeltavikAudioSource source, float volume)
        {
            if (source != null)
            {
                source.SetVolume(volume);
                source.Play();
            }
            else
            {
                Log.Error("TeltavikAudioSource为Null");
            }

            return source;
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isLoop"></param>
        /// <param name="isNative"></param>
        /// <returns></returns>
        public TeltavikAudioSource LoadAudio(string path, float volume = 1, bool isLoop = false, bool isNative = true)
        {
            Asset audioAsset = GetAudioAsset(path);
            return LoadAudio(audioAsset, volume, isLoop, isNative);
        }

        /// <summary>
        /// A null asset returns null without logging. The clip comes from asset.asset through an
        /// as-cast, and the Asset is kept in the data so the backend can release it when the
        /// reference count reaches zero.
        /// </summary>
        private TeltavikAudioSource LoadAudio(Asset audioAsset, float volume = 1, bool isLoop = false, bool isNative = true)
        {
            if (audioAsset == null)
            {
                return null;
            }

            return GetAudioSource(isNative, volume, GetAudioData(audioAsset.asset as AudioClip, isLoop, audioAsset));
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="audioClip"></param>
        /// <param name="isNative"></param>
        /// <returns></returns>
        public TeltavikAudioSource LoadAudio(AudioClip audioClip, float volume = 1, bool isLoop = false, bool isNative = true)
        {
            // Unlike the asset path, a null clip is logged here before null is returned.
            if (audioClip == null)
            {
                Log.Error("AudioClip为Null");
                return null;
            }

            // No Asset is attached, so TeltavikAudioData.Release has nothing to release for
            // clip-based sources.
            return GetAudioSource(isNative, volume, GetAudioData(audioClip, isLoop, null));
        }

        /// <summary>
        /// Picks the backend by isNative. The backend returns a cached source for the same audioId
        /// or builds a new one, and the given volume is then applied to it.
        /// </summary>
        private TeltavikAudioSource GetAudioSource(bool isNative, float volume, TeltavikAudioData data)
        {
            TeltavikAudioSource source = null;
            if (isNative)
            {
                source = teltavikOboeAudioPlay.GetAudioSource(data);
            }
            else
            {
                source = teltavikUnityAudioPlay.GetAudioSource(data);
            }

            source.SetVolume(volume);
            return source;
        }

        /// <summary>
        /// audioId is the clip's Unity instance ID, so two loads of the same clip object map to one
        /// cached source. On a cache hit the new data, including its isLoop flag, is discarded and
        /// the source keeps its original data.
        /// </summary>
        private TeltavikAudioData GetAudioData(AudioClip clip, bool isLoop, Asset audioAsset)
        {
            return new TeltavikAudioData()
            {
                audioAsset = audioAsset,
                audioClip = clip,
                audioId = clip.GetInstanceID(),
                isLoop = isLoop
            };
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Release(TeltavikAudioSource source)
        {
            // Dispatch uses the source's own type tag, not the isNative flag given at load time.
            if (source.audioSourceType == TeltavikAudioSource.AudioSourceTypeEnum.Oboe)
            {
                teltavikOboeAudioPlay.Release(source);
            }
            else
            {
                teltavikUnityAudioPlay.Release(source);
            }
        }
        
        /// <summary>
        /// 获取音频AR
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private Asset GetAudioAsset(string path)
        {
            return Singleton<ResManager>.Instance.LoadAudioAR(path);
        }

        public AudioSource GetUnusedAudioSource() //Source管理提出到AudioManger
        {
            // Always takes a component from the Unity backend's BGM pool. The returned AudioSource
            // is not registered in any source cache.
            return teltavikUnityAudioPlay.GetUnusedAudioSource(AudioPlayBase.AudioTypeEnum.BGM);
        }

        #endregion

        /// <summary>
        /// 统一设置音量
        /// </summary>
        /// <param name="volume"></param>
        public void SetVolume(float volume)
        {
            // Applies the volume to every source currently cached in both backends. Sources
            // created later get the volume passed to their own play or load call instead.
            teltavikOboeAudioPlay.SetVolume(volume);
            teltavikUnityAudioPlay.SetVolume(volume);
        }


        /// <summary>
        /// Awaits the web download, then loads the clip through the Unity backend (isNative false)
        /// without playing it. A null clip from the download yields null and an error log.
        /// </summary>
        public async Task<TeltavikAudioSource> LoadWebAudio(string url, bool needTeltavikHeader)
        {
            AudioClip audioClip = await Singleton<ResManager>.Instance.LoadWebAudio(url, needTeltavikHeader, true);
            return LoadAudio(audioClip, 1, false, false);
        }
    }
}
