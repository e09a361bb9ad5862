using System.Collections.Generic;

/// <summary>
/// The actions one player submitted until the turn passed to the other player.
/// </summary>
public class Turn : IJSONEntity, IJSONEncodable
{
    public int playerId;
    public List<TurnAction> actions = new List<TurnAction>();

    public void PopulateFromJSON(JSONWrapper json)
    {
        playerId = json.GetInt("playerId");
        json.Get("actions", ref actions);
    }

    public string ConvertToJSON()
    {
        JSONWrapper data = new JSONWrapper();
        data.Put("playerId", playerId);
        data.Put("actions", actions);
        return data.ConvertToJSON();
    }
}
