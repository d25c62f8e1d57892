/*
 * An empty component; adding it to a GameObject is all it does.
 */
using UnityEngine;

namespace MissionMoon {
public sealed class Hazard : MonoBehaviour {
}
}
