/*
 * Spawns the score's notes one at a time on a timer. It also follows demo measures the way the
 * gameplay class does, where the Example action starts one and the measure's last note ends it,
 * and it tints the plate of each note spawned inside a demo measure.
 */
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine;

namespace DaldeZo.VelsaTec
{
    public class HMFruitFactoryNoteSpawner : HMNoteSpawner
    {
        private HMFruitFactoryGamePlay.PlayState state = HMFruitFactoryGamePlay.PlayState.None;

        protected override void OnSpawnNote()
        {
            if (timeSinceLastSpawn >= timeUntilNextSpawn)
            {
                // spawn real note
                HMNoteInfo spawnNoteInfo = noteList[noteIndex];
                spawnNoteInfo.ReachTime = GetReachTime();
                GameObject note = SpawnNote(spawnNoteInfo, 0f);
                noteIndex++;
                if (noteIndex >= noteList.Count)
                {
                    // spawned whole score
                    isAllSpawned = true;
                    prevNoteComponent = null;
                }
                else
                {
                    // Only the wait is subtracted, so any overshoot carries over. Example: a wait
                    // of 0.5 and 0.52 elapsed leave 0.02 toward the next note.
                    timeSinceLastSpawn -= timeUntilNextSpawn;
                    // prepare to spawn next note
                    if (IsMoving())
                    {
                        // Moving notes are spaced by this note's duration; other notes are spaced
                        // by its reach time.
                        timeUntilNextSpawn = spawnNoteInfo.NoteDurationTime;
                    }
                    else
                    {
                        timeUntilNextSpawn = spawnNoteInfo.ReachTime;
                    }
                }
                if(spawnNoteInfo.HasAction(HMFruitFactoryGamePlay.Example))
                {
                    state = HMFruitFactoryGamePlay.PlayState.Example;
                    ColiderButton.IsEnable = false;
                }
                switch (state)
                {
                    case HMFruitFactoryGamePlay.PlayState.Example:
                        // Each note spawned in a demo measure must carry an
                        // HMFruitChangePlateColor.
                        note.GetComponent<HMFruitChangePlateColor>().ChangeColor();
                        break;
                }
                if (spawnNoteInfo.GetIsMeasureLastNote)
                {
                    state = HMFruitFactoryGamePlay.PlayState.None;
                }
                Log($"spawnNote: currentTime={currentTime}, noteName={spawnNoteInfo.NoteName}, measureIndex={spawnNoteInfo.MeasureIndex}, "
                    + $"noteIndex={spawnNoteInfo.NoteIndex}, reachTime={spawnNoteInfo.ReachTime}, noteDurationTime={spawnNoteInfo.NoteDurationTime}, "
                        + $"timeUntilNextSpawn={timeUntilNextSpawn}");
            }
        }
    }
}
