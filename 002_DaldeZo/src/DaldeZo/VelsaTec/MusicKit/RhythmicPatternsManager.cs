/*
 * Maps notes to rhythm-pattern prefabs and keeps one object pool per prefab name, plus a separate
 * pool of cycle points that show evaluation results. A note's pattern comes from its "节奏型" action
 * value, prefixed with "rhythm_"; a rest marked "sh" also gets a suffix by note type.
 * PreloadPatterns creates pools for every note in the given parts ahead of time, and
 * GetGameObjectByPatterns creates any missing pool on demand. RecycleNote finds the pool from the
 * object's name. Init creates the pattern dictionary that every lookup uses.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;
using MusicXml.Domain;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmicPatternsManager : Singleton<RhythmicPatternsManager>
    {
        private ObjectPoolData pointPool;
        private ObjectPoolData PointPool
        {
            // Builds the point pool on first access, and again after ClearPointPool has set it to
            // null.
            get
            {
                if (null == pointPool)
                    CreatePointPool();
                return pointPool;
            }
            set { pointPool = value; }
        }

        /// <summary>
        /// Used only for the point pool; pattern prefab paths come from DataManager through
        /// GetPath.
        /// </summary>
        private string pointPath = "Assets/Resource/RuntimeRes/Games/HMA_RhythmTrainer/Prefabs/Point.prefab";

        /// <summary>
        /// Pools keyed by the full pattern name, such as rhythm_sh_4.
        /// </summary>
        private Dictionary<string, ObjectPoolData> rhythmicPatternsDic;

        public override void Init()
        {
            rhythmicPatternsDic = new Dictionary<string, ObjectPoolData>();
        }

        public void PreloadPatterns(List<HMPart> list, bool needNullNote = false)
        {
            for (int i = 0, count = list.Count; i < count; i++)
            {
                var partList = list[i].NoteList;
                for (int j = 0, partNum = partList.Count; j < partNum; j++)
                {
                    var info = partList[j];
                    // Notes whose name comes out empty get no pool; with needNullNote, rests
                    // without a pattern use rhythm_Null.
                    string patternsName = GetPatternsName(info, needNullNote);
                    if (!string.IsNullOrWhiteSpace(patternsName))
                    {
                        LoadGameObjectByString(info, patternsName);
                    }
                }
            }
        }

        public GameObject GetGameObjectByPatterns(HMNoteInfo info, bool needNullNote = false)
        {
            string patternsName = GetPatternsName(info, needNullNote);

            return string.IsNullOrWhiteSpace(patternsName) ? null : GetGameObjectByString(info, patternsName);
        }

        /// <summary>
        /// 根据HMNoteInfo，判断说对应的节奏型预制体
        /// </summary>
        /// <param name="info">音符信息</param>
        /// <param name="needNullNote">是否需要休止符，需要的话就找Null节奏型</param>
        /// <returns></returns>
        public string GetPatternsName(HMNoteInfo info, bool needNullNote = false)
        {
            string patternsName = info.GetActionValue("节奏型");
            if (string.IsNullOrWhiteSpace(patternsName))
            {
                // With no pattern value, only a rest with needNullNote gets a name, rhythm_Null;
                // any other note gets an empty string and so no object.
                return needNullNote && info.Note.IsRest ? "rhythm_" + "Null" : "";
            }

            // Only the exact value sh on a rest gets a suffix by note type: a quarter rest gives
            // rhythm_sh_4 and a whole rest rhythm_sh_quan; other note types keep rhythm_sh.
            if (info.Note.IsRest && patternsName == "sh")
            {
                if (info.Note.Type == Note.NoteType.whole && (!patternsName.EndsWith("_quan")))
                {
                    patternsName += "_quan";
                }
                else if (info.Note.Type == Note.NoteType.half && (!patternsName.EndsWith("_2")))
                {
                    patternsName += "_2";
                }
                else if (info.Note.Type == Note.NoteType.quarter && (!patternsName.EndsWith("_4")))
                {
                    patternsName += "_4";
                }
                else if (info.Note.Type == Note.NoteType.eighth && (!patternsName.EndsWith("_8")))
                {
                    patternsName += "_8";
                }
                else if (info.Note.Type == Note.NoteType.sixteenth && (!patternsName.EndsWith("_16")))
                {
                    patternsName += "_16";
                }
            }
            return  "rhythm_" + patternsName;
        }

        private ObjectPoolData LoadGameObjectByString(HMNoteInfo info, string patternsName)
        {
            // A prefab name starting with "rhythm_sh" on a non-rest note is logged as a score error
            // but still loaded.
            if (patternsName.StartsWith("rhythm_sh") && !info.Note.IsRest)
            {
                Logs.Log.Error($"第{info.MeasureIndex + 1}小节，是否是休止符{info.Note.IsRest}，积分音符：{info.Note.Type}");
            }

            // The first request for a name creates its pool from the path GetPath resolves and
            // caches it, so later notes with the same pattern reuse that pool.
            if (!rhythmicPatternsDic.ContainsKey(patternsName))
            {
                var pool = ObjectPoolManager.Instance.TryGetPool(patternsName, GetPath(patternsName), 0f, 20, 20);
                rhythmicPatternsDic.Add(patternsName, pool);
                return pool;
            }
            return rhythmicPatternsDic[patternsName];
        }

        private GameObject GetGameObjectByString(HMNoteInfo info, string patternsName)
        {
            if (rhythmicPatternsDic.TryGetValue(patternsName, out var pool))
                return pool.GetObject();
            // A name that was never preloaded gets its pool created here, so it still returns an
            // object.
            return LoadGameObjectByString(info, patternsName).GetObject();
        }

        private string GetPath(string patternsName)
        {
            return DataManager.Instance.Path.GetRhythmicPatternsPrefabPath(patternsName);
        }

        /// <summary>
        /// 回收音符列表
        /// </summary>
        /// <param name="list"></param>
        public void RecycleNote(List<GameObject> list)
        {
            for (int i = 0, count = list.Count; i < count; i++)
            {
                RecycleNote(list[i]);
            }
        }

        public void CreatePointPool()
        {
            PointPool = ObjectPoolManager.Instance.TryGetPool("RhythmTrainerCyclePoint", pointPath, 0f, 10, 20);
        }

        public Transform GetPoint(HMEvaluationResult result)
        {
            // Takes a point from the pool and sets its look from the evaluation result before
            // returning its transform.
            var point = PointPool.GetObject().GetComponent<RhythmTrainerCyclePoint>();
            point.SetStatus(result);
            return point.transform;
        }

        public void RecycleNote(GameObject go)
        {
            // The text before the first "(" is the pool key, which drops a suffix such as Unity's
            // "(Clone)"; an object matching no pool is left untouched.
            string name = go.name.Split('(')[0];
            if (rhythmicPatternsDic.TryGetValue(name, out var pool))
            {
                pool.Recycle(go);
            }
        }

        public void RecyclePoint(GameObject point)
        {
            PointPool.Recycle(point);
        }

        public void RecyclePoint(Transform parent)
        {
            parent.PutBackPool(PointPool);
        }

        public void ClearPointPool()
        {
            ObjectPoolManager.Instance.DestroyPool(PointPool);
            // Setting this to null makes the next PointPool access build a fresh pool.
            PointPool = null;
        }

        public void ClearRhythmicPatternsPool()
        {
            foreach (var pool in rhythmicPatternsDic.Values)
            {
                ObjectPoolManager.Instance.DestroyPool(pool);
            }
            // Once the dictionary is empty, later requests create the pools again.
            rhythmicPatternsDic.Clear();
        }
    }
}
