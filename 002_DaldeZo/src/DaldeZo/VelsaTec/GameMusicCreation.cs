/*
 * Turns a score text asset into timed playback slots and plays the player's arrangement of sounds
 * over them. Start adds an AudioSource and runs ReadData. ReadData parses the score, fills
 * timePoints with one duration per slot, passes species and the slot count to MusicCreationUIMgr
 * to build the icons, then loads one clip per species per slot. PlayMusic takes the slot keys from
 * the UI and plays slot 0, and Update plays each next slot once the current slot's duration has
 * elapsed. Instrument scores form slots from marked note segments; rhythm scores use one slot per
 * note and repeat the pattern.
 */
using System;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine;


namespace DaldeZo.VelsaTec
{
    public class GameMusicCreation : MonoBehaviour
    {
        /// <summary>
        /// Score source read once by ReadData.
        /// </summary>
        public TextAsset ScoreText;

        /// <summary>
        /// 音符播放开始时间点
        /// </summary>
        private List<float> timePoints = new List<float>();

        /// <summary>
        /// Key held by a rest slot. In rhythm mode such a slot plays with a null clip, so it makes
        /// no sound.
        /// </summary>
        public const string StrRestNote = "X"; 


        /// <summary>
        /// Mark on the note that opens an instrument-mode slot; the timer for that slot restarts
        /// there.
        /// </summary>
        private const string ClipStart = "音频开始";

        /// <summary>
        /// Mark on the note that closes an instrument-mode slot, and in rhythm mode the last note
        /// of the pattern.
        /// </summary>
        private const string ClipEnd = "音频结束";

        /// <summary>
        /// Action whose value lists the instrument species; finding it selects instrument mode.
        /// </summary>
        private const string StrMusicalInstruments = "乐器";

        /// <summary>
        /// Action whose value lists the rhythm species; finding it selects rhythm mode.
        /// </summary>
        private const string StrRhythm = "节奏";

        /// <summary>
        /// Splits a mark's value into species names, so a value of a#b gives the species a and b.
        /// </summary>
        private const char SeparatorSymbol = '#';
        
        
        //乐器
        private const string AudioClipParentPath = "Assets/Resource/RuntimeRes/Games/Game_MusicCreation/Audio/Music1/";
        //节奏
        private const string RhythmAudioClipParentPath = "Assets/Resource/RuntimeRes/Games/Game_MusicCreation/Audio/Music2/";

        /// <summary>
        /// Set to one of the two mode names by ReadData; LoadAudioClip picks its path pattern from
        /// it.
        /// </summary>
        private string musicXmlType = string.Empty;


        /// <summary>
        /// Species names from the mode mark; the UI makes one draggable icon per name, and the icon
        /// text is the key used in dictAudioClips.
        /// </summary>
        private string[] species;

        /// <summary>
        /// 字典 
        /// </summary>
        private Dictionary<string, AudioClip[]> dictAudioClips = new Dictionary<string, AudioClip[]>();

        /// <summary>
        /// 计时器
        /// </summary>
        private float timer = 0;

        /// <summary>
        /// Created in Start; every slot plays through this one source.
        /// </summary>
        private AudioSource audioSource;

        /// <summary>
        /// 当前播放音符下标
        /// </summary>
        private int index = 0;

        /// <summary>
        /// 是否播放音乐
        /// </summary>
        private bool isPlaying = false;


        /// <summary>
        /// Builds the icons, supplies the slot keys and decides whether playback may start.
        /// </summary>
        public MusicCreationUIMgr MusicCreationUIMgr;
        /// <summary>
        /// True once note 0 carries the rhythm mark; switches both ReadData and Update to pattern
        /// mode.
        /// </summary>
        private bool isRhythm;
        /// <summary>
        /// Number of measures the rhythm pattern spans, counted in ReadData.
        /// </summary>
        private int rhythmLength = 0;
        /// <summary>
        /// How many passes of the pattern one PlayMusic call plays.
        /// </summary>
        private int cycleCount = 0;
        /// <summary>
        /// Number of the pass being played, counted from 1.
        /// </summary>
        private int alreadyCycleTime;
        /// <summary>
        /// Per-slot keys copied from the UI in PlayMusic. Entry i selects the species, and i also
        /// selects that species' clip.
        /// </summary>
        private string[] musicCreationKey;

        void Start()
        {
            // playOnAwake is turned off so the source is silent until a slot is played.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            ReadData();
        }

        void Update()
        {
            // timer counts time spent in the current slot and is reset to 0 at every step, so
            // timePoints[index] acts as the length of slot index rather than an absolute time.
            if (isPlaying)
            {
                timer += Time.deltaTime;
                if (isRhythm)
                {
                    if (timer >= this.timePoints[index])
                    {
                        index++;
                        timer = 0;
                        if (index < timePoints.Count)
                        {
                            Debug.Log($"index:{index}");
                            // Slots with no key are skipped without touching the audio source.
                            if (!String.IsNullOrEmpty(musicCreationKey[index]))
                            {
                                if (CheckIsStrRestNote(musicCreationKey[index]))
                                {
                                    audioSource.clip = null;
                                }
                                else
                                {
                                    // The clip index equals the slot index; in rhythm mode all
                                    // clips of one species are the same file.
                                    audioSource.clip = dictAudioClips[musicCreationKey[index]][index];
                                }
                                audioSource.Play();
                            }
                        }
                        else
                        {
                            // End of the pattern: count the finished pass and restart at slot 0
                            // while passes remain. With cycleCount 4, passes 1 to 4 play, and the
                            // increment to 5 stops playback.
                            alreadyCycleTime++;
                            if (alreadyCycleTime <= cycleCount)
                            {
                                index = 0;
                                if (!String.IsNullOrEmpty(musicCreationKey[index]))
                                {
                                    if (CheckIsStrRestNote(musicCreationKey[index]))
                                    {
                                        audioSource.clip = null;
                                    }
                                    else
                                    {
                                        audioSource.clip = dictAudioClips[musicCreationKey[index]][index];
                                    }
                                    audioSource.Play();
                                }
                            }
                            else
                            {
                                isPlaying = false;
                                timer = 0;
                                index = 0;   
                            }
                        }
                    }
                }
                else
                {
                    // Instrument mode plays the slots once. Keys are looked up directly, so each
                    // one must be a species name.
                    if (timer >= this.timePoints[index])
                    {
                        index++;
                        timer = 0;
                        if (index < timePoints.Count)
                        {
                            audioSource.clip = dictAudioClips[musicCreationKey[index]][index];
                            audioSource.Play();
                        }
                        else
                        {
                            // Reset so the next PlayMusic starts cleanly from slot 0.
                            isPlaying = false;
                            timer = 0;
                            index = 0;
                        }
                    }
                }
            }
        }

        public void PlayMusic()
        {
            // Nothing plays until every non-rest slot holds a key.
            if (!MusicCreationUIMgr.CheckMusicCreationIsComplete())
            {
                Debug.Log($"没有完成创编!");
                return;
            }
            
            musicCreationKey = MusicCreationUIMgr.GetIconKey();
            
            // Slot 0 starts here at once; Update moves on to slot 1 after timePoints[0] seconds.
            timer = 0;
            index = 0;
            isPlaying = true;

            if (isRhythm)
            {
                // The pass now starting is pass 1.
                alreadyCycleTime = 1;
                if (CheckIsStrRestNote(musicCreationKey[index]))
                {
                    audioSource.clip = null;
                }
                else
                {
                    audioSource.clip = dictAudioClips[musicCreationKey[index]][index];   
                }
            }
            else
            {
                audioSource.clip = dictAudioClips[musicCreationKey[index]][index];
            }
            audioSource.Play();
        }


        /// <summary>
        /// Being async void, the caller does not wait for it, so the icons and clips appear only
        /// after the score has been read.
        /// </summary>
        public async void ReadData()
        {
            HMScore hmScore = await HMScore.Read(ScoreText.text);
           
            // An empty score leaves timePoints empty, builds no UI and loads no clips.
            if (hmScore.NoteList.Count == 0)
            {
                Debug.LogError("Score is empty");
            }
            else
            {
                bool isStart = false;
                float currentTime = 0;

                int currentMeasuresIndex = 0;
                List<HMNoteInfo> noteInfos = new List<HMNoteInfo>();
                for (int i = 0; i < hmScore.NoteList.Count; i++)
                {
                    HMNoteInfo noteInfo = hmScore.NoteList[i];
                    // The instrument mark may sit on any note; if several notes carry it, the last
                    // one read sets species.
                    if (noteInfo.HasAction(StrMusicalInstruments))
                    {
                        this.musicXmlType = StrMusicalInstruments;
                        string value = noteInfo.GetActionValue(StrMusicalInstruments);
                        species = value.Split(SeparatorSymbol);
                    }
                    if (noteInfo.HasAction(StrRhythm))
                    {
                        // A rhythm mark on a later note stops reading with nothing built, so the
                        // mark must be on note 0.
                        if (i != 0)
                        {
                            Debug.LogError("节奏 类型谱子的标记需要标记在第一个音符！");
                            return;
                        }
                        this.musicXmlType = StrRhythm;
                        string value = noteInfo.GetActionValue(StrRhythm);
                        species = value.Split(SeparatorSymbol);
                        currentTime = 0;
                        isRhythm = true;
                        // Starts at 1 to count the measure the pattern begins in.
                        rhythmLength = 1;
                    }

                    if (isRhythm)
                    {
                        // Each change of measure index adds one. With measures numbered from 0,
                        // notes in measures 0, 0, 1, 1 give rhythmLength 2.
                        if (currentMeasuresIndex != noteInfo.MeasureIndex)
                        {
                            currentMeasuresIndex = noteInfo.MeasureIndex;
                            rhythmLength++;
                        }
                        
                        // Each note, rest or not, is its own slot lasting its own duration. The
                        // infos go to the UI so that rest slots can be marked.
                        this.timePoints.Add(noteInfo.NoteDurationTime);
                        noteInfos.Add(noteInfo);
                        // The end-marked note is still included; the notes after it are not part
                        // of the pattern.
                        if (noteInfo.HasAction(ClipEnd))
                            break;
                    }
                    else
                    {
                        if (noteInfo.HasAction(ClipStart))
                        {
                            isStart = true;

                            //音频开始的时候 当前计时器的时间归零
                            currentTime = 0;
                        }

                        // For example, a start-marked note of 0.5, a plain note of 0.5 and an
                        // end-marked note of 1.0 give 0.5, then 1.0, then a slot of 2.0. The end
                        // note is added here and not below, because isStart is cleared first.
                        if (noteInfo.HasAction(ClipEnd))
                        {
                            isStart = false;
                            currentTime += noteInfo.NoteDurationTime;
                            this.timePoints.Add(currentTime);
                        }

                        // Notes outside a start and end pair add nothing and make no slot.
                        if (isStart)
                        {
                            currentTime += noteInfo.NoteDurationTime;
                        }
                    }
                }

                if (isRhythm)
                {
                    // Integer division: 8 measures in part 0 with a 2-measure pattern give 4
                    // passes, and 9 measures also give 4.
                    cycleCount = hmScore.GetPartMeasuresCount(0)/rhythmLength;
                    MusicCreationUIMgr.SetInfo(species,timePoints.Count, noteInfos);
                }
                else
                {
                    MusicCreationUIMgr.SetInfo(species,timePoints.Count);
                }
                // Clips load only after SetInfo, with one array entry per slot.
                this.LoadAudioClip();
            }
        }

        /// <summary>
        /// Fills dictAudioClips[species][slot]. A species name listed twice makes Dictionary.Add
        /// throw.
        /// </summary>
        private void LoadAudioClip()
        {
            for (int i = 0; i < species.Length; i++)
            {
                dictAudioClips.Add(species[i], new AudioClip[timePoints.Count]);
                for (int j = 0; j < timePoints.Count; j++)
                {
                    string path = string.Empty;
                    switch (musicXmlType)
                    {
                        case StrRhythm:
                            // Rhythm mode: every slot of a species gets the same file,
                            // name/name.wav under the rhythm folder.
                            path = string.Format(RhythmAudioClipParentPath + species[i] + "/" + species[i] + ".wav");
                            break;
                        case StrMusicalInstruments:
                             // Instrument mode: slot j gets file number j + 1, so species piano at
                             // slot 0 loads piano/piano1.wav under the instrument folder.
                             path = string.Format("{0}{1}/{2}{3}.wav", AudioClipParentPath, species[i],species[i] ,j + 1);       
                            break;
                    }
                    
                    dictAudioClips[species[i]][j] = Singleton<ResManager>.Instance.LoadAudio(path);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against StrRestNote.
        /// </summary>
        private bool CheckIsStrRestNote(string s)
        {
            if (s == StrRestNote)
            {
                return true;
            }

            return false;
        }
    }
}
