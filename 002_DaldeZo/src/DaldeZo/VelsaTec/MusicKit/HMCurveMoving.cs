/*
 * Moves a note along a Bezier-smoothed curve through the WayPoint positions, then slides it to
 * RecyclePos and deactivates it. Init samples PointCount points from the distinct waypoint
 * positions. SetNoteInfo starts the path tween only while the object is active, with a duration of
 * the note's reach time plus its duration. Disabling the object kills any running tween. The base
 * Move and OnEnable are replaced by empty methods.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class HMCurveMoving : HMMoving
    {
        public List<Transform> WayPoint = new List<Transform>();
        public int PointCount = 10;
        private float lefeTime;
        public Transform RecyclePos;

        private Vector3[] linePointList;
        private Vector3 oriPos;
        private Tweener doPath;
        private Tweener doMove;

        protected override void Awake()
        {
            Init();
        }

        public void Init()
        {
            //体验前往出生点的曲线
            List<Vector3> pathPosList = new List<Vector3>();
            // Repeated waypoint positions are dropped before sampling, so two waypoints at the
            // same spot count once.
            for (int i = 0; i < WayPoint.Count; i++)
            {
                if (!pathPosList.Contains(WayPoint[i].position))
                {
                    pathPosList.Add(WayPoint[i].position);
                }
            }
            linePointList = BezierUtils.GetBeizerPointList(PointCount, pathPosList);
        }

        public override void SetNoteInfo(HMNoteInfo noteInfo, float timeOffset)
        {
            base.SetNoteInfo(noteInfo, timeOffset);
            if (gameObject.activeSelf)
            {
                // A reach time of 1.5 s and a note duration of 0.5 s give a 2 s path.
                lefeTime = this.noteInfo.ReachTime + noteInfo.NoteDurationTime;
                StartMove();
            }
        }

        protected override void OnEnable()
        {
        }

        private void OnDisable()
        {
            if (doPath != null && doPath.IsPlaying())
            {
                doPath.Kill();
            }
            doPath = null;
            
            if (doMove != null && doMove.IsPlaying())
            {
                doMove.Kill();
            }
            doMove = null;
        }

        public override void Move()
        {
        }

        public void StartMove()
        {
            doPath = transform.DOPath(linePointList, lefeTime, PathType.CatmullRom, PathMode.Full3D);
            doPath.onComplete = MoveToRecyclePos;
        }

        private void MoveToRecyclePos()
        {
            doPath = null;
            // The slide to the recycle position always takes 0.15 s, and the object is deactivated
            // only when it finishes.
            doMove = transform.DOMove(RecyclePos.position, 0.15f);
            doMove.onComplete = () =>
            {
                gameObject.SetActive(false);
            };
        }

        public void OnDrawGizmos()
        {
            // The curve is rebuilt on every gizmo draw, so waypoint edits show at once in the
            // editor.
            Init();
            Gizmos.color = Color.yellow;
            for (int i = 0; i < linePointList.Length - 1; i++)
            {
                Debug.DrawLine(linePointList[i], linePointList[i + 1], Color.yellow);
            }
        }
    }
}
