using UnityEngine;

namespace OdinArchitect.Example
{
    /// <summary>
    /// The host's part in building a small world of plain boxes: terrain, camera, player, placeholder planters and
    /// plants. The tests build their worlds with it too.
    /// </summary>
    public static class World
    {
        public static GameObject Box(string name, Vector3 center, Vector3 size, string layer, Transform parent = null)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
            go.transform.position = center;
            go.transform.parent = parent;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            return go;
        }

        /// <summary>A square terrain tile whose top is at the center's height, with the world's network scene.</summary>
        public static Heightmap Tile(Vector3 center, float width, Heightmap.Biome biome)
        {
            if (ZNetScene.instance == null) ZNetScene.instance = new GameObject("netscene").AddComponent<ZNetScene>();
            GameObject go = Box("terrain", center - new Vector3(0f, 0.5f, 0f), new Vector3(width, 1f, width), "terrain");
            go.transform.position = center;
            Heightmap tile = go.AddComponent<Heightmap>();
            tile.m_biome = biome;
            tile.m_width = width;
            return tile;
        }

        public static void Camera(Vector3 position, Vector3 forward)
        {
            if (GameCamera.instance == null) GameCamera.instance = new GameObject("camera").AddComponent<GameCamera>();
            GameCamera.instance.transform.position = position;
            GameCamera.instance.transform.forward = forward;
        }

        public static Player Player(Plant ghost)
        {
            Player player = new GameObject("player").AddComponent<Player>();
            player.m_placementGhost = ghost.gameObject;
            return player;
        }

        /// <summary>
        /// A planter as the player builds it: a 2 x 0.5 x 2 m frame, and its soil, whose top is 0.45 m above the
        /// planter's position. The art is not ours, so it is a plain box.
        /// </summary>
        public static Piece Planter(Vector3 position)
        {
            GameObject planter = Box("placeholder_planter_2m", position + new Vector3(0f, 0.25f, 0f),
                new Vector3(2f, 0.5f, 2f), "piece");
            planter.transform.position = position;
            Box("oa_soil", position + new Vector3(0f, 0.4f, 0f), new Vector3(1.8f, 0.1f, 1.8f), "piece", planter.transform);
            planter.AddComponent<WearNTear>();
            planter.AddComponent<ZNetView>();
            return planter.AddComponent<Piece>();
        }

        /// <summary>A plant with a stem collider and seeds to drop; a ghost has no collider.</summary>
        public static Plant Plant(string name, Vector3 position, Heightmap.Biome biome, bool ghost = false)
        {
            GameObject go = ghost ? new GameObject(name)
                : Box(name, position + new Vector3(0f, 0.3f, 0f), new Vector3(0.2f, 0.6f, 0.2f), "Default");
            go.transform.position = position;
            Plant plant = go.AddComponent<Plant>();
            plant.m_biome = biome;
            plant.m_growRadius = 0.3f;
            go.AddComponent<Piece>().m_resources = new[] { name + " seeds" };
            go.AddComponent<ZNetView>();
            return plant;
        }
    }
}
