/*
 * Holds a tile's position and corner, plus six tables of AI scores keyed by the piece they were
 * worked out for. ResetAI empties every table, so scores from an earlier calculation are not mixed
 * into the next one.
 */
using System.Collections.Generic;

/// <summary>
/// One square of the board, with the scores AILogic works out for each of its pieces that could
/// end a move here.
/// </summary>
public class BoardTile
{
    public enum Corner
    {
        None,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    public BoardPosition position;
    public Corner corner;

    public Dictionary<BoardEntity, float> aiEstimatedDefence = new Dictionary<BoardEntity, float>();
    public Dictionary<BoardEntity, float> aiSubsequentDanger = new Dictionary<BoardEntity, float>();
    public Dictionary<BoardEntity, float> aiSubsequentAttackingPotential = new Dictionary<BoardEntity, float>();
    public Dictionary<BoardEntity, float> aiAttackingPower = new Dictionary<BoardEntity, float>();
    public Dictionary<BoardEntity, float> aiDefendingPower = new Dictionary<BoardEntity, float>();
    public Dictionary<BoardEntity, TurnAction> aiBlackHolesUsedPosition = new Dictionary<BoardEntity, TurnAction>();

    public BoardTile(BoardPosition position, Corner corner)
    {
        this.position = position;
        this.corner = corner;
    }

    public void ResetAI()
    {
        aiEstimatedDefence.Clear();
        aiSubsequentDanger.Clear();
        aiSubsequentAttackingPotential.Clear();
        aiAttackingPower.Clear();
        aiDefendingPower.Clear();
        aiBlackHolesUsedPosition.Clear();
    }
}
