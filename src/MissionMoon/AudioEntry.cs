using System;
using UnityEngine;

namespace MissionMoon
{
    /// <summary>Настройка одной мелодии или одного звука.</summary>
    [Serializable]
    public sealed class AudioEntry
    {
        [InspectorName("Аудиоклип")] public AudioClip clip;
        /// <summary>
        /// The Inspector slider keeps this between 0 and 1; it defaults to 1.
        /// </summary>
        [InspectorName("Громкость"), Range(0, 1)] public float volume = 1;
    }
}
