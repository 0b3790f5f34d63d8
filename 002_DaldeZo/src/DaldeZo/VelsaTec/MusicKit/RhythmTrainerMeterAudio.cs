/*
 * Loads spoken beat clips at construction for every RhythmVoiceTypeEnum value except None, in both
 * English and Chinese, and on each tick plays the clip for the language chosen in the settings.
 * Clips are grouped first by language, then by voice type. A clip that fails to load is left out,
 * so Play skips that voice. Release frees every loaded source and empties the map.
 */
using System;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerMeterAudio
    {
        public enum RhythmTrainerMeterLanguageTypeEnum
        {
            None,
            EN,
            CN
        }

        private Dictionary<RhythmTrainerMeterLanguageTypeEnum, Dictionary<RhythmVoiceTypeEnum, TeltavikAudioSource>>
            meterAudios;

        /// <summary>
        /// Read from the settings only at construction, so later setting changes do not affect this
        /// instance.
        /// </summary>
        private RhythmTrainerMeterLanguageTypeEnum languageTypeEnum;

        public RhythmTrainerMeterAudio()
        {
            CreateMeterAudios();
        }

        void CreateMeterAudios()
        {
            languageTypeEnum = DataManager.Instance.RhythmTrainerSettingData.rhythmTrainerMeterLanguageTypeEnum;

            meterAudios =
                new Dictionary<RhythmTrainerMeterLanguageTypeEnum, Dictionary<RhythmVoiceTypeEnum, TeltavikAudioSource>>();

            foreach (RhythmVoiceTypeEnum voiceType in Enum.GetValues(typeof(RhythmVoiceTypeEnum)))
            {
                if (voiceType == RhythmVoiceTypeEnum.None)
                {
                    continue;
                }

                LoadMeterAudio(ref meterAudios, RhythmTrainerMeterLanguageTypeEnum.EN, voiceType);
                LoadMeterAudio(ref meterAudios, RhythmTrainerMeterLanguageTypeEnum.CN, voiceType);
            }
        }

        /// <summary>
        /// The file name is the lowercased voice-type name, with "_cn" added for Chinese, so a
        /// voice type named X loads "x" and "x_cn". A language's inner map is created on its first
        /// successful load.
        /// </summary>
        void LoadMeterAudio(
            ref Dictionary<RhythmTrainerMeterLanguageTypeEnum, Dictionary<RhythmVoiceTypeEnum, TeltavikAudioSource>> dic,
            RhythmTrainerMeterLanguageTypeEnum langType, RhythmVoiceTypeEnum voiceType)
        {
            var str = voiceType.FastEnumToString().ToLower();

            if (langType == RhythmTrainerMeterLanguageTypeEnum.CN)
            {
                str += "_cn";
            }
            
            var audioPath = DataManager.Instance.Path.GetRhythmTrainerMeterPath(str);
            
            var teltavikAudio = AudioManager.Instance.LoadAudio(audioPath, 1f, false, true);
            
            // A missing source or clip skips the entry, so a language with no loadable clips never
            // gets a key.
            if (teltavikAudio == null || teltavikAudio.teltavikAudioData.audioClip == null)
            {
                return;
            }

            if (dic.TryGetValue(langType, out var langDic))
            {
                langDic.Add(voiceType, teltavikAudio);
            }
            else
            {
                dic.Add(langType, new Dictionary<RhythmVoiceTypeEnum, TeltavikAudioSource>());
                dic[langType].Add(voiceType, teltavikAudio);
            }
        }


        public void Release()
        {
            foreach (var langDic in meterAudios.Values)
            {
                foreach (var audioSource in langDic.Values)
                {
                    audioSource.Release();
                }
            }

            meterAudios.Clear();
        }

        /// <summary>
        /// Light ticks play at volume 0.15 and all others at 1. The configured language must have
        /// at least one loaded clip, or the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public void Play(HMTickReachEvent eventType)
        {
            if (meterAudios[languageTypeEnum].TryGetValue(eventType.VoiceType, out var teltavikAudio))
            {
                if (eventType.VolumeType == RhythmVolumeTypeEnum.Light)
                {
                    teltavikAudio.Play(0.15f);
                    return;
                }

                teltavikAudio.Play(1f);
            }
        }
    }
}
