// The start: plays the host's part (Valheim with BepInEx, on the stand-ins in stubs/) and no more.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ArmorSlots.Example
{
    internal static class Program
    {
        private static Inventory _inventory;

        private static void Main()
        {
            // AddComponent runs InventoryGui's Awake at once in this host. That sets
            // InventoryGui.instance and builds the hidden window. Every Print reads
            // InventoryGui.instance.m_player, so this has to come first.
            new GameObject("_GameMain").AddComponent<InventoryGui>();
            Player player = new GameObject("Player").AddComponent<Player>();
            _inventory = player.GetInventory();
            // With the 8 by 4 grid, each Add takes the first free cell of the top row, so these
            // four items land at (0,0), (1,0), (2,0) and (3,0).
            ItemDrop.ItemData helmet = Add("$item_helmet_bronze", ItemDrop.ItemData.ItemType.Helmet);
            ItemDrop.ItemData chest = Add("$item_chest_bronze", ItemDrop.ItemData.ItemType.Chest);
            Add("$item_belt_strength", ItemDrop.ItemData.ItemType.Utility);
            Add("$item_wood", ItemDrop.ItemData.ItemType.Material);
            Print("A player with a few items");

            GameObject manager = new GameObject("BepInEx_Manager");
            manager.AddComponent<Plugin>();
            // Runs Update once on every enabled behaviour whose object is active, the new plugin
            // included.
            Time.Frame(1f);
            Print("Plugin loaded, one frame run");

            // UseItem acts only on items this inventory holds; a second call on the same item
            // would take it off again.
            player.UseItem(_inventory, helmet, true);
            player.UseItem(_inventory, chest, true);
            Print("Helmet and chest equipped");

            InventoryGui.instance.Show();
            // Show only sets a flag, and InventoryGui.Update activates the window during this
            // frame. Until then Print skips the panel because it is not active in the hierarchy.
            Time.Frame(1f / 60f);
            Print("Inventory opened, one frame run");

            Transform panel = InventoryGui.instance.m_player.Find("ArmorSlotsPanel");
            // Needs a direct child named Slot_Head carrying a UIInputHandler; Click fires left
            // press, release and click in that order.
            panel.Find("Slot_Head").GetComponent<UIInputHandler>().Click();
            Time.Frame(1f / 60f);
            Print("Head slot of the Equipment panel clicked");

            var save = new StringWriter();
            // Save stops at the first item whose cell lies outside the grid, so later items are
            // not written.
            _inventory.Save(save);
            Console.WriteLine("The save wrote:\n" + save);
            Print("After the save");

            // In this host OnDestroy runs during this call, so the last Print already shows the
            // state after it.
            UnityEngine.Object.Destroy(manager);
            Print("Plugin unloaded");
        }

        private static ItemDrop.ItemData Add(string name, ItemDrop.ItemData.ItemType type)
        {
            var item = new ItemDrop.ItemData { m_shared = { m_name = name, m_itemType = type, m_maxQuality = 4 } };
            item.m_gridPos = _inventory.FindEmptySlot(true);
            _inventory.m_inventory.Add(item);
            return item;
        }

        private static void Print(string step)
        {
            Console.WriteLine("== " + step);
            Console.WriteLine("  items: " + string.Join(", ", _inventory.m_inventory.Select(i => i.m_shared.m_name + " " + i.m_gridPos)));
            Transform panel = InventoryGui.instance.m_player.Find("ArmorSlotsPanel");
            // Panel lines appear only while a child named ArmorSlotsPanel exists and it and all
            // its parents are active.
            if (panel == null || !panel.gameObject.activeInHierarchy) return;
            foreach (Transform slot in panel)
            {
                // A slot counts as filled when its icon is enabled, and then its tooltip topic is
                // printed.
                if (slot.GetComponent<InventoryElement>() is InventoryElement e && slot.gameObject.activeSelf)
                    Console.WriteLine("  panel " + slot.name + ": " + (e.m_icon.enabled ? e.m_tooltip.m_topic : "empty"));
            }
        }
    }
}
