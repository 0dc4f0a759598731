using System;
using System.Linq;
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
            Place(player, new Vector3(3f, 5f, 0f), "beside the planter");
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
