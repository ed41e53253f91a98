using UnityEngine;

namespace RepoPrototypeLook;

/// <summary>
/// Colour grade of one style. Strength and the user offsets are applied on top of these values.
/// </summary>
internal struct Grade
{
    public float Saturation;          // -100..100 (как в Color Grading)
    public float Contrast;            // -100..100
    public float Temperature;         // -100..100
    public float Tint;                // -100..100
    public float BloomMultiplier;
    public float VignetteBoost;       // добавка к интенсивности
    public float GrainMultiplier;
    public Vector3 ShadowColor;       // линейный RGB оттенка теней
    public Vector3 HighlightColor;    // линейный RGB оттенка светов
    public float ShadowBlend;         // 0..1, насколько сильно красить тени/света
    public float AoIntensity;
}

// «Прыжок в GTA 5»: тёплый насыщенный денёк, бирюзовые тени, сочные цвета, контраст.
// Ползунки «Сила эффекта» и «Насыщенность/Контраст/Температура» позволяют остудить при желании.
public enum LookStyle { Gta5, Prototype }

internal static class Presets
{
    /// <summary>
    /// Any unrecognised style falls back to Gta5.
    /// </summary>
    internal static Grade Get(LookStyle style) => style switch
    {
        LookStyle.Prototype => Prototype,
        _ => Gta5,
    };

    /// <summary>
    /// Offsets from the Gta5 look: warm, saturated, strongly contrasted, with a turquoise shadow
    /// tint at blend 0.6.
    /// </summary>
    private static readonly Grade Gta5 = new()
    {
        Saturation = 18f, Contrast = 26f, Temperature = 14f, Tint = 5f,
        BloomMultiplier = 0.85f, VignetteBoost = 0.03f, GrainMultiplier = 0.5f,
        ShadowColor = new Vector3(0.0f, 0.030f, 0.045f),    // бирюзовые тени
        HighlightColor = new Vector3(1.0f, 0.93f, 0.80f),   // тёплые света
        ShadowBlend = 0.6f, AoIntensity = 0.8f,
    };

    /// <summary>
    /// Desaturated with heavier bloom, vignette and grain; a black shadow tint at full blend.
    /// </summary>
    private static readonly Grade Prototype = new()
    {
        Saturation = -22f, Contrast = 14f, Temperature = 10f, Tint = 0f,
        BloomMultiplier = 1.25f, VignetteBoost = 0.08f, GrainMultiplier = 1.0f,
        ShadowColor = new Vector3(0f, 0f, 0f),
        HighlightColor = new Vector3(1f, 0.95f, 0.85f),
        ShadowBlend = 1f, AoIntensity = 0.7f,
    };
}
