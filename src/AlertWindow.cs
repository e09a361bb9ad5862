/*
 * Shows the title and message from AlertWindowParams, or blanks for other or null params; Awake
 * wires the OK button to close it.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine.UI;

public class AlertWindow : Window
{
    public TMP_Text titleLbl;
    public TMP_Text messageLbl;
    public Button okBtn;

    private void Awake()
    {
        okBtn.onClick.AddListener(Close);
    }

    public override void Open(WindowParams windowParams)
    {
        AlertWindowParams p = windowParams as AlertWindowParams;
        titleLbl.text = p != null ? p.title : string.Empty;
        messageLbl.text = p != null ? p.message : string.Empty;
    }
}
