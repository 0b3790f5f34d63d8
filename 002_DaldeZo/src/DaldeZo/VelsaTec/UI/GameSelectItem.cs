/*
 * Shows one lesson as a selectable entry and opens that lesson's game when tapped. Init stores the
 * section, loads its icon through ResManager, and writes the lesson name in either the red or the
 * blue style. A tap switches the screen orientation, then shows the free-mode game view for the
 * stored section. OnDisable releases the loaded icon asset.
 */
using LightKit.UI;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DaldeZo.VelsaTec.Model;
using VEngine;

namespace DaldeZo.VelsaTec.UI
{
    public class GameSelectItem : MonoBehaviour
    {
        public Sprite redBorder;
        public Sprite blueBorder;
        
        public Image bg;
        
        public Image icon;
        
        public  TextMeshProUGUI redGameName;
        public TextMeshProUGUI blueGameName;
        
        public Button btn;

        private Asset gameIconAr;
        
        /// <summary>
        /// One domain object is reused for every tap, and its info is overwritten just before each
        /// Show.
        /// </summary>
        private HMView_FreeModeGameView.Domain _domain = new HMView_FreeModeGameView.Domain();

        SectionInfo sectionInfo;

        void Awake()
        {
            btn.onClick.AddListener(OpenGame);
        }

        public void Init(SectionInfo info, GameSelectItemTypeEnum itemType)
        {
            sectionInfo = info;
            // With a null section the title stays empty, so both name fields end up blank.
            string title = "";
            if (sectionInfo != null)
            {
                title = sectionInfo.lesson.lessonName;
                gameIconAr = ResManager.Instance.LoadSpriteAR(sectionInfo.lesson.iconPath);
            }

            // Only one of the two name fields holds the title, and the other is cleared. Pooled
            // items reused with the other colour therefore show no leftover text.
            if (itemType == GameSelectItemTypeEnum.Red)
            {

                blueGameName.text = "";
                redGameName.text = title;
                bg.sprite = redBorder;
            }
            else
            {
                blueGameName.text = title;
                redGameName.text = "";
                bg.sprite = blueBorder;
            }
            if (gameIconAr != null)
            {
                icon.sprite = gameIconAr.asset as Sprite;
            }

        }

 

        void OpenGame()
        {
            if (sectionInfo == null)
            {
                return;
            }
                
            // The domain is filled and the view shown inside the callback passed to
            // ChangeOrientation, not before the orientation call.
            UIManager.ChangeOrientation(true, () =>
            {
                _domain.info = sectionInfo;
                UIManager.Show<HMView_FreeModeGameView, TimelineUILayer>(_domain);
            });
        }

        private void OnDisable()
        {
            // Releases the icon asset loaded in Init. The null-conditional covers an item that
            // never loaded an icon.
            gameIconAr?.Release();
        }
    }
}
