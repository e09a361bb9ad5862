/*
 * Drives the scene built by the start program through its text commands: tile clicks, button
 * presses and waits. Tests then check the game, render and UI objects directly. Program output
 * goes to a StringWriter, so tests can assert on printed chat, labels and panel text. The engine
 * loop is reset before and after each test, and console output is restored afterwards.
 */
using System;
using System.IO;
using Start;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays through the scene the start program builds, with its commands.
/// </summary>
[Collection("engine")]
public class SceneTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets an empty writer.
    /// </summary>
    StringWriter output = new StringWriter();

    public SceneTests()
    {
        EngineLoop.Reset();
        Program.output = output;
        Program.echo = false;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Program.output = Console.Out;
    }

    [Fact]
    public void PlacedFleetMovesAndTheAIAnswers()
    {
        // The "ai" argument starts a game against the AI, which begins in placement.
        Program.Start(new[] { "ai" });
        Game game = Game.instance;
        Assert.Equal(Game.State.PLACEMENT, game.state);
        // A click on a tile I may not deploy on drops the picked ship.
        Program.Execute("click slot:HEAVY_FIGHTER");
        Program.Execute("click tile:4,1");
        Assert.False(GameUIManager.instance.selectionShipInfo.activeSelf);

        Program.Execute("button randomisePlacementBtn");
        Program.Execute("button startGameBtn");
        // Starting the game hands the first turn to me.
        Assert.Equal(Game.State.IN_PROGRESS, game.state);
        Assert.True(game.IsMyTurn());
        // Unrevealed enemy entities appear in the board text as "??".
        Assert.Contains("??", Program.BoardText());
        // The camera has flown in and the opponent greets me.
        Assert.Contains("chat " + game.players[PlayerId.PLAYER_TWO].name + ":", output.ToString());

        BoardEntity ship = null;
        TurnActionMove move = null;
        foreach (BoardEntity entity in game.board.GetBoardEntitiesByPlayer(Player.me))
        {
            // Picks the first entity with a plain move that is neither a retreat nor a black-hole
            // entry, so the clicks below meet no prompt.
            move = game.CanMoveBoardEntity(entity) ? entity.GetPossibleActionMoves().Find(m => !m.isRetreat && m.blackHoleUId < 0) : null;
            if (move != null)
            {
                ship = entity;
                break;
            }
        }
        Assert.NotNull(ship);
        // The end position is copied here for the later comparisons.
        BoardPosition to = move.endPosition.Clone();

        // Clicking my ship selects it and marks its reachable tiles as valid path tiles.
        Program.Execute("click tile:" + ship.position.x + "," + ship.position.y);
        Assert.Equal(BoardTileRender.PathState.Valid, GameRender.instance.GetBoardTileRenderByPosition(to).pathState);
        Program.Execute("click tile:" + to.x + "," + to.y);
        Program.Execute("click tile:" + to.x + "," + to.y);
        // If the two clicks have not already passed the turn, the done button submits it.
        if (game.IsMyTurn())
        {
            Program.Execute("button doneBtn");
        }

        Assert.True(ship.position == to);
        Vector3 tile = GameRender.instance.GetBoardTileRenderByPosition(to).transform.position;
        Vector3 render = GameRender.instance.GetBoardEntityRenderByEntity(ship).transform.position;
        // Unless the AI's answer destroyed it where it stood beside its attacker, the render is at its tile.
        Assert.True(!ship.IsAlive() || Mathf.Abs(tile.x - render.x) < 0.01f && Mathf.Abs(tile.z - render.z) < 0.01f);

        // The AI has played its turn and it is mine again.
        Assert.True(game.IsMyTurn() || game.IsGameOver());
        // The AI's reply is recorded as player two's previous turn with at least one action.
        Assert.NotNull(game.previousTurn);
        Assert.Equal(PlayerId.PLAYER_TWO, game.previousTurn.playerId);
        Assert.NotEmpty(game.previousTurn.actions);
        Assert.Contains("your turn", output.ToString());
    }

    [Fact]
    public void AnEnemyShipIsSelectedAndRevealedAndNoOptionOutlivesItsAction()
    {
        Program.Start(new[] { "ai" });
        Program.Execute("button randomisePlacementBtn");
        Program.Execute("button startGameBtn");
        Game game = Game.instance;
        // The chosen enemy stands in row 1. The searcher is moved to the tile just below it, in
        // row 2, so the two are adjacent.
        BoardEntity enemy = game.board.GetBoardEntitiesByPlayer(Player.me.GetOpponent()).Find(e => e.position.y == 1 && e.position.x < 8);
        BoardEntity searcher = game.board.GetBoardEntitiesByPlayer(Player.me).Find(e => e.type == BoardEntity.Type.SEARCHER);
        searcher.SetPosition(new BoardPosition(enemy.position.x, 2));

        Program.Execute("click tile:" + enemy.position.x + ",1");
        // Clicking a hidden enemy shows it as unknown until the reveal button is pressed.
        Assert.Contains("shipInfoTitleLbl: UNKNOWN SHIP", output.ToString());
        Program.Execute("button revealBtn");
        Assert.True(enemy.isRevealed);

        // The searcher's options are dropped once it is activated; an unlit tile then picks nothing.
        Program.Execute("click tile:" + enemy.position.x + ",2");
        Program.Execute("button activateBtn");
        Program.Execute("click tile:" + (enemy.position.x + 1) + ",2");
        Assert.Null(game.currentTurnAction);
    }

    [Theory]
    [InlineData("ai", Game.Type.AI, "finishedSinglePlayerInfo")]
    [InlineData("scenario", Game.Type.AI, "finishedScenarioInfo")]
    [InlineData("ai", Game.Type.MULTIPLAYER, "finishedMultiplayerInfo")]
    public void FinishedPanelMatchesTheGameType(string start, Game.Type type, string panel)
    {
        // The scenario start uses scenario 0; the other two cases share the AI start.
        Program.Start(start == "scenario" ? new[] { "scenario", "0" } : new[] { "ai" });
        Program.Execute("button randomisePlacementBtn");
        Program.Execute("button startGameBtn");

        // Reload the game as a saved game that has ended in my victory.
        Game game = Game.instance;
        // Overriding the type lets the same AI game be reloaded as a multiplayer game.
        game.settings.type = type;
        game.state = Game.State.FINISHED;
        game.finishState = Game.FinishState.COMMAND_SHIP_DESTROYED;
        game.winningPlayerId = PlayerId.PLAYER_ONE;
        SceneManager.instance.LoadGame(new JSONWrapper(game.ConvertToJSON()));
        // Waiting one second lets the reloaded scene show its finished panel.
        Program.Execute("wait 1");

        GameUIManager ui = GameUIManager.instance;
        Assert.True(ui.gameFinishedUI.activeInHierarchy);
        // Exactly one of the three finished panels is active, the one that matches the game type.
        Assert.Equal(panel == "finishedScenarioInfo", ui.finishedScenarioInfo.gameObject.activeInHierarchy);
        Assert.Equal(panel == "finishedSinglePlayerInfo", ui.finishedSinglePlayerInfo.gameObject.activeInHierarchy);
        Assert.Equal(panel == "finishedMultiplayerInfo", ui.finishedMultiplayerInfo.gameObject.activeInHierarchy);
        // The multiplayer panel words the victory differently from the other two.
        Assert.Contains(panel == "finishedMultiplayerInfo" ? "was victorious" : "You defeated", output.ToString());
    }

    [Fact]
    public void ATileShowsTheTextureOfItsStatesWithCornersTurned()
    {
        Program.Start(new[] { "ai" });
        BoardTileRender tile = GameRender.instance.GetBoardTileRenderByPosition(new BoardPosition(3, 3));
        BoardTileRender corner = GameRender.instance.GetBoardTileRenderByPosition(new BoardPosition(0, 0));
        // Reset shows the base texture: the plain one for an inner tile, the corner one for (0,0).
        tile.Reset();
        corner.Reset();
        Assert.Same(tile.mainTxr, tile.gridImage.texture);
        Assert.Same(corner.mainCnrTxr, corner.gridImage.texture);
        // The corner texture at (0,0) is turned by this rotation.
        Assert.Equal(Quaternion.Euler(90f, 90f, 0f), corner.gridImage.transform.localRotation);

        tile.SetBaseState(BoardTileRender.BaseState.P1);
        tile.SetHoverState(BoardTileRender.HoverState.Hover);
        // Each later state takes over the texture: hover over P1, then selection, then a valid
        // path.
        Assert.Same(tile.p1HoverTxr, tile.gridImage.texture);
        tile.SetSelectedState(BoardTileRender.SelectedState.Selected);
        Assert.Same(tile.p1SelectedTxr, tile.gridImage.texture);
        tile.SetPathState(BoardTileRender.PathState.Valid);
        Assert.Same(tile.pathValidHoverTxr, tile.gridImage.texture);

        corner.SetBaseState(BoardTileRender.BaseState.P2Placement);
        // A corner shows the corner variant of each state's texture.
        Assert.Same(corner.p2PlacementAvailableCnrTxr, corner.gridImage.texture);
        corner.SetPathState(BoardTileRender.PathState.P1Set);
        Assert.Same(corner.p1PathCnrTxr, corner.gridImage.texture);
    }

    [Fact]
    public void ADestroyedShipExplodesAndTheExplosionGoesBackToItsPool()
    {
        Program.Start(new[] { "ai" });
        Program.Execute("button randomisePlacementBtn");
        Program.Execute("button startGameBtn");
        BoardEntity ship = Game.instance.board.GetBoardEntitiesByPlayer(Player.me)[0];
        // Marking the ship destroyed directly, then running one frame, hides its render and spawns
        // an explosion under the assets manager.
        ship.state = BoardEntity.State.DESTROYED;
        EngineLoop.Frame();
        GameObject explosion = AssetsManager.instance.GetComponentInChildren<AssetManagerAutoReset>().gameObject;
        Assert.False(GameRender.instance.GetBoardEntityRenderByEntity(ship).gameObject.activeSelf);

        // After two seconds the explosion deactivates itself. Asking for an explosion with the
        // same id returns that very object from the pool.
        Program.Execute("wait 2");
        Assert.False(explosion.activeSelf);
        Assert.Same(explosion, AssetsManager.instance.GetExplosion(explosion.GetComponent<AssetManagerAutoReset>().id, Vector3.zero));
    }
}
