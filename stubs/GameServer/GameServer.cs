// Stands in for the game's online server: an in-memory HTTP service on 127.0.0.1 answering the
// routes the client's ServerManager calls. Every answer is HTTP 200 with a JSON body
// {"success":true,...} or {"success":false,"message":"..."}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

public class GameServer
{
    private const double ONLINE_SECONDS = 60;
    private const string PASSWORD_CHARS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    private class User
    {
        public int id;
        public string username;
        public string email;
        public string password;
        public string steamId = "";
        public DateTime lastSeen = DateTime.MinValue;
    }

    private class Match
    {
        public int id;
        public int turnId;
        public int player1Id;
        public int player2Id = -1;
        public string status = "Open";
        public string password;
        public string lastEdited;
        public int winnerId = -1;
        public string data = "";
    }

    private static readonly JsonSerializerOptions JSON_OPTIONS = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private readonly object sync = new object();
    private readonly List<User> users = new List<User>();
    private readonly List<Match> matches = new List<Match>();
    private readonly Random random = new Random();
    private HttpListener listener;

    public void Start(int port)
    {
        listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(Listen);
    }

    public void Stop()
    {
        if (listener != null)
        {
            listener.Close();
            listener = null;
        }
    }

    private async Task Listen()
    {
        HttpListener current = listener;
        while (current != null && current.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await current.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        string body;
        try
        {
            NameValueCollection form = new NameValueCollection();
            if (context.Request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
            }
            lock (sync)
            {
                body = Handle(context.Request.Url.AbsolutePath, context.Request.QueryString, form);
            }
        }
        catch (Exception e)
        {
            body = Fail("Server error: " + e.Message);
        }

        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = 200;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private string Handle(string path, NameValueCollection query, NameValueCollection form)
    {
        string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2 || parts[0] != "api")
        {
            return Fail("Unknown route");
        }
        Func<string, string> arg = name => form[name] ?? query[name];

        User caller = FindUser(arg("user_id"));
        if (caller != null)
        {
            caller.lastSeen = DateTime.UtcNow;
        }

        switch (parts[1])
        {
            case "register":
                return Register(arg("Username"), arg("Email"), arg("Password"));
            case "login":
                return Login(arg("email"), arg("password"));
            case "login_steamId":
                return LoginPlatform(arg("SteamID"), arg("Username"));
            case "list_open":
                return List(m => m.status == "Open" && m.password == null);
            case "list_my_active":
                if (caller == null)
                {
                    return Fail("Unknown user");
                }
                return List(m => m.player1Id == caller.id || m.player2Id == caller.id);
            case "create_match":
            case "create_match_private":
                return Create(caller, parts[1] == "create_match_private");
            case "join_match":
                return Join(caller, arg("match_id"), arg("password"));
            case "get":
                Match match = parts.Length > 3 ? FindMatch(parts[3]) : null;
                return match == null ? Fail("Match not found") : Ok("data", MatchJson(match));
            case "submit":
                return Submit(arg("MatchID"), arg("Data"), arg("NextTurn"), arg("WinnerID"));
        }
        return Fail("Unknown route");
    }

    private string Register(string username, string email, string password)
    {
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            return Fail("Username, email and password are required");
        }
        if (users.Any(u => u.email == email))
        {
            return Fail("Email already registered");
        }
        return Ok("user", UserJson(AddUser(username, email, password, "")));
    }

    private string Login(string email, string password)
    {
        User user = users.FirstOrDefault(u => u.email != null && u.email == email && u.password == password);
        if (user == null)
        {
            return Fail("Invalid email or password");
        }
        user.lastSeen = DateTime.UtcNow;
        return Ok("user", UserJson(user));
    }

    private string LoginPlatform(string platformId, string username)
    {
        if (string.IsNullOrEmpty(platformId))
        {
            return Fail("SteamID is required");
        }
        User user = users.FirstOrDefault(u => u.steamId == platformId);
        if (user == null)
        {
            user = AddUser(string.IsNullOrEmpty(username) ? "Player" : username, null, null, platformId);
        }
        user.lastSeen = DateTime.UtcNow;
        return Ok("user", UserJson(user));
    }

    private User AddUser(string username, string email, string password, string platformId)
    {
        User user = new User { id = users.Count + 1, username = username, email = email, password = password, steamId = platformId };
        user.lastSeen = DateTime.UtcNow;
        users.Add(user);
        return user;
    }

    private string List(Func<Match, bool> filter)
    {
        return Ok("matches", matches.Where(filter).Select(MatchJson).ToList());
    }

    private string Create(User caller, bool isPrivate)
    {
        if (caller == null)
        {
            return Fail("Unknown user");
        }
        Match match = new Match { id = matches.Count + 1, turnId = caller.id, player1Id = caller.id, lastEdited = Now() };
        if (isPrivate)
        {
            do
            {
                match.password = new string(Enumerable.Range(0, 6).Select(i => PASSWORD_CHARS[random.Next(PASSWORD_CHARS.Length)]).ToArray());
            }
            while (matches.Any(m => m.password == match.password));
        }
        matches.Add(match);
        return Ok("match", MatchJson(match));
    }

    private string Join(User caller, string matchId, string password)
    {
        if (caller == null)
        {
            return Fail("Unknown user");
        }
        Match match = !string.IsNullOrEmpty(password) ? matches.FirstOrDefault(m => m.password == password) : FindMatch(matchId);
        if (match == null)
        {
            return Fail("Match not found");
        }
        if (match.status != "Open")
        {
            return Fail("Match is not open");
        }
        if (match.player1Id == caller.id)
        {
            return Fail("You cannot join your own match");
        }
        match.player2Id = caller.id;
        match.status = "InProgress";
        match.lastEdited = Now();
        return Ok("match", MatchJson(match));
    }

    private string Submit(string matchId, string data, string nextTurn, string winnerId)
    {
        Match match = FindMatch(matchId);
        if (match == null)
        {
            return Fail("Match not found");
        }
        int next;
        if (!int.TryParse(nextTurn, out next))
        {
            return Fail("NextTurn is required");
        }
        match.data = data ?? "";
        match.turnId = next;
        int winner;
        if (int.TryParse(winnerId, out winner))
        {
            match.winnerId = winner;
            match.status = "Ended";
        }
        match.lastEdited = Now();
        return Ok("match", MatchJson(match));
    }

    private User FindUser(string id)
    {
        int value;
        return int.TryParse(id, out value) ? users.FirstOrDefault(u => u.id == value) : null;
    }

    private Match FindMatch(string id)
    {
        int value;
        return int.TryParse(id, out value) ? matches.FirstOrDefault(m => m.id == value) : null;
    }

    private bool IsOnline(User user)
    {
        return user != null && (DateTime.UtcNow - user.lastSeen).TotalSeconds <= ONLINE_SECONDS;
    }

    // The client reads this clock as one hour ahead of UTC.
    private static string Now()
    {
        return DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    private static Dictionary<string, object> UserJson(User user)
    {
        return new Dictionary<string, object> { { "id", user.id }, { "username", user.username }, { "steamId", user.steamId ?? "" } };
    }

    private Dictionary<string, object> MatchJson(Match match)
    {
        User player1 = users.FirstOrDefault(u => u.id == match.player1Id);
        User player2 = users.FirstOrDefault(u => u.id == match.player2Id);
        return new Dictionary<string, object>
        {
            { "id", match.id },
            { "turnId", match.turnId },
            { "player1Id", match.player1Id },
            { "player2Id", match.player2Id },
            { "player1Name", player1 != null ? player1.username : "" },
            { "player2Name", player2 != null ? player2.username : "" },
            { "player1Online", IsOnline(player1) },
            { "player2Online", IsOnline(player2) },
            { "player1SteamID", player1 != null ? player1.steamId ?? "" : "" },
            { "player2SteamID", player2 != null ? player2.steamId ?? "" : "" },
            { "status", match.status },
            { "password", match.password },
            { "lastEdited", match.lastEdited },
            { "winnerId", match.winnerId },
            { "data", match.data },
        };
    }

    private static string Ok(string key, object value)
    {
        return JsonSerializer.Serialize(new Dictionary<string, object> { { "success", true }, { key, value } }, JSON_OPTIONS);
    }

    private static string Fail(string message)
    {
        return JsonSerializer.Serialize(new Dictionary<string, object> { { "success", false }, { "message", message } }, JSON_OPTIONS);
    }
}
