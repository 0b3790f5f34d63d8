/*
 * Plays audio through Unity AudioSource components hosted on a persistent UnityAudioContent object
 * with BGM and SE children. Looping data takes an AudioSource from the BGM pool and other data
 * from the SE pool. A pooled component is reused once its clip is cleared and it is not playing;
 * otherwise a new component is added. Cached wrappers are reference counted through the base
 * class, and releasing the last holder clears the component's clip so it becomes free again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DaldeZo.VelsaTec.Audio
{
    public class TeltavikUnityAudioPlay :AudioPlayBase
    {
        private GameObject BGM;
        private GameObject SE;

        private List<AudioSource> BGMAudioSources;
        private List<AudioSource>SEAudioSources;
        
        /// <summary>
        /// Constructing this backend creates GameObjects, so it must run where Unity scene APIs can
        /// be called, on the main thread.
        /// </summary>
        public TeltavikUnityAudioPlay()
        {
            CreateAudioContent();
        }

        private void CreateAudioContent()
        {
            GameObject UnityAudioContent = new GameObject("UnityAudioContent");
            // DontDestroyOnLoad keeps the host objects and their pooled components across scene
            // loads. Each instance of this class creates its own hierarchy.
            Object.DontDestroyOnLoad(UnityAudioContent);
            BGM = new GameObject("BGM");
            BGM.transform.SetParent(UnityAudioContent.transform);
            SE = new GameObject("SE");
            SE.transform.SetParent(UnityAudioContent.transform);
            
            BGMAudioSources= new List<AudioSource>();
            SEAudioSources= new List<AudioSource>();
        }

        public override TeltavikAudioSource GetAudioSource(TeltavikAudioData data)
        {
            TeltavikUnityAudioSource clipAudioSource = CheckCache(data) as TeltavikUnityAudioSource;
            if (clipAudioSource == null)
            {
                // isLoop decides the pool: looping data gets a BGM component and other data gets
                // an SE component.
                var player = GetUnusedAudioSource(data.isLoop ? AudioTypeEnum.BGM : AudioTypeEnum.SE);
                clipAudioSource = new TeltavikUnityAudioSource(data, player);
                sourceDic.Add(data.audioId, clipAudioSource);
            }

            return clipAudioSource;
        }

        public override void Release(TeltavikAudioSource source)
        {
            if (source is not TeltavikUnityAudioSource unityAudioSource)
            {
                return;
            }

            source.referenceCount = source.referenceCount - 1;
            // Stops on every release, even when other holders still share the source.
            unityAudioSource.Stop();
            if (source.referenceCount <= 0)
            {
                // Clearing the clip is what lets GetUnusedAudioSource treat this component as free
                // again.
                unityAudioSource.GetPlayer().clip = null;
                source.teltavikAudioData.Release();
                base.Release(source);
            }
        }

        /// <summary>
        /// Returns a free pooled AudioSource of the given type and grows the pool when none is
        /// free; None returns null. A component is free only if its clip is null and it is not
        /// playing. For example, with two SE components, one holding a clip and one cleared and
        /// idle, the second is returned. A returned component stays free until its caller assigns a
        /// clip, so two calls in a row without one return the same component.
        /// </summary>
        public AudioSource GetUnusedAudioSource(AudioTypeEnum type)
        {
            List<AudioSource> audioSources = null;
            switch (type)
            {
                 case AudioTypeEnum.SE:
                     audioSources = SEAudioSources;
                     break;
                 case AudioTypeEnum.BGM:
                     audioSources = BGMAudioSources;
                     break;
            }

            if (audioSources == null)
            {
                return null;
            }

            var count = audioSources.Count;
            AudioSource audio = null;
            if (count > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    var item = audioSources[i];
                    if ((item.clip == null) && !item.isPlaying)
                    {
                        audio = item;
                        break;
                    }
                }
            }

            if (audio == null)
            {
                // A new component is added to the BGM or SE host that matches the type and is
                // appended to that pool list.
                var audioSource = (type == AudioTypeEnum.BGM ? BGM : SE).AddComponent<AudioSource>();
                audioSources.Add(audioSource);
                audio = audioSource;
            }

            return audio;
        }
    }
}
