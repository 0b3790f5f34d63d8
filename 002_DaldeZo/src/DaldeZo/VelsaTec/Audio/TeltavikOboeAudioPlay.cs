/*
 * Plays audio through Oboe. One shared OboeAudioSource is created at construction, and each cached
 * TeltavikOboeAudioSource adds its player to it. GetAudioSource reuses a cached source by audioId,
 * or creates one, registers its player and caches it. Release decrements the reference count and
 * stops the player; at zero it unloads and disposes the clip and player, detaches the player,
 * releases the data's Asset and drops the cache entry.
 */
using E7.Native;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Plugins;
using Oboe.Clip;

namespace DaldeZo.VelsaTec.Audio
{
    public class TeltavikOboeAudioPlay : AudioPlayBase
    {
        OboeAudioSource oboeAudioSource;

        /// <summary>
        /// Uses the OboeInitData defaults: 48000 Hz sample rate, low-latency mode, buffer size 384
        /// and render limit 128.
        /// </summary>
        public TeltavikOboeAudioPlay()
        {
            InitOboe(new OboeInitData());
        }

        public TeltavikOboeAudioPlay(OboeInitData data)
        {
            InitOboe(data);
        }

        private void InitOboe(OboeInitData data)
        {
            // The sharing mode is fixed to Shared; only the audio API is chosen at runtime.
            oboeAudioSource = new OboeAudioSource(data.sampleRate, data.mode,
                SharingMode.Shared, GetAudioApi(), data.buffSize, data.renderLimit);
        }

        public class OboeInitData
        {
            public int sampleRate = 48000;
            public PerformanceMode mode = PerformanceMode.LowLatency;
            public int buffSize = 384;
            public int renderLimit = 128;
        }

        private AudioApi GetAudioApi()
        {
            var sdkInt = AndroidPlugin.GetSdkInt();
            Log.Error(sdkInt);

            // Android API level 26 or higher selects AAudio, and lower levels use OpenSLES; for
            // example, level 25 gives OpenSLES.
            if (sdkInt >= 26)
            {
                return AudioApi.AAudio;
            }
            else
            {
                return AudioApi.OpenSLES;
            }
        }

        /// <summary>
        /// 缓存中获取
        /// </summary>
        /// <param name="data"></param>
        public override TeltavikAudioSource GetAudioSource(TeltavikAudioData data)
        {
            // Null here means a cache miss. On a hit, CheckCache has already raised the reference
            // count and stopped the source.
            TeltavikOboeAudioSource oboeAudioSource = CheckCache(data) as TeltavikOboeAudioSource;

            if (oboeAudioSource == null)
            {
                oboeAudioSource = new TeltavikOboeAudioSource(data);
                // The new player is registered with the shared OboeAudioSource before the source
                // is cached. The returned code is only logged, so the source is cached and
                // returned whatever the code says.
                MalfunctionCode code = this.oboeAudioSource.AddAudioPlayer(oboeAudioSource.GetPlayer());
                sourceDic.Add(data.audioId, oboeAudioSource);
                Log.Error($"oboeAudioSource:{this.oboeAudioSource==null}");
                Log.Error($"TeltavikOboeAudioSource:{oboeAudioSource==null}");
                Log.Error($"TeltavikOboeAudioPlayer:{oboeAudioSource.GetPlayer()==null}");
                Log.Error($"MalfunctionCode:{code.FastEnumToString()}");
            }

            return oboeAudioSource;
        }

        /// <summary>
        /// Tears down the Oboe side of a source in this order: stop the player, unload and then
        /// dispose its clip, dispose the player, and detach it from the shared OboeAudioSource.
        /// Returns early if the player is null.
        /// </summary>
        private void ClearOboeAudioSource(TeltavikOboeAudioSource source)
        {
            Log.Error($"source:{source==null} == {source.teltavikAudioData.audioClip.name}");
            if (source==null)
            {
                return;
            }

            var player=source.GetPlayer();
            Log.Error($"player:{player==null}");
            if (player==null)
            {
                return;
            }
            
            player.Stop();
            
            if (player.OboeAudioClip != null)
            {
                player.OboeAudioClip.Unload();
                player.OboeAudioClip.Dispose();
            }

            player.Dispose();
            Log.Error($"oboeAudioSource:{oboeAudioSource==null}");
            oboeAudioSource.RemoveAudioPlayer(player);
        }

        /// <summary>
        /// 释放
        /// </summary>
        /// <param name="source"></param>
        public override void Release(TeltavikAudioSource source)
        {
            if (source is not TeltavikOboeAudioSource oboeAudioSource)
            {
                return;
            }
            
            // Every Release stops the player even while other holders still share the source.
            // Teardown happens only when the count drops to zero or below.
            source.referenceCount = source.referenceCount - 1;
            oboeAudioSource.GetPlayer().Stop();//暂时使用这个代替停止方案
            if (source.referenceCount <= 0)
            {
                ClearOboeAudioSource(oboeAudioSource);
                // After the Asset is released, base.Release removes the cache entry, so a later
                // GetAudioSource for the same ID builds a fresh source and player.
                source.teltavikAudioData.Release();
                base.Release(source);
            }
        }
    }
}
