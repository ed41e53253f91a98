/*
 * Draws an in-game tuning window that writes straight into the Plugin config entries. Each write
 * raises the same SettingChanged handler as an edit to the config file, so effects apply at once
 * and are saved. Plugin.Update calls Toggle on the panel key and Tick every frame, while
 * Plugin.OnGUI calls Draw. The shared Open flag links the three. Draw scales the whole GUI by
 * Ui.Scale and centres a fixed-size window in the scaled coordinate space.
 */
using BepInEx.Configuration;
using RepoCommon;
using UnityEngine;

namespace RepoPrototypeLook;

// Панель подбора картинки прямо в игре по клавише. Правит те же настройки, что и конфиг-файл,
// применяет на лету. Цель пользователя — видоизменить так, чтобы нравилось.
internal static class TunePanel
{
    internal static bool Open;
    /// <summary>
    /// Window size in unscaled GUI units; on screen it is multiplied by Ui.Scale.
    /// </summary>
    private const float W = 820f, H = 780f;
    /// <summary>
    /// Kept between frames so the scroll view keeps its position across GUI events.
    /// </summary>
    private static Vector2 scroll;

    internal static void Toggle()
    {
        // Opening is allowed only while Modal.InRun() is true. Closing is always allowed.
        if (!Open && !Modal.InRun()) return;
        Open = !Open;
    }

    // Вызывается каждый Update; работает, только когда панель открыта.
    internal static void Tick()
    {
        if (!Open) return;
        // Escape closes the panel and returns before Modal.Hold, so Hold is called only while the
        // panel stays open.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Open = false;
            return;
        }
        // Ввод — панелью.
        Modal.Hold();
    }

    internal static void Draw()
    {
        if (!Open) return;
        Ui.Init();

        // The previous matrix is saved so the finally block can restore it.
        var saved = GUI.matrix;
        var scale = Ui.Scale();
        GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
        // Screen size is divided by the scale so centring works in scaled units. For example,
        // 1920x1080 at scale 1 places the window at x = (1920 - 820) / 2 = 550 and y = (1080 -
        // 780) / 2 = 150.
        float sw = Screen.width / scale, sh = Screen.height / scale;

        var rect = new Rect((sw - W) / 2f, (sh - H) / 2f, W, H);
        GUI.Box(rect, GUIContent.none, Ui.Window);

        // Layout area inset by 22 units horizontally and 16 vertically inside the box.
        GUILayout.BeginArea(new Rect(rect.x + 22f, rect.y + 16f, W - 44f, H - 32f));
        // The finally block always closes the area and restores the matrix, even if drawing
        // throws. Without it the layout stack would be left unbalanced and the toast would be
        // drawn under the scaled matrix.
        try
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Графика · настройка", Ui.Title);
            GUILayout.FlexibleSpace();
            // Sets Open to false, but the rest of the window is still laid out during this event.
            if (GUILayout.Button("Закрыть", Ui.Button, GUILayout.Width(110f))) Open = false;
            GUILayout.EndHorizontal();

            GUILayout.Space(4f);
            DrawStyleRow();

            GUILayout.Space(6f);
            scroll = GUILayout.BeginScrollView(scroll);
            DrawColor();
            GUILayout.Space(10f);
            DrawSharpness();
            GUILayout.EndScrollView();

            GUILayout.Space(6f);
            // The shortcuts are shown through their ToString, so the hint follows whatever keys
            // are set in the config.
            GUILayout.Label($"{Plugin.PanelKey.Value} или Esc — закрыть   ·   {Plugin.ToggleKey.Value} — включить/выключить мод для сравнения" +
                            "   ·   настройки сохраняются сами", Ui.Hint);
        }
        finally
        {
            GUILayout.EndArea();
            GUI.matrix = saved;
        }
        // Runs after GUI.matrix is restored.
        Ui.DrawCursor();
    }

    private static void DrawStyleRow()
    {
        GUILayout.BeginHorizontal();
        Choice(Plugin.Style, new[] { (LookStyle.Gta5, "GTA 5"), (LookStyle.Prototype, "Prototype") }, 130f);
        GUILayout.FlexibleSpace();
        // The result of Ui.Toggle is written back on every GUI event, not just on a click.
        Plugin.Enabled.Value = Ui.Toggle("Мод включён", Plugin.Enabled.Value, GUILayout.Width(190f), GUILayout.Height(34f));
        GUILayout.EndHorizontal();
    }

    private static void DrawColor()
    {
        GUILayout.Label("Цвет", Ui.Heading);
        Slide(Plugin.Strength, "Сила эффекта", 0f, 1.5f);
        // The slider spans only -60..60, although the config entry accepts -100..100.
        Slide(Plugin.Saturation, "Насыщенность (поправка)", -60f, 60f, "0");
        Slide(Plugin.Contrast, "Контраст (поправка)", -60f, 60f, "0");
        Slide(Plugin.Temperature, "Температура (холоднее ↔ теплее)", -60f, 60f, "0");
        Slide(Plugin.Tint, "Оттенок (зелёный ↔ пурпурный)", -60f, 60f, "0");
        Slide(Plugin.BloomMultiplier, "Свечение ×", 0f, 2.5f);
        Slide(Plugin.VignetteBoost, "Виньетка (поправка)", -0.3f, 0.3f);
        Slide(Plugin.GrainMultiplier, "Зерно ×", 0f, 2.0f);

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // Restores the default of each of the seven correction entries, each as a separate change.
        // Strength and Style are left as they are.
        if (GUILayout.Button("Сбросить поправки к стилю", Ui.Button, GUILayout.Height(32f)))
        {
            Reset(Plugin.Saturation);
            Reset(Plugin.Contrast);
            Reset(Plugin.Temperature);
            Reset(Plugin.Tint);
            Reset(Plugin.BloomMultiplier);
            Reset(Plugin.VignetteBoost);
            Reset(Plugin.GrainMultiplier);
        }
        GUILayout.EndHorizontal();
    }

    private static void DrawSharpness()
    {
        GUILayout.Label("Чёткость и объём", Ui.Heading);
        GUILayout.BeginHorizontal();
        Plugin.NativeResolution.Value = Ui.Toggle("Родное разрешение", Plugin.NativeResolution.Value, GUILayout.Height(34f));
        Plugin.FillScreen.Value = Ui.Toggle("Заполнить экран", Plugin.FillScreen.Value, GUILayout.Height(34f));
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        Plugin.AmbientOcclusion.Value = Ui.Toggle("Затенение углов (AO)", Plugin.AmbientOcclusion.Value, GUILayout.Height(34f));
        Plugin.Anisotropic.Value = Ui.Toggle("Анизотропная 16x", Plugin.Anisotropic.Value, GUILayout.Height(34f));
        GUILayout.EndHorizontal();
        Slide(Plugin.AoStrength, "Сила затенения", 0f, 2f);

        GUILayout.Space(4f);
        GUILayout.Label("Масштаб рендера (1 = разрешение экрана, больше — чётче и тяжелее)", Ui.Muted);
        // Selection is an exact float match, so a scale such as 1.1 entered in the config file
        // highlights no button.
        Choice(Plugin.RenderScale, new[] { (0.75f, "0.75"), (1f, "1.0"), (1.25f, "1.25"), (1.5f, "1.5"), (2f, "2.0") }, 90f);

        GUILayout.Label("Сглаживание", Ui.Muted);
        Choice(Plugin.AntiAliasing, new[]
        {
            (AaMode.Game, "Как в игре"), (AaMode.Off, "Выкл"), (AaMode.Fxaa, "FXAA"), (AaMode.Smaa, "SMAA"),
        }, 120f);

        GUILayout.Label("MSAA (края геометрии, нагружает видеокарту)", Ui.Muted);
        Choice(Plugin.Msaa, new[]
        {
            (MsaaMode.Game, "Как в игре"), (MsaaMode.Off, "Выкл"), (MsaaMode.X2, "2x"), (MsaaMode.X4, "4x"), (MsaaMode.X8, "8x"),
        }, 110f);
    }

    /// <summary>
    /// Draws one fixed-size button per option and highlights the one equal to the current value.
    /// Equals works on boxed values, so it serves enums and floats alike. Clicking the
    /// already-selected button writes nothing, which avoids a redundant SettingChanged.
    /// </summary>
    private static void Choice<T>(ConfigEntry<T> entry, (T Value, string Label)[] options, float width)
    {
        GUILayout.BeginHorizontal();
        foreach (var option in options)
        {
            bool selected = Equals(entry.Value, option.Value);
            if (GUILayout.Button(option.Label, selected ? Ui.ButtonAccent : Ui.Button,
                    GUILayout.Width(width), GUILayout.Height(32f)) && !selected)
            {
                entry.Value = option.Value;
            }
        }
        GUILayout.EndHorizontal();
    }

    private static void Slide(ConfigEntry<float> entry, string label, float min, float max, string format = "0.##")
    {
        float v = Ui.Slider(label, entry.Value, min, max, format);
        // Rounds to hundredths. For example, 0.8473 becomes 84.73, rounds to 85, and ends as 0.85.
        v = Mathf.Round(v * 100f) / 100f;   // шаг 0.01 — без шума плавающей точки
        // Writes only when the rounded value differs, so an idle slider raises no SettingChanged
        // and Look.Apply doesn't re-run on every GUI event.
        if (!Mathf.Approximately(v, entry.Value)) entry.Value = v;
    }

    /// <summary>
    /// DefaultValue is typed as object, so it is cast back to T before assignment.
    /// </summary>
    private static void Reset<T>(ConfigEntry<T> entry) => entry.Value = (T)entry.DefaultValue;
}
