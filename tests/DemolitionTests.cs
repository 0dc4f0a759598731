/*
 * Checks that destroying a planter removes the plants in its soil only when the planter's view is
 * the owner. A plant off the soil survives. Seeds drop for each removed plant unless ReturnSeeds
 * is switched off.
 */
using OdinArchitect.Example;
using UnityEngine;
using Xunit;

namespace OdinArchitect.Tests
{
    public class DemolitionTests : WorldTest
    {
        [Fact]
        public void DemolishingPlanterRemovesItsPlantsOnTheOwnerOnly()
        {
            Plant plant = World.Plant("Turnip", Soil, Heightmap.Biome.Meadows);
            Plant beside = World.Plant("Carrot", new Vector3(3f, 0f, 0f), Heightmap.Biome.Meadows);
            plant.GetComponent<ZNetView>().m_isOwner = false;
            var planterView = Planter.GetComponent<ZNetView>();

            // With the planter not owned, Destroy must leave the turnip, even though the turnip's
            // own view is not the owner either.
            planterView.m_isOwner = false;
            Planter.GetComponent<WearNTear>().Destroy();
            Assert.True(plant != null);

            planterView.m_isOwner = true;
            Planter.GetComponent<WearNTear>().Destroy();
            Assert.True(plant == null);
            Assert.True(beside != null);
            Assert.NotNull(GameObject.Find("Turnip seeds"));
            Assert.Null(GameObject.Find("Carrot seeds"));

            Plant onion = World.Plant("Onion", new Vector3(5f, 0.45f, 0f), Heightmap.Biome.Meadows);
            Piece planter = World.Planter(new Vector3(5f, 0f, 0f));
            // ReturnSeeds is put back in finally so later tests see the default value.
            PlanterConfig.ReturnSeeds.Value = false;
            try
            {
                planter.GetComponent<WearNTear>().Destroy();
            }
            finally
            {
                PlanterConfig.ReturnSeeds.Value = true;
            }
            Assert.True(onion == null);
            Assert.Null(GameObject.Find("Onion seeds"));
        }
    }
}
