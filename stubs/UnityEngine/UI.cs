// Stand-in for Unity's UI (UnityEngine, UnityEngine.UI, TMPro): canvases, images and text hold what they're given,
// for the host to list; nothing is drawn. With no camera, a screen point is a world point.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Settable in this stub; in Unity Camera.main is read-only and returns the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera? main { get; set; }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera? worldCamera { get; set; }
        public Canvas rootCanvas => transform.parent?.GetComponentInParent<Canvas>()?.rootCanvas ?? this;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The cam argument is ignored here, whereas Unity uses it to project the screen point onto
        /// the rectangle's plane.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera? cam)
        {
            Vector2 p = rect.InverseTransformPoint(screenPoint);
            var r = rect.rect;
            return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.yMin && p.y <= r.yMax;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public sealed class Image : Graphic { }

    public sealed class RawImage : Graphic
    {
        public Texture? texture { get; set; }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Top, Center, Right }

    public enum TextWrappingModes { NoWrap, Normal }

    public enum TextOverflowModes { Overflow }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public void SetText(string sourceText) => text = sourceText;
        public object? font { get; set; }
        public object? fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public FontStyles fontStyle { get; set; }
        public UnityEngine.RectTransform rectTransform => (UnityEngine.RectTransform)transform;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
