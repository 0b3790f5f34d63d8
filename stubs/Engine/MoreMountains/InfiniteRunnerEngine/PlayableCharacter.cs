// Stand-in of MoreMountains.InfiniteRunnerEngine.PlayableCharacter and SoundManager.
using System;
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.InfiniteRunnerEngine
{
    /// <summary>The character the player drives: main action hooks and its body (MMRigidbodyInterface, optional).</summary>
    public class PlayableCharacter : MonoBehaviour
    {
        [NonSerialized] protected MMRigidbodyInterface _rigidbodyInterface;
        [NonSerialized] protected Vector3 _initialPosition;

        protected virtual void Awake()
        {
            Initialize();
        }

        protected virtual void Initialize()
        {
            _rigidbodyInterface = GetComponent<MMRigidbodyInterface>();
            _initialPosition = transform.position;
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
            UpdateAllMecanimAnimators();
        }

        /// <summary>Hook for animator parameters; the stand-in has no Animator, so the base sets nothing.</summary>
        protected virtual void UpdateAllMecanimAnimators()
        {
        }

        public virtual void MainActionStart()
        {
        }

        public virtual void MainActionEnd()
        {
        }

        public virtual void ResetPosition()
        {
            transform.position = _initialPosition;
        }

        public virtual void Die()
        {
            gameObject.SetActive(false);
        }
    }

    [Serializable]
    public class SoundSettings
    {
        public bool MusicOn = true;
        public bool SfxOn = true;
    }

    public class SoundManager : MMPersistentSingleton<SoundManager>
    {
        public SoundSettings Settings = new SoundSettings();
        [Range(0, 1)]
        public float SfxVolume = 1f;

        /// <summary>
        /// Plays the clip from a temporary AudioSource at the location (a child of the manager); a one-shot
        /// source is destroyed when the clip ends. Null when sound effects are off.
        /// </summary>
        public virtual AudioSource PlaySound(AudioClip sfx, Vector3 location, bool loop = false)
        {
            if (!Settings.SfxOn || sfx == null)
            {
                return null;
            }
            var temp = new GameObject("TempAudio");
            temp.transform.SetParent(transform, false);
            temp.transform.position = location;
            var source = temp.AddComponent<AudioSource>();
            source.clip = sfx;
            source.volume = SfxVolume;
            source.loop = loop;
            source.Play();
            if (!loop)
            {
                Destroy(temp, sfx.length);
            }
            return source;
        }
    }
}
