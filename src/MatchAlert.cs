/*
 * Shows a prompt that it is the player's turn against an opponent, hiding itself after five
 * seconds or when either button is pressed. Init must supply the match first, since the Go button
 * loads the game by its id. The loading overlay then calls ProcessEnterGame, which either loads
 * the game scene or shows an error alert.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;

public class MatchAlert : MonoBehaviour
{
    public Button closeBtn;
    public Button goBtn;
    public TMP_Text messageLbl;

    private MultiplayerGameInfo matchInfo;
    private ServerResponse storedServerResponse;

    private Coroutine fadeCo;

    private void Awake()
    {
        closeBtn.onClick.AddListener(CloseSelf);
        goBtn.onClick.AddListener(GoToMatch);
    }

    #region functions

    void CloseSelf()
    {
        gameObject.SetActive(false);
    }

    void GoToMatch()
    {
        gameObject.SetActive(false);

        var httpRequest = ServerManager.LoadGame(matchInfo.id, (serverResponse) => {
            storedServerResponse = serverResponse;
        });

        WindowManager.instance.OpenWindowOverlay<MiniLoadingWindow>(new MiniLoadingWindowParams() {httpRequest = httpRequest, closeFunc = ProcessEnterGame});
    }

    void ProcessEnterGame()
    {
        // Expects the LoadGame callback to have stored its response before the loading window
        // calls this.
        if (storedServerResponse.isSuccess) {
            SceneManager.instance.LoadGame(storedServerResponse.json.GetJson("data"));
        } else {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams() {title = "LOAD ERROR", message = storedServerResponse.message});
        }
    }
    #endregion

    public void Init(MultiplayerGameInfo matchInfo)
    {
        this.matchInfo = matchInfo;

        Refresh();

        // Stopping the earlier timer makes a repeated Init restart the five-second countdown, so
        // an older timer cannot hide the new alert early.
        if (fadeCo != null)
        {
            OverlayUIManager.instance.StopCoroutine(fadeCo);
        }

        fadeCo = OverlayUIManager.instance.StartCoroutine(CoFade());
    }

    #region co

    System.Collections.IEnumerator CoFade()
    {
        yield return new WaitForSeconds(5);

        gameObject.SetActive(false);
    }

    #endregion

    #region ui

    void Refresh()
    {
        messageLbl.text = $"Your turn vs {matchInfo.GetOpponentName()}";
    }
    #endregion
}
