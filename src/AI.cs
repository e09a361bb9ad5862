/*
 * Holds an AI opponent's tuning values and round-trips the id, the character and three of the
 * values through JSON under short keys.
 */
using UnityEngine;

public class AI : IJSONEncodable, IJSONEntity {
	public enum Character {
		Admiral,
		Alien,
		CaptainLondi,
		Daniel
	}
	public int id;
    public Character character;
	public float intelligence = 1;
	public float aggression = 0.7f;
	/// <summary>
	/// This field and the next two are neither written nor read by the JSON methods below.
	/// </summary>
	public float aggressionInc = 0.2f;
	public float cunning = 1;
	public float maxPercentile = 1;
	public float maxWeightDifference = 100;

	public void PopulateFromJSON(JSONWrapper json) {
		id = json.GetInt ("id");
        // The character is stored by its enum name, and Admiral is passed to GetEnum as the
        // default.
        character = json.GetEnum<Character>("character", Character.Admiral);
		json.Get ("int", ref intelligence);
		json.Get ("agg", ref aggression);
		json.Get ("cun", ref cunning);
	}

	public string ConvertToJSON() {
		JSONWrapper data = new JSONWrapper ();

		data.Put ("id", id);
		data.Put ("character", character.ToString());
		// These keys must match those read in PopulateFromJSON for a round trip.
		data.Put ("int", intelligence);
		data.Put ("agg", aggression);
		data.Put ("cun", cunning);

		return data.ConvertToJSON ();
	}
}
