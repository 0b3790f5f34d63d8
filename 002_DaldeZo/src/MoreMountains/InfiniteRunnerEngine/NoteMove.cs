/*
 * Moves a note object at a constant speed toward a target and reports its arrival through a
 * callback. Init must run first: it stores the target and data, derives the speed from distance
 * over the note's currentTime, and sets the start flag. Update then steps the object each frame
 * and, once it sits exactly on the target, clears the flag and invokes onReached. MoveObject is a
 * separate coroutine that lerps a transform between two points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.InfiniteRunnerEngine
{
    public class NoteMove : MonoBehaviour
    {
        private Vector3 targetPos;
        public Action<NoteData> onReached;

        private bool isReached;
        public Action<NoteData> onMiss;
        public NoteData Data;
        private bool isStart;
        private float currentTime;
        float speed;

        float tempX;

        float tempY;

        float endX;

        public void Init(Vector3 target, NoteData noteData, Action<NoteData> act = null, Action<NoteData> missAct = null)
        {
            endX = targetPos.x;
            tempX = transform.position.x;
            tempY = transform.position.y;
            SetTarget(target);
            Data = noteData;
            onReached = act;
            float dist = Vector2.Distance(transform.position, target);
            // Speed is in units per second, so the note arrives after Data.currentTime seconds;
            // for example, a distance of 5 and a currentTime of 2 give a speed of 2.5.
            speed = dist / Data.currentTime;
            Data.tip += string.Format(" 开始时间{0}", Time.time);
            isStart = true;
        
        }

        public IEnumerator MoveObject(Vector3 startPos, Vector3 endPos, Transform tran, float speed, Action<float> act = null, Action completeAct = null)
        {
            float dur = 0;
            while (tran.position != endPos)
            {   
                dur+=Time.deltaTime;
                act?.Invoke(dur);
                // Here dur * speed is the lerp fraction, so speed means inverse seconds: 0.5
                // finishes in 2 seconds. Lerp clamps at 1, which puts the position on endPos and
                // ends the loop.
                tran.position = Vector3.Lerp(startPos, endPos, dur * speed);
                yield return null;
            }
        
            completeAct?.Invoke();
        }

        void SetTarget(Vector3 target)
        {
            targetPos = target;
        }

        void OnReached()
        {
            onReached?.Invoke(Data);
        }
    
        void Update()
        {
            if (!isStart)
            {
                return;
            }
        
            if (Data == null)
            {
                return;
            }
        
            // MoveTowards never overshoots, so the note settles exactly on targetPos; with speed
            // 2.5 at 60 fps one frame moves up to about 0.042 units.
            transform.position = Vector3.MoveTowards(
                transform.position, 
                targetPos, 
                speed * Time.deltaTime
            );

            if (transform.position == targetPos)
            {
                // The flag is cleared before the callback so that arrival is reported once, even
                // though the object stays on the target in later frames.
                isStart = false;
                OnReached();
            }
        }
    }
}
