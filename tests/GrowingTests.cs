/*
 * Checks how plants in the planter's soil at the origin differ from plants beside it at x=3, for
 * roof, biome, weather and grow space. It also checks that static objects fall onto the soil and
 * that clutter gets ground info. Each test switches one PlanterConfig entry inside try and
 * restores it in finally, because the setting outlives the test's world.
 */
using System;
using System.IO;
using OdinArchitect.Example;
using UnityEngine;
using Xunit;

namespace OdinArchitect.Tests
{
    public class GrowingTests : WorldTest
    {
        private static readonly Vector3 Beside = new Vector3(3f, 0f, 0f);

        [Fact]
        public void RoofCountsOnlyOffSoil()
        {
            World.Box("roof", new Vector3(0f, 3f, 0f), new Vector3(8f, 0.2f, 8f), "piece");
            // With IgnoreRoof on, the same 8 m roof over both plants counts only for the carrot
            // beside the soil.
            PlanterConfig.IgnoreRoof.Value = true;
            try
            {
                Assert.False(World.Plant("Turnip", Soil, Heightmap.Biome.Meadows).HaveRoof());
                Assert.True(World.Plant("Carrot", Beside, Heightmap.Biome.Meadows).HaveRoof());
            }
            finally
            {
                PlanterConfig.IgnoreRoof.Value = false;
            }
        }

        [Fact]
        public void PlantInSoilIgnoresBiomeAndWeatherAndKeepsItsFields()
        {
            Plant plant = World.Plant("Turnip", Soil, Heightmap.Biome.Meadows);
            plant.UpdateHealth();
            // The tile is Mountain, yet a Meadows plant in the soil is Healthy, and its biome and
            // tolerance fields stay as they were given.
            Assert.Equal(Plant.Status.Healthy, plant.m_status);
            Assert.Equal(Heightmap.Biome.Meadows, plant.m_biome);
            Assert.False(plant.m_tolerateCold || plant.m_tolerateHeat);

            // Once weather counts again, the same plant turns TooCold, so the IgnoreWeather switch
            // is what spared it.
            PlanterConfig.IgnoreWeather.Value = false;
            try
            {
                plant.UpdateHealth();
                Assert.Equal(Plant.Status.TooCold, plant.m_status);
            }
            finally
            {
                PlanterConfig.IgnoreWeather.Value = true;
            }
        }

        [Fact]
        public void GrowSpaceInSoilIgnoresPlanterAndPiecesButNotPlants()
        {
            Plant plant = World.Plant("Turnip", new Vector3(0.8f, 0.45f, 0f), Heightmap.Biome.Meadows);
            World.Box("post", new Vector3(1.15f, 1f, 0f), new Vector3(0.2f, 2f, 0.2f), "piece");
            // Colliders are gathered before the checks, so the test can show that HaveGrowSpace
            // leaves every one of them enabled.
            Collider[] colliders = UnityEngine.Object.FindObjectsOfType<Collider>();
            Assert.True(plant.HaveGrowSpace());
            Assert.All(colliders, c => Assert.True(c.enabled));

            // A tall piece blocks when nearby pieces count; the failure is logged once, naming it.
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            PlanterConfig.IgnoreNearbyPieces.Value = false;
            try
            {
                Assert.False(plant.HaveGrowSpace());
                Assert.False(plant.HaveGrowSpace());
            }
            finally
            {
                Console.SetOut(console);
                PlanterConfig.IgnoreNearbyPieces.Value = true;
            }
            Assert.Single(log.ToString().Split('\n'), line => line.Contains("has no grow space"));
            Assert.Contains("post (layer piece", log.ToString());
            Assert.All(colliders, c => Assert.True(c.enabled));

            // An onion about 0.22 m away in the same soil still blocks, because only the planter
            // and pieces are ignored.
            World.Plant("Onion", new Vector3(0.6f, 0.45f, 0.1f), Heightmap.Biome.Meadows);
            Assert.False(plant.HaveGrowSpace());
        }

        [Fact]
        public void ObjectOnSoilStaysAndBesideFalls()
        {
            StaticPhysics onSoil = new GameObject("stone").AddComponent<StaticPhysics>();
            StaticPhysics inAir = new GameObject("stone").AddComponent<StaticPhysics>();
            onSoil.transform.position = Soil;
            inAir.transform.position = Beside + new Vector3(0f, 2f, 0f);
            onSoil.Fall();
            inAir.Fall();
            // The stone on the soil rests at the soil height of 0.45, while the one 2 m above x=3
            // drops to the terrain at 0.
            Assert.Equal(0.45f, onSoil.transform.position.y, 3);
            Assert.Equal(0f, inAir.transform.position.y, 3);
        }

        [Fact]
        public void GroundInfoOffEveryTileIsNoGroundInfo()
        {
            ClutterSystem clutter = new GameObject("clutter").AddComponent<ClutterSystem>();
            // The point 100, 100 lies off the 32 m tile and gives no ground info, while x=3 lies
            // on the tile and gives some.
            Assert.False(clutter.GetGroundInfo(new Vector3(100f, 0f, 100f), out _, out _, out _, out _));
            Assert.True(clutter.GetGroundInfo(Beside, out _, out _, out _, out _));
        }
    }
}
