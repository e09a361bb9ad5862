/// <summary>
/// A tile's column (x) and row (y). Two positions are equal when both values match.
/// </summary>
public class BoardPosition : IJSONEntity, IJSONEncodable
{
    public int x;
    public int y;

    public BoardPosition()
    {
    }

    public BoardPosition(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Returns a separate object, so changing x or y on one copy leaves the other unchanged.
    /// </summary>
    public BoardPosition Clone()
    {
        return new BoardPosition(x, y);
    }

    /// <summary>
    /// Null-safe: two nulls are equal and one null is unequal, so comparisons such as position !=
    /// null work without throwing.
    /// </summary>
    public static bool operator ==(BoardPosition a, BoardPosition b)
    {
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            return ReferenceEquals(a, null) && ReferenceEquals(b, null);
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(BoardPosition a, BoardPosition b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Subtracts column from column and row from row. For example, (5,2) minus (3,4) gives (2,-2).
    /// </summary>
    public static BoardPosition operator -(BoardPosition a, BoardPosition b)
    {
        return new BoardPosition(a.x - b.x, a.y - b.y);
    }

    /// <summary>
    /// Goes through ==, so Equals agrees with the operator, including for a null argument.
    /// </summary>
    public override bool Equals(object obj)
    {
        return this == obj as BoardPosition;
    }

    public override int GetHashCode()
    {
        // Equal positions always give equal hashes. For example, (3,4) gives 3004.
        return x * 1000 + y;
    }

    public void PopulateFromJSON(JSONWrapper json)
    {
        x = json.GetInt("x");
        y = json.GetInt("y");
    }

    public string ConvertToJSON()
    {
        JSONWrapper data = new JSONWrapper();
        data.Put("x", x);
        data.Put("y", y);
        return data.ConvertToJSON();
    }

    public override string ToString()
    {
        return "(" + x + "," + y + ")";
    }
}
