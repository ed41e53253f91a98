/*
 * Applies a colour-grading preset, image-quality settings and a render size on top of the values
 * the scene's post-processing profile already has. OnSetup reads native base values from a
 * PostProcessing instance into static fields. Apply then adds preset and config offsets scaled by
 * Strength, and records what it wrote so that a later Setup on the same instance does not mistake
 * those corrections for native values. Apply also sets ambient occlusion, layer antialiasing,
 * anisotropic filtering and render-texture MSAA. ApplyResolution resizes the render texture from
 * the screen size, and ApplyDisplayFit stretches the game image over the root canvas. All state is
 * static, and grading is skipped until OnSetup has captured a profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace RepoPrototypeLook
{
    internal static class Look
    {
        /// <summary>
        /// The instance last accepted by OnSetup; comparing the next one against it decides whether
        /// bases are re-read fresh.
        /// </summary>
        private static PostProcessing pp;
        /// <summary>
        /// Set once bases exist; until then Apply only runs the quality part.
        /// </summary>
        private static bool hasBase;
        /// <summary>
        /// Diagnostics are logged on the first accepted Setup only, for the life of the process.
        /// </summary>
        private static bool diagnosticsLogged;

        // Родные значения профиля. Они перечитываются при каждом Setup, но на той же сцене старое
        // значение сохраняется, если текущее совпадает с выставленным модом: иначе мод принял бы
        // собственную коррекцию за родное значение.
        private static float satBase, contrastBase, tintBase;
        private static float grainBase;
        private static Vector4 liftBase, gainBase;
        /// <summary>
        /// Values last written by Apply; Persist compares fresh reads against these.
        /// </summary>
        private static float satApplied, contrastApplied, tintApplied, grainApplied;
        private static Vector4 liftApplied, gainApplied;

        /// <summary>
        /// Temperature, bloom and vignette follow the same base/applied pairing.
        /// </summary>
        private static float tempBase, tempApplied;
        private static float bloomIntBase, vigIntBase, bloomIntApplied, vigIntApplied;

        /// <summary>
        /// On a new instance the current value is the base. On the same instance, a value still
        /// equal to what Apply wrote keeps the old base. Example: base saturation 0, Apply wrote
        /// 15, Setup reads 15 again, so the base stays 0 and the next Apply gives 15 rather than
        /// 30. If the game set 5 instead, 5 becomes the new base.
        /// </summary>
        private static float Persist(bool fresh, float current, float oldBase, float applied)
        {
            if (!fresh && Mathf.Approximately(current, applied)) return oldBase;
            return current;
        }

        private static Vector4 Persist(bool fresh, Vector4 current, Vector4 oldBase, Vector4 applied)
        {
            // Tolerance is a squared distance of 1e-8, so component differences of about 1e-4
            // still count as equal.
            if (!fresh && (current - applied).sqrMagnitude <= 1e-8f) return oldBase;
            return current;
        }

        internal static void OnSetup(PostProcessing instance)
        {
            var grading = instance.colorGrading;
            var bloom = instance.bloom;
            var vignette = instance.vignette;
            var grain = instance.grain;
            // If any of the four settings is missing, nothing is captured or applied, and pp keeps
            // pointing at the previous instance.
            if (grading == null || bloom == null || vignette == null || grain == null)
                return;

            // Also true on the first call, when pp is still null.
            bool fresh = pp != instance;
            pp = instance;

            satBase = Persist(fresh, grading.saturation.value, satBase, satApplied);
            contrastBase = Persist(fresh, grading.contrast.value, contrastBase, contrastApplied);
            tintBase = Persist(fresh, grading.tint.value, tintBase, tintApplied);
            // Grain, bloom and vignette bases come from the instance's own fields, the same fields
            // Apply writes back to.
            grainBase = Persist(fresh, instance.grainIntensityDefault, grainBase, grainApplied);

            liftBase = Persist(fresh, grading.lift.value, liftBase, liftApplied);
            gainBase = Persist(fresh, grading.gain.value, gainBase, gainApplied);
            tempBase = Persist(fresh, grading.temperature.value, tempBase, tempApplied);

            bloomIntBase = Persist(fresh, instance.bloomIntensity, bloomIntBase, bloomIntApplied);
            vigIntBase = Persist(fresh, instance.vignetteIntensity, vigIntBase, vigIntApplied);
            hasBase = true;

            // Runs after capture and before Apply, so the log shows native bases and the layers'
            // antialiasing before the mod changes it.
            if (!diagnosticsLogged)
            {
                diagnosticsLogged = true;
                LogDiagnostics();
            }

            // Grading first, then render size; ApplyResolution also refits the display image.
            Apply();
            ApplyResolution();
        }

        internal static void Apply()
        {
            // Runs before the profile check, so anisotropic filtering and MSAA are set even when
            // no profile has been captured yet.
            ApplyQuality();

            if (pp == null || !hasBase) return;

            var g = Presets.Get(Plugin.Style.Value);
            // With the mod disabled Strength is 0: additive terms vanish, lerps return their bases
            // and multipliers become 1, so native values are written back.
            float strength = Plugin.Enabled.Value ? Plugin.Strength.Value : 0f;
            var grading = pp.colorGrading;

            // Стиль пресета и ручные поправки прибавляются к родным базовым значениям с силой Strength.
            satApplied = satBase + (g.Saturation + Plugin.Saturation.Value) * strength;
            pp.colorGradingSaturation = satApplied;
            grading.saturation.Override(satApplied);

            // Example: base 10, preset 20, config 5, strength 0.5 gives 10 + 25 × 0.5 = 22.5.
            contrastApplied = contrastBase + (g.Contrast + Plugin.Contrast.Value) * strength;
            pp.colorGradingContrast = contrastApplied;
            grading.contrast.Override(contrastApplied);

            tintApplied = tintBase + (g.Tint + Plugin.Tint.Value) * strength;
            grading.tint.Override(tintApplied);

            tempApplied = tempBase + (g.Temperature + Plugin.Temperature.Value) * strength;
            grading.temperature.Override(tempApplied);

            // Тени и свет смещаются от родных значений к цветам пресета.
            liftApplied = Vector4.Lerp(liftBase,
                new Vector4(g.ShadowColor.x, g.ShadowColor.y, g.ShadowColor.z, liftBase.w),
                strength * g.ShadowBlend);
            // Lift moves toward the shadow colour by strength × ShadowBlend, keeping the base w.
            // With strength 0.5 and ShadowBlend 0.4 it moves 20% of the way.
            grading.lift.Override(liftApplied);

            // Gain moves toward the highlight colour by strength alone, again keeping the base w.
            gainApplied = Vector4.Lerp(gainBase,
                new Vector4(g.HighlightColor.x, g.HighlightColor.y, g.HighlightColor.z, gainBase.w), strength);
            grading.gain.Override(gainApplied);

            // The multiplier lerps from 1 to the preset × config product. Preset 1.5, config 2 and
            // strength 0.5 give lerp(1, 3, 0.5) = 2, doubling the native intensity.
            float bloomMul = Mathf.Lerp(1f, g.BloomMultiplier * Plugin.BloomMultiplier.Value, strength);
            bloomIntApplied = bloomIntBase * bloomMul;
            pp.bloomIntensity = bloomIntApplied;
            pp.bloom.intensity.Override(bloomIntApplied);

            // The additive vignette result is clamped to 0..1 and written to the instance field
            // only.
            vigIntApplied = Mathf.Clamp01(vigIntBase + (g.VignetteBoost + Plugin.VignetteBoost.Value) * strength);
            pp.vignetteIntensity = vigIntApplied;

            // Grain uses the same multiplicative scheme as bloom.
            float grainMul = Mathf.Lerp(1f, g.GrainMultiplier * Plugin.GrainMultiplier.Value, strength);
            grainApplied = grainBase * grainMul;
            pp.grainIntensityDefault = grainApplied;
            pp.grain.intensity.Override(grainApplied);

            ApplyAmbientOcclusion(g);
            ApplyAntiAliasing();
        }

        /// <summary>
        /// AO is added to the profile only when wanted and absent, and once added it stays there.
        /// Its parameters are fixed except intensity, which is the preset AoIntensity times the
        /// AoStrength config value.
        /// </summary>
        private static void ApplyAmbientOcclusion(Grade g)
        {
            var profile = pp.volume.profile;
            bool want = Plugin.Enabled.Value && Plugin.AmbientOcclusion.Value;

            if (!profile.TryGetSettings(out AmbientOcclusion ao))
            {
                if (!want) return; // своего AO в профиле нет — добавляем только по запросу
                ao = profile.AddSettings<AmbientOcclusion>();
                Plugin.Log.LogInfo("Затенение (AO) добавлено в профиль пост-обработки");
            }

            // Enabled is overridden in both cases; when AO is not wanted the other parameters are
            // left as they are.
            ao.enabled.Override(want);
            if (!want) return;

            ao.mode.Override(AmbientOcclusionMode.ScalableAmbientObscurance);
            ao.intensity.Override(g.AoIntensity * Plugin.AoStrength.Value);
            ao.radius.Override(0.4f);
            ao.quality.Override(AmbientOcclusionQuality.Medium);
            ao.color.Override(Color.black);
        }

        /// <summary>
        /// First antialiasing mode seen for each layer, keyed by instance ID; entries are never
        /// removed.
        /// </summary>
        private static readonly Dictionary<int, PostProcessLayer.Antialiasing> originalAa =
            new Dictionary<int, PostProcessLayer.Antialiasing>();

        /// <summary>
        /// Scans every layer on each call, so new layers get recorded too. A disabled mod maps to
        /// Off (None); only the default case restores the recorded mode.
        /// </summary>
        private static void ApplyAntiAliasing()
        {
            AaMode mode = Plugin.Enabled.Value ? Plugin.AntiAliasing.Value : AaMode.Off;

            foreach (var layer in UnityEngine.Object.FindObjectsOfType<PostProcessLayer>())
            {
                var id = layer.GetInstanceID();
                if (!originalAa.ContainsKey(id)) originalAa[id] = layer.antialiasingMode;

                switch (mode)
                {
                    case AaMode.Off:
                        layer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                        break;
                    case AaMode.Fxaa:
                        layer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
                        break;
                    case AaMode.Smaa:
                        layer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                        // SMAA quality is forced to High, and switching to another mode does not
                        // revert it.
                        layer.subpixelMorphologicalAntialiasing.quality =
                            SubpixelMorphologicalAntialiasing.Quality.High;
                        break;
                    default:
                        layer.antialiasingMode = originalAa[id]; // «Игра» — не вмешиваться
                        break;
                }
            }
        }

        /// <summary>
        /// Anisotropic mode captured on the first ApplyQuality call.
        /// </summary>
        private static AnisotropicFiltering originalAniso;
        private static bool qualityCaptured;
        /// <summary>
        /// -1 means the render texture's sample count has not been captured yet.
        /// </summary>
        private static int originalRtSamples = -1;

        private static void ApplyQuality()
        {
            if (!qualityCaptured)
            {
                qualityCaptured = true;
                originalAniso = QualitySettings.anisotropicFiltering;
            }

            if (Plugin.Enabled.Value && Plugin.Anisotropic.Value)
            {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
                // A limit pair of 16, 16 forces level 16 on every texture. The else branch's -1
                // removes the forced minimum and keeps 16 as the maximum.
                Texture.SetGlobalAnisotropicFilteringLimits(16, 16);
            }
            else
            {
                QualitySettings.anisotropicFiltering = originalAniso;
                Texture.SetGlobalAnisotropicFilteringLimits(-1, 16);
            }

            ApplyRenderTextureMsaa();
        }

        // MSAA рендер-текстуры игры; исходное число сэмплов запоминается при первом вызове.
        private static void ApplyRenderTextureMsaa()
        {
            // Without a render texture nothing is captured, and a later call tries again.
            var render = RenderTextureMain.instance;
            if (render == null || render.renderTexture == null) return;
            if (originalRtSamples < 0) originalRtSamples = render.renderTexture.antiAliasing;

            // With the mod disabled, or with a value outside the four cases, the captured original
            // count is used.
            int samples = originalRtSamples;
            if (Plugin.Enabled.Value)
            {
                switch (Plugin.Msaa.Value)
                {
                    case MsaaMode.Off: samples = 1; break;
                    case MsaaMode.X2: samples = 2; break;
                    case MsaaMode.X4: samples = 4; break;
                    case MsaaMode.X8: samples = 8; break;
                }
            }

            // Returns early when the count already matches, so the texture is not released on
            // every call.
            if (render.renderTexture.antiAliasing == samples) return;
            // The texture is released before its sample count changes, and ResetResolution then
            // rebuilds it at the current size.
            render.renderTexture.Release();
            render.renderTexture.antiAliasing = samples;
            render.ResetResolution();
            Plugin.Log.LogInfo("MSAA текстуры рендера: " + samples + "x");
        }

        // ---------------------------------------------------------------
        //  Разрешение
        // ---------------------------------------------------------------

        // Рендер — в разрешении экрана с множителем RenderScale; при смене размера текстура
        // рендера пересоздаётся через ResetResolution.
        internal static void ApplyResolution()
        {
            // Example: a 1920x1080 screen at scale 1.5 gives 2880x1620. At 800x600 with scale 0.5
            // the result clamps to 640x360. When the option is off, the current sizes are left as
            // they are.
            var render = RenderTextureMain.instance;
            if (render == null) return;

            if (Plugin.Enabled.Value && Plugin.NativeResolution.Value)
            {
                float scale = Plugin.RenderScale.Value;
                int w = Mathf.Clamp(Mathf.RoundToInt(Screen.width * scale), 640, 7680);
                int h = Mathf.Clamp(Mathf.RoundToInt(Screen.height * scale), 360, 4320);
                // ResetResolution is called and logged only on an actual change.
                if (render.textureWidthOriginal != w || render.textureHeightOriginal != h)
                {
                    render.textureWidthOriginal = w;
                    render.textureHeightOriginal = h;
                    render.ResetResolution();
                    Plugin.Log.LogInfo("Размер рендера: " + w + "x" + h + " (экран " +
                        Screen.width + "x" + Screen.height + ", масштаб " + scale + ")");
                }
            }

            ApplyDisplayFit();
        }

        /// <summary>
        /// Layout of the tracked RawImage as first seen; restored when filling is off.
        /// </summary>
        private static RectTransform displayRect;
        private static Vector2 dispAnchorMin, dispAnchorMax, dispPivot, dispSizeDelta, dispAnchoredPosition;

        // Растягивает изображение игры на весь корневой холст; исходная раскладка RawImage
        // запоминается и возвращается, когда заполнение выключено.
        internal static void ApplyDisplayFit()
        {
            var render = RenderTextureMain.instance;
            if (render == null) return;

            var raw = render.GetComponent<RawImage>();
            // The warning repeats on each call while no RawImage has been tracked. Clearing
            // displayRect makes the next RawImage found count as new, so its layout is captured.
            if (raw == null)
            {
                if (displayRect == null)
                    Plugin.Log.LogWarning("[диагностика] RawImage на RenderTextureMain не найден: " +
                        "заполнение экрана недоступно");
                displayRect = null;
                return;
            }

            var rect = raw.rectTransform;
            var canvas = raw.canvas != null ? raw.canvas.rootCanvas : null;
            var canvasRect = canvas != null ? canvas.transform as RectTransform : null;
            if (canvasRect == null) return;

            // A different RawImage, for example after a scene change, gets its own layout captured
            // and logged.
            if (displayRect != rect)
            {
                displayRect = rect;
                dispAnchorMin = rect.anchorMin;
                dispAnchorMax = rect.anchorMax;
                dispPivot = rect.pivot;
                dispSizeDelta = rect.sizeDelta;
                dispAnchoredPosition = rect.anchoredPosition;
                LogDisplay(raw, rect, canvas, canvasRect);
            }

            bool fill = Plugin.Enabled.Value && Plugin.NativeResolution.Value && Plugin.FillScreen.Value;
            if (!fill)
            {
                rect.anchorMin = dispAnchorMin;
                rect.anchorMax = dispAnchorMax;
                rect.pivot = dispPivot;
                rect.sizeDelta = dispSizeDelta;
                rect.anchoredPosition = dispAnchoredPosition;
                return;
            }

            // While sizeResetTimer is positive the fill is skipped for this call.
            if (render.sizeResetTimer > 0f) return;

            // Unity returns corners as bottom-left, top-left, top-right, bottom-right: 0 and 2 are
            // a diagonal, 0–3 is the width and 0–1 the height. The static corners buffer is reused
            // on each call.
            canvasRect.GetWorldCorners(corners);
            Vector3 center = (corners[0] + corners[2]) * 0.5f;
            float width = Vector3.Distance(corners[0], corners[3]);
            float height = Vector3.Distance(corners[0], corners[1]);

            var s = rect.lossyScale;
            // sizeDelta is in local units, so the world size is divided by the lossy scale. A
            // canvas 1920 world units wide at scale 2 gives 960. A zero scale would divide by
            // zero.
            if (s.x <= 0f || s.y <= 0f) return;

            // With centred anchors sizeDelta equals the rect's size, and the centred pivot makes
            // position the image centre.
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(width / s.x, height / s.y);
            rect.position = center;
        }

        // Снимок раскладки изображения игры в лог — при каждой смене RawImage.
        private static void LogDisplay(RawImage raw, RectTransform rect, Canvas canvas, RectTransform canvasRect)
        {
            var log = Plugin.Log;

            var path = new List<string>();
            // Walks from the image up to the root, then reverses, so the path reads root first.
            for (var t = rect.transform; t != null; t = t.parent) path.Add(t.name);
            path.Reverse();
            log.LogInfo("[диагностика] изображение игры: " + string.Join(" / ", path));

            log.LogInfo(string.Format(
                "[диагностика] RawImage: якоря {0}..{1}, pivot {2}, размер {3}, " +
                "sizeDelta {4}, позиция {5}, масштаб {6}",
                rect.anchorMin, rect.anchorMax, rect.pivot, rect.rect.size,
                rect.sizeDelta, rect.anchoredPosition, rect.localScale));

            log.LogInfo(string.Format("[диагностика] холст «{0}»: {1}, размер {2}, scaleFactor {3}",
                canvas.name, canvas.renderMode, canvasRect.rect.size, canvas.scaleFactor));

            var scaler = canvas.GetComponent<CanvasScaler>();
            if (scaler != null)
                log.LogInfo(string.Format("[диагностика] CanvasScaler: {0}, опорное {1}, match {2}",
                    scaler.uiScaleMode, scaler.referenceResolution, scaler.matchWidthOrHeight));

            var cam = Camera.main;
            if (cam != null)
                log.LogInfo(string.Format("[диагностика] Camera.main: aspect {0:0.###}, fov {1}, цель {2}",
                    cam.aspect, cam.fieldOfView,
                    cam.targetTexture != null ? cam.targetTexture.width + "x" + cam.targetTexture.height : "экран"));
        }

        /// <summary>
        /// The postfix on UpdateRenderSize runs ApplyResolution after the game recomputes its size.
        /// </summary>
        internal static void RefreshResolution()
        {
            if (GraphicsManager.instance != null && RenderTextureMain.instance != null)
                GraphicsManager.instance.UpdateRenderSize();
        }

        // ---------------------------------------------------------------
        //  Диагностика
        // ---------------------------------------------------------------

        private static readonly Vector3[] corners = new Vector3[4];

        /// <summary>
        /// Only called from OnSetup after pp is set, so the profile and the captured bases are
        /// available.
        /// </summary>
        private static void LogDiagnostics()
        {
            var log = Plugin.Log;

            log.LogInfo(string.Format("[диагностика] экран {0}x{1}, окно {2}",
                Screen.width, Screen.height, Screen.fullScreenMode));

            var render = RenderTextureMain.instance;
            if (render != null && render.renderTexture != null)
                log.LogInfo("[диагностика] текстура рендера: Large " +
                    render.textureWidthLarge + "x" + render.textureHeightLarge +
                    ", Medium " + render.textureWidthMedium + "x" + render.textureHeightMedium +
                    ", Small " + render.textureWidthSmall + "x" + render.textureHeightSmall +
                    ", сейчас " + render.renderTexture.width + "x" + render.renderTexture.height +
                    ", MSAA " + render.renderTexture.antiAliasing);

            // Inactive effects are marked with a suffix.
            var names = pp.volume.profile.settings.Select(s => s.GetType().Name + (s.active ? "" : "(выкл)"));
            log.LogInfo("[диагностика] эффекты профиля: " + string.Join(", ", names));

            var grading = pp.colorGrading;
            log.LogInfo("[диагностика] ColorGrading: режим " + grading.gradingMode.value +
                ", тонмаппинг " + grading.tonemapper.value +
                ", насыщенность " + satBase + ", контраст " + contrastBase +
                ", температура " + tempBase + ", оттенок " + tintBase);
            log.LogInfo("[диагностика] lift " + liftBase + ", gain " + gainBase +
                ", bloom " + bloomIntBase + ", виньетка " + vigIntBase + ", зерно " + grainBase);

            log.LogInfo("[диагностика] анизотропная фильтрация: " + QualitySettings.anisotropicFiltering +
                ", VSync " + QualitySettings.vSyncCount + ", FPS-лимит " + Application.targetFrameRate);

            foreach (var layer in UnityEngine.Object.FindObjectsOfType<PostProcessLayer>())
                log.LogInfo("[диагностика] PostProcessLayer на «" + layer.name + "»: сглаживание " +
                    layer.antialiasingMode);
        }
    }
}
