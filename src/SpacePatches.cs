using System.Collections.Generic;
using HarmonyLib;

namespace ArmorSlots
{
    // ------------------------------------------------------------------
    // Out-of-grid slots are real spots.
    // ------------------------------------------------------------------
    // Borrowed items sit outside m_inventory, which is what the game's
    // "is there room" checks count. These postfixes add the spare box
    // slots back, so auto-pickup, the fixed hotbar and crafting all see
    // the space that is actually there (ItemDrop.OnPlayerInventory-
    // Changed uses HaveEmptySlot).
    // ------------------------------------------------------------------
    [HarmonyPatch(typeof(Inventory))]
    internal static class SpacePatches
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(Inventory.GetEmptySlots))]
        private static void EmptySlots(Inventory __instance, ref int __result)
        {
            if (ArmorRow.IsPlayerInventory(__instance))
                __result += ArmorRow.OutOfGridCount(__instance);
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(Inventory.HaveEmptySlot))]
        private static void HaveEmpty(Inventory __instance, ref bool __result)
        {
            // A postfix only widens the answer; a true result already stands.
            if (__result) return;
            if (!ArmorRow.IsPlayerInventory(__instance)) return;

            // m_inventory.Count includes out-of-grid items, so they are subtracted to get grid
            // occupancy. E.g. a 8x4 grid with Count 34 and 3 off gives 31 < 32, so true.
            int inGrid = __instance.m_inventory.Count - ArmorRow.OutOfGridCount(__instance);
            __result = inGrid < __instance.GetWidth() * __instance.GetHeight();
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(Inventory.CanAddItem),
            new[] { typeof(ItemDrop.ItemData), typeof(int) })]
        private static void CanAdd(
            Inventory __instance, ItemDrop.ItemData item, int stack, ref bool __result)
        {
            if (__result) return;
            if (!ArmorRow.IsPlayerInventory(__instance)) return;

            int off = ArmorRow.OutOfGridCount(__instance);
            // With nothing outside the grid, the game's false answer stands.
            if (off == 0) return;
            // A stack of zero or less means the item's whole stack.
            if (stack <= 0) stack = item.m_stack;

            // Extra capacity a free box slot can absorb - only whole
            // slots count, so leftover item stacks leave less room.
            int boxFree = __instance.GetWidth() * __instance.GetHeight()
                          - (__instance.m_inventory.Count - off);

            // E.g. 10 free in partial stacks plus 2 free slots at max stack 50 gives 110, enough
            // for any stack up to 110.
            __result = __instance.FindFreeStackSpace(
                item.m_shared.m_name, item.m_worldLevel
            ) + boxFree * item.m_shared.m_maxStackSize >= stack;
        }

        // ------------------------------------------------------------------
        // Save compatibility.
        // ------------------------------------------------------------------
        // The game's save is positional: it writes each slot's (x, y) and
        // stops as soon as it meets a slot outside the grid. Our extra
        // items carry visible-row coordinates, so a mid-session safety
        // save would corrupt the box.
        //
        // The fix: move the extras into free grid cells only for the write,
        // then hand the original coordinates straight back.
        // ------------------------------------------------------------------
        [HarmonyPrefix]
        [HarmonyPatch(nameof(Inventory.Save))]
        private static void SavePrefix(
            Inventory __instance, out List<KeyValuePair<ItemDrop.ItemData, Vector2i>> __state)
        {
            // An out parameter must be assigned; null tells the postfix nothing was moved.
            __state = null;
            if (!ArmorRow.IsPlayerInventory(__instance)) return;

            __state = new List<KeyValuePair<ItemDrop.ItemData, Vector2i>>();
            ArmorRow.MoveIntoGrid(__instance, __state);
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(Inventory.Save))]
        private static void SavePostfix(
            List<KeyValuePair<ItemDrop.ItemData, Vector2i>> __state)
        {
            // Null means the prefix skipped this inventory, so there are no coordinates to
            // restore.
            if (__state == null) return;

            foreach (KeyValuePair<ItemDrop.ItemData, Vector2i> pair in __state)
                pair.Key.m_gridPos = pair.Value;
        }
    }
}
