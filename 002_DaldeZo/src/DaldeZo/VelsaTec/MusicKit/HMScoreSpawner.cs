/*
 * Sends a note-reach event for each note of a sequence once its NotePosition is reached, using
 * time summed each frame from HMTimer.DeltaTime(this). StartSpawn primes the enumerator and resets
 * the clock, then Update advances at most one note per frame while the game is in progress. The
 * score music starts once its delay passes. Pause, resume, stop and mute act on the timer, and on
 * the music only after it has started playing.
 */
using System.Collections.Generic;
using UnityEngine;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// 根据乐谱的节奏派发相应的音符消息.
    /// </summary>
    public class HMScoreSpawner : MonoBehaviour {
        /// <summary>
        /// 是否打印日志.
        /// </summary>
        [Space(10)]
        [Header("调试 - 打印日志")]
        public bool log = true;
        /// <summary>
        /// 乐谱的节奏列表.
        /// </summary>
        protected IEnumerator<HMNoteInfo> noteEnumerator;
        /// <summary>
        /// 谱面进行时间.
        /// </summary>
        [SerializeField]
        [Space(10)]
        [Header("调试信息 - 谱面进行时间")]
        protected float currentTime;
        /// <summary>
        /// 是否开始派发.
        /// </summary>
        protected bool isActive;
        /// <summary>
        /// 是否派发完成.
        /// </summary>
        protected bool isAllSpawned;
        /// <summary>
        /// 音符派发消息.
        /// </summary>
        private static HMNoteReachEvent noteReachEvent;
        /// <summary>
        /// 乐谱音频.
        /// </summary>
        private TeltavikAudioSource scoreMusic;
        /// <summary>
        /// 乐谱音频.
        /// </summary>
        private TeltavikAudioSource scoreMusicSource;
        /// <summary>
        /// 播放乐谱音频的延时.
        /// </summary>
        private float scoreMusicDelayTime;
        /// <summary>
        /// 已播放乐谱音频.
        /// </summary>
        private bool scoreMusicPlayed;

        /// <summary>
        /// 开始生成符点.
        /// </summary>
        /// <param name="noteInfos">节奏列表.</param>
        /// <param name="scoreMusic">乐谱音频.</param>
        /// <param name="musicTimeOffset">乐谱音频播放的延迟.</param>
        public void StartSpawn(IEnumerable<HMNoteInfo> noteInfos, TeltavikAudioSource scoreMusic, float musicTimeOffset = 0) {
            if(noteInfos == null) {
                return;
            }
            this.scoreMusic = scoreMusic;
            // MoveNext runs before anything is stored, so an empty sequence returns and leaves the
            // previous spawn untouched, and Current is valid for the first OnSpawnNote.
            IEnumerator<HMNoteInfo> enumerator = noteInfos.GetEnumerator();
            if (!enumerator.MoveNext()) {
                return;
            }
            noteEnumerator = enumerator;
            isActive = true;
            // A running timer is left alone; progress here comes from summed deltas starting at 0,
            // not from an offset.
            if(!Singleton<HMTimer>.Instance.IsRunning) {
                Singleton<HMTimer>.Instance.Reset();
                Singleton<HMTimer>.Instance.Start();
            }
            // Called once before currentTime is reset to 0; Update then adds each later return
            // value.
            Singleton<HMTimer>.Instance.DeltaTime(this);
            isAllSpawned = false;
            currentTime = 0;
            // The music flag is reset on every start, so a caller that loops by calling StartSpawn
            // again plays the music again.
            scoreMusicPlayed = false;
            scoreMusicDelayTime = musicTimeOffset;
        }

        /// <summary>
        /// 停止生成.
        /// </summary>
        public void StopSpawn() {
            isActive = false;
            // scoreMusicSource is set only once the music has played, so stopping, pausing or
            // muting before that point does nothing to the audio.
            if(scoreMusicSource != null) {
                scoreMusicSource.Stop();
            }
        }

        /// <summary>
        /// 暂停生成.
        /// </summary>
        public void PauseSpawn() {
            Singleton<HMTimer>.Instance.Stop();
            if(scoreMusicSource != null) {
                scoreMusicSource.Pause();
            }
        }

        /// <summary>
        /// 继续生成.
        /// </summary>
        public void ResumeSpawn() {
            if(scoreMusicSource != null) {
                scoreMusicSource.Resume();
            }
            Singleton<HMTimer>.Instance.Start();
        }
        
        /// <summary>
        /// 静音.
        /// </summary>
        public void Mute() {
            if(scoreMusicSource != null) {
                scoreMusicSource.mute = true;
            }
        }

        /// <summary>
        /// 取消静音.
        /// </summary>
        public void UnMute() {
            if(scoreMusicSource != null) {
                scoreMusicSource.mute = false; 
            }
        }

        private void Update()
        {
            if(Singleton<HMGameManager>.Instance.Status != HMGameManager.GameStatus.GameInProgress) {
                return;
            }
            if(!Singleton<HMTimer>.Instance.IsRunning) {
                return;
            }
            if(isActive) { 
                // NotePosition values are compared with this sum as they are, unlike
                // HMRhythmSpawner, which measures from the first note.
                currentTime += Singleton<HMTimer>.Instance.DeltaTime(this);
                if(scoreMusicDelayTime <= currentTime && !scoreMusicPlayed) {
                    OnPlayScoreMusic();
                }
                // At most one note goes out per frame.
                if(!isAllSpawned) {
                    OnSpawnNote();
                }
            }
        }

        /// <summary>
        /// 播放乐谱.
        /// </summary>
        private void OnPlayScoreMusic() {
            if(scoreMusic != null) {
                scoreMusicSource = scoreMusic;
                scoreMusic.Play();
            }
            scoreMusicPlayed = true;
            Log(string.Format("playScoreMusic: currentTime={0}", currentTime));
        }

        /// <summary>
        /// 派发达到的音符.
        /// </summary>
        private void OnSpawnNote() {
            HMNoteInfo noteInfo = noteEnumerator.Current;
            if (currentTime >= noteInfo.NotePosition) {
                noteReachEvent.NoteInfo = noteInfo;
                HMEventManager.TriggerEvent(noteReachEvent);

                // MoveNext runs after the event, so for a lazy sequence its code, such as a list
                // swap, runs at this point.
                if (!noteEnumerator.MoveNext()) 
                {
                    isAllSpawned = true;
                }
            }
        }

        /// <summary>
        /// 打印日志.
        /// </summary>
        /// <param name="l">日志.</param>
        private void Log(string l) {
            if(log) {
                Debug.Log(l);
            }
        }
    }
}
