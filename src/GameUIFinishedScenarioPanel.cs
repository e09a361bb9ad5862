/*
 * Fills the end-of-game panel for a campaign scenario against the AI. It posts the AI character's
 * victory or defeat line to player two's chat box, writes the result title and shows the
 * opponent's avatar. It also chooses which follow-up button appears. Awake wires both buttons
 * once, and Activate runs each time a scenario game finishes.
 */
using MiroRix;
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameUIFinishedScenarioPanel : MonoBehaviour {
    public TMP_Text titleLbl;
    public RawImage profileImg;
    public Button nextScenarioBtn;
    public Button tryAgainBtn;

    Scenario nextScenario;

    private void Awake() {
        // The next-scenario button returns to the campaign menu; nextScenario only decides whether
        // the button is shown.
        nextScenarioBtn.onClick.AddListener(delegate { SceneManager.instance.ReturnToCampaignMenu(); });
        tryAgainBtn.onClick.AddListener(delegate { SceneManager.instance.ReplayGame(); });
    }

    public void Activate(Game game) {
        Scenario scenario = Scenario.GetScenarioById(game.settings.scenarioId);

        GameUIManager.instance.player2Panel.chatBox.Display(new List<string>() { (game.IsPlayerVictory() ? Lexicon.GetCharacterText(Lexicon.CharacterTextType.Victory, scenario.gameSettings.ai.character) : Lexicon.GetCharacterText(Lexicon.CharacterTextType.Defeat, scenario.gameSettings.ai.character)) });

        if(game.finishState == Game.FinishState.TIMED_OUT) {
            titleLbl.text = game.IsPlayerVictory() ? "You won because of enemy passivity!" : "You lost due to not attacking!";
        } else {
            // A win is checked first and then DRAWN, so a non-winning draw says both sides were
            // destroyed and any other finish reads as a defeat.
            titleLbl.text = game.IsPlayerVictory() ? "You defeated " + scenario.gameSettings.ai.character.GetName() + "!" : game.finishState == Game.FinishState.DRAWN ? "You and " + scenario.gameSettings.ai.character.GetName() + " destroyed each other!" : scenario.gameSettings.ai.character.GetName() + " defeated you!";
        }

        Player playerOpponent = Player.me.GetOpponent();
        profileImg.texture = playerOpponent.GetAvatarTexture();
        // Avatars of IsSteamUser opponents are flipped vertically; other avatars stay upright.
        profileImg.rectTransform.localScale = playerOpponent.IsSteamUser() ? new Vector3(1, -1, 1) : new Vector3(1, 1, 1);

        nextScenario = Scenario.GetNextScenario(scenario);
        // A win on the last scenario, where GetNextScenario gives null, shows neither button.
        nextScenarioBtn.gameObject.SetActive(game.IsPlayerVictory() && nextScenario != null);
        tryAgainBtn.gameObject.SetActive(!game.IsPlayerVictory());

        gameObject.SetActive(true);
    }
}
