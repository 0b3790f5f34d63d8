/*
 * Shows one numbered level button in an activity list. Init numbers it by its list position and
 * reads its status from DataManager. The ItemEnum setter turns that status into the lock, the
 * number and the circle colour. A click reports the index and the status held at click time to the
 * caller's callback. OnDisable drops the listeners so a reused item does not keep old ones.
 */
using System;
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    public class ActivityLevelItem : MonoBehaviour
    {
        [SerializeField] private Color prepareColor;
        [SerializeField] private Color finishedColor;
        public Button clickBtn;
        public TextMeshProUGUI indexText;
        public Image cycleBg;
        public GameObject lockedGo;
        public GameObject unLockGo;

        private LevelStatusEnum itemEnum;

        private LevelStatusEnum ItemEnum
        {
            get => itemEnum;
            set
            {
                itemEnum = value;
                // The checks run in order, so any value ordered below COMPLETED takes the locked
                // branch before the equality checks are reached. A value matching no branch leaves
                // the display as it was.
                if (itemEnum < LevelStatusEnum.COMPLETED)
                    SetStatus(true, false);
                else if (itemEnum == LevelStatusEnum.COMPLETED)
                    SetStatus(false, false);
                else if (itemEnum == LevelStatusEnum.INCOMPLETE) SetStatus(false, true);
            }
        }

        /// <summary>
        /// 根据传入的状态改变item的显示
        /// </summary>
        /// <param name="isLocked">完全未解锁</param>
        /// <param name="isPrepare">预备状态，指的是天价，但是没完成</param>
        private void SetStatus(bool isLocked, bool isPrepare)
        {
            lockedGo.SetActive(isLocked);
            indexText.gameObject.SetActive(!isLocked);
            cycleBg.color = isPrepare ? prepareColor : finishedColor;
        }

        /// <summary>
        /// 初始化活动的数据
        /// </summary>
        /// <param name="info">传入的数据</param>
        /// <param name="index">当前数据在列表中的index</param>
        /// <param name="indexAct">传入的回调，告知点击的数据以及index</param>
        public void Init(SectionInfo info, int index, Action<int, LevelStatusEnum> indexAct)
        {
            // The shown number is one-based: the item at index 0 shows "1" but reports 0 to the
            // callback.
            indexText.text = (index + 1).ToString();
            ItemEnum = DataManager.Instance.GetSectionStatus(info.sectionId);
            clickBtn.enabled = true;
            // The lambda reads the itemEnum field when clicked, not the value set here. Listeners
            // accumulate with each Init and are removed only in OnDisable.
            clickBtn.onClick.AddListener(() => { indexAct?.Invoke(index, itemEnum); });
        }

        private void OnDisable()
        {
            clickBtn.RemoveAllListeners();
        }
    }
}
