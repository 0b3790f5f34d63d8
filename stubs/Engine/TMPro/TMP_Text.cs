// Stand-in of TextMeshPro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro), its font asset, text info,
// link info and TMP_TextUtilities.FindIntersectingLink. Nothing is drawn, but text is laid out with a simple
// font model (see TextLayout) so preferred sizes, line counts, character boxes and link hit tests are computed
// from the real text, rich-text tags included.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64,
        Superscript = 128, Subscript = 256, Highlight = 512
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200
    }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
        public float faceInfoPointSize = 90f;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public float pointSize;
        public bool isVisible;
        public Vector3 bottomLeft, topRight, topLeft, bottomRight, origin;
        public float xAdvance;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string id, linkText;
        public string GetLinkID() => id ?? "";
        public string GetLinkText() => linkText ?? "";
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        /// <summary>
        /// pageCount stays 1 in this stub because nothing here sets it, whereas TextMeshPro counts
        /// the pages it lays out.
        /// </summary>
        public int characterCount, spaceCount, wordCount, linkCount, lineCount, pageCount = 1;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
        public TMP_LinkInfo[] linkInfo = Array.Empty<TMP_LinkInfo>();
        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement, ILayoutInput
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected bool m_isRightToLeft;

        [NonSerialized] TMP_TextInfo info;
        [NonSerialized] TextLayout.Result cached;
        [NonSerialized] int cachedKey;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= "";
                if (m_text == value) return;
                m_text = value;
                SetLayoutDirty();
            }
        }

        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public virtual Material fontSharedMaterial { get => m_fontAsset != null && m_fontAsset.material != null ? m_fontAsset.material : material; set => material = value; }
        /// <summary>
        /// This returns the shared material. TextMeshPro's fontMaterial instead gives this text its
        /// own material instance, so edits to it do not reach other texts.
        /// </summary>
        public virtual Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        /// <summary>
        /// These setters only store the value and call no SetLayoutDirty, unlike TextMeshPro. The
        /// next Layout call still picks up a new size, style or spacing through its cache key.
        /// </summary>
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        /// <summary>
        /// Auto-sizing, fontSizeMin/Max and the overflow mode are stored but never read by the
        /// layout. Text keeps fontSize and is never shrunk, cut, ellipsized or paged, as
        /// TextMeshPro would do.
        /// </summary>
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public Vector4 margin { get => m_margin; set => m_margin = value; }
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public bool isRightToLeftText { get => m_isRightToLeft; set => m_isRightToLeft = value; }
        public float alpha
        {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }

        public void SetText(string sourceText) => text = sourceText;

        /// <summary>The width the text wraps at: the rect's, less the margins (0 = no limit).</summary>
        float WrapWidth => m_enableWordWrapping && transform is RectTransform rt ? Mathf.Max(0f, rt.rect.width - m_margin.x - m_margin.z) : 0f;

        internal TextLayout.Result Layout(float wrapWidth)
        {
            int key = HashCode.Combine(m_text, m_isRichText, m_fontSize, m_characterSpacing, m_lineSpacing, wrapWidth, m_fontStyle);
            if (cached != null && key == cachedKey) return cached;
            cached = TextLayout.Run(m_text, m_isRichText, m_fontSize, m_characterSpacing, m_lineSpacing, wrapWidth, m_fontStyle);
            cachedKey = key;
            return cached;
        }

        internal TextLayout.Result CurrentLayout => Layout(WrapWidth);

        public TMP_TextInfo textInfo
        {
            get
            {
                // Every read of textInfo refills it through ForceMeshUpdate here. TextMeshPro
                // returns its last result without forcing an update.
                ForceMeshUpdate();
                return info;
            }
        }

        /// <summary>Lays the text out now and fills textInfo (characters with their boxes, lines, links).</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Both arguments are ignored, so the text is laid out even on an inactive object.
            // TextMeshPro skips inactive objects unless ignoreActiveState is true.
            var r = CurrentLayout;
            info ??= new TMP_TextInfo(this);
            var rect = transform is RectTransform rt ? rt.rect : new Rect(0, 0, 0, 0);
            var boxes = r.Boxes(rect, m_margin, m_textAlignment);
            var chars = new TMP_CharacterInfo[r.glyphs.Count];
            int spaces = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                var g = r.glyphs[i];
                var b = boxes[i];
                if (g.ch == ' ') spaces++;
                chars[i] = new TMP_CharacterInfo
                {
                    character = g.ch, index = g.source, lineNumber = g.line, pointSize = g.size, isVisible = g.visible && i < m_maxVisibleCharacters,
                    bottomLeft = new Vector3(b.xMin, b.yMin), topRight = new Vector3(b.xMax, b.yMax), topLeft = new Vector3(b.xMin, b.yMax),
                    bottomRight = new Vector3(b.xMax, b.yMin), origin = new Vector3(b.xMin, b.yMin), xAdvance = b.xMax
                };
            }
            var links = new TMP_LinkInfo[r.links.Count];
            for (int i = 0; i < links.Length; i++)
            {
                var l = r.links[i];
                links[i] = new TMP_LinkInfo
                {
                    textComponent = this, hashCode = l.id.GetHashCode(), id = l.id, linkText = l.text,
                    linkIdFirstCharacterIndex = l.idSource, linkIdLength = l.id.Length, linkTextfirstCharacterIndex = l.first, linkTextLength = l.length
                };
            }
            info.characterInfo = chars;
            info.characterCount = chars.Length;
            info.spaceCount = spaces;
            info.wordCount = r.words;
            info.lineCount = r.lines.Count;
            info.linkInfo = links;
            info.linkCount = links.Length;
        }

        /// <summary>The text as shown: rich-text tags removed.</summary>
        public string GetParsedText() => CurrentLayout.visibleText;

        public virtual float preferredWidth => Layout(0f).width + m_margin.x + m_margin.z;
        public virtual float preferredHeight => CurrentLayout.height + m_margin.y + m_margin.w;
        public virtual float minWidth => 0f;
        public virtual float minHeight => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);

        int ILayoutInput.LayoutInputHash() => HashCode.Combine(enabled, m_text, m_fontSize, m_isRichText, m_enableWordWrapping, m_fontStyle, m_margin, m_characterSpacing);
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        /// <summary>
        /// Sorting order and layer are only stored here, not passed to a renderer as in
        /// TextMeshPro.
        /// </summary>
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The camera a screen point must go through for this text: on a canvas, the one the canvas is seen
        /// through (none for an overlay, whatever camera the caller passes); off a canvas, the caller's.
        /// </summary>
        static Camera CameraFor(TMP_Text text, Camera camera) =>
            UIGeometry.RootCanvas(text.transform) == null ? camera : UIGeometry.EventCamera(text.transform);

        /// <summary>The index in textInfo.linkInfo of the link whose characters the screen point falls on, or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null || !(text.transform is RectTransform rt)) return -1;
            // On a canvas this ignores the camera argument and uses the canvas's own camera.
            // TextMeshPro projects the point with the camera the caller passes.
            var local = UIGeometry.ScreenToLocal(rt, new Vector2(position.x, position.y), CameraFor(text, camera));
            var info = text.textInfo;
            for (int i = 0; i < info.linkCount; i++)
            {
                var l = info.linkInfo[i];
                for (int k = l.linkTextfirstCharacterIndex; k < l.linkTextfirstCharacterIndex + l.linkTextLength && k < info.characterCount; k++)
                {
                    var c = info.characterInfo[k];
                    if (local.x >= c.bottomLeft.x && local.x <= c.topRight.x && local.y >= c.bottomLeft.y && local.y <= c.topRight.y) return i;
                }
            }
            return -1;
        }

        /// <summary>The screen point at the middle of a link's first character (for the host's link taps).</summary>
        internal static Vector2? LinkScreenPoint(TMP_Text text, string linkId)
        {
            if (!(text.transform is RectTransform rt)) return null;
            var info = text.textInfo;
            for (int i = 0; i < info.linkCount; i++)
            {
                var l = info.linkInfo[i];
                if (l.GetLinkID() != linkId || l.linkTextLength == 0) continue;
                var c = info.characterInfo[l.linkTextfirstCharacterIndex];
                var mid = (c.bottomLeft + c.topRight) * 0.5f;
                var cam = CameraFor(text, Camera.main);
                return UIGeometry.WorldToScreen(cam, rt.TransformPoint(mid));
            }
            return null;
        }
    }
}
