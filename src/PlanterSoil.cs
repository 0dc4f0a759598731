using System;
using HarmonyLib;
using UnityEngine;

namespace OdinArchitect
{
    // Per-planter soil. Each planter carries its own child collider "oa_soil"; a point over that collider is read as
    // cultivated ground, and the planter it belongs to can be looked up from it.

    internal static class PlanterSoil
    {
        internal const string SoilName = "oa_soil";

        /// <summary>
        /// -1 means no frame has been recorded yet.
        /// </summary>
        internal static int LastAimFrame = -1;

        private static readonly Collider[] Hits = new Collider[64];
        private static int _pieceMask = -1;

        /// <summary>
        /// The mask is built on first use and cached; -1 marks it as not yet built.
        /// </summary>
        private static int PieceMask => _pieceMask == -1
            ? _pieceMask = LayerMask.GetMask("piece", "piece_nonsolid", "terrain", "static_solid", "Default")
            : _pieceMask;

        internal static bool IsPlanter(Piece piece) =>
            piece != null && piece.name.Contains("_planter_2m");

        internal static Collider SoilOf(Piece planter)
        {
            if (planter == null) return null;
            foreach (var col in planter.GetComponentsInChildren<Collider>(false))
                if (col.name == SoilName) return col;
            return null;
        }

        internal static bool IsOverSoil(Vector3 point) => PlanterAt(point) != null;

        internal static Piece PlanterAt(Vector3 point)
        {
            // Thin boxes at the surface give a point test without the distance guess that lets some plants in and keeps others out.
            int n = Physics.OverlapBoxNonAlloc(point, new Vector3(0.05f, 0.12f, 0.05f),
                Hits, Quaternion.identity, PieceMask, QueryTriggerInteraction.Ignore);
            // Hits is shared across calls, so only the first n entries belong to this query.
            for (int i = 0; i < n; i++)
            {
                Collider hit = Hits[i];
                if (hit != null && hit.name == SoilName)
                    return hit.GetComponentInParent<Piece>();
            }
            return null;
        }
    }

    // Plants set in a planter are checked against the colliders around them within the plant's grow radius. Where the
    // plant stands over a planter's soil, the planter's own colliders and the colliders nearby are switched off while
    // the check runs and switched back on afterwards.

    [HarmonyPatch(typeof(Plant), "HaveGrowSpace")]
    internal static class PlantHaveGrowSpacePatch
    {
        private static readonly Collider[] Near = new Collider[128];
        private static readonly System.Collections.Generic.HashSet<int> Reported =
            new System.Collections.Generic.HashSet<int>();
        private static readonly Collider[] Blockers = new Collider[32];

        [HarmonyPrefix]
        private static void Prefix(Plant __instance, ref System.Collections.Generic.List<Collider> __state)
        {
            __state = null;
            Vector3 point = __instance.transform.position;

            Piece planter = PlanterSoil.PlanterAt(point);
            if (planter == null) return;

            // A non-null list marks the plant as over a planter, and the finalizer restores
            // exactly the colliders added here.
            __state = new System.Collections.Generic.List<Collider>();
            foreach (var col in planter.GetComponentsInChildren<Collider>(false))
                Disable(col, __state);

            // Colliders whose tops stay at or below 0.15 above the planter's origin count as low
            // enough to switch off even when they belong to other pieces.
            float waterline = planter.transform.position.y + 0.15f;
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
            // A grow radius of 1 gives a search of 1.5, so colliders whose centres lie just
            // outside the radius but whose bounds reach into it are still caught.
            float radius = __instance.m_growRadius + 0.5f; // a little beyond the grow radius
            // Near holds 128 hits; beyond that, further colliders are neither switched off nor
            // counted.
            int n = Physics.OverlapSphereNonAlloc(point, radius, Near, mask);
            for (int i = 0; i < n; i++)
            {
                Collider col = Near[i];
                if (col == null || !col.enabled || col.isTrigger || col.transform.IsChildOf(__instance.transform)) continue;
                // Other plants stay in place, so spacing between crops is still enforced.
                if (col.GetComponentInParent<Plant>() != null) continue;

                // Unless nearby pieces are to be ignored, a collider that is not part of a planter and reaches above
                // the waterline is left in place.
                if (!PlanterConfig.On(PlanterConfig.IgnoreNearbyPieces)
                    && !PlanterSoil.IsPlanter(col.GetComponentInParent<Piece>()) && col.bounds.max.y > waterline)
                    continue;

                Disable(col, __state);
            }
        }

        /// <summary>
        /// Only colliders this call switches off are recorded, so one already disabled, or a
        /// trigger, is never turned back on by the finalizer.
        /// </summary>
        private static void Disable(Collider collider, System.Collections.Generic.List<Collider> state)
        {
            if (!collider.enabled || collider.isTrigger) return;
            collider.enabled = false;
            state.Add(collider);
        }

        [HarmonyPostfix]
        private static void Postfix(Plant __instance, bool __result,
            System.Collections.Generic.List<Collider> __state)
        {
            // Only a failed check on a planter is reported; a passing check or a plant not over
            // soil leaves nothing to log.
            if (__result || __state == null) return;
            // Logs the colliders still in the way of a plant on a planter. Only once per plant.
            if (!Reported.Add(__instance.GetInstanceID())) return;

            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
            // This query runs while the prefix's colliders are still off, so the list shows what
            // remained in the way during the check, not the switched-off parts.
            int n = Physics.OverlapSphereNonAlloc(__instance.transform.position, __instance.m_growRadius, Blockers, mask);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < n; i++)
            {
                Collider c = Blockers[i];
                if (c == null || c.transform.IsChildOf(__instance.transform)) continue;
                var piece = c.GetComponentInParent<Piece>();
                sb.Append("\n   ").Append(c.name)
                    .Append(" (layer ").Append(LayerMask.LayerToName(c.gameObject.layer))
                    .Append(piece != null ? ", piece " + piece.name : "")
                    .Append(", enabled ").Append(c.enabled).Append(')');
            }
            Jotunn.Logger.LogWarning($"[OdinArchitect] '{__instance.name}' on a planter has no grow space (radius {__instance.m_growRadius:0.##}m). " +
                $"Colliders in the way:{(sb.Length > 0 ? sb.ToString() : " none found - the check may be using something else")}");
        }

        /// <summary>
        /// Runs after the original and the postfix even if either throws, so every collider
        /// switched off in the prefix is always switched back on; a null state means the prefix
        /// found no planter and touched nothing.
        /// </summary>
        [HarmonyFinalizer]
        private static void Finalizer(System.Collections.Generic.List<Collider> __state)
        {
            if (__state == null) return;
            foreach (var col in __state)
                if (col != null) col.enabled = true;
        }
    }

    [HarmonyPatch(typeof(Heightmap), "IsCultivated")]
    internal static class HeightmapIsCultivatedPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Vector3 worldPos, ref bool __result)
        {
            // Ground already cultivated keeps its result; the soil probe only adds planters on top
            // of it.
            if (__result) return;
            if (PlanterSoil.IsOverSoil(worldPos)) __result = true;
        }
    }
}
