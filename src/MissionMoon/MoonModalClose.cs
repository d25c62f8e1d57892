using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>
    /// Handles the modal's close button: it closes help, cancels a pending
    /// menu confirmation or resumes the game.
    /// </summary>
    public sealed class MoonModalClose : MonoBehaviour
    {
        public GameSession session;
        public Button button;

        void Start()
        {
            // The button and session must be assigned before Start.
            button.onClick.AddListener(Close);
        }

        /// <summary>
        /// Help is checked first, so a confirmation behind open help stays pending.
        /// </summary>
        void Close()
        {
            // During a menu confirmation the close button acts as Cancel.
            if (session.HelpOpen) session.CloseHelp();
            else if (session.MenuConfirmation) session.CancelMenu();
            else session.Resume();
        }
    }
}
