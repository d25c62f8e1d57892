/*
 * Serializable translation records: each key holds one text per language code, and "ru" is the
 * default code.
 */
using System;
using UnityEngine;

namespace MissionMoon
{
    [Serializable]
    public sealed class LocalizedValue
    {
        public string language = "ru";
        [TextArea(1,8)] public string text;
    }
    [Serializable]
    public sealed class TranslationEntry
    {
        public string key;
        public LocalizedValue[] values = new LocalizedValue[0];
    }
}
