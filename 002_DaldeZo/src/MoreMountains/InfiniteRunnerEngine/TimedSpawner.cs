/*
 * Spawns pooled objects at random intervals and at random offsets from the spawner's own position.
 * Start fetches the pooler and draws the first delay. Each Update adds elapsed time, and once that
 * exceeds the delay, TimeSpawn places an object inside the MinPosition to MaxPosition box, draws a
 * new delay and resets the timer. Spawning pauses while the game is not in progress when
 * OnlySpawnWhileGameInProgress is set.
 */
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.InfiniteRunnerEngine
{   
    public class TimedSpawner : Spawner
    {        
        [Space(10)]
        [Header("Position")]
        
        public Vector3 MinPosition;
        /// <summary>
        /// Offsets are added per axis to the spawner's position; for example, a Min x of -1 and a
        /// Max x of 1 spread spawns across two units.
        /// </summary>
        public Vector3 MaxPosition;
        
        [Space(10)]
        [Header("Spawn Timing")]
        
        public float MinSpawnTime = 0.5f;
        public float MaxSpawnTime = 2f;
        
        protected float _timeUntilNextSpawn;
        protected float _timeSinceLastSpawn;

        /// <summary>
        /// 在第一帧之前被调用
        /// </summary>
        protected virtual void Start()
        {
            _objectPooler = GetComponent<MMObjectPooler>();
            _timeUntilNextSpawn = RandomDuration();
        }

        /// <summary>
        /// 在每一帧被调用
        /// </summary>
        protected virtual void Update()
        {
            if (OnlySpawnWhileGameInProgress && (MMSingleton<GameManager>.Instance.Status != GameManager.GameStatus.GameInProgress))
            {
                return;
            }
            if (_timeSinceLastSpawn > _timeUntilNextSpawn)
            {
                TimeSpawn();
            }
            // Frames that return early add no time, so the countdown pauses along with the game.
            _timeSinceLastSpawn += Time.deltaTime;
        }

        /// <summary>
        /// 在每次生成物体时，随机确定生成时间
        /// </summary>
        protected virtual void TimeSpawn()
        {
            Vector3 spawnPosition = this.transform.position;
            spawnPosition.x = spawnPosition.x + Random.Range(MinPosition.x, MaxPosition.x);
            spawnPosition.y = spawnPosition.y + Random.Range(MinPosition.y, MaxPosition.y);
            spawnPosition.z = spawnPosition.z + Random.Range(MinPosition.z, MaxPosition.z);

            Spawn(spawnPosition, true);

            _timeUntilNextSpawn = RandomDuration();
            _timeSinceLastSpawn = 0f;
        }

        /// <summary>
        /// 随机从范围中选值，生成每次物体会间隔多久
        /// </summary>
        /// <returns></returns>
        protected virtual float RandomDuration()
        {
            return Random.Range(MinSpawnTime, MaxSpawnTime);
        }
    }
}
