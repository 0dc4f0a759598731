using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace OdinArchitect
{
    // ---- Stock ray test on planter soil ------------------------------------------
    //
    // When the placement ray hits a planter, the aim is moved onto the planter's
    // soil collider and reported as terrain (heightmap set, no piece, normal up),
    // so stock placement treats the soil like cultivated ground.
    [HarmonyPatch(typeof(Player), "PieceRayTest")]
    internal static class PlayerPieceRayTestPatch
    {
        // One line a second, not one line a frame.
        private static float _nextLog;

        private static void Debug(string text)
        {
            if (Time.unscaledTime < _nextLog) return;
            _nextLog = Time.unscaledTime + 1f;
            Jotunn.Logger.LogInfo("[OdinArchitect] ray test: " + text);
        }

        [HarmonyPostfix]
        private static void Postfix(bool __result, ref Vector3 point, ref Vector3 normal, ref Piece piece, ref Heightmap heightmap)
        {
            // Only a successful hit on a planter is re-aimed; hits on anything else, and misses,
            // keep the stock result.
            if (!__result || !PlanterSoil.IsPlanter(piece)) return;

            // A heightmap already set means stock code treats this hit as ground, so it is left as
            // is.
            if (heightmap != null)
            {
                Debug("hit planter but heightmap already set");
                return;
            }

            Collider soil = PlanterSoil.SoilOf(piece);
            if (soil == null)
            {
                Debug("hit " + piece.name + " but it has no enabled oa_soil collider");
                return;
            }

            // Prefer the camera ray's hit on the soil; fall back to the closest
            // point on the soil to the stock ray hit.
            Vector3 q;
            string how;
            Transform cam = GameCamera.instance.transform;
            // The 50m limit keeps the camera ray to the soil near the player; beyond it the
            // closest-point fallback is used.
            if (soil.Raycast(new Ray(cam.position, cam.forward), out RaycastHit camHit, 50f))
            {
                q = camHit.point;
                how = "camera ray hit soil";
            }
            else
            {
                q = soil.ClosestPoint(point);
                how = "closest point on soil";
            }

            float dist = (q - point).magnitude;
            // A re-aim more than 0.7m from the stock hit is dropped so the aim cannot jump to a
            // distant spot on a large planter.
            if (dist > 0.7f)
            {
                Debug(how + ", but " + dist.ToString("0.00") + "m from the ray hit " + point + "; ignored");
                return;
            }

            // Stock placement needs a Heightmap under the point; with none found the planter hit
            // is left unchanged.
            Heightmap hm = Heightmap.FindHeightmap(q);
            if (hm == null)
            {
                Debug(how + " at " + q + ", but no Heightmap contains that point");
                return;
            }

            // Recorded before the outputs change so that the biome patch, running later in the
            // same frame, can tell the aim was moved.
            PlanterSoil.LastAimFrame = Time.frameCount;
            point = q;
            heightmap = hm;
            // Clearing the piece and pointing the normal straight up is what makes stock code take
            // this as flat ground and not as a build on the planter.
            piece = null;
            normal = Vector3.up;

            Debug(how + ": soil layer " + LayerMask.LayerToName(soil.gameObject.layer) +
                  ", trigger " + soil.isTrigger + "; re-aimed to " + q + " (" +
                  dist.ToString("0.00") + "m); over soil now " + PlanterSoil.IsOverSoil(q) +
                  ", cultivated " + hm.IsCultivated(q));
        }
    }

    // ---- Wrong biome over planter soil ---------------------------------------------
    //
    // In a frame where the aim was moved onto planter soil, a plant ghost that
    // is only rejected for its biome is made valid again.
    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    internal static class PlayerPlacementBiomePatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance)
        {
            // Any frame but the re-aim frame is left to stock rules, so plants off the soil still
            // get the biome check.
            if (!PlanterConfig.On(PlanterConfig.IgnoreBiome) || Time.frameCount != PlanterSoil.LastAimFrame) return;

            Traverse player = Traverse.Create(__instance);
            GameObject ghost = player.Field("m_placementGhost").GetValue<GameObject>();
            if (ghost == null || ghost.GetComponent<Plant>() == null) return;

            Traverse status = player.Field("m_placementStatus");
            // Only a WrongBiome rejection is cleared; any other failure status still blocks
            // placement.
            if (status.GetValue<Player.PlacementStatus>() == Player.PlacementStatus.WrongBiome)
            {
                status.SetValue(Player.PlacementStatus.Valid);
                // The status field alone does not recolor the ghost, so the stock method is called
                // to show it as valid.
                player.Method("SetPlacementGhostValid", true).GetValue();
            }
        }
    }

    // ---- Roof check for plants in planter soil -------------------------------------
    [HarmonyPatch(typeof(Plant), "HaveRoof")]
    internal static class PlantHaveRoofPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(Plant __instance, ref bool __result)
        {
            // Skipping the original and returning false means no roof is found, so the plant grows
            // under a roof or in a cave.
            if (PlanterConfig.On(PlanterConfig.IgnoreRoof) && PlanterSoil.IsOverSoil(__instance.transform.position))
            {
                __result = false;
                return false;
            }
            return true;
        }
    }

    // ---- Biome and weather while a plant in planter soil grows ---------------------
    //
    // The plant's biome and tolerance flags are overridden for the health update
    // and restored in the finalizer.
    [HarmonyPatch(typeof(Plant), "UpdateHealth")]
    internal static class PlantUpdateHealthPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Plant __instance, ref (Heightmap.Biome, bool, bool, bool) __state)
        {
            // Set on every call so the finalizer sees Item4 false and restores nothing when no
            // override was made.
            __state = default;
            bool ignoreBiome = PlanterConfig.On(PlanterConfig.IgnoreBiome);
            bool ignoreWeather = PlanterConfig.On(PlanterConfig.IgnoreWeather);
            if ((!ignoreBiome && !ignoreWeather) || !PlanterSoil.IsOverSoil(__instance.transform.position)) return;

            // Item4 marks that the fields were overridden; the old values are saved before either
            // one is changed.
            __state = (__instance.m_biome, __instance.m_tolerateHeat, __instance.m_tolerateCold, true);
            // -1 sets every biome bit, so the plant's biome mask matches whatever biome it stands
            // in.
            if (ignoreBiome) __instance.m_biome = (Heightmap.Biome)(-1);
            if (ignoreWeather) { __instance.m_tolerateHeat = true; __instance.m_tolerateCold = true; }
        }

        [HarmonyFinalizer]
        private static void Finalizer(Plant __instance, (Heightmap.Biome, bool, bool, bool) __state)
        {
            // A finalizer runs even when UpdateHealth throws, so the plant's own fields are always
            // put back; a destroyed plant is skipped.
            if (__state.Item4 && __instance != null)
            {
                __instance.m_biome = __state.Item1;
                __instance.m_tolerateHeat = __state.Item2;
                __instance.m_tolerateCold = __state.Item3;
            }
        }
    }

    // PlantEasily compatibility
    // --------------------------
    // PlantEasily places a grid of ghosts and checks grow space and plant status
    // itself. These patches keep its grid on the planter soil and apply the same
    // planter rules to its checks. Each target is looked up by name; a missing one
    // is skipped with a warning.
    internal static class PlantEasilyCompat
    {
        private static System.Reflection.FieldInfo _basePosition;
        private static IList _statuses;
        private static object _invalid;

        internal static void TryPatch(Harmony harmony)
        {
            // Without PlantEasily loaded this returns before any reflection, so none of its types
            // are needed.
            if (!Chainloader.PluginInfos.TryGetValue("advize.PlantEasily", out PluginInfo info) || info?.Instance == null)
                return;

            System.Reflection.Assembly asm = info.Instance.GetType().Assembly;
            System.Type grid = asm.GetType("Advize_PlantEasily.GhostGrid");
            if (grid == null)
            {
                Jotunn.Logger.LogWarning("[OdinArchitect] PlantEasily found, but its planting grid was not (a different PlantEasily version?). No compatibility patches applied.");
                return;
            }
            if (PlanterConfig.PlantEasilyCompat != null && !PlanterConfig.PlantEasilyCompat.Value)
            {
                Jotunn.Logger.LogInfo("[OdinArchitect] PlantEasily found, compatibility is switched off in the config.");
                return;
            }

            System.Type mod = asm.GetType("Advize_PlantEasily.ModUtils");
            System.Type state = asm.GetType("Advize_PlantEasily.PlacementState");
            System.Type status = asm.GetType("Advize_PlantEasily.GhostStatus");

            _basePosition = state != null ? AccessTools.Field(state, "BasePosition") : null;
            // The status list and Invalid value are only looked up when the soil-only option is
            // on; if they stay null the status postfix is never installed.
            if (PlanterConfig.On(PlanterConfig.PlantEasilyOnlyOnSoil))
            {
                System.Type statusEnum = asm.GetType("Advize_PlantEasily.Status");
                _statuses = AccessTools.Field(grid, "GhostPlacementStatus")?.GetValue(null) as IList;
                // The Invalid value is checked by name first, so Enum.Parse cannot throw when the
                // enum has no such member.
                _invalid = statusEnum != null && System.Enum.IsDefined(statusEnum, "Invalid") ? System.Enum.Parse(statusEnum, "Invalid") : null;
            }

            int applied = 0;
            applied += Patch(harmony, AccessTools.Method(grid, "GetGhostPosition"), nameof(GhostPositionPostfix), true);
            applied += Patch(harmony, mod != null ? AccessTools.Method(mod, "HasGrowSpace") : null, nameof(HasGrowSpacePrefix), false);
            // This patch is left out of the count of 3 in the log below, because it is optional.
            if (_statuses != null && _invalid != null)
            {
                System.Reflection.MethodInfo update = AccessTools.Method(grid, "UpdateGhostStatus");
                if (update != null)
                    harmony.Patch(update, postfix: new HarmonyMethod(typeof(PlantEasilyCompat), nameof(UpdateGhostStatusPostfix)));
            }

            // EvaluateStatus is where PlantEasily decides whether a plant meets
            // its location, including biome and weather.
            System.Reflection.MethodInfo evaluate = status != null
                ? AccessTools.Method(status, "EvaluateStatus") : null;
            if (evaluate != null)
            {
                harmony.Patch(evaluate,
                    prefix: new HarmonyMethod(typeof(PlantEasilyCompat), nameof(EvaluatePrefix)),
                    finalizer: new HarmonyMethod(typeof(PlantEasilyCompat), nameof(EvaluateFinalizer)));
                applied++;
            }
            else
            {
                Jotunn.Logger.LogWarning("[OdinArchitect] PlantEasily compatibility: 'EvaluateStatus' target not found (a different PlantEasily version?).");
            }

            Jotunn.Logger.LogInfo("[OdinArchitect] PlantEasily found: " + applied + " of 3 compatibility patches applied.");
        }

        /// <summary>
        /// Returns 1 when the target was patched and 0 when it was missing, so the caller can add
        /// up the applied patches.
        /// </summary>
        private static int Patch(Harmony harmony, System.Reflection.MethodInfo target, string method, bool postfix)
        {
            if (target == null)
            {
                Jotunn.Logger.LogWarning("[OdinArchitect] PlantEasily compatibility: '" + method + "' target not found (a different PlantEasily version?).");
                return 0;
            }
            HarmonyMethod replacement = new HarmonyMethod(typeof(PlantEasilyCompat), method);
            if (postfix)
                harmony.Patch(target, postfix: replacement);
            else
                harmony.Patch(target, prefix: replacement);
            return 1;
        }

        // When the grid starts on planter soil, each ghost position is put on
        // the height of the soil found below it.
        private static void GhostPositionPostfix(ref Vector3 __result)
        {
            // Only a grid whose base point is on planter soil is moved; other grids keep
            // PlantEasily's own heights.
            if (_basePosition == null) return;
            Vector3 basePos = (Vector3)_basePosition.GetValue(null);
            if (!PlanterSoil.IsOverSoil(basePos)) return;

            // The ray starts 1m above the base height and reaches 3m down, so soil from about 1m
            // above to 2m below the base is found.
            int count = Physics.RaycastNonAlloc(new Vector3(__result.x, basePos.y + 1f, __result.z), Vector3.down,
                                                Down, 3f, LayerMask.GetMask("piece"), QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                // Hits come in no fixed order, so the first collider named oa_soil wins; without
                // one the height stays as it was.
                if (Down[i].collider != null && Down[i].collider.name == PlanterSoil.SoilName)
                {
                    __result.y = Down[i].point.y;
                    return;
                }
            }
        }

        // When the grid starts on planter soil, every grid ghost that is not over
        // planter soil is marked invalid.
        private static void UpdateGhostStatusPostfix(GameObject ghost, int index)
        {
            if (_statuses == null || _invalid == null || _basePosition == null || ghost == null) return;
            // Index 0 is left alone, so the grid's base ghost keeps its own status.
            if (index <= 0 || index >= _statuses.Count) return;
            if (!PlanterSoil.IsOverSoil((Vector3)_basePosition.GetValue(null))) return;
            if (PlanterSoil.IsOverSoil(ghost.transform.position)) return;

            _statuses[index] = _invalid;
            ghost.GetComponent<Piece>()?.SetInvalidPlacementHeightlight(true);
        }

        // Over planter soil, grow space only fails when another plant is within
        // the plant's grow radius.
        private static bool HasGrowSpacePrefix(Plant plant, Vector3 position, ref bool __result)
        {
            if (!PlanterConfig.On(PlanterConfig.IgnoreNearbyPieces)) return true;
            if (!PlanterSoil.IsOverSoil(position)) return true;

            // The overlap covers these layers; a collider counts only when a Plant sits on it or
            // above it.
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
            int count = Physics.OverlapSphereNonAlloc(position, plant.m_growRadius, Near, mask);
            __result = true;
            for (int i = 0; i < count; i++)
            {
                Plant other = Near[i] != null ? Near[i].GetComponentInParent<Plant>() : null;
                // The plant being checked is skipped so that its own colliders do not fail the
                // check.
                if (other != null && other != plant)
                {
                    __result = false;
                    break;
                }
            }
            // Skipping the original means PlantEasily's own grow-space rules do not run over soil.
            return false;
        }

        // Over planter soil, the ghost's plant biome and tolerance flags are
        // overridden for the evaluation and restored in the finalizer.
        private static void EvaluatePrefix(GameObject ghost, ref (Heightmap.Biome, bool, bool, bool) __state)
        {
            // Reset on every call so the finalizer restores nothing unless this prefix made the
            // override.
            __state = default;
            Plant plant = ghost != null ? ghost.GetComponent<Plant>() : null;
            bool ignoreBiome = PlanterConfig.On(PlanterConfig.IgnoreBiome);
            bool ignoreWeather = PlanterConfig.On(PlanterConfig.IgnoreWeather);
            if (plant == null || (!ignoreBiome && !ignoreWeather) ||
                !PlanterSoil.IsOverSoil(ghost.transform.position)) return;

            __state = (plant.m_biome, plant.m_tolerateHeat, plant.m_tolerateCold, true);
            // -1 sets every biome bit, the same as in the UpdateHealth patch.
            if (ignoreBiome) plant.m_biome = (Heightmap.Biome)(-1);
            if (ignoreWeather) { plant.m_tolerateHeat = true; plant.m_tolerateCold = true; }
        }

        private static void EvaluateFinalizer(GameObject ghost, (Heightmap.Biome, bool, bool, bool) __state)
        {
            // Runs even when EvaluateStatus throws, so the ghost's plant fields are always
            // restored.
            if (!__state.Item4 || ghost == null) return;
            Plant plant = ghost.GetComponent<Plant>();
            if (plant != null)
            {
                plant.m_biome = __state.Item1;
                plant.m_tolerateHeat = __state.Item2;
                plant.m_tolerateCold = __state.Item3;
            }
        }

        /// <summary>
        /// Shared buffers for the non-alloc queries; any hits past 16 or 64 are not seen.
        /// </summary>
        private static readonly RaycastHit[] Down = new RaycastHit[16];
        private static readonly Collider[] Near = new Collider[64];
    }

    // ---- ClutterSystem.GetGroundInfo guard ---------------------------------------
    //
    // A null reference inside GetGroundInfo is swallowed and reported as
    // "no ground info".
    [HarmonyPatch(typeof(ClutterSystem), "GetGroundInfo")]
    internal static class ClutterGetGroundInfoGuardPatch
    {
        [HarmonyFinalizer]
        private static Exception Finalizer(Exception __exception, ref bool __result)
        {
            // Only a NullReferenceException is swallowed; any other exception is rethrown
            // unchanged.
            if (__exception is NullReferenceException)
            {
                __result = false;
                return null;
            }
            return __exception;
        }
    }

    // ---- Static physics over planter soil ----------------------------------------
    //
    // Objects resting on planter soil do not fall.
    [HarmonyPatch(typeof(StaticPhysics), "Fall")]
    internal static class StaticPhysicsFallPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(StaticPhysics __instance)
        {
            // Returning false skips the stock Fall, so an object over planter soil stays where it
            // is.
            return !PlanterSoil.IsOverSoil(__instance.transform.position);
        }
    }

    // Demolishing a planter also destroys the plants growing in its soil,
    // optionally dropping their resources first. Only runs on the planter's owner.
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Destroy))]
    internal static class WearNTearDestroyPatch
    {
        private static readonly Collider[] Found = new Collider[64];

        [HarmonyPrefix]
        private static void Prefix(WearNTear __instance)
        {
            // A missing entry counts as off here, unlike the On() gates.
            if (PlanterConfig.RemovePlants == null || !PlanterConfig.RemovePlants.Value) return;

            Piece piece = __instance.GetComponent<Piece>();
            ZNetView view = __instance.GetComponent<ZNetView>();
            // Only the owner may destroy here, so the plants are not destroyed once for each
            // client.
            if (!PlanterSoil.IsPlanter(piece) || view == null || !view.IsValid() || !view.IsOwner()) return;

            Collider soil = PlanterSoil.SoilOf(piece);
            if (soil == null) return;

            Bounds box = soil.bounds;
            box.Expand(new Vector3(0f, 0.6f, 0f)); // also catch anything standing right on the edge

            // Triggers are included, so plants whose colliders are only triggers are still found.
            int count = Physics.OverlapBoxNonAlloc(box.center, box.extents, Found, Quaternion.identity,
                                                   LayerMask.GetMask("piece", "piece_nonsolid", "Default", "Default_small"),
                                                   QueryTriggerInteraction.Collide);

            // Dedupe by Plant component, so every plant is destroyed exactly once.
            HashSet<Plant> plants = new HashSet<Plant>();
            for (int i = 0; i < count; i++)
            {
                Plant plant = Found[i] != null ? Found[i].GetComponentInParent<Plant>() : null;
                if (plant != null) plants.Add(plant);
            }

            foreach (Plant plant in plants)
            {
                ZNetView plantView = plant.GetComponent<ZNetView>();
                // A plant whose network view is already gone is skipped, so it is never destroyed
                // twice.
                if (plantView == null || !plantView.IsValid()) continue;

                if (PlanterConfig.ReturnSeeds != null && PlanterConfig.ReturnSeeds.Value)
                    plant.GetComponent<Piece>()?.DropResources(null);
                // Ownership is claimed before the destroy, since ZNetScene destroys only objects
                // this client owns.
                plantView.ClaimOwnership();
                ZNetScene.instance.Destroy(plant.gameObject);
            }
        }
    }
}
