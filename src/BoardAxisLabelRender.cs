/*
 * Shows a given string on the assigned TextMeshPro label when Init is called.
 */
using UnityEngine;
using TMPro;

public class BoardAxisLabelRender : MonoBehaviour
{
    public TMP_Text mainLbl;

    public void Init(string label)
    {
        mainLbl.text = label;
    }
}
