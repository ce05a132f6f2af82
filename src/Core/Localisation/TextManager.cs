/*
 * Looks up display texts by key from a JSON object of string pairs in Resources/strings, loaded on
 * the first Get. Without that asset, every key returns itself.
 */
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Core.Localisation
{
    // Texts by key from Resources/strings.json; a missing key shows as itself.
    public static class TextManager
    {
        private static Dictionary<string, string> s_texts;

        public static string Get(string key)
        {
            if (s_texts == null)
            {
                TextAsset asset = Resources.Load<TextAsset>("strings");
                // The dictionary is cached in a static field, so the asset is read only on the
                // first call.
                s_texts = asset != null
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(asset.text)
                    : new Dictionary<string, string>();
            }
            string text;
            return s_texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
