// Stand-in for the PlantEasily mod, which can't be had here: a plugin that lays a 3 x 3 grid of plant ghosts around
// the player's plant ghost and gives each a status, with only the members that the plug-in's compatibility patches,
// the example and the tests use. Methods that the plug-in patches are kept from being inlined into the grid pass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Advize_PlantEasily
{
    public enum Status { Healthy, Invalid, NoSpace, WrongBiome, TooCold, TooHot }

    [BepInPlugin("advize.PlantEasily", "PlantEasily", "1.0.0")]
    public class PlantEasily : BaseUnityPlugin
    {
        private void Awake() => new Harmony("advize.PlantEasily").Patch(
            AccessTools.Method(typeof(Player), nameof(Player.UpdatePlacementGhost)),
            postfix: new HarmonyMethod(typeof(GhostGrid), nameof(GhostGrid.Lay)));
    }

    public static class PlacementState
    {
        public static Vector3 BasePosition;
    }

    public static class GhostGrid
    {
        /// <summary>One status a ghost, by index; the list is the same one for good.</summary>
        public static readonly List<Status> GhostPlacementStatus = new List<Status>();

        /// <summary>The grid's ghosts; index 0 is the player's own placement ghost.</summary>
        public static readonly List<GameObject> Ghosts = new List<GameObject>();

        /// <summary>A cell of the grid, on the terrain below it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetGhostPosition(int row, int column, float spacing) =>
            Heightmap.GroundBelow(PlacementState.BasePosition + new Vector3(column * spacing, 0f, row * spacing));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateGhostStatus(GameObject ghost, int index) =>
            ghost.GetComponent<Piece>().SetInvalidPlacementHeightlight(GhostPlacementStatus[index] != Status.Healthy);

        /// <summary>After the game has placed its ghost: lays the grid around a plant ghost, cells spaced by twice
        /// its grow radius, and gives each ghost its status.</summary>
        internal static void Lay(Player __instance)
        {
            foreach (GameObject extra in Ghosts.Skip(1)) UnityEngine.Object.Destroy(extra);
            Ghosts.Clear();
            GhostPlacementStatus.Clear();
            Plant plant = __instance.m_placementGhost.GetComponent<Plant>();
            if (plant == null) return;

            PlacementState.BasePosition = plant.transform.position;
            for (int index = 0; index < 9; index++)
            {
                // Index 0 is the middle cell; the others go round it.
                int cell = (index + 4) % 9;
                GameObject ghost = index == 0 ? plant.gameObject : Copy(plant);
                Vector3 position = index == 0 ? PlacementState.BasePosition
                    : GetGhostPosition(cell / 3 - 1, cell % 3 - 1, plant.m_growRadius * 2f);
                ghost.transform.position = position;
                Ghosts.Add(ghost);
                GhostPlacementStatus.Add(ModUtils.HasGrowSpace(ghost.GetComponent<Plant>(), position)
                    ? GhostStatus.EvaluateStatus(ghost) : Status.NoSpace);
                UpdateGhostStatus(ghost, index);
            }
        }

        private static GameObject Copy(Plant plant)
        {
            var ghost = new GameObject(plant.name);
            Plant copy = ghost.AddComponent<Plant>();
            copy.m_biome = plant.m_biome;
            copy.m_tolerateCold = plant.m_tolerateCold;
            copy.m_tolerateHeat = plant.m_tolerateHeat;
            copy.m_growRadius = plant.m_growRadius;
            ghost.AddComponent<Piece>();
            return ghost;
        }
    }

    public static class ModUtils
    {
        private static readonly Collider[] Near = new Collider[64];

        /// <summary>No collider within the plant's grow radius of the position.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasGrowSpace(Plant plant, Vector3 position) =>
            Physics.OverlapSphereNonAlloc(position, plant.m_growRadius, Near,
                LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid")) == 0;
    }

    public static class GhostStatus
    {
        /// <summary>WrongBiome, TooCold or TooHot by the plant's own rules, else Healthy.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Status EvaluateStatus(GameObject ghost) =>
            Enum.Parse<Status>(ghost.GetComponent<Plant>().ClimateStatus().ToString());
    }
}
