/*
 * Keeps, for each metronome sound ID in config, an array of loaded audio sources, and plays one of
 * them for each beat of the selected ID. Init loads every set and selects the first config entry,
 * and ChangeAudio switches only to loaded IDs. Release, and any reload, release all loaded
 * sources. Sets not flagged by IsHumanVoice play element 0 for strong beats and element 1 for weak
 * ones.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using TabToySpace;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class MetronomeAudio
    {
        private Dictionary<int, TeltavikAudioSource[]> audioDics;

        private int _curAudioId;
        /// <summary>
        /// Setting the ID looks it up in audioDics, so an unknown ID throws KeyNotFoundException;
        /// ChangeAudio checks the key first.
        /// </summary>
        private int curAudioId
        {
            get { return _curAudioId; }
            set
            {
                _curAudioId = value;
                curAudioCount = audioDics[curAudioId].Length;
                isHumanVoice = Singleton<ConfigManager>.Instance.IsHumanVoice(value);

            }
        }
        bool isHumanVoice = false;
        int curAudioCount;

        public void Init(List<MetronomeAudioData> config)
        {

            LoadAudios(config);

            // An empty config throws here, since config[0] does not exist.
            curAudioId = config[0].ID;

        }

        private void LoadAudios(List<MetronomeAudioData> config)
        {


            if (audioDics == null)
            {
                audioDics = new Dictionary<int, TeltavikAudioSource[]>();
            }
            else
            {
                ClearAudioDic();
            }

            int audioCount = config.Count;
            for (int i = 0; i < audioCount; i++)
            {
                MetronomeAudioData audioData = config[i];
                int clipCount = audioData.AudioName.Count;
                TeltavikAudioSource[] aduioSources = new TeltavikAudioSource[clipCount];
                for (int j = 0; j < clipCount; j++)
                {
                    string path = Singleton<DataManager>.Instance.Path.GetMetronomeAudioPath(audioData.AudioResPathId, audioData.AudioName[j]);
                    aduioSources[j] = Singleton<AudioManager>.Instance.LoadAudio(path, 1f, false, true);

                }
                // A duplicate ID in config makes Add throw.
                audioDics.Add(audioData.ID, aduioSources);
            }
        }

        public bool ChangeAudio(int Id)
        {
            if (audioDics.ContainsKey(Id))
            {
                curAudioId = Id;
                return true;
            }
            return false;
        }

        public void Play(bool isStrong)
        {
            // The selected set needs at least two clips.
            if (isStrong)
            {
                audioDics[curAudioId][0].Play(1f);
            }
            else
            {
                audioDics[curAudioId][1].Play(0.8f);
            }
        }
        public void Play(bool isStrong, BroadMetronomeData data)
        {
            // Sets flagged by IsHumanVoice play the clip at the beat index, so such a set needs at
            // least as many clips as beats per bar. Sub-beats always use element 1 of the set with
            // ID 0, whichever set is selected.
            if (isHumanVoice)
            {

                if (data.isFirstInTypes)
                {
                    audioDics[curAudioId][data.index].Play(isStrong?1f:0.8f);
                }
                else
                {
                    // d段使用弱音
                    audioDics[0][1].Play(0.8f);
                }

            }
            else
            {
                if (isStrong)
                {
                    audioDics[curAudioId][0].Play(1f);
                }
                else
                {
                    audioDics[curAudioId][1].Play(0.8f);
                }
            }
        }

        private void ClearAudioDic()
        {
            var values = audioDics.Values;
            foreach (var item in values)
            {
                foreach (var clip in item)
                {
                    if (clip != null)
                        clip.Release();
                }
            }
            audioDics.Clear();
        }

        public void Release()
        {
            ClearAudioDic();
        }

    }
}
