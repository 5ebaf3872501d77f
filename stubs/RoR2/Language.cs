// Stand-in for Risk of Rain 2's Language: English strings by token, filled by R2API's LanguageAPI.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class Language
    {
        /// <summary>
        /// Only English is held here, while the game's Language keeps strings for each language.
        /// </summary>
        internal static readonly Dictionary<string, string> english = new Dictionary<string, string>();

        static Language() => Engine.Resetting += english.Clear;

        public static string GetString(string token) => english.TryGetValue(token, out var text) ? text : token;
    }
}
