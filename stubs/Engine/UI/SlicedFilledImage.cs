// Stand-in of SlicedFilledImage (yasirkula's third-party UI graphic, global namespace): a sliced sprite that
// is filled in one direction by fillAmount (clamped to 0..1). Plain data; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

public class SlicedFilledImage : MaskableGraphic, ILayoutElement
{
    public enum FillDirection { Right = 0, Left = 1, Up = 2, Down = 3 }

    [SerializeField] Sprite m_Sprite;
    [SerializeField] FillDirection m_FillDirection = FillDirection.Right;
    [SerializeField] float m_FillAmount = 1f;
    [SerializeField] bool m_FillCenter = true;
    [SerializeField] float m_PixelsPerUnitMultiplier = 1f;
    [NonSerialized] Sprite m_OverrideSprite;

    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
    public FillDirection fillDirection { get => m_FillDirection; set => m_FillDirection = value; }
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    public bool fillCenter { get => m_FillCenter; set => m_FillCenter = value; }
    public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
    public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;


    public override void SetNativeSize()
    {
        var s = overrideSprite;
        if (s == null) return;
        rectTransform.anchorMax = rectTransform.anchorMin;
        rectTransform.sizeDelta = s.rect.size;
    }

    public virtual void CalculateLayoutInputHorizontal() { }
    public virtual void CalculateLayoutInputVertical() { }
    public virtual float minWidth => 0f;
    /// <summary>
    /// Preferred sizes are fixed at zero here, so layout groups never size this graphic from its
    /// sprite.
    /// </summary>
    public virtual float preferredWidth => 0f;
    public virtual float flexibleWidth => -1f;
    public virtual float minHeight => 0f;
    public virtual float preferredHeight => 0f;
    public virtual float flexibleHeight => -1f;
    public virtual int layoutPriority => 0;
}
