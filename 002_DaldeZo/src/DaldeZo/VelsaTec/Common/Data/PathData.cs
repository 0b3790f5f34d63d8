/*
 * Builds asset paths for the app's audio, textures, prefabs and XML by joining fixed root folders
 * with a name and extension. Most getters interpolate a private root field with the given name.
 * The metronome audio getter and the id-based image getter instead ask ConfigManager for the
 * folder by resource id. The recording folder is the one path placed under
 * Application.persistentDataPath, the writable per-app folder on the device.
 */
using System.IO;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using Spine.Unity;
using UnityEngine;

namespace DaldeZo.VelsaTec.Common.Data
{
    public class PathData
    {
        /// <summary>
        /// Members are written as lower-case extensions because ConfigManager appends them after a
        /// dot to form the file name.
        /// </summary>
        public enum FileExtension
        {
            ogg,
            wav,
            png,
            txt,
            json,
            bytes
        }
        //App全局背景乐路径
        public string AppBgmPath = "Assets/Resource/RuntimeRes/Common/Audios/APP_BGM_140.ogg";
        
        //节奏配方路径
        private string rhythmicPatternsPath = $"Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Prefabs/Notes";
        
        //节奏训练顾问Meter路径
        private string rhythmTrainerMeterPath = $"Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Audios/Meter";
        //节奏训练顾问Metronome路径
        private string rhythmTrainerMetronomePath = $"Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Audios/Metronome";
        //节奏训练顾问Hit路径
        private string rhythmTrainerTapAudioPath = $"Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Audios/Tap";
        
        //节奏训练顾问偏差播报音频路径
        private string rhythmTrainerDeviationAudioPath = "Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Audios/Deviation";
        
        //节奏训练顾问对话路径
        private string rhythmTrainerDialogAudioPath = $"Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Audios/Dialog";

        /// <summary>
        /// The caller passes a bare name. Example: "Hello" gives
        /// .../HMA_RhythmTrainer/Audios/Dialog/Hello.ogg.
        /// </summary>
        public string GetRhythmTrainerDialogAudioPath(string audioName)
        {
            return $"{rhythmTrainerDialogAudioPath}/{audioName}.ogg";
        }
        
        //节奏音符资源路径
        private string noteIconPath = "";
        
        //录音文件存放的沙箱路径
        private string audioRecordSavePath = "Record";
        public string GetAudioRecordSavePath()
        {
            // Path.Combine inserts the platform separator, giving the persistent data folder
            // followed by Record.
            return Path.Combine(Application.persistentDataPath, audioRecordSavePath);
        }
        public string GetRhythmicPatternsNoteIconPath(string noteName)
        {
            return $"{noteIconPath}/{noteName}.png";
        }
        public string GetRhythmicPatternsPrefabPath(string patternsName)
        {
            // Adds .prefab, so patternsName is a bare asset name under the Notes folder.
            return $"{rhythmicPatternsPath}/{patternsName}.prefab";
        }

        public string GetRhythmTrainerMeterPath(string meterName)
        {
            return $"{rhythmTrainerMeterPath}/{meterName}.ogg";
        }
        
        public string GetRhythmTrainerMetronomePath(string meterName)
        {
            return $"{rhythmTrainerMetronomePath}/{meterName}.ogg";
        }
        
        public string GetRhythmTrainerTapAudioPath(string tapName)
        {
            return $"{rhythmTrainerTapAudioPath}/{tapName}.ogg";
        }

        public string GetRhythmTrainerDeviationAudioPath(string tapName)
        {
            return $"{rhythmTrainerDeviationAudioPath}/{tapName}.ogg";
        }
        
        public string GetRhythmTrainerRhythmAudioPath(string tapName)
        {
            // Built from the Tap folder, so it returns the same path as
            // GetRhythmTrainerTapAudioPath for the same name.
            return $"{rhythmTrainerTapAudioPath}/{tapName}.ogg";
        }

        //节拍器速度跳动音频
        private string metronomeAudioPath = $"Assets/Resource/RuntimeRes/Games/HMA_Metronome/Audios/Metronome";

        public string GetMetronomeAudioPath(int resPathId, string audioName)
        {
            // The folder comes from the ResPath table row for resPathId, not from
            // metronomeAudioPath. Example: a row path X with name Beat gives X/Beat plus the ogg
            // extension.
            return Singleton<ConfigManager>.Instance.GetResPath(resPathId, audioName, FileExtension.ogg);
        }
        
        private string metronomeTexturePath = $"Assets/Resource/RuntimeRes/Games/HMA_Metronome/Textures";
        public string GetMetronomeRhythmTypeImg(string rhythmTypeName)
        {
            return $"{metronomeTexturePath}/RhythmTypes/{rhythmTypeName}.png";
        }
        public string GetMetronomeAudioImagePath(string audioName)
        {
            // The Click prefix is added here. Example: audioName "2" gives
            // .../Textures/MetronomeAudioImages/Click2.png.
            return $"{metronomeTexturePath}/MetronomeAudioImages/Click{audioName}.png";
        }
        public string GetMetronomeAudioImagePath(int resPathId, string audioName)
        {
            // Same table lookup as the metronome audio getter but with the png extension, and the
            // name gets no Click prefix.
            return Singleton<ConfigManager>.Instance.GetResPath(resPathId, audioName, FileExtension.png);
        }
        
        private string metronomeXMLPath = $"Assets/Resource/RuntimeRes/Games/HMA_Metronome/MusicXML";

        public string GetMetronomeRhythmTypeXMLPath(int tempo)
        {
            // Example: tempo 120 gives .../HMA_Metronome/MusicXML/Time_120.xml.
            return $"{metronomeXMLPath}/Time_{tempo}.xml";
        }

        public string GetRhythmTrainerItemAudioPath(LevelStatusEnum status)
        {
            // The enum member's name becomes the file name, so each LevelStatusEnum member needs a
            // .wav of that name in the common audio folder. commonAudioPath is declared further
            // down, but as a field initializer it is set before any method runs.
            return $"{commonAudioPath}/{status.ToString()}.wav";
        }

        //咒术师取书动画
        public string GetSheetMusicMonkeyGetBookAudioPath()
        {
            return $"{commonAudioPath}/曲谱库取书动画音效.wav";
        }

        public string GetFullScoreAudioPath()
        {
            // The extension is taken from FileExtension.ogg, so this points to an eggball file in
            // the common audio folder.
            return $"{commonAudioPath}/eggball.{FileExtension.ogg.FastEnumToString()}";
        }
        
        //节拍挑战活动的本关未解锁音频路径
        public string GetBeatTrainerLockedAudioPath()
        {
            return $"{commonAudioPath}/BeatTrainerLocked.ogg";
        }
        
        private string commonAudioPath = "Assets/Resource/RuntimeRes/Common/Audios";
        private string sheetMusicRootPath = $"Assets/Resource/RuntimeRes/Courses/Books"; //谱书绑定资产的根路径，App相关的部分会放到这里
        
        public string GetMidiFilePlayerPrefabPath()
        {
            // Unlike the other getters, this path is written out in full rather than built from a
            // root field.
            return $"Assets/Resource/RuntimeRes/Common/Prefabs/Game/MidiFilePlayer.prefab";
        }
    }
}
