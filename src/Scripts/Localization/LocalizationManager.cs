using System.Collections.Generic;
using UnityEngine;

namespace Localization.Static
{
    public static class LocalizationManager
    {
        static Dictionary<string, string> texts;

        // The text for the key from Resources/Localization (key=text a line); the key itself when the table lacks it
        public static string GetText(string key)
        {
            if (texts == null)
            {
                texts = new Dictionary<string, string>();
                foreach (string line in Resources.Load<TextAsset>("Localization").text.Split('\n'))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                        texts[line.Substring(0, separator)] = line.Substring(separator + 1).Trim();
                }
            }
            string text;
            return texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
