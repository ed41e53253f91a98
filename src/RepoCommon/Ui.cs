using UnityEngine;

namespace RepoCommon;

// Общие стили и элементы окон модов. Окна размечены под экран высотой 1080 пикселей.
internal static class Ui
{
    internal static GUIStyle Window = null!, Title = null!, Heading = null!, Button = null!, ButtonAccent = null!;
    internal static GUIStyle Hint = null!, Muted = null!;

    private static readonly Color Accent = new(1f, 0.8f, 0.5f), Grey = new(0.7f, 0.7f, 0.7f);

    // Только внутри OnGUI: GUI.skin доступен лишь там.
    internal static void Init()
    {
        if (Window != null) return;
        Window = new GUIStyle(GUI.skin.box);
        Title = Label(26, FontStyle.Bold, Accent);
        Heading = Label(20, FontStyle.Bold, new Color(1f, 1f, 1f));
        Button = new GUIStyle(GUI.skin.button) { fontSize = 16 };
        ButtonAccent = new GUIStyle(Button);
        ButtonAccent.normal.textColor = Accent;
        Hint = Label(13, FontStyle.Normal, Grey);
        Muted = Label(15, FontStyle.Normal, Grey);
    }

    private static GUIStyle Label(int size, FontStyle fontStyle, Color color)
    {
        var style = new GUIStyle(GUI.skin.label) { fontSize = size, fontStyle = fontStyle };
        style.normal.textColor = color;
        return style;
    }

    internal static float Scale() => Screen.height / 1080f;

    internal static bool Toggle(string label, bool value, params GUILayoutOption[] options) =>
        GUILayout.Toggle(value, label, options);

    // Значение не зажимается в min..max, пока ползунок не сдвинут.
    internal static float Slider(string label, float value, float min, float max, string format)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, Muted, GUILayout.Width(330f));
        value = GUILayout.HorizontalSlider(value, min, max);
        GUILayout.Label(value.ToString(format), Muted, GUILayout.Width(60f));
        GUILayout.EndHorizontal();
        return value;
    }

    // Игра прячет системный курсор, поэтому рисуется своя метка; y мыши считается от низа экрана.
    internal static void DrawCursor()
    {
        var mouse = Input.mousePosition;
        GUI.Label(new Rect(mouse.x, Screen.height - mouse.y, 32f, 32f), "↖", Title);
    }
}
