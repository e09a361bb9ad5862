// Stand-in for the engine text components of the TMPro namespace (TMP_Text, TextMeshProUGUI); not the real package.
using UnityEngine.UI;

namespace TMPro;

public class TMP_Text : Graphic
{
    public string text = "";

    public void SetText(string value)
    {
        text = value;
    }
}

public class TextMeshProUGUI : TMP_Text
{
}
