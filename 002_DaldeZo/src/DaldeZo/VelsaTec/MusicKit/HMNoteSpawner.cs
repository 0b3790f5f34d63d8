/*
 * Spawns the notes of a score from a pooled template and times them on the shared HMTimer, so that
 * each note reaches the evaluation point in step with the score music. A score comes in through
 * LoadSpawner or an HMScoreReadyEvent. InitSpawn stores the list, and SyncWithMusic works out when
 * the countdown, the music, the first spawn and the first reach fall, all measured on currentTime.
 * Update then advances currentTime and, in this order, shows the first countdown, starts the
 * music, spawns at most one note and handles at most one reach per frame. Reaches raise note
 * events, may pause for a wait or play a demonstration, and after the last note raise a score-end
 * event.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using MEC;
using MoreMountains.Feedbacks;
using MoreMountains.InfiniteRunnerEngine;
using MoreMountains.Tools;
using MusicXml.Domain;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// Receives the score-ready, evaluation, pause and resume events only while enabled, because
    /// OnEnable and OnDisable register and remove all four listeners.
    /// </summary>
    public class HMNoteSpawner : MonoBehaviour, HMEventListener<HMScoreReadyEvent>, HMEventListener<HMOnEvaluationEvent>, HMEventListener<HMGamePauseEvent>, HMEventListener<HMGameResumeEvent>
    {
        [Header("按钮-示范的时候点击")]
        public ColiderButton ColiderButton;
        [Space(10)] [Header("游戏开始后自动产生音符")] public bool AutoStartSpawn = true;

        [Space(10)] [Header("倒计时")] public GameObject Countdown;

        [Header("等待")] public GameObject WaitTips;

        [Header("示范")] public MMFeedbacks GuideFeebacks;

        [Space(10)] [Header("音符对象")] public GameObject MusicNote;

        /// <summary>
        /// Distance a note travels per beat. SpawnNote and GetReachTime both derive speed as
        /// BeatUnitWidth × (Duration / division) / NoteDurationTime, so a larger value makes notes
        /// move faster.
        /// </summary>
        [Header("单位拍音符宽度（调节音符移动速度）")] public float BeatUnitWidth = 2.58f;

        /// <summary>
        /// Any non-zero component makes IsMoving true. GetReachTime measures the
        /// spawn-to-evaluation distance only along the first non-zero axis, checked in x, y, z
        /// order.
        /// </summary>
        [Header("音符移动方向（全0表示不移动）")] public Vector3 Direction = new Vector3(0, 0, 0);

        [Header("是否符尾连接")] public bool UseBeam = false;
        [Header("是否根据音高调整音符位置")] public bool UsePitch = false;

        /// <summary>
        /// Null positions are filled in by InitSpawn. Evaluation and spawn fall back to this
        /// transform, and a new RecyclePos child is placed at the evaluation position.
        /// </summary>
        [Space(10)] [Header("位置设定")] public Transform SpawnPos;
        public Transform RecyclePos;
        public Transform EvaluationPos;

        [Space(10)] [Header("调试 - 打印日志")] public bool log = false;

        [Space(10)] [Header("调试 - 音符到达时自动暂停一下")] public bool PauseOnReach = false;

        protected List<HMNoteInfo> noteList = new List<HMNoteInfo>();
        /// <summary>
        /// Gap, in score seconds, that timeSinceLastSpawn must reach before OnSpawnNote spawns the
        /// note at noteIndex.
        /// </summary>
        protected float timeUntilNextSpawn;
        /// <summary>
        /// currentTime at which Update shows the first countdown group.
        /// </summary>
        private float countdownDelayTime;
        protected float timeSinceLastSpawn;
        /// <summary>
        /// currentTime at which the note at reachNoteIndex reaches the evaluation point.
        /// OnReachNote advances it by each note's duration.
        /// </summary>
        protected float nextReachTime;
        /// <summary>
        /// currentTime at which the score music starts. It is also the reach time of note 0, since
        /// nextReachTime starts from it.
        /// </summary>
        private float scoreMusicDelayTime;
        /// <summary>
        /// Index of the first note after the leading countdown and prelude notes. Spawning starts
        /// here, so those earlier notes are reached but never spawned.
        /// </summary>
        private int firstActionNoteIndex;
        private float firstActionNoteReachTime;
        /// <summary>
        /// noteIndex walks the notes to spawn, while reachNoteIndex separately walks every note
        /// from 0 as it arrives, so the two run at different positions in the list.
        /// </summary>
        protected int noteIndex;
        protected int reachNoteIndex;

        [SerializeField][Space(10) ][Header("调试信息 - 谱面进行时间")]
        protected float currentTime;

        private bool mute;
        protected bool isActive = false;
        protected bool isAllSpawned;

        /// <summary>
        /// One instance of each event is reused for every trigger. Its NoteInfo or NoteList field
        /// is overwritten before each TriggerEvent call.
        /// </summary>
        private static HMNoteReachEvent noteReachEvent = new HMNoteReachEvent();
        private static HMNoteEndEvent noteEndEvent = new HMNoteEndEvent();
        private static HMScoreEndEvent scoreEndEvent = new HMScoreEndEvent();

        /// <summary>
        /// scoreMusic is the clip handed in with the score; scoreMusicSource is set only once it
        /// has been played, and it is what PauseSpawn and ResumeSpawn act on.
        /// </summary>
        private TeltavikAudioSource scoreMusic;
        private bool scoreMusicPlayed = false;
        protected MMObjectPooler objectPooler;
        protected HMNote prevNoteComponent = null;
        private HMCountdown countdownComponent;
        private bool firstCountdownPlayed = false;
        private TeltavikAudioSource scoreMusicSource;
        private bool waiting;

        private int initCountDownTime = 0;

        /// <summary>
        /// Prepares timing ahead of the start and copies the first action note's index and reach
        /// time back into the loaded score. A later StartSpawn with the same list then reuses this
        /// setup instead of resetting it.
        /// </summary>
        public void LoadSpawner(HMLoadedScoreInfo loadedScore)
        {
            InitSpawn(loadedScore.Score.NoteList, loadedScore.ScoreMusic);
            // InitSpawn records the list in initedNoteList once it has run or found it already
            // prepared, so the computed values are copied only then.
            if (initedNoteList == loadedScore.Score.NoteList)
            {
                loadedScore.FirstActionNoteReachTime = firstActionNoteReachTime;
                loadedScore.FirstActionNoteIndex = firstActionNoteIndex;
                Log($"GameName={loadedScore.LoadedGame.ActivityInfo.activityName}, SeqInGame={loadedScore.SeqInGame}, FirstActionNoteReachTime={firstActionNoteReachTime}, FirstActionNoteIndex={firstActionNoteIndex}");
            }
        }

        public void OnHMEvent(HMScoreReadyEvent gameStartEvent)
        {
            if (gameStartEvent.LoadedScore != null)
            {
                mute = gameStartEvent.LoadedScore.LoadedGame.Mute;
                isGuideMode = gameStartEvent.LoadedScore.LoadedGame.IsGuideMode;
                // ClipInTime only survives when StartSpawn finds this list already prepared by
                // LoadSpawner; otherwise InitSpawn resets currentTime to 0.
                if (gameStartEvent.LoadedScore.SeqInGame == 0)
                {
                    currentTime = gameStartEvent.LoadedScore.LoadedGame.ClipInTime;
                }
            }

            // With AutoStartSpawn off, StartSpawn must be called from elsewhere before any note
            // appears.
            if (AutoStartSpawn)
            {
                StartSpawn(gameStartEvent.NoteList, gameStartEvent.ScoreMusic);
            }
        }

        public void OnHMEvent(HMOnEvaluationEvent onEvaluationEvent)
        {
            // Evaluations arriving after the score has ended or before it has started are ignored.
            if (!isActive)
            {
                return;
            }

            // Re-enables the button for the next note, or disables it when that note is a guide
            // note that the demonstration plays by itself.
            SetColiderButtonStatus(onEvaluationEvent.NoteInfo.Next);
            bool isHit = onEvaluationEvent.Result == HMEvaluationResult.EXCELLENT ||
                          onEvaluationEvent.Result == HMEvaluationResult.GOOD;
            // Only an untimed wait (WaitTime 0) is ended by an EXCELLENT or GOOD hit; timed waits
            // end through the WaitTime coroutine.
            if (waiting && isHit && onEvaluationEvent.NoteInfo.WaitTime == 0)
            {
                UnWait(onEvaluationEvent.NoteInfo);
            }
        }

        public void OnHMEvent(HMGamePauseEvent eventType)
        {
            PauseSpawn();
        }

        public void OnHMEvent(HMGameResumeEvent eventType)
        {
            ResumeSpawn();
        }

        /// <summary>
        /// All four listeners are registered here and removed in OnDisable, so a disabled spawner
        /// stops reacting to score, pause and evaluation events.
        /// </summary>
        protected virtual void OnEnable()
        {
            this.HMEventStartListening<HMScoreReadyEvent>();
            this.HMEventStartListening<HMOnEvaluationEvent>();
            this.HMEventStartListening<HMGamePauseEvent>();
            this.HMEventStartListening<HMGameResumeEvent>();
        }

        protected virtual void OnDisable()
        {
            this.HMEventStopListening<HMScoreReadyEvent>();
            this.HMEventStopListening<HMOnEvaluationEvent>();
            this.HMEventStopListening<HMGamePauseEvent>();
            this.HMEventStopListening<HMGameResumeEvent>();
        }

        protected virtual void Start()
        {
            // Uses a pooler already on this object if there is one; otherwise AddDefaultPooler
            // builds one around MusicNote.
            objectPooler = GetComponent<MMObjectPooler>();
            if (objectPooler == null)
            {
                AddDefaultPooler();
            }

            objectPooler.FillObjectPool();

            // Takes one pooled object to move its pool container under this spawner, then
            // deactivates it so it does not show before spawning starts.
            GameObject go = objectPooler.GetPooledGameObject();
            if (go != null)
            {
                go.transform.parent.SetParent(transform);
                go.SetActive(false);
            }
        }

        /// <summary>
        /// Builds a template from MusicNote, or from an empty object when none is set, and gives it
        /// the components SpawnNote expects. HMMoving is added only when Direction is non-zero.
        /// </summary>
        private void AddDefaultPooler()
        {
            var go = MusicNote;
            if (go == null)
            {
                go = new GameObject("MusicNote");
                go.transform.SetParent(transform);
            }

            go.SetActive(false);
            go.GetOrAddComponent<MMPoolableObject>().BoundsBasedOn = MMPoolableObject.WaysToDetermineBounds.Undefined;
            go.GetOrAddComponent<HMNote>();
            if (IsMoving())
            {
                go.GetOrAddComponent<HMMoving>();
            }

            var pooler = gameObject.AddComponent<MMMultipleObjectPooler>();
            pooler.Pool = new List<MMMultipleObjectPoolerObject>();
            var pooler1 = new MMMultipleObjectPoolerObject();
            pooler1.Enabled = true;
            // Starts with two instances and lets the pool grow, so overlapping notes do not run
            // out of objects.
            pooler1.PoolSize = 2;
            pooler1.PoolCanExpand = true;
            pooler1.GameObjectToPool = go;
            pooler.Pool.Add(pooler1);
            objectPooler = pooler;
        }

        protected bool IsMoving()
        {
            return Direction.x != 0 || Direction.y != 0 || Direction.z != 0;
        }

        /// <summary>
        /// Null or empty lists are ignored, because the timing code below indexes noteList[0].
        /// </summary>
        public void StartSpawn(List<HMNoteInfo> noteList, TeltavikAudioSource scoreMusic)
        {
            if (noteList == null || noteList.Count == 0)
            {
                return;
            }

            InitSpawn(noteList, scoreMusic);

            // Clears the record so a later LoadSpawner or StartSpawn with the same list
            // reinitialises instead of reusing the state of this run.
            initedNoteList = null;

            Log($"nextReachTime={nextReachTime}, scoreMusicDelayTime={scoreMusicDelayTime}, timeUntilNextSpawn={timeUntilNextSpawn}");

            isActive = true;

            // The timer is reset and started only after the state is set. Its delta drives
            // currentTime, so no note timing advances before this point.
            Singleton<HMTimer>.Instance.Reset();
            Singleton<HMTimer>.Instance.Start();

            Singleton<HMEvaluator>.Instance.StartEvalutor();
        }

        /// <summary>
        /// List most recently prepared by InitSpawn. Matching it lets InitSpawn skip repeat work
        /// for the same list.
        /// </summary>
        private List<HMNoteInfo> initedNoteList = null;

        private void InitSpawn(List<HMNoteInfo> noteList, TeltavikAudioSource scoreMusic)
        {
            // Comparison is by reference: the same list object is prepared only once until
            // StartSpawn clears the record.
            if (initedNoteList == noteList)
            {
                return;
            }

            if (EvaluationPos == null)
            {
                EvaluationPos = this.transform;
            }

            if (SpawnPos == null)
            {
                SpawnPos = this.transform;
            }

            if (RecyclePos == null)
            {
                var recyclePos = new GameObject("RecyclePos");
                recyclePos.transform.SetParent(transform);
                RecyclePos = recyclePos.transform;
                RecyclePos.position = EvaluationPos.position;
            }

            this.scoreMusic = scoreMusic;
            this.noteList = noteList;
            isAllSpawned = false;
            // Every run restarts score time at 0, along with the spawn, music and countdown flags
            // and the reach cursor.
            currentTime = 0;
            timeSinceLastSpawn = 0f;
            scoreMusicPlayed = false;
            firstCountdownPlayed = false;
            reachNoteIndex = 0;

            if (Countdown != null)
            {
                countdownComponent = gameObject.GetOrAddComponent<HMCountdown>();
                // The countdown component receives the first contiguous run of countdown notes,
                // found by following Next from the first note.
                countdownComponent.SetCountDown(Countdown, FindCountdownStartWith(noteList[0]));
            }

            // Must run after noteList is assigned, because every timing helper reads it.
            SyncWithMusic();

            initedNoteList = noteList;
        }

        /// <summary>
        /// Stopping the HMTimer freezes currentTime in Update, so spawning and reaching pause
        /// together with the music.
        /// </summary>
        public void PauseSpawn()
        {
            Singleton<HMTimer>.Instance.Stop();
            if (scoreMusicSource != null)
            {
                scoreMusicSource.Pause();
            }
        }

        public void ResumeSpawn()
        {
            if (scoreMusicSource != null)
            {
                scoreMusicSource.Resume();
            }
            Singleton<HMTimer>.Instance.Start();
        }

        /// <summary>
        /// Works out when the countdown, music, first spawn and first reach happen so that the
        /// first action note arrives once the prelude and first countdown have passed. noteIndex is
        /// set before GetReachTime is called, because the reach time depends on it.
        /// </summary>
        private void SyncWithMusic()
        {
            var countdownHMNoteInfos = FindCountdownStartWith(noteList[0]);
            var preludeNotes = GetPreludeNotes();
            // Counts the first countdown run plus the leading prelude notes, so the first action
            // note follows both in the list.
            firstActionNoteIndex = countdownHMNoteInfos.Count + preludeNotes.Count;
            noteIndex = firstActionNoteIndex;
            if (IsMoving())
            {
                var reachTime = GetReachTime();
                var preludeTime = GetPreludeTime();
                var firstCountdownTime = GetFirstCountdownTime();
                var firstNoteReachTime = preludeTime + firstCountdownTime;
                // When travel is shorter than the lead-in, the music starts at once and the spawn
                // waits. Example: reach 2 s, prelude 1 s, countdown 2 s gives music 0, countdown
                // at 1, spawn at 1, first action reach at 3.
                if (firstNoteReachTime > reachTime)
                {
                    scoreMusicDelayTime = 0;
                    countdownDelayTime = preludeTime;
                    timeUntilNextSpawn = firstNoteReachTime - reachTime;
                    nextReachTime = scoreMusicDelayTime;
                    firstActionNoteReachTime = firstNoteReachTime;
                }
                else
                {
                    // When travel is longer, the music is delayed instead and the note spawns at
                    // once. Example: reach 4 s, prelude 1 s, countdown 2 s gives music at 1,
                    // countdown at 2, spawn at 0, first action reach at 4.
                    scoreMusicDelayTime = reachTime - firstNoteReachTime;
                    countdownDelayTime = scoreMusicDelayTime + preludeTime;
                    timeUntilNextSpawn = 0;
                    nextReachTime = scoreMusicDelayTime;
                    firstActionNoteReachTime = reachTime;
                }
            }
            else
            {
                var reachTime = GetReachTime();
                var preludeTime = GetPreludeTime();
                var firstCountdownTime = GetFirstCountdownTime();
                // For static notes the reach time is one beat. Example: beat 0.5 s, prelude 1 s,
                // countdown 2 s gives music 0, countdown at 0.5, spawn at 2.5, first action reach
                // at 3.
                if (preludeTime >= reachTime)
                {
                    scoreMusicDelayTime = 0;
                    countdownDelayTime = preludeTime - reachTime;
                    timeUntilNextSpawn = preludeTime + firstCountdownTime - reachTime;
                    nextReachTime = scoreMusicDelayTime;
                    firstActionNoteReachTime = timeUntilNextSpawn + reachTime;
                }
                else
                {
                    // Prelude shorter than a beat: music waits one beat. Example: beat 0.5 s, no
                    // prelude, countdown 2 s gives music at 0.5, spawn at 2, first action reach at
                    // 2.5.
                    scoreMusicDelayTime = reachTime;
                    countdownDelayTime = 0;
                    timeUntilNextSpawn = preludeTime + firstCountdownTime;
                    nextReachTime = scoreMusicDelayTime;
                    firstActionNoteReachTime = timeUntilNextSpawn + reachTime;
                }
            }
        }

        /// <summary>
        /// Returns the seconds between spawning the note at noteIndex and its arrival. Moving notes
        /// use distance over speed; static notes use a time gap.
        /// </summary>
        protected virtual float GetReachTime()
        {
            float reachTime = 0;
            if (IsMoving())
            {
                float totalDis = 0;
                if (Direction.x != 0)
                {
                    totalDis = Mathf.Abs(SpawnPos.position.x - EvaluationPos.position.x);
                }
                else if (Direction.y != 0)
                {
                    totalDis = Mathf.Abs(SpawnPos.position.y - EvaluationPos.position.y);
                }
                else if (Direction.z != 0)
                {
                    totalDis = Mathf.Abs(SpawnPos.position.z - EvaluationPos.position.z);
                }

                // Reads noteList[noteIndex], so callers must keep noteIndex inside the list.
                var noteInfo = noteList[noteIndex];
                var note = noteInfo.Note;
                var divsions = noteInfo.MeasureAttributes.division;
                // Example: BeatUnitWidth 2.58, a quarter note (Duration equal to division) lasting
                // 0.5 s gives speed 5.16, so a distance of 10.32 takes 2 s.
                var speed = BeatUnitWidth * note.Duration / divsions / noteInfo.NoteDurationTime;
                reachTime = totalDis / speed;
            }
            else
            {
                // A static note is shown one beat ahead when it is the first action note, and
                // otherwise for the duration of the previous note in the list.
                reachTime = noteIndex <= firstActionNoteIndex ? noteList[0].GetBeatUnitDurationTime() : noteList[noteIndex-1].NoteDurationTime;
            }

            return reachTime;
        }

        /// <summary>
        /// Sums durations of the prelude notes at the start of the list, stopping at the first
        /// non-prelude note; 0 when the first note is not prelude.
        /// </summary>
        private float GetPreludeTime()
        {
            var ret = 0f;
            foreach (var noteInfo in noteList)
            {
                if (noteInfo.IsPrelude)
                {
                    ret = ret + noteInfo.NoteDurationTime;
                }
                else
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Sums durations of the first contiguous run of countdown notes. Notes before that run are
        /// skipped, and the loop stops at the first non-countdown note after it.
        /// </summary>
        private float GetFirstCountdownTime()
        {
            var ret = 0f;
            foreach (var noteInfo in noteList)
            {
                if (noteInfo.Countdown > 0)
                {
                    ret = ret + noteInfo.NoteDurationTime;
                }
                else
                {
                    if (ret > 0)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Does nothing unless the game is in progress and the HMTimer runs, so pauses and waits
        /// freeze every schedule below.
        /// </summary>
        protected virtual void Update()
        {
            if (Singleton<HMGameManager>.Instance.Status != HMGameManager.GameStatus.GameInProgress)
            {
                return;
            }

            if (!Singleton<HMTimer>.Instance.IsRunning)
            {
                return;
            }

            if (isActive)
            {
                // Score time advances by the timer's delta, not by frame time, which keeps it
                // stopped while PauseSpawn holds the timer.
                float deltaTime = Singleton<HMTimer>.Instance.DeltaTime(this);
                currentTime += deltaTime;
                timeSinceLastSpawn += deltaTime;

                // The first countdown is shown once; later countdown groups are shown from
                // OnReachNote.
                if (countdownDelayTime <= currentTime && !firstCountdownPlayed)
                {
                    ShowCountdown(FindCountdownStartWith(noteList[0]));
                    firstCountdownPlayed = true;
                }

                if (scoreMusicDelayTime <= currentTime && !scoreMusicPlayed)
                {
                    OnPlayScoreMusic();
                }

                // Each check spawns or reaches at most one note per frame; any overshoot is
                // carried in timeOffset or in the catch-up on the next frames.
                if (!isAllSpawned)
                {
                    OnSpawnNote();
                }

                // Keeps running after all notes are spawned, so the remaining notes still reach
                // and the end events still fire.
                if (nextReachTime <= currentTime)
                {
                    OnReachNote();
                }
            }
        }

        /// <summary>
        /// Ignores empty groups and spawners without a Countdown object.
        /// </summary>
        private void ShowCountdown(List<HMNoteInfo> countdownNotes)
        {
            Log($"ShowCountdown currentTime={currentTime}");
            if (countdownNotes != null && countdownNotes.Count > 0 && countdownComponent != null)
            {
                countdownComponent.ShowCountdown(countdownNotes);
            }
        }

        private List<HMNoteInfo> GetPreludeNotes()
        {
            List<HMNoteInfo> preludeNotes = new List<HMNoteInfo>();
            foreach (var noteInfo in noteList)
            {
                if (!noteInfo.IsPrelude)
                {
                    break;
                }
                else
                {
                    preludeNotes.Add(noteInfo);
                }
            }

            return preludeNotes;
        }

        /// <summary>
        /// Follows Next from the given note and collects the first run of notes with Countdown
        /// above 0. Returns an empty list if none is found before the chain ends.
        /// </summary>
        private List<HMNoteInfo> FindCountdownStartWith(HMNoteInfo noteInfo)
        {
            List<HMNoteInfo> countdownInfos = new List<HMNoteInfo>();
            while (noteInfo != null)
            {
                if (noteInfo.Countdown > 0)
                {
                    countdownInfos.Add(noteInfo);
                }
                else
                {
                    if (countdownInfos.Count > 0)
                    {
                        break;
                    }
                }

                noteInfo = noteInfo.Next;
            }

            return countdownInfos;
        }

        /// <summary>
        /// Handles the note at reachNoteIndex: shows its countdown group, starts a wait, plays a
        /// demonstration, ends the previous note and announces this one. Once past the last note,
        /// it ends the score instead.
        /// </summary>
        private void OnReachNote()
        {
            // Reached one call after the last note, when nextReachTime has gone past the last
            // duration. isActive turns false, so Update stops and later evaluations are ignored.
            if (reachNoteIndex >= noteList.Count)
            {
                isActive = false;
                var lastReachNote = noteList[noteList.Count - 1];
                noteEndEvent.NoteInfo = lastReachNote;
                HMEventManager.TriggerEvent(noteEndEvent);

                scoreEndEvent.NoteList = noteList;
                scoreEndEvent.ScoreMusic = scoreMusic;
                HMEventManager.TriggerEvent(scoreEndEvent);
                return;
            }

            if (PauseOnReach)
            {
                DoPauseOnReach();
            }

            var noteInfo = noteList[reachNoteIndex];

            // Countdown groups among the leading notes are skipped here, because Update already
            // shows the first group.
            if (noteInfo.HasAction(HMNoteAction.COUNTDOWN) && noteInfo.Countdown > 0 &&
                reachNoteIndex >= firstActionNoteIndex)
            {
                ShowCountdown(FindCountdownStartWith(noteInfo));
            }

            if (noteInfo.NeedWait)
            {
                Wait(noteInfo);
            }

            // Evaluates as (isGuideMode and NeedEvaluate) or isGuide(): in guide mode every
            // evaluated note is demonstrated, and guide notes always are.
            if (isGuideMode && noteInfo.NeedEvaluate || noteInfo.isGuide())
            {
                DoGuide();
            }

            // Ending the previous note just before announcing this one keeps the two events in
            // list order; the last note is ended by the block above.
            if (noteInfo.Prev != null)
            {
                noteEndEvent.NoteInfo = noteInfo.Prev;
                HMEventManager.TriggerEvent(noteEndEvent);
            }

            noteReachEvent.NoteInfo = noteInfo;
            HMEventManager.TriggerEvent(noteReachEvent);

            Log(
                $"currentTime={currentTime}, reachNote, noteName={noteInfo.NoteName}, measureIndex={noteInfo.MeasureIndex}, noteIndex={noteInfo.NoteIndex}, noteDurationTime={noteInfo.NoteDurationTime}");
            // The next note reaches one duration later, so reaches follow the music's note lengths
            // from scoreMusicDelayTime onward.
            nextReachTime = nextReachTime + noteInfo.NoteDurationTime;
            reachNoteIndex++;
        }

        private Boolean isGuideMode = false;

        /// <summary>
        /// Pauses for one second and resumes, so each reached note can be inspected; it runs
        /// without blocking Update.
        /// </summary>
        private async void DoPauseOnReach()
        {
            PauseSpawn();
            await Awaiters.Seconds(1);
            ResumeSpawn();
        }

        /// <summary>
        /// Runs once per score, because scoreMusicPlayed is set even when there is no music. Mute
        /// is applied after Play starts the source.
        /// </summary>
        private void OnPlayScoreMusic()
        {
            if (scoreMusic != null)
            {
                scoreMusicSource = scoreMusic;
                scoreMusic.Play();
                scoreMusicSource.mute = mute;
            }

            scoreMusicPlayed = true;

            Log($"playScoreMusic: currentTime={currentTime}");
        }

        /// <summary>
        /// Spawns the note at noteIndex once its gap has elapsed, carrying any overshoot forward so
        /// late frames do not drift the schedule.
        /// </summary>
        protected virtual void OnSpawnNote()
        {
            if (timeSinceLastSpawn >= timeUntilNextSpawn)
            {
                // Example: gap 0.5 s, 0.52 s elapsed gives an offset of 0.02, so the note is given
                // 0.02 s less to reach and its mover starts 0.02 s further along.
                float timeOffset = timeSinceLastSpawn - timeUntilNextSpawn;
                var noteInfo = noteList[noteIndex];
                noteInfo.ReachTime = GetReachTime() - timeOffset;
                SpawnNote(noteInfo, timeOffset);

                // Only the first action note sets the button state at spawn; later notes update it
                // from evaluation events.
                if (noteIndex == firstActionNoteIndex)
                {
                    SetColiderButtonStatus(noteInfo);
                }

                noteIndex++;
                // After the last spawn, the beam link is cleared so a new score does not join its
                // first note to an old one.
                if (noteIndex >= noteList.Count)
                {
                    isAllSpawned = true;
                    prevNoteComponent = null;
                }
                else
                {
                    // The overshoot counts as time already elapsed towards the next gap.
                    timeSinceLastSpawn = timeOffset;
                    if (IsMoving())
                    {
                        // Moving notes are spaced by this note's duration. Static notes use their
                        // reach time before the overshoot was taken off as the gap to the next
                        // spawn: the overshoot is already carried in timeSinceLastSpawn.
                        timeUntilNextSpawn = noteInfo.NoteDurationTime;
                    }
                    else
                    {
                        // ReachTime + timeOffset is the unreduced GetReachTime value. For a static
                        // note with noteIndex past the first action note, that is the previous
                        // note's duration.
                        timeUntilNextSpawn = noteInfo.ReachTime + timeOffset;
                    }
                }

                Log(
                    $"spawnNote: currentTime={currentTime}, notePosition={noteInfo.NotePosition}, noteName={noteInfo.NoteName}, measureIndex={noteInfo.MeasureIndex}, noteIndex={noteInfo.NoteIndex}, reachTime={noteInfo.ReachTime}, noteDurationTime={noteInfo.NoteDurationTime}, timeUntilNextSpawn={timeUntilNextSpawn}");
            }
        }

        /// <summary>
        /// Takes a pooled object, places and activates it. Returns null when the game is not in
        /// progress or the pool has none to give.
        /// </summary>
        public virtual GameObject Spawn(Vector3 spawnPosition, bool triggerObjectActivation = true)
        {
            if (Singleton<HMGameManager>.Instance.Status != HMGameManager.GameStatus.GameInProgress)
            {
                return null;
            }

            GameObject nextGameObject = objectPooler.GetPooledGameObject();

            // mandatory checks
            if (nextGameObject == null)
            {
                return null;
            }

            // Throws instead of returning null, so a template without MMPoolableObject fails at
            // the first spawn.
            if (nextGameObject.GetComponent<MMPoolableObject>() == null)
            {
                throw new Exception(gameObject.name +
                                    " is trying to spawn objects that don't have a PoolableObject component.");
            }

            // we position the object
            nextGameObject.transform.position = spawnPosition;
            nextGameObject.gameObject.SetActive(true);

            // we activate the object
            if (triggerObjectActivation)
            {
                if (nextGameObject.GetComponent<MMPoolableObject>() != null)
                {
                    // triggerObjectActivation also reactivates direct children that carry
                    // ReactivateOnSpawn; grandchildren are not visited.
                    nextGameObject.GetComponent<MMPoolableObject>().TriggerOnSpawnComplete();
                }

                // we reactivate objects with a ReactivateOnSpawn component (used for death animations, etc)
                foreach (Transform child in nextGameObject.transform)
                {
                    if (child.gameObject.GetComponent<ReactivateOnSpawn>() != null)
                    {
                        child.gameObject.GetComponent<ReactivateOnSpawn>().Reactivate();
                    }
                }
            }

            return nextGameObject;
        }

        /// <summary>
        /// Lets other code move the spawn point of each note; it receives SpawnPos.position and the
        /// note and returns the position to use.
        /// </summary>
        public delegate Vector3 SpawnPosProvider(Vector3 defaultSpawnPos, HMNoteInfo hMNoteInfo);

        private SpawnPosProvider spawnPosProvider;

        public void SetSpawnPosProvider(SpawnPosProvider provider)
        {
            this.spawnPosProvider = provider;
        }

        /// <summary>
        /// Places, configures and registers one note. The caller sets ReachTime before this runs,
        /// because HMNote and HMMoving receive the note info here.
        /// </summary>
        protected virtual GameObject SpawnNote(HMNoteInfo noteInfo, float timeOffset = 0)
        {
            noteInfo.Result = HMEvaluationResult.NONE;
            Vector3 spawnPos = SpawnPos.position;
            var note = noteInfo.Note;
            var noteDurationTime = noteInfo.NoteDurationTime;
            if (spawnPosProvider != null)
            {
                spawnPos = spawnPosProvider(spawnPos, noteInfo);
            }

            if (UsePitch && note.Pitch != null)
            {
                var index = (note.Pitch.Step - 67 + 7) % 7;
                // ledger lines start 高音C is C5
                spawnPos.y += index * 0.4f; // 0.4 is height of ledger line
            }

            var go = Spawn(spawnPos);
            var noteComp = go.GetComponent<HMNote>();
            // With UseBeam on, a note whose BeamIndex is 2 is linked to the component spawned just
            // before it.
            if (UseBeam && noteInfo.BeamIndex == 2)
            {
                noteComp.SetNoteInfo(noteInfo, Direction, RecyclePos.position, prevNoteComponent);
            }
            else
            {
                noteComp.SetNoteInfo(noteInfo, Direction, RecyclePos.position, null);
            }

            // has countdown
            if (noteIndex > firstActionNoteIndex) //prevent refresh prelude notes that should be hide
            {
                if (noteInfo.Countdown > 0)
                {
                    go.SetActive(false);
                }
            }

            // Notes are queued with the evaluator in spawn order, the order in which DoGuide and
            // player input judge them.
            if (noteInfo.NeedEvaluate)
            {
                Singleton<HMEvaluator>.Instance.Enqueue(noteComp);
            }

            var divsions = noteInfo.MeasureAttributes.division;
            // Same speed formula as GetReachTime, so the mover covers the spawn-to-evaluation
            // distance in the computed reach time.
            var speed = BeatUnitWidth * note.Duration / divsions / noteDurationTime;
            var hmMoving = go.GetComponent<HMMoving>();
            if (hmMoving != null)
            {
                hmMoving.Direction = Direction;
                hmMoving.Speed = speed;
                hmMoving.SetNoteInfo(noteInfo, timeOffset);
            }

            // Kept for the next beam link; cleared in OnSpawnNote after the last spawn.
            prevNoteComponent = noteComp;
            return go;
        }

        private CoroutineHandle waitHandler;

        /// <summary>
        /// Does nothing unless a wait is active, so the hit path and the timer path cannot resume
        /// twice.
        /// </summary>
        public void UnWait(HMNoteInfo noteInfo)
        {
            if (!waiting)
            {
                return;
            }

            ResumeSpawn();

            // Stops the timed countdown when a hit ended the wait first.
            if (waitHandler.IsRunning)
            {
                Timing.KillCoroutines(waitHandler);
            }

            if (WaitTips != null)
            {
                WaitTips.SetActive(false);
            }

            waiting = false;
        }

        /// <summary>
        /// Freezes the score by stopping the timer and music, then shows the tips. Without a
        /// positive WaitTime, only a hit through the evaluation event ends the wait.
        /// </summary>
        public void Wait(HMNoteInfo noteInfo)
        {
            PauseSpawn();

            if (WaitTips != null)
            {
                WaitTips.SetActive(true);
            }

            waiting = true;
            // The null-conditional makes a null note count as an untimed wait.
            if (noteInfo?.WaitTime > 0)
            {
                waitHandler = Timing.RunCoroutine(WaitTime(noteInfo));
            }
        }

        /// <summary>
        /// Counts WaitTime one-second steps on MEC timing, which keeps running while the HMTimer is
        /// stopped, then ends the wait.
        /// </summary>
        private IEnumerator<float> WaitTime(HMNoteInfo noteInfo)
        {
            for (int i = 0; i < noteInfo.WaitTime; i++)
            {
                Debug.LogError(noteInfo.WaitTime - i);
                yield return Timing.WaitForSeconds(1);
            }

            UnWait(noteInfo);
        }

        /// <summary>
        /// Plays the demonstration: presses the button and shows its guide sprite when one is set,
        /// and plays the guide feedbacks.
        /// </summary>
        private void DoGuide()
        {
            if (this.ColiderButton != null)
            {
                this.ColiderButton.onTouchDown.Invoke();
                this.ColiderButton.GuideSpriteDown();
            }
            
            if (GuideFeebacks != null)
            {
                GuideFeebacks.PlayFeedbacks();
            }

            // The demonstration submits its own judgement (EXCELLENT once the note is within
            // ExcellentTimeGap), so the queued note does not count as a miss.
            Singleton<HMEvaluator>.Instance.Evaluate(true);
        }

        protected void Log(string l)
        {
            if (log)
            {
                DaldeZo.VelsaTec.Logs.Log.Print(l);
            }
        }

        /// <summary>
        /// Stops a running wait countdown, so it cannot call UnWait on a destroyed spawner.
        /// </summary>
        void OnDestroy()
        {
            if (waitHandler.IsRunning)
            {
                Timing.KillCoroutines(waitHandler);
            }
        }

        /// <summary>
        /// Leaves the button enabled unless the next note is a guide note; a null next note also
        /// leaves it enabled.
        /// </summary>
        private void SetColiderButtonStatus(HMNoteInfo nextNoteInfo)
        {
            if (this.ColiderButton != null)
            {
                this.ColiderButton.IsEnable = true;
                if (nextNoteInfo != null && nextNoteInfo.isGuide())
                {
                    this.ColiderButton.IsEnable = false;
                }
            }
        }
    }
}
