/*
 * Fills the title and body labels from the piece passed in its params; Awake wires the close
 * button to Close.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Shows the name and description of one ship.
/// </summary>
public class BoardEntityInfoWindow : Window
{
    public TMP_Text titleLbl;
    public TMP_Text bodyLbl;
    public Button closeBtn;

    private void Awake()
    {
        closeBtn.onClick.AddListener(Close);
    }

    public override void Open(WindowParams windowParams)
    {
        BoardEntityInfoWindowParams p = windowParams as BoardEntityInfoWindowParams;
        // With no params or no piece, both labels are cleared so text from a piece shown earlier
        // does not linger.
        if (p == null || p.boardEntity == null)
        {
            titleLbl.text = string.Empty;
            bodyLbl.text = string.Empty;
            return;
        }
        titleLbl.text = p.boardEntity.GetName();
        bodyLbl.text = p.boardEntity.GetDescription();
    }
}
