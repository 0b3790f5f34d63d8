/*
 * Shows the metronome rhythm-type picker, filling Content with one pooled toggle per
 * RhythmTypeData plus a separate Hert button as another choice. Init reads the saved index and
 * Hert flag from DataManager and builds the toggles; Reset acts only after Init has set isInit.
 * Turning a toggle on, or pressing Hert, updates curIndex or isClickHert, writes them to
 * MetronomeData and passes the choice to MetronomeUICtrl. OkBtnClick saves the data and hides the
 * panel. Release returns the toggles to the pool and clears isInit.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using static DaldeZo.VelsaTec.MusicKit.MetronomeGamePlay;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec
{
    public class RhythmTypeSeclect : MetronomeBaseSeclectMgr
    {
        public RectTransform Content;

        public ToggleGroup ToggleGroup;

        public Image SelectRhythmImg;

        private List<RhythmTypeData> mAssets;

        public Button GoBtn;

        public Button HertButton;
        public GameObject HertGo;
        public GameObject IconGo;

        private List<Image> toggleImages = new();

        private string prefabPath = "Assets/Resource/RuntimeRes/Games/HMA_Metronome/Prefabs/RhythmTypeToggle.prefab";

        private ObjectPoolData poolData;
        private MetronomeUICtrl mMetronomeUICtrl;
        private bool isInit = false;

        private DataManager dm;

        private bool isClickHert = false;

        public void Init(List<RhythmTypeData> assets, MetronomeUICtrl metronomeUICtrl)
        {
            dm = Singleton<DataManager>.Instance;
            // Listeners are removed before being added so a repeated Init does not register each
            // handler twice.
            GoBtn.onClick.RemoveAllListeners();
            GoBtn.onClick.AddListener(OkBtnClick);
            HertButton.onClick.RemoveAllListeners();
            HertButton.onClick.AddListener(HertBtnClick);

            mMetronomeUICtrl = metronomeUICtrl;
            poolData = Singleton<ObjectPoolManager>.Instance.TryGetPool("RhythmTypeSeclectToggle", prefabPath, 0f, 10, 20);
            // When Hert is not chosen, SetToggle indexes toggles with this saved value, so it must
            // lie within the asset list.
            curIndex = dm.MetronomeData.RhythmTypeIndex;
            isClickHert = dm.MetronomeData.RhythmTypeIsUseHert;
            SetToggle(assets, curIndex);
            isInit = true;
        }

        public void Reset(List<RhythmTypeData> assets)
        {
            if (isInit)
            {
                // The current index is kept across the rebuild so the same position is selected in
                // the new asset list.
                var savedIndex = curIndex;
                RecycleToggle();
                SetToggle(assets, savedIndex);
                if (isClickHert)
                {
                    mMetronomeUICtrl.SetHertType();
                }
                else
                {
                    mMetronomeUICtrl.SetRhythmType(toggleImages[curIndex].sprite, mAssets[curIndex].rhythmTypeName);
                }
            }
        }

        private void SetToggle(List<RhythmTypeData> assets, int initIndex)
        {
            // mAssets is set first because turning a toggle on later runs TogglesClick, which
            // reads mAssets.
            mAssets = assets;
            toggles.Clear();
            toggleImages.Clear();
            for (int i = 0; i < assets.Count; i++)
            {
                var go = poolData.GetObject();
                var tran = go.transform;
                tran.SetParent(Content);
                tran.localScale = Vector3.one;
                tran.name = i.ToString();
                tran.SetAsLastSibling();
                var toggle = tran.GetComponent<Toggle>();
                toggle.group = ToggleGroup;
                toggles.Add(toggle);
                // The prefab's "Note" child shows the rhythm sprite, and toggleImages stays
                // parallel to toggles by index.
                Image img = tran.Find("Note").GetComponent<Image>();
                img.sprite = assets[i].imageAsset.asset as Sprite;
                toggleImages.Add(img);
            }
            // Listeners are attached only after every toggle is in the list, so TogglesClick
            // always scans the full set.
            for (int i = 0; i < toggles.Count; i++)
            {
                toggles[i].onValueChanged.RemoveAllListeners();
                toggles[i].onValueChanged.AddListener(TogglesClick);
            }

            curIndex = initIndex;
            if (isClickHert)
            {
                HertGo.SetActive(true);
                IconGo.SetActive(false);
                mMetronomeUICtrl.SetHertType();
            }
            else
            {
                HertGo.SetActive(false);
                IconGo.SetActive(true);
                // Turning an off toggle on raises onValueChanged, so TogglesClick records the
                // selection and updates the UI.
                toggles[curIndex].isOn = true;
            }
            // Every SetToggle, whether from Init or Reset, ends by saving and hiding the panel.
            OkBtnClick();
        }

        private void RecycleToggle()
        {
            mAssets = null;
            for (int i = 0; i < toggles.Count; i++)
            {
                // Listeners are removed before isOn is cleared so switching off does not run
                // TogglesClick and overwrite the stored choice.
                toggles[i].onValueChanged.RemoveAllListeners();
                toggles[i].group = null;
                toggles[i].isOn = false;
                FalseHandel(toggles[i]);
            }
            // The toggles under Content are handed back to poolData for reuse by the next
            // SetToggle.
            Content.PutBackPool(poolData);
        }

        public void Release()
        {
            RecycleToggle();
            isInit = false;
        }

        /// <summary>
        /// Within the group, a change can fire false for the old toggle and true for the new one.
        /// The true branch finds whichever toggle is on and takes its index and sprite.
        /// </summary>
        private void TogglesClick(bool isOn)
        {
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
                        SelectRhythmImg.sprite = toggleImages[i].sprite;
                    }

                }
                SetRhythmType();
            }
            else
            {
                // The off branch resets the look of every toggle that is now off.
                for (int i = 0; i < toggles.Count; i++)
                {
                    if (!toggles[i].isOn)
                    {
                        FalseHandel(toggles[i]);
                    }
                }
            }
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
            // Clearing every toggle also fires TogglesClick(false) for the one that was on, which
            // resets its look before isClickHert is set.
            for (int i = 0; i < toggles.Count; i++)
            {
                toggles[i].isOn = false;
            }
            isClickHert = true;
            SetRhythmType();
        }

        private void SetRhythmType()
        {
            // Both branches store the Hert flag, but only the rhythm branch stores the index, so
            // the last chosen index remains saved while Hert is selected.
            if (isClickHert)
            {
                dm.MetronomeData.RhythmTypeIsUseHert = isClickHert;
                mMetronomeUICtrl.SetHertType();
            }
            else
            {
                dm.MetronomeData.RhythmTypeIsUseHert = isClickHert;
                mMetronomeUICtrl.SetRhythmType(toggleImages[curIndex].sprite, mAssets[curIndex].rhythmTypeName);
                dm.MetronomeData.RhythmTypeIndex = curIndex;
            }
        }
    }
}
