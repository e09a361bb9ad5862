using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One mission of the campaign, read from Scenarios.json beside the program; the campaign plays
/// them in the file's order.
/// </summary>
public class Scenario : IJSONEntity
{
    static List<Scenario> scenarios;

    public int id;
    public string name;
    public Game.Settings gameSettings;

    static List<Scenario> GetScenarios()
    {
        if (scenarios == null)
        {
            scenarios = new List<Scenario>();
            JSONWrapper json = new JSONWrapper(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Scenarios.json")));
            json.Get("scenarios", ref scenarios);
        }
        return scenarios;
    }

    public static Scenario GetScenarioById(int id)
    {
        return GetScenarios().Find(scenario => scenario.id == id);
    }

    /// <summary>
    /// The scenario after this one, or null after the last.
    /// </summary>
    public static Scenario GetNextScenario(Scenario scenario)
    {
        int index = GetScenarios().IndexOf(scenario);
        return index >= 0 && index + 1 < scenarios.Count ? scenarios[index + 1] : null;
    }

    /// <summary>
    /// A free game against a character picked at random, on the standard board and fleets.
    /// </summary>
    public static Game.Settings GetFreeGameSettings()
    {
        Game.Settings settings = new Game.Settings();
        settings.ai.character = (AI.Character)UnityEngine.Random.Range(0, Enum.GetValues(typeof(AI.Character)).Length);
        return settings;
    }

    public void PopulateFromJSON(JSONWrapper json)
    {
        id = json.GetInt("id");
        name = json.GetString("name", string.Empty);
        gameSettings = new Game.Settings();
        gameSettings.PopulateFromJSON(json.GetJson("settings"));
        gameSettings.scenarioId = id;
    }
}
