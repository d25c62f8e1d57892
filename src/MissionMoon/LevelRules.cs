/*
 * ScriptableObject asset holding per-level identity, title, star times, and seconds of damage
 * protection; Min(0) limits that value in the inspector.
 */
using MissionMoon.Core;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace MissionMoon
{
    /// <summary>
    /// Level identity, title, star times and damage protection.
    /// </summary>
    [MovedFrom(true, "Kolobok", "Kolobok.Runtime", "LevelRules")]
    public sealed class LevelRules : ScriptableObject
    {
        public string levelId = "lunar_default";
        public string title = "Лунная миссия";
        /// <summary>
        /// Hidden in the inspector, but still serialized because it is public.
        /// </summary>
        [HideInInspector] public StarTimes starTimes = StarTimes.Default;
        [Tooltip("Защита после потери сердца или возрождения, в секундах.")]
        [Min(0)] public float damageProtection = 2;
    }
}
