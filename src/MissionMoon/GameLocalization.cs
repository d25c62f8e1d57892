/*
 * Looks up text for a key in this asset's per-language entries and falls back to a second asset.
 * Resolve tries the exact language, then the part before the first hyphen, checking this asset and
 * then the fallback for each. It ends at the default language through Primary.
 */
using UnityEngine;

namespace MissionMoon
{
    public sealed class GameLocalization : ScriptableObject
    {
        public string defaultLanguage = "ru";
        public TranslationEntry[] entries = new TranslationEntry[0];
        /// <summary>
        /// Null means no value exists for this key and language, while a value with null text
        /// yields an empty string, so callers can tell absent from blank.
        /// </summary>
        private string Raw(string key, string language)
        {
            foreach (var entry in entries ?? new TranslationEntry[0])
                if (entry is not null && entry.key == key)
                    foreach (var value in entry.values ?? new LocalizedValue[0])
                        if (value is not null && value.language == language)
                            return value.text ?? "";
            return null;
        }
        private string Primary(GameLocalization fallback, string key)
        {
            var primary = Raw(key, defaultLanguage);
            if (!string.IsNullOrWhiteSpace(primary)) return primary;
            return fallback ? fallback.Lookup(key, defaultLanguage) : null;
        }
        public string Resolve(GameLocalization fallback, string key, string language)
        {
            // For "en-US" the base is "en"; with no hyphen, or a hyphen at index 0, the base
            // repeats the language and that candidate is checked twice.
            var baseLanguage = (language ?? "").IndexOf('-') > 0
                ? language[..language.IndexOf('-')] : language;
            foreach (var candidate in new[] { language, baseLanguage })
            {
                var selected = Raw(key, candidate);
                // A blank value found here skips the fallback and the base language and goes
                // straight to the default language.
                if (selected is not null)
                    return string.IsNullOrWhiteSpace(selected)
                        ? Primary(fallback, key) : selected;
                selected = fallback ? fallback.Raw(key, candidate) : null;
                if (!string.IsNullOrWhiteSpace(selected)) return selected;
            }
            return Primary(fallback, key);
        }
        public string Lookup(string key, string language)
        {
            foreach (var entry in entries ?? new TranslationEntry[0])
            {
                if (entry is null || entry.key != key) continue;
                foreach (var value in entry.values ?? new LocalizedValue[0])
                    if (value is not null && value.language == language &&
                        !string.IsNullOrWhiteSpace(value.text))
                        return value.text;
                // Within each matching entry the order is exact language, then the base before the
                // hyphen, then this asset's default; blank texts are skipped, and the next entry
                // with the same key is tried.
                var separator = (language ?? "").IndexOf('-');
                if (separator > 0)
                    foreach (var value in entry.values ?? new LocalizedValue[0])
                        if (value is not null && value.language == language[..separator] &&
                            !string.IsNullOrWhiteSpace(value.text))
                            return value.text;
                foreach (var value in entry.values ?? new LocalizedValue[0])
                    if (value is not null && value.language == defaultLanguage &&
                        !string.IsNullOrWhiteSpace(value.text))
                        return value.text;
            }
            return null;
        }
    }
}
