/*
 * Resolves the localized text an AI character speaks or is labelled with. GetCharacterText returns
 * Name and Tagline from fixed ScriptLocalization properties for the four characters. Every other
 * kind builds a term key from the character's number and the kind, adding a random suffix when
 * dialogueAmount lists more than one variant. The term is fetched through I2 Localization, then
 * the player's name and the name of the opponent's last affected entity are filled in.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class Lexicon
{
    /// <summary>
    /// Kinds of text; Name and Tagline are absent from dialogueAmount and take a different route
    /// from the rest.
    /// </summary>
    public enum CharacterTextType
    {
        Name,
        Tagline,
        Hello,
        Intro,
        Thinking,
        ConflictWon,
        ConflictLost,
        ConflictDrawn,
        Confused,
        Random,
        Victory,
        Defeat
    }
    /// <summary>
    /// make sure this matches the google sheet
    /// use -1 to indicate no character dialogue
    /// </summary>
    static Dictionary<CharacterTextType, int> dialogueAmount = new Dictionary<CharacterTextType, int>
    {
        { CharacterTextType.Hello, 3 },
        { CharacterTextType.Intro, 3 },
        { CharacterTextType.Thinking, 6 },
        { CharacterTextType.ConflictWon, 3 },
        { CharacterTextType.ConflictLost, 3 },
        { CharacterTextType.ConflictDrawn, 3 },
        { CharacterTextType.Confused, 3 },
        { CharacterTextType.Random, 3 },
        { CharacterTextType.Victory, 3 },
        { CharacterTextType.Defeat, 3 },
    };
    public static string GetCharacterText(CharacterTextType type, AI.Character character)
    {

        // Localization terms number the characters as the Name and Tagline cases below do:
        // Admiral 1, CaptainLondi 2, Alien 3, Daniel 4.
        int characterNumber = new int[] { 1, 3, 2, 4 }[(int)character];

        string key = string.Empty;
        int randomNumber = 1;

        // TryGetValue writes 0 for a kind missing from dialogueAmount, replacing the starting 1,
        // so such kinds, like any with a count of 1, use the key without a suffix.
        dialogueAmount.TryGetValue(type, out randomNumber);

        // Name and Tagline return from inside this switch; every other kind only sets key.
        switch (type)
        {
            case CharacterTextType.Name:
                switch (character)
                {
                    case AI.Character.Admiral:
                        return ScriptLocalization.Character1.Name;
                    case AI.Character.CaptainLondi:
                        return ScriptLocalization.Character2.Name;
                    case AI.Character.Alien:
                        return ScriptLocalization.Character3.Name;
                    case AI.Character.Daniel:
                        return ScriptLocalization.Character4.Name;
                }
                break;
            case CharacterTextType.Tagline:
                switch (character)
                {
                    case AI.Character.Admiral:
                        return ScriptLocalization.Character1.Tagline;
                    case AI.Character.CaptainLondi:
                        return ScriptLocalization.Character2.Tagline;
                    case AI.Character.Alien:
                        return ScriptLocalization.Character3.Tagline;
                    case AI.Character.Daniel:
                        return ScriptLocalization.Character4.Tagline;
                }
                break;
            // Each term key is the character number, a slash and the kind, such as
            // Character2/Hello for characterNumber 2.
            case CharacterTextType.Hello:
                key = "Character" + characterNumber + "/Hello";
                break;
            case CharacterTextType.Intro:
                key = "Character" + characterNumber + "/Intro";
                break;
            case CharacterTextType.Thinking:
                key = "Character" + characterNumber + "/Thinking";
                break;
            case CharacterTextType.ConflictLost:
                key = "Character" + characterNumber + "/ConflictLost";
                break;
            case CharacterTextType.ConflictWon:
                key = "Character" + characterNumber + "/ConflictWon";
                break;
            case CharacterTextType.ConflictDrawn:
                key = "Character" + characterNumber + "/ConflictDrawn";
                break;
            case CharacterTextType.Confused:
                key = "Character" + characterNumber + "/Confused";
                break;
            case CharacterTextType.Random:
                key = "Character" + characterNumber + "/Random";
                break;
            case CharacterTextType.Victory:
                key = "Character" + characterNumber + "/Victory";
                break;
            case CharacterTextType.Defeat:
                key = "Character" + characterNumber + "/Defeat";
                break;
            default:
                break;
        }

        string text = string.Empty;

        // A count above 1 adds a random variant number: Thinking lists 6, so characterNumber 2
        // gives one of Character2/Thinking1 through Character2/Thinking6.
        if (randomNumber > 1)
        {
            // Random.Range with ints excludes the upper bound, so randomNumber + 1 lets a count of 3
            // pick suffix 1, 2 or 3.
            text = I2.Loc.ScriptLocalization.Get(key + UnityEngine.Random.Range(1, randomNumber + 1));
        }
        else
        {
            text = I2.Loc.ScriptLocalization.Get(key);
        }

        // Each <name> placeholder becomes the local player's name.
        text = text.Replace("<name>", Player.me.name);

        // The opponent's lastAffectedBoardEntity fills <ship>; with none recorded the placeholder
        // stays in the text.
        BoardEntity lastLost = Player.me.GetOpponent().lastAffectedBoardEntity;
        if (lastLost != null)
            text = text.Replace("<ship>", lastLost.GetName());

        return text;
    }

}
