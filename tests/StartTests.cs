/*
 * Checks that the loader started the plugin with all eight config entries bound and its patches
 * active, so the soil counts as cultivated. The IgnoreRoof=false setting written to the .cfg by
 * the base class makes a roof over a soil plant still count.
 */
using BepInEx.Bootstrap;
using OdinArchitect.Example;
using UnityEngine;
using Xunit;

namespace OdinArchitect.Tests
{
    public class StartTests : WorldTest
    {
        [Fact]
        public void LoaderStartsThePluginWithItsConfigAndPatches()
        {
            // The plugin is looked up by its GUID among the loaded plugins.
            Assert.IsType<OdinArchitectPlugin>(Chainloader.PluginInfos[OdinArchitectPlugin.PluginGUID].Instance);
            Assert.All(new[]
            {
                PlanterConfig.RemovePlants, PlanterConfig.ReturnSeeds, PlanterConfig.IgnoreNearbyPieces,
                PlanterConfig.IgnoreRoof, PlanterConfig.IgnoreWeather, PlanterConfig.IgnoreBiome,
                PlanterConfig.PlantEasilyCompat, PlanterConfig.PlantEasilyOnlyOnSoil
            }, Assert.NotNull);
            Assert.True(PlanterConfig.RemovePlants.Value);
            Assert.True(Tile.IsCultivated(Soil));

            // The .cfg switched IgnoreRoof off, so a roof over the soil still counts.
            Assert.False(PlanterConfig.IgnoreRoof.Value);
            Plant plant = World.Plant("Turnip", Soil, Heightmap.Biome.Meadows);
            World.Box("roof", new Vector3(0f, 3f, 0f), new Vector3(4f, 0.2f, 4f), "piece");
            Assert.True(plant.HaveRoof());
        }
    }
}
