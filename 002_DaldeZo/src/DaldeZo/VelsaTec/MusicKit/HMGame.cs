/*
 * Starts a round of the mini-game from a score, obtained either by path through HMGameLoader or
 * already loaded through LoadGame or StartGame(HMLoadedScoreInfo). Every start path waits
 * DelayTime seconds in a coroutine before marking the game in progress. After the delay it copies
 * its timing gaps and result view into the HMEvaluator singleton. It then triggers a score-ready
 * event carrying the note list and music. Start runs the path-based flow only when ScorePath is
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using UnityEngine;
using MoreMountains.InfiniteRunnerEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// Entry point of the whole mini-game
    /// Loading, listening key input or ask interaction = listening components output
    /// </summary>
    public class HMGame : MonoBehaviour
    {
        public string ScorePath;
        public TeltavikAudioSource ScoreMusic;
        /// <summary>
        /// Seconds StartGameDelay waits before the round begins; each StartGame call overwrites it.
        /// </summary>
        public float DelayTime = 1.0f;

        /// <summary>
        /// Timegap between 0 and this, evaluates as EXCELLENT
        /// </summary>
        public float ExcellentTimeGap = 0.15f;

        /// <summary>
        /// Timegap between 0 and this, evaluates as GOOD
        /// </summary>
        public float GoodTimeGap = 0.3f;

        /// <summary>
        /// The score in play; together with ScorePath it lets the path-based StartGame skip
        /// reloading.
        /// </summary>
        private HMScore score;
        private static HMScoreReadyEvent scoreReadyEvent;

        private void Awake()
        {
        }

        private void Start()
        {
            if (string.IsNullOrEmpty(ScorePath))
            {
                return;
            }

            // StartGame loads ScorePath here unless LoadGame has loaded it already.
            StartGame(ScorePath, ScoreMusic, DelayTime);
        }

        public void LoadGame(HMLoadedScoreInfo loadedScore)
        {
            // Without a score, nothing is stored or handed to the spawner.
            if (loadedScore.Score == null)
            {
                return;
            }

            score = loadedScore.Score;
            ScorePath = loadedScore.ScorePath;
            ScoreMusic = loadedScore.ScoreMusic;

            // The spawner must sit on this same GameObject. If it does not, only an error is
            // logged, and the score fields above stay set.
            HMNoteSpawner noteSpawner = gameObject.GetComponent<HMNoteSpawner>();
            if (noteSpawner != null)
            {
                noteSpawner.LoadSpawner(loadedScore);
            }
            else
            {
                Debug.LogError("LoadGame failed: no spawner found");
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers, and a load that yields null just
        /// ends without starting anything.
        /// </summary>
        public virtual async void StartGame(string scorePath, TeltavikAudioSource scoreMusic, float delayTime)
        {
            // Returns early when the requested path is already the current, loaded one, so calling
            // again with the same path does not reload.
            if (ScorePath == scorePath && score != null)
            {
                // No round is started in that case either.
                return;
            }

            HMScore loadedScore = await HMGameLoader.LoadScore(scorePath);
            if (loadedScore != null)
            {
                // Null loaded-score info means the score-ready event carries no LoadedScore for a
                // round started by path.
                StartGame(loadedScore, scoreMusic, delayTime, null);
            }
        }

        public void StartGame(HMLoadedScoreInfo loadedScore)
        {
            StartGame(loadedScore.Score, loadedScore.ScoreMusic, loadedScore.DelayTime, loadedScore);
        }

        private void StartGame(HMScore score, TeltavikAudioSource scoreMusic, float delayTime,
            HMLoadedScoreInfo loadedScore = null)
        {
            this.score = score;
            this.ScoreMusic = scoreMusic;
            this.DelayTime = delayTime;

            // The coroutine belongs to this MonoBehaviour, so deactivating or destroying its
            // GameObject before the delay ends cancels the start.
            StartCoroutine(StartGameDelay(delayTime, loadedScore));
        }

        public IEnumerator StartGameDelay(float delayTime, HMLoadedScoreInfo loadedScore = null)
        {
            yield return new WaitForSeconds(delayTime);

            // Reparents the shared SoundManager under this game and replaces its settings with a
            // new SoundSettings before play.
            SoundManager.Instance.gameObject.transform.SetParent(transform);
            SoundManager.Instance.Settings = new SoundSettings();

            Singleton<HMGameManager>.Instance.SetStatus(HMGameManager.GameStatus.GameInProgress);

            // 设置评价参数
            Singleton<HMEvaluator>.Instance.ExcellentTimeGap = ExcellentTimeGap;
            Singleton<HMEvaluator>.Instance.GoodTimeGap = GoodTimeGap;
            // This is null when no HMGameResult sits on this object, in which case HMEvaluator
            // skips showing results.
            Singleton<HMEvaluator>.Instance.GameResult = GetComponent<HMGameResult>();

            // The static event object is reused, so its fields are overwritten on every start.
            scoreReadyEvent.LoadedScore = loadedScore;
            scoreReadyEvent.NoteList = score.NoteList;
            scoreReadyEvent.ScoreMusic = ScoreMusic;
            HMEventManager.TriggerEvent(scoreReadyEvent);
        }
    }
}
