/*
 * Startup of the planter plugin. Awake first copies each planter and PlantEasily option into a
 * PlanterConfig member, where the patches read them, and only then installs the patches. Because
 * of that order, every option is set before any patched method can run. One Harmony instance,
 * named by the GUID, carries both this assembly's patches and the PlantEasily ones.
 */
using BepInEx;
using HarmonyLib;

namespace OdinArchitect
{
    /// <summary>
    /// Binds the config entries, applies every [HarmonyPatch] class of this assembly, then tries the PlantEasily
    /// compatibility patches. PlantEasily, when installed, is loaded first.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("advize.PlantEasily", BepInDependency.DependencyFlags.SoftDependency)]
    public class OdinArchitectPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also names the Harmony instance and, through BaseUnityPlugin, the config file
        /// BepInEx/config/com.odinarchitect.planters.cfg.
        /// </summary>
        public const string PluginGUID = "com.odinarchitect.planters";
        public const string PluginName = "OdinArchitect";
        public const string PluginVersion = "1.0.0";

        private void Awake()
        {
            // Each key is the PlanterConfig member's own name through nameof, so renaming a member
            // renames its key. A value saved under the old key is then no longer read, and the
            // default applies.
            PlanterConfig.RemovePlants = Config.Bind("Planters", nameof(PlanterConfig.RemovePlants), true,
                "Demolishing a planter also destroys the plants growing in its soil.");
            PlanterConfig.ReturnSeeds = Config.Bind("Planters", nameof(PlanterConfig.ReturnSeeds), true,
                "Plants destroyed with their planter drop their resources first.");
            PlanterConfig.IgnoreNearbyPieces = Config.Bind("Planters", nameof(PlanterConfig.IgnoreNearbyPieces), true,
                "Lift the \"too close\" rule for pieces near plants in planter soil; other plants still count.");
            PlanterConfig.IgnoreRoof = Config.Bind("Planters", nameof(PlanterConfig.IgnoreRoof), true,
                "Lift the roof rule for plants in planter soil.");
            PlanterConfig.IgnoreWeather = Config.Bind("Planters", nameof(PlanterConfig.IgnoreWeather), true,
                "Lift the temperature rules over planter soil.");
            PlanterConfig.IgnoreBiome = Config.Bind("Planters", nameof(PlanterConfig.IgnoreBiome), true,
                "Lift the biome rules over planter soil.");
            PlanterConfig.PlantEasilyCompat = Config.Bind("PlantEasily", nameof(PlanterConfig.PlantEasilyCompat), true,
                "If PlantEasily is installed, re-check its statuses over planter soil the same way.");
            PlanterConfig.PlantEasilyOnlyOnSoil = Config.Bind("PlantEasily", nameof(PlanterConfig.PlantEasilyOnlyOnSoil), true,
                "If PlantEasily is installed, keep its grid on the planter soil.");

            // TryPatch gets this same instance, so its patches share the GUID as their Harmony ID.
            var harmony = new Harmony(PluginGUID);
            harmony.PatchAll(typeof(OdinArchitectPlugin).Assembly);
            PlantEasilyCompat.TryPatch(harmony);
        }
    }
}
