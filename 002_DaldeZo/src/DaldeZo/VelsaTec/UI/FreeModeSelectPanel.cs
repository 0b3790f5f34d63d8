/*
 * Builds one unit's panel: a heading with the unit name and one pooled ExerciseItem per lesson
 * under exerciseContent, after which the panel sizes itself to its children. The pool is fetched
 * on the first Init and reused on later ones, and OnDisable puts the content's children back into
 * it. ClearIconRes walks the items currently under exerciseContent and releases each one's icon
 * handle.
 */
using System.Collections;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    public class FreeModeSelectPanel : MonoBehaviour
    {
        private UnitInfo unitInfo;
        public TextMeshProUGUI unitName;

        string exerciseItemPath =
            "Assets/Resource/RuntimeRes/Common/Prefabs/HMView/FreeModeSelectView/ExerciseItem.prefab";

        public Transform exerciseContent;

        private ObjectPoolData poolData;

        #region 对象池相关

        private void CreatePool()
        {
            poolData = ObjectPoolManager.Instance.TryGetPool("freeModeExerciseItem", exerciseItemPath, 0, 10, 20);
        }

        private void OnDisable()
        {
            Extension.PutBackPool(exerciseContent, poolData);
        }

        #endregion


        /// <summary>
        /// 初始化方法
        /// </summary>
        /// <param name="info">传入的数据</param>
        public void Init(UnitInfo info)
        {
            // The pool is created only once per panel, so later Init calls draw from the same
            // pool.
            if (poolData == null)
            {
                CreatePool();
            }

            unitInfo = info;
            unitName.text = unitInfo.unitName;
            CreateLesson(unitInfo.lessons);
            StartCoroutine(SetHeight());
        }

        private void CreateLesson(List<LessonInfo> lessons)
        {
            for (int i = 0, len = lessons.Count; i < len; i++)
            {
                var e = lessons[i];
                var ob = poolData.GetObject();
                ob.transform.SetParent(exerciseContent);
                // The scale is reset after reparenting so that a reused item appears at its normal
                // size under the content.
                ob.transform.localScale = Vector3.one;
                ob.GetComponent<ExerciseItem>().Init(e);
            }
        }

        private IEnumerator SetHeight()
        {
            // Waits one frame so that the heights read below include the items that were just
            // added.
            yield return Awaiters.NextFrame;
            float totalHeight = 0;
            // Sums the direct children of this panel, not the items themselves. For example,
            // children 60 and 400 high give 460. Only the height changes; the width is kept.
            for (int i = 0, len = this.transform.childCount; i < len; i++)
            {
                var e = this.transform.GetChild(i);
                totalHeight += e.GetComponent<RectTransform>().sizeDelta.y;
            }

            RectTransform rect = this.transform.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, totalHeight);
        }


        public void ClearIconRes()
        {
            var childCount = exerciseContent.childCount;
            for (int i = 0; i < childCount; i++)
            {
                exerciseContent.GetChild(i).GetComponent<ExerciseItem>().ClearIconRes();
            }
        }
    }
}
