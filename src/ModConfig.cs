/*
 * Declares the settings the mod reads and binds them to the config file with their defaults and
 * descriptions. Bind must run before any other code reads a Value, because the static entries stay
 * null until then.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ArmorSlots
{
    internal static class ModConfig
    {
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<bool> IncludeUtility;
        public static ConfigEntry<bool> IncludeTrinket;
        public static ConfigEntry<PanelPlacement> Placement;
        public static ConfigEntry<Vector2> Offset;
        public static ConfigEntry<int> Columns;

        public static void Bind(ConfigFile cfg)
        {
            Enabled = cfg.Bind("1 - General", "Enabled", true,
                "Keep equipped armor in its own Equipment panel instead of the inventory grid. "
                + "Off = everything goes back to the grid.");
            IncludeUtility = cfg.Bind("1 - General", "IncludeUtility", true,
                "Give the utility item (belts, Megingjord, etc.) a slot.");
            IncludeTrinket = cfg.Bind("1 - General", "IncludeTrinket", true,
                "Give the trinket a slot.");
            Placement = cfg.Bind("2 - Panel", "Placement", PanelPlacement.Auto,
                "Where the Equipment panel goes. Auto tries right of the inventory, then left, then below, "
                + "and uses the first spot that is fully on screen.");
            // The offset is added to the panel's anchored position after placement, in the
            // inventory window's local units.
            Offset = cfg.Bind("2 - Panel", "Offset", Vector2.zero,
                "Extra nudge for the panel in pixels (x right, y up).");
            // Columns is limited to the range 1 to SlotCount; the panel still clamps it to at
            // least 1 and caps it at the number of enabled slots.
            Columns = cfg.Bind("2 - Panel", "Columns", 2,
                new ConfigDescription("Slots per row in the panel.", new AcceptableValueRange<int>(1, ArmorRow.SlotCount)));
        }
    }
}
