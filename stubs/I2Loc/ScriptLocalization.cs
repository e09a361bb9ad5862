// Stand-in for the script API of the localization package (I2.Loc ScriptLocalization); not the real package.
using System;
using System.Collections.Generic;
using System.IO;

namespace I2.Loc;

/// <summary>Terms read once from Terms.txt beside the program: "term TAB text" per line.</summary>
public static class ScriptLocalization
{
    static Dictionary<string, string> terms;

    /// <summary>The text of a term, or the empty string when it is missing.</summary>
    public static string Get(string term)
    {
        if (terms == null)
        {
            terms = Load(Path.Combine(AppContext.BaseDirectory, "Terms.txt"));
        }
        string text;
        return term != null && terms.TryGetValue(term, out text) ? text : string.Empty;
    }

    static Dictionary<string, string> Load(string path)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        if (!File.Exists(path))
        {
            Console.Error.WriteLine("ScriptLocalization: no terms file at " + path);
            return result;
        }
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.TrimEnd('\r');
            int tab = line.IndexOf('\t');
            if (line.Trim().Length == 0 || line.StartsWith("#") || tab <= 0)
            {
                continue;
            }
            result[line.Substring(0, tab).Trim()] = line.Substring(tab + 1).Trim();
        }
        return result;
    }

    public static class Character1
    {
        public static string Name => Get("Character1/Name");
        public static string Tagline => Get("Character1/Tagline");
    }

    public static class Character2
    {
        public static string Name => Get("Character2/Name");
        public static string Tagline => Get("Character2/Tagline");
    }

    public static class Character3
    {
        public static string Name => Get("Character3/Name");
        public static string Tagline => Get("Character3/Tagline");
    }

    public static class Character4
    {
        public static string Name => Get("Character4/Name");
        public static string Tagline => Get("Character4/Tagline");
    }
}
