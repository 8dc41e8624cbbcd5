// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems).
// Not Unity's code. Nothing is laid out or drawn; the values are kept for the game to read.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public Material material;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        string _text = "";
        /// <summary>null is kept as an empty text.</summary>
        public string text { get => _text; set => _text = value ?? ""; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public struct SpriteState
    {
        public Sprite pressedSprite;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public SpriteState spriteState;
    }

    public class LayoutElement : Behaviour
    {
        public float minWidth;
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution;
    }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing to lay out here.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 delta;
    }
}
