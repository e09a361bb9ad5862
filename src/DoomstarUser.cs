using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

/// <summary>
/// The online account of the person playing. me always exists; it is logged in once a login or
/// registration succeeds, which also starts ServerManager's polling. RefreshAllGames keeps games
/// and tells listeners which matches have just become my turn.
/// </summary>
public class DoomstarUser
{
    public enum AvatarSize
    {
        SMALL,
        MEDIUM,
        LARGE
    }

    public static DoomstarUser me = new DoomstarUser();

    /// <summary>
    /// Raised a frame after GetAvatarTexture missed the cache, with the texture it then cached.
    /// </summary>
    public static event Action<AvatarSize, ulong, Texture2D> onAvatarLoaded;

    static readonly Dictionary<string, Texture2D> avatarCache = new Dictionary<string, Texture2D>();

    public int id = -1;
    public string name = string.Empty;
    public string steamId = string.Empty;
    public List<MultiplayerGameInfo> games = new List<MultiplayerGameInfo>();

    /// <summary>
    /// All my matches, then those whose turn became mine since the previous refresh.
    /// </summary>
    public event Action<List<MultiplayerGameInfo>, List<MultiplayerGameInfo>> onMultiplayerMatchesUpdated;

    bool hasRefreshed = false;

    public bool IsLoggedIn()
    {
        return id > 0;
    }

    public static HTTPRequest Login(string email, string password, Action<ServerResponse> responseFunc = null)
    {
        return ServerManager.Login(email, password, response => OnLogin(response, responseFunc)).Send();
    }

    /// <summary>
    /// SimpleLoginSteam reports the platform account to the server through a plain web request
    /// that only logs its answer; the login itself gives the account's data.
    /// </summary>
    public static HTTPRequest LoginSteam(Action<ServerResponse> responseFunc = null)
    {
        ServerManager.instance.StartCoroutine(ServerManager.SimpleLoginSteam(PlatformAccount.GetUserId().ToString(), PlatformAccount.GetUserName()));
        return ServerManager.LoginSteam(PlatformAccount.GetUserId().ToString(), PlatformAccount.GetUserName(), response => OnLogin(response, responseFunc)).Send();
    }

    public static HTTPRequest Register(string email, string username, string password, Action<ServerResponse> responseFunc = null)
    {
        return ServerManager.Register(email, username, password, response => OnLogin(response, responseFunc)).Send();
    }

    /// <summary>
    /// Fills me in place rather than replacing it, so handlers added to me stay attached.
    /// </summary>
    static void OnLogin(ServerResponse response, Action<ServerResponse> responseFunc)
    {
        JSONWrapper user = response.isSuccess ? response.json.GetJson("user") : null;
        if (user != null)
        {
            me.id = user.GetInt("id", -1);
            me.name = user.GetString("username", string.Empty);
            me.steamId = user.GetString("steamId", string.Empty) ?? string.Empty;
            me.games = new List<MultiplayerGameInfo>();
            me.hasRefreshed = false;

            if (ServerManager.instance != null)
                ServerManager.instance.StartPolling();
        }

        if (responseFunc != null)
            responseFunc(response);
    }

    public void RefreshAllGames(bool showAlerts)
    {
        if (!IsLoggedIn())
            return;

        int userId = id;
        ServerManager.FetchAllUserGames(userId, response =>
        {
            // An answer for an account that is no longer logged in is dropped.
            if (response.isSuccess && userId == id)
                OnGamesFetched(response.json.GetJsonList("matches"), showAlerts);
        }).Send();
    }

    void OnGamesFetched(List<JSONWrapper> matches, bool showAlerts)
    {
        List<MultiplayerGameInfo> allGames = new List<MultiplayerGameInfo>();
        List<MultiplayerGameInfo> myTurnGames = new List<MultiplayerGameInfo>();

        foreach (JSONWrapper json in matches)
        {
            MultiplayerGameInfo info = new MultiplayerGameInfo(json);
            allGames.Add(info);

            // The first refresh only learns the matches; nothing has "become" mine yet.
            MultiplayerGameInfo before = games.Find(g => g.id == info.id);
            bool wasMine = before != null ? before.turnId == id : !hasRefreshed;
            if (!wasMine && info.turnId == id && info.status == MultiplayerGameInfo.Status.InProgress)
                myTurnGames.Add(info);
        }

        games = allGames;
        hasRefreshed = true;

        if (showAlerts)
        {
            if (myTurnGames.Count > 0 && OverlayUIManager.instance != null && OverlayUIManager.instance.matchAlert != null)
            {
                // MatchAlert.Init does not show itself, and hides itself again after a while.
                OverlayUIManager.instance.matchAlert.gameObject.SetActive(true);
                OverlayUIManager.instance.matchAlert.Init(myTurnGames[0]);
            }
        }

        if (onMultiplayerMatchesUpdated != null)
            onMultiplayerMatchesUpdated(allGames, myTurnGames);
    }

    /// <summary>
    /// Gives the cached avatar, or null; on a miss a blank placeholder is cached and announced
    /// through onAvatarLoaded on the next frame. Only platform ids have avatars.
    /// </summary>
    public static Texture2D GetAvatarTexture(AvatarSize size, bool isSteamId, string steamId)
    {
        ulong platformId;
        if (!isSteamId || !ulong.TryParse(steamId, out platformId))
            return null;

        string key = size + ":" + platformId;
        Texture2D texture;
        if (avatarCache.TryGetValue(key, out texture))
            return texture;

        EngineLoop.Post(() =>
        {
            Texture2D loaded;
            if (!avatarCache.TryGetValue(key, out loaded))
            {
                loaded = PlatformAccount.CreateBlankAvatar(size == AvatarSize.SMALL ? 32 : size == AvatarSize.MEDIUM ? 64 : 184);
                avatarCache[key] = loaded;
            }
            if (onAvatarLoaded != null)
                onAvatarLoaded(size, platformId, loaded);
        });
        return null;
    }
}
