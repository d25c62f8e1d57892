/*
 * Serializable data for the intro dialogue (lines, each with optional player replies), for
 * purchasable notes and for game-wide assets, plus static save helpers. LunarContent is a
 * ScriptableObject loaded from Resources. LunarProgress keeps note ownership and best times in
 * GameSaveStore under keys built from a fixed prefix plus the note or level id, and spends
 * crystals through PlayerProfileStore.
 */
using UnityEngine;

namespace MissionMoon
{
    [System.Serializable]
    public sealed class LunarReply
    {
        [InspectorName("Портрет ответа")] public Sprite responsePortrait;
        [InspectorName("Текст")] public string text = "С чего начнём?";
        [TextArea(2, 5)] public string rabbitResponse = "Поищем полезные детали.";
    }

    [System.Serializable]
    public sealed class LunarLine
    {
        [TextArea(2, 6)] public string text;
        [InspectorName("Чёрный экран")] public bool blackScreen;
        public Sprite background;
        public Sprite portrait;
        [InspectorName("Говорящий")] public string speaker = "Лунный Заяц";
        [InspectorName("Показать зайца")] public bool showRabbit = true;
        [InspectorName("Ответы игрока")] public LunarReply[] replies = new LunarReply[0];
    }

    [System.Serializable]
    public sealed class LunarNote
    {
        public string id;
        public string title;
        [TextArea(3, 10)] public string text;
        public Sprite illustration;
        [InspectorName("Источник")] public string sourceUrl;
        [Min(0)] public int price = 12;
    }

    [CreateAssetMenu(menuName = "Лунный Заяц/Контент игры")]
    public sealed class LunarContent : ScriptableObject
    {
        public string gameTitle = "Лунный Заяц";
        public WorldData[] worlds = new WorldData[0];
        [InspectorName("Вступление")] public LunarLine[] introduction = new LunarLine[0];
        [InspectorName("Записи")] public LunarNote[] notes = new LunarNote[0];
        public Sprite rabbit;
        public Sprite portrait;
        public Sprite star;
        public Sprite background;
        public Sprite progressFill;
        public Font font;
        [TextArea(1, 4)] public string[] facts = new string[0];
        [Min(1)] public float factInterval = 24;
        [Min(1)] public float bubbleSeconds = 7;
        [Range(0, 10)] public int recentFacts = 10;

        public static LunarContent Load()
        {
            // Returns null when no asset exists at this Resources path. LunarDialogue.Open treats
            // null content as an empty introduction.
            return Resources.Load<LunarContent>("Content/LunarContent");
        }
    }

    public static class LunarProgress
    {
        public static bool Owned(string id)
        {
            // Only a stored value of exactly 1 counts as owned.
            return GameSaveStore.GetInt("Notes." + id, 0) == 1;
        }

        public static bool Buy(LunarNote note)
        {
            // Null notes, notes with no id and notes already owned all fail without any charge.
            if (note == null || string.IsNullOrEmpty(note.id) || Owned(note.id)) return false;
            var inventory = PlayerProfileStore.Read();
            int price = Mathf.Max(0, note.price);
            // For example, 20 crystals and a price of 12 leave 8. With 11 crystals the purchase is
            // refused and nothing is written.
            if (inventory.crystals < price) return false;
            inventory.crystals -= price;
            // The ownership flag is written before the reduced crystal count is saved.
            GameSaveStore.SetInt("Notes." + note.id, 1);
            PlayerProfileStore.Save(inventory);
            return true;
        }

        public static float BestTime(string id)
        {
            float value;
            // Parsing and writing both use the invariant culture, so the stored text reads back
            // the same under any locale. A missing key yields an empty string, which fails to
            // parse and returns -1, meaning there is no record.
            return float.TryParse(GameSaveStore.GetString("BestTime." + id, ""), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out value) ? value : -1f;
        }

        public static void RecordTime(string id, float seconds)
        {
            float best = BestTime(id);
            // The first recorded time is always stored. After that, only a strictly faster time
            // replaces it. The "R" format keeps the float exact on round trip.
            if (best < 0 || seconds < best)
                GameSaveStore.SetString("BestTime." + id, seconds.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
