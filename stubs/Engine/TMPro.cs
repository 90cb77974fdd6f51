// Stand-in for TextMesh Pro: TMP_Text, TextMeshProUGUI, TMP_InputField and TextAlignmentOptions.
using UnityEngine;

namespace TMPro;

public enum TextAlignmentOptions
{
    TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight
}

public class TMP_Text : Behaviour
{
    private string _text = "";
    public string text { get => _text; set => _text = value ?? ""; }
    public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    public Color color { get; set; } = Color.white;
}

public class TextMeshProUGUI : TMP_Text { }

public class TMP_InputField : Behaviour
{
    private string _text = "";
    public string text { get => _text; set => _text = value ?? ""; }
}
