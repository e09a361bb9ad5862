/*
 * Keeps one game's full state and applies its rules. Load builds the game from JSON and sets the
 * static instance and Player.me; Setup creates every piece with a sequential uid.
 * CompletePlacement starts play, and from then on each move goes through SubmitTurnAction, then
 * Attack and Fight, then SetNextPrompt, which either sets a follow-up prompt or calls EndTurn.
 * currentMovePromptType limits what GetValidBoardEntitiesToAct offers. pendingCombatPosition holds
 * a fighter's attack until a second fighter joins it or the turn ends. Online, SubmitToServer
 * sends ConvertToJSON whenever a turn passes or the game ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiroRix;
using UnityEngine;

/// <summary>
/// One game: its settings, board, players and whose turn it is, and the rules that play it out.
/// In a game against the AI, the AI is player two and is driven from here.
/// </summary>
public class Game : IJSONEntity, IJSONEncodable
{
    public enum Type
    {
        AI,
        MULTIPLAYER
    }

    public enum State
    {
        PLACEMENT,
        WAITING_FOR_OPPONENT_TO_JOIN,
        IN_PROGRESS,
        FINISHED
    }

    /// <summary>
    /// NONE until Finish sets one of the other values.
    /// </summary>
    public enum FinishState
    {
        NONE,
        COMMAND_SHIP_DESTROYED,
        DRAWN,
        TIMED_OUT
    }

    /// <summary>
    /// Sets what may be done next in the current turn. ALL is the normal start of a turn and is
    /// restored by EndTurn; the other values restrict GetValidBoardEntitiesToAct to one follow-up.
    /// </summary>
    public enum MovePromptType
    {
        ALL,
        ANOTHER_FIGHTER_MOVE,
        CHOOSE_FIGHTER_RETREAT,
        LIGHT_FIGHTER_MINEFIELD_RESOLUTION,
        MOVE_SEARCHER,
        ACTIVATE_SEARCHER
    }

    /// <summary>
    /// A player who attacks no ship in this many of their own turns in a row loses.
    /// </summary>
    public const int PASSIVITY_TURN_LIMIT = 10;

    /// <summary>
    /// Set by Load. The server callback in CompletePlacement reads this after reloading, so it
    /// reaches whichever game is current then, not the old copy.
    /// </summary>
    public static Game instance;

    public Settings settings;
    public Board board;
    public List<Player> players = new List<Player>();
    public State state;
    public FinishState finishState;
    /// <summary>
    /// Both the winner's id and their index into players; -1 means no winner yet or a draw.
    /// </summary>
    public int winningPlayerId = -1;
    /// <summary>
    /// Also used as an index into players, so a player's id must match their list position.
    /// </summary>
    public int currentPlayerId;
    /// <summary>
    /// -1 for games with no server match; SubmitToServer and the online branch of CompletePlacement
    /// act only when it is 0 or more.
    /// </summary>
    public int matchId = -1;
    /// <summary>
    /// Null until the first action of a turn; AddToCurrentTurn creates it.
    /// CanBeRevealedBySearcherPreMove relies on null meaning that nothing has been done yet this
    /// turn.
    /// </summary>
    public Turn currentTurn;
    public Turn previousTurn;
    public TurnAction currentTurnAction;
    public MovePromptType currentMovePromptType;
    /// <summary>
    /// True while the AI works out its move. SubmitTurnAction ignores every call while it is set.
    /// </summary>
    public bool isProcessingTurnAction;

    public event Action<State> onStateChanged;
    public event Action onSubmitTurnAction;
    public event Action<Turn> onReplayLastMove;

    /// <summary>
    /// Where a fighter attacked this turn while another fighter may still join it; the fight is
    /// settled when that move is made or the turn ends.
    /// </summary>
    BoardPosition pendingCombatPosition;
    /// <summary>
    /// Set by Attack and read and cleared by EndTurn to keep the passivity count.
    /// </summary>
    bool hasAttackedThisTurn;

    /// <summary>
    /// Builds a game from a new game's settings ({"settings":...}), a saved game, or an online
    /// match as the server sends it, and makes it the current one.
    /// </summary>
    public static Game Load(JSONWrapper json)
    {
        Game game = new Game();
        instance = game;
        // Only a server match record has player1Id. Its saved game sits as a JSON string under
        // data, and its account fields are kept beside it.
        if (json.Has("player1Id"))
        {
            game.matchId = json.GetInt("id");
            string data = json.GetString("data", string.Empty);
            // Empty data means the match has no saved game yet, so a fresh game is built with
            // default settings apart from the type.
            if (data.Length > 0)
                game.PopulateFromJSON(new JSONWrapper(data));
            else
                game.Setup(new Settings() { type = Type.MULTIPLAYER });
            for (int i = 0; i < 2; i++)
            {
                string prefix = "player" + (i + 1);
                // The match record's ids and Steam ids replace any saved values. A missing name
                // keeps the saved or default one, and a missing id becomes -1, which
                // IsOpponentReady reads as not joined.
                game.players[i].userId = json.GetInt(prefix + "Id", -1);
                game.players[i].name = json.GetString(prefix + "Name", game.players[i].name);
                game.players[i].steamId = json.GetString(prefix + "SteamID", string.Empty);
            }
            Player.me = game.players[DoomstarUser.me.id == game.players[PlayerId.PLAYER_TWO].userId ? PlayerId.PLAYER_TWO : PlayerId.PLAYER_ONE];
            if (game.board.GetUnplacedSelectionEntities(Player.me).Count > 0)
                game.state = State.PLACEMENT;
            else if (game.state != State.FINISHED && !game.IsOpponentReady())
                game.state = State.WAITING_FOR_OPPONENT_TO_JOIN;
        }
        else if (json.Has("entities"))
        {
            game.PopulateFromJSON(json);
            Player.me = game.players[PlayerId.PLAYER_ONE];
        }
        else
        {
            Settings settings = new Settings();
            settings.PopulateFromJSON(json.GetJson("settings"));
            game.Setup(settings);
            Player.me = game.players[PlayerId.PLAYER_ONE];
        }

        if (game.settings.type == Type.AI)
        {
            AILogic.Init(game, game.players[PlayerId.PLAYER_TWO], game.players[PlayerId.PLAYER_ONE]);
            // The AI places its whole fleet straight away, so only the human player's placement is
            // left open.
            if (game.state == State.PLACEMENT)
                AILogic.PlaceBoardEntities();
        }
        return game;
    }

    void Setup(Settings settings)
    {
        this.settings = settings;
        board = new Board(settings.boardWidth, settings.boardLength);
        players.Add(new Player(PlayerId.PLAYER_ONE, DoomstarUser.me.IsLoggedIn() ? DoomstarUser.me.name : "Commander"));
        players.Add(new Player(PlayerId.PLAYER_TWO, "Opponent"));
        if (settings.type == Type.AI)
        {
            players[PlayerId.PLAYER_TWO].ai = settings.ai;
            players[PlayerId.PLAYER_TWO].name = settings.ai.character.GetName();
        }

        // Uids run across both fleets and then the black holes. With two standard fleets, fleet1
        // gets 0 to 15, fleet2 gets 16 to 31 and the one black hole gets 32. Loading a saved turn
        // relinks actions to pieces by these numbers.
        int uid = 0;
        foreach (BoardEntity.Type type in settings.fleet1)
            board.entities.Add(new BoardEntity(uid++, type, players[PlayerId.PLAYER_ONE]));
        foreach (BoardEntity.Type type in settings.fleet2)
            board.entities.Add(new BoardEntity(uid++, type, players[PlayerId.PLAYER_TWO]));
        foreach (BoardPosition position in settings.blackHoles)
            board.entities.Add(new BoardEntity(uid++, BoardEntity.Type.BLACK_HOLE, null) { position = position.Clone() });
        foreach (Settings.Preselection preselection in settings.preselected)
        {
            // Each preselection takes the first unplaced piece of that type whose position is not
            // already fixed, so two preselections of the same type fix two different pieces. If
            // none is left, the preselection is skipped.
            BoardEntity entity = board.GetUnplacedSelectionEntities(players[preselection.playerId], preselection.type).Find(unplaced => unplaced.preselectedPosition == null);
            if (entity != null)
            {
                entity.preselectedPosition = preselection.position.Clone();
                entity.SetPosition(preselection.position);
            }
        }
        state = State.PLACEMENT;
    }

    bool IsOpponentReady()
    {
        Player opponent = Player.me.GetOpponent();
        // A negative userId means no opponent account is attached yet; the opponent must also have
        // placed every piece.
        return opponent.userId >= 0 && board.GetUnplacedSelectionEntities(opponent).Count == 0;
    }

    void SetState(State newState)
    {
        state = newState;
        if (onStateChanged != null)
            onStateChanged(newState);
    }

    /// <summary>
    /// Saves my layout for "Use last selection" and starts play once everything is placed.
    /// </summary>
    public void CompletePlacement(bool isOnServersCopy = false)
    {
        // Does nothing outside placement or while any of my pieces is unplaced, so calling it
        // after each placement is harmless.
        if (state != State.PLACEMENT || board.GetUnplacedSelectionEntities(Player.me).Count > 0)
            return;

        JSONWrapper layout = new JSONWrapper();
        layout.Put("playerId", Player.me.id);
        layout.Put("entities", board.GetBoardEntitiesByPlayer(Player.me));
        // The key holds the mode and board size, for example "myStartingEntities_standard_9x9", so
        // each mode and size keeps its own layout.
        PlayerPrefs.SetString("myStartingEntities_" + settings.mode + "_" + settings.boardWidth + "x" + settings.boardLength, layout.ConvertToJSON());

        // Player one always has the first turn.
        currentPlayerId = PlayerId.PLAYER_ONE;
        if (settings.type == Type.MULTIPLAYER && matchId >= 0 && !isOnServersCopy)
        {
            // The other player may have placed since this copy was loaded, so my fleet is put into
            // the server's current copy of the match, loaded the way a match is entered.
            List<BoardEntity> myEntities = board.GetBoardEntitiesByPlayer(Player.me);
            MiroRix.UI.WindowManager.instance.OpenWindowOverlay<MiniLoadingWindow>(new MiniLoadingWindowParams() { httpRequest = ServerManager.LoadGame(matchId, response =>
            {
                // On a failed request nothing changes and the game stays in placement.
                if (!response.isSuccess)
                    return;
                SceneManager.instance.LoadGame(response.json.GetJson("data"));
                // Uses instance rather than this so my layout goes into the game that is current
                // after the reload. Calling again with true then takes the branch below instead of
                // loading once more.
                instance.board.PlaceBoardEntitiesByReference(Player.me, Player.me.id, myEntities);
                instance.CompletePlacement(true);
            }) });
        }
        else if (settings.type == Type.MULTIPLAYER)
        {
            // Play starts only if the opponent has already placed; either way the server gets my
            // placement.
            SetState(IsOpponentReady() ? State.IN_PROGRESS : State.WAITING_FOR_OPPONENT_TO_JOIN);
            SubmitToServer();
        }
        else
        {
            SetState(State.IN_PROGRESS);
            BeginTurn();
        }
    }

    void BeginTurn()
    {
        // Runs only for an AI game in progress on the AI's turn. SetPrompt calls this too, so the
        // AI also handles its own follow-up prompts.
        if (state == State.IN_PROGRESS && settings.type == Type.AI && players[currentPlayerId].ai != null)
        {
            isProcessingTurnAction = true;
            GameRender.instance.StartCoroutine(PlayAITurnCo());
        }
    }

    /// <summary>
    /// The AI works out its move; outside a DEV build it plays it at once, in a DEV build the
    /// HUD's AI confirm button plays it.
    /// </summary>
    IEnumerator PlayAITurnCo()
    {
        yield return AILogic.CalculateTurnSequenceCo();
        // Cleared before confirming, because SubmitTurnAction returns at once while this is set.
        isProcessingTurnAction = false;
        if (ResourceSingleton<DoomstarSettings>.Instance.buildType != DoomstarSettings.BuildType.DEV)
            AILogic.ConfirmMove();
    }

    public void AddTurnActionMove(BoardEntity boardEntity, TurnActionMove move)
    {
        // A move for a different piece starts a new action and discards the one in progress. The
        // first move's isRetreat decides whether the action is a MOVE or a RETREAT.
        if (currentTurnAction == null || currentTurnAction.boardEntity != boardEntity)
            currentTurnAction = new TurnAction(move.isRetreat ? TurnAction.Type.RETREAT : TurnAction.Type.MOVE, boardEntity);
        move.boardEntity = boardEntity;
        currentTurnAction.subMoves.Add(move);
    }

    /// <summary>
    /// Drops the move in progress and the tile highlights that showed it.
    /// </summary>
    public void ClearCurrentTurnAction()
    {
        currentTurnAction = null;
        if (GameRender.instance != null)
            GameRender.instance.ClearAllBoardTileRenderStates();
    }

    public BoardPosition GetCurrentMoveLastSelectedPosition()
    {
        // Null when no move has been chosen yet, so callers can fall back to the piece's own
        // position.
        if (currentTurnAction == null || currentTurnAction.subMoves.Count == 0)
            return null;
        return currentTurnAction.subMoves[currentTurnAction.subMoves.Count - 1].endPosition;
    }

    /// <summary>
    /// Plays the move in progress. With none, it ends the turn, except while a fighter must retreat
    /// or a light fighter must leave a minefield. A move may not end inside a black hole.
    /// </summary>
    public void SubmitTurnAction()
    {
        if (state != State.IN_PROGRESS || isProcessingTurnAction)
            return;

        TurnAction action = currentTurnAction;
        if (action == null || action.IsEmpty())
        {
            currentTurnAction = null;
            // A forced retreat or minefield escape cannot be skipped, so an empty submit is
            // ignored, although the empty action is still dropped.
            if (currentMovePromptType == MovePromptType.CHOOSE_FIGHTER_RETREAT || currentMovePromptType == MovePromptType.LIGHT_FIGHTER_MINEFIELD_RESOLUTION)
                return;
            EndTurn();
            RaiseSubmitTurnAction();
            return;
        }

        TurnActionMove lastMove = action.subMoves[action.subMoves.Count - 1];
        // A path whose last step ends in a black hole is refused, and the action stays in progress
        // so it can be changed.
        if (lastMove.blackHoleUId >= 0)
            return;

        currentTurnAction = null;
        AddToCurrentTurn(action);
        BoardEntity mover = action.boardEntity;
        MovePromptType prompt = currentMovePromptType;
        // A retreat only moves the piece back and ends the turn: it causes no combat and sets no
        // further prompt.
        if (action.type == TurnAction.Type.RETREAT)
        {
            mover.SetPosition(lastMove.endPosition);
            EndTurn();
        }
        else
        {
            BoardPosition from = action.startPosition;
            foreach (TurnActionMove move in action.subMoves)
            {
                // Any single step longer than one tile shows the mover is a fighter. For example,
                // a step from (2,3) to (2,5) has distance 2.
                if (mover.IsFighter() && Math.Abs(move.endPosition.x - from.x) + Math.Abs(move.endPosition.y - from.y) > 1)
                    mover.isKnownFighter = true;
                from = move.endPosition;
            }
            mover.SetPosition(lastMove.endPosition);

            // If a fighter's attack is waiting and this move ends somewhere else, that fight is
            // settled first. A move onto the same tile is handled by Attack as a joint attack.
            if (pendingCombatPosition != null && pendingCombatPosition != lastMove.endPosition)
                ResolvePendingCombat();
            BoardEntity defender = board.GetBoardEntityByPositionAndPlayer(lastMove.endPosition, mover.owner.GetOpponent());
            // The state check stops combat after the game is over, for example when the pending
            // fight above destroyed a command ship.
            if (defender != null && state == State.IN_PROGRESS)
                Attack(mover, defender);
            if (state == State.IN_PROGRESS)
                SetNextPrompt(mover, prompt);
        }
        RaiseSubmitTurnAction();
    }

    void RaiseSubmitTurnAction()
    {
        if (onSubmitTurnAction != null)
            onSubmitTurnAction();
    }

    void AddToCurrentTurn(TurnAction action)
    {
        if (currentTurn == null)
            currentTurn = new Turn() { playerId = currentPlayerId };
        currentTurn.actions.Add(action);
    }

    int CountFightersMovedThisTurn()
    {
        // Counts distinct fighters with a MOVE this turn, so one fighter moving twice still counts
        // once. currentTurn must already exist.
        List<BoardEntity> fighters = new List<BoardEntity>();
        foreach (TurnAction action in currentTurn.actions)
        {
            if (action.type == TurnAction.Type.MOVE && action.boardEntity.IsFighter() && !fighters.Contains(action.boardEntity))
                fighters.Add(action.boardEntity);
        }
        return fighters.Count;
    }

    bool HasActedThisTurn(BoardEntity boardEntity)
    {
        // Only MOVE actions count, so a searcher that was just activated has not acted by this
        // test.
        return currentTurn != null && currentTurn.actions.Exists(action => action.boardEntity == boardEntity && action.type == TurnAction.Type.MOVE);
    }

    bool CanAnotherFighterMove(BoardEntity mover)
    {
        // True when the owner has another placed fighter that has not moved this turn and has at
        // least one legal move.
        return board.GetBoardEntitiesByPlayer(mover.owner).Exists(other => other != mover && other.IsFighter() && other.position != null && !HasActedThisTurn(other) && other.GetPossibleActionMoves().Count > 0);
    }

    /// <summary>
    /// A minefield destroys the attacker unless a carrier clears it or a light fighter passes over
    /// it. A fighter's first attack of the turn waits while another fighter may still join it.
    /// </summary>
    void Attack(BoardEntity mover, BoardEntity defender)
    {
        hasAttackedThisTurn = true;
        if (defender.IsMinefield())
        {
            // Both are revealed even when nothing is destroyed. A light fighter survives here and
            // SetNextPrompt then makes it leave; the minefield survives unless a carrier cleared
            // it.
            mover.isRevealed = true;
            defender.isRevealed = true;
            if (mover.type == BoardEntity.Type.CARRIER)
                Destroy(defender);
            else if (mover.type != BoardEntity.Type.LIGHT_FIGHTER)
                Destroy(mover);
            CheckGameOver();
        }
        else if (pendingCombatPosition == mover.position)
        {
            pendingCombatPosition = null;
            Fight(board.GetBoardEntitiesByPositionAndPlayer(mover.position, mover.owner), defender);
        }
        else if (mover.IsFighter() && CountFightersMovedThisTurn() == 1 && CanAnotherFighterMove(mover))
        {
            pendingCombatPosition = mover.position.Clone();
        }
        else
        {
            Fight(new List<BoardEntity> { mover }, defender);
        }
    }

    void ResolvePendingCombat()
    {
        if (pendingCombatPosition == null)
            return;
        // The position is cleared before fighting so a fight cannot start a second settlement.
        // Nothing happens if either side has gone since the attack.
        BoardPosition position = pendingCombatPosition;
        pendingCombatPosition = null;
        List<BoardEntity> attackers = board.GetBoardEntitiesByPositionAndPlayer(position, players[currentPlayerId]);
        BoardEntity defender = board.GetBoardEntityByPositionAndPlayer(position, players[currentPlayerId].GetOpponent());
        if (attackers.Count > 0 && defender != null)
            Fight(attackers, defender);
    }

    /// <summary>
    /// The attackers' attack against the defence: the higher wins, equal destroys both sides. Both
    /// sides become visible to both players.
    /// </summary>
    void Fight(List<BoardEntity> attackers, BoardEntity defender)
    {
        int attack = 0;
        foreach (BoardEntity attacker in attackers)
        {
            attack += attacker.GetPower(BoardEntity.PowerType.ATTACK);
            attacker.isRevealed = true;
        }
        int defence = defender.GetPower(BoardEntity.PowerType.DEFENCE);
        defender.isRevealed = true;

        // Both tests pass on a tie. For example, attack 5 against defence 5 destroys both sides,
        // while 6 against 5 destroys only the defender.
        if (attack >= defence)
            Destroy(defender);
        if (attack <= defence)
            attackers.ForEach(Destroy);

        if (settings.type == Type.AI)
        {
            // The first attacker's owner decides the side, which holds because every attacker in a
            // joint attack belongs to the same player.
            bool isAIAttacking = attackers[0].owner.ai != null;
            if (attack == defence)
                AILogic.TriggerDialogue(Lexicon.CharacterTextType.ConflictDrawn);
            else if ((attack > defence) == isAIAttacking)
                AILogic.TriggerDialogue(Lexicon.CharacterTextType.ConflictWon);
            else
                AILogic.TriggerDialogue(Lexicon.CharacterTextType.ConflictLost);
            // Counts as a capture only when the AI's side won outright, not on a tie.
            if (attack != defence && (attack > defence) == isAIAttacking)
                AILogic.OnEntityCaptured();
        }
        CheckGameOver();
    }

    void Destroy(BoardEntity boardEntity)
    {
        // The piece keeps its place in board.entities and is only marked, so it stays available to
        // saves and to lookups by uid.
        boardEntity.state = BoardEntity.State.DESTROYED;
        boardEntity.owner.lastAffectedBoardEntity = boardEntity;
    }

    void CheckGameOver()
    {
        bool[] hasLost = new bool[2];
        for (int i = 0; i < 2; i++)
        {
            Player player = players[i];
            // A player loses when they had a command ship among all entities, destroyed ones
            // included, but none among GetBoardEntitiesByPlayer. A fleet with no command ship
            // never loses this way.
            hasLost[i] = board.entities.Exists(entity => entity.owner == player && entity.IsCommandShip()) && !board.GetBoardEntitiesByPlayer(player).Exists(entity => entity.IsCommandShip());
        }
        // If both command ships go in the same fight, the game is a draw with no winner.
        if (hasLost[0] && hasLost[1])
            Finish(FinishState.DRAWN, -1);
        else if (hasLost[0])
            Finish(FinishState.COMMAND_SHIP_DESTROYED, PlayerId.PLAYER_TWO);
        else if (hasLost[1])
            Finish(FinishState.COMMAND_SHIP_DESTROYED, PlayerId.PLAYER_ONE);
    }

    void Finish(FinishState finishState, int winningPlayerId)
    {
        this.finishState = finishState;
        this.winningPlayerId = winningPlayerId;
        pendingCombatPosition = null;
        currentTurnAction = null;
        // The last turn is kept for replay even when the game ends in the middle of a turn.
        previousTurn = currentTurn ?? previousTurn;
        currentTurn = null;
        SetState(State.FINISHED);
        SubmitToServer();
    }

    /// <summary>
    /// After a move: the follow-up the rules allow, or the end of the turn.
    /// </summary>
    void SetNextPrompt(BoardEntity mover, MovePromptType prompt)
    {
        // A light fighter on a minefield must move off if it has any legal move; otherwise it is
        // destroyed. Its loss can end the game.
        if (mover.IsAlive() && mover.type == BoardEntity.Type.LIGHT_FIGHTER && board.GetBoardEntitiesByPosition(mover.position).Exists(entity => entity.IsMinefield()))
        {
            if (mover.GetPossibleActionMoves().Count > 0)
            {
                SetPrompt(MovePromptType.LIGHT_FIGHTER_MINEFIELD_RESOLUTION);
                return;
            }
            Destroy(mover);
            CheckGameOver();
            if (state != State.IN_PROGRESS)
                return;
        }

        // Two of the mover's own pieces on one tile mean one of them must retreat, and this check
        // comes before the other follow-ups.
        if (mover.IsAlive() && board.GetBoardEntitiesByPositionAndPlayer(mover.position, mover.owner).Count == 2)
            SetPrompt(MovePromptType.CHOOSE_FIGHTER_RETREAT);
        else if (mover.IsAlive() && mover.IsFighter() && CountFightersMovedThisTurn() == 1 && CanAnotherFighterMove(mover))
            SetPrompt(MovePromptType.ANOTHER_FIGHTER_MOVE);
        else if (mover.IsAlive() && mover.type == BoardEntity.Type.SEARCHER && prompt == MovePromptType.ALL)
            SetPrompt(MovePromptType.ACTIVATE_SEARCHER);
        else
            EndTurn();
    }

    void SetPrompt(MovePromptType prompt)
    {
        currentMovePromptType = prompt;
        // Starts the AI again when it owns the turn, so the AI answers the new prompt.
        BeginTurn();
    }

    void EndTurn()
    {
        // Settles any waiting fighter attack first, and stops here if that attack ended the game.
        ResolvePendingCombat();
        if (state != State.IN_PROGRESS)
            return;

        Player player = players[currentPlayerId];
        // An attack resets the count to 0; a turn without one adds 1, and a minefield hit counts
        // as an attack.
        player.passiveTurns = hasAttackedThisTurn ? 0 : player.passiveTurns + 1;
        hasAttackedThisTurn = false;
        if (player.ai != null)
            AILogic.OnEndTurn();

        // Even a turn passed with no action is kept as an empty turn, so replay and saves show
        // that the player passed.
        previousTurn = currentTurn ?? new Turn() { playerId = currentPlayerId };
        currentTurn = null;
        currentTurnAction = null;
        currentMovePromptType = MovePromptType.ALL;

        // For example, a player whose count reaches 10 loses, and their opponent is named the
        // winner.
        if (player.passiveTurns >= PASSIVITY_TURN_LIMIT)
        {
            Finish(FinishState.TIMED_OUT, player.GetOpponent().id);
            return;
        }
        currentPlayerId = player.GetOpponent().id;
        SubmitToServer();
        BeginTurn();
    }

    /// <summary>
    /// Online, sends the game to the server with the next player's account and the winner's (-1
    /// for a draw, -2 while the game goes on).
    /// </summary>
    void SubmitToServer()
    {
        if (settings.type != Type.MULTIPLAYER || matchId < 0)
            return;
        // For example, a finished draw sends -1, a win sends the winner's account id, and an
        // unfinished game sends -2.
        int winnerId = state != State.FINISHED ? -2 : winningPlayerId < 0 ? -1 : players[winningPlayerId].userId;
        // While the game is not in progress, the next turn goes to my opponent's account, because
        // players[currentPlayerId] may not be whose turn it really is.
        int nextTurnId = state == State.IN_PROGRESS ? players[currentPlayerId].userId : Player.me.GetOpponent().userId;
        ServerManager.SubmitGameMove(matchId, ConvertToJSON(), nextTurnId, winnerId, null).Send();
    }

    public bool CanMoveBoardEntity(BoardEntity boardEntity)
    {
        return state == State.IN_PROGRESS && boardEntity.owner != null && GetValidBoardEntitiesToAct(boardEntity.owner).Exists(action => action.boardEntity == boardEntity && (action.type == TurnAction.Type.MOVE || action.type == TurnAction.Type.RETREAT));
    }

    /// <summary>
    /// What each of the player's pieces may do now; for the player whose turn it is not, what they
    /// could do at the start of a turn.
    /// </summary>
    public List<TurnAction> GetValidBoardEntitiesToAct(Player player)
    {
        List<TurnAction> actions = new List<TurnAction>();
        bool isCurrent = player.id == currentPlayerId;
        // Another player's pieces are checked as at the start of their own turn, with no follow-up
        // limits and no last piece.
        MovePromptType prompt = isCurrent ? currentMovePromptType : MovePromptType.ALL;
        // The piece behind the last action this turn. Only it may continue under the minefield,
        // move-searcher and activate-searcher prompts.
        BoardEntity lastActed = isCurrent && currentTurn != null && currentTurn.actions.Count > 0 ? currentTurn.actions[currentTurn.actions.Count - 1].boardEntity : null;
        foreach (BoardEntity entity in board.GetBoardEntitiesByPlayer(player))
        {
            // Unplaced pieces are skipped, since they cannot move or be activated.
            if (entity.position == null)
                continue;
            bool canMove = entity.GetPossibleActionMoves().Count > 0;
            switch (prompt)
            {
                case MovePromptType.ALL:
                    if (canMove)
                        actions.Add(new TurnAction(TurnAction.Type.MOVE, entity));
                    // A searcher may be activated under ALL even when it cannot move.
                    if (entity.type == BoardEntity.Type.SEARCHER)
                        actions.Add(new TurnAction(TurnAction.Type.ACTIVATE_ENTITY, entity));
                    break;
                case MovePromptType.ANOTHER_FIGHTER_MOVE:
                    if (canMove && entity.IsFighter() && !HasActedThisTurn(entity))
                        actions.Add(new TurnAction(TurnAction.Type.MOVE, entity));
                    break;
                case MovePromptType.CHOOSE_FIGHTER_RETREAT:
                    if (CanBoardEntityRetreat(entity))
                        actions.Add(new TurnAction(TurnAction.Type.RETREAT, entity));
                    break;
                case MovePromptType.LIGHT_FIGHTER_MINEFIELD_RESOLUTION:
                case MovePromptType.MOVE_SEARCHER:
                    if (canMove && entity == lastActed)
                        actions.Add(new TurnAction(TurnAction.Type.MOVE, entity));
                    break;
                case MovePromptType.ACTIVATE_SEARCHER:
                    if (entity == lastActed)
                        actions.Add(new TurnAction(TurnAction.Type.ACTIVATE_ENTITY, entity));
                    break;
            }
        }
        return actions;
    }

    /// <summary>
    /// Where the piece stood when it first moved this turn, or null.
    /// </summary>
    public BoardPosition GetTurnStartPosition(BoardEntity boardEntity)
    {
        // The first MOVE this turn gives where the piece started. Null for a piece that has not
        // moved, so it cannot retreat.
        TurnAction action = currentTurn == null ? null : currentTurn.actions.Find(turnAction => turnAction.boardEntity == boardEntity && turnAction.type == TurnAction.Type.MOVE);
        return action == null ? null : action.startPosition;
    }

    public bool CanBoardEntityRetreat(BoardEntity boardEntity)
    {
        // Of two pieces sharing a tile, only one that moved this turn has a start position, so
        // only it can be sent back.
        return state == State.IN_PROGRESS && currentMovePromptType == MovePromptType.CHOOSE_FIGHTER_RETREAT && boardEntity.IsAlive() && boardEntity.owner.id == currentPlayerId
            && GetTurnStartPosition(boardEntity) != null && board.GetBoardEntitiesByPositionAndPlayer(boardEntity.position, boardEntity.owner).Count == 2;
    }

    /// <summary>
    /// Sends one of two fighters sharing a tile back to where it started the turn, which ends it.
    /// </summary>
    public void RetreatBoardEntity(BoardEntity boardEntity)
    {
        if (!CanBoardEntityRetreat(boardEntity))
            return;
        // Drops any move in progress. The -1 means the move touches no black hole, and the true
        // flag makes this action a RETREAT.
        currentTurnAction = null;
        AddTurnActionMove(boardEntity, new TurnActionMove(boardEntity, GetTurnStartPosition(boardEntity), -1, true));
        SubmitTurnAction();
    }

    public bool CanBoardEntityActivate(BoardEntity boardEntity)
    {
        if (state != State.IN_PROGRESS || boardEntity.type != BoardEntity.Type.SEARCHER || !boardEntity.IsAlive() || boardEntity.owner.id != currentPlayerId)
            return false;
        // Under ALL, any of the current player's living searchers may activate; later, only the
        // searcher that just moved may.
        if (currentMovePromptType == MovePromptType.ALL)
            return true;
        return currentMovePromptType == MovePromptType.ACTIVATE_SEARCHER && HasActedThisTurn(boardEntity);
    }

    /// <summary>
    /// The searcher reveals the enemy ships next to it; before a move it may still move after.
    /// </summary>
    public void ActivateBoardEntity(BoardEntity boardEntity)
    {
        if (!CanBoardEntityActivate(boardEntity))
            return;
        foreach (BoardEntity enemy in GetAdjacentEnemies(boardEntity))
            enemy.isRevealed = true;
        currentTurnAction = null;
        AddToCurrentTurn(new TurnAction(TurnAction.Type.ACTIVATE_ENTITY, boardEntity));
        // Activating at the start of the turn leaves one move for that searcher; activating after
        // a move ends the turn.
        if (currentMovePromptType == MovePromptType.ALL && boardEntity.GetPossibleActionMoves().Count > 0)
            SetPrompt(MovePromptType.MOVE_SEARCHER);
        else
            EndTurn();
        RaiseSubmitTurnAction();
    }

    List<BoardEntity> GetAdjacentEnemies(BoardEntity boardEntity)
    {
        // Only the four tiles directly beside the piece count. For example, a piece at (3,3) sees
        // (3,4) but not (4,4).
        return board.GetBoardEntitiesByPlayer(boardEntity.owner.GetOpponent()).FindAll(enemy => enemy.position != null && Math.Abs(enemy.position.x - boardEntity.position.x) + Math.Abs(enemy.position.y - boardEntity.position.y) == 1);
    }

    /// <summary>
    /// Before any action this turn, an unseen enemy ship next to one of my searchers can be
    /// revealed.
    /// </summary>
    public bool CanBeRevealedBySearcherPreMove(BoardEntity boardEntity)
    {
        // Requires that nothing has been done this turn. The reveal then creates currentTurn, so
        // only one such reveal fits before the turn's real action.
        if (state != State.IN_PROGRESS || currentTurn != null || currentMovePromptType != MovePromptType.ALL || !boardEntity.IsAlive() || boardEntity.owner == null || boardEntity.owner.id == currentPlayerId || boardEntity.isRevealed)
            return false;
        return board.GetBoardEntitiesByPlayer(players[currentPlayerId]).Exists(searcher => searcher.type == BoardEntity.Type.SEARCHER && GetAdjacentEnemies(searcher).Contains(boardEntity));
    }

    public void RevealBoardEntityBySearcherPreMove(BoardEntity boardEntity)
    {
        if (!CanBeRevealedBySearcherPreMove(boardEntity))
            return;
        boardEntity.isRevealed = true;
        AddToCurrentTurn(new TurnAction(TurnAction.Type.REVEAL_ENTITY, boardEntity));
        RaiseSubmitTurnAction();
    }

    public void ReplayLastMove()
    {
        if (previousTurn != null && onReplayLastMove != null)
            onReplayLastMove(previousTurn);
    }

    /// <summary>
    /// How many more of the current player's turns may pass without an attack before they lose.
    /// </summary>
    public int GetPlayersTurnsLeftUntilAutoDefeat()
    {
        // For example, after 7 passive turns, 3 remain.
        return PASSIVITY_TURN_LIMIT - players[currentPlayerId].passiveTurns;
    }

    public bool IsMyTurn()
    {
        return state == State.IN_PROGRESS && currentPlayerId == Player.me.id;
    }

    public bool IsGameOver()
    {
        return state == State.FINISHED;
    }

    public bool IsPlayerVictory()
    {
        // A draw or an unfinished game leaves winningPlayerId at -1, which matches no player.
        return winningPlayerId == Player.me.id;
    }

    public Player GetPlayerById(int id)
    {
        return players.Find(player => player.id == id);
    }

    public void PopulateFromJSON(JSONWrapper json)
    {
        settings = new Settings();
        settings.PopulateFromJSON(json.GetJson("settings"));
        players = new List<Player>();
        // The players and entities are replaced by the saved lists rather than rebuilt from
        // settings, so uids and states come back as they were saved.
        json.Get("players", ref players);
        board = new Board(settings.boardWidth, settings.boardLength);
        json.Get("entities", ref board.entities);
        state = json.GetEnum("state", State.PLACEMENT);
        finishState = json.GetEnum("finishState", FinishState.NONE);
        winningPlayerId = json.GetInt("winningPlayerId", -1);
        currentPlayerId = json.GetInt("currentPlayerId");
        JSONWrapper turn = json.GetJson("previousTurn");
        if (turn != null)
        {
            previousTurn = new Turn();
            previousTurn.PopulateFromJSON(turn);
            foreach (TurnAction action in previousTurn.actions)
            {
                // Saved actions hold only uids, so each action and sub-move is pointed back at the
                // loaded piece for replay.
                action.boardEntity = board.GetEntityByUId(action.boardEntityUId);
                action.subMoves.ForEach(move => move.boardEntity = action.boardEntity);
            }
        }
    }

    public string ConvertToJSON()
    {
        JSONWrapper data = new JSONWrapper();
        data.Put("settings", settings);
        data.Put("players", players);
        data.Put("entities", board.entities);
        data.Put("state", state);
        data.Put("finishState", finishState);
        data.Put("winningPlayerId", winningPlayerId);
        data.Put("currentPlayerId", currentPlayerId);
        data.Put("previousTurn", previousTurn);
        return data.ConvertToJSON();
    }

    /// <summary>
    /// What a new game is made of: its type, board, AI, both fleets, black holes and the pieces a
    /// scenario fixes in place.
    /// </summary>
    public class Settings : IJSONEntity, IJSONEncodable
    {
        public class Preselection : IJSONEntity, IJSONEncodable
        {
            public int playerId;
            public BoardEntity.Type type;
            public BoardPosition position;

            public void PopulateFromJSON(JSONWrapper json)
            {
                playerId = json.GetInt("playerId");
                // A missing type falls back to COMMAND_SHIP. The position is stored as plain x and
                // y keys, not as a nested object.
                type = json.GetEnum("type", BoardEntity.Type.COMMAND_SHIP);
                position = new BoardPosition(json.GetInt("x"), json.GetInt("y"));
            }

            public string ConvertToJSON()
            {
                JSONWrapper data = new JSONWrapper();
                data.Put("playerId", playerId);
                data.Put("type", type);
                data.Put("x", position.x);
                data.Put("y", position.y);
                return data.ConvertToJSON();
            }
        }

        /// <summary>
        /// The default fleet of 16 pieces that both sides get unless the JSON gives a fleet.
        /// </summary>
        static readonly BoardEntity.Type[] STANDARD_FLEET = {
            BoardEntity.Type.COMMAND_SHIP, BoardEntity.Type.DOOMSTAR, BoardEntity.Type.DREADNOUGHT,
            BoardEntity.Type.BATTLE_CRUISER, BoardEntity.Type.BATTLE_CRUISER, BoardEntity.Type.CARRIER, BoardEntity.Type.CARRIER,
            BoardEntity.Type.HEAVY_FIGHTER, BoardEntity.Type.HEAVY_FIGHTER, BoardEntity.Type.LIGHT_FIGHTER, BoardEntity.Type.LIGHT_FIGHTER,
            BoardEntity.Type.LIGHT_FIGHTER, BoardEntity.Type.SEARCHER, BoardEntity.Type.SEARCHER, BoardEntity.Type.MINEFIELD, BoardEntity.Type.MINEFIELD
        };

        public Type type = Type.AI;
        public string mode = "standard";
        public int boardWidth = 9;
        public int boardLength = 9;
        public int scenarioId = -1;
        public AI ai = new AI();
        public List<BoardEntity.Type> fleet1 = new List<BoardEntity.Type>(STANDARD_FLEET);
        public List<BoardEntity.Type> fleet2 = new List<BoardEntity.Type>(STANDARD_FLEET);
        /// <summary>
        /// One black hole at (4,4), the centre of the default 9 by 9 board.
        /// </summary>
        public List<BoardPosition> blackHoles = new List<BoardPosition>() { new BoardPosition(4, 4) };
        public List<Preselection> preselected = new List<Preselection>();

        public void PopulateFromJSON(JSONWrapper json)
        {
            // Every key is optional; a missing one keeps the current value.
            type = json.GetEnum("type", type);
            mode = json.GetString("mode", mode);
            boardWidth = json.GetInt("boardWidth", boardWidth);
            boardLength = json.GetInt("boardLength", boardLength);
            scenarioId = json.GetInt("scenarioId", scenarioId);
            JSONWrapper aiJson = json.GetJson("ai");
            if (aiJson != null)
                ai.PopulateFromJSON(aiJson);
            if (json.Has("fleet1"))
                fleet1 = json.GetEnumList<BoardEntity.Type>("fleet1");
            if (json.Has("fleet2"))
                fleet2 = json.GetEnumList<BoardEntity.Type>("fleet2");
            if (json.Has("blackHoles"))
            {
                // Cleared first so the default black hole is dropped whenever the key is present.
                blackHoles.Clear();
                json.Get("blackHoles", ref blackHoles);
            }
            json.Get("preselected", ref preselected);
        }

        public string ConvertToJSON()
        {
            JSONWrapper data = new JSONWrapper();
            data.Put("type", type);
            data.Put("mode", mode);
            data.Put("boardWidth", boardWidth);
            data.Put("boardLength", boardLength);
            data.Put("scenarioId", scenarioId);
            data.Put("ai", ai);
            data.Put("fleet1", fleet1);
            data.Put("fleet2", fleet2);
            data.Put("blackHoles", blackHoles);
            data.Put("preselected", preselected);
            return data.ConvertToJSON();
        }
    }
}
