/*
 * Builds one match record from server JSON, with every field falling back to a default when its
 * key is missing, and picks the opponent's name from the signed-in user's side.
 */
using System;
using System.Globalization;

/// <summary>
/// One online match as the server lists it. lastEdited is the server's clock, which runs one hour
/// ahead of UTC (see ExistingGameRow.Refresh).
/// </summary>
public class MultiplayerGameInfo
{
    public enum Status
    {
        Open,
        InProgress,
        Ended
    }

    public int id;
    public int turnId;
    public int player1Id;
    /// <summary>
    /// player2Id and winnerId default to -1, both here and when their keys are missing from the
    /// JSON.
    /// </summary>
    public int player2Id = -1;
    public string player1Name = string.Empty;
    public string player2Name = string.Empty;
    public bool player1Online;
    public bool player2Online;
    public string player1SteamID = string.Empty;
    public string player2SteamID = string.Empty;
    public Status status;
    public string password;
    public DateTime lastEdited;
    public int winnerId = -1;

    public MultiplayerGameInfo()
    {
    }

    public MultiplayerGameInfo(JSONWrapper json)
    {
        id = json.GetInt("id");
        turnId = json.GetInt("turnId");
        player1Id = json.GetInt("player1Id");
        player2Id = json.GetInt("player2Id", -1);
        player1Name = json.GetString("player1Name", string.Empty);
        player2Name = json.GetString("player2Name", string.Empty);
        player1Online = json.GetBool("player1Online");
        player2Online = json.GetBool("player2Online");
        // ExistingGameRow reads Length on these, so they are never null.
        player1SteamID = json.GetString("player1SteamID", string.Empty) ?? string.Empty;
        player2SteamID = json.GetString("player2SteamID", string.Empty) ?? string.Empty;
        // Status is read by name, case-sensitively, so "InProgress" matches but "inprogress" falls
        // back to Open.
        status = json.GetEnum("status", Status.Open);
        password = json.GetString("password", null);
        winnerId = json.GetInt("winnerId", -1);

        DateTime edited;
        // Only the exact year-month-day hours:minutes:seconds pattern is accepted, with no offset
        // or fraction. Anything else, including a missing key, falls back to the current time on
        // the server's clock, UTC plus one hour.
        if (DateTime.TryParseExact(json.GetString("lastEdited", string.Empty), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out edited))
            lastEdited = edited;
        else
            lastEdited = DateTime.UtcNow.AddHours(1);
    }

    public string GetOpponentName()
    {
        return player1Id == DoomstarUser.me.id ? player2Name : player1Name;
    }
}
