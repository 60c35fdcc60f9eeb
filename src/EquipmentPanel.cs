/*
 * Builds and drives an overlay beside the player's inventory window that mirrors the cells of the
 * armor row below the grid. Refresh builds the panel lazily when it is wanted and missing, or when
 * the inventory UI instance has changed. It then shows or hides the panel, redoes the cell layout
 * only when the column or slot settings change, places the panel against the window on every call,
 * and redraws each active cell from ArmorRow.InSlot. The static root, slot array and layout key
 * are shared by all of this; Destroy clears them, and after Fail the panel stays off. Clicks go
 * through the player's own equip and unequip calls, whose hooks then move the piece.
 */
using System;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ArmorSlots
{
    /// <summary>
    /// The Equipment panel: an overlay beside the player inventory that shows the armor row
    /// as a small grid of slots. It is not part of the game's inventory grid; it only views
    /// the player inventory and uses the game's own equip logic on click.
    /// </summary>
    internal static class EquipmentPanel
    {
        /// <summary>
        /// Pad is the panel's side and bottom margin, TitleHeight the height of the title strip,
        /// and Gap both the space under the title and the distance between the panel and the
        /// window's contents.
        /// </summary>
        private const float Pad = 14f;
        private const float TitleHeight = 30f;
        private const float Gap = 8f;

        private static RectTransform _root;
        private static InventoryGui _gui;
        /// <summary>
        /// _failed is never reset, so after Fail, Refresh does nothing for the rest of the process;
        /// _dumped survives Destroy, so the diagnostic line is logged only once.
        /// </summary>
        private static bool _failed;
        private static bool _dumped;
        private static readonly Slot[] Slots = new Slot[ArmorRow.SlotCount];
        /// <summary>
        /// -1 never matches a real key because columns is at least 1, so the first Layout after
        /// Build always lays out the cells.
        /// </summary>
        private static int _layoutKey = -1;
        private static readonly Vector3[] Corners = new Vector3[4];
        private static readonly Vector3[] CanvasCorners = new Vector3[4];
        private sealed class Slot
        {
            public int Index;
            public InventoryElement Element;
            public TMP_Text Placeholder;
            public ItemDrop.ItemData Shown;
            public bool ShownEquipped;
            public bool TooltipSet;
        }

        // "Placement: Auto" tries these in order and keeps the first that is fully on screen
        private static readonly PanelPlacement[] AutoOrder =
            { PanelPlacement.Right, PanelPlacement.Left, PanelPlacement.Below };

        public static void Refresh(InventoryGui gui)
        {
            if (_failed) return;
            Player player = Player.m_localPlayer;
            // The panel is wanted only while the mod is on, the inventory is visible and its
            // player window is active.
            bool want = ModConfig.Enabled.Value && player != null && InventoryGui.IsVisible()
                        && gui.m_player != null && gui.m_player.gameObject.activeInHierarchy;
            // A destroyed root compares equal to null through Unity's object equality, so a panel
            // lost along with its canvas is rebuilt here; a new InventoryGui also forces a
            // rebuild.
            if (_root == null || _gui != gui)
            {
                if (!want) return;  // destroyed with its canvas on a scene change
                Build(gui);
            }
            if (_root.gameObject.activeSelf != want) _root.gameObject.SetActive(want);
            if (!want) return;

            // Layout comes first because it decides which cells are active, and only active cells
            // are drawn.
            Layout(gui);
            foreach (Slot s in Slots)
                if (s.Element.gameObject.activeSelf)
                    UpdateSlot(gui, player, s);
        }

        public static void Destroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root.gameObject);
            _root = null;
            _gui = null;
            _layoutKey = -1;
        }

        /// <summary>Log once, then stay off so the inventory keeps working.</summary>
        public static void Fail(Exception e)
        {
            _failed = true;
            Plugin.Log.LogError("Equipment panel failed and was turned off for this session (armor still works): " + e);
            Destroy();
        }

        private static void Build(InventoryGui gui)
        {
            // Destroy drops any panel built for an older InventoryGui and resets the layout key,
            // so the new cells get their positions on the next Layout.
            Destroy();
            _gui = gui;
            InventoryGrid src = gui.m_playerGrid;

            GameObject go = new GameObject("ArmorSlotsPanel", typeof(RectTransform))
                { layer = gui.m_player.gameObject.layer };
            _root = (RectTransform)go.transform;
            // Not keeping world position puts the panel in the window's local space, which the
            // coordinates in Apply assume.
            _root.SetParent(gui.m_player, false);

            Image bg = go.AddComponent<Image>();
            Image srcBg = FindBackground(gui.m_player);
            if (srcBg != null)
            {
                bg.sprite = srcBg.sprite;
                bg.type = srcBg.type;
                bg.color = srcBg.color;
                bg.material = srcBg.material;
                bg.pixelsPerUnitMultiplier = srcBg.pixelsPerUnitMultiplier;
            }
            else
            {
                bg.color = new Color(0.10f, 0.07f, 0.05f, 0.88f);
            }

            TMP_FontAsset font = FindFont(src);
            TMP_Text title = NewText("Title", _root, font, 20f, TextAlignmentOptions.Center,
                new Color(0.96f, 0.89f, 0.72f));
            title.text = Localization.instance != null
                ? Localization.instance.Localize("$inventory_equipment") : "Equipment";
            // A localized title that starts with a bracket is replaced by the plain word.
            if (title.text.StartsWith("[")) title.text = "Equipment";
            RectTransform tr = title.rectTransform;
            // The title spans the top edge, moved down by Gap and TitleHeight tall, which is where
            // LayoutSlots starts the first row of cells.
            tr.anchorMin = new Vector2(0f, 1f);
            tr.anchorMax = new Vector2(1f, 1f);
            tr.pivot = new Vector2(0.5f, 1f);
            tr.anchoredPosition = new Vector2(0f, -Gap);
            tr.sizeDelta = new Vector2(0f, TitleHeight);

            for (int s = 0; s < Slots.Length; s++)
            {
                // Each cell is a copy of the inventory grid's cell prefab, so it has the same
                // icon, quality, durability and tooltip parts; the extras the panel never shows
                // are switched off below.
                GameObject slotGo = UnityEngine.Object.Instantiate(src.m_elementPrefab, _root);
                slotGo.name = "Slot_" + ArmorRow.SlotNames[s];
                InventoryElement el = slotGo.GetComponent<InventoryElement>();
                Transform binding = slotGo.transform.Find("binding");
                if (binding != null) binding.gameObject.SetActive(false);
                Hide(el.m_amount);
                Hide(el.m_equiped);
                Hide(el.m_queued);
                Hide(el.m_noteleport);
                Hide(el.m_food);
                Hide(el.m_dropFocus);
                if (el.m_selected != null) el.m_selected.SetActive(false);
                el.m_durability.gameObject.SetActive(false);
                el.m_icon.enabled = false;

                TMP_Text label = NewText("Placeholder", slotGo.transform, font, 13f, TextAlignmentOptions.Center,
                    new Color(0.76f, 0.67f, 0.52f, 0.55f));
                RectTransform lr = label.rectTransform;
                lr.anchorMin = Vector2.zero;
                lr.anchorMax = Vector2.one;
                lr.offsetMin = Vector2.zero;
                lr.offsetMax = Vector2.zero;
                label.text = ArmorRow.SlotNames[s];

                // A for loop shares one variable across all its iterations, so the lambdas capture
                // this copy; capturing s directly would give every cell the final value,
                // SlotCount.
                int index = s;
                UIInputHandler ih = slotGo.GetComponentInChildren<UIInputHandler>();
                if (ih != null)
                {
                    // Left click and right button down both call OnClick, so either button equips
                    // or unequips.
                    ih.m_onLeftClick = _ => OnClick(index);
                    ih.m_onRightDown = _ => OnClick(index);
                    ih.m_onLeftDown = null;     // no drag-and-drop out of the panel
                    ih.m_onLeftUp = null;
                }
                UIDragHandler dh = slotGo.GetComponentInChildren<UIDragHandler>();
                if (dh != null) dh.enabled = false;

                Slots[s] = new Slot { Index = s, Element = el, Placeholder = label };
            }

            if (!_dumped)
            {
                _dumped = true;
                Plugin.Log.LogInfo("Equipment panel attached to '" + gui.m_player.name
                    + "' (size " + gui.m_player.rect.size + "), slot prefab size " + SlotSize(src)
                    + ", spacing " + src.m_elementSpace + ".");
            }
        }

        // --- placement -----------------------------------------------------

        private static void Layout(InventoryGui gui)
        {
            int columns = Mathf.Max(1, ModConfig.Columns.Value);
            // Columns fill the low bits, kept below 32 by the config range, and the two include
            // flags take bits 5 and 6: 2 columns with utility on and trinket off give 34.
            int key = columns | (ModConfig.IncludeUtility.Value ? 32 : 0) | (ModConfig.IncludeTrinket.Value ? 64 : 0);
            if (key != _layoutKey)
            {
                _layoutKey = key;
                LayoutSlots(gui, columns);
            }
            Place(gui.m_player);
        }

        /// <summary>
        /// One row of cells per group of columns, like a second inventory grid.
        /// </summary>
        private static void LayoutSlots(InventoryGui gui, int columns)
        {
            InventoryGrid g = gui.m_playerGrid;
            Vector2 cell = SlotSize(g);
            // Cells use the grid's own spacing, but are never closer than a cell width plus 4, so
            // they cannot overlap.
            float space = Mathf.Max(g.m_elementSpace, cell.x + 4f);       // cell center distance
            int enabled = 0;
            for (int s = 0; s < Slots.Length; s++)
                if (ArmorRow.SlotEnabled(s)) enabled++;
            // Columns are capped at the number of enabled slots, and rows is a ceiling division: 5
            // enabled slots in 2 columns give (5 + 1) / 2 = 3 rows.
            columns = Mathf.Min(columns, Mathf.Max(1, enabled));
            int rows = (enabled + columns - 1) / columns;

            // n counts only enabled slots, so a disabled slot leaves no hole: with utility off and
            // 2 columns, the trinket slot is the fifth cell, n = 4, at column 0, row 2.
            int n = 0;
            for (int s = 0; s < Slots.Length; s++)
            {
                bool on = ArmorRow.SlotEnabled(s);
                Slots[s].Element.gameObject.SetActive(on);
                if (!on) continue;
                int col = n % columns;
                int row = n / columns;
                n++;
                // anchored to the top-left corner of the root, corrected for the prefab's pivot
                RectTransform rt = (RectTransform)Slots[s].Element.transform;
                rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
                Vector2 pos = new Vector2(Pad + col * space + cell.x * 0.5f,
                    -(TitleHeight + Gap + row * space + cell.y * 0.5f));
                // pos is the cell's center measured from the panel's top-left; the shift moves it
                // to the prefab's pivot, so pivot (0, 1) on a 64 by 64 cell adds (-32, +32).
                rt.anchoredPosition = pos + Vector2.Scale(rt.pivot - new Vector2(0.5f, 0.5f), cell);
            }

            // The width is padding on both sides plus the column span, and the height is title,
            // gap, row span and bottom padding: 2 columns, 3 rows, 64 cells and spacing 70 give
            // 162 by 256.
            float w = 2f * Pad + (columns - 1) * space + cell.x;
            float h = TitleHeight + Gap + (rows - 1) * space + cell.y + Pad;
            _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0.5f);
            _root.sizeDelta = new Vector2(w, h);
        }

        /// <summary>
        /// Keep the panel out of the way of the inventory window's own contents:
        /// the window's rect is widened by every active child, measured in the
        /// window's own space, and the panel goes next to that box.
        /// </summary>
        private static void Place(RectTransform inventory)
        {
            Rect box = inventory.rect;                  // the window, in its own space
            // Only direct children are enumerated, and each one is measured by its own rect, not
            // by its descendants'. Only xMin, xMax and yMin are widened, because Apply never reads
            // the box's top.
            foreach (Transform child in inventory)        // every active child of the window
            {
                if (child == _root || !child.gameObject.activeInHierarchy) continue;
                if (!(child is RectTransform rt)) continue;
                rt.GetWorldCorners(Corners);
                foreach (Vector3 c in Corners)
                {
                    Vector2 p = inventory.InverseTransformPoint(c);
                    box.xMin = Mathf.Min(box.xMin, p.x);
                    box.xMax = Mathf.Max(box.xMax, p.x);
                    box.yMin = Mathf.Min(box.yMin, p.y);
                }
            }

            PanelPlacement placement = ModConfig.Placement.Value;
            if (placement != PanelPlacement.Auto)
            {
                Apply(inventory, box, placement);
                return;
            }
            // Each candidate is applied before OnScreen is called, because OnScreen measures the
            // panel where it currently stands.
            foreach (PanelPlacement w in AutoOrder)
            {
                Apply(inventory, box, w);
                if (OnScreen()) return;
            }
            Apply(inventory, box, PanelPlacement.Below);    // nothing fits: keep it below
        }

        private static void Apply(RectTransform inventory, Rect content, PanelPlacement where)
        {
            Rect bg = inventory.rect;
            Vector2 pivot;
            Vector2 world;
            // The pivot is the panel corner that touches the window: top-right for Left, top-left
            // for Right and Below, so the panel extends away from the window.
            switch (where)
            {
                case PanelPlacement.Left:
                    pivot = new Vector2(1f, 1f);        // top right
                    world = new Vector2(content.xMin - Gap, bg.yMax);
                    break;
                case PanelPlacement.Below:
                    pivot = new Vector2(0f, 1f);        // top left
                    world = new Vector2(bg.xMin, content.yMin - Gap);
                    break;
                default:
                    pivot = new Vector2(0f, 1f);        // top left
                    world = new Vector2(content.xMax + Gap, bg.yMax);
                    break;
            }
            _root.pivot = pivot;
            // Anchors are centered (set in LayoutSlots), so subtracting the window's center turns
            // a rect-space point into an anchored position: for a rect centered at (0, 0) with
            // content.xMax 300, Right lands at (308, yMax) before the offset is added.
            _root.anchoredPosition = world - bg.center + ModConfig.Offset.Value;
        }

        /// <summary>True when the panel is fully on the UI canvas. A canvas renders
        /// at most what its rect shows; anything beyond is not on screen.</summary>
        private static bool OnScreen()
        {
            Canvas canvas = _root.GetComponentInParent<Canvas>();
            // With no canvas above the panel, every placement counts as on screen, so Auto keeps
            // Right.
            if (canvas == null) return true;
            ((RectTransform)canvas.rootCanvas.transform).GetWorldCorners(CanvasCorners);
            _root.GetWorldCorners(Corners);
            // Corner 0 is bottom-left and corner 2 is top-right; each edge may overhang the root
            // canvas by 1 unit.
            return Corners[0].x >= CanvasCorners[0].x - 1f && Corners[0].y >= CanvasCorners[0].y - 1f
                && Corners[2].x <= CanvasCorners[2].x + 1f && Corners[2].y <= CanvasCorners[2].y + 1f;
        }

        private static void UpdateSlot(InventoryGui gui, Player player, Slot slot)
        {
            // The row cell can hold an unequipped piece when reconciling found no free grid cell
            // for it; such a piece is drawn at 45 percent alpha.
            ItemDrop.ItemData item = ArmorRow.InSlot(player, slot.Index);
            InventoryElement el = slot.Element;
            bool equippedNow = item != null && ArmorRow.Equipped(player, slot.Index) == item;

            el.m_icon.enabled = item != null;
            slot.Placeholder.enabled = item == null;
            el.m_quality.enabled = item != null && item.m_shared.m_maxQuality > 1;

            if (item != null)
            {
                el.m_icon.sprite = item.GetIcon();
                el.m_icon.color = equippedNow ? Color.white : new Color(1f, 1f, 1f, 0.45f);
                if (el.m_quality.enabled) el.m_quality.text = item.m_quality.ToString();
                bool dur = item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability();
                el.m_durability.gameObject.SetActive(dur);
                if (dur)
                {
                    // A broken item shows a full bar that blinks between red and transparent as
                    // the sine of ten times the clock changes sign, about every 0.31 seconds.
                    if (item.m_durability <= 0f)
                    {
                        el.m_durability.SetValue(1f);
                        el.m_durability.SetColor(Mathf.Sin(Time.time * 10f) > 0f ? Color.red : new Color(0f, 0f, 0f, 0f));
                    }
                    else
                    {
                        el.m_durability.SetValue(item.GetDurabilityPercentage());
                        el.m_durability.ResetColor();
                    }
                }
            }
            else
            {
                el.m_durability.gameObject.SetActive(false);
            }

            // The tooltip is rebuilt only when the item or its equipped state has changed since
            // the last build; a new Slot has TooltipSet false, so the first call always builds it.
            if (slot.TooltipSet && item == slot.Shown && equippedNow == slot.ShownEquipped) return;
            slot.TooltipSet = true;
            slot.Shown = item;
            slot.ShownEquipped = equippedNow;
            if (el.m_tooltip == null) return;
            if (item != null)
                gui.m_playerGrid.CreateItemTooltip(item, el.m_tooltip);
            else
                el.m_tooltip.Set(ArmorRow.SlotNames[slot.Index], "Equip a matching item, or pick one up and click here.",
                    gui.m_playerGrid.m_tooltipAnchor);
        }

        // --- clicks ---------------------------------------------------------

        /// <summary>Left click / right click, equip or place: the inventory's own rules.</summary>
        private static void OnClick(int index)
        {
            Player p = Player.m_localPlayer;
            InventoryGui gui = InventoryGui.instance;
            if (p == null || gui == null) return;
            Inventory inv = p.GetInventory();

            ItemDrop.ItemData held = gui.m_dragItem;
            if (held != null)
            {
                // The held item must come from the player's inventory and belong to this cell;
                // SlotOf gives -1 for items without an enabled slot, so those never match.
                if (gui.m_dragInventory != inv) { Message("Move it into your inventory first"); return; }
                if (ArmorRow.SlotOf(held) != index)
                { Message("That doesn't go in the " + ArmorRow.SlotNames[index] + " slot"); return; }
                // The held item is released first, and UseItem is skipped for an item that is
                // already equipped so the click does not unequip it; the equip hook then moves the
                // equipped piece into its row cell.
                gui.SetupDragItem(null, null, 1);
                if (!p.IsItemEquiped(held)) p.UseItem(inv, held, true);   // equips into its slot, plays the sound
                return;
            }

            ItemDrop.ItemData item = ArmorRow.InSlot(p, index);
            if (item == null) return;
            // UseItem unequips an equipped piece, and the unequip hook's reconcile returns it to a
            // free grid cell; an unequipped piece found in the row is sent to the grid by a direct
            // reconcile.
            if (p.IsItemEquiped(item)) p.UseItem(inv, item, true);        // unequip
            else ArmorRow.ReconcileLocal();                               // stale row (e.g. the panel came back on)
            // If the piece is still in the row and unequipped, and there is no empty grid cell,
            // the player is told the inventory is full.
            if (ArmorRow.InSlot(p, index) == item && !p.IsItemEquiped(item) && !inv.HaveEmptySlot())
                Message("$inventory_full");
        }

        private static void Message(string text)
        {
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, text, 0);
        }

        // --- scaffolding ----------------------------------------------------

        private static Vector2 SlotSize(InventoryGrid grid)
        {
            RectTransform rt = grid.m_elementPrefab.transform as RectTransform;
            Vector2 s = rt != null ? rt.sizeDelta : Vector2.zero;
            // A prefab size of 1 or less on either axis, as with stretched anchors, falls back to
            // 64 by 64.
            return s.x > 1f && s.y > 1f ? s : new Vector2(64f, 64f);
        }

        private static Image FindBackground(RectTransform player)
        {
            // The window's own Image wins if it has a sprite; otherwise the first child Image,
            // inactive ones included, whose name looks like a background is used.
            Image self = player.GetComponent<Image>();
            if (self != null && self.sprite != null) return self;
            foreach (Image img in player.GetComponentsInChildren<Image>(true))
            {
                string n = img.name.ToLowerInvariant();
                if (img.sprite != null && (n.Contains("bkg") || n.Contains("background") || n == "bg"))
                    return img;
            }
            return null;
        }

        /// <summary>The game's Norse font, so the title matches the inventory.</summary>
        private static TMP_FontAsset FindFont(InventoryGrid grid)
        {
            // The first loaded font asset with norse in its name wins, then the font of the cell
            // prefab's first text; null leaves the TextMeshPro default in place in NewText.
            foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f.name.ToLowerInvariant().Contains("norse")) return f;
            TMP_Text fromSlot = grid.m_elementPrefab.GetComponentInChildren<TMP_Text>(true);
            return fromSlot != null ? fromSlot.font : null;
        }

        private static TMP_Text NewText(string name, Transform parent, TMP_FontAsset font, float size,
            TextAlignmentOptions align, Color color)
        {
            GameObject go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
            go.transform.SetParent(parent, false);
            TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
            if (font != null) t.font = font;
            t.fontSize = size;
            t.alignment = align;
            t.color = color;
            // No wrapping keeps labels on one line, and without raycasts the placeholder does not
            // catch clicks meant for the cell under it.
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.raycastTarget = false;
            return t;
        }

        private static void Hide(Behaviour b)
        {
            if (b != null) b.enabled = false;
        }
    }
}
