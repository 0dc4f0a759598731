/*
 * Checks that a PlantEasily ghost grid aimed at x=0.5 over the planter keeps to the soil. Its nine
 * cells past x=1 sit on the terrain at y=0 and are Invalid. The cell over the turnip is NoSpace.
 * The rest are Healthy at the soil height of 0.45 and keep the Meadows biome with no tolerance
 * flags.
 */
using Advize_PlantEasily;
using OdinArchitect.Example;
using UnityEngine;
using Xunit;

namespace OdinArchitect.Tests
{
    public class PlantEasilyTests : WorldTest
    {
        [Fact]
        public void GridOnPlanterKeepsToSoil()
        {
            // A plant in the soil under one cell: only that cell lacks space.
            World.Plant("Turnip", new Vector3(-0.1f, 0.45f, 0.6f), Heightmap.Biome.Meadows);
            Player player = World.Player(World.Plant("ghost", Vector3.zero, Heightmap.Biome.Meadows, ghost: true));
            World.Camera(new Vector3(0.5f, 5f, 0f), Vector3.down);
            Time.frameCount++;
            player.UpdatePlacementGhost();

            Assert.Equal(9, GhostGrid.Ghosts.Count);
            for (int i = 0; i < 9; i++)
            {
                Vector3 at = GhostGrid.Ghosts[i].transform.position;
                Assert.Equal(at.x > 1f ? 0f : 0.45f, at.y, 3);
                Assert.Equal(at.x > 1f ? Status.Invalid : at.x < 0f && at.z > 0.5f ? Status.NoSpace : Status.Healthy,
                    GhostGrid.GhostPlacementStatus[i]);
                Plant ghost = GhostGrid.Ghosts[i].GetComponent<Plant>();
                Assert.Equal(Heightmap.Biome.Meadows, ghost.m_biome);
                Assert.False(ghost.m_tolerateCold || ghost.m_tolerateHeat);
            }
        }
    }
}
