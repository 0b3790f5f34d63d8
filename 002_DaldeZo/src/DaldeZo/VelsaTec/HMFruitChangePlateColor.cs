/*
 * Recolours every sprite renderer in the assigned array at once, either to the caller's colour or,
 * when no argument is given, to a fixed default colour.
 */
using UnityEngine;

namespace DaldeZo.VelsaTec
{
    public class HMFruitChangePlateColor : MonoBehaviour
    {
        public SpriteRenderer[] SpriteRenderers;
        private Color DefaultColor = new Color(68f / 255f, 1f, 0f, 1f);

        public void ChangeColor()
        {
            ChangeColor(DefaultColor);
        }

        public void ChangeColor(Color color)
        {
            foreach (var item in SpriteRenderers)
            {
                item.color = color;
            }
        }
    }
}
