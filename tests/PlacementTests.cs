/*
 * Checks the player's placement ray against the planter. A hit on the planter becomes a ground hit
 * on its soil, with an upward normal, no piece and the tile as heightmap. The stock hit is kept
 * when the soil is moved, renamed or off the terrain. The tests also check that the soil counts as
 * cultivated and that a plant ghost over the soil is valid despite its biome.
 */
using System.Linq;
using OdinArchitect.Example;
using UnityEngine;
using Xunit;

namespace OdinArchitect.Tests
{
    public class PlacementTests : WorldTest
    {
        private readonly Player _player =
            World.Player(World.Plant("ghost", Vector3.zero, Heightmap.Biome.Meadows, ghost: true));

        /// <summary>A new frame, with the camera looking straight down at x, 0.</summary>
        private static void Aim(float x)
        {
            World.Camera(new Vector3(x, 5f, 0f), Vector3.down);
            Time.frameCount++;
        }

        [Fact]
        public void AimAtPlanterLandsOnSoilAsGround()
        {
            // Level with the soil at the frame's side, whose stock normal points sideways.
            World.Camera(new Vector3(-3f, 0.4f, 0f), new Vector3(1f, 0f, 0f));
            Assert.True(_player.PieceRayTest(out Vector3 point, out Vector3 normal, out Piece piece, out Heightmap heightmap));
            // The ray from x=-3 meets the soil's side at x=-0.9, and the normal is reported as
            // straight up.
            Assert.Equal(-0.9f, point.x, 3);
            Assert.Equal(1f, normal.y);
            Assert.Null(piece);
            Assert.Same(Tile, heightmap);
        }

        [Fact]
        public void PlanterHitIsKeptWhenSoilIsFarMissingOrOffTheTerrain()
        {
            void AssertStockHit(float x)
            {
                Aim(x);
                _player.PieceRayTest(out Vector3 point, out _, out Piece piece, out Heightmap heightmap);
                // The stock hit is the planter's top at y=0.5, kept as a piece hit with no
                // heightmap.
                Assert.Equal(0.5f, point.y, 3);
                Assert.NotNull(piece);
                Assert.Null(heightmap);
            }

            // The soil 2 m aside: the re-aim would be 1.1 m from the hit.
            BoxCollider soil = Planter.GetComponentsInChildren<BoxCollider>().Single(c => c.name == "oa_soil");
            soil.center += new Vector3(2f, 0f, 0f);
            AssertStockHit(0f);
            // Renamed away from oa_soil, the box is no longer found as soil.
            soil.name = "lid";
            AssertStockHit(0f);
            // A planter at x=100 lies off the 32 m tile, so there is no terrain under it.
            World.Planter(new Vector3(100f, 0f, 0f));
            AssertStockHit(100f);
        }

        [Fact]
        public void SoilCountsAsCultivatedGround()
        {
            var beside = new Vector3(3f, 0f, 0f);
            Assert.True(Tile.IsCultivated(Soil));
            Assert.False(Tile.IsCultivated(beside));
            // Cultivating x=3 shows that cultivation beside the soil still works as before.
            Tile.Cultivate(beside, 1f);
            Assert.True(Tile.IsCultivated(beside));
        }

        [Fact]
        public void PlantGhostOverSoilIsNotRefusedForItsBiome()
        {
            Aim(0.5f);
            _player.UpdatePlacementGhost();
            Assert.Equal(Player.PlacementStatus.Valid, _player.m_placementStatus);
            Assert.False(_player.m_placementGhost.GetComponent<Piece>().m_invalidPlacementHighlight);

            // In the next frame, on cultivated ground beside the planter, the biome counts again.
            Tile.Cultivate(new Vector3(3f, 0f, 0f), 1f);
            Aim(3f);
            _player.UpdatePlacementGhost();
            Assert.Equal(Player.PlacementStatus.WrongBiome, _player.m_placementStatus);

            // With IgnoreBiome off, the soil also gives WrongBiome, so this switch alone lets the
            // Meadows ghost stand on the Mountain tile.
            PlanterConfig.IgnoreBiome.Value = false;
            try
            {
                Aim(0.5f);
                _player.UpdatePlacementGhost();
                Assert.Equal(Player.PlacementStatus.WrongBiome, _player.m_placementStatus);
            }
            finally
            {
                PlanterConfig.IgnoreBiome.Value = true;
            }
        }
    }
}
