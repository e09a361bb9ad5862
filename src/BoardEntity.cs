/*
 * Holds one piece's type, owner, tile and state, and looks up its power, name and description in
 * tables indexed by its Type. GetMoves works out the single steps from a tile. Pieces step one
 * tile in the four straight directions; fighters and pieces treated as unknown go as far as the
 * line allows. CollectTurnActions chains steps through black holes into whole moves. All move code
 * reads Game.instance for the board, the current prompt and the turn action in progress, so a game
 * must be running. The JSON methods write and read the same keys, with the owner stored as a
 * player id or -1.
 */
using System.Collections.Generic;

/// <summary>
/// A piece on the board: a ship, a minefield or a neutral black hole. position is null while the
/// piece waits in its placement selection slot.
/// </summary>
public class BoardEntity : IJSONEntity, IJSONEncodable
{
    /// <summary>
    /// The numeric value of each member indexes POWERS, NAMES and DESCRIPTIONS, so a new or
    /// reordered member needs matching entries in all three arrays, or lookups return another
    /// type's data or throw.
    /// </summary>
    public enum Type
    {
        COMMAND_SHIP,
        DOOMSTAR,
        DREADNOUGHT,
        BATTLE_CRUISER,
        CARRIER,
        HEAVY_FIGHTER,
        LIGHT_FIGHTER,
        SEARCHER,
        MINEFIELD,
        BLACK_HOLE
    }

    public enum State
    {
        ALIVE,
        DESTROYED
    }

    public enum PowerType
    {
        ATTACK,
        DEFENCE
    }

    /// <summary>
    /// Indexed by (int)type: DOOMSTAR (1) gives 7, MINEFIELD (8) gives 8 and BLACK_HOLE (9) gives
    /// 0.
    /// </summary>
    static readonly int[] POWERS = { 1, 7, 6, 5, 4, 3, 2, 1, 8, 0 };
    static readonly string[] NAMES = { "Command Ship", "Doomstar", "Dreadnought", "Battle Cruiser", "Carrier", "Heavy Fighter", "Light Fighter", "Searcher", "Minefield", "Black Hole" };
    static readonly string[] DESCRIPTIONS = {
        "Power 1. Lose it and you lose the game. Moves one tile.",
        "Power 7. The strongest ship in the fleet. Moves one tile.",
        "Power 6. A heavy warship. Moves one tile.",
        "Power 5. A solid line ship. Moves one tile.",
        "Power 4. Moves one tile and is the only ship that can clear a minefield.",
        "Power 3. Flies any number of empty tiles in a straight line.",
        "Power 2. Flies in straight lines and passes over minefields, but must then continue on.",
        "Power 1. Activate it to reveal the enemy ships next to it. Moves one tile.",
        "Never moves. Destroys every attacker except a Carrier or a passing Light Fighter.",
        "Carries a move on: a ship entering it continues its move from here."
    };

    public int uid;
    public Type type;
    public Player owner;
    public BoardPosition position;
    /// <summary>
    /// Board's placement methods refuse to move or remove a piece while this is set.
    /// </summary>
    public BoardPosition preselectedPosition;
    public State state = State.ALIVE;
    /// <summary>
    /// Seen by both players, after a fight or a searcher's reveal.
    /// </summary>
    public bool isRevealed;
    /// <summary>
    /// Moved more than one tile, so the opponent knows it is a fighter.
    /// </summary>
    public bool isKnownFighter;
    /// <summary>
    /// Board.GetBoardEntitiesByPosition skips pieces with this set, so they neither block nor can
    /// be attacked in GetMoves' line checks.
    /// </summary>
    public bool aiIsBeingIgnored;

    /// <summary>
    /// A null value here sends the piece back to its selection slot on ResetToOriginalPosition.
    /// </summary>
    BoardPosition originalPosition;

    public BoardEntity()
    {
    }

    public BoardEntity(int uid, Type type, Player owner)
    {
        this.uid = uid;
        this.type = type;
        this.owner = owner;
    }

    public void SetPosition(BoardPosition position)
    {
        // Stores a clone, so later changes to the caller's object leave this piece's position
        // untouched.
        this.position = position == null ? null : position.Clone();
    }

    public void StoreOriginalPosition()
    {
        originalPosition = position;
    }

    public void ResetToOriginalPosition()
    {
        SetPosition(originalPosition);
    }

    public int GetPower(PowerType powerType)
    {
        // A minefield attacks with 0 but defends with its table value of 8.
        if (type == Type.MINEFIELD && powerType == PowerType.ATTACK)
            return 0;
        return POWERS[(int)type];
    }

    /// <summary>
    /// The true power when the AI can see the piece, the fighters' average for a known fighter,
    /// else the average it is given.
    /// </summary>
    public float EstimatePowerByAI(PowerType powerType, float averagePower)
    {
        if (CanPlayerSee(AILogic.aiPlayer))
            return GetPower(powerType);
        if (isKnownFighter)
            return (POWERS[(int)Type.HEAVY_FIGHTER] + POWERS[(int)Type.LIGHT_FIGHTER]) / 2f;
        return averagePower;
    }

    public bool CanPlayerSee(Player player)
    {
        // Pieces without an owner, such as black holes, are visible to every player.
        return owner == null || owner == player || isRevealed;
    }

    public bool IsAlive()
    {
        return state == State.ALIVE;
    }

    public bool IsFighter()
    {
        return type == Type.HEAVY_FIGHTER || type == Type.LIGHT_FIGHTER;
    }

    public bool IsCommandShip()
    {
        return type == Type.COMMAND_SHIP;
    }

    public bool IsMinefield()
    {
        return type == Type.MINEFIELD;
    }

    public string GetName()
    {
        return NAMES[(int)type];
    }

    public string GetDescription()
    {
        return DESCRIPTIONS[(int)type];
    }

    /// <summary>
    /// The next steps of a move. With no fromPosition they start at the piece's tile (or, while a
    /// fighter must retreat, lead back to where it started the turn); from a given position they
    /// go on only when a black hole stands there. Black holes in usedBlackHoleUIds (by default the
    /// ones the current move went through) are not entered again.
    /// </summary>
    public List<TurnActionMove> GetPossibleActionMoves(bool asUnknown = false, List<int> usedBlackHoleUIds = null, BoardPosition fromPosition = null)
    {
        return GetMoves(asUnknown, usedBlackHoleUIds, fromPosition, false);
    }

    /// <summary>
    /// What a piece the AI cannot see might do: it could be a fighter.
    /// </summary>
    public List<TurnActionMove> GetUnknownPossibleActionMoves()
    {
        return GetMoves(true, null, null, true);
    }

    /// <summary>
    /// Every whole move, as one TurnAction each, following black holes to where the move ends.
    /// isNextTurn ignores the current turn's prompt and works from the piece's tile.
    /// </summary>
    public List<TurnAction> GetAllPossibleMoveTurnActions(bool isNextTurn = false)
    {
        List<TurnAction> turnActions = new List<TurnAction>();
        // An empty used list rather than null keeps GetMoves from seeding it with the current turn
        // action's black holes, so the search starts fresh.
        CollectTurnActions(turnActions, new List<TurnActionMove>(), null, new List<int>(), isNextTurn);
        return turnActions;
    }

    void CollectTurnActions(List<TurnAction> turnActions, List<TurnActionMove> path, BoardPosition fromPosition, List<int> usedBlackHoleUIds, bool isNextTurn)
    {
        foreach (TurnActionMove move in GetMoves(false, usedBlackHoleUIds, fromPosition, isNextTurn))
        {
            List<TurnActionMove> newPath = new List<TurnActionMove>(path) { move };
            // A step ending on a black hole continues from that tile. The uid list is copied per
            // branch so sibling branches don't share entries. Each level adds one uid that can't
            // be entered again, so the depth is bounded by the number of black holes.
            if (move.blackHoleUId >= 0)
            {
                CollectTurnActions(turnActions, newPath, move.endPosition, new List<int>(usedBlackHoleUIds) { move.blackHoleUId }, isNextTurn);
            }
            else
            {
                // Only the retreat-prompt branch of GetMoves produces a retreat move, and it has
                // no black hole, so it always ends here.
                TurnAction turnAction = new TurnAction(move.isRetreat ? TurnAction.Type.RETREAT : TurnAction.Type.MOVE, this);
                turnAction.subMoves = newPath;
                turnActions.Add(turnAction);
            }
        }
    }

    List<TurnActionMove> GetMoves(bool asUnknown, List<int> usedBlackHoleUIds, BoardPosition fromPosition, bool ignorePrompt)
    {
        List<TurnActionMove> moves = new List<TurnActionMove>();
        Game game = Game.instance;
        Board board = game.board;
        // Dead pieces, ownerless black holes, minefields and pieces still in their selection slot
        // never move.
        if (!IsAlive() || owner == null || IsMinefield() || position == null)
            return moves;

        if (fromPosition == null)
        {
            // Only the owner, during the fighter-retreat prompt, gets the single retreat step back
            // to the turn's start tile. If that tile is unknown, no moves are given.
            if (!ignorePrompt && game.currentMovePromptType == Game.MovePromptType.CHOOSE_FIGHTER_RETREAT && game.currentPlayerId == owner.id)
            {
                BoardPosition startPosition = game.GetTurnStartPosition(this);
                if (startPosition != null)
                    moves.Add(new TurnActionMove(this, startPosition, -1, true));
                return moves;
            }
            fromPosition = position;
        }
        else if (board.GetBlackHoleAt(fromPosition) == null)
        {
            // A continuation exists only from a black hole tile; any other given position yields
            // no steps.
            return moves;
        }

        if (usedBlackHoleUIds == null)
        {
            usedBlackHoleUIds = new List<int>();
            // The black holes already crossed by this piece's move in progress are excluded, so a
            // move can't loop through the same hole.
            if (game.currentTurnAction != null && game.currentTurnAction.boardEntity == this)
                game.currentTurnAction.subMoves.ForEach(move => usedBlackHoleUIds.Add(move.blackHoleUId));
        }

        Player opponent = owner.GetOpponent();
        // On a 10 by 8 board a fighter's range is 10; the board-edge check ends each line sooner.
        int range = (IsFighter() || asUnknown) ? System.Math.Max(board.width, board.length) : 1;
        int[,] directions = { { 0, 1 }, { 0, -1 }, { 1, 0 }, { -1, 0 } };
        for (int d = 0; d < 4; d++)
        {
            for (int step = 1; step <= range; step++)
            {
                BoardPosition target = new BoardPosition(fromPosition.x + directions[d, 0] * step, fromPosition.y + directions[d, 1] * step);
                if (!board.IsOnBoard(target))
                    break;

                BoardEntity blackHole = board.GetBlackHoleAt(target);
                if (blackHole != null)
                {
                    // A black hole ends the line whether or not it can be entered; an already used
                    // one is simply not offered.
                    if (!usedBlackHoleUIds.Contains(blackHole.uid))
                        moves.Add(new TurnActionMove(this, target, blackHole.uid));
                    break;
                }
                // An enemy tile is offered as a target, but the line stops there, so nothing
                // beyond it is reachable.
                if (board.GetBoardEntityByPositionAndPlayer(target, opponent) != null)
                {
                    moves.Add(new TurnActionMove(this, target));
                    break;
                }
                // A friendly piece blocks the line before its tile; the moving piece itself is
                // excluded, since it may lie on a line followed out of a black hole.
                if (board.GetBoardEntitiesByPositionAndPlayer(target, owner).Exists(entity => entity != this))
                    break;
                // The piece's own tile is never offered, but a line from a black hole may pass
                // over it to tiles beyond.
                if (target != position)
                    moves.Add(new TurnActionMove(this, target));
            }
        }
        return moves;
    }

    public void PopulateFromJSON(JSONWrapper json)
    {
        uid = json.GetInt("uid");
        type = json.GetEnum("type", Type.COMMAND_SHIP);
        state = json.GetEnum("state", State.ALIVE);
        isRevealed = json.GetBool("revealed");
        isKnownFighter = json.GetBool("knownFighter");
        int ownerId = json.GetInt("owner", -1);
        // A missing owner key, or no running game, leaves the piece ownerless. Otherwise the id
        // indexes Game.instance.players, matching what ConvertToJSON writes.
        owner = ownerId >= 0 && Game.instance != null ? Game.instance.players[ownerId] : null;
        JSONWrapper pos = json.GetJson("position");
        if (pos != null)
        {
            // A missing position key leaves the current value in place rather than clearing it;
            // the same holds for preselected.
            position = new BoardPosition();
            position.PopulateFromJSON(pos);
        }
        pos = json.GetJson("preselected");
        if (pos != null)
        {
            preselectedPosition = new BoardPosition();
            preselectedPosition.PopulateFromJSON(pos);
        }
    }

    public string ConvertToJSON()
    {
        JSONWrapper data = new JSONWrapper();
        data.Put("uid", uid);
        data.Put("type", type);
        data.Put("state", state);
        data.Put("revealed", isRevealed);
        data.Put("knownFighter", isKnownFighter);
        // -1 marks an ownerless piece, which PopulateFromJSON reads back as null.
        data.Put("owner", owner == null ? -1 : owner.id);
        data.Put("position", position);
        data.Put("preselected", preselectedPosition);
        return data.ConvertToJSON();
    }

    public override string ToString()
    {
        return "BoardEntity " + uid + " " + type + " of " + (owner == null ? "nobody" : owner.name) + " at " + position + " " + state;
    }
}
