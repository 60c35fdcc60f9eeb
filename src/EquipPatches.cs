using System;
using System.Collections.Generic;
using HarmonyLib;

namespace ArmorSlots
{
    /// <summary>
    /// Keep the row and the grid consistent for the local player. Every patch calls
    /// plain logic that does no UI work, and runs it guarded, so nothing below can
    /// throw into the middle of the game.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid))]
    internal static class EquipPatches
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(Humanoid.EquipItem))]
        private static void EquipPostfix(Humanoid __instance)
        {
            // Postfix, so the equip slot fields are already updated when the row is rebuilt.
            if (__instance == Player.m_localPlayer) Safe(ArmorRow.ReconcileLocal);
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(Humanoid.UnequipItem))]
        private static void UnequipPostfix(Humanoid __instance)
        {
            if (__instance == Player.m_localPlayer) Safe(ArmorRow.ReconcileLocal);
        }

        /// <summary>
        /// DropInvalidItems removes items that sit outside the grid. Equipped pieces on
        /// their row slot are taken out of the inventory for that pass and put back afterwards.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("DropInvalidItems")]
        private static void DropInvalidPrefix(Humanoid __instance, out List<ItemDrop.ItemData> __state)
        {
            // Stays null for other humanoids. The postfix checks for this.
            __state = null;
            if (__instance != Player.m_localPlayer) return;
            Inventory inv = __instance.GetInventory();
            int height = inv.GetHeight();
            __state = new List<ItemDrop.ItemData>();
            foreach (ItemDrop.ItemData i in inv.m_inventory)
            {
                int slot = ArmorRow.SlotOf(i);
                // Only pieces on the x of their own type are spared. Other off-grid items are left
                // to the game's pass.
                if (i.m_gridPos.y >= height && slot >= 0 && i.m_gridPos.x == slot) __state.Add(i);
            }
            // Removed after the scan, because removing inside the foreach would invalidate the
            // enumerator.
            foreach (ItemDrop.ItemData i in __state) inv.m_inventory.Remove(i);
        }

        [HarmonyPostfix]
        [HarmonyPatch("DropInvalidItems")]
        private static void DropInvalidPostfix(Humanoid __instance, List<ItemDrop.ItemData> __state)
        {
            if (__state == null || __state.Count == 0) return;
            Inventory inv = __instance.GetInventory();
            int height = inv.GetHeight();
            foreach (ItemDrop.ItemData i in __state)
            {
                // y is set to the current height, so the piece lands on the row even if the height
                // changed during the pass.
                i.m_gridPos = new Vector2i(i.m_gridPos.x, height);
                inv.m_inventory.Add(i);
            }
            inv.Changed(false, false);
            Safe(ArmorRow.ReconcileLocal);
        }

        /// <summary>
        /// Exceptions are logged and never rethrown into the game's call.
        /// </summary>
        internal static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }
}
