using UnityEngine;

/// <summary>
/// UI drawn above everything else: the turn alert of an online match and, in a DEV build, the
/// developer panel.
/// </summary>
public class OverlayUIManager : MonoBehaviour
{
    public static OverlayUIManager instance;

    public GameObject devPanel;
    public MatchAlert matchAlert;

    private void Awake()
    {
        instance = this;
        devPanel.SetActive(false);
        matchAlert.gameObject.SetActive(false);
    }
}
