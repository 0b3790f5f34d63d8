/*
 * Serves as the base class for rhythm-training skills. The constructor wires UI controllers, audio
 * helpers and long-press evaluators from a RhythmTrainerSkillData bundle. Virtual event handlers
 * for score switch, note reach, measure end and evaluation react to the running game and can be
 * extended by subclasses. OnScoreSwitch groups each part's notes into measures keyed 0, 1, 2…;
 * BeginMeasure pulls the current measure from that map, and IsPassTheMeasure grades it and moves
 * the pulsation status that StartEvaluator reads. Release cancels the shared countdown token that
 * the async waits check, and it nulls the measure map and the correct-note set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.UI;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// Holds the per-run state shared by every skill. Subclasses override the virtual handlers and
    /// call the protected helpers, so most fields are protected.
    /// </summary>
    public class RhythmTrainerSkillBase
    {
        protected RhythmTrainerCountDown countDown;
        protected RhythmTrainerMetronome metronome;

        protected RhythmTrainerCyclePointControl cyclePointControl;
        protected RhythmTrainerBeatProgress beatProgress;
        protected RhythmTrainerMeasureProgress measureProgress;

        protected RhythmTrainerMetronomeAudio metronomeAudio;
        protected RhythmTrainerTapAudio tapAudio;
        protected RhythmTrainerDeviationAudio deviationAudio;
        protected RhythmTrainerCountDownAudio countDownAudio;
        protected RhythmTrainerRhythmAudio rhythmAudio;

        /// <summary>
        /// One instance is reused for every weak-guide dialog. OnNoteReach always overwrites its
        /// audio, but it sets the content only when a third field exists, so an earlier dialog's
        /// text stays when a later action has none.
        /// </summary>
        private RhythmTrainerMetronome.DialogData dialogData;

        //入口界面(大厅，关卡地图，关卡内...)
        protected RhythmTrainerData.OpenUIType fromUIType;

        /// <summary>
        /// OnScoreSwitch sets this to Normal. IsPassTheMeasure moves it to NeedPulsation and back.
        /// StartEvaluator reads it to pick which evaluator type to start.
        /// </summary>
        protected RhythmTrainerSkillStatusEnum rhythmTrainerSkillStatus;
        
        //结算方式
        protected RhythmTrainerSettlementViewEnum rhythmTrainerSettlementType;

        //当前小节信息
        protected HMMeasureAttributes curMeasureAttr;
        /// <summary>
        /// Set by BeginMeasure and read by OpenCountDown, ShowMissingPoint(HMOnEvaluationEvent) and
        /// OnGameEnd, so a measure must have begun before any of those run.
        /// </summary>
        protected List<HMNoteInfo> curMeasureNotes;

        /// <summary>
        /// Starts at 1, but OnScoreSwitch resets it to 0. From then on it is the 0-based order key
        /// of the current measure, and IsLastMeasure, SetMeasureProgress and
        /// VerticalGameStartMoveRow compare it with maxMeasureCount.
        /// </summary>
        protected int curIndex = 1;//已经前进小节数
        protected HMRhythmSpawner spawner;
        /// <summary>
        /// The constructor reads element 0, so the array passed in must hold at least one spawner.
        /// </summary>
        protected HMRhythmSpawner[] spawners;
        
        protected RhythmSkillTypeEnum skillType;
        protected ActivityInfo activityInfo;

        protected bool isVertical;
        /// <summary>
        /// True only when a both-hands controller was supplied. It is passed to PreloadPatterns on
        /// every score switch.
        /// </summary>
        protected bool needNullNotePrefab;
        
        protected RhythmTraineUINoteBaseCtrl uiNoteBaseCtrl;
        protected RhythmTrainerBothHandsUINoteCtrl doublehandNoteCtrl;
        protected RhythmTrainerGamePlay gamePlay;
        protected HMScoreSwitchEvent scoreData;

        private SingleHandLongPressEvaluate singleHandLongPressEvaluate;
        private DoubleHandLongPressEvaluate doubleHandLongPressEvaluate;
        
        protected float curMeasureTime ;
        /// <summary>
        /// Holds the NoteIndex of each note judged EXCELLENT or GOOD in the current measure.
        /// Because it is a set, a note evaluated twice counts once here, while totalCorrectCount
        /// grows on every such evaluation.
        /// </summary>
        private HashSet<int> correctNoteIndex = new HashSet<int>();//小节正确的数量
        /// <summary>
        /// Copied once from activityInfo.totalEvaluation at construction and returned unchanged by
        /// GetTotalEvaluateNoteCount.
        /// </summary>
        private int needEvaluateNoteCount ;                                    //总评测的数量
        protected int totalCorrectCount;                                       //总正确音符的数量
        /// <summary>
        /// NoteListHandler overwrites this for every part in turn, so after GetNoteDic it holds the
        /// measure count of the last part in the score.
        /// </summary>
        protected int maxMeasureCount;                                 //总小节数
        /// <summary>
        /// Created with the object and cancelled in Release. OpenCountDown and
        /// VerticalGameStartMoveRow take its token before waiting, so a Release during the wait
        /// makes them throw OperationCanceledException instead of touching released state.
        /// </summary>
        protected CancellationTokenSource countDownSource = new CancellationTokenSource();


        //不同部分的对应的当前小节音符  Dic  int 第几部分 key  int 小节 key
        protected Dictionary<int, Dictionary<int, List<HMNoteInfo>>> measureNoteDic;
        private bool isFirstMove = true;
        /// <summary>
        /// wrongCount counts consecutive failed measures. pulsationWrongCount counts only failures
        /// after the fourth. IsPassTheMeasure resets both on a passed measure.
        /// </summary>
        protected int wrongCount = 0;
        protected int pulsationWrongCount = 0;

        /// <summary>
        /// Field order matters here: activityInfo and both controllers must be assigned before
        /// needEvaluateNoteCount, needNullNotePrefab, InitLongPressEvaluate and SetTitle read them.
        /// Null activityInfo or empty spawners throw.
        /// </summary>
        public RhythmTrainerSkillBase(RhythmTrainerSkillData data)
        {
            spawners = data.spawners;
            spawner = data.spawners[0];
            activityInfo = data.activityInfo;
            uiNoteBaseCtrl = data.uiNoteBaseCtrl;
            countDown = data.countDown;
            metronome = data.metronome;
            gamePlay = data.gamePlay;
            doublehandNoteCtrl = data.bothHandCtrl;
            skillType = data.skillType;
            
            measureProgress = new RhythmTrainerMeasureProgress();
            beatProgress = new RhythmTrainerBeatProgress();
            metronomeAudio = new RhythmTrainerMetronomeAudio();
            deviationAudio = new RhythmTrainerDeviationAudio();
            cyclePointControl = new RhythmTrainerCyclePointControl();
            countDownAudio = new RhythmTrainerCountDownAudio();
            needEvaluateNoteCount = activityInfo.totalEvaluation;
            // Only SightReading and Reading count as vertical; ReadingChallenge and the two-hand
            // types do not.
            isVertical = skillType == RhythmSkillTypeEnum.SightReading || skillType == RhythmSkillTypeEnum.Reading;
            needNullNotePrefab = doublehandNoteCtrl != null;
            // Read once here, so IsRhythmTest keeps this value even if DataManager's open type
            // changes later.
            fromUIType = Singleton<DataManager>.Instance.RhythmTrainerData.MOpenUIType;
            dialogData = new RhythmTrainerMetronome.DialogData();
            // InitLongPressEvaluate creates an evaluator for each controller that is non-null, so
            // a skill with neither gets no long-press support.
            InitLongPressEvaluate();
            InitTapAudio();

            SetTitle();
        }

        #region --Init

        /// <summary>
        /// Returns null for an index past the end. A negative index passes the check and makes the
        /// array access throw.
        /// </summary>
        protected HMRhythmSpawner GetSpawner(int index)
        {
            if (index <= spawners.Length - 1)
            {
                return spawners[index];
            }
            else
            {
                return null;
            }
        }

        protected int GetTotalEvaluateNoteCount()
        {
            return needEvaluateNoteCount;
        }

        /// <summary>
        /// Called from the base constructor, so an override runs before the derived constructor
        /// body and cannot rely on state set there.
        /// </summary>
        protected virtual void InitTapAudio()
        {
            tapAudio = new RhythmTrainerTapAudio("Drum1");
        }

        #endregion

        #region --小节流程

        /// <summary>
        /// Fetches the measure by its order key from part 0, then takes the time and attributes
        /// from its first note. A missing or empty measure throws at index 0. The null-conditional
        /// clear keeps this from failing on the cleared set after Release.
        /// </summary>
        protected virtual void BeginMeasure(int index, bool isFirstMeasure)
        {
            correctNoteIndex?.Clear();
            curMeasureNotes = GetMeasureNoteList(index);
            curMeasureTime = GetMeasureTime(curMeasureNotes[0]);

            curMeasureAttr = curMeasureNotes[0].MeasureAttributes;
        }

        /// <summary>
        /// Must run before BeginMeasure, because measureNoteDic is built only here. It also rewinds
        /// curIndex to 0 and the status to Normal, so a second score switch restarts the measure
        /// flow.
        /// </summary>
        public virtual void OnScoreSwitch(HMScoreSwitchEvent data)
        {
            Singleton<HMRhythmEvaluator>.Instance.Reset();
            scoreData = data;
            Singleton<RhythmicPatternsManager>.Instance.PreloadPatterns(scoreData.LoadedScore.Score.Parts, needNullNotePrefab);

            GetNoteDic(scoreData.LoadedScore.Score.Parts);

            curIndex = 0;
            rhythmTrainerSkillStatus = RhythmTrainerSkillStatusEnum.Normal;
        }

        public virtual void OnTickReach(HMTickReachEvent data)
        {
         
        }


        /// <summary>
        /// Only two literal mode names are recognised; any other string, including an empty one,
        /// maps to Guide.
        /// </summary>
        private ActivityInfo.ActivityModeEnum GetModeByString(string modeName)
        {
            switch (modeName)
            {
                case "试玩":
                    return ActivityInfo.ActivityModeEnum.Try;
                case "正式":
                    return ActivityInfo.ActivityModeEnum.Normal;
                default:
                    return ActivityInfo.ActivityModeEnum.Guide;
            }
        }

        /// <summary>
        /// The weak-guide action value is split on '$'. Field 0 names the audio, looked up as
        /// "Dialog/" plus that name; field 1 is the mode name; an optional field 2 is the dialog
        /// text. Example: "a$b" plays "Dialog/a" only when b maps to the activity's mode, while a
        /// value with no '$' returns without playing.
        /// </summary>
        public virtual void OnNoteReach(HMNoteReachEvent data)
        {
            if (data.NoteInfo.HasAction("弱引导"))
            {
                string[] value = data.NoteInfo.GetActionValue("弱引导").Split('$');
                if (value.Length <= 1)
                {
                    return;
                }

                string mode = value[1];
                // activityMode is stored as an int, so the mode from GetModeByString is cast
                // before comparing.
                if (activityInfo.activityMode == (int)GetModeByString(mode))
                {
                    string audioKey = "Dialog/" + value[0];
                    dialogData.dialogAudio = scoreData.LoadedScore.LoadedGame.AudioResources[audioKey];
                    if (value.Length > 2)
                    {
                        dialogData.dialogContent = value[2];
                    }

                    metronome.PlayDialog(dialogData);
                }
            }
        }

        public virtual void OnNoteEnd(HMNoteEndEvent data)
        {
   
        }

        /// <summary>
        /// Closes touch input before stopping evaluator 0, so no taps arrive between the measure's
        /// end and the stop.
        /// </summary>
        public virtual void OnMeasureEnd(HMMeasureEndEvent data)
        {
            SetTouchStatus(false);
            Singleton<HMRhythmEvaluator>.Instance.StopEvalutor(0);
         
        }

        /// <summary>
        /// Only EXCELLENT and GOOD count as correct. Every other result leaves both the running
        /// total and the per-measure set unchanged.
        /// </summary>
        public virtual void OnEvaluation(HMOnEvaluationEvent data)
        {
            //统计正确的
            if (data.Result == HMEvaluationResult.EXCELLENT ||
                data.Result == HMEvaluationResult.GOOD)
            {
                totalCorrectCount++;
                correctNoteIndex.Add(data.NoteInfo.NoteIndex);
            }
            
        }

        public virtual void OnGamePause()
        {
           
        }

        public virtual void OnGameResume()
        {
          
        }


        //释放时  归还游戏物体和  清空数据
        public virtual void Release()
        {
            // Returns pooled objects first, then blocks input and evaluation, cancels pending
            // waits, resets the shared timer and releases audio. After this, correctNoteIndex and
            // measureNoteDic are null, so OnEvaluation, GetCorrectCount and ShowMissingPoint(list)
            // would throw, and GetMeasureNoteList returns null.
            Singleton<RhythmicPatternsManager>.Instance.ClearPointPool();
            Singleton<RhythmicPatternsManager>.Instance.ClearRhythmicPatternsPool();
            SetTouchStatus(false);
            StopEvaluator();
            countDownSource.Cancel(true);
            Singleton<HMTimer>.Instance.Reset();
            metronomeAudio.Release();
            tapAudio.Release();
            deviationAudio.Release();
            countDownAudio.Release();

            correctNoteIndex = null;
            measureNoteDic = null;
       
        }

        #endregion

        #region -- 音符列表 handler

        /// <summary>
        /// Each part's key is its position in the score's part list, so part 0 is the first part.
        /// This is the part that BeginMeasure and GetMeasureNoteList use by default.
        /// </summary>
        private void GetNoteDic(List<HMPart> list)
        {
            measureNoteDic = new Dictionary<int, Dictionary<int, List<HMNoteInfo>>>();
            for (int i = 0, count = list.Count; i < count; i++)
            {
                //遍历所有的小节列表
                List<HMNoteInfo> partList = list[i].NoteList;
                measureNoteDic.Add(i, NoteListHandler(partList));
            }
     
        }

        /// <summary>
        /// Groups the notes by MeasureIndex, then renumbers the groups 0, 1, 2… in the dictionary's
        /// enumeration order. Example: notes in measures 4, 4, 5, 7 form groups 4, 5 and 7, keyed
        /// 0, 1 and 2. An empty list throws when the last note is read.
        /// </summary>
        private Dictionary<int, List<HMNoteInfo>> NoteListHandler(List<HMNoteInfo> list)
        {
            Dictionary<int, List<HMNoteInfo>> map = new Dictionary<int, List<HMNoteInfo>>();
            Dictionary<int, List<HMNoteInfo>> dic = new Dictionary<int, List<HMNoteInfo>>();
            map.Clear();
            dic.Clear();
            int count = list.Count;
            //存储次数
            maxMeasureCount = list[count - 1].MeasureIndex + 1;
            //按照小节来排列
            for (int i = 0; i < count; i++)
            {
                HMNoteInfo info = list[i];
                if (map.TryGetValue(info.MeasureIndex, out var infoList))//获取并且add
                {
                    infoList.Add(info);
                }
                else                                 //没有则新建列表再add
                {
                    map.Add(info.MeasureIndex, new List<HMNoteInfo>() {info});
                }
            }
            //序列遍历  打破 key 的限制 防止前面 key 0 索引从4 开始
            int measureOrder = 0;
            foreach (KeyValuePair<int, List<HMNoteInfo>> kv in map)
            {
                dic.Add(measureOrder, kv.Value);
                measureOrder++;
            }

            maxMeasureCount = dic.Count;
            return dic;
        }

        #endregion

        #region --音符评测

        /// <summary>
        /// Grades the measure's notes in order and returns at the first failure, so wrongCount
        /// rises by at most one per call. A rest fails if it got any result other than NONE; any
        /// other note fails unless it is EXCELLENT or GOOD. An empty list passes.
        /// </summary>
        protected virtual bool IsPassTheMeasure(List<HMNoteInfo> list)
        {
            for (int i = 0, count = list.Count; i < count; i++)
            {
                HMEvaluationResult result = list[i].Result;
                //如果是休止符上有反馈 则错误
                if (list[i].Note.IsRest)
                {
                    if (result != HMEvaluationResult.NONE)
                    {
                        wrongCount++;
                        // Trace of consecutive failures: the first three leave the status alone;
                        // the fourth sets NeedPulsation with pulsationWrongCount still 0; the
                        // fifth raises pulsationWrongCount to 1, and so on.
                        if (wrongCount >= 4)
                        {
                            if (wrongCount > 4)
                            {
                                pulsationWrongCount++;
                            }
                            rhythmTrainerSkillStatus = RhythmTrainerSkillStatusEnum.NeedPulsation;
                        }
                        return false;   //错误
                    }  
                }

                else if (result != HMEvaluationResult.EXCELLENT && result != HMEvaluationResult.GOOD)
                {
                    wrongCount++;
                    if (wrongCount >= 4)
                    {
                        if (wrongCount > 4)
                        {
                            pulsationWrongCount++;
                        }
                        rhythmTrainerSkillStatus = RhythmTrainerSkillStatusEnum.NeedPulsation;
                    }
                    return false;       //错误
                }
            }

            // A pass clears both counters. NeedPulsation becomes PulsationSuccess, and any other
            // status, including PulsationSuccess, becomes Normal, so two passes in a row lead back
            // to Normal.
            wrongCount = 0;
            pulsationWrongCount = 0;
            if (rhythmTrainerSkillStatus == RhythmTrainerSkillStatusEnum.NeedPulsation)
            {
                rhythmTrainerSkillStatus = RhythmTrainerSkillStatusEnum.PulsationSuccess;
            }
            else
            {
                rhythmTrainerSkillStatus = RhythmTrainerSkillStatusEnum.Normal;
            }
            return true;            //正确
        }


        //获取当前小节的音符列表
        protected List<HMNoteInfo> GetMeasureNoteList(int measureIndex, int partIndex = 0)
        {
            // Returns null when the map is not built, or when the part or measure key is absent.
            // The measure key is the consecutive order number from NoteListHandler, not the raw
            // MeasureIndex.
            List<HMNoteInfo> list = null;
            if (measureNoteDic != null && measureNoteDic.TryGetValue(partIndex, out var partMeasures))
            {
                if (partMeasures.TryGetValue(measureIndex, out list))
                {
                    return list;
                }
            }

            return list;
        }

        #endregion
        

        #region --UI 相关

        /// <summary>
        /// Shares its lookup with ShowNotes but forwards the caller's index, where ShowNotes always
        /// passes -1.
        /// </summary>
        protected void ShowMultiNotes(List<HMNoteInfo> list, int index)
        {
            if (uiNoteBaseCtrl == null)
            {
                return;
            }

            var noteInfoPrefab = GetNoteInfoPrefab(list);
            uiNoteBaseCtrl.ShowNotes(noteInfoPrefab, list, index);
        }

        protected void ShowNotes(List<HMNoteInfo> list)
        {
            if (uiNoteBaseCtrl == null)
            {
                return;
            }
            var noteInfoPrefab = GetNoteInfoPrefab(list);
            uiNoteBaseCtrl.ShowNotes(noteInfoPrefab, list, -1);
        }

        protected void ShowDoubleHandNotes(List<HMNoteInfo> list, RhythmTrainerBothHandsUINoteCtrl.Hand hand)
        {
            if (doublehandNoteCtrl == null)
            {
                return;
            }

            // Passes true so that patterns which resolve to a null-note object are included for
            // the both-hands display.
            var noteInfoPrefab = GetNoteInfoPrefab(list, true);
            Debug.Log($"prefabs count:{noteInfoPrefab.Count} hand{hand} time:{Time.time}");
            doublehandNoteCtrl.ShowNotes(noteInfoPrefab, list, hand);
        }
        //外部参数 list 预制体名字 外部传list 名字  这里刷新界面 
        protected List<GameObject> GetNoteInfoPrefab(List<HMNoteInfo> list, bool needNullNote = false)
        {
            // Notes whose pattern lookup returns null are skipped, so the result can be shorter
            // than the note list, and its positions need not line up with list indexes.
            List<GameObject> resList = new List<GameObject>();
            for (int i = 0, count = list.Count; i < count; i++)
            {

                HMNoteInfo note = list[i];
                var go = Singleton<RhythmicPatternsManager>.Instance.GetGameObjectByPatterns(note, needNullNote);

                if (go != null)
                {
                    resList.Add(go);
                }
            }
            return resList;
        }
        
        #endregion

        #region --核心方法

        protected HMMeasureAttributes GetMeasureAttr(HMNoteInfo note)
        {
            return note.MeasureAttributes;
        }

        protected void ShowTimeSignature(HMNoteInfo note)
        {
            ShowTimeSignature(note.MeasureAttributes);
        }

        protected void ShowTimeSignature(HMMeasureAttributes attr)
        {
            ShowTimeSignature(attr.beats, attr.beatType);
        }

        /// <summary>
        /// The end of the chain from a note to its attributes to beats and beat type. It does
        /// nothing when there is no single-hand controller.
        /// </summary>
        protected void ShowTimeSignature(int beat, int beatType)
        {
            if (uiNoteBaseCtrl == null)
            {
                return;
            }

            uiNoteBaseCtrl.ShowTimeSignature(beat, beatType);
        }


        //传入part  和 传入的内容列表  开始检测
        protected void StartEvaluator(List<HMNoteInfo> list, float delayTime = 0, int part = 0)
        {
            // While the status is NeedPulsation the evaluator runs as Pulsation; both
            // PulsationSuccess and Normal use the skill's own type.
            var _skillType = rhythmTrainerSkillStatus == RhythmTrainerSkillStatusEnum.NeedPulsation
            ? RhythmSkillTypeEnum.Pulsation
            : skillType;
            Singleton<HMRhythmEvaluator>.Instance.StartEvalutor(list, delayTime, _skillType, part);
        }
        

        //评测器停止
        protected void StopEvaluator()
        {
            // Stops only evaluator 0, the same one that OnMeasureEnd stops.
            Singleton<HMRhythmEvaluator>.Instance.StopEvalutor(0);
        }

        protected float GetMeasureTime(HMNoteInfo note)
        {
            return note.GetMeasureTime();
        }

        protected void SetTouchStatus(bool isOpen)
        {
            if (uiNoteBaseCtrl == null)
            {
                return;
            }

            uiNoteBaseCtrl.ClickBtnSetActive(isOpen);
        }

        private RhythmSkillTypeEnum GetSkillType(string skillDesc)
        {
            return (RhythmSkillTypeEnum) int.Parse(skillDesc.Split('|')[3]);
        }

        protected virtual void SetMeasureProgress()
        {
            // Passes the 0-based curIndex with the total measure count; the progress helper
            // decides how these map to a fraction.
            measureProgress.SetProgress(uiNoteBaseCtrl, curIndex, maxMeasureCount);
        }

        protected virtual void SetMeasureProgress(float progress)
        {
            measureProgress.SetProgress(uiNoteBaseCtrl, progress);
        }

        protected void UpdateBeatProgress(HMNoteInfo note)
        {
            if (uiNoteBaseCtrl == null)
            {
                return;
            }

            // IsLastMeasure is evaluated at call time, so curIndex must already point at the
            // measure being shown.
            uiNoteBaseCtrl.StartUpdateBeatProgress(note.GetMeasureTime(), IsLastMeasure());
        }

        protected float ShowPoint(HMOnEvaluationEvent eventType)
        {
            return cyclePointControl.ShowPoint(uiNoteBaseCtrl, curMeasureTime, eventType);
        }

        /// <summary>
        /// 获取正确打点数
        /// </summary>
        /// <returns></returns>
        protected int GetCorrectCount()
        {
            // Counts distinct correct notes in the current measure only, because BeginMeasure
            // clears the set; totalCorrectCount keeps the whole-game figure.
            return correctNoteIndex.Count;
        }
        
        /// <summary>
        /// Marks each non-rest note that is absent from the correct set and whose result is NONE or
        /// MISS. Notes with any other result are left unmarked even when they were not correct.
        /// </summary>
        protected void ShowMissingPoint(List<HMNoteInfo> list)
        {
            for (int i = 0, count = list.Count; i < count; i++)
            {
                HMNoteInfo info = list[i];
                Logs.Log.Error($"{info.BeatIndexInMeasure}=={info.Result}");
                //正确列表里无该音符
                if (!correctNoteIndex.Contains(info.NoteIndex))
                {
                    if (info.Note.IsRest)
                    {
                        continue;
                    }

                    if (info.Result == HMEvaluationResult.NONE || info.Result == HMEvaluationResult.MISS)
                    {
                        ShowMissingPoint(info);
                    }
                }
            }
        }

        //显示一个缺失打点
        protected void ShowMissingPoint(HMNoteInfo info)
        {
            cyclePointControl.ShowMissingPoint(
                uiNoteBaseCtrl, info.NotePositionInMeasure, curMeasureTime);
        }

        //一轮结束时漏掉的节拍的打点
        protected void ShowMissingPoint(HMOnEvaluationEvent data)
        {
            // Marks only the current measure's notes that come before the evaluated one. Example:
            // an evaluation of NoteIndex 5 can mark notes 3 and 4, if their results are NONE or
            // MISS, but never note 6. Unlike the list overload, this reads Result and does not
            // consult the correct set.
            for (int i = 0, count = curMeasureNotes.Count; i < count; i++)
            {
                HMNoteInfo info = curMeasureNotes[i];
                if (!info.Note.IsRest && data.NoteInfo.NoteIndex > info.NoteIndex)
                {
                    if (info.Result == HMEvaluationResult.NONE || info.Result == HMEvaluationResult.MISS)
                    {
                        //防止评测到未设置为判断的节拍点
                        ShowMissingPoint(info);
                    }
                }
            }
        }

        //节拍器结束 显示这个小节 没触发评测的打点
        protected void ShowMissingPoint(float progress)
        {
            cyclePointControl.ShowMissingPoint(uiNoteBaseCtrl, progress);
        }

        protected void SetBeatProgressSlider(HMTickReachEvent eventType)
        {
            beatProgress.SetBeatProgress(uiNoteBaseCtrl, eventType);
        }

        /// <summary>
        /// 播放节奏谱漂浮音符
        /// </summary>
        /// <param name="info"></param>
        protected virtual void PlayNoteElementsAnim(HMNoteInfo info)
        {
            // Rests never animate. In Guide mode the note is also passed to TestTouchDownBtnClick
            // after its animation starts.
            if (uiNoteBaseCtrl == null)
                return;

            //是休止符则不播放
            if (info.Note.IsRest)
                return;
            
            uiNoteBaseCtrl.PlayNoteElementsAnim(info.NoteIndex); 
            if (activityInfo.activityMode == (int)ActivityInfo.ActivityModeEnum.Guide)
            {
                uiNoteBaseCtrl.TestTouchDownBtnClick(info);
            }
   
        }
        
        
        protected void OpenMetronome(HMNoteInfo note)
        {
            // Re-initialises the metronome with this note's measure attributes; the true flag is
            // passed through unchanged.
            metronome.Init(note, note.MeasureAttributes, true);
        }

        /// <summary>
        /// With a countdown, this waits one measure time in total. Example: a measure of 2.0 s
        /// waits 1.8 s, checks the token, starts the evaluator on curMeasureNotes with a 0.2 s
        /// delay, then waits the last 0.2 s. Without a countdown object it completes at once and
        /// starts no evaluator.
        /// </summary>
        protected async Task OpenCountDown(HMNoteInfo note, bool needStartEvaluator = true)
        {
            CancellationToken cancellationToken = countDownSource.Token;
            if (countDown != null)
            {
                float oneBeatTime = note.GetBeatUnitDurationTime();
                countDown.Init(note.MeasureAttributes.beats, oneBeatTime, false);
                float time = GetMeasureTime(note);
                countDown.StartCountDown();
                if (needStartEvaluator)
                {
                    float delayTime = 0.2f;
                    await Awaiters.Seconds(time - delayTime);
                    cancellationToken.ThrowIfCancellationRequested();
                    StartEvaluator(curMeasureNotes, delayTime);
                    await Awaiters.Seconds(delayTime);
                }
                else
                {
                    await Awaiters.Seconds(time);
                }

                cancellationToken.ThrowIfCancellationRequested();
              
            }
        }
        
        /// <summary>
        /// Sets up and starts the countdown sound from the same beats and beat duration that
        /// OpenCountDown uses, but it returns at once and starts no evaluator.
        /// </summary>
        protected void PlayCountDownAudio(HMNoteInfo note)
        {
            float oneBeatTime = note.GetBeatUnitDurationTime();
            countDownAudio.Init(note.MeasureAttributes.beats, oneBeatTime,false);
            countDownAudio.StartCountDown();
        }


        /// <summary>
        /// The row to load is worked out from curIndex at call time. The end checks read curIndex
        /// again after the wait, so they see any advance made meanwhile. The as-cast yields null
        /// for a non-vertical controller, so this is usable only with the vertical one. Being async
        /// void, a cancellation thrown here is not returned to the caller.
        /// </summary>
        protected async void VerticalGameStartMoveRow(float delayTime)
        {
            int nextNextIndex = curIndex + 2;
            CancellationToken token = countDownSource.Token;
            await Awaiters.Seconds(delayTime);
            token.ThrowIfCancellationRequested();
            var ctrl = uiNoteBaseCtrl as RhythmTraineUINoteCrtl_Vertical;
            // Trace with 5 measures. curIndex 0 loads measure 3, and curIndex 1 loads measure 4.
            // At curIndex 2 and 3 no row is left, so an empty row is moved in. At curIndex 4, the
            // last measure, it returns without moving.
            if (nextNextIndex < maxMeasureCount)
            {
                if (nextNextIndex + 1 < maxMeasureCount)
                {
                    //正序播放则播放下下小节
                    List<HMNoteInfo> nextNextList =
                        GetMeasureNoteList(nextNextIndex + 1);
                    ctrl.MoveRow(GetNoteInfoPrefab(nextNextList), nextNextList);
                }
                else
                {
                    //游戏结束时 最后一行需要替换成顶部地点判断
                    if (curIndex + 1 >= maxMeasureCount)
                    {
                        return;
                    }

                    ctrl.MoveRow(null, null);
                }
            }
            else
            {
                if (curIndex + 1 >= maxMeasureCount)
                {
                    return;
                }

                ctrl.MoveRow(null, null);
            }
        }

        protected void PlayMetronomeAudio(HMTickReachEvent eventType)
        {
            metronomeAudio.Play(eventType);
        }

        /// <summary>
        /// The event argument is not used; every call plays the tap sound at volume 1.
        /// </summary>
        protected void PlayTapAudio(HMOnEvaluationEvent eventType)
        {
            tapAudio.Play(1f);
        }

        /// <summary>
        /// rhythmAudio is never assigned in this class, so it must be set before this is called.
        /// </summary>
        protected void PlayRhythmAudio()
        {
            rhythmAudio.Play(1f);
        }

        /// <summary>
        /// curIndex is 0-based: with 5 measures, this is true from curIndex 4 onward.
        /// </summary>
        protected bool IsLastMeasure()
        {
            return (curIndex + 1) >= maxMeasureCount;
        }
        

        #endregion

        #region --结算

        /// <summary>
        /// Always clears notes of row 0; points are cleared too unless the caller passes false.
        /// </summary>
        protected void ClearNotes(bool isClearPoint = true)
        {
            if (uiNoteBaseCtrl == null)
            {
                return;
            }

            uiNoteBaseCtrl.ClearNotes(0);
            if (isClearPoint)
            {
                ClearPoints(0);
            }
        }

        protected void ClearPoints(int index = 0)
        {
            if (uiNoteBaseCtrl == null)
            {
                return;
            }

            uiNoteBaseCtrl.ClearPoint(index);
        }

        /// <summary>
        /// The test log reads the first note of curMeasureNotes, so a measure must have begun. Any
        /// mode other than Normal broadcasts PlayNextMode instead of calling DoGameEnd, and both
        /// branches wait for the optional video to finish first.
        /// </summary>
        protected async void OnGameEnd(bool finished = true)
        {
            if (IsRhythmTest())
            {
                //打日志
                LogRhythmTest(curMeasureNotes[0], finished);
            }

            int index = gamePlay.GetVideoNoteIndexByMode();
            if (index >= 0)
            {
                // The mode index is mirrored (0→2, 2→0) and counted back from the last note of the
                // final measure. Example: index 0 becomes 2, which picks the third-from-last note.
                // A final measure with fewer notes than that has no video note.
                index = 2 - index;
                // maxMeasureCount comes from the last part processed, while this reads part 0, so
                // the two agree only when both parts have the same number of measures.
                var list = GetMeasureNoteList(maxMeasureCount - 1);
                if (index < list.Count)
                {
                    var note = list[list.Count - 1 - index];
                    await gamePlay.PlayVideo(note);
                }
            }

            
            if (activityInfo.activityMode != (int)ActivityInfo.ActivityModeEnum.Normal)
            {
                //正常模式则直接播放结束音效  next
                Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.PlayNextMode);
            }
            else
            {
                gamePlay.DoGameEnd(finished);
            }
        }

        /// <summary>
        /// True only when the skill was opened from the test selection view, as recorded at
        /// construction.
        /// </summary>
        public bool IsRhythmTest()
        {
           return fromUIType == RhythmTrainerData.OpenUIType.TestSelectView;
        }        
        
        /// <summary>
        /// Returns the field as it stands; unless assigned elsewhere, it is FinalSettlement, the
        /// enum's zero value.
        /// </summary>
        public RhythmTrainerSettlementViewEnum GetRhythmTrainerSettlementType()
        {
            return rhythmTrainerSettlementType;
        }

        /// <summary>
        /// Walks back through Prev to the nearest note carrying the logKeyPattern action. If there
        /// is none, it logs the 0-0 action. On a pass it logs that note's trimmed level. On a
        /// failure it restarts from the note before that marker with passed set to true, so it logs
        /// the previous level or 0-0, and it recurses at most once.
        /// </summary>
        protected void LogRhythmTest(HMNoteInfo noteInfo, bool passed)
        {
            string logKeyPattern = "评测";
            string level = "";
            //防止第一个就是评测  而不是全评测
            while (noteInfo != null)
            {
                level = noteInfo.GetActionValue(logKeyPattern);
                if (String.IsNullOrEmpty(level))
                {
                    noteInfo = noteInfo.Prev;
                }
                else
                {
                    level = level.Trim();
                    break;
                }
            }
            
            
            if (noteInfo == null)
            {
                Singleton<HMGameLogger>.Instance.LogAction("RHYTHM_TEST_0-0");
            }
            else
            {
                if (passed)
                {
                    Singleton<HMGameLogger>.Instance.LogAction("RHYTHM_TEST_" + level);
                }
                else
                {
                    LogRhythmTest(noteInfo.Prev, true);
                }
            }
        }

        protected void ShowUIResult(HMOnEvaluationEvent data)
        {
            ShowUIResult(data.Part, data.Result);
        }

        /// <summary>
        /// Part 1 maps to the right hand and every other part to the left. The long-press helpers
        /// instead map part 0 to the left and every other part to the right.
        /// </summary>
        protected void ShowUIResult(int part, HMEvaluationResult result)
        {
            if (doublehandNoteCtrl == null)
                return;
            doublehandNoteCtrl.PlayResultSpine(part == 1 ? RhythmTrainerBothHandsUINoteCtrl.Hand.Right : RhythmTrainerBothHandsUINoteCtrl.Hand.Left, result);
        }

        /// <summary>
        /// Course 12 selects the RhythmTrainer pack, and every other course selects SheedMusicLib.
        /// The lesson label is the text before the first space of the lesson name, so "A B" gives
        /// "A". Both titles are set when both controllers exist, and only the single-hand title
        /// includes the skill's display name.
        /// </summary>
        protected void SetTitle()
        {
            RhythmTrainerDisplayData displayData = new RhythmTrainerDisplayData();
            var packType =
                activityInfo.courseId == 12 ? RhythmTrainerDisplayData.PackType.RhythmTrainer : RhythmTrainerDisplayData.PackType.SheedMusicLib;
            var lessonNameParts = activityInfo.section.lesson.lessonName.Split(' ');
            var lesson = lessonNameParts.Length >= 1 ? lessonNameParts[0] : "";
            var unit = activityInfo.section.lesson.unit.unitName;
            if (doublehandNoteCtrl != null)
            {
                displayData.SetBothHand(packType, IsRhythmTest(), lesson, unit);
                doublehandNoteCtrl.SetTitle(displayData);
            }

            if (uiNoteBaseCtrl != null)
            {
                displayData.SetSingleHand(packType, IsRhythmTest(),GetSkillTypeDisplayName(skillType),
                    lesson, unit);
                uiNoteBaseCtrl.SetTitleText(displayData);
            }
        }

        /// <summary>
        /// Types without a case, including Pulsation's neighbours not listed here, return an empty
        /// string.
        /// </summary>
        protected virtual string GetSkillTypeDisplayName(RhythmSkillTypeEnum type)
        {
            string typeDisplayName = "";
            switch (type)
            {
                case RhythmSkillTypeEnum.Pulsation:
                    typeDisplayName = "节奏脉动";
                    break;
                case RhythmSkillTypeEnum.Echo:
                    typeDisplayName = "节奏模仿";
                    break;
                case RhythmSkillTypeEnum.Reading :
                case RhythmSkillTypeEnum.ReadingChallenge :
                    typeDisplayName = "节奏视奏";
                    break;
                case RhythmSkillTypeEnum.SightReading:
                    typeDisplayName = "节奏演奏";
                    break;
                case RhythmSkillTypeEnum.Create:
                    typeDisplayName = "节奏创作";
                    break;
                case RhythmSkillTypeEnum.DoubleHandReading:
                    typeDisplayName = "双手练习";
                    break;
                case RhythmSkillTypeEnum.CompletePerform:
                    typeDisplayName = "双手演奏";
                    break;
            }

            return typeDisplayName;
        }
        
        //是否长按
        protected bool IsLongPressNote(HMNoteInfo info)
        {
            // Only non-rest half and whole notes count as long; every other note type, and any
            // rest, is a normal press.
            if(info.Note.IsRest)
            {
                return false;
            }

            var type = info.GetNoteType(false);
            if(type == HMNoteType.Half || type == HMNoteType.Whole)
            {
                return true;
            }
            return false;
        }

        private void InitLongPressEvaluate()
        {
            if(uiNoteBaseCtrl != null)
            {
                singleHandLongPressEvaluate = new SingleHandLongPressEvaluate(uiNoteBaseCtrl);
            }
            
            if(doublehandNoteCtrl!=null)
            {
                doubleHandLongPressEvaluate = new DoubleHandLongPressEvaluate(doublehandNoteCtrl);
            }
        }

        /// <summary>
        /// The single-hand evaluator wins whenever it exists, even if a both-hands one was created
        /// too; with neither, no press is long.
        /// </summary>
        protected bool IsNeedLongPress(HMOnEvaluationEvent data)
        {
            if(singleHandLongPressEvaluate!=null)
            {
                return singleHandLongPressEvaluate.IsNeedLongPress(data);
            }
            else if(doubleHandLongPressEvaluate!=null)
            {
                return doubleHandLongPressEvaluate.IsNeedLongPress(data);
            }
            return false;
        }

        /// <summary>
        /// Uses the same precedence as IsNeedLongPress and falls back to Normal when no evaluator
        /// exists.
        /// </summary>
        protected PressTypeEnum GetPressType(HMOnEvaluationEvent data)
        {
            if (singleHandLongPressEvaluate != null)
            {
                return singleHandLongPressEvaluate.GetPressType(data);
            }
            else if (doubleHandLongPressEvaluate != null)
            {
                return doubleHandLongPressEvaluate.GetPressType(data);
            }
            return PressTypeEnum.Normal;
        }

        protected PressTypeEnum GetPressType(int actionType)
        {
            
            if(singleHandLongPressEvaluate!=null)
            {
                return singleHandLongPressEvaluate.GetPressType(actionType);
            }
            else if(doubleHandLongPressEvaluate!=null)
            {
                return doubleHandLongPressEvaluate.GetPressType(actionType);
            }
            return PressTypeEnum.Normal;
        }

        /// <summary>
        /// Has no null check, so it needs a single-hand controller to have been present at
        /// construction. It passes the current measure time and order so the evaluator can place
        /// the press.
        /// </summary>
        protected void OnSingleHandLongPressDown(HMOnEvaluationEvent data)
        {
            singleHandLongPressEvaluate.OnLongPressDown(data,curMeasureTime,curIndex);
        }

        protected void OnSingleHandLongPressUp()
        {
            singleHandLongPressEvaluate.OnLongPressUp();
        }

        /// <summary>
        /// Does nothing without a both-hands controller. Part 0 is the left hand and every other
        /// part the right, matching OnDoubleHandLongPressUp.
        /// </summary>
        protected void OnDoubleHandLongPressDown(HMOnEvaluationEvent data)
        {
            if( doubleHandLongPressEvaluate != null)
            {
                var hand = data.Part == 0 ? RhythmTrainerBothHandsUINoteCtrl.Hand.Left: RhythmTrainerBothHandsUINoteCtrl.Hand.Right;
                doubleHandLongPressEvaluate.OnLongPressDown(data, hand, curMeasureTime, curIndex);
            }
        }

        protected void OnDoubleHandLongPressUp(HMOnEvaluationEvent data)
        {
            if( doubleHandLongPressEvaluate != null)
            {
                var hand = data.Part == 0 ? RhythmTrainerBothHandsUINoteCtrl.Hand.Left: RhythmTrainerBothHandsUINoteCtrl.Hand.Right;
                doubleHandLongPressEvaluate.EndLongPress(hand);
            }
        }
        #endregion

        #region --外部类

        /// <summary>
        /// Passed to the constructor. spawners must hold at least one element, and activityInfo
        /// must be non-null with its section, lesson and unit set, while either note controller may
        /// be null.
        /// </summary>
        public class RhythmTrainerSkillData
        {
            public RhythmSkillTypeEnum skillType;
            public RhythmTrainerGamePlay gamePlay;
            public HMRhythmSpawner[] spawners; //part 出生器
            public ActivityInfo activityInfo;
            public RhythmTraineUINoteBaseCtrl uiNoteBaseCtrl;
            public RhythmTrainerBothHandsUINoteCtrl bothHandCtrl;
            public RhythmTrainerCountDown countDown;
            public RhythmTrainerMetronome metronome;
        }

        public class DoubleHandOnLongPressEvaluation
        {
            private RhythmTrainerBothHandsUINoteCtrl ctrl;

            public DoubleHandOnLongPressEvaluation(RhythmTrainerBothHandsUINoteCtrl bothHands)
            {
                ctrl = bothHands;
            }

            //长按评测反馈
            public void OnEvaluation(HMOnEvaluationEvent data)
            {
            
            }
        }

        #region --枚举

        /// <summary>
        /// Transitions: after the fourth consecutive failed measure, the status becomes
        /// NeedPulsation. From NeedPulsation, a passed measure leads to PulsationSuccess, and a
        /// further pass leads to Normal. OnScoreSwitch always returns the status to Normal.
        /// </summary>
        public enum RhythmTrainerSkillStatusEnum
        {
            NeedPulsation, //需要进行视奏脉动状态
            PulsationSuccess, //视奏脉动成功
            Normal //正常视奏状态
        }
       
        public enum RhythmTrainerSettlementViewEnum
        {
            //正常游戏结算
            FinalSettlement,
            //失败游戏结算
            SadSettlement,
            //测试界面结算（测试界面结算，少了经验加成预览和需要升级的时候推荐商品）
            TestSettlement,
        }
        #endregion
        

        #endregion
    }
}
