// Hand-on to Lib.Harmony: HarmonyX's Harmony.UnpatchSelf(), which Lib.Harmony does not have.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
