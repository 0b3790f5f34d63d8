/*
 * Shows one note of a score as a Unity object and swaps its visible state objects as the note is
 * judged. SetNoteInfo must run first: it binds an HMNoteInfo, works out the HMNoteType key and the
 * movement direction, hides every state object and shows the initial one for that key. Each frame,
 * Update counts the note's time down with HMTimer and deactivates the object when a moving note
 * passes its recycle point or a static note's time runs out. OnHit and OnMiss swap state objects.
 * On the second note of a beamed pair they pass the call to the first note, which shows one of
 * four combined objects based on its own result.
 */
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.InfiniteRunnerEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class HMNote : MonoBehaviour
    {
        [Space(10)]
        [Header("音符对象 - 是否显示休止符")]
        public bool ShowRestNote;

        [Space(10)]
        [Header("音符对象 - 击中后的动画和音效")]
        public GameObject HitEffect;
        /// <summary>
        /// Sets how long the spawned hit effect lives. None gives no timed Destroy, ReachTime uses
        /// totalReachTime, and any other value uses the note's NoteDurationTime.
        /// </summary>
        public HitEffectTimeType HitEffectTime;
        public AudioClip HitSoundFx;

        [Space(10)]
        [Header("音符对象 - 非移动型音符的动画")]
        public MMFeedbacks NoteFeedbacks;

        //音符状态
        [Space(10)]
        [Header("音符对象 - 初始状态")]
        public HMNoteEnumDictionary NormalNotes;

        /// <summary>
        /// Every state dictionary is keyed by HMNoteType. Only the entry for this note's noteEnum
        /// is ever switched on or off, so a type with no entry simply shows nothing for that state.
        /// </summary>
        [Space(10)]
        [Header("音符对象 - 击中状态")]
        public HMNoteEnumDictionary HitNotes;

        [Space(10)]
        [Header("音符对象 - 错过状态")]
        public HMNoteEnumDictionary MissNotes;

        [Space(10)]
        [Header("示范音符对象 - 初始状态")]
        public HMNoteEnumDictionary NormalGuideNotes;

        [Space(10)]
        [Header("示范音符对象 - 击中状态")]
        public HMNoteEnumDictionary HitGuideNotes;

        //Beam对象
        [Space(10)]
        [Header("Beam音符")]
        public GameObject Hit1Hit2;
        /// <summary>
        /// These four objects are used only on the first note of a beamed pair. Once the second
        /// note is judged, the name's first part gives the first note's result and the second part
        /// gives the second note's result.
        /// </summary>
        public GameObject Hit1Miss2;
        public GameObject Miss1Hit2;
        public GameObject Miss1Miss2;

        //调试数据...
        [Space(10)]
        [Header("调试信息 - 音符基本信息和时间信息")]
        [SerializeField]
        int measureIndex; //小节索引
        [SerializeField]
        int noteIndex; //音符索引
        [SerializeField]
        string noteName; //音符名称		
        /// <summary>
        /// Copied from ReachTime when the note is bound. It keeps counting down after a judgement,
        /// unlike ReachTime, and it drives hiding for static notes.
        /// </summary>
        [SerializeField]
        protected float remainReachTime = 0f; //剩余击中时间
        /// <summary>
        /// The reach time at binding, never decremented. It is the effect lifetime when
        /// HitEffectTime is ReachTime.
        /// </summary>
        [SerializeField]
        protected float totalReachTime = 0f; //总击中时间

        protected Vector3 direction;
        protected Vector3 recyclePos;
        protected HMNoteInfo noteInfo;
        /// <summary>
        /// The first note of a beamed pair, passed in for the second note so that judgements can be
        /// forwarded to it.
        /// </summary>
        protected HMNote beam1Note;

        protected bool isMoving = false;
        protected HMNoteType noteEnum = HMNoteType.None;
        /// <summary>
        /// True only when a first note was given and this note's BeamIndex is 2. Only then are
        /// OnHit and OnMiss forwarded.
        /// </summary>
        bool isBeam = false;

        /// <summary>
        /// Point at either the guide sets or the regular sets, chosen by ShowNote from
        /// noteInfo.isGuide().
        /// </summary>
        HMNoteEnumDictionary curNormalNotes;
        protected HMNoteEnumDictionary curHitNotes;

        protected virtual void Awake()
        {

        }

        protected virtual void Update()
        {
            // Until SetNoteInfo binds a note, Update does nothing.
            if (noteInfo == null)
            {
                return;
            }

            // The note's reach time stops once the note has been judged, so it keeps the moment of
            // the hit or miss; remainReachTime runs on to the time the note was due.
            if (noteInfo.Result == HMEvaluationResult.NONE)
            {
                noteInfo.ReachTime -= HMTimer.Instance.DeltaTime(this);
                remainReachTime = noteInfo.ReachTime;
            }
            else
            {
                remainReachTime -= HMTimer.Instance.DeltaTime(this);
            }
            

            //移动型的音符
            if (isMoving)
            {
                // A note is recycled once, on any axis with a nonzero direction component, it
                // reaches or passes recyclePos along that direction. Example: with direction
                // (-1,0,0) and recyclePos.x = -10, it hides once x <= -10, and y and z are not
                // checked because their components are 0.
                if (((direction.x < 0 && transform.position.x <= recyclePos.x) || (direction.x > 0 && transform.position.x >= recyclePos.x)) || ((direction.y < 0 && transform.position.y <= recyclePos.y) || (direction.y > 0 && transform.position.y >= recyclePos.y)) || ((direction.z < 0 && transform.position.z <= recyclePos.z) || (direction.z > 0 && transform.position.z >= recyclePos.z)))
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                // Because remainReachTime keeps running after a judgement, a hit or miss state on
                // a static note stays visible until this point.
                if (remainReachTime <= 0)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// A non-beamed note hides its normal object and shows the hit object for its type. If
        /// there is no hit object, the whole note is deactivated. The hit effect and the sound play
        /// in both the beamed and non-beamed cases, but the sound only if a SoundManager exists and
        /// a clip is set.
        /// </summary>
        public void OnHit(HMEvaluationResult result)
        {
            if (isBeam)
            {
                beam1Note.OnBeamHit(result);
            }
            else
            {
                SetNoteActive(curNormalNotes, false);

                if (!SetNoteActive(curHitNotes, true))
                {
                    gameObject.SetActive(false);
                }
            }

            PlayHitEffect();

            if (MMPersistentSingleton<SoundManager>.Instance != null && HitSoundFx != null)
            {
                MMPersistentSingleton<SoundManager>.Instance.PlaySound(HitSoundFx, transform.position, false);
            }
        }

        protected virtual void PlayHitEffect()
        {
            if (HitEffect == null)
            {
                return;
            }
            GameObject vfxObject = Instantiate(HitEffect, transform.position, transform.rotation);
            // With None the instance is left as Instantiate created it, with no timed Destroy.
            if (vfxObject == null || HitEffectTime == HitEffectTimeType.None)
            {
                return;
            }
            vfxObject.SetActive(true);
            float duration = HitEffectTime == HitEffectTimeType.ReachTime ? totalReachTime : noteInfo.NoteDurationTime;
            Destroy(vfxObject, duration);

            // Only the first MMFeedbacks found, searching inactive children too, has its feedback
            // durations matched to the effect lifetime.
            MMFeedbacks[] feedbacks = vfxObject.GetComponentsInChildren<MMFeedbacks>(true);
            if (feedbacks == null || feedbacks.Length == 0 || feedbacks[0].Feedbacks == null)
            {
                return;
            }

            foreach (var feedback in feedbacks[0].Feedbacks)
            {
                feedback.FeedbackDuration = duration;
            }

            vfxObject.SetActive(true);
        }

        /// <summary>
        /// Runs on the first note of a pair and reads that note's own stored result. On EXCELLENT
        /// or GOOD it replaces the hit object with Hit1Hit2. On MISS it replaces the miss object
        /// with Miss1Hit2. If the combined object is not set, the whole note is hidden instead. Any
        /// other result, such as NONE, changes nothing.
        /// </summary>
        public virtual void OnBeamHit(HMEvaluationResult beamResult)
        {
            //Root结果
            HMEvaluationResult rootResult = noteInfo.Result;

            if (rootResult == HMEvaluationResult.EXCELLENT || rootResult == HMEvaluationResult.GOOD)
            {
                SetNoteActive(curHitNotes, false);

                //两者都击中
                if (Hit1Hit2 != null)
                {
                    Hit1Hit2.SetActive(true);
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }
            else if (rootResult == HMEvaluationResult.MISS)
            {
                SetNoteActive(MissNotes, false);

                if (Miss1Hit2 != null)
                {
                    //初始状态关闭
                    SetNoteActive(NormalNotes, false);

                    Miss1Hit2.SetActive(true);
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// A non-beamed note swaps to its miss object only when MissNotes has an entry for its
        /// type; otherwise the normal object stays shown.
        /// </summary>
        public void OnMiss()
        {
            if (isBeam)
            {
                beam1Note.OnBeamMiss();
            }
            else
            {
                if (MissNotes.ContainsKey(noteEnum))
                {
                    SetNoteActive(curNormalNotes, false);
                    SetNoteActive(MissNotes, true);
                }
            }
        }

        /// <summary>
        /// Mirrors OnBeamHit for a missed second note. If the matching combined object is not set,
        /// the first note's state is left unchanged.
        /// </summary>
        void OnBeamMiss()
        {
            HMEvaluationResult rootResult = noteInfo.Result;

            if (rootResult == HMEvaluationResult.EXCELLENT || rootResult == HMEvaluationResult.GOOD)
            {
                //击中Root
                if (Hit1Miss2 != null)
                {
                    SetNoteActive(curHitNotes, false);
                    Hit1Miss2.SetActive(true);
                }
            }
            else if (rootResult == HMEvaluationResult.MISS)
            {
                //不击中的Root
                if (Miss1Miss2 != null)
                {
                    SetNoteActive(MissNotes, false);
                    Miss1Miss2.SetActive(true);
                }
            }
        }

        public HMNoteInfo GetNoteInfo()
        {
            return noteInfo;
        }

        /// <summary>
        /// 部分的音符在移动中通过替换对象来显示击中与否的状态
        /// </summary>
        /// <param name="newNoteInfo"></param>
        public virtual void SetNoteInfo(HMNoteInfo newNoteInfo, Vector3 direction, Vector3 recyclePos, HMNote beam1Note = null)
        {
            // Invisible notes are deactivated, except rests when ShowRestNote is on. When a note
            // is deactivated here, the fields from any earlier binding stay as they were.
            if (newNoteInfo.Visible || (newNoteInfo.Note.IsRest && ShowRestNote))
            {
                this.noteInfo = newNoteInfo;
                this.direction = direction;
                this.recyclePos = recyclePos;
                this.beam1Note = beam1Note;

                measureIndex = newNoteInfo.MeasureIndex;
                noteIndex = newNoteInfo.NoteIndex;
                noteName = newNoteInfo.NoteName;
                remainReachTime = noteInfo.ReachTime;
                totalReachTime = noteInfo.ReachTime;
                
                // A zero direction marks a static note, which Update hides by time instead of by
                // position.
                isMoving = direction.x != 0f || direction.y != 0f || direction.z != 0f;

                isBeam = beam1Note != null && newNoteInfo.BeamIndex == 2;

                // Passing whether a first note exists lets the second eighth of a pair map to
                // EighthBeam, so it picks different dictionary entries.
                noteEnum = noteInfo.GetNoteType(beam1Note != null);

                HMTimer.Instance.DeltaTime(this);

                ShowNote();
            }
            else
            {
                gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Plays the feedbacks over the note's full reach time. InactiveAll runs before the initial
        /// object is shown, so a reused object keeps nothing visible from the previous note it
        /// displayed.
        /// </summary>
        void ShowNote()
        {
            if(NoteFeedbacks != null && NoteFeedbacks.Feedbacks != null)
            {
                foreach(var feedback in NoteFeedbacks.Feedbacks)
                {
                    feedback.FeedbackDuration = noteInfo.ReachTime;
                }
            }

            if(noteInfo.isGuide())
            {
                curNormalNotes = NormalGuideNotes;
                curHitNotes = HitGuideNotes;
            }
            else
            {
                curNormalNotes = NormalNotes;
                curHitNotes = HitNotes;
            }

            InactiveAll();

            SetNoteActive(curNormalNotes, true);
        }

        /// <summary>
        /// Covers all five dictionaries and all four beam objects, skipping any that are unset.
        /// </summary>
        void InactiveAll()
        {
            if (NormalNotes != null)
            {
                foreach (var item in NormalNotes.Values)
                {
                    item.SetActive(false);
                }
            }

            if (HitNotes != null)
            {
                foreach (var item in HitNotes.Values)
                {
                    item.SetActive(false);
                }
            }

            if (MissNotes != null)
            {
                foreach (var item in MissNotes.Values)
                {
                    item.SetActive(false);
                }
            }

            if (NormalGuideNotes != null)
            {
                foreach (var item in NormalGuideNotes.Values)
                {
                    item.SetActive(false);
                }
            }

            if (HitGuideNotes != null)
            {
                foreach (var item in HitGuideNotes.Values)
                {
                    item.SetActive(false);
                }
            }

            if (Hit1Hit2 != null)
            {
                Hit1Hit2.SetActive(false);
            }

            if (Hit1Miss2 != null)
            {
                Hit1Miss2.SetActive(false);
            }

            if (Miss1Hit2 != null)
            {
                Miss1Hit2.SetActive(false);
            }

            if (Miss1Miss2 != null)
            {
                Miss1Miss2.SetActive(false);
            }
        }

        /// <summary>
        /// Returns false when the dictionary is null or has no entry for noteEnum. OnHit uses that
        /// false to hide the whole note.
        /// </summary>
        protected bool SetNoteActive(HMNoteEnumDictionary dic, bool active)
        {
            if (dic != null && dic.ContainsKey(noteEnum))
            {
                dic[noteEnum].SetActive(active);
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Key-Value存储的音符对象
    /// </summary>
    [System.Serializable]
    public class HMNoteEnumDictionary : SerializableDictionary<HMNoteType, GameObject>
    {

    }
}
