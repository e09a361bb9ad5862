/*
 * Drives the computer opponent through the start program's Program.Start and Program.Execute entry
 * points, and checks its fleet placement, its choice of move, its aggression and its lines. Each
 * test starts a numbered scenario on a freshly reset engine loop, then reads or overwrites the
 * static state of Game.instance and AILogic, partly through private fields reached by reflection.
 * StartAITurn and PlanMove build a turn whose only candidate actions are the ones a test adds, so
 * AILogic.ConfirmMove chooses from a known list.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Start;
using UnityEngine;
using Xunit;

/// <summary>
/// The computer opponent as the game drives it, in the scene the start program builds.
/// </summary>
[Collection("engine")]
public class AITests : IDisposable
{
    public AITests()
    {
        EngineLoop.Reset();
        Program.output = TextWriter.Null;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Program.output = Console.Out;
    }

    static float Aggression()
    {
        // Reads the private static value that AILogic keeps from one turn to the next.
        return (float)typeof(AILogic).GetField("currentAggression", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    /// <summary>
    /// Scenario 0 with my fleet placed, set at the AI's turn without its own calculation.
    /// </summary>
    static Game StartAITurn()
    {
        Program.Start(new[] { "scenario", "0" });
        Program.Execute("button randomisePlacementBtn");
        Game game = Game.instance;
        game.state = Game.State.IN_PROGRESS;
        game.currentPlayerId = PlayerId.PLAYER_TWO;
        // Zeroing entityDifference and clearing the candidate list leaves ConfirmMove only the
        // actions that PlanMove adds.
        typeof(AILogic).GetField("entityDifference", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        AILogic.allPossibleTurnActions.Clear();
        return game;
    }

    static BoardEntity PlanMove(Game game, BoardEntity.Type type, int x, int y, float weight)
    {
        BoardEntity entity = game.board.GetBoardEntitiesByPlayer(game.players[PlayerId.PLAYER_TWO]).Find(e => e.type == type);
        // The action moves the first player-two entity of that type to (x, y) in one step, and its
        // aiWeight is the value ConfirmMove ranks.
        TurnAction action = new TurnAction(TurnAction.Type.MOVE, entity) { aiWeight = weight };
        action.subMoves.Add(new TurnActionMove(entity, new BoardPosition(x, y)));
        AILogic.allPossibleTurnActions.Add(action);
        return entity;
    }

    [Fact]
    public void TheAIPlacesItsFleetOnItsRowsWithMinefieldsInFrontAndKeepsPreselectedShips()
    {
        Program.Start(new[] { "scenario", "2" });
        Game game = Game.instance;
        var fleet = game.board.GetBoardEntitiesByPlayer(game.players[PlayerId.PLAYER_TWO]);
        Assert.Empty(game.board.GetUnplacedSelectionEntities(game.players[PlayerId.PLAYER_TWO]));
        // Every ship must sit on rows 0 or 1 on its own square, with minefields on row 1 and the
        // command ship at (4, 0).
        Assert.All(fleet, e => Assert.True(e.position.y <= 1));
        Assert.Equal(fleet.Count, fleet.Select(e => e.position.ToString()).Distinct().Count());
        Assert.All(fleet.FindAll(e => e.IsMinefield()), e => Assert.Equal(1, e.position.y));
        Assert.Equal(new BoardPosition(4, 0), fleet.Find(e => e.IsCommandShip()).position);
    }

    [Fact]
    public void ConfirmMovePlaysOnlyMovesWithinMaxWeightDifferenceOfTheBest()
    {
        Game game = StartAITurn();
        game.settings.ai.maxWeightDifference = 1;
        // With maxWeightDifference 1, weights 10 and 9.5 are within 1 of the best and may be
        // played, while weight 1 lies 9 below and must never be played.
        BoardEntity best = PlanMove(game, BoardEntity.Type.DREADNOUGHT, 0, 2, 10);
        BoardEntity close = PlanMove(game, BoardEntity.Type.BATTLE_CRUISER, 1, 2, 9.5f);
        BoardEntity poor = PlanMove(game, BoardEntity.Type.CARRIER, 2, 2, 1);
        BoardPosition[] starts = { best.position, close.position, poor.position };
        // Each of the six rounds resets both candidates, so either move is legal again. Exactly
        // one of them must move (the != acts as exclusive or), and then the turn passes to player
        // one.
        for (int i = 0; i < 6; i++)
        {
            best.SetPosition(starts[0]);
            close.SetPosition(starts[1]);
            game.currentPlayerId = PlayerId.PLAYER_TWO;
            AILogic.ConfirmMove();
            Assert.True((best.position == new BoardPosition(0, 2)) != (close.position == new BoardPosition(1, 2)));
            Assert.True(poor.position == starts[2]);
            Assert.Equal(PlayerId.PLAYER_ONE, game.currentPlayerId);
        }
    }

    [Fact]
    public void AggressionGrowsEachAITurnAndFallsBackWhenItCaptures()
    {
        Game game = StartAITurn();
        float baseAggression = game.settings.ai.aggression;
        float increment = game.settings.ai.aggressionInc;
        Assert.Equal(baseAggression, Aggression());

        AILogic.ConfirmMove();
        game.currentPlayerId = PlayerId.PLAYER_TWO;
        AILogic.ConfirmMove();
        // Two AI turns add the increment twice, so base 0.5 with increment 0.1 gives 0.7. The last
        // argument compares to three decimal places.
        Assert.Equal(baseAggression + 2 * increment, Aggression(), 3);

        BoardEntity searcher = game.board.GetBoardEntitiesByPlayer(Player.me).Find(e => e.type == BoardEntity.Type.SEARCHER);
        // Planning the dreadnought onto the searcher's square makes the AI's only move a capture.
        searcher.SetPosition(new BoardPosition(0, 2));
        PlanMove(game, BoardEntity.Type.DREADNOUGHT, 0, 2, 1);
        game.currentPlayerId = PlayerId.PLAYER_TWO;
        AILogic.ConfirmMove();
        Assert.False(searcher.IsAlive());
        // After the capture, aggression must be one increment above base (0.6 in the example
        // above), and the chat box must show one of the three ConflictWon lines.
        Assert.Equal(baseAggression + increment, Aggression(), 3);
        Assert.Contains(GameUIManager.instance.player2Panel.chatBox.textLbl.text, Enumerable.Range(1, 3).Select(n => I2.Loc.ScriptLocalization.Get("Character1/ConflictWon" + n)));
    }

    [Fact]
    public void LinesNameThePlayerAndTheCampaignEndsAfterTheLastScenario()
    {
        Program.Start(new[] { "scenario", "0" });
        Player.me.name = "Zed";
        string hello = Lexicon.GetCharacterText(Lexicon.CharacterTextType.Hello, AI.Character.Admiral);
        Assert.Contains("Zed", hello);
        Assert.DoesNotContain("<name>", hello);
        Assert.NotEmpty(Lexicon.GetCharacterText(Lexicon.CharacterTextType.Confused, AI.Character.Admiral));

        // Scenario 3 has no successor, so the campaign ends there.
        Assert.Same(Scenario.GetScenarioById(1), Scenario.GetNextScenario(Scenario.GetScenarioById(0)));
        Assert.Null(Scenario.GetNextScenario(Scenario.GetScenarioById(3)));
    }
}
