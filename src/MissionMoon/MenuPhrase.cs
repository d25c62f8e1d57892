using System;

namespace MissionMoon
{
    /// <summary>A phrase of the main menu's ship-repair lists (ShipRepairSettings).</summary>
    [Serializable]
    public sealed class MenuPhrase { }
}
