/*
 * Runs a metronome session. The constructor creates a persistent GameObject carrying an
 * AudioSource and an AudioFilterMetronome. Init then loads rhythm patterns for each tempo key from
 * score XML, loads sound-set images and sound sets, and subscribes to the metronome event. Each
 * event reaches PlayMetronomeAudio, which may force weak sounds before MetronomeAudio plays a
 * clip. Tempo, signature and rhythm-type changes go to the filter component, and SetBPM restarts
 * it; Release unsubscribes, destroys the GameObject and releases the loaded assets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Common.Manager;
using TabToySpace;
using UnityEngine;
using VEngine;

namespace DaldeZo.VelsaTec.MusicKit
{

    public class MetronomeGamePlay
    {
        /// <summary>
        /// One rhythm pattern: its name, an optional image, and the start of each note as a
        /// fraction of a beat, or null for a one-note pattern.
        /// </summary>
        public class RhythmTypeData
        {
            public Asset imageAsset;
            public string rhythmTypeName;
            public float[] beatProgress;
        }

        private AudioSource audioSource;
        private AudioFilterMetronome audioFilterMetronome;
        private GameObject audioFilterGo;

        //<TempoValue(bpm/min)节拍类型列表>
        private Dictionary<int, List<RhythmTypeData>> rhythmTypeData;

        private Dictionary<int, List<int>> _beatTempoDic;
        /// <summary>
        /// Loaded from ConfigManager on first read; Release sets it to null, so the next read loads
        /// it again. Its keys decide which rhythm XML files are read.
        /// </summary>
        private Dictionary<int, List<int>> beatTempoDic
        {
            get
            {
                if (_beatTempoDic == null)
                {
                    _beatTempoDic = Singleton<ConfigManager>.Instance.GetMetronomeBeatTempo();
                }
                return _beatTempoDic;
            }
            set
            {
                _beatTempoDic = value;
            }
        }

        private MetronomeAudio metronomeAudio;
        bool needStrong = true;
        Dictionary<int, Asset> metronomeAudioImage;


        public MetronomeGamePlay()
        {
            metronomeAudio = new MetronomeAudio();

            CreateAudioFilter();
        }

        public async Task Init(List<MetronomeAudioData> config)
        {
            await LoadRhythmTypeDatas();

            //load audio image
            await LoadMetronomeAudioImages(config);

            //create audio
            metronomeAudio.Init(config);

            // The listener is added after metronomeAudio.Init, so no event is played before the
            // sound sets are loaded.
            Singleton<EventCenter>.Instance.AddListener<BroadMetronomeData>(EventCenter.EventType.BroadMetronomeData, PlayMetronomeAudio);
        }

        /// <summary>
        /// Loads only the sound sets. Rhythm types and images stay unloaded, so
        /// GetRhythmTypeDataByTempo, ChangeMetronomeRhythmType and GetMetronomeAudioImage must not
        /// be used after InitPure alone.
        /// </summary>
        public void InitPure(List<MetronomeAudioData> config)
        {
            //create audio
            metronomeAudio.Init(config);

            Singleton<EventCenter>.Instance.AddListener<BroadMetronomeData>(EventCenter.EventType.BroadMetronomeData, PlayMetronomeAudio);
        }

        private async Task LoadMetronomeAudioImages(List<MetronomeAudioData> config)
        {
            metronomeAudioImage = new Dictionary<int, Asset>();

            //load audio image
            foreach (var item in config)
            {
                string path = Singleton<DataManager>.Instance.Path.GetMetronomeAudioImagePath(item.ImageResPathId, item.ImageName);
                Asset asset = await Singleton<ResManager>.Instance.LoadSpriteARAsync(path);

                // Assets that fail to load are skipped, so GetMetronomeAudioImage returns null for
                // their IDs; a duplicate ID makes Add throw.
                if (asset != null)
                    metronomeAudioImage.Add(item.ID, asset);
            }
        }

        public Sprite GetMetronomeAudioImage(int Id)
        {
            if (metronomeAudioImage.TryGetValue(Id, out var image))
            {
                return image.asset as Sprite;
            }
            else
            {
                return null;
            }
        }


        public List<RhythmTypeData> GetRhythmTypeDataByTempo(int tempo)
        {
            if (rhythmTypeData.TryGetValue(tempo, out var list))
            {
                return list;
            }
            return null;
        }

        private RhythmTypeData GetRhythmTypeData(int tempo, string typeName)
        {
            var list = GetRhythmTypeDataByTempo(tempo);
            if (list != null)
            {
                int count = list.Count;
                for (int i = 0; i < count; i++)
                {
                    RhythmTypeData data = list[i];
                    if (data.rhythmTypeName == typeName)
                        return data;
                }
            }
            return null;
        }

        public Dictionary<int, List<int>> GetBeatTempoDic()
        {
            return beatTempoDic;
        }

        public void ChangeMetronomeAudio(int Id)
        {
            metronomeAudio.ChangeAudio(Id);
        }

        public void ChangeMetronomeRhythmType(int tempo, string typeName)
        {
            audioFilterMetronome.SetRhythmTempo(tempo);
            // GetRhythmTypeData returns null for an unknown tempo or name, which makes this line
            // throw. A null beatProgress is accepted and means no sub-beats.
            audioFilterMetronome.SetRhythmTypeProgress(GetRhythmTypeData(tempo, typeName).beatProgress);
        }

        public void ChangePlayStrongStatus(bool _needStrong)
        {
            needStrong = _needStrong;
        }

        public bool GetNeedStrongStatus()
        {
            return needStrong;
        }

        private void PlayMetronomeAudio(BroadMetronomeData data)
        {
            bool isStrong = data.isStrong;
            // Turning needStrong off makes every beat weak: sets flagged by IsHumanVoice play at
            // volume 0.8, and other sets play their weak clip.
            if (!needStrong)
            {
                isStrong = false;
            }

            metronomeAudio.Play(isStrong, data);
        }

        private void PlayMetronomeAudio(bool isStrong)
        {
            if (!needStrong)
            {
                isStrong = false;
            }

            metronomeAudio.Play(isStrong);
          
        }

        public void Begin()
        {
            audioFilterMetronome.Begin();
        }

        public void Stop()
        {
            audioFilterMetronome.Stop();
        }


        /// <summary>
        /// Restarts even when the metronome was stopped, and Begin resets the beat counter, so the
        /// next beat is the first of a bar.
        /// </summary>
        public void SetBPM(int value)
        {
            if (audioFilterMetronome.running)
            {
                Stop();
            }
            audioFilterMetronome.SetBPM(value);
            Begin();
        }

        public void SetHI(int value)
        {
            audioFilterMetronome.SetHi(value);
        }
        public void SetLow(int value)
        {
            audioFilterMetronome.SetLow(value);
        }

        /// <summary>
        /// Thresholds are lower bounds checked from fast to slow: 130 gives Allegro, 60 gives
        /// Larghetto, and anything under 40 keeps Larghissimo.
        /// </summary>
        public string GetBPMName(int bpm)
        {
            string name = "Larghissimo";
            if (bpm >= 200)
            {
                name = "Prestissimo";
            }
            else if (bpm >= 168)
            {
                name = "Presto";
            }
            else if (bpm >= 120)
            {
                name = "Allegro";
            }
            else if (bpm >= 108)
            {
                name = "Moderato";
            }
            else if (bpm >= 76)
            {
                name = "Andante";
            }
            else if (bpm >= 66)
            {
                name = "Adagio";
            }
            else if (bpm >= 60)
            {
                name = "Larghetto";
            }
            else if (bpm >= 40)
            {
                name = "Largo";
            }
            return name;
        }

        private void CreateAudioFilter()
        {
            // DontDestroyOnLoad keeps this object across scene loads until Release destroys it.
            // OnAudioFilterRead is called only while the AudioSource on the same GameObject plays,
            // and AudioFilterMetronome.Begin starts that playback.
            audioFilterGo = new GameObject("AudioFilter");
            audioSource = audioFilterGo.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.volume = 0;
            audioFilterMetronome = audioFilterGo.AddComponent<AudioFilterMetronome>();
            audioFilterMetronome.audioSource = audioSource;
            GameObject.DontDestroyOnLoad(audioFilterGo);
        }

        private async Task LoadRhythmTypeDatas()
        {
            rhythmTypeData = new Dictionary<int, List<RhythmTypeData>>();

            foreach (int tempo in beatTempoDic.Keys)
            {
                //TempoValue(bpm/min)
                string path = Singleton<DataManager>.Instance.Path.GetMetronomeRhythmTypeXMLPath(tempo);
                TextAsset asset = Singleton<ResManager>.Instance.LoadMusicXml(path);
                HMScore hmScore = await HMScore.Read(asset.text);
                rhythmTypeData.Add(tempo, await GetRhythmTypeDataList(hmScore.NoteList));
            }
            // Replaces the first pattern of tempo key 4 with a one-entry array, which fails the
            // Length > 1 test in AudioFilterMetronome, so that pattern gets no sub-beats. A config
            // without key 4, or with no patterns for it, throws here.
            rhythmTypeData[4][0].beatProgress = new float[1];
        }

        /// <summary>
        /// Groups consecutive notes by MeasureIndex, one RhythmTypeData per group; for example,
        /// measures [0,0,1,1,1] give groups of two and three notes. lastMeaure starts at 0, so if
        /// the first note is in another measure, measureNotes is empty at measureNotes[0] and the
        /// call throws. An empty list returns no groups, and a measure index that comes back later
        /// forms a new group.
        /// </summary>
        private async Task<List<RhythmTypeData>> GetRhythmTypeDataList(List<HMNoteInfo> list)
        {
            List<RhythmTypeData> rhythmTypes = new List<RhythmTypeData>();

            int count = list.Count;
            int lastMeaure = 0;

            int measureDuration = 0;
            List<HMNoteInfo> measureNotes = new List<HMNoteInfo>();

            //按模块读取
            for (int i = 0; i < count; i++)
            {
                HMNoteInfo note = list[i];

                //循环节拍类型列表中每个节拍类型
                if (note.MeasureIndex == lastMeaure)
                {
                    measureDuration += note.Note.Duration;
                    measureNotes.Add(note);
                    //最后当前集合中全部添加
                    if (i >= count - 1)
                    {
                        RhythmTypeData data = new RhythmTypeData();
                        // The name comes from the action on the measure's first note; without that
                        // action the name stays null and no image is loaded.
                        if (measureNotes[0].TryGetAction("节奏型", out string actionName))
                        {
                            data.rhythmTypeName = actionName;
                            Asset asset = await LoadRhythmTypeImg(actionName);
                            if (asset != null)
                                data.imageAsset = asset;
                        }

                        data.beatProgress = GetRhythmProgress(measureNotes, measureDuration);
                        rhythmTypes.Add(data);
                        measureNotes.Clear();
                        measureNotes.Add(note);
                        // The last note is already in measureNotes when the final group is built, so this
                        // reset is discarded by the break.
                        measureDuration = note.Note.Duration;
                        break;
                    }
                    continue;
                }

                RhythmTypeData data1 = new RhythmTypeData();
                if (measureNotes[0].TryGetAction("节奏型", out string actionName1))
                {
                    data1.rhythmTypeName = actionName1;
                    Asset asset = await LoadRhythmTypeImg(actionName1);
                    if (asset != null)
                        data1.imageAsset = asset;
                }
                data1.beatProgress = GetRhythmProgress(measureNotes, measureDuration);
                rhythmTypes.Add(data1);

                measureNotes.Clear();
                measureDuration = 0;
                lastMeaure = note.MeasureIndex;
                // The note is read again as the first of its measure, so a measure that starts at
                // the last note is still added.
                i--;
            }

            return rhythmTypes;
        }

        /// <summary>
        /// Entry i is the summed duration of the notes before note i, divided by the measure total.
        /// Example: durations [2,1,1] with total 4 give [0, 0.5, 0.75]. Fewer than two notes return
        /// null.
        /// </summary>
        private float[] GetRhythmProgress(List<HMNoteInfo> list, int total)
        {
            int count = list.Count;
            if (count <= 1)
                return null;

            float[] progressArray = new float[count];
            progressArray[0] = 0;
            for (int i = 1; i < count; i++)
            {
                float last = progressArray[i - 1];
                HMNoteInfo noteInfo = list[i-1];
                progressArray[i] = last + (noteInfo.Note.Duration * 1f / total);
            }

            return progressArray;
        }

        public Task<Asset> LoadRhythmTypeImg(string rhythmTypeName)
        {
            string path = Singleton<DataManager>.Instance.Path.GetMetronomeRhythmTypeImg(rhythmTypeName);
            return Singleton<ResManager>.Instance.LoadSpriteARAsync(path);
        }


        public void Release()
        {
            Singleton<EventCenter>.Instance.RemoveListener<BroadMetronomeData>(EventCenter.EventType.BroadMetronomeData, PlayMetronomeAudio);
            // DestroyImmediate removes the filter object at once, before the assets below are
            // released.
            GameObject.DestroyImmediate(audioFilterGo);

            if (rhythmTypeData != null)
            {
                var beatList = rhythmTypeData.Values;

                foreach (List<RhythmTypeData> _list in beatList)
                {
                    int count = _list.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // Pattern images may be null when none loaded, hence the null-conditional
                        // call; the sound-set image map holds only loaded assets.
                        _list[i].imageAsset?.Release();
                    }
                }
            }

            if (metronomeAudioImage != null)
            {
                foreach (Asset item in metronomeAudioImage.Values)
                {
                    item.Release();
                }
            }
            rhythmTypeData = null;
            beatTempoDic = null;
            metronomeAudio.Release();

        }
    }
}
