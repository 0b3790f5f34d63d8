/*
 * Builds a pool-backed list of beat-pair toggles. It restores either the saved listed beat or the
 * separate hert mode, and it passes each new choice to MetronomeUICtrl and
 * DataManager.MetronomeData. Init fills beatList and toggles in the same order, so a toggle's
 * index, its GameObject name, curIndex and the saved BeatIndex all point to one beatList entry.
 * Toggle clicks and the hert button both go through SetBeat, which updates the in-memory data.
 * Only OkBtnClick saves that data and hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DaldeZo.VelsaTec.Common.Manager;
namespace DaldeZo.VelsaTec
{
    public class BeatSeclect : MetronomeBaseSeclectMgr
    {
        public TextMeshProUGUI TextH;
        public TextMeshProUGUI TextL;
        public RectTransform Content;
        public ToggleGroup ToggleGroup;
        public Button GoBtn;
        public Button HertButton;
        public GameObject HertGo;
        public GameObject IconGo;

        private List<Vector2Int> beatList = new List<Vector2Int>();
        private string prefabPath = "Assets/Resource/RuntimeRes/Games/HMA_Metronome/Prefabs/BeatNumberToggle.prefab";
        private ObjectPoolData poolData;
        private MetronomeUICtrl mMetronomeUICtrl;
        private bool isInit;
        private DataManager dm;
        /// <summary>
        /// True while the hert option is chosen instead of a listed beat; SetBeat branches on it.
        /// </summary>
        private bool isClickHert;
        public void Init(Dictionary<int, List<int>> beatDic, MetronomeUICtrl metronomeUICtrl)
        {
            dm = Singleton<DataManager>.Instance;
            mMetronomeUICtrl = metronomeUICtrl;
            poolData = Singleton<ObjectPoolManager>.Instance.TryGetPool($"BeatSeclectToggle", prefabPath);
            GoBtn.onClick.RemoveAllListeners();
            GoBtn.onClick.AddListener(OkBtnClick);
            HertButton.onClick.RemoveAllListeners();
            HertButton.onClick.AddListener(HertBtnClick);
            beatList.Clear();
            toggles.Clear();
            foreach (var item in beatDic)
            {
                for (int i = 0; i < item.Value.Count; i++)
                {
                    // Each entry is (value from the list, dictionary key), so {4: [2, 3]} becomes
                    // (2, 4) and (3, 4), shown as Number0 and Number1.
                    beatList.Add(new Vector2Int(item.Value[i], item.Key));
                }
            }
            for (int i = 0; i < beatList.Count; i++)
            {
                Transform tran = poolData.GetObject().transform;
                tran.SetParent(Content);
                tran.localScale = Vector3.one;
                Toggle toggle = tran.GetComponent<Toggle>();
                tran.SetAsLastSibling();
                tran.name = i.ToString();
                toggle.group = ToggleGroup;
                toggles.Add(toggle);
                tran.Find("Number0").GetComponent<TextMeshProUGUI>().text = beatList[i].x.ToString();
                tran.Find("Number1").GetComponent<TextMeshProUGUI>().text = beatList[i].y.ToString();
            }
            // Listeners are attached only after every toggle exists and is grouped, so building
            // the list does not reach TogglesClick.
            for (int i = 0; i < toggles.Count; i++)
            {
                toggles[i].onValueChanged.RemoveAllListeners();
                toggles[i].onValueChanged.AddListener(TogglesClick);
            }
            // isInit is set before the saved index is restored. Turning the saved toggle on
            // therefore runs TogglesClick, which highlights it, fills TextH and TextL and applies
            // the beat through SetBeat.
            isInit = true;
            curIndex = dm.MetronomeData.BeatIndex;
            isClickHert = dm.MetronomeData.BeatIsHert;
            if (isClickHert)
            {
                HertGo.SetActive(true);
                IconGo.SetActive(false);
                // In hert mode no toggle is switched on, and the hert beat is applied directly.
                mMetronomeUICtrl.SetHertBeat();
            }
            else
            {
                HertGo.SetActive(false);
                IconGo.SetActive(true);
                toggles[curIndex].isOn = true;
            }
            // Saves the restored state and hides the panel, so Init leaves the selector closed.
            OkBtnClick();
        }

        /// <summary>
        /// Every toggle shares this handler, and the argument does not say which toggle changed, so
        /// both branches scan the whole list. An on event takes the toggle that is on as the new
        /// curIndex, and an off event dims every toggle that is off.
        /// </summary>
        private void TogglesClick(bool isOn)
        {
            if (!isInit)
                return;
            if (isOn)
            {
                HertGo.SetActive(false);
                IconGo.SetActive(true);
                isClickHert = false;
                for (int i = 0; i < toggles.Count; i++)
                {
                    if (toggles[i].isOn)
                    {
                        curIndex = i;
                        TrueHandel(toggles[i]);
                        TextH.text = beatList[i].x.ToString();
                        TextL.text = beatList[i].y.ToString();
                    }
                }
                SetBeat();
            }
            else
            {
                for (int i = 0; i < toggles.Count; i++)
                {
                    if (toggles[i].isOn == false)
                    {
                        FalseHandel(toggles[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the last listed beat chosen, even while hert mode is active, because hert mode
        /// leaves curIndex as it was.
        /// </summary>
        public Vector2Int GetCurBeat()
        {
            return beatList[curIndex];
        }

        public void Release()
        {
            // Listeners are removed first so clearing isOn does not reach TogglesClick. The group
            // is cleared so it cannot keep a toggle on.
            for (int i = 0; i < toggles.Count; i++)
            {
                toggles[i].onValueChanged.RemoveAllListeners();
                toggles[i].group = null;
                toggles[i].isOn = false;
                FalseHandel(toggles[i]);
            }
            Extension.PutBackPool(Content, poolData);
            isInit = false;
        }

        private void OkBtnClick()
        {
            dm.SaveMetronomeData();
            gameObject.SetActive(false);
        }
        private void HertBtnClick()
        {
            HertGo.SetActive(true);
            IconGo.SetActive(false);
            for (int i = 0; i < toggles.Count; i++)
            {
                // With listeners attached, each change fires TogglesClick(false), which dims the
                // toggles that are off.
                toggles[i].isOn = false;
            }
            isClickHert = true;
            SetBeat();
        }

        /// <summary>
        /// Writes BeatIsHert in both branches. BeatIndex is stored only for a listed beat, so the
        /// saved index survives a switch to hert mode.
        /// </summary>
        private void SetBeat()
        {
            if (isClickHert)
            {
                dm.MetronomeData.BeatIsHert = isClickHert;
                mMetronomeUICtrl.SetHertBeat();
                return;
            }
            dm.MetronomeData.BeatIsHert = isClickHert;
            mMetronomeUICtrl.SetBeat(beatList[curIndex].x, beatList[curIndex].y);
            dm.MetronomeData.BeatIndex = curIndex;
        }
    }
}
