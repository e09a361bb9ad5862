using System.Collections.Generic;

/// <summary>
/// One thing a piece does in a turn; a move keeps its steps in subMoves, the last one being where
/// it ends.
/// </summary>
public class TurnAction : IJSONEntity, IJSONEncodable
{
    public enum Type
    {
        MOVE,
        RETREAT,
        REVEAL_ENTITY,
        ACTIVATE_ENTITY
    }

    public Type type;
    public BoardEntity boardEntity;
    public List<TurnActionMove> subMoves = new List<TurnActionMove>();
    public BoardPosition startPosition;
    public float aiWeight;

    /// <summary>
    /// Set by Game.PopulateFromJSON so the action's piece can be found again by its uid.
    /// </summary>
    public int boardEntityUId = -1;

    public TurnAction()
    {
    }

    public TurnAction(Type type, BoardEntity boardEntity)
    {
        this.type = type;
        this.boardEntity = boardEntity;
        startPosition = boardEntity.position == null ? null : boardEntity.position.Clone();
    }

    public bool IsEmpty()
    {
        return type == Type.MOVE && subMoves.Count == 0;
    }

    public void PopulateFromJSON(JSONWrapper json)
    {
        type = json.GetEnum("type", Type.MOVE);
        boardEntityUId = json.GetInt("uid", -1);
        json.Get("moves", ref subMoves);
        JSONWrapper start = json.GetJson("start");
        if (start != null)
        {
            startPosition = new BoardPosition();
            startPosition.PopulateFromJSON(start);
        }
    }

    public string ConvertToJSON()
    {
        JSONWrapper data = new JSONWrapper();
        data.Put("type", type);
        data.Put("uid", boardEntity.uid);
        data.Put("moves", subMoves);
        data.Put("start", startPosition);
        return data.ConvertToJSON();
    }
}
