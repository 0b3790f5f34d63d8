/*
 * Awake fills a TextMesh or TextMeshProUGUI on the same object with a localized string, optionally
 * turning literal escape sequences in that string into real characters. The string comes either
 * from LanId through GetLanguageById or from the component itself through GetLanguage, both with
 * LanExtra.
 */
using System;
using TMPro;
using UnityEngine;

public class MultiLanTextMesh : MonoBehaviour
{
    private TextMesh text;

    private TextMeshProUGUI textUgui;

    public int LanId;

    public string LanExtra;

    public bool 是否换行;

    public bool 是否带空格;

    public bool 是否是UI;

    public bool 是否使用控件中字符;

    private string multiStr;

    private void Awake()
    {
        // When 是否使用控件中字符 is set, this lookup is skipped and the Update method fills multiStr from
        // the component instead.
        if (!是否使用控件中字符)
        {
            multiStr = LanId.GetLanguageById(LanExtra);
        }

        // 是否是UI selects which component is fetched and updated; the other field stays null.
        if (是否是UI)
        {
            textUgui = GetComponent<TextMeshProUGUI>();
            UpdateMultiUgui(textUgui);
        }
        else
        {
            text = GetComponent<TextMesh>();
            UpdateMultiMesh(text);
        }
    }

    private void UpdateMultiMesh(TextMesh textMesh)
    {
        if (是否使用控件中字符)
        {
            multiStr = textMesh.GetLanguage(LanExtra);
        }

        textMesh.text = multiStr;
        if (是否换行)
        {
            // Turns the two-character sequence backslash-n into a real line break, so "a\\nb"
            // shows as two lines.
            textMesh.text = textMesh.text.Replace("\\n", "\n");
        }

        if (是否带空格)
        {
            textMesh.text = textMesh.text.Replace("\\u3000", "\u3000");
        }
    }

    private void UpdateMultiUgui(TextMeshProUGUI t)
    {
        if (是否使用控件中字符)
        {
            multiStr = t.GetLanguage(LanExtra);
        }

        t.text = multiStr;
        if (是否换行)
        {
            t.text = t.text.Replace("\\n", "\n");
        }

        if (是否带空格)
        {
            t.text = t.text.Replace("\\u3000", "\u3000");
        }
    }
}
