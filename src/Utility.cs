using System.Collections.Generic;

namespace MidiOrganize
{
    /// <summary>Small helpers shared by the windows.</summary>
    public static class Utility
    {
        /// <summary>The setting stored under the key, or the default when there is none.</summary>
        public static string getSetting(Dictionary<string, string> settings, string key, string defaultValue)
        {
            string value;
            return settings != null && settings.TryGetValue(key, out value) && value != null ? value : defaultValue;
        }

        /// <summary>The text as a whole number; 0 when it is empty or not a number.</summary>
        public static int nullCheckZero(string text)
        {
            int value;
            return int.TryParse((text ?? "").Trim(), out value) ? value : 0;
        }
    }
}
