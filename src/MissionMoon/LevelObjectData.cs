/*
 * Serializable record of one placed object: its prefab and transform plus pickup fields; the level
 * preview reads the position and checks the prefab for LevelExit.
 */
using UnityEngine;

namespace MissionMoon
{
    /// <summary>
    /// Authored world object saved with a level.
    /// </summary>
    [System.Serializable]
    public sealed class LevelObjectData
    {
        public string name;
        public GameObject prefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 scale = Vector3.one;
        public string pickupId;
        public PickupKind pickupKind;
        public PartVariant element;
    }
}
