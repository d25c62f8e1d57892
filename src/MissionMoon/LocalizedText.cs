/*
 * Keeps a Text showing GameText's string for key, or the fallback, by refreshing while subscribed
 * to LanguageChanged between OnEnable and OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>Looks up a string key at OnEnable and on language change.</summary>
    [RequireComponent(typeof(Text))]
    public sealed class LocalizedText : MonoBehaviour
    {
        public Text target;
        public string key;
        [TextArea] public string fallback;

        void OnEnable()
        {
            GameText.LanguageChanged += Refresh;
            Refresh();
        }
        void OnDisable() => GameText.LanguageChanged -= Refresh;

        public void Refresh()
        {
            // target is filled on demand from the required Text on the same object.
            if (!target) target = GetComponent<Text>();
            target.text = GameText.T(key, fallback);
        }
    }
}
