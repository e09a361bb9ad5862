/// <summary>
/// One step of a move. blackHoleUId names the black hole this step ends in, or -1.
/// </summary>
public class TurnActionMove : IJSONEntity, IJSONEncodable
{
    /// <summary>
    /// Records one step of a move and round-trips it through JSON under the short keys x, y, bh and
    /// ret. boardEntity is set only by the constructor and is never written to or read from JSON,
    /// so a step loaded from JSON has it null.
    /// </summary>
    public BoardPosition endPosition;
    public BoardEntity boardEntity;
    public int blackHoleUId = -1;
    public bool isRetreat;

    public TurnActionMove()
    {
    }

    public TurnActionMove(BoardEntity boardEntity, BoardPosition endPosition, int blackHoleUId = -1, bool isRetreat = false)
    {
        this.boardEntity = boardEntity;
        this.endPosition = endPosition;
        this.blackHoleUId = blackHoleUId;
        this.isRetreat = isRetreat;
    }

    public void PopulateFromJSON(JSONWrapper json)
    {
        endPosition = new BoardPosition(json.GetInt("x"), json.GetInt("y"));
        // A missing bh key reads as -1 and a missing ret key as false, which matches the field
        // defaults.
        blackHoleUId = json.GetInt("bh", -1);
        isRetreat = json.GetBool("ret");
    }

    public string ConvertToJSON()
    {
        JSONWrapper data = new JSONWrapper();
        // endPosition must be set before writing, because its coordinates are read directly.
        data.Put("x", endPosition.x);
        data.Put("y", endPosition.y);
        data.Put("bh", blackHoleUId);
        data.Put("ret", isRetreat);
        return data.ConvertToJSON();
    }

    public override string ToString()
    {
        return "Move to " + endPosition + (blackHoleUId >= 0 ? " via black hole " + blackHoleUId : string.Empty) + (isRetreat ? " (retreat)" : string.Empty);
    }
}
