using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's own texts, by name, from Resources/Data/Strings.
/// </summary>
public static class Localization
{
    public static class Manager
    {
        private static Dictionary<string, string> strings;

        /// <summary>
        /// The text of that name, or the name itself when the table has none.
        /// </summary>
        public static string Get(object id)
        {
            if (strings == null)
            {
                var asset = Resources.Load<TextAsset>("Data/Strings");
                strings = asset == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
            }
            string key = id?.ToString() ?? "";
            return strings.TryGetValue(key, out var text) ? text : key;
        }
    }
}
