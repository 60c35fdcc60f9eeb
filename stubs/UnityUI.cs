// Stand-in for Unity's UI (UnityEngine.UI) and TextMeshPro (TMPro): what the widgets hold,
// nothing drawn. Not Unity.
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Derives from Behaviour and draws nothing here, unlike Unity, where Image is a
    /// MaskableGraphic; Type also lacks Unity's Tiled and Filled.
    /// </summary>
    public class Image : Behaviour
    {
        public enum Type
        {
            Simple,
            Sliced,
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left,
        Center,
    }

    public enum TextWrappingModes
    {
        Normal,
        NoWrap,
    }

    public sealed class TMP_FontAsset : Object
    {
    }

    public class TMP_Text : Behaviour
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public Color color { get; set; } = Color.white;
        public TextWrappingModes textWrappingMode { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
