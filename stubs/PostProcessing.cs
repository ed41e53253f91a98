// Stand-in for Unity's post-processing stack v2 (UnityEngine.Rendering.PostProcessing): effect
// settings and layers hold their values; no image is processed.
namespace UnityEngine.Rendering.PostProcessing;

public class ParameterOverride<T>
{
    public T value = default!;

    /// <summary>
    /// Only sets the value here; the post-processing stack's Override also sets overrideState to
    /// true.
    /// </summary>
    public void Override(T x) => value = x;
}

public class PostProcessEffectSettings
{
    public bool active = true;
    public ParameterOverride<bool> enabled = new() { value = true };
}

public enum GradingMode { LowDefinitionRange, HighDefinitionRange, External }

public enum Tonemapper { None, Neutral, ACES, Custom }

public sealed class ColorGrading : PostProcessEffectSettings
{
    public ParameterOverride<GradingMode> gradingMode = new();
    public ParameterOverride<Tonemapper> tonemapper = new();
    public ParameterOverride<float> saturation = new(), contrast = new(), temperature = new(), tint = new();
    public ParameterOverride<Vector4> lift = new(), gain = new();
}

public sealed class Bloom : PostProcessEffectSettings
{
    public ParameterOverride<float> intensity = new();
}

public sealed class Vignette : PostProcessEffectSettings
{
    public ParameterOverride<float> intensity = new();
}

public sealed class Grain : PostProcessEffectSettings
{
    public ParameterOverride<float> intensity = new();
}

public enum AmbientOcclusionMode { ScalableAmbientObscurance, MultiScaleVolumetricObscurance }

public enum AmbientOcclusionQuality { Lowest, Low, Medium, High, Ultra }

public sealed class AmbientOcclusion : PostProcessEffectSettings
{
    public ParameterOverride<AmbientOcclusionMode> mode = new();
    public ParameterOverride<float> intensity = new(), radius = new();
    public ParameterOverride<AmbientOcclusionQuality> quality = new();
    public ParameterOverride<Color> color = new();
}

public sealed class PostProcessProfile
{
    public readonly List<PostProcessEffectSettings> settings = new();

    public bool TryGetSettings<T>(out T outSettings) where T : PostProcessEffectSettings?
    {
        outSettings = settings.OfType<T>().FirstOrDefault()!;
        return outSettings != null;
    }

    public T AddSettings<T>() where T : PostProcessEffectSettings, new()
    {
        var effect = new T();
        settings.Add(effect);
        return effect;
    }
}

public sealed class PostProcessVolume : MonoBehaviour
{
    public PostProcessProfile profile = new();
}

public sealed class SubpixelMorphologicalAntialiasing
{
    public enum Quality { Low, Medium, High }

    public Quality quality;
}

public sealed class PostProcessLayer : MonoBehaviour
{
    public enum Antialiasing
    {
        None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing,
    }

    public Antialiasing antialiasingMode;
    public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new();
}
