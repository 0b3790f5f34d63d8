/*
 * Base for the metronome selection panels. It shows the panel on a themed background and styles
 * the toggles in the shared toggles list by alpha, for subclasses that track their choice in
 * curIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace DaldeZo.VelsaTec
{
    public class MetronomeBaseSeclectMgr : MonoBehaviour, MetronomeToggleChangeValueHandel
    {
        public Image Bg;
        public Color32[] Colors;

        protected int curIndex;
        protected List<Toggle> toggles = new List<Toggle>();
        public void FalseHandel(Toggle toggle)
        {
            TargetGraphicSetAlpha(toggle, 0.5f);
        }

        public void TrueHandel(Toggle toggle)
        {
            TargetGraphicSetAlpha(toggle, 0f);
        }

        /// <summary>
        /// Only alpha changes: a selected toggle's graphic becomes fully transparent and an
        /// unselected one half transparent. targetGraphic is expected to be an Image.
        /// </summary>
        private void TargetGraphicSetAlpha(Toggle toggle, float alpha)
        {
            Image image = toggle.targetGraphic as Image;
            var color = image.color;
            image.color = new Color(color.r, color.g, color.b, alpha);
        }

        public virtual void Show(int themeIndex)
        {
            if (themeIndex >= Colors.Length)
            {
                themeIndex = Colors.Length - 1;
            }
            Bg.color = Colors[themeIndex];
            this.gameObject.SetActive(true);
        }

        protected virtual void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }
}
