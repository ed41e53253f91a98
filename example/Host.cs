// The host's part, played as BepInEx and the game play it: loads the plugin, builds levels and
// runs frames with the keys, presses and slider moves it is given.
using System.Globalization;
using RepoPrototypeLook;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace Example;

/// <summary>
/// All state is static and shared with the UnityEngine classes it drives: Start must run before any
/// step, since Frame sends to Manager, and Show only reports a level after Scene has built one.
/// </summary>
public static class Host
{
    /// <summary>
    /// Program prints this after a step that Run rejects; the step names and argument forms match
    /// the cases in Run.
    /// </summary>
    public const string Usage = "Шаги: screen:WxH, scene, scene:nograin, run, menu, key:NAME, click:TEXT, " +
        "slide:LABEL=VALUE, wait:SECONDS, show";

    /// <summary>
    /// Frame sends Update and OnGUI only to this object's components, so the plugin is the only
    /// code that runs each frame.
    /// </summary>
    public static GameObject Manager = null!;
    /// <summary>
    /// Post, Render and Image are replaced by each Scene call, and Show reads them.
    /// </summary>
    public static PostProcessing Post = null!;
    public static RenderTextureMain Render = null!;
    public static RawImage Image = null!;
    /// <summary>
    /// Null until the first Scene; Resize and Show check it to tell whether a level exists.
    /// </summary>
    public static RectTransform? Canvas;
    /// <summary>
    /// What OnGUI drew in the previous frame, kept so that Frame prints only output that changed.
    /// </summary>
    public static List<string> Drawn = new();
    /// <summary>
    /// Every object made through Make, so the next Scene can remove the whole previous level.
    /// </summary>
    private static readonly List<GameObject> level = new();

    public static void Start()
    {
        // GraphicsManager is created before the plugin, so GraphicsManager.instance is already set
        // when the plugin's Awake runs inside AddComponent.
        Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        new GameObject("GraphicsManager").AddComponent<GraphicsManager>();
        Manager = new GameObject("BepInEx_Manager");
        Manager.AddComponent<Plugin>();
    }

    // False for a step it doesn't know.
    public static bool Run(string step)
    {
        // Splits at the first colon: "slide:A=B" gives ("slide", "A=B"), and a step without a
        // colon gets an empty argument.
        var (name, arg) = step.IndexOf(':') is >= 0 and var i ? (step[..i], step[(i + 1)..]) : (step, "");
        switch (name)
        {
            // Each case checks its argument in its when clause, so a malformed argument falls
            // through to default and counts as an unknown step; "screen:1280x" splits into two
            // parts, but the empty height fails to parse.
            case "screen" when arg.Split('x') is [var w, var h] && int.TryParse(w, out var width) && int.TryParse(h, out var height):
                Resize(width, height);
                break;
            // "scene" builds the level with Grain in the profile, "scene:nograin" without it.
            case "scene" when arg is "" or "nograin":
                Scene(arg == "");
                break;
            // The flag set here is what SemiFunc.RunIsLevel returns, which Modal.InRun uses to
            // decide whether mod windows may open.
            case "run" or "menu" when arg == "":
                SemiFunc.runIsLevel = name == "run";
                break;
            // The name must match a KeyCode member, for example key:F5 or key:Escape; the key
            // counts as pressed for that one frame only.
            case "key" when Enum.TryParse<KeyCode>(arg, out var key):
                Frame(key: key);
                break;
            // The text must equal the control's text; Frame resets the press on every call, so a
            // press that nothing matches lapses after that frame.
            case "click" when arg != "":
                Frame(press: arg);
                break;
            // LastIndexOf lets the label itself hold '=', and > 0 rejects an empty label:
            // "slide:Bloom=0.5" moves the slider drawn after the label "Bloom" to 0.5.
            case "slide" when arg.LastIndexOf('=') is > 0 and var eq && Number(arg[(eq + 1)..]) is { } value:
                Frame(slider: arg[..eq], value: value);
                break;
            // Frames advance time by 1/60 s each, so "wait:1" runs about 60 frames; zero or a
            // negative value runs none.
            case "wait" when Number(arg) is { } seconds:
                for (float end = Time.unscaledTime + seconds; Time.unscaledTime < end;) Frame();
                break;
            case "show" when arg == "":
                Console.WriteLine(Show());
                break;
            default:
                return false;
        }
        return true;
    }

    /// <summary>
    /// Invariant culture keeps "0.5" readable whatever the system locale; null makes the matching
    /// case in Run fail.
    /// </summary>
    private static float? Number(string text) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

    // As Unity does with an overlay canvas, the level's root canvas takes the screen's size.
    public static void Resize(int width, int height)
    {
        Screen.SetResolution(width, height, Screen.fullScreenMode);
        // Before the first Scene there is no canvas to size, but the screen size is still stored.
        if (Canvas == null) return;
        Canvas.sizeDelta = new Vector2(width, height);
        Canvas.position = new Vector3(width / 2f, height / 2f, 0f);
    }

    public static void Scene(bool grain = true)
    {
        // Destroy takes each object out of the list FindObjectsOfType searches, so Show never sees
        // the old level's layers.
        foreach (var obj in level) GameObject.Destroy(obj);
        level.Clear();

        var post = Make("Post Processing");
        var volume = post.AddComponent<PostProcessVolume>();
        var profile = volume.profile;
        var grading = profile.AddSettings<ColorGrading>();
        grading.lift.value = grading.gain.value = new Vector4(1f, 1f, 1f, 0f);
        profile.AddSettings<Bloom>().intensity.value = 1f;
        profile.AddSettings<Vignette>().intensity.value = 0.3f;
        if (grain) profile.AddSettings<Grain>().intensity.value = 0.3f;
        // The PostProcessing fields are set to the same intensities the profile got above.
        Post = post.AddComponent<PostProcessing>();
        Post.volume = volume;
        Post.bloomIntensity = 1f;
        Post.vignetteIntensity = Post.grainIntensityDefault = 0.3f;

        var canvas = Make("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        Canvas = (RectTransform)canvas.transform;
        // Sizes the new canvas to the current screen, as Resize does on later screen steps.
        Resize(Screen.width, Screen.height);

        var image = Make("RenderTexture");
        image.transform.parent = Canvas;
        image.transform.position = Canvas.position;
        Image = image.AddComponent<RawImage>();
        // A 16:9 image as tall as the screen: at 1920x1080 it is 1920x1080, at 1280x1024 about
        // 1820x1024, wider than the screen.
        Image.rectTransform.sizeDelta = new Vector2(Screen.height * 16f / 9f, Screen.height);
        // AddComponent runs Awake here, which sets RenderTextureMain.instance for UpdateRenderSize
        // at the end of Scene.
        Render = image.AddComponent<RenderTextureMain>();
        (Render.textureWidthLarge, Render.textureHeightLarge) = (1280, 720);
        (Render.textureWidthMedium, Render.textureHeightMedium) = (960, 540);
        (Render.textureWidthSmall, Render.textureHeightSmall) = (640, 360);
        Render.renderTexture = new RenderTexture(1280, 720, 24);

        var camera = Make("Main Camera");
        // The camera draws into the render texture that the RawImage shows.
        camera.AddComponent<Camera>().targetTexture = Render.renderTexture;
        camera.AddComponent<PostProcessLayer>().antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;

        // Setup must follow the profile's settings, or it finds none; UpdateRenderSize comes last
        // because it resizes Render's texture.
        Post.Setup();
        GraphicsManager.instance!.UpdateRenderSize();
    }

    /// <summary>
    /// Registers the object so that the next Scene destroys it.
    /// </summary>
    private static GameObject Make(string name)
    {
        var obj = new GameObject(name);
        level.Add(obj);
        return obj;
    }

    // One frame of 1/60 s: Update, then OnGUI; what OnGUI drew is printed when it changed.
    public static void Frame(KeyCode key = KeyCode.None, string? press = null, string? slider = null, float value = 0f)
    {
        // A fixed step, independent of real time, so runs repeat exactly.
        Time.unscaledDeltaTime = 1f / 60f;
        Time.unscaledTime += Time.unscaledDeltaTime;
        // The set holds only this frame's key, KeyCode.None when no key was given, so GetKeyDown
        // is true for one frame.
        Input.keysDown.Clear();
        Input.keysDown.Add(key);
        // Cleared each frame, so Show reports movement held only when something such as Modal.Hold
        // set it during the last frame.
        SemiFunc.movementDisabled = false;
        (GUI.press, GUI.slideLabel, GUI.slideValue) = (press, slider, value);
        GUI.shown.Clear();

        // Update comes before OnGUI, as in Unity's frame order.
        Manager.SendMessage("Update");
        Manager.SendMessage("OnGUI");

        if (!GUI.shown.SequenceEqual(Drawn))
            foreach (var line in GUI.shown) Console.WriteLine("  | " + line);
        // A copy, because GUI.shown is cleared at the start of the next frame.
        Drawn = GUI.shown.ToList();
    }

    public static string Show()
    {
        if (Canvas == null) return "Уровень не загружен";
        // Setup fills colorGrading from the profile, and Scene always adds ColorGrading to it.
        var g = Post.colorGrading!;
        // Scene adds no AmbientOcclusion, so anything reported here came from the plugin.
        var ao = Post.volume.profile.TryGetSettings(out AmbientOcclusion o)
            ? $"в профиле, включено {o.enabled.value}, сила {o.intensity.value}" : "нет";
        var layers = UnityEngine.Object.FindObjectsOfType<PostProcessLayer>()
            .Select(l => $"сглаживание «{l.name}»: {l.antialiasingMode}, SMAA {l.subpixelMorphologicalAntialiasing.quality}");
        var rt = Render.renderTexture;
        var r = Image.rectTransform;
        // The cursor shows as free while time is before the deadline CursorUnlock set: Modal.Hold
        // at time t gives t + 0.1, about six frames.
        return string.Join("\n",
            $"насыщенность {g.saturation.value}, контраст {g.contrast.value}, температура {g.temperature.value}, оттенок {g.tint.value}",
            $"lift {g.lift.value}, gain {g.gain.value}",
            $"bloom {Post.bloom?.intensity.value}, виньетка {Post.vignetteIntensity}, зерно {Post.grain?.intensity.value}",
            $"AO: {ao}",
            string.Join("\n", layers),
            $"анизотропная: {QualitySettings.anisotropicFiltering}, пределы {Texture.globalAnisotropicMin}..{Texture.globalAnisotropicMax}",
            $"рендер {rt.width}x{rt.height}, MSAA {rt.antiAliasing}",
            $"изображение: якоря {r.anchorMin}..{r.anchorMax}, pivot {r.pivot}, sizeDelta {r.sizeDelta}, позиция {r.position}",
            $"курсор {(Time.unscaledTime < SemiFunc.cursorUnlockedUntil ? "свободен" : "у игры")}, " +
            $"движение {(SemiFunc.movementDisabled ? "удержано" : "у игрока")}");
    }
}
