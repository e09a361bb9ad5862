using MiroRix.UI;
using UnityEngine;

/// <summary>
/// Loads a game into the scene and leaves it again for one of the menus. The json of the last
/// load is kept so the same game can be started again.
/// </summary>
public class SceneManager : MonoBehaviour
{
    public static SceneManager instance;

    public GameObject mainMenu;
    public GameObject campaignMenu;

    public Game game;

    private JSONWrapper lastGameJson;

    private void Awake()
    {
        instance = this;
    }

    public void LoadGame(JSONWrapper json)
    {
        if (game != null)
        {
            LeaveGame();
        }
        lastGameJson = json;

        WindowManager.instance.CloseAllWindows();
        mainMenu.SetActive(false);
        campaignMenu.SetActive(false);

        game = Game.Load(json);

        GameRender.instance.Init(game);
        GameUIManager.instance.Init(game);
        CameraManager.instance.InitCamPosition(game.state, GameRender.instance.GetBoardCentre(), Player.me.id, game.board.width, game.board.length);
    }

    /// <summary>
    /// Starts the last loaded game again from the json it was loaded with.
    /// </summary>
    public void ReplayGame()
    {
        JSONWrapper json = lastGameJson;
        LeaveGame();
        LoadGame(json);
    }

    public void ReturnToMainMenu()
    {
        LeaveGame();
        mainMenu.SetActive(true);
    }

    public void ReturnToCampaignMenu()
    {
        LeaveGame();
        campaignMenu.SetActive(true);
    }

    void LeaveGame()
    {
        if (game == null)
        {
            return;
        }
        GameUIManager.instance.Uninit();
        GameRender.instance.Clear();
        AILogic.Clear();
        Game.instance = null;
        game = null;
    }
}
