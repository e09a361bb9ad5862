/*
 * Exercises the rules engine directly, with no server or scene. Each test builds a 5x5 multiplayer
 * game from a JSON settings string and places entities by hand. It then drives turns through
 * AddTurnActionMove and SubmitTurnAction. NewGame builds the game and Put takes a player's next
 * unplaced entity of a type. Move chains sub-moves, starting each from the last end position, and
 * submits once. After a submit hands the turn to player 1, tests set currentPlayerId back to 0 so
 * the same side can act again without playing the other.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// The scene and online tests use the same collection name, so xUnit runs all of them one at a
/// time; they share static state such as Player.me, Game.instance and the engine loop.
/// </summary>
[Collection("engine")]
public class GameRulesTests
{
    /// <summary>
    /// Each fleet string is a comma-separated list of quoted type names spliced into a JSON array.
    /// Each black hole is an object literal such as {"x":2,"y":2}. An empty string gives an empty
    /// array.
    /// </summary>
    static Game NewGame(string fleet1, string fleet2, string blackHoles = "")
    {
        JSONWrapper json = new JSONWrapper("{\"settings\":{\"type\":\"MULTIPLAYER\",\"boardWidth\":5,\"boardLength\":5,\"fleet1\":[" + fleet1 + "],\"fleet2\":[" + fleet2 + "],\"blackHoles\":[" + blackHoles + "]}}");
        return Game.Load(json);
    }

    static BoardEntity Put(Game game, int playerId, BoardEntity.Type type, int x, int y)
    {
        // Index 0 throws once the player has no unplaced entity of that type, so each call uses up
        // one fleet slot. SetPosition places it anywhere, even outside the deployment rows, as
        // with player 0's doomstar at (0,1) further down.
        BoardEntity entity = game.board.GetUnplacedSelectionEntities(game.players[playerId], type)[0];
        entity.SetPosition(new BoardPosition(x, y));
        return entity;
    }

    static void Move(Game game, BoardEntity entity, params (int x, int y)[] steps)
    {
        // A null start makes the first step leave from the entity's current position; each later
        // step starts where the previous one ended.
        BoardPosition from = null;
        foreach ((int x, int y) in steps)
        {
            // The lookup compares a fresh BoardPosition with ==, which these tests rely on
            // matching by coordinates.
            TurnActionMove move = entity.GetPossibleActionMoves(false, null, from).Find(m => m.endPosition == new BoardPosition(x, y));
            // An illegal step fails here with a clear message, rather than as a null reference
            // inside the game.
            Assert.NotNull(move);
            game.AddTurnActionMove(entity, move);
            from = move.endPosition;
        }
        // All steps form one action, submitted together.
        game.SubmitTurnAction();
    }

    // Command ships far apart in the corners so that they stay out of the fights below.
    static Game NewStartedGame(string fleet1, string fleet2, string blackHoles = "")
    {
        // With an empty fleet, Join gives "\"COMMAND_SHIP\"," and TrimEnd strips the trailing
        // comma, leaving a one-ship fleet.
        Game game = NewGame(string.Join(",", "\"COMMAND_SHIP\"", fleet1).TrimEnd(','), string.Join(",", "\"COMMAND_SHIP\"", fleet2).TrimEnd(','), blackHoles);
        Put(game, 0, BoardEntity.Type.COMMAND_SHIP, 0, 4);
        Put(game, 1, BoardEntity.Type.COMMAND_SHIP, 4, 0);
        // Setting the state directly skips CompletePlacement, so the remaining fleet can still be
        // Put after this returns.
        game.state = Game.State.IN_PROGRESS;
        return game;
    }

    [Fact]
    public void PlacementKeepsToMyRowsAndTheSavedLayoutIsMirroredForTheOtherSide()
    {
        Game game = NewGame("\"COMMAND_SHIP\",\"SEARCHER\",\"MINEFIELD\"", "\"COMMAND_SHIP\",\"SEARCHER\",\"MINEFIELD\"");
        Player me = Player.me;
        BoardEntity commandShip = game.board.GetUnplacedSelectionEntities(me, BoardEntity.Type.COMMAND_SHIP)[0];
        // Ten positions are the 5 columns times my two rows, y = 3 and y = 4, as the next
        // assertion checks.
        Assert.Equal(10, game.board.GetSelectionPositions(me).Count);
        Assert.All(game.board.GetSelectionPositions(me), position => Assert.True(position.y >= 3));

        // (0,0) lies in the opponent's rows, so placement is refused.
        Assert.False(game.board.PlaceEntityOnSelectionPosition(me, commandShip, new BoardPosition(0, 0), true));
        // Passing false only checks the tile; the entity stays unplaced, as the null position
        // shows.
        Assert.True(game.board.PlaceEntityOnSelectionPosition(me, commandShip, new BoardPosition(1, 4), false));
        Assert.Null(commandShip.position);
        Assert.True(game.board.PlaceEntityOnSelectionPosition(me, commandShip, new BoardPosition(1, 4), true));
        BoardEntity searcher = game.board.GetUnplacedSelectionEntities(me, BoardEntity.Type.SEARCHER)[0];
        // A tile that is already taken is refused even within my rows.
        Assert.False(game.board.PlaceEntityOnSelectionPosition(me, searcher, new BoardPosition(1, 4), true));

        int updates = 0;
        // The update event fires once for the whole random placement, not once per entity.
        game.board.onMySelectionUpdated += () => updates++;
        game.board.RandomlyPlaceBoardEntities(me);
        Assert.Empty(game.board.GetUnplacedSelectionEntities(me));
        Assert.Equal(1, updates);
        game.board.RandomlyPlaceBoardEntities(game.players[1]);
        // With both fleets placed, a multiplayer game waits for the opponent rather than starting.
        game.CompletePlacement();
        Assert.Equal(Game.State.WAITING_FOR_OPPONENT_TO_JOIN, game.state);

        // The saved layout is stored under a key that includes the board size and records the
        // placing player's id.
        JSONWrapper layout = new JSONWrapper(UnityEngine.PlayerPrefs.GetString("myStartingEntities_standard_5x5"));
        Assert.Equal(0, layout.GetInt("playerId"));
        List<BoardEntity> saved = new List<BoardEntity>();
        layout.Get("entities", ref saved);

        Game other = NewGame("\"COMMAND_SHIP\",\"SEARCHER\",\"MINEFIELD\"", "\"COMMAND_SHIP\",\"SEARCHER\",\"MINEFIELD\"");
        Player playerTwo = other.players[1];
        // The saved entities are replayed for player two from player 0's side and mirrored through
        // the board centre. The command ship at (1,4) lands at (4-1, 4-4) = (3,0).
        other.board.PlaceBoardEntitiesByReference(playerTwo, 0, saved);
        Assert.Equal(new BoardPosition(3, 0), other.board.GetBoardEntitiesByPlayer(playerTwo).Find(e => e.IsCommandShip()).position);
        Assert.Empty(other.board.GetUnplacedSelectionEntities(playerTwo));
    }

    [Fact]
    public void ShipsStepOnceFightersFlyAndBlackHolesCarryTheMoveOn()
    {
        Game game = NewStartedGame("\"BATTLE_CRUISER\",\"HEAVY_FIGHTER\"", "\"BATTLE_CRUISER\"", "{\"x\":2,\"y\":2}");
        BoardEntity cruiser = Put(game, 0, BoardEntity.Type.BATTLE_CRUISER, 0, 2);
        BoardEntity fighter = Put(game, 0, BoardEntity.Type.HEAVY_FIGHTER, 2, 4);
        Put(game, 1, BoardEntity.Type.BATTLE_CRUISER, 4, 2);
        int blackHoleUId = game.board.GetBlackHoleAt(new BoardPosition(2, 2)).uid;

        // The cruiser at (0,2) has three moves: (0,1), (0,3) and (1,2). It takes one orthogonal
        // step and has no diagonal moves.
        Assert.Equal(3, cruiser.GetPossibleActionMoves().Count);
        List<TurnActionMove> fighterMoves = fighter.GetPossibleActionMoves();
        // The heavy fighter at (2,4) reaches (4,4), two tiles away. It cannot end on (0,4), where
        // my own command ship sits.
        Assert.Contains(fighterMoves, m => m.endPosition == new BoardPosition(4, 4));
        Assert.DoesNotContain(fighterMoves, m => m.endPosition == new BoardPosition(0, 4));
        // A move that ends on the black hole carries that hole's uid, which marks it as one to
        // continue from.
        Assert.Equal(blackHoleUId, fighterMoves.Find(m => m.endPosition == new BoardPosition(2, 2)).blackHoleUId);
        // From a plain intermediate tile such as (2,3) no further sub-move is offered. Only the
        // black-hole tile, checked below, allows one.
        Assert.Empty(fighter.GetPossibleActionMoves(false, null, new BoardPosition(2, 3)));
        List<TurnAction> paths = fighter.GetAllPossibleMoveTurnActions();
        // One whole path enters the hole and then continues to the enemy cruiser at (4,2), as two
        // sub-moves.
        Assert.Contains(paths, path => path.subMoves.Count == 2 && path.subMoves[1].endPosition == new BoardPosition(4, 2));
        // No complete path may end inside a black hole.
        Assert.DoesNotContain(paths, path => path.subMoves.Last().blackHoleUId >= 0);

        // A plain one-step move ends the turn at once and passes it to player 1.
        Move(game, cruiser, (1, 2));
        Assert.Equal(1, game.currentPlayerId);
        game.currentPlayerId = 0;

        // Entering the black hole does not finish the move: after the submit the cruiser still
        // stands on (1,2) and waits for an onward sub-move.
        game.AddTurnActionMove(cruiser, cruiser.GetPossibleActionMoves().Find(m => m.blackHoleUId == blackHoleUId));
        game.SubmitTurnAction();
        Assert.Equal(new BoardPosition(1, 2), cruiser.position);
        List<TurnActionMove> onward = cruiser.GetPossibleActionMoves(false, null, new BoardPosition(2, 2));
        // The onward move from the hole never enters a black hole again.
        Assert.DoesNotContain(onward, m => m.blackHoleUId >= 0);
        game.AddTurnActionMove(cruiser, onward.Find(m => m.endPosition == new BoardPosition(3, 2)));
        game.SubmitTurnAction();
        Assert.Equal(new BoardPosition(3, 2), cruiser.position);
        // The recorded turn holds both sub-moves as one action.
        Assert.Equal(2, game.previousTurn.actions[0].subMoves.Count);
    }

    [Fact]
    public void HigherPowerWinsEqualPowersBothFallAndMinefieldsStopAllButCarriersAndLightFighters()
    {
        Game game = NewStartedGame("\"DOOMSTAR\",\"CARRIER\",\"BATTLE_CRUISER\"", "\"DREADNOUGHT\",\"MINEFIELD\",\"BATTLE_CRUISER\"");
        BoardEntity doomstar = Put(game, 0, BoardEntity.Type.DOOMSTAR, 0, 1);
        BoardEntity dreadnought = Put(game, 1, BoardEntity.Type.DREADNOUGHT, 0, 0);
        BoardEntity cruiser = Put(game, 0, BoardEntity.Type.BATTLE_CRUISER, 2, 1);
        BoardEntity enemyCruiser = Put(game, 1, BoardEntity.Type.BATTLE_CRUISER, 2, 0);
        BoardEntity carrier = Put(game, 0, BoardEntity.Type.CARRIER, 3, 2);
        BoardEntity minefield = Put(game, 1, BoardEntity.Type.MINEFIELD, 3, 1);
        // Enemy entities start hidden from me.
        Assert.False(dreadnought.CanPlayerSee(Player.me));

        // The doomstar attacks the dreadnought at (0,0); the higher power survives and the loser
        // is destroyed.
        Move(game, doomstar, (0, 0));
        Assert.False(dreadnought.IsAlive());
        Assert.True(doomstar.IsAlive());
        // The attack reveals the attacker to the defender's owner, who also records the entity it
        // lost.
        Assert.True(doomstar.CanPlayerSee(game.players[1]));
        Assert.Same(dreadnought, game.players[1].lastAffectedBoardEntity);

        game.currentPlayerId = 0;
        // Two battle cruisers of equal power destroy each other.
        Move(game, cruiser, (2, 0));
        Assert.False(cruiser.IsAlive());
        Assert.False(enemyCruiser.IsAlive());

        game.currentPlayerId = 0;
        // The carrier enters the minefield, clears it and survives.
        Move(game, carrier, (3, 1));
        Assert.False(minefield.IsAlive());
        Assert.True(carrier.IsAlive());
        // Attacking resets the attacker's passive-turn count to 0.
        Assert.Equal(0, Player.me.passiveTurns);
    }

    [Fact]
    public void MinefieldDestroysOtherAttackersAndALightFighterMustContinueOn()
    {
        Game game = NewStartedGame("\"DOOMSTAR\",\"LIGHT_FIGHTER\"", "\"MINEFIELD\"");
        BoardEntity doomstar = Put(game, 0, BoardEntity.Type.DOOMSTAR, 1, 3);
        BoardEntity lightFighter = Put(game, 0, BoardEntity.Type.LIGHT_FIGHTER, 2, 4);
        BoardEntity minefield = Put(game, 1, BoardEntity.Type.MINEFIELD, 2, 2);

        // A light fighter entering a minefield survives and is asked to resolve the field.
        Move(game, lightFighter, (2, 2));
        Assert.Equal(Game.MovePromptType.LIGHT_FIGHTER_MINEFIELD_RESOLUTION, game.currentMovePromptType);
        Assert.True(lightFighter.IsAlive());
        // That submit keeps the turn with player 0, because the fighter must move on.
        game.SubmitTurnAction();
        Assert.Equal(0, game.currentPlayerId);
        // Only the onward move from (2,2) to (2,0) ends the turn.
        Move(game, lightFighter, (2, 0));
        Assert.Equal(1, game.currentPlayerId);

        game.currentPlayerId = 0;
        // Two separate turns bring the doomstar beside the minefield and then onto it.
        Move(game, doomstar, (1, 2));
        game.currentPlayerId = 0;
        Move(game, doomstar, (2, 2));
        // The minefield destroys the doomstar despite its power and remains on the board.
        Assert.False(doomstar.IsAlive());
        Assert.True(minefield.IsAlive());
    }

    [Fact]
    public void ASecondFighterJoinsTheAttackAndOneOfThemMustRetreat()
    {
        Game game = NewStartedGame("\"HEAVY_FIGHTER\",\"LIGHT_FIGHTER\"", "\"CARRIER\"");
        BoardEntity heavy = Put(game, 0, BoardEntity.Type.HEAVY_FIGHTER, 2, 4);
        BoardEntity light = Put(game, 0, BoardEntity.Type.LIGHT_FIGHTER, 0, 2);
        BoardEntity enemy = Put(game, 1, BoardEntity.Type.CARRIER, 2, 2);

        // A heavy fighter attacking alone does not fight yet: the game prompts for a second
        // fighter. The carrier survives and the fighter becomes known.
        Move(game, heavy, (2, 2));
        Assert.Equal(Game.MovePromptType.ANOTHER_FIGHTER_MOVE, game.currentMovePromptType);
        Assert.True(enemy.IsAlive());
        Assert.True(heavy.isKnownFighter);
        // While that prompt is open, exactly one entity is offered to act.
        Assert.Single(game.GetValidBoardEntitiesToAct(Player.me));

        // The second fighter joins and the combined attack destroys the carrier. Both fighters are
        // then offered, and one of them must retreat.
        Move(game, light, (2, 2));
        Assert.False(enemy.IsAlive());
        Assert.Equal(Game.MovePromptType.CHOOSE_FIGHTER_RETREAT, game.currentMovePromptType);
        Assert.Equal(2, game.GetValidBoardEntitiesToAct(Player.me).Count);
        // Submitting does not end the turn while a retreat is still owed.
        game.SubmitTurnAction();
        Assert.Equal(0, game.currentPlayerId);

        Assert.True(game.CanBoardEntityRetreat(light));
        // The retreating light fighter goes back to the tile it came from, (0,2). The turn then
        // passes and the prompt returns to ALL.
        game.RetreatBoardEntity(light);
        Assert.Equal(new BoardPosition(0, 2), light.position);
        Assert.Equal(1, game.currentPlayerId);
        Assert.Equal(Game.MovePromptType.ALL, game.currentMovePromptType);
    }

    [Fact]
    public void AFighterAttackingAloneFightsWhenTheTurnIsDone()
    {
        Game game = NewStartedGame("\"LIGHT_FIGHTER\",\"HEAVY_FIGHTER\"", "\"BATTLE_CRUISER\"");
        BoardEntity light = Put(game, 0, BoardEntity.Type.LIGHT_FIGHTER, 2, 4);
        Put(game, 0, BoardEntity.Type.HEAVY_FIGHTER, 0, 2);
        Put(game, 1, BoardEntity.Type.BATTLE_CRUISER, 2, 2);

        // The attack waits for a possible second fighter. Submitting without one fights the
        // cruiser then, and the light fighter loses.
        Move(game, light, (2, 2));
        Assert.True(light.IsAlive());
        game.SubmitTurnAction();
        Assert.False(light.IsAlive());
        Assert.Equal(1, game.currentPlayerId);
    }

    [Fact]
    public void SearcherRevealsBeforeAMoveActivatesThenMovesOrMovesThenActivates()
    {
        Game game = NewStartedGame("\"SEARCHER\"", "\"BATTLE_CRUISER\",\"CARRIER\"");
        BoardEntity searcher = Put(game, 0, BoardEntity.Type.SEARCHER, 2, 2);
        BoardEntity cruiser = Put(game, 1, BoardEntity.Type.BATTLE_CRUISER, 2, 1);
        BoardEntity carrier = Put(game, 1, BoardEntity.Type.CARRIER, 3, 2);

        // The searcher at (2,2) may reveal the adjacent cruiser at (2,1) before moving.
        Assert.True(game.CanBeRevealedBySearcherPreMove(cruiser));
        game.RevealBoardEntityBySearcherPreMove(cruiser);
        Assert.True(cruiser.CanPlayerSee(Player.me));
        // After one pre-move reveal, the carrier at (3,2), also adjacent, is no longer offered.
        Assert.False(game.CanBeRevealedBySearcherPreMove(carrier));

        // Activating the searcher first reveals its neighbours and then prompts for its move. The
        // move ends the turn.
        game.ActivateBoardEntity(searcher);
        Assert.True(carrier.CanPlayerSee(Player.me));
        Assert.Equal(Game.MovePromptType.MOVE_SEARCHER, game.currentMovePromptType);
        Move(game, searcher, (1, 2));
        Assert.Equal(1, game.currentPlayerId);

        game.currentPlayerId = 0;
        // In the reverse order, moving first leads to an activation prompt, and activating ends
        // the turn.
        Move(game, searcher, (1, 1));
        Assert.Equal(Game.MovePromptType.ACTIVATE_SEARCHER, game.currentMovePromptType);
        Assert.True(game.CanBoardEntityActivate(searcher));
        game.ActivateBoardEntity(searcher);
        Assert.Equal(1, game.currentPlayerId);
    }

    [Fact]
    public void APlayerWhoNeverAttacksLosesByPassivity()
    {
        Game game = NewStartedGame("\"BATTLE_CRUISER\"", "\"BATTLE_CRUISER\"");
        Put(game, 0, BoardEntity.Type.BATTLE_CRUISER, 1, 4);
        Put(game, 1, BoardEntity.Type.BATTLE_CRUISER, 3, 0);
        // Each pass submits an empty turn as player 0. The countdown starts at the limit and drops
        // by one per turn; after exactly the limit's number of passive turns the game ends.
        for (int turn = 0; turn < Game.PASSIVITY_TURN_LIMIT; turn++)
        {
            Assert.Equal(Game.PASSIVITY_TURN_LIMIT - turn, game.GetPlayersTurnsLeftUntilAutoDefeat());
            game.SubmitTurnAction();
            game.currentPlayerId = 0;
        }
        Assert.Equal(Game.State.FINISHED, game.state);
        // Player 0 loses on time, so player 1 wins and the result is no victory for me.
        Assert.Equal(Game.FinishState.TIMED_OUT, game.finishState);
        Assert.Equal(1, game.winningPlayerId);
        Assert.False(game.IsPlayerVictory());
    }

    [Fact]
    public void DestroyingTheCommandShipWinsAndLosingBothIsADraw()
    {
        // The opponent has only its command ship at (4,0), which the doomstar at (4,1) attacks.
        Game game = NewStartedGame("\"DOOMSTAR\"", "");
        BoardEntity doomstar = Put(game, 0, BoardEntity.Type.DOOMSTAR, 4, 1);
        MoveAndExpectFinish(game, doomstar, (4, 0));
        Assert.Equal(Game.FinishState.COMMAND_SHIP_DESTROYED, game.finishState);
        Assert.True(game.IsPlayerVictory());

        Game draw = NewStartedGame("", "");
        // With empty fleets my only entity is the command ship. Moving it beside the enemy's and
        // attacking destroys both, since their power is equal.
        BoardEntity myCommandShip = draw.board.GetBoardEntitiesByPlayer(Player.me)[0];
        myCommandShip.SetPosition(new BoardPosition(4, 1));
        MoveAndExpectFinish(draw, myCommandShip, (4, 0));
        Assert.Equal(Game.FinishState.DRAWN, draw.finishState);
        // A draw records no winner as -1.
        Assert.Equal(-1, draw.winningPlayerId);
    }

    static void MoveAndExpectFinish(Game game, BoardEntity entity, (int x, int y) step)
    {
        int changes = 0;
        // Finishing the game raises the state-change event exactly once.
        game.onStateChanged += state => changes++;
        Move(game, entity, step);
        Assert.Equal(Game.State.FINISHED, game.state);
        Assert.Equal(1, changes);
    }

    [Fact]
    public void AGameSurvivesSavingAndLoading()
    {
        Game game = NewStartedGame("\"HEAVY_FIGHTER\"", "\"CARRIER\"", "{\"x\":2,\"y\":2}");
        BoardEntity fighter = Put(game, 0, BoardEntity.Type.HEAVY_FIGHTER, 0, 0);
        Put(game, 1, BoardEntity.Type.CARRIER, 1, 1);
        // The fighter flies from (0,0) to (3,0) beside the enemy command ship, so the saved game
        // has an owner, a known fighter and a previous turn to restore.
        Move(game, fighter, (3, 0));

        Game loaded = Game.Load(new JSONWrapper(game.ConvertToJSON()));
        Assert.Equal(Game.State.IN_PROGRESS, loaded.state);
        Assert.Equal(1, loaded.currentPlayerId);
        Assert.Equal(5, loaded.board.width);
        // The reloaded entity is found by uid, which survives the round trip.
        BoardEntity loadedFighter = loaded.board.GetEntityByUId(fighter.uid);
        Assert.Equal(new BoardPosition(3, 0), loadedFighter.position);
        Assert.True(loadedFighter.isKnownFighter);
        // The owner is the reloaded player object itself, not a separate copy.
        Assert.Same(loaded.players[0], loadedFighter.owner);
        Assert.Equal(BoardEntity.Type.BLACK_HOLE, loaded.board.GetBlackHoleAt(new BoardPosition(2, 2)).type);
        // The previous turn's action refers to the very entity in the reloaded board.
        Assert.Same(loadedFighter, loaded.previousTurn.actions[0].boardEntity);
    }

    [Fact]
    public void TheAIPersonalitySurvivesJSON()
    {
        // Every personality field set here must come back equal after converting to JSON and
        // populating a fresh AI.
        AI ai = new AI() { id = 3, character = AI.Character.CaptainLondi, intelligence = 0.5f, aggression = 0.25f, cunning = 0.75f };
        AI copy = new AI();
        copy.PopulateFromJSON(new JSONWrapper(ai.ConvertToJSON()));
        Assert.Equal(3, copy.id);
        Assert.Equal(AI.Character.CaptainLondi, copy.character);
        Assert.Equal(0.5f, copy.intelligence);
        Assert.Equal(0.25f, copy.aggression);
        Assert.Equal(0.75f, copy.cunning);
    }
}
