using System;
using System.IO;
using BepInEx.Bootstrap;
using OdinArchitect.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OdinArchitect.Tests
{
    /// <summary>
    /// Starts the loader once for all tests, as the example does, with a config file that switches IgnoreRoof off.
    /// Each test gets its own world, a Mountain tile with a planter at the origin, destroyed after it.
    /// </summary>
    public abstract class WorldTest : IDisposable
    {
        protected static readonly Vector3 Soil = new Vector3(0f, 0.45f, 0f);

        static WorldTest()
        {
            Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
            File.WriteAllText(Path.Combine("BepInEx", "config", OdinArchitectPlugin.PluginGUID + ".cfg"),
                "[Planters]\nIgnoreRoof = false\n");
            Chainloader.Start(typeof(Player).Assembly, typeof(OdinArchitectPlugin).Assembly);
        }

        protected readonly Heightmap Tile = World.Tile(Vector3.zero, 32f, Heightmap.Biome.Mountain);
        protected readonly Piece Planter = World.Planter(Vector3.zero);

        public void Dispose()
        {
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                if (go.name != "BepInEx_Manager") UnityEngine.Object.Destroy(go);
        }
    }
}
