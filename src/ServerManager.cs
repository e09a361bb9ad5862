/*
 * Builds and routes HTTP calls to a turn-based game backend and polls it on a timer. Static
 * builders each create a BestHTTP request for one endpoint, with the shared game id in the path or
 * fields, and return it unsent, so the caller must send it. Every builder's callback goes through
 * OnReturnRequest, which turns the raw reply into a ServerResponse for the caller. The single live
 * component, reached through the static instance, owns the polling coroutine that refreshes the
 * logged-in user's games at the current interval.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;

public class ServerManager : MonoBehaviour
{
    /// <summary>
    /// In seconds; Awake sets this as the starting interval.
    /// </summary>
    private const float DEFAULT_POLL_INTERVAL = 15f;
    /// <summary>
    /// In seconds; the lowest interval SetPollInterval will accept.
    /// </summary>
    private const float MINIMUM_POLL_INTERVAL = 5f;

    /// <summary>
    /// Set in Awake, so the last component to wake is the one returned.
    /// </summary>
    public static ServerManager instance { get; private set; }

    // Routes
    private static string baseURL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://game-backend.example/api/";
    /// <summary>
    /// Sent with every match route and with submissions, so all calls from this class hit one
    /// game's data.
    /// </summary>
    private static int gameId = 2;

    /// <summary>
    /// Handle to the running CoPoll, kept so a restart can stop the old loop before starting a new
    /// one.
    /// </summary>
    private Coroutine pollCo;
    /// <summary>
    /// Guards StartPolling against starting a second loop.
    /// </summary>
    private bool isPolling = false;
    private float pollInterval = MINIMUM_POLL_INTERVAL;

    private void Awake()
    {
        instance = this;

        // Replaces the field initializer, so a fresh component polls every 15 seconds once
        // StartPolling is called; Awake itself does not start polling.
        pollInterval = DEFAULT_POLL_INTERVAL;
    }

    // polling interval that the client calls
    public void SetPollInterval(float intervalMilliseconds)
    {
        // The argument is in milliseconds and is stored in seconds, for example 20000 gives 20.
        pollInterval = intervalMilliseconds / 1000.0f;

        if (pollInterval < MINIMUM_POLL_INTERVAL)
        {
            pollInterval = MINIMUM_POLL_INTERVAL;
        }

        // CoPoll reads its delay only once, when it starts, so the running loop must be restarted;
        // clearing the flag lets StartPolling stop it and start one with the new interval.
        isPolling = false;

        StartPolling();
    }

    public void StartPolling()
    {
        if (isPolling)
            return;

        isPolling = true;

        // A stale loop can still be running after SetPollInterval cleared the flag, and stopping
        // it keeps two loops from refreshing at once.
        if (pollCo != null)
        {
            StopCoroutine(pollCo);
        }

        // The interval is passed by value, so later changes reach the loop only through another
        // restart.
        pollCo = StartCoroutine(CoPoll(pollInterval));
    }

    /// <summary>
    /// Runs until stopped, waiting first, so the first refresh comes one full delay after the
    /// start.
    /// </summary>
    IEnumerator CoPoll(float delay)
    {
        while (true)
        {
            yield return new WaitForSeconds(delay);

            // Ticks while logged out do nothing, but the loop keeps running and resumes refreshing
            // after login.
            if (DoomstarUser.me.IsLoggedIn())
                DoomstarUser.me.RefreshAllGames(true);
        }
    }

    public static HTTPRequest Register(string email, string username, string password, Action<ServerResponse> responseFunc = null)
    {
        // Like every builder here, the request is only built; nothing is sent until the caller
        // sends it.
        var request = new HTTPRequest(new Uri(baseURL + "register"), HTTPMethods.Post, (retRequest, retResponse) =>
        {
            OnReturnRequest(retRequest, retResponse, responseFunc);
        });

        request.AddField("Username", username);
        request.AddField("Email", email);
        request.AddField("Password", password);

        return request;
    }

    public static HTTPRequest Login(string email, string password, Action<ServerResponse> responseFunc = null)
    {
        var request = new HTTPRequest(new Uri(baseURL + "login"),
                                  HTTPMethods.Post,
                                 (retRequest, retResponse) =>
                                    {
                                        OnReturnRequest(retRequest, retResponse, responseFunc);
                                    });
        // Null arguments are sent as empty fields rather than left out.
        request.AddField("email", email ?? string.Empty);
        request.AddField("password", password ?? string.Empty);
        return request;
    }

    public static HTTPRequest LoginSteam(string steamId, string steamUsername, Action<ServerResponse> responseFunc = null)
    {
        var request = new HTTPRequest(new Uri(baseURL + "login_steamId"), HTTPMethods.Post, (retRequest, retResponse) =>
        {
            OnReturnRequest(retRequest, retResponse, responseFunc);
        });

        request.AddField("SteamID", steamId);
        request.AddField("Username", steamUsername);

        return request;
    }

    /// <summary>
    /// Sends the Steam login as a GET with escaped query values through WWW instead of BestHTTP; it
    /// only logs the outcome and gives no result to a caller, and it must run as a coroutine.
    /// </summary>
    public static IEnumerator SimpleLoginSteam(string steamId, string steamUsername)
    {
        string url = baseURL + "login_steamId?SteamID=" + Uri.EscapeDataString(steamId ?? string.Empty) + "&Username=" + Uri.EscapeDataString(steamUsername ?? string.Empty);
        Debug.Log(url);
        var www = new WWW(url);
        yield return www;

        // WWW leaves error null on success, so a null error means the body in text is the reply.
        if(www.error == null)
        {
            Debug.Log("SimpleLoginSteam - SUCCESS:" + www.text);
        }
        else
        {
            Debug.Log("SimpleLoginSteam - ERROR:" + www.error);
        }
    }

    public static HTTPRequest FetchAllOpenGames(Action<ServerResponse> responseFunc)
    {
        string urlPath = baseURL + "list_open/" + gameId;

        var request = new HTTPRequest(new Uri(urlPath), HTTPMethods.Get, (retRequest, retResponse) =>
        {
            OnReturnRequest(retRequest, retResponse, responseFunc);
        });

        return request;
    }

    public static HTTPRequest FetchAllUserGames(int userId, Action<ServerResponse> responseFunc)
    {
        // The user id goes in the query string while the game id is a path segment.
        string urlPath = baseURL + "list_my_active/" + gameId + "?user_id=" +  userId;

        var request = new HTTPRequest(new Uri(urlPath), HTTPMethods.Get, (retRequest, retResponse) =>
        {
            OnReturnRequest(retRequest, retResponse, responseFunc);
        });

        return request;
    }

    public static HTTPRequest CreateGame(int userId, Action<ServerResponse> responseFunc)
    {
        string urlPath = baseURL + "create_match/" + gameId + "?user_id=" + userId;

        var request = new HTTPRequest(new Uri(urlPath), HTTPMethods.Get, (retRequest, retResponse) =>
        {
            OnReturnRequest(retRequest, retResponse, responseFunc);
        });

        return request;
    }

    public static HTTPRequest CreatePrivateGame(int userId, Action<ServerResponse> responseFunc)
    {
        string urlPath = baseURL + "create_match_private/" + gameId + "?user_id=" + userId;
        Debug.Log(urlPath);

        var request = new HTTPRequest(new Uri(urlPath), HTTPMethods.Get, (retRequest, retResponse) =>
        {
            OnReturnRequest(retRequest, retResponse, responseFunc);
        });

        return request;
    }

    public static HTTPRequest JoinPrivateGame(int userId, string password, Action<ServerResponse> responseFunc)
    {
        // A null password is sent as empty, and escaping keeps characters such as & or = from
        // breaking the query.
        var request = new HTTPRequest(new Uri(baseURL + "join_match/" + gameId + "/?password=" + Uri.EscapeDataString(password ?? string.Empty) + "&user_id=" + userId),
                                  HTTPMethods.Get,
                                 (retRequest, retResponse) =>
                                    {
                                        OnReturnRequest(retRequest, retResponse, responseFunc);
                                    });
        return request;
    }

    public static HTTPRequest JoinGame(int userId, int matchId, Action<ServerResponse> responseFunc)
    {
        var request = new HTTPRequest(new Uri(baseURL + "join_match/" + gameId + "/?match_id=" + matchId + "&user_id=" + userId),
                                  HTTPMethods.Get,
                                 (retRequest, retResponse) =>
                                    {
                                        OnReturnRequest(retRequest, retResponse, responseFunc);
                                    });
        return request;
    }

    public static HTTPRequest LoadGame(int matchId, Action<ServerResponse> responseFunc)
    {
        // Needs no user id, only the game id and match id as path segments.
        var request = new HTTPRequest(new Uri(baseURL + "get/" + gameId + "/" + matchId),
                                  HTTPMethods.Get,
                                 (retRequest, retResponse) =>
                                    {
                                        OnReturnRequest(retRequest, retResponse, responseFunc);
                                    });
        return request;
    }

    public static HTTPRequest SubmitGameMove(int matchId, string matchJson, int nextPlayerTurnId, int winnerId, Action<ServerResponse> responseFunc)
    {
        Debug.Log("SubmitGameMove---matchId:" + matchId + ", nextPlayerTurnId:" + nextPlayerTurnId);

        var request = new HTTPRequest(new Uri(baseURL + "submit"), HTTPMethods.Post, (retRequest, retResponse) =>
        {
            OnReturnRequest(retRequest, retResponse, responseFunc);
        });

        request.AddField("GameID", gameId.ToString());
        request.AddField("MatchID", matchId.ToString());
        request.AddField("Data", matchJson);
        request.AddField("NextTurn", nextPlayerTurnId.ToString());
        Debug.Log("----winnerId:" + winnerId);
        // Any id of -1 or above is sent; -2 or lower leaves the WinnerID field out, for example -1
        // is sent and -2 is not.
        if (winnerId > -2)
            request.AddField("WinnerID", winnerId.ToString());

        return request;
    }

    /// <summary>
    /// Calls responseFunc at most once per reply, and only a successful reply carries the parsed
    /// json; every failure carries just a message.
    /// </summary>
    protected static void OnReturnRequest(HTTPRequest retRequest, HTTPResponse retResponse, Action<ServerResponse> responseFunc)
    {
        // BestHTTP can give no response, for example when the connection fails, which is reported
        // as a generic server error.
        if (retResponse == null)
        {
            if (responseFunc != null) responseFunc(new ServerResponse() { isSuccess = false, message = "Server error" });
            return;
        }

        // Only status 200 is parsed; any other code, such as 404, becomes the message "HTTP error
        // 404".
        if (retResponse.StatusCode == 200)
        {
            var jsonString = retResponse.DataAsText;
            var jsonObject = new JSONWrapper(jsonString);

            // A body with no success flag counts as a failure.
            bool isSuccess = jsonObject.GetBool("success", false);

            if(isSuccess)
            {
                if (responseFunc != null)
                    responseFunc(new ServerResponse() { isSuccess = true, message = string.Empty, json = jsonObject });
            }
            else
            {
                // The server's own message is passed on, or "Unknown Error" when it gives none.
                if (responseFunc != null)
                    responseFunc(new ServerResponse() { isSuccess = false, message = jsonObject.GetString("message", "Unknown Error") });
            }
        }
        else
        {
            if (responseFunc != null) responseFunc(new ServerResponse() { isSuccess = false, message = "HTTP error " + retResponse.StatusCode });
        }
    }
}
