/*
 * Two extension helpers: one turns a count of seconds into a short English phrase, and the other
 * fetches an AI character's display name from Lexicon.
 */
namespace MiroRix
{
    public static class Extensions
    {
        /// <summary>
        /// Seconds as one whole unit, e.g. "45 seconds", "30 minutes", "2 hours", "3 days".
        /// </summary>
        public static string FormatTimeSingle(this double seconds)
        {
            string unit = "second";
            double amount = seconds;
            if (seconds >= 86400)
            {
                unit = "day";
                amount = seconds / 86400;
            }
            else if (seconds >= 3600)
            {
                unit = "hour";
                amount = seconds / 3600;
            }
            else if (seconds >= 60)
            {
                unit = "minute";
                amount = seconds / 60;
            }
            // Amounts round down and negatives show as 0: 5400 seconds is 1.5 hours and gives "1
            // hour", while -5 gives "0 seconds".
            int whole = (int)System.Math.Max(0, System.Math.Floor(amount));
            return whole + " " + unit + (whole == 1 ? string.Empty : "s");
        }

        public static string GetName(this AI.Character character)
        {
            return Lexicon.GetCharacterText(Lexicon.CharacterTextType.Name, character);
        }
    }
}
