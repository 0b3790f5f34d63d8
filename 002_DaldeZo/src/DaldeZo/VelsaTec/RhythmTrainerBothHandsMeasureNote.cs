/*
 * Represents one measure of one hand's notes. It takes a timer snapshot when initialised and maps
 * a long-press amount onto the UI note it falls within. A caller polls Move, and once
 * IsAllowRecycle has been set true, Move hands the pooled note objects back to the manager and
 * destroys this object. Long-press updates can be sent to every measure. Each one filters by hand
 * and measure index, then walks the cumulative shares in the progress list to find the note and
 * the fraction within it. The object listens for note-reach events from Awake until it is
 * disabled.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.Common;
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;
using UnityEngine.Rendering;
using DaldeZo.VelsaTec.MusicKit;
using System.Linq;

namespace DaldeZo.VelsaTec
{
    public class RhythmTrainerBothHandsMeasureNote : MonoBehaviour, HMEventListener<HMNoteReachEvent>
    {
        public float Speed;
        public Vector3 Direction;
        List<GameObject> listGo;
        public RectTransform RecyclePos;
        public RectTransform mRectTransform;
        public int measureIndex;
        HMNoteInfo hmNoteInfo;  
        
        float initTime;
        private float initXPos;
        private float length;
        private float endTime;

        //计算长按进度的相关参数
        List<RhythmTraineUINote> rhythmTraineUINotes;
        List<float> rhythmTraineUINoteProgress;
        RhythmTrainerBothHandsUINoteCtrl.Hand mHand;

        /// <summary>
        /// Init resets this to false, and only Move reads it; it is the signal to recycle and
        /// destroy on the next poll.
        /// </summary>
        public bool IsAllowRecycle;

        /// <summary>
        /// notes and notePros are parallel lists: entry j of notePros is the share of the measure
        /// held by note j. Both may be null, which makes SetLongPressProgress do nothing.
        /// </summary>
        public void Init(float speed,List<GameObject> gos,Vector3 direction, RectTransform recyclePos, int index, HMNoteInfo noteInfo,RhythmTrainerBothHandsUINoteCtrl.Hand hand,List<RhythmTraineUINote> notes = null, List<float> notePros = null)
        {
            IsAllowRecycle = false;
            mHand = hand;
            rhythmTraineUINotes = notes;
            rhythmTraineUINoteProgress = notePros;
            hmNoteInfo = noteInfo;
            measureIndex = index;
            Speed = speed;
            listGo = gos;
            Direction = direction;
            RecyclePos = recyclePos;
            mRectTransform = transform as RectTransform;

            moveTime = 0;
            // endTime is the timer value at setup plus the measure's duration, so it marks when
            // the measure's time runs out measured from this call.
            initTime = Singleton<HMTimer>.Instance.ElapsedSeconds;
            initXPos =  mRectTransform.anchoredPosition.x;
            length = mRectTransform.rect.width;
            endTime = initTime + noteInfo.GetMeasureTime();
        }

        private Vector2 _movement;

        private bool isMove = false;
        private float moveTime = 0;

        /// <summary>
        /// The time argument is not read. The method returns true only on the poll where it
        /// recycles and destroys the object, after which the caller should drop its reference.
        /// </summary>
        public bool Move(float time)
        {
            if (IsAllowRecycle)
            {
                if (listGo != null)
                {
                    Singleton<RhythmicPatternsManager>.Instance.RecycleNote(listGo);
                }
                GameObject.Destroy(gameObject);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void OnHMEvent(HMNoteReachEvent eventType)
        {
            // Reacts only to the event for beat 0 of the measure this object represents.
            if(eventType.NoteInfo.BeatIndexInMeasure == 0 && measureIndex == eventType.NoteInfo.MeasureIndex)
            {
                //先忽略准备时间
                var speedTime = Singleton<HMTimer>.Instance.ElapsedSeconds;
                var f = speedTime - initTime;
            }
        }

        public void SetLongPressProgress(float f,int measureIndex,RhythmTrainerBothHandsUINoteCtrl.Hand hand)
        {
            // The hand and measure filter lets one progress value be broadcast to every measure
            // object while only the matching one reacts.
            if(hand == mHand && measureIndex == this.measureIndex)
            {
                // Returns early when there are no notes; the progress list is assumed to have at
                // least as many entries.
                if (rhythmTraineUINotes == null || rhythmTraineUINotes.Count <= 0) return;
                //计算出当前所在的UINote
                int count = rhythmTraineUINotes.Count;
                float blockShare = 0;
                float blockProgress = 0;
                int noteIndex = 0;
                int i = 0;
                // Finds the first note whose running total of shares reaches f. If f exceeds the
                // whole sum, nothing matches: blockShare stays 0 and note 0 is chosen, and the
                // division below gives NaN.
                for (i = 0; i < count; i++)
                {
                    float totalVal = 0;
                    //假设有3个位置 【2,3,4】
                    for (int j = 0; j <= i; j++)
                    {
                        totalVal += rhythmTraineUINoteProgress[j];
                    }
                    //比如：当前值是2.8 进度依次为：2，5，9
                    if (f <= totalVal)
                    {
                        blockShare = rhythmTraineUINoteProgress[i];
                        blockProgress = totalVal - f;
                        noteIndex = i;
                        break;
                    }
                }
                //计算出在当前位置的百分比 
                blockProgress = blockShare - blockProgress;
                blockProgress /= blockShare;

                //长按进度因为要等到时间结束才会有动画效果
                //这里处理一下，让长按条提前动起来
                blockProgress /= 0.95f;

                rhythmTraineUINotes[noteIndex].SetLongPressProgress(blockProgress);
            }
            else
            {
                return;
            }
        }

        private void Awake()
        {
            // The subscription here is paired with the unsubscribe in OnDisable.
            EventRegister.HMEventStartListening<HMNoteReachEvent>(this);
        }

        private void OnDisable()
        {
            EventRegister.HMEventStopListening<HMNoteReachEvent>(this);
        }
    }
}
