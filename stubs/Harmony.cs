// Stand-in for HarmonyX's PatchAll(Type) overload, which Lib.Harmony lacks: it patches the
// [HarmonyPatch] methods of that one class through the real Lib.Harmony.
namespace HarmonyLib;

public static class HarmonyPatchAllExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
