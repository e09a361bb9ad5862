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
    /// Names the winner, or after a draw (game.winningPlayerId -1, no such player) the opponent who
    /// was destroyed along with me.
    /// </summary>
    public void Activate(Game game) {
        Player winningPlayer = game.GetPlayerById(game.winningPlayerId);
        titleLbl.text = winningPlayer == null ? "You and " + Player.me.GetOpponent().name + " destroyed each other!" : winningPlayer.name + " was victorious!";

        gameObject.SetActive(true);
    }
}
