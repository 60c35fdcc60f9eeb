using UnityEngine;
using UnityEngine.UI;

namespace ArmorSlots
{
    /// <summary>
    /// Where the two extra rows sit in the crafting screen.
    /// </summary>
    internal enum PanelPlacement
    {
        /// <summary>
        /// Auto is the first member, so it is the default value.
        /// </summary>
        Auto,
        Right,
        Left,
        Below,
    }
}
