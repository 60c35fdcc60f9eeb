/*
 * Drives the armor row through the loaded Plugin. Each test opens a Host, adds items to the
 * player's 8x4 grid, equips or unequips them, advances time with Time.Frame and checks m_gridPos.
 * Worn pieces sit on row y = 4, just past grid rows 0 to 3, with one column per kind. The tests
 * cover the settings file, equip and unequip, the timed and on-show reconciling, setting changes,
 * dropping invalid items, free-slot counts, saving and unloading, each inside its own Host.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static ItemDrop.ItemData.ItemType;

namespace ArmorSlots.Tests
{
    /// <summary>The armor row's jobs, through Plugin as the host loads it.</summary>
    public class ArmorRowTests
    {
        [Fact]
        public void LoadWritesTheSettingsAndLogs()
        {
            using (var host = new Host())
            {
                string cfg = File.ReadAllText(Host.ConfigPath);
                // These are the defaults Plugin writes when Host has deleted any earlier file:
                // both extra slots on, automatic placement, no offset and two columns.
                foreach (string line in new[] { "[1 - General]", "Enabled = true", "IncludeUtility = true", "IncludeTrinket = true",
                             "[2 - Panel]", "Placement = Auto", "Offset = 0, 0", "## Slots per row in the panel.", "Columns = 2" })
                    Assert.Contains(line, cfg);
                Assert.Contains("Armor Slots 0.1.1 loaded (client-side only).", host.Log);
            }
        }

        [Fact]
        public void EquipPutsEachPieceOnItsRowCell()
        {
            using (var host = new Host())
            {
                // The order gives the column: Helmet at x = 0 through Trinket at x = 5, all on row
                // 4.
                ItemDrop.ItemData.ItemType[] types = { Helmet, Chest, Legs, Shoulder, Utility, Trinket };
                for (int slot = 0; slot < types.Length; slot++)
                {
                    ItemDrop.ItemData piece = host.Add(types[slot]);
                    host.Player.EquipItem(piece);
                    Assert.Equal(new Vector2i(slot, 4), piece.m_gridPos);
                }
            }
        }

        [Fact]
        public void EquipTakesTheRowCellFromItsOccupantAndOtherPlayersMoveNothing()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData old = host.Add(Helmet);
                host.Player.EquipItem(old);
                host.Player.m_helmetItem = null;           // off the head without the game's UnequipItem
                // A Humanoid that is not the player equips a helmet here, and the old helmet must
                // stay where it is.
                new GameObject("Npc").AddComponent<Humanoid>().EquipItem(new ItemDrop.ItemData { m_shared = { m_itemType = Helmet } });
                Assert.Equal(new Vector2i(0, 4), old.m_gridPos);

                ItemDrop.ItemData helmet = host.Add(Helmet);
                host.Fill();                                // the old helmet cannot leave the row
                // The grid is full, so the only free cell is (0,0), which the new helmet leaves
                // when it takes (0,4); the displaced old helmet lands there.
                host.Player.EquipItem(helmet);
                Assert.Equal(new Vector2i(0, 4), helmet.m_gridPos);
                Assert.Equal(new Vector2i(0, 0), old.m_gridPos);
            }
        }

        [Fact]
        public void UnequipPutsThePieceInTheGridUnlessItIsFull()
        {
            using (var host = new Host())
            {
                // Added at (0,0) and (1,0); equipping moves both to row 4 and frees those cells.
                ItemDrop.ItemData helmet = host.Add(Helmet), chest = host.Add(Chest);
                host.Player.EquipItem(helmet);
                host.Player.EquipItem(chest);
                host.Player.UnequipItem(helmet);
                // Unequip picks (0,3), the first cell of the bottom row, not the free (0,0).
                Assert.Equal(new Vector2i(0, 3), helmet.m_gridPos);
                host.Fill();
                host.Player.UnequipItem(chest);
                // With no free cell, the chest stays on (1,4) although it is no longer worn.
                Assert.Equal(new Vector2i(1, 4), chest.m_gridPos);
            }
        }

        [Fact]
        public void UpdateOnceASecondAndShowKeepTheRowInStep()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData helmet = host.Add(Helmet);
                host.Player.EquipItem(helmet);
                Time.Frame(0.1f);                           // reconciles; the next is a second away
                host.Player.m_helmetItem = null;
                // Only 0.7 seconds have passed since that pass, so the emptied helmet slot is not
                // noticed yet.
                Time.Frame(0.6f);
                Assert.Equal(new Vector2i(0, 4), helmet.m_gridPos);
                // At 1.2 seconds the next pass runs and moves the unworn helmet to (0,3).
                Time.Frame(0.5f);
                Assert.Equal(new Vector2i(0, 3), helmet.m_gridPos);

                host.Player.m_helmetItem = helmet;
                // Showing the inventory reconciles at once, with no frame, and puts the worn
                // helmet back on (0,4).
                host.Gui.Show();
                Assert.Equal(new Vector2i(0, 4), helmet.m_gridPos);
            }
        }

        [Fact]
        public void SettingsTakeEffectAtOnceAndFromTheFile()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData helmet = host.Add(Helmet), belt = host.Add(Utility), trinket = host.Add(Trinket);
                foreach (ItemDrop.ItemData piece in new[] { helmet, belt, trinket }) host.Player.EquipItem(piece);
                ModConfig.IncludeUtility.Value = false;
                ModConfig.IncludeTrinket.Value = false;
                // The changed values take hold on the next timed pass: belt and trinket leave the
                // row, and the helmet stays.
                Time.Frame(1f);
                Assert.True(belt.m_gridPos.y < 4 && trinket.m_gridPos.y < 4);
                Assert.Equal(new Vector2i(0, 4), helmet.m_gridPos);

                // No frame passes from here on: with Enabled off, the helmet has left the row and
                // the newly equipped chest stays in the grid.
                ModConfig.Enabled.Value = false;
                ItemDrop.ItemData chest = host.Add(Chest);
                host.Player.EquipItem(chest);
                Assert.True(helmet.m_gridPos.y < 4 && chest.m_gridPos.y < 4);
            }
            // A file that holds Enabled = false before load is read at load, so the helmet stays
            // at (0,0), where Host.Add put it.
            using (var host = new Host("[1 - General]\nEnabled = false\n"))
            {
                ItemDrop.ItemData helmet = host.Add(Helmet);
                host.Player.EquipItem(helmet);
                Assert.Equal(new Vector2i(0, 0), helmet.m_gridPos);
            }
        }

        [Fact]
        public void DropInvalidItemsKeepsPiecesOnTheirRowCells()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData helmet = host.Add(Helmet, "$helmet"), wood = host.Add(ItemDrop.ItemData.ItemType.Material, "$wood");
                host.Player.EquipItem(helmet);
                // (7,4) is a row cell, but wood is no armor piece, so DropInvalidItems must still
                // drop it.
                wood.m_gridPos = new Vector2i(7, 4);
                host.Player.DropInvalidItems();
                Assert.True(host.Inventory.ContainsItem(helmet));
                Assert.Equal(new Vector2i(0, 4), helmet.m_gridPos);
                Assert.DoesNotContain("Dropped $helmet", host.Log);
                Assert.False(host.Inventory.ContainsItem(wood));
                Assert.Contains("Dropped $wood", host.Log);
            }
        }

        [Fact]
        public void RowPiecesLeaveRoomInThePlayersGridOnly()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData helmet = host.Add(Helmet);
                // The helmet starts at (0,0), and Fill packs the other 31 cells.
                host.Fill();
                host.Player.EquipItem(helmet);
                var more = new ItemDrop.ItemData();
                // The player's inventory holds 32 items but counts only the 31 in the grid against
                // its 32 cells, which leaves one slot.
                Assert.True(host.Inventory.HaveEmptySlot());
                Assert.Equal(1, host.Inventory.GetEmptySlots());
                Assert.True(host.Inventory.CanAddItem(more));

                // A plain 8x4 inventory with the same 32 items counts every one and is full, so
                // the row gives room only in the player's inventory.
                var chest = new Inventory(8, 4);
                chest.m_inventory.AddRange(host.Inventory.m_inventory);
                Assert.False(chest.HaveEmptySlot());
                Assert.Equal(0, chest.GetEmptySlots());
                Assert.False(chest.CanAddItem(more));
            }
        }

        [Fact]
        public void SaveWritesRowPiecesInGridCellsThenPutsThemBack()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData helmet = host.Add(Helmet, "$helmet"), chest = host.Add(Chest, "$chest");
                // The wood lands at (2,0); equipping the armor then frees (0,0) and (1,0).
                host.Add(ItemDrop.ItemData.ItemType.Material, "$wood");
                host.Player.EquipItem(helmet);
                host.Player.EquipItem(chest);
                var save = new StringWriter();
                host.Inventory.Save(save);
                // Saved row pieces take the bottom-row cells (0,3) and (1,3), and the wood keeps
                // (2,0); after Save, each piece is back on its row cell.
                Assert.Equal(new[] { "$helmet (0,3)", "$chest (1,3)", "$wood (2,0)" },
                    save.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                Assert.Equal(new Vector2i(0, 4), helmet.m_gridPos);
                Assert.Equal(new Vector2i(1, 4), chest.m_gridPos);
            }
        }

        [Fact]
        public void UnloadPutsPiecesBackRemovesThePanelAndUnpatches()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData helmet = host.Add(Helmet), chest = host.Add(Chest);
                host.Player.EquipItem(helmet);
                host.Open();
                Assert.NotNull(host.Panel);
                // Destroying the BepInEx manager object unloads Plugin, which must move pieces
                // back, remove the panel and undo its patches.
                UnityEngine.Object.Destroy(host.Manager);
                Assert.True(helmet.m_gridPos.y < 4);
                Assert.Null(host.Panel);
                host.Player.EquipItem(chest);
                // With the patches gone, EquipItem leaves the chest at (1,0), where Host.Add put
                // it.
                Assert.Equal(new Vector2i(1, 0), chest.m_gridPos);
            }
        }
    }
}
