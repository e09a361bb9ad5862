/*
 * Runs the client's network code against a GameServer hosted in the same process. Each test
 * instance starts that server once, resets the engine loop and builds the start scene. Requests
 * are awaited by stepping EngineLoop.Frame until their callback fires or ten seconds pass.
 * Multiplayer tests play both sides from one process: they switch DoomstarUser.me.id and reload
 * the game from the server's copy for each side.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using BestHTTP;
using UnityEngine;
using Xunit;

/// <summary>
/// One in-process server for the whole test run. Its address is put in GAME_SERVER_URL when the
/// test assembly loads, before anything can touch ServerManager's static baseURL.
/// </summary>
internal static class OnlineTestServer
{
    public static int port;
    static GameServer server;

    [ModuleInitializer]
    internal static void PickAddress()
    {
        // Port 0 makes the operating system choose a free loopback port. The probe then releases
        // it so the server can bind it later.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port + "/api/");
    }

    public static void EnsureStarted()
    {
        // The lock ensures only one server is created, even if test constructors run concurrently.
        // It then stays up for the rest of the run.
        lock (typeof(OnlineTestServer))
        {
            if (server == null)
            {
                server = new GameServer();
                server.Start(port);
            }
        }
    }
}

[Collection("engine")]
public class OnlineTests : IDisposable
{
    public OnlineTests()
    {
        // xUnit calls this before every test, so each test starts from a reset engine loop and a
        // freshly built start scene.
        OnlineTestServer.EnsureStarted();
        EngineLoop.Reset();
        Start.Scene.Build();
    }

    public void Dispose()
    {
        // Resetting again after the test stops its objects and pending frames leaking into the
        // next one.
        EngineLoop.Reset();
    }

    /// <summary>
    /// Each pass advances the engine by dt seconds and sleeps briefly so server threads can answer.
    /// The final assertion reports a timeout when done is still false after ten seconds.
    /// </summary>
    static void Pump(Func<bool> done, float dt = 0.05f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 10)
        {
            EngineLoop.Frame(dt);
            Thread.Sleep(2);
        }
        Assert.True(done(), "timed out waiting for the server");
    }

    /// <summary>Runs one request to its callback; requests that were not sent yet are sent here.</summary>
    static ServerResponse Call(Func<Action<ServerResponse>, HTTPRequest> start)
    {
        ServerResponse result = null;
        // The callback only stores the response, and the pump below waits for it to be set.
        HTTPRequest request = start(response => result = response);
        if (request.State == HTTPRequestStates.Initial)
            request.Send();
        Pump(() => result != null);
        return result;
    }

    static string NewEmail()
    {
        // Ten hex characters of a fresh GUID make every registration unique, so repeated runs
        // never clash on an existing email.
        return Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.test";
    }

    static int NewUser(string name)
    {
        // This registers through ServerManager, not DoomstarUser, and only returns the new user's
        // id.
        ServerResponse response = Call(cb => ServerManager.Register(NewEmail(), name, "pw", cb));
        Assert.True(response.isSuccess, response.message);
        return response.json.GetJson("user").GetInt("id");
    }

    static MultiplayerGameInfo Match(ServerResponse response, string key = "match")
    {
        // A failure shows the server's message in the assertion output.
        Assert.True(response.isSuccess, response.message);
        return new MultiplayerGameInfo(response.json.GetJson(key));
    }

    [Fact]
    public void RegisterLogInAndRefuseWrongPassword()
    {
        string email = NewEmail();
        Assert.True(Call(cb => DoomstarUser.Register(email, "Ann", "secret", cb)).isSuccess);
        Assert.True(DoomstarUser.me.IsLoggedIn());
        int annId = DoomstarUser.me.id;
        Assert.Equal("Ann", DoomstarUser.me.name);
        // Registering a second time with the same email is refused.
        Assert.False(Call(cb => DoomstarUser.Register(email, "Other", "x", cb)).isSuccess);

        Assert.True(Call(cb => DoomstarUser.Login(email, "secret", cb)).isSuccess);
        // The login request's URI must not contain the password.
        Assert.DoesNotContain("secret", ServerManager.Login(email, "secret").Uri.ToString());
        Assert.Equal(annId, DoomstarUser.me.id);

        ServerResponse wrong = Call(cb => DoomstarUser.Login(email, "nope", cb));
        Assert.False(wrong.isSuccess);
        // A wrong password fails with this exact message.
        Assert.Equal("Invalid email or password", wrong.message);

        // The platform account logs in by its id and is the same user the next time.
        Assert.True(Call(cb => DoomstarUser.LoginSteam(cb)).isSuccess);
        int platformUserId = DoomstarUser.me.id;
        // The platform account is a user separate from the email account.
        Assert.NotEqual(annId, platformUserId);
        Assert.Equal(PlatformAccount.GetUserId().ToString(), DoomstarUser.me.steamId);
        Assert.True(Call(cb => DoomstarUser.LoginSteam(cb)).isSuccess);
        Assert.Equal(platformUserId, DoomstarUser.me.id);
    }

    static JSONWrapper Fetch(int matchId)
    {
        // The response's "data" object holds the match fields read by the tests, such as turnId,
        // status and winnerId, plus a "data" string with the saved game.
        return Call(cb => ServerManager.LoadGame(matchId, cb)).json.GetJson("data");
    }

    /// <summary>Enters the match as the given account, the way MatchAlert's Go enters it.</summary>
    static Game LoadMatch(int userId, JSONWrapper match)
    {
        // Setting the id decides which side Player.me becomes when the match loads.
        DoomstarUser.me.id = userId;
        SceneManager.instance.LoadGame(match);
        return Game.instance;
    }

    static void WaitFor(int matchId, Func<JSONWrapper, bool> isDone)
    {
        Pump(() => isDone(Fetch(matchId)));
    }

    /// <summary>Places my fleet at random and starts; the game is the one entered again from the server.</summary>
    static Game Place(Game game)
    {
        game.board.RandomlyPlaceBoardEntities(Player.me);
        game.CompletePlacement();
        // Completing placement re-enters the game, replacing Game.instance, so the pump watches
        // the static instance rather than the passed game.
        Pump(() => Game.instance.state != Game.State.PLACEMENT);
        return Game.instance;
    }

    /// <summary>The guest joins and places first, then the host places on a copy entered before that.</summary>
    static Game StartMatch(int host, int guest, int matchId)
    {
        JSONWrapper hostsCopy = Fetch(matchId);
        Match(Call(cb => ServerManager.JoinGame(guest, matchId, cb)));
        Game game = LoadMatch(guest, Fetch(matchId));
        // The joining user plays as player two and sees the host as the opponent.
        Assert.Same(game.players[PlayerId.PLAYER_TWO], Player.me);
        Assert.Equal("Host", Player.me.GetOpponent().name);
        // Placing first leaves the guest waiting, with the waiting panel shown.
        Assert.Equal(Game.State.WAITING_FOR_OPPONENT_TO_JOIN, Place(game).state);
        Assert.True(GameUIManager.instance.gameWaitingForOpponentToJoinUI.activeSelf);
        // The stored game string becomes non-empty once the guest's placement reaches the server.
        // Only then does the host place.
        WaitFor(matchId, m => m.GetString("data") != string.Empty);
        return Place(LoadMatch(host, hostsCopy));
    }

    [Fact]
    public void BothSidesPlaceAndTakeTurnsThroughTheServer()
    {
        // A fixed seed makes the random placements the same on every run.
        UnityEngine.Random.InitState(1);
        int host = NewUser("Host");
        int guest = NewUser("Guest");
        MultiplayerGameInfo created = Match(Call(cb => ServerManager.CreateGame(host, cb)));
        // A host cannot join their own match.
        Assert.False(Call(cb => ServerManager.JoinGame(host, created.id, cb)).isSuccess);

        Game game = StartMatch(host, guest, created.id);
        Assert.Equal(Game.State.IN_PROGRESS, game.state);
        Assert.Empty(game.board.GetUnplacedSelectionEntities(Player.me.GetOpponent()));
        // Waits until the server gives the turn to the host and the stored game shows it in
        // progress.
        WaitFor(created.id, m => m.GetInt("turnId") == host && m.GetString("data").Contains("IN_PROGRESS"));

        game = LoadMatch(host, Fetch(created.id));
        Assert.True(game.IsMyTurn());
        // A plain mover is chosen, neither fighter nor searcher, so a single sub-move ends the
        // turn without a prompt.
        TurnAction action = game.GetValidBoardEntitiesToAct(Player.me).Find(a => a.type == TurnAction.Type.MOVE && !a.boardEntity.IsFighter() && a.boardEntity.type != BoardEntity.Type.SEARCHER);
        BoardPosition end = action.boardEntity.GetPossibleActionMoves()[0].endPosition;
        game.AddTurnActionMove(action.boardEntity, action.boardEntity.GetPossibleActionMoves()[0]);
        game.SubmitTurnAction();
        WaitFor(created.id, m => m.GetInt("turnId") == guest);

        game = LoadMatch(guest, Fetch(created.id));
        Assert.True(game.IsMyTurn());
        // Reloaded as the guest, the moved entity has the same uid and the same end tile.
        Assert.True(game.board.GetEntityByUId(action.boardEntity.uid).position == end);

        MultiplayerGameInfo hidden = Match(Call(cb => ServerManager.CreatePrivateGame(host, cb)));
        // A private match does not appear in the open list, yet its password is enough to join it.
        Assert.DoesNotContain(Call(cb => ServerManager.FetchAllOpenGames(cb)).json.GetJsonList("matches"), m => m.GetInt("id") == hidden.id);
        Assert.Equal(hidden.id, Match(Call(cb => ServerManager.JoinPrivateGame(guest, hidden.password, cb))).id);
    }

    [Fact]
    public void ADrawEndsTheMatchOnTheServerWithNoWinner()
    {
        int host = NewUser("Host");
        int matchId = Match(Call(cb => ServerManager.CreateGame(host, cb))).id;
        Game game = StartMatch(host, NewUser("Guest"), matchId);
        BoardEntity mine = game.board.GetBoardEntitiesByPlayer(Player.me).Find(e => e.IsCommandShip());
        // The two command ships are set on adjacent tiles, (0,4) and (0,3), so one step attacks.
        // Their equal power destroys both.
        mine.SetPosition(new BoardPosition(0, 4));
        game.board.GetBoardEntitiesByPlayer(Player.me.GetOpponent()).Find(e => e.IsCommandShip()).SetPosition(new BoardPosition(0, 3));
        game.AddTurnActionMove(mine, mine.GetPossibleActionMoves().Find(m => m.endPosition == new BoardPosition(0, 3)));
        game.SubmitTurnAction();

        Assert.Equal(Game.FinishState.DRAWN, game.finishState);
        // The drawn-game title names the opponent.
        Assert.Equal("You and Guest destroyed each other!", GameUIManager.instance.finishedMultiplayerInfo.titleLbl.text);
        // The server ends the match with winner -1, matching the local draw.
        WaitFor(matchId, m => m.GetString("status") == "Ended" && m.GetInt("winnerId") == -1);
    }

    [Fact]
    public void PollingReportsMatchThatBecameMyTurn()
    {
        int host = NewUser("Alice");
        // Registering through DoomstarUser logs this user in and starts the background poll used
        // below.
        Assert.True(Call(cb => DoomstarUser.Register(NewEmail(), "Bob", "pw", cb)).isSuccess);
        DoomstarUser me = DoomstarUser.me;
        MultiplayerGameInfo match = Match(Call(cb => ServerManager.CreateGame(host, cb)));
        Match(Call(cb => ServerManager.JoinGame(me.id, match.id, cb)));

        List<MultiplayerGameInfo> all = null;
        List<MultiplayerGameInfo> myTurn = null;
        Action<List<MultiplayerGameInfo>, List<MultiplayerGameInfo>> handler = (allGames, myTurnGames) =>
        {
            all = allGames;
            myTurn = myTurnGames;
        };
        me.onMultiplayerMatchesUpdated += handler;
        try
        {
            me.RefreshAllGames(false);
            // The first refresh lists the joined match. The host is reported online, and the turn
            // is not yet mine.
            Pump(() => all != null && all.Count > 0);
            MultiplayerGameInfo listed = Assert.Single(all);
            Assert.Equal("Alice", listed.GetOpponentName());
            Assert.True(listed.player1Online);
            Assert.Empty(myTurn);

            // Alice moves; Login started the poll, which picks the change up by itself.
            Assert.True(Call(cb => ServerManager.SubmitGameMove(match.id, "{}", me.id, -2, cb)).isSuccess);
            // A poll already in flight may still answer with the match before the move.
            Pump(() => myTurn.Count > 0, 1f);
            // The match moves into the my-turn list, and the cached game now has my id as turnId.
            Assert.Equal(match.id, Assert.Single(myTurn).id);
            Assert.Equal(me.id, me.games.Single().turnId);
        }
        finally
        {
            // DoomstarUser.me outlives this test, so the handler is removed even when an assertion
            // fails.
            me.onMultiplayerMatchesUpdated -= handler;
        }
    }
}
