/// <summary>
/// Something that fills itself in from JSON; JSONWrapper.Get creates list items through it.
/// </summary>
public interface IJSONEntity
{
    void PopulateFromJSON(JSONWrapper json);
}
