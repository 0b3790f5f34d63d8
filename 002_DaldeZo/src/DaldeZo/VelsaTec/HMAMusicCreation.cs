/*
 * Runs a music-creation round in which the player fills four cells by dragging, and the score
 * built from those cells is played back. When the score-ready event arrives, the notes and music
 * are stored and a score built from the cells so far is played without music. Each drag event sets
 * one cell. Once all four cells are set, a full score is built, and the first completion raises
 * the BGMAlolowStart event. A BGMStart event replays the full score with the stored music. A
 * settlement event stores the settlement info and ends the game three seconds later.
 */
using UnityEngine;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Model;
using System.Collections;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Audio;

namespace DaldeZo.VelsaTec
{
    public class HMAMusicCreation : HMBaseGamePlay,
        HMEventListener<HMNoteReachEvent>,
        HMEventListener<HMScoreReadyEvent>,
        HMEventListener<HMGameEvent>,
        HMEventListener<HMSettlementEvent>
    {
        public HMScorePlayer scorePlayer;
        private List<HMNoteInfo> noteList;
        private TeltavikAudioSource scoreMusic;

        private HMScoreCreator scoreCreator = new HMScoreCreator();

        private List<HMScoreCreator.CellType> cells = new();

        private bool isFirstReady = false;
        private void Start()
        {
            // Four cells start as None, so isAllCellReady stays false until a drag event has set
            // each index 0 to 3.
            for (int i = 0; i < 4; i++)
            {
                cells.Add(HMScoreCreator.CellType.None);
            }
            Invoke("StartGame", 2);
        }

        private void OnEnable()
        {
            this.HMEventStartListening<HMNoteReachEvent>();
            this.HMEventStartListening<HMScoreReadyEvent>();
            this.HMEventStartListening<HMGameEvent>();
            this.HMEventStartListening<HMSettlementEvent>();
        }

        private void OnDisable()
        {
            this.HMEventStopListening<HMNoteReachEvent>();
            this.HMEventStopListening<HMScoreReadyEvent>();
            this.HMEventStopListening<HMGameEvent>();
            this.HMEventStopListening<HMSettlementEvent>();
        }

        public void OnHMEvent(HMNoteReachEvent eventType)
        {

        }

        List<HMNoteInfo> creationScore;
        List<HMNoteInfo> fullScore;
        /// <summary>
        /// The cells may still be None here, so this first playback shows only what Create makes of
        /// an unfilled pattern.
        /// </summary>
        public void OnHMEvent(HMScoreReadyEvent eventType)
        {
            noteList = eventType.NoteList;
            scoreMusic = eventType.ScoreMusic;
            creationScore = scoreCreator.Create(noteList, cells);
            scorePlayer.Play(creationScore, null);

        }

        public void OnHMEvent(HMGameEvent eventType)
        {
            // A name such as "Drag_2_1" sets cell 2 to Ta, and any other value such as "Drag_2_0"
            // sets QuarterRest. The key must be 0 to 3 or the list indexer throws, and int.Parse
            // throws on a non-numeric part.
            if (eventType.EventName.StartsWith("Drag_"))
            {
                var strs = eventType.EventName.Split('_');
                var key = int.Parse(strs[1]);
                var value = int.Parse(strs[2]);
                cells[key] = value == 1 ? HMScoreCreator.CellType.Ta : HMScoreCreator.CellType.QuarterRest;
                if (isAllCellReady())
                {
                    creationScore = scoreCreator.Create(noteList, cells);
                    // The full score is built from the notes and the creation score rather than
                    // from the cells, so it always follows the latest cell pattern.
                    fullScore = scoreCreator.Create(noteList, creationScore);
                    // isFirstReady makes BGMAlolowStart fire only on the first complete pattern;
                    // later complete edits just refresh the score.
                    if (!isFirstReady)
                    {
                        scorePlayer.UpdateScore(fullScore);
                        HMGameEvent.Trigger(HMAMusicCreationUICtrl.BGMAlolowStart);
                        isFirstReady = true;
                    }
                    else
                    {
                        scorePlayer.UpdateScore(fullScore);
                    }
                }
                else
                {
                    // While any cell is None, only the partial creation score is shown.
                    creationScore = scoreCreator.Create(noteList, cells);
                    scorePlayer.UpdateScore(creationScore);
                }
            }
            // Playback is stopped first so the full score restarts from the beginning with the
            // music kept from the score-ready event.
            if (eventType.EventName == HMAMusicCreationUICtrl.BGMStart)
            {
                scorePlayer.Stop();
                scorePlayer.Play(fullScore,scoreMusic);
            }

        }

        /// <summary>
        /// Waits three seconds after the settlement before OnGameEnd runs.
        /// </summary>
        private IEnumerator OnCreationSaved(ActivitySettlementInfo settlementInfo)
        {
            yield return new WaitForSeconds(3f);
            OnGameEnd();
        }

        /// <summary>
        /// Returns false at the first None cell, so it is true only once every cell has been set.
        /// </summary>
        private bool isAllCellReady()
        {
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i] == HMScoreCreator.CellType.None)
                {
                    return false;
                }
            }
            return true;
        }

        public void OnHMEvent(HMSettlementEvent eventType)
        {
            // The settlement info is stored before the delayed OnGameEnd runs.
            SetSettlementInfo(eventType.SettlementInfo);
            StartCoroutine(OnCreationSaved(eventType.SettlementInfo));
        }
    }
}
