/*
 * Exercises a graphics plugin through a host harness that stands in for the game. The static
 * constructor writes a config file, then starts the host and loads two scenes while capturing
 * console output, and it records the saturation that loading produced. Each test's constructor
 * then puts every reachable config entry back to its default, closes the tuning panel, leaves run
 * mode, sets a 1920x1080 screen and loads a fresh scene. Tests change config values or drive input
 * with Host.Run, then read back the color grading, render texture, quality settings, layout and
 * drawn text.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using Example;
using RepoPrototypeLook;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using Antialiasing = UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing;

// The plugin keeps static state and is loaded once, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class JobsTests
{
    private const string ConfigPath = "BepInEx/config/renrelio.prototypelook.cfg";
    /// <summary>
    /// Console output from start-up and the two scenes, checked for the load message and for a
    /// single profile-effects line.
    /// </summary>
    private static readonly string LoadLog;
    /// <summary>
    /// Read before any instance constructor resets the entries, so it still holds the value graded
    /// from the file.
    /// </summary>
    private static readonly float LoadedSaturation;

    static JobsTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        // Written before Host.Start so the plugin binds to it: style Prototype with a saturation
        // offset of 10. The first test expects loading to expand this file to three sections and
        // 20 entries.
        File.WriteAllText(ConfigPath, "[1. Общее]\nСтиль = Prototype\n\n[3. Поправки к стилю]\nНасыщенность = 10\n");
        LoadLog = Logged(() =>
        {
            Host.Start();
            Host.Scene();
            // Across both scenes the profile-effects message is expected only once.
            Host.Scene();
        });
        LoadedSaturation = Grading.saturation.value;
    }

    // Each test starts from the default settings, the menu and a new level on a 1920x1080 screen.
    public JobsTests()
    {
        // Only fields found by this NonPublic static lookup are reset. Each one holding a
        // ConfigEntryBase gets its DefaultValue through BoxedValue, and other fields are skipped.
        foreach (var field in typeof(Plugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            if (field.GetValue(null) is ConfigEntryBase entry) entry.BoxedValue = entry.DefaultValue;
        TunePanel.Open = false;
        SemiFunc.runIsLevel = false;
        Host.Resize(1920, 1080);
        Host.Scene();
    }

    private static ColorGrading Grading => Host.Post.colorGrading!;
    private static RenderTexture Rt => Host.Render.renderTexture;
    /// <summary>
    /// Single throws on zero or several layers, so every use also checks that exactly one exists.
    /// </summary>
    private static PostProcessLayer Layer => UnityEngine.Object.FindObjectsOfType<PostProcessLayer>().Single();

    private static AmbientOcclusion? Ao =>
        Host.Post.volume.profile.TryGetSettings(out AmbientOcclusion ao) ? ao : null;

    private static string Logged(Action action)
    {
        var output = Console.Out;
        var log = new StringWriter();
        // Output is swapped only while the action runs, and finally restores it even when the
        // action throws. In that case the exception propagates and no log is returned.
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(output); }
        return log.ToString();
    }

    /// <summary>
    /// Rounds to three decimals so arrays of floats compare exactly, for example 0.41799998 becomes
    /// 0.418.
    /// </summary>
    private static float[] Rounded(params float[] values) => values.Select(v => MathF.Round(v, 3)).ToArray();

    // Gta5 at Strength 1 on the host's level: saturation, contrast, temperature and tint 0, lift and
    // gain (1,1,1,0), bloom 1, vignette and grain 0.3.
    private static void AssertGta5Grade()
    {
        var post = Host.Post;
        Assert.Equal([18f, 26f, 14f, 5f, 18f, 26f], Rounded(Grading.saturation.value, Grading.contrast.value,
            Grading.temperature.value, Grading.tint.value, post.colorGradingSaturation, post.colorGradingContrast));
        Assert.Equal([0.4f, 0.418f, 0.427f, 0f], Rounded(Grading.lift.value.x, Grading.lift.value.y, Grading.lift.value.z, Grading.lift.value.w));
        Assert.Equal([1f, 0.93f, 0.8f, 0f], Rounded(Grading.gain.value.x, Grading.gain.value.y, Grading.gain.value.z, Grading.gain.value.w));
        // The level's bloom of 1 and vignette and grain of 0.3 become 0.85, 0.33 and 0.15, both in
        // the stored fields and on the live grain setting.
        Assert.Equal([0.85f, 0.85f, 0.33f, 0.15f, 0.15f], Rounded(post.bloomIntensity, post.bloom!.intensity.value,
            post.vignetteIntensity, post.grainIntensityDefault, post.grain!.intensity.value));
    }

    [Fact]
    public void LoadBindsEverySettingToTheConfigFileAndTakesItsValues()
    {
        var file = File.ReadAllText(ConfigPath);
        var sections = Regex.Matches(file, @"^\[(.+)\]$", RegexOptions.Multiline).Select(m => m.Groups[1].Value);
        Assert.Equal(["1. Общее", "2. Чёткость", "3. Поправки к стилю"], sections);
        // Counts settings as a "## " description line directly followed by a "key = value" line
        // that contains no '#'.
        Assert.Equal(20, Regex.Matches(file, @"^## .+\n[^#\n]+ = \S+$", RegexOptions.Multiline).Count);
        Assert.Contains("RepoPrototypeLook 0.4.0 загружен", LoadLog);
        // Prototype's -22 plus the file's offset 10, graded after the patched Setup.
        Assert.Equal(-12f, LoadedSaturation, 3);
    }

    [Fact]
    public void SetupGradesTheLevelInTheStyleTimesStrengthPlusOffsets()
    {
        Assert.Single(Regex.Matches(LoadLog, "эффекты профиля"));
        AssertGta5Grade();
        Plugin.Saturation.Value = 10f;
        // The Gta5 saturation of 18 plus the offset 10 gives 28.
        Assert.Equal(28f, Grading.saturation.value, 3);
        Plugin.Strength.Value = 0f;
        // At Strength 0 the style contributes nothing, so the level's own values come back: 0, 0,
        // bloom 1 and vignette 0.3.
        Assert.Equal([0f, 0f, 1f, 0.3f], Rounded(Grading.saturation.value, Grading.temperature.value,
            Host.Post.bloomIntensity, Host.Post.vignetteIntensity));
        Assert.Equal(new Vector4(1f, 1f, 1f, 0f), Grading.lift.value);
    }

    [Fact]
    public void SecondSetupOfTheSameLevelKeepsTheRecordedValues()
    {
        // If a repeat Setup recorded the already graded values as the level's base, the grade
        // would stack and these checks would fail.
        Host.Post.Setup();
        AssertGta5Grade();
    }

    [Fact]
    public void LevelWithoutGrainIsLeftAloneWithNoError()
    {
        var log = Logged(() => Host.Scene(grain: false));
        Assert.DoesNotContain("Error", log);
        // Saturation 0 and bloom 1 are the level's own values, so no grade is applied to a level
        // without grain.
        Assert.Equal([0f, 1f], Rounded(Grading.saturation.value, Host.Post.bloomIntensity));
    }

    [Fact]
    public void AmbientOcclusionIsAddedAtTheStyleIntensityAndSwitchedOff()
    {
        Assert.True(Ao!.enabled.value);
        Assert.Equal(0.8f, Ao.intensity.value, 3);
        Plugin.AoStrength.Value = 2f;
        // Intensity follows AoStrength: 0.8 times 2 gives 1.6.
        Assert.Equal(1.6f, Ao.intensity.value, 3);
        Plugin.AmbientOcclusion.Value = false;
        Assert.False(Ao.enabled.value);
        Host.Scene();
        // With AO off, a new scene gets no AO settings added to its profile at all.
        Assert.Null(Ao);
    }

    [Fact]
    public void AntiAliasingIsSetOnTheLayerAndGivenBackForGame()
    {
        Assert.Equal(Antialiasing.SubpixelMorphologicalAntialiasing, Layer.antialiasingMode);
        Assert.Equal(SubpixelMorphologicalAntialiasing.Quality.High, Layer.subpixelMorphologicalAntialiasing.quality);
        Plugin.AntiAliasing.Value = AaMode.Off;
        Assert.Equal(Antialiasing.None, Layer.antialiasingMode);
        Plugin.AntiAliasing.Value = AaMode.Game;
        // Game hands the layer back to FXAA, the mode it reports when the plugin does not set one.
        Assert.Equal(Antialiasing.FastApproximateAntialiasing, Layer.antialiasingMode);
    }

    [Fact]
    public void AnisotropicFilteringIsForcedTo16AndGivenBack()
    {
        Assert.Equal((AnisotropicFiltering.ForceEnable, 16, 16),
            (QualitySettings.anisotropicFiltering, Texture.globalAnisotropicMin, Texture.globalAnisotropicMax));
        Plugin.Anisotropic.Value = false;
        // Turning it off restores Enable with a minimum of -1 and a maximum of 16.
        Assert.Equal((AnisotropicFiltering.Enable, -1, 16),
            (QualitySettings.anisotropicFiltering, Texture.globalAnisotropicMin, Texture.globalAnisotropicMax));
    }

    [Fact]
    public void MsaaSetsTheRenderTextureSamplesAndGivesBackTheGamesOwn()
    {
        Plugin.Msaa.Value = MsaaMode.X4;
        Assert.Equal(4, Rt.antiAliasing);
        Plugin.Msaa.Value = MsaaMode.Game;
        // Game gives back the texture's own single sample.
        Assert.Equal(1, Rt.antiAliasing);
    }

    [Fact]
    public void NativeResolutionFollowsTheScreenTimesScaleWithinItsClamp()
    {
        Assert.Equal((1920, 1080), (Rt.width, Rt.height));
        Plugin.RenderScale.Value = 1.5f;
        // 1920×1.5=2880 and 1080×1.5=1620.
        Assert.Equal((2880, 1620), (Rt.width, Rt.height));
        Host.Resize(5120, 2880);
        Plugin.RenderScale.Value = 2f;
        // 5120×2 would be 10240, so the width is capped at 7680x4320.
        Assert.Equal((7680, 4320), (Rt.width, Rt.height));
        Host.Resize(800, 600);
        Plugin.RenderScale.Value = 0.5f;
        // 800×0.5 gives only 400x300, so the result is raised to a floor of 640x360, which is 16:9
        // rather than the screen's 4:3.
        Assert.Equal((640, 360), (Rt.width, Rt.height));
        Plugin.NativeResolution.Value = false;
        // With native resolution off, the fixed 1280x720 is used.
        Assert.Equal((1280, 720), (Rt.width, Rt.height));
    }

    [Fact]
    public void FillScreenStretchesTheImageOverTheCanvasAndGivesBackItsLayout()
    {
        Host.Resize(2560, 1080);
        Host.Scene();
        var rect = Host.Image.rectTransform;
        // The image fills the whole 2560x1080 canvas and is centred at half its size.
        Assert.Equal((new Vector2(2560f, 1080f), new Vector3(1280f, 540f, 0f)), (rect.sizeDelta, rect.position));
        Plugin.FillScreen.Value = false;
        Assert.Equal(new Vector2(1920f, 1080f), rect.sizeDelta);
    }

    [Fact]
    public void ScreenSizeChangeIsPickedUpWithinASecond()
    {
        Host.Resize(2560, 1440);
        // Waiting past one second lets the periodic screen-size check run.
        Host.Run("wait:1.1");
        Assert.Equal((2560, 1440), (Rt.width, Rt.height));
    }

    [Fact]
    public void F8TurnsTheModOffAndOnWithAToast()
    {
        Plugin.Msaa.Value = MsaaMode.X4;
        Host.Resize(2560, 1080);
        Host.Scene();
        Host.Run("key:F8");
        Assert.Contains("Look: ВЫКЛ", Host.Drawn);
        Assert.Equal([0f, 0f, 1f], Rounded(Grading.saturation.value, Grading.temperature.value, Host.Post.bloomIntensity));
        // Off drops MSAA and the scaled size back to 1280x720 with 1 sample, and turns anisotropy,
        // AO, AA and fill-screen off too.
        Assert.Equal((1280, 720, 1), (Rt.width, Rt.height, Rt.antiAliasing));
        Assert.Equal(AnisotropicFiltering.Enable, QualitySettings.anisotropicFiltering);
        Assert.Equal(new Vector2(1920f, 1080f), Host.Image.rectTransform.sizeDelta);
        Assert.Equal((false, Antialiasing.None), (Ao!.enabled.value, Layer.antialiasingMode));

        Host.Run("key:F8");
        Assert.Contains("Look: ВКЛ (Gta5)", Host.Drawn);
        AssertGta5Grade();
        // The toast clears after about two seconds.
        Host.Run("wait:2.1");
        Assert.Empty(Host.Drawn);
    }

    [Fact]
    public void F9PanelOpensInARunAndSavesItsEdits()
    {
        const string title = "Графика · настройка";
        Host.Run("key:F9");
        // Outside a run F9 does not open the panel.
        Assert.DoesNotContain(title, Host.Drawn);

        Host.Run("run");
        Host.Run("key:F9");
        Assert.Contains(title, Host.Drawn);
        Assert.Contains("↖", Host.Drawn);
        // An open panel disables movement and keeps the cursor unlocked past the current time.
        Assert.True(SemiFunc.movementDisabled && Time.unscaledTime < SemiFunc.cursorUnlockedUntil);

        Host.Run("click:Prototype");
        Assert.Equal(-22f, Grading.saturation.value, 3);
        Host.Run("slide:Насыщенность (поправка)=20");
        // Prototype's -22 plus the new offset 20 gives -2, and the edit is saved to the file at
        // once.
        Assert.Equal(-2f, Grading.saturation.value, 3);
        Assert.Contains("Насыщенность = 20\n", File.ReadAllText(ConfigPath));
        Host.Run("click:Сбросить поправки к стилю");
        Assert.Equal(0f, Plugin.Saturation.Value);

        Host.Run("key:Escape");
        Assert.DoesNotContain(title, Host.Drawn);
        Assert.False(SemiFunc.movementDisabled);
        Host.Run("key:F9");
        Host.Run("click:Закрыть");
        // The close button takes effect after a short wait, so time is advanced before checking.
        Host.Run("wait:0.02");
        Assert.DoesNotContain(title, Host.Drawn);
        Host.Run("key:F9");
        // Two presses open and then close the panel again.
        Host.Run("key:F9");
        Assert.DoesNotContain(title, Host.Drawn);
    }
}
