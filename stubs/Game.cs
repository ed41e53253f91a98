// Stand-in for the game's own classes that the plugin patches and calls (global namespace, as in
// the game): plain holders of the values the host sets, with the game's calls kept minimal.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessing : MonoBehaviour
{
    public PostProcessVolume volume = null!;
    public ColorGrading? colorGrading;
    public Bloom? bloom;
    public Vignette? vignette;
    public Grain? grain;
    public float grainIntensityDefault, bloomIntensity, vignetteIntensity;
    public float colorGradingSaturation, colorGradingContrast;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup()
    {
        var profile = volume.profile;
        profile.TryGetSettings(out colorGrading);
        profile.TryGetSettings(out bloom);
        profile.TryGetSettings(out vignette);
        profile.TryGetSettings(out grain);
    }
}

public class GraphicsManager : MonoBehaviour
{
    public static GraphicsManager? instance;

    private void Awake() => instance = this;

    // The game's own render size: its Large preset.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRenderSize()
    {
        var render = RenderTextureMain.instance!;
        render.textureWidthOriginal = render.textureWidthLarge;
        render.textureHeightOriginal = render.textureHeightLarge;
        render.ResetResolution();
    }
}

public class RenderTextureMain : MonoBehaviour
{
    public static RenderTextureMain? instance;
    public RenderTexture renderTexture = null!;
    public int textureWidthOriginal, textureHeightOriginal;
    public int textureWidthLarge, textureHeightLarge, textureWidthMedium, textureHeightMedium;
    public int textureWidthSmall, textureHeightSmall;
    public float sizeResetTimer;

    private void Awake() => instance = this;

    public void ResetResolution()
    {
        renderTexture.Release();
        renderTexture.width = textureWidthOriginal;
        renderTexture.height = textureHeightOriginal;
    }
}

public static class SemiFunc
{
    public static bool runIsLevel, movementDisabled;
    public static float cursorUnlockedUntil;

    public static bool RunIsLevel() => runIsLevel;

    public static void CursorUnlock(float _time) => cursorUnlockedUntil = Time.unscaledTime + _time;

    public static void InputDisableMovement() => movementDisabled = true;
}
