/*
 * Makes indicator sprites pulse. Awake saves each sprite's colour, and Update scales that saved
 * alpha by a sine wave between minimumBrightness and 1 on scaled game time. OnDisable writes the
 * saved colours back.
 */
using UnityEngine;

namespace MissionMoon
{
    [RequireComponent(typeof(Hazard), typeof(BoxCollider2D))] [DisallowMultipleComponent]
    public sealed class MoonHazardTemplate : MonoBehaviour
    {
        [Tooltip("Необязательные огоньки/искры. Графику и коллайдер редактируйте в префабе.")]
        public SpriteRenderer[] indicators = new SpriteRenderer[0];
        public MoonHazardKind kind;
        [Min(0f)] public float pulseFrequency = 1.2f;
        [Range(0f, 1f)] public float minimumBrightness = 0.35f;
        Color[] original;

        void Awake()
        {
            // Colours are captured only here. The loops stop at the shorter of the two arrays, so
            // indicators added later are not pulsed.
            original = new Color[indicators.Length];
            for (int i = 0; i < indicators.Length; i++)
                if (indicators[i]) original[i] = indicators[i].color;
        }

        void Update()
        {
            // A frequency of 0 stops the pulse, and colours keep their last written values.
            if (pulseFrequency <= 0f || original == null) return;
            // Remaps the sine to 0–1 and then to [minimum, 1]. Example: frequency 1.2 gives a
            // period of about 0.83 s, with alpha between 35% and 100% of the original.
            float pulse = Mathf.Lerp(minimumBrightness, 1f, (Mathf.Sin(Time.time * pulseFrequency * 2f * Mathf.PI) + 1f) * 0.5f);
            for (int i = 0; i < indicators.Length && i < original.Length; i++)
                if (indicators[i])
                {
                    Color c = original[i];
                    c.a *= pulse;
                    indicators[i].color = c;
                }
        }

        void OnDisable()
        {
            if (original == null) return;
            for (int i = 0; i < indicators.Length && i < original.Length; i++)
                if (indicators[i]) indicators[i].color = original[i];
        }
    }
}
