using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Computer opponent logic kept entirely in static state, so only one AI player can be driven at a
/// time and Init must run before any other member is used.
/// </summary>
public class AILogic
{
    static List<BoardEntity> unknownOppEntities = new List<BoardEntity>();

    public static List<TurnAction> allPossibleTurnActions = new List<TurnAction>(); // all turn actions possible on the entire board
    public static Dictionary<BoardEntity, List<TurnAction>> entityPossibleTurnActions = new Dictionary<BoardEntity, List<TurnAction>>();

    static Game game;
    static AI ai;
    public static Player aiPlayer;
    public static Player aiOpponent;
    static List<BoardEntity> aiEntities;
    static List<TurnAction> validAiEntityActions;
    static List<TurnAction> validOppEntityActions; // all valid moves for opponent entities
    static List<BoardEntity> oppEntities;
    static List<int> unknownOppDefPowerList;
    static List<int> unknownOppAttPowerList;
    static int entityDifference;

    /// <summary>
    /// Starts from ai.aggression in Init, grows in OnEndTurn and drops back to ai.aggression in
    /// OnEntityCaptured; it scales every weight computed under danger.
    /// </summary>
    static float currentAggression = 0;

    public static void Init(Game game, Player aiPlayer, Player opponent)
    {
        AILogic.game = game;
        ai = game.settings.ai;
        AILogic.aiPlayer = aiPlayer;
        AILogic.aiOpponent = opponent;

        currentAggression = ai.aggression;
    }


    /// <summary>
    /// Wraps a single text type in a list; returns the chat display duration, or 0 when the
    /// character has no text for that type.
    /// </summary>
    public static float TriggerDialogue(Lexicon.CharacterTextType type, bool isTimed = true)
    {
        List<Lexicon.CharacterTextType> types = new List<Lexicon.CharacterTextType> { type };
        return TriggerDialogue(types, isTimed);
    }

    public static float TriggerDialogue(List<Lexicon.CharacterTextType> types, bool isTimed = true)
    {
        List<string> dialogues = new List<string>();
        for (int i = 0; i < types.Count; i++)
        {
            string text = Lexicon.GetCharacterText(types[i], ai.character);
            // Empty lexicon entries are skipped so the chat box is never asked to show blank
            // lines.
            if (text.Length > 0) dialogues.Add(text);
        }

        if (dialogues.Count > 0)
        {
            return GameUIManager.instance.player2Panel.chatBox.Display(dialogues, isTimed);
        }
        return 0;
    }


    public static void ResetDialogue()
    {
        GameUIManager.instance.player2Panel.chatBox.Reset();
    }


    /// <summary>
    /// Drops the game and player references; Init must run again before placement or turn
    /// calculation, which dereference them.
    /// </summary>
    public static void Clear()
    {
        game = null;
        aiPlayer = null;
        aiOpponent = null;
    }


    /// <summary>
    /// AI places all unplaced entities in positions in accordance with its personality and tactics.
    /// </summary>
    public static void PlaceBoardEntities()
    {
        int i;

        // Only entities without a position are placed here, so pieces already set by earlier code
        // keep their tiles.
        List<BoardEntity> unplacedEntities = game.board.GetBoardEntitiesByPlayer(aiPlayer).FindAll(ent => ent.position == null);
        List<BoardPosition> unclaimedPositions = game.board.GetSelectionPositions(aiPlayer);

        // Determine back row
        int backRowPosY = aiPlayer.id == PlayerId.PLAYER_ONE ? -999 : 999;
        for (i = 0; i < unclaimedPositions.Count; i++)
        {
            BoardPosition boardPosition = unclaimedPositions[i];
            if (aiPlayer.id == PlayerId.PLAYER_ONE)
            {
                backRowPosY = Mathf.Max(backRowPosY, boardPosition.y);
            }
            else
            {
                backRowPosY = Mathf.Min(backRowPosY, boardPosition.y);
            }
        }
        List<BoardPosition> backRowPositions = unclaimedPositions.FindAll(pos => pos.y == backRowPosY);

        // Determine front row
        int frontRowPosY = aiPlayer.id == PlayerId.PLAYER_ONE ? 999 : -999;
        for (i = 0; i < unclaimedPositions.Count; i++)
        {
            BoardPosition boardPosition = unclaimedPositions[i];
            if (aiPlayer.id == PlayerId.PLAYER_ONE)
            {
                frontRowPosY = Mathf.Min(frontRowPosY, boardPosition.y);
            }
            else
            {
                frontRowPosY = Mathf.Max(frontRowPosY, boardPosition.y);
            }
        }
        List<BoardPosition> frontRowPositions = unclaimedPositions.FindAll(pos => pos.y == frontRowPosY);

        // Semi-randomize command ship position
        BoardEntity commandShip = unplacedEntities.Find(ent => ent.IsCommandShip());

        if (commandShip != null)
        {
            // About 95% of the time the command ship goes to a random back-row tile, otherwise to
            // the front row.
            if (Random.Range(0f, 1f) < 0.95f)
            {
                int randNum = Random.Range(0, backRowPositions.Count);
                commandShip.SetPosition(backRowPositions[randNum]);
                backRowPositions.RemoveAt(randNum);
            }
            else
            {
                int randNum = Random.Range(0, frontRowPositions.Count);
                commandShip.SetPosition(frontRowPositions[randNum]);
                frontRowPositions.RemoveAt(randNum);
            }

            // Removed from the shared pool so later random placement cannot reuse the tile; the
            // row lists are trimmed separately.
            unclaimedPositions.Remove(commandShip.position);
        }


        // Always put minefields in the front row, for now
        List<BoardEntity> minefields = unplacedEntities.FindAll(ent => ent.IsMinefield());
        minefields.ForEach(ent =>
        {
            // Each minefield takes a distinct front-row tile; Random.Range on an empty list yields
            // 0 and the indexer then throws, so there must be at least as many front-row tiles as
            // minefields.
            int randNum = Random.Range(0, frontRowPositions.Count);
            ent.SetPosition(frontRowPositions[randNum]);
            frontRowPositions.RemoveAt(randNum);
            unclaimedPositions.Remove(ent.position);
        });

        // This randomizes whatever hasn't been assigned to a position yet.
        game.board.RandomlyPlaceBoardEntities(aiPlayer);
    }



    /// <summary>
    /// This is the recommended way of exectuting the pathfinding calculations in the background and not on the main loop.
    /// </summary>
    public static void CalculateTurnSequence()
    {
        // Runs as a coroutine on GameRender so the scoring can yield between phases;
        // allPossibleTurnActions is only complete once the coroutine finishes, so ConfirmMove must
        // wait for it.
        GameRender.instance.StartCoroutine(CalculateTurnSequenceCo());
    }


    public static IEnumerator CalculateTurnSequenceCo()
    {
        Debug.Log("AILogic.CalculateTurnSequenceCo() - aggression:" + currentAggression);

        float rnd = Random.Range(0f, 1f);
        if (rnd < 0.25f) // Occasionally show a thinking remark and pause briefly
        {
            // The pause is always 0.2 seconds regardless of the chat length.
            TriggerDialogue(Lexicon.CharacterTextType.Thinking);
            yield return new WaitForSeconds(0.2f);
        }

        Board board = Game.instance.board;

        aiEntities = board.GetBoardEntitiesByPlayer(aiPlayer);

        oppEntities = board.GetBoardEntitiesByPlayer(aiOpponent);
        entityDifference = aiEntities.Count - oppEntities.Count;

        int len = 0;
        int len2 = 0;
        int len3 = 0;
        int i = 0;
        int j = 0;
        int k = 0;
        int l = 0;

        // - - - - Collect data required for all upcoming calculations - - - -
        len = aiEntities.Count;
        // Scoring moves each entity temporarily, and ResetToOriginalPosition relies on these
        // stored positions, so this has to happen before any SetPosition below.
        for (i = 0; i < len; i++) // Store original positions for faster state switching later
        {
            aiEntities[i].StoreOriginalPosition();
        }

        for (i = 0; i < board.width; i++) // reset all calculations for AI
        {
            for (j = 0; j < board.length; j++)
            {
                // Clears per-tile AI dictionaries from the previous calculation so stale scores
                // and black-hole records do not leak into this one.
                board.tiles[i, j].ResetAI();
            }
        }

        // Collect all opponent pieces that the AI player cannot see (or know of) to predict their possible moves
        unknownOppEntities.Clear();
        len = oppEntities.Count;
        for (i = 0; i < len; i++)
        {
            BoardEntity entity = oppEntities[i];
            // Pieces that are neither visible to the AI nor known fighters are treated as unknowns
            // whose strength is averaged below.
            if (!entity.CanPlayerSee(aiPlayer) && !entity.isKnownFighter)
            {
                unknownOppEntities.Add(entity);
            }
        }

        // Calculate defensive and attacking power of unknown entities.
        // In this case, I'd rather store the original values separately so I don't cause a garbage collection spike.
        // In order to do that, I need to calculate the original power value first.
        unknownOppDefPowerList = new List<int>();
        unknownOppAttPowerList = new List<int>();
        int totalUnknownOppAttPower = 0;
        int totalUnknownOppDefPower = 0;
        for (i = 0; i < unknownOppEntities.Count; i++)
        {
            BoardEntity unknownOppEntity = unknownOppEntities[i];

            int defPower = unknownOppEntity.GetPower(BoardEntity.PowerType.DEFENCE);
            unknownOppDefPowerList.Add(unknownOppEntity.GetPower(BoardEntity.PowerType.DEFENCE));
            totalUnknownOppDefPower += defPower;

            int attPower = unknownOppEntity.GetPower(BoardEntity.PowerType.ATTACK);
            unknownOppAttPowerList.Add(attPower);
            totalUnknownOppAttPower += attPower;
        }

        // With no unknown pieces both counts are 0, so these averages become NaN from float
        // division rather than throwing.
        float avgUnknownAttPower = (float)totalUnknownOppAttPower / unknownOppAttPowerList.Count;
        float avgUnknownDefPower = (float)totalUnknownOppDefPower / unknownOppDefPowerList.Count;
        Debug.Log("--avgUnknownDefPower:" + avgUnknownDefPower);

        // Collect all valid moves that the AI can potentially detect by taking entities into consideration that they can or can't see, or know about yet.
        if (Game.instance.currentTurn == null) // We don't calculate for opponents on second AI move
        {
            validOppEntityActions = Game.instance.GetValidBoardEntitiesToAct(aiOpponent);
        }
        len = validOppEntityActions.Count;
        Debug.Log("---validOppEntityActions.Count:" + validOppEntityActions.Count);

        yield return null;

        // Get all valid moves on the board for AI and retrieve the opponents' positions.
        validAiEntityActions = Game.instance.GetValidBoardEntitiesToAct(aiPlayer);
        Debug.Log("---validAiEntityActions.Count:" + validAiEntityActions.Count);

        // Reveal and activate actions are not scored; only movement options are considered.
        validAiEntityActions.RemoveAll(action => action.type == TurnAction.Type.REVEAL_ENTITY || action.type == TurnAction.Type.ACTIVATE_ENTITY);

        // - - - - TASTE VARIETIES OF USING SUBMOVES - - - -
        allPossibleTurnActions.Clear();

        // A later action in the same turn scores stacking with an AI piece already on the target
        // tile, while the first action scores support from other fighters instead.
        bool isFirstActionInTurn = Game.instance.currentTurn == null || Game.instance.currentTurn.actions.Count == 0;

        len = validAiEntityActions.Count;
        for (i = 0; i < len; i++)
        {
            TurnAction aiEntityAction = validAiEntityActions[i];
            List<TurnAction> possibleTurnActions = aiEntityAction.boardEntity.GetAllPossibleMoveTurnActions();
            len2 = possibleTurnActions.Count;

            for (j = 0; j < len2; j++)
            {
                TurnAction possibleTurnAction = possibleTurnActions[j];
                // The move's destination is its last sub-move; each earlier sub-move counts as one
                // black hole used, so a path of 3 sub-moves uses 2.
                TurnActionMove lastMove = possibleTurnAction.subMoves[possibleTurnAction.subMoves.Count - 1];
                BoardTile targetBoardTile = board.tiles[lastMove.endPosition.x, lastMove.endPosition.y];

                int blackHoleCount = possibleTurnAction.subMoves.Count - 1;
                TurnAction existingTurnActionToThisPosition;
                if (targetBoardTile.aiBlackHolesUsedPosition.TryGetValue(aiEntityAction.boardEntity, out existingTurnActionToThisPosition))
                {
                    // Keeps only the cheapest path per entity and tile: a new path replaces the
                    // stored one only when it uses fewer black holes, ties keep the first found.
                    if (blackHoleCount < existingTurnActionToThisPosition.subMoves.Count - 1) // If the new move uses up less Black Holes...
                    {
                        allPossibleTurnActions.Remove(existingTurnActionToThisPosition); // Remove instance of existing move
                    }
                    else
                    {
                        continue; // AI only gets one option to get a target. The new one that requires more resources (or indifferent) is choked off immediately. Not the most elegant way, but it'll work :)
                    }
                }
                // ParsePersonality reads this entry back to count black holes, so it must always
                // point at the path being scored.
                targetBoardTile.aiBlackHolesUsedPosition[aiEntityAction.boardEntity] = possibleTurnAction;
                

                // Set all power values of entity to 0, just to show that the tile exists as (part of) a move selection
                int myAttackingPower = aiEntityAction.boardEntity.GetPower(BoardEntity.PowerType.ATTACK);
                int myDefendingPower = aiEntityAction.boardEntity.GetPower(BoardEntity.PowerType.DEFENCE);
                BoardEntity targetBoardEntity = board.GetBoardEntityByPositionAndPlayer(lastMove.endPosition, aiOpponent);

                lastMove.boardEntity = aiEntityAction.boardEntity;
                // The entity is moved onto the target tile temporarily so follow-up moves and
                // opponent reach are computed from there; it is reset afterwards.
                lastMove.boardEntity.SetPosition(lastMove.endPosition);

                // Zeroed first so every dictionary has an entry for this entity, since
                // ParsePersonality indexes them all without checks.
                targetBoardTile.aiEstimatedDefence[lastMove.boardEntity] = 0;
                targetBoardTile.aiSubsequentDanger[lastMove.boardEntity] = 0;
                targetBoardTile.aiSubsequentAttackingPotential[lastMove.boardEntity] = 0;
                targetBoardTile.aiAttackingPower[lastMove.boardEntity] = 0;
                targetBoardTile.aiDefendingPower[lastMove.boardEntity] = 0;


                // Scan for subsequent danger (how well the opponent can counter-attack move)
                List<TurnAction> potentialMovesNextTurn = lastMove.boardEntity.GetAllPossibleMoveTurnActions(true);
                len3 = potentialMovesNextTurn.Count;
                for (k = 0; k < len3; k++)
                {
                    TurnAction potentialMoveNextTurn = potentialMovesNextTurn[k];
                    int len4 = potentialMoveNextTurn.subMoves.Count;

                    for (l = 0; l < len4; l++)
                    {
                        BoardEntity oppBoardEntity = Game.instance.board.GetBoardEntityByPositionAndPlayer(potentialMoveNextTurn.subMoves[l].endPosition, aiOpponent);
                        if (oppBoardEntity != null)
                        {
                            // Each hit overwrites the previous value, so the result is the
                            // estimate for the last opponent reached, not a sum or maximum.
                            targetBoardTile.aiSubsequentAttackingPotential[lastMove.boardEntity] =
                                oppBoardEntity.EstimatePowerByAI(BoardEntity.PowerType.DEFENCE, avgUnknownDefPower);
                        }
                    }
                }

             
                // The position check guards against an opponent entity whose position differs from
                // the target tile it was looked up by.
                if (targetBoardEntity != null && targetBoardEntity.IsAlive() && targetBoardEntity.position == lastMove.boardEntity.position)
                {
                    targetBoardTile.aiEstimatedDefence[lastMove.boardEntity] =
                        targetBoardEntity.EstimatePowerByAI(BoardEntity.PowerType.DEFENCE, avgUnknownDefPower);
                }

                // Estimate all opponent dangers
                len3 = validOppEntityActions.Count;
                for (k = 0; k < len3; k++)
                {
                    TurnAction oppAction = validOppEntityActions[k];

                    // When opponent entities is destroyed, just move on
                    if (!oppAction.boardEntity.IsAlive())
                    {
                        continue;
                    }

                    List<TurnActionMove> newOppPotentialMoves = null;
                    if (oppAction.boardEntity.CanPlayerSee(aiPlayer) || oppAction.boardEntity.isKnownFighter)
                    {
                        newOppPotentialMoves = oppAction.boardEntity.GetPossibleActionMoves();
                    }
                    else
                    {
                        newOppPotentialMoves = oppAction.boardEntity.GetUnknownPossibleActionMoves();
                    }

                    // Like the follow-up potential, danger keeps only the last matching opponent's
                    // attack estimate.
                    for (l = newOppPotentialMoves.Count - 1; l >= 0; l--)
                    {
                        TurnActionMove potentialMove = newOppPotentialMoves[l];
                        if (potentialMove.endPosition == lastMove.boardEntity.position)
                        {
                            targetBoardTile.aiSubsequentDanger[lastMove.boardEntity] =
                                oppAction.boardEntity.EstimatePowerByAI(BoardEntity.PowerType.ATTACK, avgUnknownAttPower);
                        }
                    }
                }



                // Reset position again as AI action has been calculated
                lastMove.boardEntity.ResetToOriginalPosition();




                // If opponent is stronger at a position, than my attacking power would be nullified, and thus exactly 0.
                if (!isFirstActionInTurn)
                {
                    BoardEntity myEntityAtTargetTile = Game.instance.board.GetBoardEntityByPositionAndPlayer(lastMove.endPosition, aiPlayer);

                    // Determine whether attacking would be nullified and 0 simply by dint of calculating with first entity
                    BoardEntity oppEntityAtTargetTile = Game.instance.board.GetBoardEntityByPositionAndPlayer(lastMove.endPosition, aiOpponent);
                    if (myEntityAtTargetTile != null && myEntityAtTargetTile != lastMove.boardEntity && oppEntityAtTargetTile != null)
                    {
                        // With an opponent on the tile too, the AI piece already beating the
                        // defender sets this to 0, otherwise the attacks are combined.
                        if (myEntityAtTargetTile.GetPower(BoardEntity.PowerType.ATTACK) > oppEntityAtTargetTile.GetPower(BoardEntity.PowerType.DEFENCE))
                        {
                            myAttackingPower = 0; // Means no further calculation needed. SHORTCUTTY SHORTCUT.
                        }
                        else
                        {
                            myAttackingPower += myEntityAtTargetTile.GetPower(BoardEntity.PowerType.ATTACK);
                        }
                    }
                }



                // Set again because the entity was reset above; the support scan needs it on the
                // target tile.
                lastMove.boardEntity.SetPosition(lastMove.endPosition); // No need to store position, set it forcefully and then reset to original position.

                int potentialSupportPower = 0;
                if (isFirstActionInTurn && aiEntityAction.boardEntity.IsFighter() && targetBoardEntity != null)
                {
                    // Make sure to exclude this entity, or it will affect the results
                    aiEntityAction.boardEntity.aiIsBeingIgnored = true;

                    for (k = 0; k < len; k++)
                    {
                        TurnAction otherAiEntityAction = validAiEntityActions[k];

                        if (otherAiEntityAction.boardEntity != aiEntityAction.boardEntity && otherAiEntityAction.boardEntity.IsFighter())
                        {
                            List<TurnAction> otherPossibleTurnActions = otherAiEntityAction.boardEntity.GetAllPossibleMoveTurnActions();

                            for (l = otherPossibleTurnActions.Count - 1; l >= 0; l--)
                            {
                                TurnAction otherPossibleTurnAction = otherPossibleTurnActions[l];
                                TurnActionMove finalMove = otherPossibleTurnAction.subMoves[otherPossibleTurnAction.subMoves.Count - 1];

                                if (finalMove.endPosition == lastMove.endPosition)
                                {
                                    int otherAttackPower = otherAiEntityAction.boardEntity.GetPower(BoardEntity.PowerType.ATTACK);
                                    if (otherAttackPower > potentialSupportPower)
                                    {
                                        // Support is the strongest single other fighter able to
                                        // reach the tile, not a sum; for attacks of 2 and 5 it
                                        // adds 5.
                                        potentialSupportPower = otherAttackPower;
                                    }
                                }
                            }
                        }
                    }


                    // Must be cleared before the next candidate, or this entity stays invisible to
                    // later calculations.
                    aiEntityAction.boardEntity.aiIsBeingIgnored = false;
                }

                // Every candidate ends with the entity on its original tile, so the next candidate
                // starts from the real board.
                lastMove.boardEntity.ResetToOriginalPosition();

                

                myAttackingPower += potentialSupportPower;
                targetBoardTile.aiAttackingPower[lastMove.boardEntity] = myAttackingPower;
                targetBoardTile.aiDefendingPower[lastMove.boardEntity] = myDefendingPower;

                if (aiEntityAction.boardEntity.type == BoardEntity.Type.DOOMSTAR)
                {
                    Debug.Log("DOOMSTARRRRRRRRRRR - targetBoardTile.aiAttackingProspect[move.boardEntity]:" +
                        targetBoardTile.aiEstimatedDefence[lastMove.boardEntity] + ", targetBoardTile.aiSubsequentDanger[move.boardEntity]:" + targetBoardTile.aiSubsequentDanger[lastMove.boardEntity]
                        + ", dir:" + (lastMove.endPosition - lastMove.boardEntity.position));
                }

                possibleTurnAction.aiWeight = ParsePersonality(aiPlayer.ai, lastMove.boardEntity, myAttackingPower, myDefendingPower, targetBoardTile, targetBoardEntity);

                allPossibleTurnActions.Add(possibleTurnAction);
            }
        }

        // - - - - Sort all the moves by priority - - - -
        allPossibleTurnActions.Sort((move1, move2) => move2.aiWeight.CompareTo(move1.aiWeight));

        // Assign moves to entities for gui feedback
        entityPossibleTurnActions.Clear();
        len = allPossibleTurnActions.Count;
        for (i = 0; i < len; i++)
        {
            TurnAction possibleTurnAction = allPossibleTurnActions[i];
            List<TurnAction> currentTurnActions;
            // Lists per entity keep the descending-weight order of the sorted list.
            if (entityPossibleTurnActions.TryGetValue(possibleTurnAction.boardEntity, out currentTurnActions))
            {
                currentTurnActions.Add(possibleTurnAction);
            }
            else
            {
                entityPossibleTurnActions.Add(possibleTurnAction.boardEntity, new List<TurnAction> { possibleTurnAction });
            }
        }
    }


    public static void ConfirmMove()
    {
        GameRender.instance.ClearAllBoardTileRenderStates();

        if (allPossibleTurnActions.Count > 0) // If an opponent's next to all four surrounding tiles and can't move, then this will be 0.
        {
            TurnAction primaryItem = allPossibleTurnActions[0];
            int totalTurns = allPossibleTurnActions.Count;
            // Size of the candidate pool as a share of all moves; with 40 moves and maxPercentile
            // 0.1 it is 4, and with 0 only the best move stays.
            int percentileCount = Mathf.RoundToInt(totalTurns * ai.maxPercentile); // Set this percentage for how many different options the AI should have to choose from - by default this number will be 0!

            Debug.Log("---totalTurns:" + totalTurns + ", ai.maxPercentile:" + ai.maxPercentile);
            Debug.Log("---percentileCount:" + percentileCount);

            // Add first item, since this is the primary (i.e. first) option - thus different from the others in that it doesn't need to pass any value tests.
            List<TurnAction> limitedTurnActions = new List<TurnAction> { primaryItem };

            for (int i = 1; i < percentileCount; i++) // NOTE - starts at 1 because the primary item is already part of the list!
            {
                if (i < totalTurns)
                {
                    TurnAction otherItem = allPossibleTurnActions[i];

                    // Simply check that the subsequent weight of choices isn't too far inferior. Adjust ai.maxWeightDifference to regulate how big a difference is permitted.
                    float diff = primaryItem.aiWeight - otherItem.aiWeight;
                    // Stops at the first move trailing the best by more than maxWeightDifference;
                    // later moves weigh even less since the list is sorted.
                    if (diff > ai.maxWeightDifference)
                    {
                        break;
                    }

                    limitedTurnActions.Add(otherItem);
                }
            }

            TurnAction chosenTurn = limitedTurnActions[Random.Range(0, limitedTurnActions.Count)];

            Debug.Log("---selectedTurn.subMoves.Count:" + chosenTurn.subMoves.Count);

            for (int i = 0; i < chosenTurn.subMoves.Count; i++)
            {
                Game.instance.AddTurnActionMove(chosenTurn.boardEntity, chosenTurn.subMoves[i]);
            }
        }

        // Submitted even when no move was found, so the turn still ends.
        Game.instance.SubmitTurnAction();
    }


    /// <summary>
    /// Turns the tile estimates into one weight; with no defender and no danger only direction,
    /// black holes, follow-up potential and attack matter, otherwise aggression and danger scale
    /// the result.
    /// </summary>
    static float ParsePersonality(AI ai, BoardEntity boardEntity, float attackingPower, float defensivePower, BoardTile targetBoardTile, BoardEntity targetBoardEntity)
    {
        float weight = 0;

        float defPower = targetBoardTile.aiEstimatedDefence[boardEntity];
        float dangerPower = targetBoardTile.aiSubsequentDanger[boardEntity];
        float subsequentAttackingProspects = targetBoardTile.aiSubsequentAttackingPotential[boardEntity];
        // Relies on the same stored path that CalculateTurnSequenceCo set for this entity and
        // tile.
        int blackHolesUsed = targetBoardTile.aiBlackHolesUsedPosition[boardEntity].subMoves.Count - 1; // -1 because the final move needs to be removed

        bool isPlayerVisible = targetBoardEntity != null && targetBoardEntity.CanPlayerSee(aiPlayer);

        float powerDifference = attackingPower - defPower;

        // Starting position...
        if (Mathf.Approximately(defPower, 0) && Mathf.Approximately(dangerPower, 0)) // If there's no danger
        {
            // Retreating/Advancing behaviour
            BoardPosition dir = targetBoardTile.position - boardEntity.position;
            // Player two advances toward positive y, player one toward negative y.
            if ((aiPlayer.id == PlayerId.PLAYER_ONE ? -dir.y : dir.y) > 0)
            {
                weight += 0.7F;
            }
            else if (dir.y == 0) // Should not happen normally.
            {
                weight += 0.3f;
            }
            else
            {
                weight -= 0.2F;
            }

            // Think about black holes...
            if (attackingPower > 3)
            {
                // Equals blackHolesUsed * attackingPower / 10, e.g. 2 black holes at attack 5 add
                // 1; gated by attack above 3 so the divisor stays positive.
                weight += blackHolesUsed / (10 / attackingPower); // Increases for very aggressive ones, will result in less turns flitting back and forth - when there's no danger, why not?
            }

            // Should the AI have a preference in going to strong opposing tiles when there's no danger?
            weight += subsequentAttackingProspects * 0.2F; // Nice to know where the other guy can get to for any bonuses

            weight += attackingPower / 3;  // Increases likelihood that the strongest one goes more into action.
        }
        else // If there's a danger...
        {
            if (defPower > 0) // If we're bringing attack...
            {
                // Put some sugar on that wherever attacking can be conducted...
                weight += (powerDifference >= 0) ? (isPlayerVisible ? 50: powerDifference/4) : 0.3f;

                float advantage = attackingPower - defPower;
                // Add some more syrup proportionate to how superior the entity is, but only if the AI has any advantage!
                advantage += (entityDifference + 1)/2f;
                
                weight += advantage;

                // Special case, seek and destroy any mine field
                if (boardEntity.type == BoardEntity.Type.CARRIER && targetBoardEntity.state == BoardEntity.State.ALIVE && targetBoardEntity.IsMinefield())
                {
                    weight += 10;
                }

                weight += subsequentAttackingProspects * 0.02F; // Nice to know where the other guy can get to for any bonuses
            }
            else // if we're not bringing attack, we still want to survive..
            {
                weight += subsequentAttackingProspects * 0.3F * currentAggression; // so at least take tiles where the other guy doesn't encroach on you in the subsequent move.
            }

            // Think about the biggest best.
            if (attackingPower > 3)
            {
                weight += blackHolesUsed / (10 / attackingPower); // Increases for very aggressive ones, will result in less turns flitting back and forth - when there's no danger, why not?
            }

            // Reduce weight if there's danger
            if (dangerPower > 0)
            {
                // Scales by attack over danger, so attack 2 against danger 4 halves the weight and
                // attack 0 clears it.
                weight *= attackingPower / dangerPower;
            }

            // Incorporate the all-important President's aggression at this point..
            weight *= currentAggression;

        }

        return weight;
    }


    public static void OnEndTurn()
    {
        // Grows each turn by aggressionInc plus a twelfth of the piece count lead; a deficit of 12
        // cancels an increment of 1.
        currentAggression += ai.aggressionInc + (entityDifference/12f); // Take the platoon situation into consideration
    }


    public static void OnEntityCaptured()
    {
        currentAggression = ai.aggression;
    }
}
