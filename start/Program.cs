// The start program: builds the scene, loads a game and turns lines of standard input into engine
// input, printing what a player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// All state here is static and shared by every command: Main, Start and Execute drive the
    /// engine, and Step, Observe and Settle decide what is printed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Every line the program prints goes through this writer, so replacing it redirects the
        /// whole transcript.
        /// </summary>
        public static TextWriter output = Console.Out;
        /// <summary>
        /// echo makes Execute print each command before its results; online makes Step sleep after
        /// each frame.
        /// </summary>
        public static bool echo, online;

        /// <summary>
        /// The last stripped text printed per label; Observe prints a label only when its text
        /// differs, and drops labels it no longer finds.
        /// </summary>
        static Dictionary<TMP_Text, string> shownTexts = new Dictionary<TMP_Text, string>();
        /// <summary>
        /// The windows open at the previous Observe, compared with the current list to print
        /// openings and closings.
        /// </summary>
        static List<Window> shownWindows = new List<Window>();
        /// <summary>
        /// The last printed board, button list and match rows; emptying one forces the next Settle
        /// or Observe to print it again even if unchanged.
        /// </summary>
        static string lastBoard, lastButtons, lastRows;

        public static int Main(string[] args)
        {
            // With redirected input the commands are not visible in the console, so they are
            // echoed into the output.
            echo = Console.IsInputRedirected;
            output.WriteLine("commands: hover|click tile:x,y|slot:TYPE|ship:uid, down, up, button <name>, buttons, key escape, wait <s>, board, menu, click row:id, quit");
            Start(args);
            string line;
            // Stops at the end of input or when Execute returns false, which only "quit" does.
            while ((line = Console.ReadLine()) != null && Execute(line))
            {
            }
            return 0;
        }

        /// <summary>
        /// Builds the scene and loads a free game against the AI ("ai"), a scenario ("scenario N")
        /// or plays online ("online platform|email:e:pw[:name] list|create|private|join id|joinpw pw").
        /// </summary>
        public static void Start(string[] args)
        {
            // Clearing the watched state makes a second Start print everything afresh.
            shownTexts.Clear();
            shownWindows.Clear();
            lastBoard = lastButtons = lastRows = string.Empty;
            Scene.Build();
            // Chat lines arrive through these events and are printed by Say; Observe skips the
            // chat labels so each line is printed once.
            GameUIManager.instance.player1Panel.chatBox.onLineShown += line => Say(0, line);
            GameUIManager.instance.player2Panel.chatBox.onLineShown += line => Say(1, line);
            if (args.Length >= 2 && args[0] == "online")
            {
                Online(args);
                Settle();
                return;
            }
            // "scenario 3" loads the settings of scenario 3; any other argument, such as "ai",
            // loads the free game settings.
            Game.Settings settings = args.Length >= 2 && args[0] == "scenario" ? Scenario.GetScenarioById(int.Parse(args[1])).gameSettings : Scenario.GetFreeGameSettings();
            JSONWrapper json = new JSONWrapper();
            json.Put("settings", settings);
            SceneManager.instance.LoadGame(json);
            Settle();
        }

        static void Say(int playerId, string line)
        {
            // Before a game exists the speaker is shown as P1 or P2, from the zero-based player
            // id.
            output.WriteLine("chat " + (Game.instance != null ? Game.instance.players[playerId].name : "P" + (playerId + 1)) + ": " + Strip(line));
        }

        /// <summary>
        /// Runs one command line, then lets the game settle; false when the program should end.
        /// </summary>
        public static bool Execute(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with # return at once, without echo or settling.
            if (line.Length == 0 || line.StartsWith("#"))
                return true;
            if (echo)
                output.WriteLine("> " + line);
            // Splits at the first space only, so the argument may hold spaces: "button a b" gives
            // command "button" and argument "a b".
            string[] parts = line.Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "hover":
                    Hover(arg);
                    break;
                case "down":
                    Input.PressMouse(0);
                    Step();
                    break;
                case "up":
                    Input.ReleaseMouse(0);
                    Step();
                    break;
                case "click":
                    // A "row:id" target is a menu row; anything else is hovered, then pressed and
                    // released on separate frames as a real click would be. A failed hover returns
                    // without settling.
                    if (ClickRow(arg))
                        break;
                    if (!Hover(arg))
                        return true;
                    Input.PressMouse(0);
                    Step();
                    Input.ReleaseMouse(0);
                    Step();
                    break;
                case "button":
                    if (ClickRow(arg))
                        break;
                    // Only an interactable button on an active object with exactly this name is
                    // found.
                    Button button = FindButton(arg);
                    if (button == null)
                    {
                        output.WriteLine("no button " + arg + " shown");
                        return true;
                    }
                    button.onClick.Invoke();
                    Step();
                    break;
                case "buttons":
                    // Emptying the remembered list makes Settle print the buttons even when they
                    // did not change.
                    lastButtons = string.Empty;
                    break;
                case "board":
                    lastBoard = string.Empty;
                    break;
                case "key":
                    if (arg != "escape")
                    {
                        output.WriteLine("unknown key " + arg);
                        return true;
                    }
                    Input.PressKey(KeyCode.Escape);
                    Step();
                    break;
                case "wait":
                    float seconds;
                    // An argument that is not a number leaves seconds at 0, so no frames run,
                    // though Settle still does.
                    float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
                    // Stops early when the turn alert of an online match shows.
                    GameObject alert = OverlayUIManager.instance.matchAlert.gameObject;
                    bool shown = alert.activeSelf;
                    // At 30 frames a second, "wait 2" runs up to 60 frames. If the alert was
                    // hidden at the start, the loop stops on the first frame it shows; if it was
                    // already shown, the full time passes.
                    for (int i = 0; i < seconds * 30 && (shown || !alert.activeSelf); i++)
                        Step();
                    break;
                case "menu":
                    SceneManager.instance.ReturnToMainMenu();
                    // Returning to the menu is followed by a one second wait, reusing the wait
                    // case.
                    arg = "1";
                    goto case "wait";
                default:
                    output.WriteLine("unknown command " + parts[0]);
                    return true;
            }
            Settle();
            return true;
        }

        /// <summary>
        /// The camera looks straight down, so the mouse is over an object at (x, z) of its position.
        /// </summary>
        static bool Hover(string target)
        {
            Transform t = FindTarget(target);
            if (t == null)
            {
                output.WriteLine("nothing called " + target);
                return false;
            }
            // The world z becomes the screen y, and one frame lets the hover register.
            Input.SetMousePosition(new Vector3(t.position.x, t.position.z, 0));
            Step();
            return true;
        }

        static Transform FindTarget(string target)
        {
            if (GameRender.instance == null || Game.instance == null)
                return null;
            // Only the last part after a colon is the value, so "tile:3,4" and "3,4" both name
            // tile (3, 4); "slot:TYPE" matches the type name ignoring case; "ship:12" names the
            // entity with uid 12.
            string[] kv = target.Split(':');
            string value = kv[kv.Length - 1];
            Component found = null;
            BoardEntity.Type type;
            int uid, x, y;
            string[] xy = value.Split(',');
            if (kv[0] == "slot" && Enum.TryParse(value, true, out type))
                found = GameRender.instance.GetSelectionSlotRender(type);
            else if (kv[0] == "ship" && int.TryParse(value, out uid))
                found = GameRender.instance.GetBoardEntityRenderByEntity(Game.instance.board.GetEntityByUId(uid));
            else if (xy.Length == 2 && int.TryParse(xy[0], out x) && int.TryParse(xy[1], out y))
                found = GameRender.instance.GetBoardTileRenderByPosition(new BoardPosition(x, y));
            // Renders that are hidden in the hierarchy count as missing, so Hover reports "nothing
            // called".
            return found != null && found.gameObject.activeInHierarchy ? found.transform : null;
        }

        /// <summary>
        /// Clicks the shown main menu row of match "row:id", then waits for the match to load.
        /// </summary>
        static bool ClickRow(string target)
        {
            // False only for targets that are not rows; a row target that matches nothing is still
            // reported as handled, after printing that it is not shown.
            if (!target.StartsWith("row:"))
                return false;
            foreach (ExistingGameRow row in SceneManager.instance.mainMenu.GetComponentsInChildren<ExistingGameRow>())
            {
                if ("row:" + row.multiplayerGameInfo.id == target)
                {
                    row.mainBtn.onClick.Invoke();
                    // Runs up to 3000 frames, about 100 seconds, until Game.instance appears.
                    for (int i = 0; i < 3000 && Game.instance == null; i++)
                        Step();
                    return true;
                }
            }
            output.WriteLine("no " + target + " shown");
            return true;
        }

        /// <summary>
        /// Sends a request and runs frames until its answer; null on failure.
        /// </summary>
        static ServerResponse Ask(Func<Action<ServerResponse>, BestHTTP.HTTPRequest> request)
        {
            ServerResponse answer = null;
            // The request builder receives a callback that stores the answer; frames then run so
            // the engine can deliver it.
            request(r => answer = r).Send();
            for (int i = 0; i < 3000 && answer == null; i++)
                Step();
            if (answer == null || !answer.isSuccess)
                output.WriteLine("server: " + (answer == null ? "no answer" : answer.message));
            // A failure is printed once here, and callers only test for null.
            return answer != null && answer.isSuccess ? answer : null;
        }

        /// <summary>
        /// Logs in (registering first when a name is given), then lists the open matches, or
        /// creates or joins one and loads it.
        /// </summary>
        static void Online(string[] args)
        {
            online = true;
            // "email:e:pw" splits into three parts; a fourth part, the name, makes it register
            // first, passing the name before the password.
            string[] login = args[1].Split(':');
            if (login.Length > 3)
                Ask(f => DoomstarUser.Register(login[1], login[3], login[2], f));
            // "platform" uses the platform login; anything else logs in with the second and third
            // parts, with an empty password when the third is missing.
            if ((login[0] == "platform" ? Ask(f => DoomstarUser.LoginSteam(f)) : Ask(f => DoomstarUser.Login(login[1], login.Length > 2 ? login[2] : string.Empty, f))) == null)
                return;
            output.WriteLine("logged in as " + DoomstarUser.me.name + ", id " + DoomstarUser.me.id);
            int id = DoomstarUser.me.id, matchId;
            // Without an action the open matches are listed; matchId stays 0 when the argument is
            // not a number.
            string action = args.Length > 2 ? args[2] : "list", arg = args.Length > 3 ? args[3] : string.Empty;
            int.TryParse(arg, out matchId);
            ServerResponse r = action == "create" ? Ask(f => ServerManager.CreateGame(id, f)) : action == "private" ? Ask(f => ServerManager.CreatePrivateGame(id, f))
                : action == "join" ? Ask(f => ServerManager.JoinGame(id, matchId, f)) : action == "joinpw" ? Ask(f => ServerManager.JoinPrivateGame(id, arg, f))
                : Ask(f => ServerManager.FetchAllOpenGames(f));
            // A list answer has no "match", so it prints each entry of "matches"; a failed request
            // prints nothing more.
            if (r == null || !r.json.Has("match"))
            {
                foreach (JSONWrapper open in r != null ? r.json.GetJsonList("matches") : new List<JSONWrapper>())
                    output.WriteLine("open match " + open.GetInt("id") + " by " + open.GetString("player1Name"));
                return;
            }
            JSONWrapper match = r.json.GetJson("match");
            // Printed for a private match, so another player can join it with "joinpw".
            if (match.GetString("password") != null)
                output.WriteLine("password: " + match.GetString("password"));
            // A second request fetches the match data that the scene loads.
            r = Ask(f => ServerManager.LoadGame(match.GetInt("id"), f));
            if (r != null)
                SceneManager.instance.LoadGame(r.json.GetJson("data"));
        }

        static Button FindButton(string name)
        {
            foreach (Button button in Scene.root.GetComponentsInChildren<Button>())
            {
                if (button.name == name && button.interactable)
                    return button;
            }
            return null;
        }

        static void Step()
        {
            // Observing after every single frame catches texts that show only briefly.
            EngineLoop.Frame();
            Observe();
            // Online, frames pass slowly enough for the server's answers to arrive.
            if (online)
                System.Threading.Thread.Sleep(2);
        }

        /// <summary>
        /// Nothing left to watch: no AI turn being worked out or played, no ship or camera moving,
        /// no chat line waiting for the next.
        /// </summary>
        public static bool IsIdle()
        {
            Game game = Game.instance;
            // An open loading window means busy even before a game exists.
            if (WindowManager.instance.GetCurrentWindows().Exists(w => w is MiniLoadingWindow))
                return false;
            if (game == null)
                return true;
            // A MoveRunner left on the main camera means the camera is still moving.
            if (game.isProcessingTurnAction || GameRender.instance.IsAnyRenderMoving() || CameraManager.instance.mainCam.GetComponent<iTween.MoveRunner>() != null)
                return false;
            if (GameUIManager.instance.player1Panel.chatBox.isBusy || GameUIManager.instance.player2Panel.chatBox.isBusy)
                return false;
            bool isDev = ResourceSingleton<DoomstarSettings>.Instance.buildType == DoomstarSettings.BuildType.DEV;
            // In an AI game in progress, the AI's turn keeps the game busy, except in DEV builds,
            // where it counts as idle.
            return !(game.state == Game.State.IN_PROGRESS && !game.IsMyTurn() && game.settings.type == Game.Type.AI && !isDev);
        }

        /// <summary>
        /// Runs frames until the game has been idle for two frames (at most 100 seconds), then
        /// prints the board and the shown buttons if they changed.
        /// </summary>
        public static void Settle()
        {
            int idleFrames = 0;
            // Needs two idle frames in a row, since a busy frame resets the count; 3000 frames at
            // 30 a second is the 100 second cap.
            for (int i = 0; i < 3000 && idleFrames < 2; i++)
            {
                Step();
                idleFrames = IsIdle() ? idleFrames + 1 : 0;
            }
            string board = BoardText();
            if (board != lastBoard)
                output.Write(board);
            lastBoard = board;
            List<string> names = new List<string>();
            // Only buttons on active objects are listed, whether interactable or not.
            foreach (Button button in Scene.root.GetComponentsInChildren<Button>())
                names.Add(button.name);
            string buttons = "buttons: " + string.Join(" ", names);
            if (buttons != lastButtons)
                output.WriteLine(buttons);
            lastButtons = buttons;
        }

        static string Strip(string text)
        {
            // Removes rich text tags and joins lines: "<b>Hit</b>\nMiss" becomes "Hit / Miss".
            // Null gives an empty string.
            return Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty).Replace("\n", " / ").Trim();
        }

        /// <summary>
        /// Prints the texts that appeared or changed on shown labels and the windows opened or closed.
        /// </summary>
        static void Observe()
        {
            HashSet<TMP_Text> seen = new HashSet<TMP_Text>();
            // Only labels under these three managers are watched.
            foreach (Component ui in new Component[] { GameUIManager.instance, WindowManager.instance, OverlayUIManager.instance })
            {
                foreach (TMP_Text label in ui.GetComponentsInChildren<TMP_Text>())
                {
                    if (label.name.EndsWith("chatBox.textLbl"))
                        continue;
                    seen.Add(label);
                    string text = Strip(label.text), old;
                    // Empty texts are never printed but are still stored, so a label that empties
                    // and then shows its old text again prints it again.
                    if ((!shownTexts.TryGetValue(label, out old) || old != text) && text.Length > 0)
                        output.WriteLine(label.name + ": " + text);
                    shownTexts[label] = text;
                }
            }
            // Walks a copy of the keys, because entries are removed during the loop.
            foreach (TMP_Text label in new List<TMP_Text>(shownTexts.Keys))
            {
                if (!seen.Contains(label))
                    shownTexts.Remove(label);
            }

            List<Window> windows = WindowManager.instance.GetCurrentWindows();
            foreach (Window window in windows)
            {
                if (!shownWindows.Contains(window))
                    output.WriteLine("window opened: " + window.name);
            }
            foreach (Window window in shownWindows)
            {
                if (!windows.Contains(window))
                    output.WriteLine("window closed: " + window.name);
            }
            // GetCurrentWindows returns a new list each call, so keeping it cannot change with the
            // window manager's own list.
            shownWindows = windows;

            string rows = string.Empty;
            // Each row prints as "row:<id> <opponent>, <last turn>", the id being what "click
            // row:id" takes.
            foreach (ExistingGameRow row in SceneManager.instance.mainMenu.GetComponentsInChildren<ExistingGameRow>())
                rows += "row:" + row.multiplayerGameInfo.id + " " + Strip(row.opponentNameLbl.text) + ", " + row.lastTurnLbl.text + "\n";
            if (rows != lastRows)
                output.Write(rows);
            lastRows = rows;
        }

        static char Mark(BoardTileRender tile)
        {
            // The checks go in priority order: a valid path step, a set path, selection, then the
            // base state.
            if (tile.pathState == BoardTileRender.PathState.Valid)
                return '+';
            if (tile.pathState == BoardTileRender.PathState.P1Set || tile.pathState == BoardTileRender.PathState.P2Set)
                return '*';
            if (tile.selectedState == BoardTileRender.SelectedState.Selected)
                return '>';
            int i = Array.IndexOf(new[] { BoardTileRender.BaseState.P1Placement, BoardTileRender.BaseState.P2Placement, BoardTileRender.BaseState.P1,
                BoardTileRender.BaseState.P2, BoardTileRender.BaseState.Neutral, BoardTileRender.BaseState.AISelected }, tile.baseState);
            // The base state picks a letter by its index in the array: both placement states give
            // 'p', P1 and P2 give '1' and '2', Neutral 'o', AISelected 'a', any other '.'.
            return i < 0 ? '.' : "pp12oa"[i];
        }

        /// <summary>
        /// Two letters: the initials of a two-word type, else its first two letters.
        /// </summary>
        static string Code(BoardEntity.Type type)
        {
            string[] words = type.ToString().Split('_');
            // A two-word type such as BLACK_HOLE gives "BH"; a one-word type gives its first two
            // letters.
            return words.Length > 1 ? "" + words[0][0] + words[1][0] : words[0].Substring(0, 2);
        }

        static string Code(BoardEntity entity)
        {
            // Unowned entities and the player's own show in upper case; an opponent's shows in
            // lower case when visible, else "??".
            if (entity.owner == null || entity.owner == Player.me)
                return Code(entity.type);
            return entity.CanPlayerSee(Player.me) ? Code(entity.type).ToLower() : "??";
        }

        /// <summary>
        /// The board as the player sees it: each tile's mark and the shown render of a living entity
        /// on it; in placement the slots with the number of ships still to place.
        /// </summary>
        public static string BoardText()
        {
            Game game = Game.instance;
            SceneManager scene = SceneManager.instance;
            if (game == null || GameRender.instance == null)
                return "no game" + (scene.mainMenu.activeSelf ? ", main menu shown" : string.Empty) + (scene.campaignMenu.activeSelf ? ", campaign menu shown" : string.Empty) + "\n";
            StringBuilder sb = new StringBuilder("  ");
            // The header row has four characters per column, matching the cells below for
            // single-digit x.
            for (int x = 0; x < game.board.width; x++)
                sb.Append("  ").Append(x).Append(' ');
            sb.Append('\n');
            // Rows run from the highest y down to 0, so y grows upward on screen.
            for (int y = game.board.length - 1; y >= 0; y--)
            {
                sb.Append(y.ToString().PadLeft(2));
                for (int x = 0; x < game.board.width; x++)
                {
                    BoardPosition position = new BoardPosition(x, y);
                    string code = "  ";
                    foreach (BoardEntity entity in game.board.GetBoardEntitiesByPosition(position))
                    {
                        BoardEntityRender render = GameRender.instance.GetBoardEntityRenderByEntity(entity);
                        // The first shown living entity on a tile wins, except that an uppercase
                        // "BH" can still be replaced by another entity sharing the tile.
                        if (entity.IsAlive() && render != null && render.gameObject.activeSelf && (code == "  " || code == "BH"))
                            code = Code(entity);
                    }
                    // Each cell is a space, the tile mark and the two-character code, four
                    // characters in all.
                    sb.Append(' ').Append(Mark(GameRender.instance.GetBoardTileRenderByPosition(position))).Append(code);
                }
                sb.Append('\n');
            }
            if (game.state == Game.State.PLACEMENT)
            {
                sb.Append("slots:");
                foreach (BoardEntity.Type type in Enum.GetValues(typeof(BoardEntity.Type)))
                {
                    BoardTileRender slot = GameRender.instance.GetSelectionSlotRender(type);
                    int count = game.board.GetUnplacedSelectionEntities(Player.me, type).Count;
                    // A slot is listed only when it exists and ships of its type remain to place;
                    // "<" marks a slot whose base state is not None.
                    if (slot != null && count > 0)
                        sb.Append(' ').Append(type).Append('=').Append(Code(type)).Append('x').Append(count).Append(slot.baseState != BoardTileRender.BaseState.None ? "<" : string.Empty);
                }
                sb.Append('\n');
            }
            // The turn is named only while the game is in progress.
            sb.Append("state ").Append(game.state).Append(game.state == Game.State.IN_PROGRESS ? (game.IsMyTurn() ? ", your turn" : ", opponent's turn") : string.Empty).Append('\n');
            return sb.ToString();
        }
    }
}
