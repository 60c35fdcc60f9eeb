// Stand-in for Valheim's own classes (the game, public as in the publicized game assembly):
// items, the inventory, equipping, and a plain inventory screen. Not the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object obj) => obj is Vector2i v && v == this;
    public override int GetHashCode() => x * 397 ^ y;
    public override string ToString() => "(" + x + "," + y + ")";
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public Vector2i m_gridPos;
        public int m_stack = 1;
        public int m_quality = 1;
        public float m_durability = 100f;
        public int m_worldLevel;
        public int m_variant;

        /// <summary>
        /// Ignores quality; the game adds m_durabilityPerLevel for each quality level above one.
        /// </summary>
        public float GetMaxDurability() => m_shared.m_maxDurability;
        public float GetDurabilityPercentage() => m_durability / GetMaxDurability();
        public Sprite GetIcon() => m_shared.m_icons[m_variant];

        public enum ItemType
        {
            Material,
            Helmet,
            Chest,
            Legs,
            Shoulder,
            Utility,
            Trinket,
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public Sprite[] m_icons = { new Sprite() };
        }
    }
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;
    private readonly int m_width;
    private readonly int m_height;

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int row = 0; row < m_height; row++)
            for (int x = 0; x < m_width; x++)
            {
                int y = topFirst ? row : m_height - 1 - row;
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
            }
        return new Vector2i(-1, -1);
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public void Changed(bool updateWeight, bool updateHud) => m_onChanged?.Invoke();

    public bool HaveEmptySlot() => m_inventory.Count < m_width * m_height;

    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        int emptyCells = m_width * m_height - m_inventory.Count;
        return FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel) + emptyCells * item.m_shared.m_maxStackSize >= stack;
    }

    public int FindFreeStackSpace(string name, int worldLevel) =>
        m_inventory.Where(i => i.m_shared.m_name == name && i.m_worldLevel == worldLevel)
            .Sum(i => i.m_shared.m_maxStackSize - i.m_stack);

    /// <summary>Positional, as the game's save: each item's name and cell, up to the first item outside the grid.</summary>
    public void Save(TextWriter writer)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x >= m_width || item.m_gridPos.y >= m_height) break;
            writer.WriteLine(item.m_shared.m_name + " " + item.m_gridPos);
        }
    }
}

public class Humanoid : MonoBehaviour
{
    public Inventory m_inventory = new Inventory(8, 4);
    public float m_health = 100f;
    public ItemDrop.ItemData m_helmetItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop.ItemData m_legItem;
    public ItemDrop.ItemData m_shoulderItem;
    public ItemDrop.ItemData m_utilityItem;
    public ItemDrop.ItemData m_trinketItem;

    public Inventory GetInventory() => m_inventory;

    public bool IsDead() => m_health <= 0f;

    public bool EquipItem(ItemDrop.ItemData item)
    {
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Material) return false;
        ref ItemDrop.ItemData worn = ref WornSlot(item.m_shared.m_itemType);
        if (worn != null) UnequipItem(worn);
        worn = item;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (IsItemEquiped(item)) WornSlot(item.m_shared.m_itemType) = null;
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) =>
        item != null && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Material
        && WornSlot(item.m_shared.m_itemType) == item;

    /// <summary>A wearable from the inventory: put it on, or take it off when it is worn.</summary>
    public bool UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (!inventory.ContainsItem(item)) return false;
        if (!IsItemEquiped(item)) return EquipItem(item);
        UnequipItem(item);
        return true;
    }

    /// <summary>On load: every item outside the grid is dropped out of the inventory, into the world.</summary>
    public void DropInvalidItems()
    {
        Inventory inv = GetInventory();
        foreach (ItemDrop.ItemData item in inv.m_inventory.ToList())
        {
            if (item.m_gridPos.x < inv.GetWidth() && item.m_gridPos.y < inv.GetHeight()) continue;
            inv.m_inventory.Remove(item);
            Console.WriteLine("Dropped " + item.m_shared.m_name + " from " + item.m_gridPos);
        }
        inv.Changed(false, false);
    }

    private ref ItemDrop.ItemData WornSlot(ItemDrop.ItemData.ItemType type)
    {
        switch (type)
        {
            case ItemDrop.ItemData.ItemType.Helmet: return ref m_helmetItem;
            case ItemDrop.ItemData.ItemType.Chest: return ref m_chestItem;
            case ItemDrop.ItemData.ItemType.Legs: return ref m_legItem;
            case ItemDrop.ItemData.ItemType.Shoulder: return ref m_shoulderItem;
            case ItemDrop.ItemData.ItemType.Utility: return ref m_utilityItem;
            case ItemDrop.ItemData.ItemType.Trinket: return ref m_trinketItem;
            default: throw new ArgumentException("Not worn: " + type);
        }
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    private void Awake()
    {
        m_localPlayer = this;
    }
}

/// <summary>The inventory screen: a screen-sized canvas holding the player's inventory window.</summary>
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_player;
    public InventoryGrid m_playerGrid;
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount;
    private bool m_visible;

    private void Awake()
    {
        instance = this;
        TMP_FontAsset font = new TMP_FontAsset { name = "Norse" };
        RectTransform screen = NewRect("GUI", transform, typeof(Canvas));
        screen.sizeDelta = new Vector2(1920f, 1080f);
        screen.anchoredPosition = new Vector2(960f, 540f);      // screen space: (0, 0) bottom left
        m_player = NewRect("Player", screen);
        m_player.sizeDelta = new Vector2(600f, 340f);
        m_player.anchoredPosition = new Vector2(-300f, 150f);
        m_player.gameObject.SetActive(false);
        RectTransform bkg = NewRect("bkg", m_player, typeof(Image));
        bkg.anchorMin = Vector2.zero;
        bkg.anchorMax = Vector2.one;
        bkg.sizeDelta = Vector2.zero;
        bkg.GetComponent<Image>().sprite = new Sprite { name = "bkg" };
        RectTransform grid = NewRect("PlayerGrid", m_player, typeof(InventoryGrid));
        grid.sizeDelta = new Vector2(560f, 280f);
        m_playerGrid = grid.GetComponent<InventoryGrid>();
        m_playerGrid.m_tooltipAnchor = grid;
        m_playerGrid.m_elementPrefab = NewElement(font);
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Show() => m_visible = true;

    public void Hide() => m_visible = false;

    public void Update() => m_player.gameObject.SetActive(m_visible);

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
    }

    private static RectTransform NewRect(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, components.Append(typeof(RectTransform)).ToArray());
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    private static GameObject NewElement(TMP_FontAsset font)
    {
        GameObject go = new GameObject("InventoryElement", typeof(RectTransform), typeof(InventoryElement),
            typeof(UIInputHandler), typeof(UIDragHandler), typeof(UITooltip));
        ((RectTransform)go.transform).sizeDelta = new Vector2(64f, 64f);
        T Part<T>(string name) where T : Component => NewRect(name, go.transform, typeof(T)).GetComponent<T>();
        InventoryElement e = go.GetComponent<InventoryElement>();
        e.m_icon = Part<Image>("icon");
        e.m_equiped = Part<Image>("equiped");
        e.m_queued = Part<Image>("queued");
        e.m_noteleport = Part<Image>("noteleport");
        e.m_food = Part<Image>("foodicon");
        e.m_dropFocus = Part<Image>("dropfocus");
        e.m_amount = Part<TextMeshProUGUI>("amount");
        e.m_quality = Part<TextMeshProUGUI>("quality");
        e.m_amount.font = e.m_quality.font = font;
        e.m_selected = NewRect("selected", go.transform).gameObject;
        e.m_durability = Part<GuiBar>("durability");
        e.m_tooltip = go.GetComponent<UITooltip>();
        Part<TextMeshProUGUI>("binding").font = font;
        return go;
    }
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
    public float m_elementSpace = 70f;
    public RectTransform m_tooltipAnchor;

    public void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip) =>
        tooltip.Set(item.m_shared.m_name, "Quality " + item.m_quality + ", durability "
            + Math.Round(item.m_durability) + "/" + Math.Round(item.GetMaxDurability()), m_tooltipAnchor);
}

public class InventoryElement : MonoBehaviour
{
    public Image m_icon;
    public Image m_equiped;
    public Image m_queued;
    public Image m_noteleport;
    public Image m_food;
    public Image m_dropFocus;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public GameObject m_selected;
    public GuiBar m_durability;
    public UITooltip m_tooltip;
}

public class GuiBar : MonoBehaviour
{
    public float m_value;
    public Color m_originalColor = new Color(0.2f, 0.8f, 0.2f);
    public Color m_color = new Color(0.2f, 0.8f, 0.2f);

    public void SetValue(float value) => m_value = value;
    public void SetColor(Color color) => m_color = color;
    public void ResetColor() => m_color = m_originalColor;
}

public class UITooltip : MonoBehaviour
{
    public string m_topic;
    public string m_text;
    public RectTransform m_anchor;

    public void Set(string topic, string text, RectTransform anchor = null)
    {
        m_topic = topic;
        m_text = text;
        m_anchor = anchor;
    }
}

public class UIInputHandler : MonoBehaviour
{
    public Action<UIInputHandler> m_onLeftClick;
    public Action<UIInputHandler> m_onRightDown;
    public Action<UIInputHandler> m_onLeftDown;
    public Action<UIInputHandler> m_onLeftUp;

    /// <summary>A click as Unity's event system delivers it: press, release, then click.</summary>
    public void Click(bool right = false)
    {
        if (right)
        {
            m_onRightDown?.Invoke(this);
            return;
        }
        m_onLeftDown?.Invoke(this);
        m_onLeftUp?.Invoke(this);
        m_onLeftClick?.Invoke(this);
    }
}

public class UIDragHandler : MonoBehaviour
{
}

public class MessageHud
{
    /// <summary>
    /// Exists from the start here, while in the game MessageHud is a component that is set only
    /// once its HUD has woken.
    /// </summary>
    public static MessageHud instance = new MessageHud();

    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    /// <summary>
    /// Prints to the console instead of showing the message on the HUD.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0) =>
        Console.WriteLine("[" + type + " message] " + Localization.instance.Localize(text));
}

public class Localization
{
    public static Localization instance = new Localization();
    public Dictionary<string, string> m_translations = new Dictionary<string, string>();

    /// <summary>Each $word becomes its translation, or [word] where there is none.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : "[" + m.Groups[1].Value + "]");
}
