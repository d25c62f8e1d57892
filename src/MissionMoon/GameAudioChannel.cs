/*
 * Mutes the AudioSource on the same object while the GameOptions flag for its kind is off (Music
 * for music, Sound for any other kind), and applies this again on every options change while
 * enabled. A source that was already muted at Awake stays muted.
 */
using UnityEngine;

namespace MissionMoon
{
    [RequireComponent(typeof(AudioSource))]
    public sealed class GameAudioChannel : MonoBehaviour
    {
        public GameAudioKind kind;
        private AudioSource source;
        private bool originalMute;

        private void Awake()
        {
            source = GetComponent<AudioSource>();
            originalMute = source.mute;
        }

        private void OnEnable()
        {
            if (!source)
            {
                Awake();
            }

            GameOptions.Changed += Apply;
            Apply();
        }

        private void OnDisable()
        {
            GameOptions.Changed -= Apply;
        }

        public void Apply()
        {
            if (source)
            {
                source.mute = originalMute
                    || (kind == GameAudioKind.Music ? !GameOptions.Music : !GameOptions.Sound);
            }
        }
    }
}
