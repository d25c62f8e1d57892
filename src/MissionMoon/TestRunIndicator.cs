/*
 * Shows the localized test-data badge, refreshes it on every language change, and keeps the object
 * active only during a test run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(Text))]
    public sealed class TestRunIndicator : MonoBehaviour
    {
        private void OnEnable()
        {
            GameText.LanguageChanged += Refresh;
            Refresh();
            // Deactivating here runs OnDisable, which unsubscribes.
            gameObject.SetActive(GameSaveStore.IsTest);
        }
        private void OnDisable() =>
            GameText.LanguageChanged -= Refresh;
        private void Refresh()
        {
            GetComponent<Text>().text = GameText.T("test.badge", "Тестовые данные");
        }
    }
}
