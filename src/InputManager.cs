/*
 * Turns mouse and keyboard input into board actions each frame. Update stops early while there is
 * no Game or any window is open, maps Escape to cancel or pause, marks a left release as a click
 * or double click, and dispatches on the game state. PLACEMENT goes to
 * ProcessBoardEntityInteraction, which drags, swaps and click-places my entities. IN_PROGRESS
 * selects an entity, marks its options and chains steps through AddSequenceEntry until a repeat
 * press submits. Selection, options and drag progress persist in fields across frames.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it stays null until this component has woken; a second InputManager
    /// would replace it.
    /// </summary>
    public static InputManager instance;

    public GameUIManager gameUIManager;

    public Camera cam;

    /// <summary>
    /// In IN_PROGRESS this is the hovered tile, cleared each frame; in PLACEMENT it is the drop or
    /// click-placement target.
    /// </summary>
    private BoardTileRender currentBoardTileRender;


    /// <summary>
    /// Update only ever passes Placement; Cheat skips placement rules and moves a dragged entity
    /// onto any tile holding no entity.
    /// </summary>
    private enum BoardEntityMovementMode
    {
        Placement,
        Cheat
    }

    private BoardEntityRender currentSpecialBoardEntityRender; // for detecting entity cycle with 2 entities
    /// <summary>
    /// Entity picked up by a press in placement; non-null means a drag is under way, and every
    /// release clears it.
    /// </summary>
    private BoardEntityRender draggingBoardEntityRender;
    /// <summary>
    /// Unplaced entity chosen for click placement; a later press on empty space tries to place it
    /// on currentBoardTileRender.
    /// </summary>
    private BoardEntityRender selectedPlacementBoardEntityRender;
    /// <summary>
    /// Selection tile marked by a quick click; unmarked when the next press lands on an entity.
    /// </summary>
    private BoardTileRender placementSelectedBoardTileRender;
    /// <summary>
    /// Position the dragged entity held when picked up; a displaced occupant is moved here, so the
    /// two swap.
    /// </summary>
    private BoardPosition placementDraggingBoardEntityPreviousPosition;
    /// <summary>
    /// Occupant pushed aside by the drag, and the position it returns to once the cursor leaves its
    /// tile.
    /// </summary>
    private BoardEntity displacedBoardEntity;
    private BoardPosition displacedBoardEntityPreviousPosition;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Offset from the floor hit to the entity at press time, so a dragged entity keeps its place
    /// relative to the cursor.
    /// </summary>
    private Vector3 draggingBoardEntityRenderPositionDiff = new Vector3();

    /// <summary>
    /// Own entity whose move is being built; it is set whenever possibleSequenceEntries is filled,
    /// and AddSequenceEntry relies on it.
    /// </summary>
    private BoardEntity movingEntity = null;
    private float lastMouseDownTime, lastMouseUpTime;
    /// <summary>
    /// Moves offered from the current position; a press on a tile matching one's endPosition adds
    /// that move as the next step.
    /// </summary>
    List<TurnActionMove> possibleSequenceEntries = new List<TurnActionMove>();
    /// <summary>
    /// Cleared at the top of every Update, so each is true only in the frame of the release that
    /// earned it.
    /// </summary>
    bool isValidClick, isValidDoubleClick;
    BoardTileRender lastClickedBoardTileRender;
    /// <summary>
    /// Set when a press places the click-selected entity; the following release reads it and then
    /// clears it.
    /// </summary>
    bool hasSuccessfullyClickPlaced;

    /// <summary>
    /// Casts from the cursor through cam against the BoardEntity layer only; a hit on an object
    /// lacking BoardEntityRender still returns true with a null out value.
    /// </summary>
    bool GetBoardEntityAtScreenPosition(out BoardEntityRender boardEntityRender)
    {
        RaycastHit hitPoint;
        if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hitPoint, float.MaxValue, (1 << LayerMask.NameToLayer("BoardEntity"))))
        {
            if (hitPoint.transform)
            {
                boardEntityRender = hitPoint.transform.gameObject.GetComponent<BoardEntityRender>();
                return true;
            }
        }
        boardEntityRender = null;
        return false;
    }
    /// <summary>
    /// Same cast against the BoardTile layer, giving the tile render under the cursor or null.
    /// </summary>
    bool GetBoardTileAtScreenPosition(out BoardTileRender boardTileRender)
    {
        RaycastHit hitPoint;
        if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hitPoint, float.MaxValue, (1 << LayerMask.NameToLayer("BoardTile"))))
        {
            if (hitPoint.transform)
            {
                boardTileRender = hitPoint.transform.gameObject.GetComponent<BoardTileRender>();
                return true;
            }
        }
        boardTileRender = null;
        return false;
    }
    /// <summary>
    /// World point where the cursor ray meets the Floor layer; Vector3.zero and false on a miss.
    /// </summary>
    bool GetFloorPositionAtScreenPosition(out Vector3 position)
    {
        RaycastHit hitPoint;
        if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hitPoint, float.MaxValue, (1 << LayerMask.NameToLayer("Floor"))))
        {
            if (hitPoint.transform)
            {
                position = hitPoint.point;
                return true;
            }
        }
        position = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Commits an offered move as the next step. Every offered tile loses its mark, then the chosen
    /// tile takes my path state. Marking after the loop matters: the chosen tile is itself an
    /// offered one and would otherwise be reset to None.
    /// </summary>
    private void AddSequenceEntry(TurnActionMove newSequenceEntry)
    {
        // clear all the path
        foreach (var pSequenceEntry in possibleSequenceEntries)
        {
            var boardTileRender = GameRender.instance.GetBoardTileRenderByPosition(pSequenceEntry.endPosition);
            boardTileRender.SetPathState(BoardTileRender.PathState.None, null);
        }

        possibleSequenceEntries.Clear();
        // The picked step shows as part of my path until the move is played or cancelled.
        GameRender.instance.GetBoardTileRenderByPosition(newSequenceEntry.endPosition).SetPathState(BoardTileRender.GetMyPathState(), null);
        // The caller then recomputes the options from this step's end position.
        Game.instance.AddTurnActionMove(movingEntity, newSequenceEntry);
    }
    /// <summary>
    /// Drops the chosen entity and its options and clears the pending turn action in Game. It does
    /// not clear tile path states itself. The HUD calls it once a turn action is submitted.
    /// </summary>
    public void ResetCurrentTurnSequence()
    {
        currentSpecialBoardEntityRender = null;
        movingEntity = null;
        gameUIManager.OnSelectedBoardEntity(null);
        //clear all the path
        possibleSequenceEntries.Clear();
        Game.instance.ClearCurrentTurnAction();
    }

    private void Update()
    {
        if (Game.instance == null)
        {
            return;
        }

        // Any open window stops all handling here, Escape included.
        if (MiroRix.UI.WindowManager.instance.GetCurrentWindows().Count > 0)
        {
            return;
        }

        // Escape first drops a pending turn action; only with none pending, or outside
        // IN_PROGRESS, does it pause. Either way no click is processed this frame.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (Game.instance.state == Game.State.IN_PROGRESS && Game.instance.currentTurnAction != null)
            {
                ResetCurrentTurnSequence();
            }
            else
            {
                MiroRix.UI.WindowManager.instance.OpenWindow<GamePausedWindow>();
            }
            return;
        }

        //mouse up / down check
        isValidClick = false; isValidDoubleClick = false;
        if (Input.GetMouseButtonDown(0))
            lastMouseDownTime = Time.time;
        if (Input.GetMouseButtonUp(0))
        {
            BoardTileRender tile;
            GetBoardTileAtScreenPosition(out tile);
            // A release on the previous release's tile within 0.7 s is a double click; otherwise a
            // release within 0.4 s of its press is a click. Press at 10.0, release at 10.3: click;
            // another release there at 10.8: double click. Two releases off the board also match,
            // both tiles being null.
            if (tile == lastClickedBoardTileRender && (Time.time - lastMouseUpTime < 0.7f))
                isValidDoubleClick = true;
            else if (Time.time - lastMouseDownTime < 0.4f)
            {
                isValidClick = true;
            }
            // Stored on every release, hit or miss, for the next double-click test.
            lastClickedBoardTileRender = tile;
            lastMouseUpTime = Time.time;
        }

        switch (Game.instance.state)
        {
            case Game.State.PLACEMENT:
                ProcessBoardEntityInteraction(BoardEntityMovementMode.Placement);
                break;

            case Game.State.IN_PROGRESS:
                {
                    if (OverlayUIManager.instance.devPanel.gameObject.activeSelf)
                    {
                        return;
                    }

                    BoardEntityRender boardEntityRender;

                    // Left Shift logs the entity under the cursor even off turn, since the turn
                    // checks come later.
                    if (Input.GetKeyDown(KeyCode.LeftShift))
                    {
                        if (GetBoardEntityAtScreenPosition(out boardEntityRender))
                        {
                            Debug.Log("BoardEntity:" + boardEntityRender.boardEntity.ToString());
                        }
                    }

                    // Hover is cleared every frame and set again below while the cursor rests on a
                    // tile, so the highlight follows the cursor.
                    if (currentBoardTileRender != null && currentBoardTileRender.hoverState != BoardTileRender.HoverState.None)
                    {
                        currentBoardTileRender.SetHoverState(BoardTileRender.HoverState.None);
                        currentBoardTileRender = null;
                    }

                    if (Game.instance.isProcessingTurnAction)
                    {
                        return;
                    }
                    if (Game.instance.IsGameOver())
                    {
                        return;
                    }
                    if (!Game.instance.IsMyTurn())
                    {
                        return;
                    }

                    bool isSpecialStack = false;

                    // Determine if it's the special entityy
                    var boardEntityToAct = Game.instance.GetValidBoardEntitiesToAct(Player.me);
                    // Tile selection below only takes a tile holding one of my entities, so two
                    // actable entities sharing a position are told apart by raycasting the entity
                    // itself.
                    if (boardEntityToAct.Count == 2 && boardEntityToAct[0].boardEntity.position == boardEntityToAct[1].boardEntity.position)
                    {
                        isSpecialStack = true;

                        // if special entity
                        if (GetBoardEntityAtScreenPosition(out boardEntityRender) && Input.GetMouseButtonDown(0))
                        {
                            // Selection is dropped before the hit is checked, so pressing any
                            // other entity leaves currentSpecialBoardEntityRender null.
                            ResetCurrentTurnSequence();

                            // Only one of the two stacked entities is accepted; the return keeps
                            // this press from reaching the tile logic.
                            if (boardEntityToAct.Exists(action => action.boardEntity == boardEntityRender.boardEntity))
                            {
                                currentSpecialBoardEntityRender = boardEntityRender;
                                movingEntity = currentSpecialBoardEntityRender.boardEntity;

                                gameUIManager.OnSelectedBoardEntity(movingEntity);

                                possibleSequenceEntries = movingEntity.GetPossibleActionMoves();
                                foreach (var pSequenceEntry in possibleSequenceEntries)
                                {
                                    var boardTileRender = GameRender.instance.GetBoardTileRenderByPosition(pSequenceEntry.endPosition);
                                    boardTileRender.SetPathState(BoardTileRender.PathState.Valid, null);
                                }

                                // return here to not do the rest.
                                return;
                            }
                        }
                    }

                    // While the stack has no chosen entity, tile input is ignored; once one is
                    // chosen it is the fallback selection.
                    if (isSpecialStack == false || currentSpecialBoardEntityRender != null)
                    {
                        BoardTileRender boardTileRender;

                        if (GetBoardTileAtScreenPosition(out boardTileRender) && boardTileRender != null)
                        {
                            BoardPosition selectedBoardPosition = boardTileRender.boardPosition;

                            var entities = Game.instance.board.GetBoardEntitiesByPositionAndPlayer(selectedBoardPosition, Player.me);
                            // With none of mine there, an enemy ship on the tile is selected to show
                            // what is known of it.
                            if (entities.Count == 0)
                                entities = Game.instance.board.GetBoardEntitiesByPositionAndPlayer(selectedBoardPosition, Player.me.GetOpponent());
                            // A single entity on the tile wins; with two of mine there Count is 2,
                            // so the stacked choice (or null) stays.
                            BoardEntity selectedBoardEntity = currentSpecialBoardEntityRender != null ? currentSpecialBoardEntityRender.boardEntity : null;
                            if (entities.Count == 1)
                            {
                                selectedBoardEntity = entities[0];
                            }

                            if (Input.GetMouseButtonDown(0))
                            {
                                // A press on the position Game reports as last selected for this
                                // move submits the turn action.
                                if (selectedBoardPosition == Game.instance.GetCurrentMoveLastSelectedPosition())
                                {
                                    Game.instance.SubmitTurnAction();
                                }
                                else
                                {
                                    var possibleSequenceMove = possibleSequenceEntries.Find(obj => obj.endPosition == selectedBoardPosition);
                                    if (possibleSequenceMove == null)
                                    {
                                        // An entity outside the offered moves restarts selection
                                        // on it; any owner's tile is marked selected, but options
                                        // appear only for mine that Game lets move.
                                        if (selectedBoardEntity != null && (selectedBoardPosition != Game.instance.GetCurrentMoveLastSelectedPosition()))
                                        {
                                            ResetCurrentTurnSequence();
                                            gameUIManager.OnSelectedBoardEntity(selectedBoardEntity);

                                            boardTileRender.SetSelectedState(BoardTileRender.SelectedState.Selected);

                                            if (selectedBoardEntity.owner == Player.me)
                                            {
                                                bool canMove = Game.instance.CanMoveBoardEntity(selectedBoardEntity);
                                                if (canMove)
                                                {
                                                    movingEntity = selectedBoardEntity;

                                                    boardTileRender.SetPathState(BoardTileRender.GetMyPathState(), null);

                                                    possibleSequenceEntries = movingEntity.GetPossibleActionMoves();
                                                    foreach (var pSequenceEntry in possibleSequenceEntries)
                                                    {
                                                        var boardTileRenderOther = GameRender.instance.GetBoardTileRenderByPosition(pSequenceEntry.endPosition);
                                                        // The move's black hole, found by its uid, is handed
                                                        // to the tile along with the Valid state.
                                                        var blackHole = Game.instance.board.GetEntityByUId(pSequenceEntry.blackHoleUId);
                                                        // Retreat moves stay in possibleSequenceEntries and
                                                        // can still match a press, but their tiles are not
                                                        // marked.
                                                        if (!pSequenceEntry.isRetreat)
                                                            boardTileRenderOther.SetPathState(BoardTileRender.PathState.Valid, blackHole);
                                                    }
                                                }
                                            }

                                        }
                                        else if (selectedBoardPosition != Game.instance.GetCurrentMoveLastSelectedPosition())
                                        {
                                            // A press with no selectable entity and no offered
                                            // move cancels the sequence.
                                            ResetCurrentTurnSequence();
                                        }
                                    }
                                    else
                                    {
                                        // The step extends the path, and options are recomputed
                                        // from its end so the next press continues from there.
                                        AddSequenceEntry(possibleSequenceMove);
                                        possibleSequenceEntries = movingEntity.GetPossibleActionMoves(false, null, possibleSequenceMove.endPosition);
                                        foreach (var pSequenceEntry in possibleSequenceEntries)
                                        {
                                            if (!pSequenceEntry.isRetreat)
                                            {
                                                var boardTileRenderOther = GameRender.instance.GetBoardTileRenderByPosition(pSequenceEntry.endPosition);
                                                boardTileRenderOther.SetPathState(BoardTileRender.PathState.Valid, null);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No press this frame: hover only, undone at the next frame's
                                // reset.
                                boardTileRender.SetHoverState(BoardTileRender.HoverState.Hover);
                                currentBoardTileRender = boardTileRender;
                            }
                        }
                    }
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Selects an entity without a click, as the tile branch in Update does, but without calling
    /// ResetCurrentTurnSequence first and without passing a black hole to the option tiles.
    /// </summary>
    public void AutoSelectBoardEntity(BoardEntity boardEntity)
    {
        gameUIManager.OnSelectedBoardEntity(boardEntity);

        var boardTileRender = GameRender.instance.GetBoardTileRenderByPosition(boardEntity.position);
        boardTileRender.SetSelectedState(BoardTileRender.SelectedState.Selected);

        if (boardEntity.owner == Player.me)
        {
            bool canMove = Game.instance.CanMoveBoardEntity(boardEntity);
            if (canMove)
            {
                movingEntity = boardEntity;

                boardTileRender.SetPathState(BoardTileRender.GetMyPathState(), null);

                possibleSequenceEntries = movingEntity.GetPossibleActionMoves();
                foreach (var pSequenceEntry in possibleSequenceEntries)
                {
                    if (!pSequenceEntry.isRetreat)
                    {
                        var boardTileRenderOther = GameRender.instance.GetBoardTileRenderByPosition(pSequenceEntry.endPosition);
                        boardTileRenderOther.SetPathState(BoardTileRender.PathState.Valid, null);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Runs the PLACEMENT phase, one mouse phase per frame. A press on an entity starts a drag or
    /// picks an unplaced entity; a press on empty space click-places it. A release drops or returns
    /// the dragged entity and clears drag state. While held, the entity follows the floor and swaps
    /// with occupants; with no button, tiles hover.
    /// </summary>
    void ProcessBoardEntityInteraction(BoardEntityMovementMode mode)
    {
        if (Input.GetMouseButtonDown(0)) // On Mouse Down. For drag to a tile/any clicking event
        {
            BoardEntityRender boardEntityRender;
            if (GetBoardEntityAtScreenPosition(out boardEntityRender))
            {
                if (placementSelectedBoardTileRender != null)
                {
                    placementSelectedBoardTileRender.SetSelectedState(BoardTileRender.SelectedState.Unselected);
                }

                // In Placement, an entity with a preselected position cannot be picked up.
                if (mode == BoardEntityMovementMode.Cheat || boardEntityRender.boardEntity.preselectedPosition == null)
                {
                    draggingBoardEntityRender = boardEntityRender;

                    Vector3 floorPosition;
                    if (GetFloorPositionAtScreenPosition(out floorPosition))
                    {
                        draggingBoardEntityRenderPositionDiff = boardEntityRender.transform.position - floorPosition;
                    }

                    // If there's a board position, then we want to highlight it
                    if (draggingBoardEntityRender.boardEntity.position != null)
                    {
                        currentBoardTileRender = GameRender.instance.GetBoardTileRenderByPosition(draggingBoardEntityRender.boardEntity.position);
                        currentBoardTileRender.SetBaseState(BoardTileRender.GetMyBasePlacementState());

                        placementDraggingBoardEntityPreviousPosition = draggingBoardEntityRender.boardEntity.position;

                        // In Placement the entity leaves its tile for the drag; the release places
                        // it again or returns it to its selection position.
                        if (mode == BoardEntityMovementMode.Placement)
                        {
                            Game.instance.board.RemoveEntityOnPlacementTile(Player.me, draggingBoardEntityRender.boardEntity);
                        }
                    }
                    else //Not in the tile, so we shouldn't care the tile
                    {
                        // An unplaced entity is chosen for click placement only when a tile is
                        // under the cursor; otherwise the out parameter sets
                        // currentBoardTileRender to null.
                        if (GetBoardTileAtScreenPosition(out currentBoardTileRender))
                        {
                            // selected
                            gameUIManager.OnSelectedBoardEntity(draggingBoardEntityRender.boardEntity);
                            selectedPlacementBoardEntityRender = draggingBoardEntityRender;
                            currentBoardTileRender.SetBaseState(BoardTileRender.GetMyBaseState());
                        }
                    }
                    if (mode == BoardEntityMovementMode.Placement)
                    {
                        Game.instance.board.UpdatePlacementBoardEntityQuantities(draggingBoardEntityRender.boardEntity);
                    }
                }
            }
            else if (selectedPlacementBoardEntityRender != null && currentBoardTileRender != null)
            {
                // double click placed
                if (Game.instance.board.PlaceEntityOnSelectionPosition(Player.me, selectedPlacementBoardEntityRender.boardEntity, currentBoardTileRender.boardPosition, true))
                {
                    // The target is the tile last stored by the no-button branch; success lets the
                    // release keep a same-type entity selected.
                    hasSuccessfullyClickPlaced = true;
                    selectedPlacementBoardEntityRender.CustomUpdate();
                    currentBoardTileRender.SetBaseState(BoardTileRender.BaseState.None);
                }
            }
        }
        else if (Input.GetMouseButtonUp(0)) // On Mouse Up. For clicking event and drop onto a tile
        {
            if (draggingBoardEntityRender != null) // Scope is currently dragging an entity
            {
                //Placement selection
                if (isValidClick && mode == BoardEntityMovementMode.Placement)
                {
                    // A quick click drops any earlier tile selection and marks the tile under the
                    // entity only when it has no board position.
                    placementSelectedBoardTileRender = null;
                    if (currentBoardTileRender != null)
                    {
                        if (currentBoardTileRender.boardPosition == null)
                        {
                            placementSelectedBoardTileRender = currentBoardTileRender;
                            placementSelectedBoardTileRender.SetHoverState(BoardTileRender.HoverState.None);
                            placementSelectedBoardTileRender.SetSelectedState(BoardTileRender.SelectedState.Selected);
                        }
                    }
                }

                if (currentBoardTileRender != null)
                {
                    if (mode == BoardEntityMovementMode.Placement)
                    {
                        // On a failed drop the entity is taken off its placement tile and sent
                        // back to its selection position.
                        if (Game.instance.board.PlaceEntityOnSelectionPosition(Player.me, draggingBoardEntityRender.boardEntity, currentBoardTileRender.boardPosition, true))
                        {
                            draggingBoardEntityRender.CustomUpdate();
                            currentBoardTileRender.SetBaseState(BoardTileRender.BaseState.None);
                        }
                        else
                        {
                            Game.instance.board.RemoveEntityOnPlacementTile(Player.me, draggingBoardEntityRender.boardEntity);
                            draggingBoardEntityRender.ResetToSelectionPosition();
                            if (currentBoardTileRender.IsPreSelection())
                            {
                            }

                        }
                    }
                    else if (mode == BoardEntityMovementMode.Cheat)
                    {
                        // Cheat mode moves the entity only onto a tile holding no entity at all.
                        if (Game.instance.board.GetBoardEntitiesByPosition(currentBoardTileRender.boardPosition).Count == 0)
                        {
                            draggingBoardEntityRender.boardEntity.SetPosition(currentBoardTileRender.boardPosition);
                            draggingBoardEntityRender.CustomUpdate();
                        }
                    }

                    currentBoardTileRender.SetHoverState(BoardTileRender.HoverState.None);
                    currentBoardTileRender = null;
                }
                else
                {
                    // Dropped where no tile was hovered: the entity goes back to its selection
                    // position.
                    Game.instance.board.RemoveEntityOnPlacementTile(Player.me, draggingBoardEntityRender.boardEntity);
                    draggingBoardEntityRender.ResetToSelectionPosition();
                }
                Game.instance.board.UpdatePlacementBoardEntityQuantities();
            }
            else
            {
                // Release with no drag keeps the selection only after a successful click
                // placement, passing to the first unplaced entity of that type. Three unplaced,
                // one placed: the first of the remaining two. None left: selection cleared.
                bool resetSelection = true;
                if (selectedPlacementBoardEntityRender != null)
                {
                    if (hasSuccessfullyClickPlaced)
                    {// check it has unplaced board entity.
                        var unplacedSelectionEntities = Game.instance.board.GetUnplacedSelectionEntities(Player.me, selectedPlacementBoardEntityRender.boardEntity.type);
                        if (unplacedSelectionEntities.Count > 0)
                        {
                            selectedPlacementBoardEntityRender = GameRender.instance.GetBoardEntityRenderByEntity(unplacedSelectionEntities[0]);
                            resetSelection = false;
                        }
                    }
                }
                if (resetSelection)
                {
                    gameUIManager.OnSelectedBoardEntity(null);
                    selectedPlacementBoardEntityRender = null;
                }
            }

            // Every release clears drag and displacement state, so the next press starts fresh.
            hasSuccessfullyClickPlaced = false;
            draggingBoardEntityRender = null;
            currentBoardTileRender = null;
            placementDraggingBoardEntityPreviousPosition = null;
            displacedBoardEntityPreviousPosition = null;
            displacedBoardEntity = null;
        }
        else if (draggingBoardEntityRender != null) // Scope in-case not left-clicked and actually dragging an entity
        {
            // Position the render to the position of the mouse
            Vector3 position = Vector3.zero;
            if (GetFloorPositionAtScreenPosition(out position))
            {
                // Lift grows at 2 units per second once the press is older than 0.4 s, capped at
                // 1: 0.5 at 0.65 s, 1 from 0.9 s on.
                float delta = (Time.time - lastMouseDownTime - 0.4f) * 2; /// visual delta
                if (delta < 0)
                {
                    delta = 0;
                }
                position.y += Mathf.Min(delta, 1); /// max 1
                draggingBoardEntityRender.transform.position = position + draggingBoardEntityRenderPositionDiff;

                if (currentBoardTileRender != null && currentBoardTileRender.hoverState != BoardTileRender.HoverState.None)
                {
                    currentBoardTileRender.SetHoverState(BoardTileRender.HoverState.None);
                    currentBoardTileRender = null;
                }

                // Mouse over a board tile, highlight it
                BoardTileRender hoverBoardTileRender;
                // On a tile, the hover is set and my entity there, if any, is looked up for a
                // swap.
                if (GetBoardTileAtScreenPosition(out hoverBoardTileRender))
                {
                    hoverBoardTileRender.SetHoverState(BoardTileRender.HoverState.Hover);
                    // Check if there's a piece on it
                    BoardEntity boardEntity = Game.instance.board.GetBoardEntityByPositionAndPlayer(hoverBoardTileRender.boardPosition, Player.me);

                    // Reset previous position of displaced board entity
                    if (hoverBoardTileRender.boardPosition != displacedBoardEntityPreviousPosition && displacedBoardEntity != draggingBoardEntityRender.boardEntity && displacedBoardEntity != null)
                    {
                        // Cursor has left the displaced occupant's tile: it returns to where it
                        // came from, and the tile it was sent to regains the placement base state.
                        if (displacedBoardEntity.position != null)
                        {
                            GameRender.instance.GetBoardTileRenderByPosition(displacedBoardEntity.position).SetBaseState(BoardTileRender.GetMyBasePlacementState());
                        }

                        displacedBoardEntity.SetPosition(displacedBoardEntityPreviousPosition);
                        GameRender.instance.GetBoardEntityRenderByEntity(displacedBoardEntity).CustomUpdate();
                        displacedBoardEntity = null;
                        // Clearing boardEntity defers a swap with the new tile's occupant to the
                        // next frame.
                        boardEntity = null;
                    }

                    // If we have a valid board entity, move it to initial position
                    if ((boardEntity != null) && (boardEntity != draggingBoardEntityRender.boardEntity))
                    {
                        // Cloned before the move, then the occupant takes the dragged entity's
                        // start position, which is null for an entity from off the board.
                        displacedBoardEntityPreviousPosition = boardEntity.position.Clone();

                        boardEntity.SetPosition(placementDraggingBoardEntityPreviousPosition);

                        if (placementDraggingBoardEntityPreviousPosition != null)
                        {
                            GameRender.instance.GetBoardTileRenderByPosition(placementDraggingBoardEntityPreviousPosition).SetBaseState(BoardTileRender.BaseState.None);
                        }
                        hoverBoardTileRender.SetBaseState(BoardTileRender.BaseState.None);

                        GameRender.instance.GetBoardEntityRenderByEntity(boardEntity).CustomUpdate();

                        displacedBoardEntity = boardEntity;
                    }

                    currentBoardTileRender = hoverBoardTileRender;
                }
            }
            else
            {
                // Cursor ray missed the Floor layer; the entity stays where it was last frame.
                Debug.Log("nope");
            }
        }
        else
        {
            if (currentBoardTileRender != null && currentBoardTileRender.hoverState != BoardTileRender.HoverState.None)
            {
                currentBoardTileRender.SetHoverState(BoardTileRender.HoverState.None);
                currentBoardTileRender = null;
            }

            // Mouse over a board tile, highlight it
            BoardTileRender boardTileRender;
            // Tiles without a board position always highlight; board tiles highlight only when a
            // click-selected entity's placement call, made with false, returns true. The tile is
            // stored regardless, for a following click-place.
            if (GetBoardTileAtScreenPosition(out boardTileRender))
            {
                currentBoardTileRender = boardTileRender;

                if (currentBoardTileRender.boardPosition == null)
                {
                    currentBoardTileRender.SetHoverState(BoardTileRender.HoverState.Hover);
                }
                else if (selectedPlacementBoardEntityRender != null && Game.instance.board.PlaceEntityOnSelectionPosition(Player.me, selectedPlacementBoardEntityRender.boardEntity, currentBoardTileRender.boardPosition, false))
                {
                    currentBoardTileRender.SetHoverState(BoardTileRender.HoverState.Hover);
                }
            }
        }
    }
}
