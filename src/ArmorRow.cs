using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace ArmorSlots
{
    /// <summary>
    /// Placement of equipped pieces on the row just below the player's inventory grid
    /// (grid y = inventory height, x = slot index). Pieces that are not equipped go back
    /// into free grid cells.
    /// </summary>
    internal static class ArmorRow
    {
        // helmet, chest, legs, shoulders, utility, trinket
        public const int SlotCount = 6;
        /// <summary>
        /// Entry i names row slot i, in the same order that SlotOf and Equipped use.
        /// </summary>
        public static readonly string[] SlotNames = { "Head", "Chest", "Legs", "Cape", "Utility", "Trinket" };

        /// <summary>True when the inventory is the local player's own.</summary>
        public static bool IsPlayerInventory(Inventory inv)
        {
            Player p = Player.m_localPlayer;
            return p != null && inv != null && p.m_inventory == inv;
        }

        /// <summary>
        /// Returns the row x for the item's type, or -1 for null, other types, or a Utility or
        /// Trinket slot turned off in config.
        /// </summary>
        public static int SlotOf(ItemDrop.ItemData item)
        {
            if (item == null) return -1;
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet: return 0;
                case ItemDrop.ItemData.ItemType.Chest: return 1;
                case ItemDrop.ItemData.ItemType.Legs: return 2;
                case ItemDrop.ItemData.ItemType.Shoulder: return 3;
                case ItemDrop.ItemData.ItemType.Utility: return ModConfig.IncludeUtility.Value ? 4 : -1;
                case ItemDrop.ItemData.ItemType.Trinket: return ModConfig.IncludeTrinket.Value ? 5 : -1;
                default: return -1;
            }
        }

        /// <summary>
        /// Slots 0 to 3 are always on. Slots 4 and 5 follow config, and any higher slot is off.
        /// </summary>
        public static bool SlotEnabled(int slot)
        {
            if (slot < 4) return true;
            return slot == 4 ? ModConfig.IncludeUtility.Value : slot == 5 && ModConfig.IncludeTrinket.Value;
        }

        public static ItemDrop.ItemData Equipped(Player p, int slot)
        {
            switch (slot)
            {
                case 0: return p.m_helmetItem;
                case 1: return p.m_chestItem;
                case 2: return p.m_legItem;
                case 3: return p.m_shoulderItem;
                case 4: return p.m_utilityItem;
                case 5: return p.m_trinketItem;
                default: return null;
            }
        }

        /// <summary>
        /// The row sits at y = grid height, so with height 4, slot 2 is cell (2, 4).
        /// </summary>
        public static ItemDrop.ItemData InSlot(Player p, int slot)
        {
            Inventory inv = p.GetInventory();
            return inv.GetItemAt(slot, inv.GetHeight());
        }

        /// <summary>
        /// Counts items at y &gt;= height, which are the items on the row.
        /// </summary>
        public static int OutOfGridCount(Inventory inv)
        {
            int h = inv.GetHeight();
            int n = 0;
            foreach (ItemDrop.ItemData i in inv.m_inventory)
                if (i.m_gridPos.y >= h) n++;
            return n;
        }

        // --- placement (plain logic, used by the game's hooks)

        public static void ReconcileLocal()
        {
            Player p = Player.m_localPlayer;
            // Nothing is moved for a dead player.
            if (p == null || p.IsDead()) return;
            if (ModConfig.Enabled.Value) Reconcile(p);
            else ReleaseAll(p);
        }

        /// <summary>
        /// True when anything was moved. Idempotent, logic only- no UI work that could throw.
        /// </summary>
        public static bool Reconcile(Player p)
        {
            Inventory inv = p.GetInventory();
            int height = inv.GetHeight();
            bool moved = false;

            // Temp is shared with MoveIntoGrid. Each clears it before and after use, so neither
            // may call the other while it is filled.
            Temp.Clear();
            Temp.AddRange(inv.m_inventory);
            foreach (ItemDrop.ItemData item in Temp)
            {
                // Row items that are not equipped in their own type's slot go back to the grid. If
                // the grid is full, they stay on the row.
                if (item.m_gridPos.y < height) continue;            // on the grid, not ours to manage
                int slot = SlotOf(item);
                if (slot >= 0 && Equipped(p, slot) == item) continue;
                Vector2i free = inv.FindEmptySlot(false);
                if (free.x < 0) continue;
                item.m_gridPos = free;
                moved = true;
            }

            // Runs after the first pass, so row cells held by unequipped items are usually free
            // already.
            for (int s = 0; s < SlotCount; s++)
            {
                if (!SlotEnabled(s)) continue;
                ItemDrop.ItemData equipped = Equipped(p, s);
                // An equipped piece that is not in this inventory is left alone.
                if (equipped == null || !inv.ContainsItem(equipped)) continue;
                Vector2i want = new Vector2i(s, height);
                if (equipped.m_gridPos == want) continue;
                ItemDrop.ItemData occupant = inv.GetItemAt(want.x, want.y);
                // Swap, so the occupant takes the equipped piece's old cell and no two items share
                // a cell.
                if (occupant != null && occupant != equipped) occupant.m_gridPos = equipped.m_gridPos;
                equipped.m_gridPos = want;
                moved = true;
            }

            // Only fires a change when something moved, so calls with nothing to move stay silent.
            if (moved) inv.Changed(false, false);
            Temp.Clear();
            return moved;
        }

        /// <summary>Put every piece on the row back on the grid. Used when the row is off.</summary>
        public static void ReleaseAll(Player p)
        {
            if (p == null) return;
            Inventory inv = p.GetInventory();
            if (MoveIntoGrid(inv, null)) inv.Changed(false, false);
        }

        /// <summary>
        /// Move everything that is on the row into free grid slots; optionally undoable.
        /// </summary>
        public static bool MoveIntoGrid(Inventory inv, List<KeyValuePair<ItemDrop.ItemData, Vector2i>> undo)
        {
            int height = inv.GetHeight();
            bool moved = false;
            Temp.Clear();
            Temp.AddRange(inv.m_inventory);
            foreach (ItemDrop.ItemData item in Temp)
            {
                if (item.m_gridPos.y < height) continue;
                Vector2i free = inv.FindEmptySlot(false);
                // FindEmptySlot would return the same result for every later item, so those items
                // stay on the row.
                if (free.x < 0) break;
                // Records the row position before the move, in move order.
                undo?.Add(new KeyValuePair<ItemDrop.ItemData, Vector2i>(item, item.m_gridPos));
                item.m_gridPos = free;
                moved = true;
            }
            Temp.Clear();
            return moved;
        }

        private static readonly List<ItemDrop.ItemData> Temp = new List<ItemDrop.ItemData>();
    }
}
