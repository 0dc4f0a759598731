// Stand-in for the game's own classes, which can't be had here: plain versions of the members that the plugin, the
// PlantEasily stand-in, the example and the tests call, working over the stand-in engine's world. Methods that the
// plugin patches and that other methods here call are kept from being inlined, so that the call meets the patch.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>A square terrain tile of one biome; its ground collider, on layer terrain, is the host's.</summary>
public class Heightmap : MonoBehaviour
{
    [System.Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64,
        Ocean = 256, Mistlands = 512
    }

    private static readonly RaycastHit[] Below = new RaycastHit[16];
    private readonly List<(Vector3 center, float radius)> _cultivated = new List<(Vector3, float)>();

    public Biome m_biome;
    public float m_width;

    /// <summary>The live tile whose x/z area holds the point, else null.</summary>
    public static Heightmap FindHeightmap(Vector3 point) =>
        FindObjectsOfType<Heightmap>().FirstOrDefault(h =>
            System.Math.Abs(point.x - h.transform.position.x) <= h.m_width / 2f &&
            System.Math.Abs(point.z - h.transform.position.z) <= h.m_width / 2f);

    /// <summary>Marks a round spot of the tile as cultivated, as the cultivator does.</summary>
    public void Cultivate(Vector3 center, float radius) => _cultivated.Add((center, radius));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsCultivated(Vector3 worldPos) =>
        _cultivated.Any(s => (new Vector3(worldPos.x - s.center.x, 0f, worldPos.z - s.center.z)).magnitude <= s.radius);

    /// <summary>The nearest point on the terrain below a point; the point itself where there is no terrain.</summary>
    internal static Vector3 GroundBelow(Vector3 point)
    {
        int n = Physics.RaycastNonAlloc(point, Vector3.down, Below, 1000f, LayerMask.GetMask("terrain"));
        return n == 0 ? point : Below.Take(n).OrderBy(h => h.distance).First().point;
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
}

/// <summary>A piece is named after its prefab.</summary>
public class Piece : MonoBehaviour
{
    public string[] m_resources = new string[0];
    public bool m_invalidPlacementHighlight;

    public void SetInvalidPlacementHeightlight(bool enabled) => m_invalidPlacementHighlight = enabled;

    /// <summary>Puts each resource on the ground below the piece, as an object named after it.</summary>
    public void DropResources(object hitData = null)
    {
        foreach (string resource in m_resources)
            new GameObject(resource).transform.position = Heightmap.GroundBelow(transform.position);
    }
}

public class Player : MonoBehaviour
{
    public enum PlacementStatus { Valid, Invalid, WrongBiome, NeedCultivated }

    private static readonly RaycastHit[] Hits = new RaycastHit[32];

    public GameObject m_placementGhost;
    public PlacementStatus m_placementStatus;

    /// <summary>The nearest hit of the camera's ray within 50 m, triggers ignored.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PieceRayTest(out Vector3 point, out Vector3 normal, out Piece piece, out Heightmap heightmap)
    {
        Transform cam = GameCamera.instance.transform;
        int n = Physics.RaycastNonAlloc(cam.position, cam.forward, Hits, 50f,
            LayerMask.GetMask("Default", "terrain", "piece", "static_solid"), QueryTriggerInteraction.Ignore);
        RaycastHit hit = Hits.Take(n).OrderBy(h => h.distance).FirstOrDefault();
        point = hit.point;
        normal = hit.normal;
        piece = n > 0 ? hit.collider.GetComponentInParent<Piece>() : null;
        heightmap = n > 0 ? hit.collider.GetComponentInParent<Heightmap>() : null;
        return n > 0;
    }

    /// <summary>Moves the ghost to the aim; a plant needs cultivated ground of its biome.</summary>
    public void UpdatePlacementGhost()
    {
        m_placementStatus = PlacementStatus.Invalid;
        if (PieceRayTest(out Vector3 point, out _, out _, out Heightmap heightmap))
        {
            m_placementGhost.transform.position = point;
            Plant plant = m_placementGhost.GetComponent<Plant>();
            m_placementStatus = plant == null ? PlacementStatus.Valid
                : heightmap == null || !heightmap.IsCultivated(point) ? PlacementStatus.NeedCultivated
                : (plant.m_biome & heightmap.m_biome) == 0 ? PlacementStatus.WrongBiome
                : PlacementStatus.Valid;
        }
        SetPlacementGhostValid(m_placementStatus == PlacementStatus.Valid);
    }

    private void SetPlacementGhostValid(bool valid) =>
        m_placementGhost.GetComponent<Piece>()?.SetInvalidPlacementHeightlight(!valid);
}

public class Plant : MonoBehaviour
{
    public enum Status { Healthy, NoSun, NotEnoughSpace, WrongBiome, TooHot, TooCold }

    private static readonly RaycastHit[] Above = new RaycastHit[16];
    private static readonly Collider[] Near = new Collider[64];

    public Heightmap.Biome m_biome;
    public bool m_tolerateHeat;
    public bool m_tolerateCold;
    public float m_growRadius = 0.5f;
    public Status m_status;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRoof()
    {
        int n = Physics.RaycastNonAlloc(transform.position, Vector3.up, Above, 1000f,
            LayerMask.GetMask("Default", "static_solid", "piece"));
        return Above.Take(n).Any(h => !h.collider.transform.IsChildOf(transform));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveGrowSpace()
    {
        int n = Physics.OverlapSphereNonAlloc(transform.position, m_growRadius, Near,
            LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid"));
        return Near.Take(n).All(c => c.transform.IsChildOf(transform));
    }

    public void UpdateHealth()
    {
        Status climate = ClimateStatus();
        m_status = climate == Status.WrongBiome ? climate
            : HaveRoof() ? Status.NoSun
            : !HaveGrowSpace() ? Status.NotEnoughSpace
            : climate;
    }

    /// <summary>WrongBiome, TooCold or TooHot for the tile under the plant, else Healthy.</summary>
    internal Status ClimateStatus()
    {
        Heightmap tile = Heightmap.FindHeightmap(transform.position);
        Heightmap.Biome biome = tile != null ? tile.m_biome : Heightmap.Biome.None;
        if ((m_biome & biome) == 0) return Status.WrongBiome;
        if ((biome & (Heightmap.Biome.Mountain | Heightmap.Biome.DeepNorth)) != 0 && !m_tolerateCold) return Status.TooCold;
        if ((biome & Heightmap.Biome.AshLands) != 0 && !m_tolerateHeat) return Status.TooHot;
        return Status.Healthy;
    }
}

public class StaticPhysics : MonoBehaviour
{
    /// <summary>Drops the object onto the terrain below it.</summary>
    public void Fall() => transform.position = Heightmap.GroundBelow(transform.position);
}

public class ClutterSystem : MonoBehaviour
{
    /// <summary>Reads the tile under the point, so it throws a NullReferenceException where there is none.</summary>
    public bool GetGroundInfo(Vector3 p, out Vector3 point, out Vector3 normal, out Heightmap hmap,
        out Heightmap.Biome biome)
    {
        hmap = Heightmap.FindHeightmap(p);
        biome = hmap.m_biome;
        point = Heightmap.GroundBelow(p);
        normal = Vector3.up;
        return true;
    }
}

public class ZNetView : MonoBehaviour
{
    /// <summary>Whether this client owns the object.</summary>
    public bool m_isOwner = true;

    public bool IsValid() => gameObject != null;

    public bool IsOwner() => m_isOwner;

    public void ClaimOwnership() => m_isOwner = true;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    /// <summary>Destroys only an object that this client owns.</summary>
    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.IsOwner()) Object.Destroy(go);
    }
}

public class WearNTear : MonoBehaviour
{
    public void Destroy() => ZNetScene.instance.Destroy(gameObject);
}
