// Stand-in of TextMeshPro's text generator: a simple font model in place of real glyph metrics. Rich-text tags
// are parsed (link, size and br act; the others are dropped from the shown text), then characters are placed on
// lines: a wide (CJK, full-width) character is fontSize wide, a space a quarter of it, any other character
// half of it; lines are 1.2 x the largest size on them and wrap at spaces or around wide characters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace TMPro
{
    internal static class TextLayout
    {
        internal sealed class Glyph
        {
            public char ch;
            public int source;
            public float size, x, advance;
            public int line, link = -1;
            public bool visible, newline;
        }

        internal sealed class Line { public int first, count; public float width, height; }
        internal sealed class Link { public string id = "", text = ""; public int idSource, first, length; }

        internal sealed class Result
        {
            public readonly List<Glyph> glyphs = new List<Glyph>();
            public readonly List<Line> lines = new List<Line>();
            public readonly List<Link> links = new List<Link>();
            public float width, height;
            public int words;
            public string visibleText = "";

            /// <summary>Each character's box in the rect's local space, for the given margins and alignment.</summary>
            public Rect[] Boxes(Rect rect, Vector4 margin, TextAlignmentOptions alignment)
            {
                var boxes = new Rect[glyphs.Count];
                float left = rect.xMin + margin.x, right = rect.xMax - margin.z, top = rect.yMax - margin.y, bottom = rect.yMin + margin.w;
                int a = (int)alignment;
                int h = a & 0xFF, v = a & 0xFF00;
                // Middle, Baseline, Midline and Capline alignments all centre the block vertically
                // here. TextMeshPro places them by the font's baseline, midline or capline.
                float y = v == 256 ? top : v == 1024 ? bottom + height : (top + bottom) / 2f + height / 2f;
                foreach (var line in lines)
                {
                    // Justified and Flush lines start at the left edge, and GeoAligned lines are
                    // centred. TextMeshPro stretches justified lines to the full width, which this
                    // stub never does.
                    float x = (h & 2) != 0 || (h & 32) != 0 ? (left + right) / 2f - line.width / 2f : (h & 4) != 0 ? right - line.width : left;
                    for (int k = line.first; k < line.first + line.count; k++)
                    {
                        var g = glyphs[k];
                        boxes[k] = new Rect(x + g.x, y - line.height, g.advance, line.height);
                    }
                    y -= line.height;
                }
                return boxes;
            }
        }

        /// <summary>
        /// Only br, size, link and sprite change the layout here; the other listed tags are just
        /// removed. Bold, colour, case, spacing and alignment tags therefore have no effect, unlike
        /// in TextMeshPro. Also, noparse does not stop later tags from being parsed.
        /// </summary>
        static readonly HashSet<string> Tags = new HashSet<string>
        {
            "b", "i", "u", "s", "color", "size", "link", "align", "font", "mark", "sup", "sub", "alpha", "cspace", "indent", "line-height",
            "line-indent", "margin", "mspace", "noparse", "nobr", "page", "pos", "rotate", "space", "sprite", "style", "voffset", "width",
            "lowercase", "uppercase", "smallcaps", "allcaps", "gradient", "material", "br", "strikethrough", "underline", "font-weight", "#"
        };

        static bool Wide(int cp) =>
            cp >= 0x1100 && (cp <= 0x115F || cp >= 0x2E80 && cp <= 0xA4CF || cp >= 0xAC00 && cp <= 0xD7A3 || cp >= 0xF900 && cp <= 0xFAFF
            || cp >= 0xFE30 && cp <= 0xFE4F || cp >= 0xFF00 && cp <= 0xFF60 || cp >= 0xFFE0 && cp <= 0xFFE6 || cp >= 0x1F000);

        static float Advance(int cp, float size, FontStyles style)
        {
            if (cp == ' ') return size * 0.25f;
            if (cp == '\t') return size;
            if (Wide(cp)) return size;
            return size * ((style & FontStyles.Bold) != 0 ? 0.55f : 0.5f);
        }

        static string Value(string tag)
        {
            int eq = tag.IndexOf('=');
            if (eq < 0) return "";
            return tag.Substring(eq + 1).Trim().Trim('"', '\'');
        }

        static float ParseSize(string value, float baseSize, float current)
        {
            var s = value.Trim();
            float Num(string t) => float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f;
            if (s.EndsWith("%")) return baseSize * Num(s.TrimEnd('%')) / 100f;
            if (s.EndsWith("em")) return baseSize * Num(s.Substring(0, s.Length - 2));
            if (s.EndsWith("px")) s = s.Substring(0, s.Length - 2);
            if (s.StartsWith("+")) return current + Num(s.Substring(1));
            if (s.StartsWith("-")) return current - Num(s.Substring(1));
            return Num(s) > 0f ? Num(s) : current;
        }

        public static Result Run(string text, bool rich, float fontSize, float charSpacing, float lineSpacing, float wrapWidth, FontStyles style)
        {
            var r = new Result();
            var sizes = new Stack<float>();
            float size = fontSize;
            int openLink = -1;
            bool upper = (style & FontStyles.UpperCase) != 0, lower = (style & FontStyles.LowerCase) != 0;
            var shown = new StringBuilder();
            text ??= "";
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (rich && c == '<')
                {
                    int end = text.IndexOf('>', i + 1);
                    if (end > i)
                    {
                        var tag = text.Substring(i + 1, end - i - 1).Trim();
                        bool closing = tag.StartsWith("/");
                        var body = closing ? tag.Substring(1) : tag;
                        var name = new string(body.TakeWhile(ch => ch != '=' && ch != ' ').ToArray()).ToLowerInvariant();
                        if (name.StartsWith("#")) name = "#";
                        if (Tags.Contains(name))
                        {
                            if (name == "br") AddGlyph(r, '\n', i, size, 0f, openLink, false, true);
                            else if (name == "size")
                            {
                                if (closing) size = sizes.Count > 0 ? sizes.Pop() : fontSize;
                                else { sizes.Push(size); size = ParseSize(Value(body), fontSize, size); }
                            }
                            else if (name == "link")
                            {
                                if (closing && openLink >= 0)
                                {
                                    var l = r.links[openLink];
                                    l.length = r.glyphs.Count - l.first;
                                    l.text = string.Concat(r.glyphs.Skip(l.first).Take(l.length).Select(g => g.ch));
                                    openLink = -1;
                                }
                                else if (!closing)
                                {
                                    var id = Value(body);
                                    r.links.Add(new Link { id = id, idSource = i + 1 + body.IndexOf('=') + 1, first = r.glyphs.Count });
                                    openLink = r.links.Count - 1;
                                }
                            }
                            else if (name == "sprite" && !closing) AddGlyph(r, '\u25A1', i, size, size, openLink, true, false);
                            i = end;
                            continue;
                        }
                    }
                }
                if (c == '\r') continue;
                if (c == '\n') { AddGlyph(r, '\n', i, size, 0f, openLink, false, true); shown.Append('\n'); continue; }
                int cp = c;
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1])) cp = char.ConvertToUtf32(c, text[i + 1]);
                char shownChar = upper ? char.ToUpperInvariant(c) : lower ? char.ToLowerInvariant(c) : c;
                AddGlyph(r, shownChar, i, size, Advance(cp, size, style) + charSpacing * size / 100f, openLink, !char.IsWhiteSpace(c), false);
                shown.Append(shownChar);
                if (cp > 0xFFFF) { shown.Append(text[i + 1]); i++; }
            }
            if (openLink >= 0)
            {
                var l = r.links[openLink];
                l.length = r.glyphs.Count - l.first;
                l.text = string.Concat(r.glyphs.Skip(l.first).Take(l.length).Select(g => g.ch));
            }
            r.visibleText = shown.ToString();
            r.words = r.visibleText.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
            Wrap(r, wrapWidth, fontSize, lineSpacing);
            return r;
        }

        static void AddGlyph(Result r, char ch, int source, float size, float advance, int link, bool visible, bool newline) =>
            r.glyphs.Add(new Glyph { ch = ch, source = source, size = size, advance = advance, link = link, visible = visible, newline = newline });

        /// <summary>Greedy line filling: breaks after a space or around a wide character, else mid-word when a word doesn't fit.</summary>
        static void Wrap(Result r, float wrapWidth, float fontSize, float lineSpacing)
        {
            var g = r.glyphs;
            if (g.Count == 0) return;
            int start = 0;
            while (start <= g.Count)
            {
                float x = 0f;
                int k = start, lastBreak = -1;
                bool hardBreak = false;
                for (; k < g.Count; k++)
                {
                    if (g[k].newline) { hardBreak = true; break; }
                    bool wide = g[k].advance >= g[k].size * 0.99f && g[k].ch != '\t';
                    if (wide && k > start) lastBreak = k;
                    if (wrapWidth > 0f && k > start && x + g[k].advance > wrapWidth + 0.01f && g[k].ch != ' ')
                    {
                        if (lastBreak > start) k = lastBreak;
                        break;
                    }
                    x += g[k].advance;
                    if (g[k].ch == ' ' || wide) lastBreak = k + 1;
                }
                int end = hardBreak ? k + 1 : k;
                var line = new Line { first = start, count = end - start };
                float lx = 0f, maxSize = 0f, width = 0f;
                for (int j = start; j < end; j++)
                {
                    g[j].x = lx;
                    g[j].line = r.lines.Count;
                    lx += g[j].advance;
                    maxSize = Mathf.Max(maxSize, g[j].size);
                    if (g[j].ch != ' ' && !g[j].newline) width = lx;
                }
                line.width = width;
                line.height = (maxSize > 0f ? maxSize : fontSize) * 1.2f + lineSpacing * fontSize / 100f;
                r.lines.Add(line);
                r.width = Mathf.Max(r.width, width);
                r.height += line.height;
                if (end >= g.Count && !hardBreak) break;
                if (end >= g.Count && hardBreak && end == g.Count) { start = end; AddEmptyLine(r, fontSize, lineSpacing); break; }
                start = end;
            }
        }

        static void AddEmptyLine(Result r, float fontSize, float lineSpacing)
        {
            var line = new Line { first = r.glyphs.Count, count = 0, width = 0f, height = fontSize * 1.2f + lineSpacing * fontSize / 100f };
            r.lines.Add(line);
            r.height += line.height;
        }
    }
}
