using UnityEngine;

namespace MissionMoon
{
    /// <summary>
    /// Remembers the prefab a placed gameplay object was created from.
    /// </summary>
    public sealed class LevelSpawn : MonoBehaviour
    {
        /// <summary>
        /// Stays null unless assigned, so readers must allow a missing prefab.
        /// </summary>
        public GameObject sourcePrefab;
    }
}
