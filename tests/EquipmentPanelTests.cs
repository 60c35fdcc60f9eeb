/*
 * Checks the Equipment panel that Plugin attaches to the inventory screen's player area. The tests
 * cover when the panel is built and hidden, what its six slots show, how its size and position
 * follow the settings, what clicking a slot does, and how a failure while building it is handled.
 * Each test opens a Host and calls Open to show the screen and run one frame. It finds the panel
 * and its slots by name through Host.Panel and Host.Slot, and it clicks through the Click helper,
 * which presses a slot's UIInputHandler.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;
using static ItemDrop.ItemData.ItemType;

namespace ArmorSlots.Tests
{
    /// <summary>The Equipment panel's jobs, on the stand-in game's inventory screen.</summary>
    public class EquipmentPanelTests
    {
        [Fact]
        public void PanelShowsTheRowWhileTheInventoryIsOpen()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData helmet = host.Add(Helmet, "$helmet");
                host.Player.EquipItem(helmet);
                Time.Frame(0.1f);
                // Equipping alone builds no panel; the panel appears only once the inventory is
                // shown.
                Assert.Null(host.Panel);
                host.Open();
                Transform panel = host.Panel;
                Assert.Equal("Equipment", panel.Find("Title").GetComponent<TMP_Text>().text);
                // There is one child named Slot_ plus a label for each slot, six with both extra
                // slots on.
                Assert.Equal(6, panel.Cast<Transform>().Count(t => t.name.StartsWith("Slot_")));
                Assert.Same(helmet.GetIcon(), host.Slot("Head").m_icon.sprite);
                Assert.Equal("$helmet", host.Slot("Head").m_tooltip.m_topic);
                InventoryElement legs = host.Slot("Legs");
                // An empty slot hides its icon and shows its label as both placeholder text and
                // tooltip.
                Assert.False(legs.m_icon.enabled);
                Assert.Equal("Legs", legs.transform.Find("Placeholder").GetComponent<TMP_Text>().text);
                Assert.Equal("Legs", legs.m_tooltip.m_topic);

                host.Gui.Hide();
                Time.Frame(0.1f);
                // One frame after Hide, the panel is deactivated, not destroyed.
                Assert.False(panel.gameObject.activeSelf);

                UnityEngine.Object.Destroy(host.Gui.gameObject);
                // The panel is a child of the screen, so destroying the screen destroys the panel
                // too.
                Assert.DoesNotContain(panel.gameObject, Resources.FindObjectsOfTypeAll<GameObject>());
                Localization.instance.m_translations["inventory_equipment"] = "Gear";
                new GameObject("_GameMain").AddComponent<InventoryGui>();
                host.Open();
                // A new screen gets a new panel, whose title is read through Localization and now
                // gives Gear.
                Assert.Equal("Gear", host.Panel.Find("Title").GetComponent<TMP_Text>().text);
                // The panel is built twice in this session, yet the attach line is logged only
                // once.
                Assert.Single(Regex.Matches(host.Log, "Equipment panel attached to 'Player'"));
            }
        }

        [Fact]
        public void SlotShowsQualityDurabilityAndDimsWhenNotEquipped()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData helmet = host.Add(Helmet), chest = host.Add(Chest);
                helmet.m_shared.m_maxQuality = 4;
                helmet.m_quality = 3;
                helmet.m_shared.m_useDurability = true;
                helmet.m_durability = 50f;
                host.Player.EquipItem(helmet);
                host.Player.EquipItem(chest);
                host.Open();
                InventoryElement head = host.Slot("Head");
                Assert.Equal(Color.white, head.m_icon.color);
                Assert.Equal("3", head.m_quality.text);
                Assert.True(head.m_quality.enabled);
                // The helmet, with a max quality of 4, shows its 3, while the chest's quality
                // label stays hidden.
                Assert.False(host.Slot("Chest").m_quality.enabled);
                // A durability of 50 gives a half-full bar.
                Assert.Equal(0.5f, head.m_durability.m_value);

                helmet.m_durability = 0f;                   // broken: a full bar, flashing red
                Time.Frame(0.1f);
                Assert.Equal(1f, head.m_durability.m_value);
                // A green of 0 means the bar is drawn red at this moment.
                Assert.Equal(0f, head.m_durability.m_color.g);

                host.Fill();
                host.Player.m_helmetItem = null;            // no longer worn, and no room to leave the row
                Time.Frame(1f);
                // A piece left on the row but no longer worn is dimmed to alpha 0.45, compared to
                // three decimals.
                Assert.Equal(0.45f, head.m_icon.color.a, 3);
            }
        }

        [Fact]
        public void LayoutFollowsColumnsSlotsAndPlacement()
        {
            using (var host = new Host())
            {
                host.Open();
                var panel = (RectTransform)host.Panel;
                var corners = new Vector3[4];
                // Runs a frame so the layout updates, then checks the panel's left edge (the x of
                // its bottom-left corner) and top edge (the y of its top-left corner) in world
                // space.
                void At(float left, float top)
                {
                    Time.Frame(0.1f);
                    panel.GetWorldCorners(corners);
                    Assert.Equal((left, top), (corners[0].x, corners[1].y));
                }

                At(968f, 860f);                             // Auto: right of the window (360..960, 520..860)
                ModConfig.Offset.Value = new Vector2(5f, -3f);
                // The offset adds straight onto the Auto result: 968 + 5 and 860 - 3.
                At(973f, 857f);
                ModConfig.Offset.Value = Vector2.zero;
                host.Gui.m_player.anchoredPosition = new Vector2(600f, 150f);
                At(1090f, 860f);                            // runs off the right: left of it
                host.Gui.m_player.sizeDelta = new Vector2(1800f, 340f);
                host.Gui.m_player.anchoredPosition = new Vector2(0f, 150f);
                At(60f, 512f);                              // off both sides: below it
                // Auto keeps an 8-pixel gap: 960 + 8 = 968, and below the window 520 - 8 = 512.
                // Right and Left keep the same gap but ignore the screen edge: the window spans x
                // 60 to 1860, so 1860 + 8 = 1868 and 60 - 8 - 162 = -110.
                ModConfig.Placement.Value = PanelPlacement.Right;
                At(1868f, 860f);
                ModConfig.Placement.Value = PanelPlacement.Left;
                At(-110f, 860f);

                // Each column or row adds 70: two columns give three rows, 2 x 70 + 22 = 162 wide
                // and 3 x 70 + 46 = 256 high, and three columns give 232 by 186.
                Assert.Equal(new Vector2(162f, 256f), panel.sizeDelta);
                ModConfig.Columns.Value = 3;
                Time.Frame(0.1f);
                Assert.Equal(new Vector2(232f, 186f), panel.sizeDelta);
                Vector2 utility = ((RectTransform)host.Slot("Utility").transform).anchoredPosition;
                ModConfig.IncludeUtility.Value = false;
                Time.Frame(0.1f);
                Assert.False(host.Slot("Utility").gameObject.activeSelf);
                // A hidden slot gives up its place, and Trinket moves into the position Utility
                // had.
                Assert.Equal(utility, ((RectTransform)host.Slot("Trinket").transform).anchoredPosition);
            }
        }

        [Fact]
        public void ClickingASlotEquipsTheHeldPieceOrTakesItOff()
        {
            using (var host = new Host())
            {
                ItemDrop.ItemData helmet = host.Add(Helmet);
                host.Open();
                // Held from another inventory, the helmet is refused with a message.
                host.Gui.SetupDragItem(helmet, new Inventory(8, 4), 1);
                Click(host, "Head");
                Assert.Contains("Move it into your inventory first", host.Log);
                host.Gui.SetupDragItem(helmet, host.Inventory, 1);
                // Held from the player's own inventory but dropped on the wrong slot, it is
                // refused again.
                Click(host, "Chest");
                Assert.Contains("That doesn't go in the Chest slot", host.Log);
                Click(host, "Head");
                Assert.Null(host.Gui.m_dragItem);
                Assert.Same(helmet, host.Player.m_helmetItem);
                Assert.Equal(new Vector2i(0, 4), helmet.m_gridPos);

                // A right click takes the worn piece off, and it goes to (0,3) as an unequip does.
                Click(host, "Head", right: true);
                Assert.Null(host.Player.m_helmetItem);
                Assert.Equal(new Vector2i(0, 3), helmet.m_gridPos);
                host.Player.EquipItem(helmet);
                host.Fill();
                // With the grid full, a left click with nothing held still takes the helmet off,
                // and the inventory-full message is logged.
                Click(host, "Head");
                Assert.Null(host.Player.m_helmetItem);
                Assert.Contains("[inventory_full]", host.Log);
            }
        }

        [Fact]
        public void APanelFailureIsLoggedOnceAndArmorStillWorks()
        {
            using (var host = new Host())
            {
                host.Gui.m_playerGrid.m_elementPrefab = null;   // building the panel throws
                host.Open();
                Time.Frame(0.1f);
                // The message is logged exactly once though frames keep coming, and no panel is
                // left on the screen.
                Assert.Single(Regex.Matches(host.Log, Regex.Escape(
                    "Equipment panel failed and was turned off for this session (armor still works)")));
                Assert.Null(host.Panel);
                ItemDrop.ItemData helmet = host.Add(Helmet);
                host.Player.EquipItem(helmet);
                // The armor row keeps working with the panel off.
                Assert.Equal(new Vector2i(0, 4), helmet.m_gridPos);
            }
        }

        private static void Click(Host host, string slot, bool right = false) =>
            host.Slot(slot).GetComponent<UIInputHandler>().Click(right);
    }
}
