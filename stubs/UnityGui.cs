// Stand-in for Unity's IMGUI (GUI, GUILayout) and UI (RawImage, CanvasScaler): no layout or drawing.
// Each control adds a line of its text to `shown`, which the host prints; the host may press one
// control a frame by its text (the first that shows it) and move the slider drawn after a label.
namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new(), box = new(), button = new();
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static Matrix4x4 matrix;
        public static GUISkin skin = new();
        public static readonly List<string> shown = new();
        public static string? press, slideLabel;
        public static float slideValue;
        internal static string? lastLabel;

        public static void Label(Rect position, string text, GUIStyle style) => shown.Add(text);

        public static void Box(Rect position, GUIContent content, GUIStyle style) { }

        internal static bool Pressed(string text)
        {
            if (press != text) return false;
            press = null;
            return true;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static GUILayoutOption Width(float width) => new();
        public static GUILayoutOption Height(float height) => new();

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.shown.Add(text);
            GUI.lastLabel = text;
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.shown.Add("[" + text + "]");
            return GUI.Pressed(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            GUI.shown.Add((value ? "[x] " : "[ ] ") + text);
            return GUI.Pressed(text) ? !value : value;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            if (GUI.slideLabel == null || GUI.slideLabel != GUI.lastLabel) return value;
            GUI.slideLabel = null;
            return GUI.slideValue;
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class RawImage : MonoBehaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;

        public Canvas? canvas
        {
            get
            {
                for (Transform? t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is { } found) return found;
                return null;
            }
        }
    }

    /// <summary>
    /// Only holds its settings: Canvas.scaleFactor stays 1 here, where Unity's scaler sets it from
    /// the screen size and referenceResolution in ScaleWithScreenSize mode.
    /// </summary>
    public sealed class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new(800f, 600f);
        public float matchWidthOrHeight;
    }
}
