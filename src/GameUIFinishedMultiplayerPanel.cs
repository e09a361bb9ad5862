using MiroRix;
using I2.Loc;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameUIFinishedMultiplayerPanel : MonoBehaviour {
    public TMP_Text titleLbl;
    public Button mainMenuBtn;

    public void ReturnToMainMenu() {
        SceneManager.instance.ReturnToMainMenu();
    }

    /// <summary>
    /// Expects game.winningPlayerId to name one of the game's players, since the result is
    /// dereferenced directly.
    /// </summary>
    public void Activate(Game game) {
        Player winningPlayer = game.GetPlayerById(game.winningPlayerId);
        titleLbl.text = winningPlayer.name + " was victorious!";

        gameObject.SetActive(true);
    }
}
