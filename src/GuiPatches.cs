/*
 * Patches the inventory screen: opening it runs ArmorRow.ReconcileLocal through EquipPatches.Safe,
 * every update refreshes the equipment panel, and destroying it tears the panel down.
 */
using HarmonyLib;

namespace ArmorSlots
{
    // ------------------------------------------------------------------
    // Hooks into the vanilla inventory screen (drag-and-drop works for
    // free - the rows are real Inventory grids).
    // ------------------------------------------------------------------
    [HarmonyPatch(typeof(InventoryGui))]
    internal static class GuiPatches
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(InventoryGui.Show))]
        private static void ShowPostfix()
        {
            EquipPatches.Safe(ArmorRow.ReconcileLocal);
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(InventoryGui.Update))]
        private static void UpdatePostfix(InventoryGui __instance)
        {
            // Refresh runs on every inventory update, so any exception is caught here and passed
            // to EquipmentPanel.Fail. That keeps the exception from propagating out of the patched
            // Update method.
            try { EquipmentPanel.Refresh(__instance); }
            catch (System.Exception e) { EquipmentPanel.Fail(e); }
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(InventoryGui.OnDestroy))]
        private static void DestroyPostfix()
        {
            EquipmentPanel.Destroy();
        }
    }
}
