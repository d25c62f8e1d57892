using UnityEngine;
using UnityEngine.Tilemaps;
using MissionMoon.Core;

namespace MissionMoon {
public sealed class Hazard : MonoBehaviour {
}
}
