/*
 * Sets up the BepInEx plugin: it binds every setting into static config entries that the panel and
 * other code read, applies the Harmony patches declared on the Patches type, and reacts to setting
 * changes. Any change re-runs Look.Apply. Four of the settings also call Look.RefreshResolution.
 * Each frame, Update polls the two hotkeys, ticks the tuning panel and, about once a second,
 * checks the screen size. OnGUI draws the panel, then a short toast after the mod is toggled.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace RepoPrototypeLook;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "renrelio.prototypelook";
    public const string Name = "RepoPrototypeLook";
    public const string Version = "0.4.0";

    /// <summary>
    /// These statics stay null until Awake and BindConfig assign them, so nothing may read them
    /// before the plugin has awoken.
    /// </summary>
    internal static ManualLogSource Log = null!;
    internal static ConfigEntry<bool> Enabled = null!;
    internal static ConfigEntry<KeyboardShortcut> ToggleKey = null!;
    internal static ConfigEntry<KeyboardShortcut> PanelKey = null!;
    internal static ConfigEntry<LookStyle> Style = null!;
    internal static ConfigEntry<float> Strength = null!;
    internal static ConfigEntry<bool> NativeResolution = null!;
    internal static ConfigEntry<bool> FillScreen = null!;
    internal static ConfigEntry<float> RenderScale = null!;
    internal static ConfigEntry<AaMode> AntiAliasing = null!;
    internal static ConfigEntry<MsaaMode> Msaa = null!;
    internal static ConfigEntry<bool> Anisotropic = null!;
    internal static ConfigEntry<bool> AmbientOcclusion = null!;
    internal static ConfigEntry<float> AoStrength = null!;
    internal static ConfigEntry<float> Saturation = null!;
    internal static ConfigEntry<float> Contrast = null!;
    internal static ConfigEntry<float> Temperature = null!;
    internal static ConfigEntry<float> Tint = null!;
    internal static ConfigEntry<float> BloomMultiplier = null!;
    internal static ConfigEntry<float> VignetteBoost = null!;
    internal static ConfigEntry<float> GrainMultiplier = null!;

    /// <summary>
    /// Toast state: toast holds the text, toastUntil the unscaled time it expires, and toastStyle
    /// is built lazily because GUI.skin is only usable inside OnGUI.
    /// </summary>
    private string? toast;
    private float toastUntil;
    private GUIStyle? toastStyle;

    // Поймать смену разрешения (запуск на весь экран, изменение устройства отображения).
    private float screenCheckTimer;
    /// <summary>
    /// Both start at 0, so the first check, on the first frame, sees a different size and calls
    /// RefreshResolution once at startup.
    /// </summary>
    private int lastScreenW;
    private int lastScreenH;

    /// <summary>
    /// Log is assigned first so later steps can log. Config is bound before patching, so the static
    /// entries are already non-null when any patched method runs.
    /// </summary>
    private void Awake()
    {
        Log = Logger;
        BindConfig();
        // PatchAll with a type applies only the patches declared on Patches, not every class in
        // the assembly.
        new Harmony(Guid).PatchAll(typeof(Patches));
        Log.LogInfo($"{Name} {Version} загружен");
    }

    private void BindConfig()
    {
        Enabled = Config.Bind("1. Общее", "Включено", true,
            "Включает или выключает весь мод. Удобно для сравнения «до/после». Если картинка выглядит сломанной, выключите мод клавишей из следующей настройки.");
        ToggleKey = Config.Bind("1. Общее", "Клавиша переключения", new KeyboardShortcut(KeyCode.F8),
            "Включает/выключает мод прямо в игре.");
        PanelKey = Config.Bind("1. Общее", "Клавиша окна настройки", new KeyboardShortcut(KeyCode.F9),
            "Открывает окно с ползунками: цвета, чёткость и стиль подбираются прямо в игре, настройки сохраняются.");
        Style = Config.Bind("1. Общее", "Стиль", LookStyle.Gta5,
            "Gta5 — тёплое солнце, бирюзовые тени, насыщенные цвета, сильный контраст. " +
            "Prototype — выцветшие цвета, грязно-тёплый тон.");
        // An AcceptableValueRange makes BepInEx clamp the entry to 0..1.5, both for values loaded
        // from the file and for values set in code.
        Strength = Config.Bind("1. Общее", "Сила эффекта", 1f,
            new ConfigDescription("Множитель цветокоррекции: 0 — как в оригинале, 1 — полный стиль.", new AcceptableValueRange<float>(0f, 1.5f)));

        NativeResolution = Config.Bind("2. Чёткость", "Родное разрешение", true,
            "Рендерить игру в разрешении вашего экрана (вместо уменьшенного). " +
            "Самая заметная прибавка к чёткости, нагружает видеокарту, а не процессор. " +
            "Заодно убирает растяжение картинки на ультрашироком мониторе.");
        FillScreen = Config.Bind("2. Чёткость", "Заполнить экран", true,
            "Игра показывает картинку строго 16:9, на ультрашироком мониторе (21:9) по бокам остаются чёрные полосы. " +
            "Включено — картинка занимает весь экран, интерфейс остаётся по центру. Работает вместе с «Родным разрешением».");
        RenderScale = Config.Bind("2. Чёткость", "Масштаб рендера", 1f,
            new ConfigDescription("1 = ровно разрешение экрана. Больше 1 — сглаживание за счёт суперсэмплинга (тяжело), меньше 1 — легче для видеокарты.", new AcceptableValueRange<float>(0.5f, 2f)));
        AntiAliasing = Config.Bind("2. Чёткость", "Сглаживание", AaMode.Smaa,
            "Game — как в игре, Off — выключено, Fxaa — быстрое, Smaa — аккуратное (рекомендуется).");
        Msaa = Config.Bind("2. Чёткость", "MSAA", MsaaMode.Off,
            "Сглаживание краёв геометрии на видеокарте. Можно включать вместе со SMAA, X4 — хороший баланс для RTX 3070. Game — как в игре.");
        Anisotropic = Config.Bind("2. Чёткость", "Анизотропная фильтрация 16x", true,
            "Текстуры под острым углом (пол, стены вдаль) остаются чёткими. Нагружает видеокарту совсем слабо.");
        AmbientOcclusion = Config.Bind("2. Чёткость", "Затенение углов (AO)", true,
            "Добавляет объём: тёмные стыки, углы, пространство под предметами. Если появились артефакты — выключите.");
        AoStrength = Config.Bind("2. Чёткость", "Сила затенения", 1f,
            new ConfigDescription("Множитель к силе затенения из стиля.", new AcceptableValueRange<float>(0f, 2f)));

        Saturation = Config.Bind("3. Поправки к стилю", "Насыщенность", 0f,
            new ConfigDescription("Прибавка к насыщенности стиля. Минус — приглушённее, плюс — ярче.", new AcceptableValueRange<float>(-100f, 100f)));
        Contrast = Config.Bind("3. Поправки к стилю", "Контраст", 0f,
            new ConfigDescription("Прибавка к контрасту стиля.", new AcceptableValueRange<float>(-100f, 100f)));
        Temperature = Config.Bind("3. Поправки к стилю", "Температура", 0f,
            new ConfigDescription("Плюс — теплее (жёлто-оранжевый), минус — холоднее.", new AcceptableValueRange<float>(-100f, 100f)));
        Tint = Config.Bind("3. Поправки к стилю", "Оттенок", 0f,
            new ConfigDescription("Сдвиг между зелёным (минус) и пурпурным (плюс).", new AcceptableValueRange<float>(-100f, 100f)));
        BloomMultiplier = Config.Bind("3. Поправки к стилю", "Свечение (bloom)", 1f,
            new ConfigDescription("Дополнительный множитель к свечению стиля.", new AcceptableValueRange<float>(0f, 4f)));
        VignetteBoost = Config.Bind("3. Поправки к стилю", "Виньетка", 0f,
            new ConfigDescription("Прибавка к затемнению по краям кадра.", new AcceptableValueRange<float>(-0.5f, 0.5f)));
        GrainMultiplier = Config.Bind("3. Поправки к стилю", "Зерно", 1f,
            new ConfigDescription("Дополнительный множитель к плёночному зерну.", new AcceptableValueRange<float>(0f, 3f)));

        // Runs for every setting change, including each slider step and each hotkey toggle. Apply
        // always re-runs. RefreshResolution runs only for the four entries listed, so colour
        // tweaks don't trigger it.
        Config.SettingChanged += (_, e) =>
        {
            var changed = e.ChangedSetting;
            Look.Apply();
            if (changed == Enabled || changed == NativeResolution || changed == RenderScale || changed == FillScreen)
                Look.RefreshResolution();
        };
    }

    private void Update()
    {
        if (ToggleKey.Value.IsDown())
        {
            // Writing Enabled raises SettingChanged, so Apply and RefreshResolution run through
            // the handler in BindConfig rather than here.
            Enabled.Value = !Enabled.Value;
            ShowToast(Enabled.Value ? $"Look: ВКЛ ({Style.Value})" : "Look: ВЫКЛ");
        }

        if (PanelKey.Value.IsDown())
            TunePanel.Toggle();
        // Called every frame, whether or not the panel key was pressed; Tick returns early itself
        // when the panel is closed.
        TunePanel.Tick();

        // Смена разрешения: пересоздать RenderTexture под новый размер / масштаб.
        screenCheckTimer -= Time.unscaledDeltaTime;
        if (screenCheckTimer <= 0f)
        {
            screenCheckTimer = 1f;
            // The new size is stored before refreshing, so each resize triggers one refresh, not
            // one per second.
            if (Screen.width != lastScreenW || Screen.height != lastScreenH)
            {
                lastScreenW = Screen.width;
                lastScreenH = Screen.height;
                Look.RefreshResolution();
            }
        }
    }

    /// <summary>
    /// The toast stays up for 2 unscaled seconds. A second toggle within that time replaces the
    /// text and restarts the timer.
    /// </summary>
    private void ShowToast(string text)
    {
        toast = text;
        toastUntil = Time.unscaledTime + 2f;
    }

    /// <summary>
    /// Unity can call OnGUI several times per frame, once per GUI event. The panel is drawn first,
    /// so the toast paints over it.
    /// </summary>
    private void OnGUI()
    {
        TunePanel.Draw();

        // toastUntil starts at 0, so nothing shows until ShowToast runs. That also guarantees
        // toast is non-null below.
        if (Time.unscaledTime >= toastUntil) return;

        if (toastStyle == null)
        {
            toastStyle = new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold };
            toastStyle.normal.textColor = new Color(1f, 0.8f, 0.5f);
        }
        // Fixed screen coordinates, unaffected by the scaling the panel applies to GUI.matrix.
        GUI.Label(new Rect(24f, 24f, 600f, 40f), toast!, toastStyle);
    }
}
