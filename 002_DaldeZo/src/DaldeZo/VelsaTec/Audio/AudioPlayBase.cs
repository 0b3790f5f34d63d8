/*
 * Base for the playback backends. It holds each backend's cache of sources keyed by audioId, along
 * with the reference-counted reuse and removal that subclass overrides call into. GetAudioSource,
 * Play and PlayOneShot do nothing here and are left for subclasses to supply.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.Logs;

namespace DaldeZo.VelsaTec.Audio
{
    /// <summary>
    /// 音频播放基类
    /// </summary>
    public class AudioPlayBase
    {
        /// <summary>
        /// Cache of live sources keyed by TeltavikAudioData.audioId. Subclasses insert with
        /// Dictionary.Add, so one ID maps to at most one source.
        /// </summary>
        protected Dictionary<int, TeltavikAudioSource> sourceDic;

        public enum AudioTypeEnum
        {
            None,
            ///<summary>音效</summary>
            SE,
            ///<summary>背景音乐</summary>
            BGM
        }

        public AudioPlayBase()
        {
            sourceDic = new Dictionary<int, TeltavikAudioSource>();
        }

        public AudioPlayBase(TeltavikAudioData[] datas)
        {
        }
        /// <summary>
        /// 获取音频源
        /// </summary>
        /// <param name="data"></param>
        public virtual TeltavikAudioSource GetAudioSource(TeltavikAudioData data)
        {
            return null;
        }
        public virtual void Play(TeltavikAudioData data)
        {
        }

        /// <summary>
        /// 播放 - 一次性
        /// </summary>
        /// <param name="data"></param>
        public virtual void PlayOneShot(TeltavikAudioData data)
        {
        }

        /// <summary>
        /// 释放
        /// </summary>
        /// <param name="source"></param>
        public virtual void Release(TeltavikAudioSource source)
        {
            // Removes by audioId. Dictionary.Remove returns false without throwing if the ID is
            // absent.
            sourceDic.Remove(source.teltavikAudioData.audioId);
        }

        /// <summary>
        /// On a cache hit, increments the source's reference count and stops any current playback
        /// before returning it; each hit needs a matching Release. Returns null on a miss.
        /// </summary>
        public virtual TeltavikAudioSource CheckCache(TeltavikAudioData data)
        {
            if (sourceDic.TryGetValue(data.audioId, out TeltavikAudioSource source))
            {
                source.referenceCount = source.referenceCount + 1;
                source.Stop();
                return source;
            }

            return null;
        }


        /// <summary>
        /// Changes only the sources currently cached; the Count check just skips the loop when the
        /// cache is empty.
        /// </summary>
        public virtual void SetVolume(float volume)
        {
            if (sourceDic.Count > 0)
            {
                foreach (var item in sourceDic.Values)
                {
                    item.SetVolume(volume);
                }
            }
        }
    }
}
