using System;
using System.Linq;
using Advize_PlantEasily;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace OdinArchitect.Example
{
    /// <summary>
    /// Plays the host's part: builds a small world, starts the stand-in BepInEx loader on the stand-in and plugin
    /// assemblies, then plays the game's calls that the plugin patches.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            World.Tile(Vector3.zero, 32f, Heightmap.Biome.Mountain);
            Piece planter = World.Planter(Vector3.zero);
            World.Camera(new Vector3(0.5f, 5f, 0f), Vector3.down);

            Chainloader.Start(typeof(Player).Assembly, typeof(OdinArchitectPlugin).Assembly);
            Console.WriteLine("Patched: " + string.Join(", ", Harmony.GetAllPatchedMethods()
                .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n)));

            // Placement: a Meadows seed ghost aimed at the planter on the Mountain tile, then at bare ground beside it.
            Player player = World.Player(World.Plant("Turnip ghost", Vector3.zero, Heightmap.Biome.Meadows, ghost: true));
            Place(player, new Vector3(0.5f, 5f, 0f), "at the planter");
            for (int i = 0; i < GhostGrid.Ghosts.Count; i++)
                Console.WriteLine($"  PlantEasily grid ghost {i}: at {GhostGrid.Ghosts[i].transform.position}, {GhostGrid.GhostPlacementStatus[i]}");
            Place(player, new Vector3(3f, 5f, 0f), "beside the planter");

            // Growing: Meadows plants under a roof over the planter, in its soil and on bare ground beside it.
            World.Box("roof", new Vector3(0f, 3f, 0f), new Vector3(4f, 0.2f, 4f), "piece");
            Plant turnip = World.Plant("Turnip", new Vector3(-0.3f, 0.45f, 0f), Heightmap.Biome.Meadows);
            Plant carrot = World.Plant("Carrot", new Vector3(3f, 0f, 1f), Heightmap.Biome.Meadows);
            Grow(turnip);
            Grow(carrot);
            Plant onion = World.Plant("Onion", new Vector3(-0.1f, 0.45f, 0.1f), Heightmap.Biome.Meadows);
            Grow(onion);

            foreach (Vector3 from in new[] { new Vector3(-0.5f, 0.45f, 0.5f), new Vector3(3f, 2f, 2f) })
            {
                StaticPhysics stone = new GameObject("Stone").AddComponent<StaticPhysics>();
                stone.transform.position = from;
                stone.Fall();
                Console.WriteLine($"Stone let fall at {from}: now at {stone.transform.position}");
            }
            bool groundInfo = new GameObject("clutter").AddComponent<ClutterSystem>()
                .GetGroundInfo(new Vector3(100f, 0f, 100f), out _, out _, out _, out _);
            Console.WriteLine($"Ground info off every tile: {groundInfo}");

            // Demolition by the planter's owner; the Onion belongs to another client.
            onion.GetComponent<ZNetView>().m_isOwner = false;
            planter.GetComponent<WearNTear>().Destroy();
            foreach (Plant plant in new[] { turnip, onion, carrot })
                Console.WriteLine($"After demolition, {plant.name}: {(plant != null ? "standing" : "gone")}");
            Console.WriteLine("On the ground: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<GameObject>()
                .Where(g => g.name.EndsWith(" seeds")).Select(g => $"{g.name} at {g.transform.position}")));
        }

        private static void Grow(Plant plant)
        {
            plant.UpdateHealth();
            Console.WriteLine($"{plant.name} at {plant.transform.position}: {plant.m_status}");
        }

        /// <summary>One frame of placement with the camera looking straight down from above.</summary>
        private static void Place(Player player, Vector3 camera, string where)
        {
            World.Camera(camera, Vector3.down);
            Time.frameCount++;
            Time.unscaledTime++;
            player.UpdatePlacementGhost();
            Console.WriteLine($"Ghost aimed {where}: at {player.m_placementGhost.transform.position}, {player.m_placementStatus}");
        }
    }
}
