/*
 * Empty marker: ValidateData counts prefabs carrying it as the level's portal.
 */
using UnityEngine;

namespace MissionMoon
{
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Kolobok", "Kolobok.Runtime", "LeshyGoal")]
    public sealed class LevelExit : MonoBehaviour
    {
    }
}
