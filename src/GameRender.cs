/*
 * Init must be given a loaded game. It first calls Clear, then creates one render per tile, per
 * fleet-type slot, per axis label and per board entity, and subscribes to the game's submit and
 * replay events and the board's selection event. From then on Update polls the game every frame:
 * it catches the change out of placement by comparing with lastState, drives entity renders and
 * the DEV AI overlay outside placement, and recomputes every tile's base state. Clear undoes Init,
 * unsubscribing before destroying, so the same instance can be set up again for another game.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the 3D board of a loaded game (tiles, placement slots, axis labels, ship renders) and
/// keeps it in step with the game: tile ownership states, ship moves, explosions, the camera
/// fly-in when play starts and the replay of the last move.
/// </summary>
public class GameRender : MonoBehaviour
{
    /// <summary>
    /// World units per board cell: tile (x, y) sits at (x * TILE_SIZE, 0, y * TILE_SIZE), so tile
    /// (2, 3) is at (10.6, 0, 15.9).
    /// </summary>
    public const float TILE_SIZE = 5.3f;

    /// <summary>
    /// Set in Awake, so other code reaches whichever GameRender woke last.
    /// </summary>
    public static GameRender instance;

    public BoardTileRender boardTilePrefab;
    public BoardAxisLabelRender axisLabelPrefab;
    public BoardEntityRender boardEntityPrefab;
    /// <summary>
    /// GetShipModelPrefab searches this array by type and falls back to its first entry, so it must
    /// hold at least one prefab.
    /// </summary>
    public ShipBaseRender[] shipModelPrefabs;

    public Material hiddenP1Material;
    public Material hiddenP2Material;

    private Game game;
    /// <summary>
    /// Indexed [x, y] like board.tiles; it is null before Init and after Clear, and every reader
    /// checks for that.
    /// </summary>
    private BoardTileRender[,] tileRenders;
    /// <summary>
    /// Filled only during placement, with one entry per entity type that my fleet holds.
    /// </summary>
    private Dictionary<BoardEntity.Type, BoardTileRender> slotRenders = new Dictionary<BoardEntity.Type, BoardTileRender>();
    private List<BoardAxisLabelRender> axisLabelRenders = new List<BoardAxisLabelRender>();
    private List<BoardEntityRender> entityRenders = new List<BoardEntityRender>();
    /// <summary>
    /// Tiles now carrying the DEV AI overlay; UpdateTileBaseStates gives them AISelected ahead of
    /// every other state.
    /// </summary>
    private HashSet<BoardTileRender> debugAITiles = new HashSet<BoardTileRender>();
    /// <summary>
    /// The state seen on the previous frame, so Update acts only once on the change out of
    /// placement.
    /// </summary>
    private Game.State lastState;

    private void Awake()
    {
        instance = this;
    }

    public void Init(Game game)
    {
        // Clearing first drops the renders and event handlers of any earlier game, so calling Init
        // twice does not add the handlers twice.
        Clear();
        this.game = game;
        // Seeded with the current state, so a game that starts already in progress does not
        // trigger the placement-ended path in Update.
        lastState = game.state;
        Board board = game.board;

        tileRenders = new BoardTileRender[board.width, board.length];
        for (int x = 0; x < board.width; x++)
        {
            for (int y = 0; y < board.length; y++)
            {
                BoardTileRender tileRender = CreateTileRender("tile:" + x + "," + y, new Vector3(x * TILE_SIZE, 0, y * TILE_SIZE));
                tileRender.Init(board.tiles[x, y]);
                tileRenders[x, y] = tileRender;
            }
        }

        // One selection slot per type of my fleet, in a row beside my side of the board.
        if (game.state == Game.State.PLACEMENT)
        {
            // For player one the slots go two rows past the far edge, and otherwise two rows
            // before the near edge; an 8-long board gives z = 9 * 5.3 = 47.7 or z = -10.6.
            float slotZ = Player.me.id == PlayerId.PLAYER_ONE ? (board.length + 1) * TILE_SIZE : -2 * TILE_SIZE;
            // i counts only the types that get a slot, so slots sit side by side from x = 0 with
            // no gaps for absent types.
            int i = 0;
            foreach (BoardEntity.Type type in System.Enum.GetValues(typeof(BoardEntity.Type)))
            {
                if (board.GetBoardEntitiesByPlayer(Player.me).Exists(e => e.type == type))
                {
                    BoardTileRender slot = CreateTileRender("slot:" + type, new Vector3(i * TILE_SIZE, 0, slotZ));
                    // A slot has no board tile behind it, hence Init(null).
                    slot.Init(null);
                    slotRenders[type] = slot;
                    i++;
                }
            }
        }

        for (int x = 0; x < board.width; x++)
        {
            // Column 0 is labelled A and column 2 is C; labels sit 0.8 tiles before row 0 so they
            // clear the tiles.
            CreateAxisLabel(((char)('A' + x)).ToString(), new Vector3(x * TILE_SIZE, 0, -0.8f * TILE_SIZE));
        }
        for (int y = 0; y < board.length; y++)
        {
            // Rows are numbered from 1 and their labels sit 0.8 tiles to the left of column 0.
            CreateAxisLabel((y + 1).ToString(), new Vector3(-0.8f * TILE_SIZE, 0, y * TILE_SIZE));
        }

        foreach (BoardEntity boardEntity in board.entities)
        {
            BoardEntityRender entityRender = Instantiate(boardEntityPrefab, transform);
            // Black holes stay on the default layer 0 and every other entity goes on BoardEntity,
            // so anything that filters on that layer skips black holes.
            entityRender.gameObject.layer = boardEntity.type == BoardEntity.Type.BLACK_HOLE ? 0 : LayerMask.NameToLayer("BoardEntity");
            entityRenders.Add(entityRender);
            entityRender.Init(boardEntity, GetShipModelPrefab(boardEntity.type));
        }

        // Clear removes these handlers, and it can only do so while game still points at this
        // game.
        game.onSubmitTurnAction += Game_onSubmitTurnAction;
        game.onReplayLastMove += Game_onReplayLastMove;
        board.onMySelectionUpdated += Board_onMySelectionUpdated;

        // Run once here so the first frame already shows slots and tile states; after that, Update
        // refreshes tile states every frame.
        UpdateSlots();
        UpdateTileBaseStates();
    }

    BoardTileRender CreateTileRender(string objectName, Vector3 position)
    {
        BoardTileRender tileRender = Instantiate(boardTilePrefab, transform);
        tileRender.name = objectName;
        tileRender.gameObject.layer = LayerMask.NameToLayer("BoardTile");
        tileRender.transform.position = position;
        return tileRender;
    }

    void CreateAxisLabel(string label, Vector3 position)
    {
        BoardAxisLabelRender labelRender = Instantiate(axisLabelPrefab, transform);
        labelRender.name = "label:" + label;
        labelRender.transform.position = position;
        labelRender.Init(label);
        axisLabelRenders.Add(labelRender);
    }

    ShipBaseRender GetShipModelPrefab(BoardEntity.Type type)
    {
        foreach (ShipBaseRender modelPrefab in shipModelPrefabs)
        {
            if (modelPrefab.type == type)
            {
                return modelPrefab;
            }
        }
        // No prefab matches the type, so the first prefab is used.
        return shipModelPrefabs[0];
    }

    public Vector3 GetBoardCentre()
    {
        if (game == null)
        {
            return Vector3.zero;
        }
        // The midpoint between the centres of the first and last tiles; an 8 by 10 board gives
        // (18.55, 0, 23.85).
        return new Vector3((game.board.width - 1) * TILE_SIZE / 2f, 0, (game.board.length - 1) * TILE_SIZE / 2f);
    }

    public BoardTileRender GetBoardTileRenderByPosition(BoardPosition position)
    {
        // Gives null instead of throwing when there is no board, the position is null or the
        // position lies outside the grid, so callers can skip off-board steps.
        if (tileRenders == null || position == null || position.x < 0 || position.y < 0 || position.x >= tileRenders.GetLength(0) || position.y >= tileRenders.GetLength(1))
        {
            return null;
        }
        return tileRenders[position.x, position.y];
    }

    public BoardTileRender GetSelectionSlotRender(BoardEntity.Type type)
    {
        BoardTileRender slot;
        // TryGetValue leaves slot null for a type with no slot, which is every type outside
        // placement.
        slotRenders.TryGetValue(type, out slot);
        return slot;
    }

    public BoardEntityRender GetBoardEntityRenderByEntity(BoardEntity boardEntity)
    {
        // Matches by entity reference and gives null when no render holds that entity.
        return entityRenders.Find(r => r.boardEntity == boardEntity);
    }

    public bool IsAnyRenderMoving()
    {
        return entityRenders.Exists(r => r.isMoving);
    }

    public void ClearAllBoardTileRenderStates()
    {
        if (tileRenders == null)
        {
            return;
        }
        // Tiles get a full Reset but slots only a SoftReset, and base states are rebuilt at once
        // instead of on the next Update.
        foreach (BoardTileRender tileRender in tileRenders)
        {
            tileRender.Reset();
        }
        foreach (BoardTileRender slot in slotRenders.Values)
        {
            slot.SoftReset();
        }
        // The tiles were just reset, so the overlay set is emptied to match; UpdateDebugAI fills
        // it again on its next pass.
        debugAITiles.Clear();
        UpdateTileBaseStates();
    }

    public void Clear()
    {
        // Stops any coroutine on this component before its objects are destroyed.
        StopAllCoroutines();
        // Handlers are removed while game still refers to the old game; game is set to null only
        // at the end.
        if (game != null)
        {
            game.onSubmitTurnAction -= Game_onSubmitTurnAction;
            game.onReplayLastMove -= Game_onReplayLastMove;
            game.board.onMySelectionUpdated -= Board_onMySelectionUpdated;
        }
        if (tileRenders != null)
        {
            foreach (BoardTileRender tileRender in tileRenders)
            {
                Destroy(tileRender.gameObject);
            }
        }
        foreach (BoardTileRender slot in slotRenders.Values)
        {
            Destroy(slot.gameObject);
        }
        foreach (BoardAxisLabelRender labelRender in axisLabelRenders)
        {
            Destroy(labelRender.gameObject);
        }
        foreach (BoardEntityRender entityRender in entityRenders)
        {
            Destroy(entityRender.gameObject);
        }
        // A null tileRenders is what makes UpdateTileBaseStates and ClearAllBoardTileRenderStates
        // do nothing.
        tileRenders = null;
        slotRenders.Clear();
        axisLabelRenders.Clear();
        entityRenders.Clear();
        debugAITiles.Clear();
        // With game null, Update returns at once until the next Init.
        game = null;
    }

    private void Game_onSubmitTurnAction()
    {
        // Submitting an action wipes every tile highlight and rebuilds the base states straight
        // away.
        ClearAllBoardTileRenderStates();
    }

    private void Game_onReplayLastMove(Turn turn)
    {
        if (turn == null)
        {
            return;
        }
        foreach (TurnAction action in turn.actions)
        {
            // An action may carry the entity itself or only its uid, which is resolved against the
            // current board.
            BoardEntity boardEntity = action.boardEntity != null ? action.boardEntity : game.board.GetEntityByUId(action.boardEntityUId);
            BoardEntityRender entityRender = GetBoardEntityRenderByEntity(boardEntity);
            BoardTileRender startRender = GetBoardTileRenderByPosition(action.startPosition);
            // An action is skipped entirely, not replayed in part, if its entity or start tile has
            // no render or it has no steps.
            if (entityRender == null || startRender == null || action.subMoves.Count == 0)
            {
                continue;
            }
            // Steps that end off the board are dropped, so the path can be shorter than subMoves:
            // three steps with the second off the grid give two points.
            List<Vector3> points = new List<Vector3>();
            foreach (TurnActionMove move in action.subMoves)
            {
                BoardTileRender moveRender = GetBoardTileRenderByPosition(move.endPosition);
                if (moveRender != null)
                {
                    points.Add(moveRender.transform.position);
                }
            }
            // Replay begins at the start tile's centre, wherever the render is now, and then
            // follows each step's tile centre.
            entityRender.Replay(startRender.transform.position, points);
        }
    }

    private void Board_onMySelectionUpdated()
    {
        foreach (BoardEntityRender entityRender in entityRenders)
        {
            // A change to my selection can alter how each entity shows, so every entity render
            // refreshes, even in placement when Update does not drive them.
            entityRender.CustomUpdate();
        }
        UpdateSlots();
    }

    /// <summary>
    /// A slot is there only while a ship of its type waits to be placed.
    /// </summary>
    void UpdateSlots()
    {
        foreach (KeyValuePair<BoardEntity.Type, BoardTileRender> pair in slotRenders)
        {
            // A slot is shown only in placement while GetUnplacedSelectionEntities still returns
            // an entity of its type for me; once placement ends, every slot hides.
            bool isNeeded = game.state == Game.State.PLACEMENT && game.board.GetUnplacedSelectionEntities(Player.me, pair.Key).Count > 0;
            // SetActive is called only when the state changes, because this runs on every
            // selection update.
            if (pair.Value.gameObject.activeSelf != isNeeded)
            {
                pair.Value.gameObject.SetActive(isNeeded);
            }
        }
    }


    /// <summary>
    /// In placement my free deployment tiles are marked and occupied ones plain, as InputManager
    /// sets them; in play tiles show my ships, the enemy ships I can see and the black holes.
    /// </summary>
    void UpdateTileBaseStates()
    {
        if (tileRenders == null)
        {
            return;
        }
        bool isPlacement = game.state == Game.State.PLACEMENT;
        // Outside placement the set is empty, so no tile can get a placement state.
        HashSet<BoardPosition> freePlacementPositions = new HashSet<BoardPosition>(isPlacement ? game.board.GetSelectionPositions(Player.me) : new List<BoardPosition>());
        foreach (BoardTileRender tileRender in tileRenders)
        {
            BoardTileRender.BaseState state = BoardTileRender.BaseState.None;
            bool hasMine = false, hasVisibleEnemy = false, hasBlackHole = false;
            foreach (BoardEntity boardEntity in game.board.GetBoardEntitiesByPosition(tileRender.boardPosition))
            {
                // Dead entities count toward no state.
                if (!boardEntity.IsAlive())
                    continue;
                if (boardEntity.type == BoardEntity.Type.BLACK_HOLE)
                    hasBlackHole = true;
                else if (boardEntity.owner == Player.me)
                    hasMine = true;
                else if (!isPlacement && boardEntity.CanPlayerSee(Player.me))
                    hasVisibleEnemy = true;
            }
            // Order sets priority: AI overlay, black hole, placement, my ship, then visible enemy.
            // In play, a tile holding both my ship and a visible enemy shows as mine. In placement
            // the ships on a tile are ignored and only my free selection positions are marked.
            if (debugAITiles.Contains(tileRender))
                state = BoardTileRender.BaseState.AISelected;
            else if (hasBlackHole)
                state = BoardTileRender.BaseState.Neutral;
            else if (isPlacement)
                state = freePlacementPositions.Contains(tileRender.boardPosition) ? BoardTileRender.GetMyBasePlacementState() : BoardTileRender.BaseState.None;
            else if (hasMine)
                state = BoardTileRender.GetMyBaseState();
            else if (hasVisibleEnemy)
                state = BoardTileRender.GetOpponentBaseState();
            // Set on every tile every frame, whether or not its state changed.
            tileRender.SetBaseState(state);
        }
    }

    /// <summary>
    /// DEV builds show the AI's scored moves on their tiles while it waits for confirmation.
    /// </summary>
    void UpdateDebugAI()
    {
        // Shown only in a DEV build, in an AI game in progress, on the AI's turn, while no turn
        // action is being processed.
        bool isShown = ResourceSingleton<DoomstarSettings>.Instance.buildType == DoomstarSettings.BuildType.DEV
            && game.settings.type == Game.Type.AI && game.state == Game.State.IN_PROGRESS
            && !game.IsMyTurn() && !game.isProcessingTurnAction;
        if (!isShown)
        {
            // When the overlay goes off, each marked tile's AI data is reset once; the set then
            // stays empty, so later frames skip this.
            if (debugAITiles.Count > 0)
            {
                foreach (BoardTileRender tileRender in debugAITiles)
                    tileRender.ResetDebugAI();
                debugAITiles.Clear();
            }
            return;
        }
        // Worst first, so the best move for a tile is the one left written on it.
        for (int i = AILogic.allPossibleTurnActions.Count - 1; i >= 0; i--)
        {
            TurnAction action = AILogic.allPossibleTurnActions[i];
            // Moves with no steps, or whose entity has no entry in entityPossibleTurnActions, are
            // not shown.
            if (action.subMoves.Count == 0 || !AILogic.entityPossibleTurnActions.ContainsKey(action.boardEntity))
                continue;
            // The move is shown on the tile where its last step ends, not where it starts.
            BoardTileRender tileRender = GetBoardTileRenderByPosition(action.subMoves[action.subMoves.Count - 1].endPosition);
            BoardTile tile = tileRender != null ? tileRender.boardTile : null;
            BoardEntity e = action.boardEntity;
            // A move is shown only if its end tile holds all six AI scores for this entity.
            if (tile == null || !tile.aiEstimatedDefence.ContainsKey(e) || !tile.aiSubsequentDanger.ContainsKey(e) || !tile.aiSubsequentAttackingPotential.ContainsKey(e)
                || !tile.aiAttackingPower.ContainsKey(e) || !tile.aiDefendingPower.ContainsKey(e) || !tile.aiBlackHolesUsedPosition.ContainsKey(e))
                continue;
            tileRender.PopulateDebugAIMove(e, action);
            // This runs every frame while the overlay is shown, and the set keeps each tile listed
            // once.
            debugAITiles.Add(tileRender);
        }
    }

    private void Update()
    {
        if (game == null)
        {
            return;
        }
        // Only the change out of placement triggers work here; any other change just updates
        // lastState.
        if (game.state != lastState)
        {
            bool wasPlacement = lastState == Game.State.PLACEMENT;
            lastState = game.state;
            if (wasPlacement)
            {
                // Slots hide first, then tiles lose their placement highlights, and then the
                // camera starts its game-start move.
                UpdateSlots();
                ClearAllBoardTileRenderStates();
                CameraManager.instance.OnGameStarted();
            }
        }
        // During placement, entity renders refresh only on selection updates, not every frame.
        if (game.state != Game.State.PLACEMENT)
        {
            foreach (BoardEntityRender entityRender in entityRenders)
            {
                entityRender.CustomUpdate();
            }
            UpdateDebugAI();
        }
        // Runs every frame in every state, so tile states follow board changes without any event.
        UpdateTileBaseStates();
    }
}
