using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main menu's list of my online matches, one ExistingGameRow each, rebuilt whenever
/// DoomstarUser.me's matches update. Rows are kept and reused (Reset before the next Init);
/// clicking one loads that match.
/// </summary>
public class MultiplayerMenu : MonoBehaviour
{
    public ExistingGameRow rowPrefab;
    public Transform rowParent;

    List<ExistingGameRow> rows = new List<ExistingGameRow>();

    void OnEnable()
    {
        DoomstarUser.me.onMultiplayerMatchesUpdated += Me_onMultiplayerMatchesUpdated;

        ShowGames(DoomstarUser.me.games);
        if (DoomstarUser.me.IsLoggedIn())
            DoomstarUser.me.RefreshAllGames(false);
    }

    void OnDisable()
    {
        DoomstarUser.me.onMultiplayerMatchesUpdated -= Me_onMultiplayerMatchesUpdated;
    }

    void Me_onMultiplayerMatchesUpdated(List<MultiplayerGameInfo> allGames, List<MultiplayerGameInfo> myTurnGames)
    {
        ShowGames(allGames);
    }

    public void ShowGames(List<MultiplayerGameInfo> games)
    {
        for (int i = 0; i < games.Count; i++)
        {
            ExistingGameRow row;
            if (i < rows.Count)
            {
                row = rows[i];
                row.Reset();
            }
            else
            {
                row = Instantiate(rowPrefab, rowParent);
                row.mainBtn.onClick.AddListener(row.Click);
                rows.Add(row);
            }
            row.Init(games[i]);
            row.onClick += LoadMatch;
        }

        for (int i = games.Count; i < rows.Count; i++)
        {
            rows[i].Reset();
            rows[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Loads the match the way MatchAlert does, without the loading window.
    /// </summary>
    void LoadMatch(MultiplayerGameInfo info)
    {
        ServerManager.LoadGame(info.id, response =>
        {
            if (response.isSuccess)
                SceneManager.instance.LoadGame(response.json.GetJson("data"));
            else
                Debug.Log("MultiplayerMenu - could not load match " + info.id + ": " + response.message);
        }).Send();
    }
}
