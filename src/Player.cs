/*
 * Holds one side of a match and moves it to and from JSON, writing the same keys that
 * PopulateFromJSON reads back. GetOpponent depends on a running Game.instance. A player with a
 * platform id and no ai gets its avatar from DoomstarUser; every other player gets one shared
 * blank 64 by 64 texture, made on the first request.
 */
using UnityEngine;

/// <summary>
/// One of the two sides. id is PlayerId.PLAYER_ONE or PLAYER_TWO; userId is the online account,
/// and ai is set for the computer opponent.
/// </summary>
public class Player : IJSONEntity, IJSONEncodable
{
    public static Player me;

    static Texture2D placeholderAvatar;

    public int id;
    public string name;
    public int userId = -1;
    public string steamId = string.Empty;
    public AI ai;
    public BoardEntity lastAffectedBoardEntity;
    /// <summary>
    /// This player's turns in a row without attacking a ship; see Game.GetPlayersTurnsLeftUntilAutoDefeat.
    /// </summary>
    public int passiveTurns;

    public Player()
    {
    }

    public Player(int id, string name)
    {
        this.id = id;
        this.name = name;
    }

    public Player GetOpponent()
    {
        // Ids double as indexes into players, so id 0 yields players[1] and any other id yields
        // players[0].
        return Game.instance.players[id == PlayerId.PLAYER_ONE ? PlayerId.PLAYER_TWO : PlayerId.PLAYER_ONE];
    }

    public bool IsSteamUser()
    {
        // A computer opponent never counts as a platform user, even when it carries a steamId.
        return ai == null && !string.IsNullOrEmpty(steamId);
    }

    public Texture2D GetAvatarTexture()
    {
        if (IsSteamUser())
            return DoomstarUser.GetAvatarTexture(DoomstarUser.AvatarSize.MEDIUM, true, steamId);
        if (placeholderAvatar == null)
            placeholderAvatar = new Texture2D(64, 64);
        return placeholderAvatar;
    }

    public void PopulateFromJSON(JSONWrapper json)
    {
        id = json.GetInt("id");
        name = json.GetString("name", string.Empty);
        userId = json.GetInt("userId", -1);
        steamId = json.GetString("steamId", string.Empty);
        passiveTurns = json.GetInt("passiveTurns");
        JSONWrapper aiJson = json.GetJson("ai");
        // Without an "ai" object the field keeps its current value, which is null on a new Player.
        if (aiJson != null)
        {
            ai = new AI();
            ai.PopulateFromJSON(aiJson);
        }
    }

    public string ConvertToJSON()
    {
        JSONWrapper data = new JSONWrapper();
        data.Put("id", id);
        data.Put("name", name);
        data.Put("userId", userId);
        data.Put("steamId", steamId);
        data.Put("passiveTurns", passiveTurns);
        data.Put("ai", ai);
        return data.ConvertToJSON();
    }
}
