using UnityEngine;

namespace MissionMoon
{
    /// <summary>Fixed visual colours for the lunar menus.</summary>
    public static class LunarUI
    {
        public static readonly Color Ink = new Color(.88f, .93f, 1);
        /// <summary>
        /// Alpha just below 1 lets a trace of whatever lies behind the panel show through.
        /// </summary>
        public static readonly Color Panel = new Color(.065f, .09f, .16f, .97f);
        public static readonly Color Accent = new Color(.23f, .46f, .67f);
    }
}
