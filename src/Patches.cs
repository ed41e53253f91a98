/*
 * Harmony postfixes run Look.OnSetup after PostProcessing.Setup and Look.ApplyResolution after
 * GraphicsManager.UpdateRenderSize, logging any exception instead of letting it reach the game's
 * method.
 */
using HarmonyLib;

namespace RepoPrototypeLook
{
    internal static class Patches
    {
        // После Setup пост-обработки сцены мод пересчитывает значения под её профиль,
        // после UpdateRenderSize заново применяет разрешение.

        [HarmonyPatch(typeof(PostProcessing), "Setup")]
        [HarmonyPostfix]
        private static void SetupPostfix(PostProcessing __instance)
        {
            try { Look.OnSetup(__instance); }
            catch (System.Exception ex) { Plugin.Log.LogError("Setup: " + ex); }
        }

        [HarmonyPatch(typeof(GraphicsManager), "UpdateRenderSize")]
        [HarmonyPostfix]
        private static void RenderSizePostfix()
        {
            try { Look.ApplyResolution(); }
            catch (System.Exception ex) { Plugin.Log.LogError("UpdateRenderSize: " + ex); }
        }
    }
}
