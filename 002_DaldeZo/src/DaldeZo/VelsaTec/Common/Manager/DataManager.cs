/*
 * Central holder for the data objects the app shares across scenes. Most properties create their
 * object on first access and keep it. UserInfo, DeviceInfo and the metronome and rhythm trainer
 * settings are instead loaded from RecordManager on first access, the two settings falling back to
 * defaults when nothing loads. Setting CourseLevel rebuilds the lesson and section lookup tables.
 * Setting CourseInfo links every unit, lesson, section and activity back to its parent and course
 * id. Records are written by the Save methods and by the UserInfo setter.
 */
using DaldeZo.VelsaTec.Common.Data;
using DaldeZo.VelsaTec.Model;
using System.Collections.Generic;
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Networking;
using Color = UnityEngine.Color;
using ES3Internal;
using System.IO;

namespace DaldeZo.VelsaTec.Common.Manager
{
    /// <summary>
    /// 数据管理器：统一管理游戏流程中跨场景传递的信息，便于资源销毁。
    /// 当前管理的数据主要是 ：个人信息数据、曲线数据、路径数据
    /// </summary> 
    public class DataManager : Singleton<DataManager>
    {
        //各管理器成员
        public PathData Path
        {
            get
            {
                // Lazy creation: the first access builds the PathData and every later access
                // returns that same object. FreeModeData, SettingData, Spine, TrackInfoData and
                // DownloadInfo follow the same pattern.
                if (_pathData == null)
                {
                    _pathData = new PathData();
                }
                return _pathData;
            }
        }
        public FreeModeData FreeModeData
        {
            get
            {
                if (_freeModeData == null)
                {
                    _freeModeData = new FreeModeData();
                }
                return _freeModeData;
            }
        }

        /// <summary>
        /// The ES3Serializable attribute marks this property for Easy Save serialization. The
        /// getter creates the SettingData on first access.
        /// </summary>
        [ES3Serializable]
        public SettingData SettingData
        {
            get
            {
                if (_settingData == null)
                {
                    _settingData = new SettingData();
                }
                return _settingData;
            }
        }        
        public SpineData Spine
        {
            get
            {
                if (_spineData == null)
                {
                    _spineData = new SpineData();
                }
                return _spineData;
            }
        }
        public TrackInfoData TrackInfoData
        {
            get
            {
                if (_trackInfoData == null)
                {
                    _trackInfoData = new TrackInfoData();
                }
                return _trackInfoData;
            }
        }
        private PathData _pathData;
        private FreeModeData _freeModeData;
        private SettingData _settingData;
        private SpineData _spineData;
        private TrackInfoData _trackInfoData;
        
        [ES3Serializable]
        public UserInfo UserInfo
        {
            get
            {
                if (_userInfo == null)
                {
                    // If the load returns null, the field stays null and each later access tries
                    // the load again.
                    _userInfo = Singleton<RecordManager>.Instance.LoadGameRecord<UserInfo>(UserInfo.RecordKey);
                }
                return this._userInfo;
            }
            set
            {
                this._userInfo = value;
                if (this._userInfo == null)
                {
                    // Clearing the user writes default(UserInfo), which is null for a class, under
                    // the same key instead of deleting the key.
                    Singleton<RecordManager>.Instance.SaveGameRecord(UserInfo.RecordKey, default(UserInfo));
                }
                else
                {
                    // The first entry of students, or null when the array is null or empty, is
                    // passed to SetStudentInfo before the user info saves itself.
                    var studentInfos = this._userInfo.students;
                    if (studentInfos != null && studentInfos.Length > 0)
                    {
                        DataManager.Instance.UserInfo.SetStudentInfo(studentInfos[0]);
                    }
                    else
                    {
                        DataManager.Instance.UserInfo.SetStudentInfo(null);
                    }
                    this._userInfo.SaveUserInfo();
                }
            }
        }

        public bool UserInfoIsNull()
        {
            // Reading UserInfo here triggers the record load when nothing is cached, so the result
            // reflects the stored record and not only the field.
            return UserInfo == null;
        }

        //用户信息
        private UserInfo _userInfo;

        public DeviceInfo DeviceInfo
        {
            get
            {
                if (_myDeviceInfo == null)
                {
                    // Read from the system record store, not the game record store used for
                    // UserInfo, and no default object is created when the load returns null.
                    _myDeviceInfo = Singleton<RecordManager>.Instance.LoadSystemRecord<DeviceInfo>(DeviceInfo.RecordKey);
                }
                return this._myDeviceInfo;
            }
        }

        private DeviceInfo _myDeviceInfo;
        
        public DownloadInfo DownloadInfo
        {
            get
            {
                if(_downloadInfo == null)
                {
                    _downloadInfo = new DownloadInfo();
                }
                return _downloadInfo;
            }
        }

        private DownloadInfo _downloadInfo;
        #region ===========================新课程级别数据相关============================
        
        public CourseLevelStatus CourseLevel
        {
            get
            {
                if (_courseLevels == null)
                {
                    _courseLevels = new CourseLevelStatus();
                }
                return _courseLevels;
            }
            set
            {
                _courseLevels = value;
                
                // Both lookup tables are replaced rather than merged, so ids from an earlier
                // course level are dropped. Dictionary.Add throws ArgumentException on a repeated
                // lesson or section id. A null lessons collection throws NullReferenceException
                // here.
                _lessonLevels = new Dictionary<long, LessonLevelStatus>();
                _sectionLevels = new Dictionary<long, SectionLevelStatus>();

                // Example: lesson 7 with sections 70 and 71 gives LessonLevels {7} and
                // SectionLevels {70, 71}. A lesson with null sections adds only its own entry.
                foreach (var lesson in _courseLevels.lessons)
                {
                    _lessonLevels.Add(lesson.lessonId, lesson);
                    if (lesson.sections != null)
                    {
                        foreach (var section in lesson.sections)
                        {
                            _sectionLevels.Add(section.sectionId, section);
                        }
                    }
                }
            }
        }
        
        private CourseLevelStatus _courseLevels; //将在收到服务器的课时节的关联信息会固定丢过来一份

        public Dictionary<long, LessonLevelStatus> LessonLevels
        {
            get
            {
                if (_lessonLevels == null)
                {
                    _lessonLevels = new Dictionary<long, LessonLevelStatus>();
                }
                return _lessonLevels;
            }
        }
        
        private Dictionary<long, LessonLevelStatus> _lessonLevels;

        //获取课时的状态，在登陆后，点击课程之前使用来判断课时是否可以进入
        public LevelStatusEnum GetLessonStatus(long lessonId)
        {
            LessonLevelStatus res;
            if (LessonLevels.TryGetValue(lessonId, out res))
            {
                // The stored value is cast to LevelStatusEnum without a range check. Ids never set
                // through CourseLevel give UNKNOWN.
                return (LevelStatusEnum) res.levelStatus;
            }

            return LevelStatusEnum.UNKNOWN;
        }
        
        public Dictionary<long, SectionLevelStatus> SectionLevels
        {
            get
            {
                if (_sectionLevels == null)
                {
                    _sectionLevels = new Dictionary<long, SectionLevelStatus>();
                }
                return _sectionLevels;
            }
        }
        
        private Dictionary<long, SectionLevelStatus> _sectionLevels;

        public LevelStatusEnum GetSectionStatus(long sectionId)
        {
            SectionLevelStatus res;
            if (SectionLevels.TryGetValue(sectionId, out res))
            {
                // Same lookup as GetLessonStatus, over the section table filled by the CourseLevel
                // setter.
                return (LevelStatusEnum) res.levelStatus;
            }

            return LevelStatusEnum.UNKNOWN;
        }
        
        #endregion
        
        #region ========================课程数据相关=====================
        private CourseInfo _courseInfo;

        public CourseInfo CourseInfo
        {
            get
            {
                if (_courseInfo == null)
                {
                    _courseInfo = new CourseInfo();
                }
                return _courseInfo;
            }
            set
            {
                // A null value is stored and then throws NullReferenceException at the units
                // check. Null units stop right after the course is stored, with nothing linked.
                _courseInfo = value;

                //记录下课程信息
                if (_courseInfo.units == null)
                {
                    return;
                }

                foreach (var unit in _courseInfo.units)
                {
                    // Units point to the course object itself. Lessons, sections and activities
                    // each get a link to their parent plus a copy of courseId, so any node can be
                    // traced upward without searching.
                    unit.course = _courseInfo;
                    if (unit.lessons != null)
                    {
                        foreach (var lesson in unit.lessons)
                        {
                            lesson.unit = unit;
                            lesson.courseId = _courseInfo.courseId;
                            if (lesson.sections != null)
                            {
                                foreach (var section in lesson.sections)
                                {
                                    section.lesson = lesson;
                                    section.courseId = _courseInfo.courseId;
                                    if (section.activities != null)
                                    {
                                        foreach (var activity in section.activities)
                                        {
                                            activity.section = section;
                                            activity.courseId = _courseInfo.courseId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        #endregion
        
        #region ========================RhythmTrainer数据相关=====================
        private RhythmTrainerData rhythmTrainerData;

        public RhythmTrainerData RhythmTrainerData
        {
            get
            {
                if (rhythmTrainerData == null)
                {
                    rhythmTrainerData = new RhythmTrainerData();
                }

                return rhythmTrainerData;
            }
        }
        #endregion
        
        #region ========================节拍器相关数据=====================
        
        public const string metronomeDataKey = "metronomeDataKey";
        
        private MetronomeData metronomeData;

        public MetronomeData MetronomeData
        {
            get
            {
                if (metronomeData == null)
                {

                    // The game record is tried once per null field. If it also yields null, the
                    // defaults below are used and stay in memory until SaveMetronomeData writes
                    // them.
                    metronomeData = Singleton<RecordManager>.Instance.LoadGameRecord<MetronomeData>(metronomeDataKey);
                }
                    
                if (metronomeData == null)
                {

                    metronomeData = CreateMetronomeData();
                }

                return metronomeData;
            }
        }

        public void SaveMetronomeData()
        {
            // Writes the cached field as it is, so MetronomeData must have been read at least once
            // before saving, otherwise null is written.
            Singleton<RecordManager>.Instance.SaveGameRecord(metronomeDataKey,metronomeData);
        }

        /// <summary>
        /// 创建节拍器数据默认值
        /// </summary>
        /// <returns></returns>
        private MetronomeData CreateMetronomeData()
        {
            // Defaults: BPM 80, all indexes 0, beat stress off, paused, and both flags for the
            // beat and rhythm type set to true.
            return new MetronomeData()
            {
                TimbreId = 0,
                BeatIndex = 0,
                BeatIsHert = true,
                Bpm = 80,
                RhythmTypeIndex = 0,
                RhythmTypeIsUseHert = true,
                BeatTheStress = false,
                ThemeIndex = 0,
                IsPause = true
            };
        }

        #endregion
        
        #region ========================节奏训练顾问设置数据=====================
        
        public const string rhythmTrainerSettingDataKey = "rhythmTrainerSettingDataKey";
        
        private RhythmTrainerSettingData rhythmTrainerSettingData;

        public RhythmTrainerSettingData RhythmTrainerSettingData
        {
            get
            {
                if (rhythmTrainerSettingData == null)
                {
                    rhythmTrainerSettingData =
                        Singleton<RecordManager>.Instance.LoadGameRecord<RhythmTrainerSettingData>(rhythmTrainerSettingDataKey);
                }

                if (rhythmTrainerSettingData == null)
                {
                    // When no record loads, the default settings choose the EN meter language.
                    rhythmTrainerSettingData = CreateRhythmTrainerSettingData();
                }

                return rhythmTrainerSettingData;
            }
        }

        public void SaveRhythmTrainerSettingData()
        {
            // Like SaveMetronomeData, this saves the cached instance, which is null unless the
            // property was read first.
            Singleton<RecordManager>.Instance.SaveGameRecord(rhythmTrainerSettingDataKey, rhythmTrainerSettingData);
        }

        /// <summary>
        /// 创建节奏训练顾问默认值
        /// </summary>
        /// <returns></returns>
        private RhythmTrainerSettingData CreateRhythmTrainerSettingData()
        {
            return new RhythmTrainerSettingData()
            {
                rhythmTrainerMeterLanguageTypeEnum = RhythmTrainerMeterAudio.RhythmTrainerMeterLanguageTypeEnum.EN
            };
        }

        #endregion

        /// <summary>
        /// Starts empty and is never filled by this class; lists are keyed by recommend scene.
        /// </summary>
        public Dictionary<RecommendSceneEnum,List<RecommendInfo>> RecommendInfoDict = new Dictionary<RecommendSceneEnum, List<RecommendInfo>>();
        
        /// <summary>
        /// 节拍器用户偏好设置数据
        /// </summary>
        public MetronomePreferenceInfo MetronomePreferenceInfo
        {
            // A plain auto-property with no lazy default, so it stays null until something assigns
            // it.
            get;
            set;
        }

        public void DeletLocaData()
        {
            // The record is deleted first. Setting UserInfo to null then goes through the setter,
            // which writes a default value back under the same key.
            Singleton<RecordManager>.Instance.DeletGameRecord(UserInfo.RecordKey);
            this.UserInfo = null;
        }
        
        /// <summary>
        /// 只是开启,没有初始化调用Init()
        /// </summary>
        public override void Init()
        {
            
        }
    }

}
