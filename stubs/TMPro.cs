// Plain stand-in for TextMeshPro's TMP_Text: a label that holds its text and style, nothing drawn.
using UnityEngine;

namespace TMPro;

public class TMP_Text : Component
{
    public string text = "";
    public Color color;
    public float fontSizeMax;
    public float fontSizeMin;
    public RectTransform rectTransform = new();

    // A copy gets its own RectTransform, so moving it leaves the original where it was.
    internal override Component Clone()
    {
        TMP_Text copy = (TMP_Text)base.Clone();
        copy.rectTransform = new RectTransform { anchoredPosition = rectTransform.anchoredPosition };
        return copy;
    }
}
