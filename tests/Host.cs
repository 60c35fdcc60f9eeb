/*
 * Builds one game session for a test and tears it down. The constructor sets up the config file,
 * resets EquipmentPanel's static flags and Localization, and sends the console into Log. It then
 * creates the screen and the player before adding Plugin, so Plugin loads into a ready session.
 * Dispose destroys the manager first, which unloads Plugin, then the remaining objects, and
 * restores the console.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The game's state is static: one session at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArmorSlots.Tests
{
    /// <summary>One game session on the stand-ins: the inventory screen, a player with an 8x4
    /// inventory, and Plugin loaded as BepInEx loads it. The console is the session's log.</summary>
    internal sealed class Host : IDisposable
    {
        public const string ConfigPath = "BepInEx/config/com.armorslots.valheim.cfg";
        public readonly Player Player;
        public readonly Inventory Inventory;
        public readonly GameObject Manager;
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();

        public Host(string config = null)
        {
            Directory.CreateDirectory("BepInEx/config");
            // No text means no file, so Plugin writes its defaults.
            if (config == null) File.Delete(ConfigPath);
            else File.WriteAllText(ConfigPath, config);
            Traverse.Create(typeof(EquipmentPanel)).Field("_failed").SetValue(false);   // a new session
            Traverse.Create(typeof(EquipmentPanel)).Field("_dumped").SetValue(false);
            Localization.instance = new Localization();
            Console.SetOut(_log);
            new GameObject("_GameMain").AddComponent<InventoryGui>();
            Player = new GameObject("Player").AddComponent<Player>();
            Inventory = Player.GetInventory();
            Manager = new GameObject("BepInEx_Manager");
            Manager.AddComponent<Plugin>();
        }

        public string Log => _log.ToString();
        public InventoryGui Gui => InventoryGui.instance;
        public Transform Panel => Gui.m_player.Find("ArmorSlotsPanel");

        public InventoryElement Slot(string name) => Panel.Find("Slot_" + name).GetComponent<InventoryElement>();

        public void Open()
        {
            Gui.Show();
            Time.Frame(0.1f);
        }

        public ItemDrop.ItemData Add(ItemDrop.ItemData.ItemType type, string name = "$item")
        {
            var item = new ItemDrop.ItemData { m_shared = { m_name = name, m_itemType = type } };
            // Cells fill along the top row first, as the (0,0), (1,0) and (2,0) in the tests show.
            item.m_gridPos = Inventory.FindEmptySlot(true);
            Inventory.m_inventory.Add(item);
            return item;
        }

        /// <summary>
        /// Adds wood until FindEmptySlot returns an x below 0, meaning no cell is free.
        /// </summary>
        public void Fill()
        {
            while (Inventory.FindEmptySlot(true).x >= 0) Add(ItemDrop.ItemData.ItemType.Material, "$item_wood");
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Manager);
            // A test may already have destroyed the screen.
            if (Gui != null) UnityEngine.Object.Destroy(Gui.gameObject);
            UnityEngine.Object.Destroy(Player.gameObject);
            Console.SetOut(_console);
        }
    }
}
