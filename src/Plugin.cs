using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace ArmorSlots
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInProcess("valheim.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.armorslots.valheim";
        public const string ModName = "Armor Slots";
        public const string ModVersion = "0.1.1";

        internal static ManualLogSource Log;

        private Harmony _harmony;
        private float _reconcileTimer;

        private void Awake()
        {
            Log = Logger;
            ModConfig.Bind(Config);

            // Turning the feature off reverts to the plain vanilla inventory.
            ModConfig.Enabled.SettingChanged += delegate { ArmorRow.ReconcileLocal(); };
            ModConfig.IncludeUtility.SettingChanged += delegate { ArmorRow.ReconcileLocal(); };
            ModConfig.IncludeTrinket.SettingChanged += delegate { ArmorRow.ReconcileLocal(); };

            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo($"{ModName} {ModVersion} loaded (client-side only).");
        }

        private void Update()
        {
            _reconcileTimer -= UnityEngine.Time.unscaledDeltaTime;
            if (_reconcileTimer > 0f) return;

            _reconcileTimer = 1f;
            ArmorRow.ReconcileLocal();
        }

        private void OnDestroy()
        {
            // Put the player's items back where they came from so the
            // mod can be uninstalled cleanly (or reloaded) without
            // leaving gear stranded out of sight.
            ArmorRow.ReleaseAll(Player.m_localPlayer);
            EquipmentPanel.Destroy();
            _harmony?.UnpatchSelf();
        }
    }
}
