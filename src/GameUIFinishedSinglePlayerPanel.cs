/*
 * Fills the end-of-game panel for an AI game without a scenario. It uses the same chat line, title
 * and avatar steps as the scenario panel, but reads the character from game.settings.ai and offers
 * only a retry.
 */
using MiroRix;
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameUIFinishedSinglePlayerPanel : MonoBehaviour {
    public TMP_Text titleLbl;
    public RawImage profileImg;
    public Button tryAgainBtn;

    private void Awake() {
        // Activate never toggles this button, unlike the scenario panel, which shows its retry
        // button only after a loss.
        tryAgainBtn.onClick.AddListener(delegate { SceneManager.instance.ReplayGame(); });
    }

    public void Activate(Game game) {
        Scenario scenario = Scenario.GetScenarioById(game.settings.scenarioId);

        GameUIManager.instance.player2Panel.chatBox.Display(new List<string>() { (game.IsPlayerVictory() ? Lexicon.GetCharacterText(Lexicon.CharacterTextType.Victory, game.settings.ai.character) : Lexicon.GetCharacterText(Lexicon.CharacterTextType.Defeat, game.settings.ai.character)) });

        // A timeout replaces the usual title and blames passivity on whichever side lost.
        if(game.finishState == Game.FinishState.TIMED_OUT) {
            titleLbl.text = game.IsPlayerVictory() ? "You won because of enemy passivity!" : "You lost due to not attacking!";
        } else {
            titleLbl.text = game.IsPlayerVictory() ? "You defeated " + game.settings.ai.character.GetName() + "!" : game.finishState == Game.FinishState.DRAWN ? "You and " + game.settings.ai.character.GetName() + " destroyed each other!" : game.settings.ai.character.GetName() + " defeated you!";
        }

        Player playerOpponent = Player.me.GetOpponent();
        profileImg.texture = playerOpponent.GetAvatarTexture();
        // IsSteamUser avatars are flipped vertically and all others are left upright.
        profileImg.rectTransform.localScale = playerOpponent.IsSteamUser() ? new Vector3(1, -1, 1) : new Vector3(1, 1, 1);

        gameObject.SetActive(true);
    }
}
