using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace OdinArchitect
{
    /// <summary>
    /// Holds the config entries; the plugin's Awake binds them.
    /// </summary>
    internal static class PlanterConfig
    {
        // Placement gates. An entry that is not set counts as on.
        //   * nearby - the "too close to other plants" rule
        //   * roof   - the roof rule for plants in planter soil
        //   * weather / biome - biome and temperature rules over planter soil
        // The PlantEasily entries are the cross-mod half: if PlantEasily is
        // installed, its grid can be kept on the planter soil, and its statuses
        // re-checked the same way.
        internal static ConfigEntry<bool> RemovePlants;
        internal static ConfigEntry<bool> ReturnSeeds;
        internal static ConfigEntry<bool> IgnoreNearbyPieces;
        internal static ConfigEntry<bool> IgnoreRoof;
        internal static ConfigEntry<bool> IgnoreWeather;
        internal static ConfigEntry<bool> IgnoreBiome;
        internal static ConfigEntry<bool> PlantEasilyCompat;
        internal static ConfigEntry<bool> PlantEasilyOnlyOnSoil;

        /// <summary>
        /// A missing entry counts as on, so a gate that was never bound keeps its planter rule
        /// active.
        /// </summary>
        internal static bool On(ConfigEntry<bool> entry) => entry == null || entry.Value;
    }

}
