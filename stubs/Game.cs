// Stand-in for the game itself (its own classes, in the global namespace): a plain replacement with
// the classes the plug-in and the start use, and a world whose start makes the vanilla prefabs that
// the towers are built from. No game is played: there is no network, terrain or rendering.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

/// <summary>The game world: starting it makes the vanilla prefabs, which the modding library learns of.</summary>
public static class GameWorld
{
    internal static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

    /// <summary>The pieces each tool offers, by the name of its piece table.</summary>
    public static readonly Dictionary<string, List<GameObject>> PieceTables = new Dictionary<string, List<GameObject>>();

    public static void Start()
    {
        // An inactive holder, so the prefabs never come alive themselves.
        var holder = new GameObject("prefabs");
        holder.SetActive(false);

        // Sizes in metres; some models are centred on their pivot, the others stand on it.
        AddPiece(holder, "wood_pole_log_4", 0.3f, 4, 0.3f, centred: true);
        AddPiece(holder, "stone_pillar", 1, 4, 1, centred: false);
        AddPiece(holder, "blackmarble_column_1", 1, 4, 1, centred: true);
        AddPiece(holder, "woodwall", 2, 2, 0.25f, centred: true);
        AddPiece(holder, "wood_floor", 2, 0.25f, 2, centred: true);
        AddPiece(holder, "wood_pole_log", 0.3f, 2, 0.3f, centred: true);
        AddPiece(holder, "stone_wall_4x2", 4, 2, 1, centred: false);
        AddPiece(holder, "stone_floor_2x2", 2, 0.5f, 2, centred: false);
        AddPiece(holder, "stone_wall_1x1", 1, 1, 0.5f, centred: false);
        AddPiece(holder, "blackmarble_2x2x2", 2, 2, 2, centred: false);
        AddPiece(holder, "blackmarble_floor", 2, 0.5f, 2, centred: false);
        AddPiece(holder, "blackmarble_1x1", 1, 1, 1, centred: false);
        AddFire(holder, "piece_groundtorch_wood", new Color(1, 0.6f, 0.2f));
        AddFire(holder, "piece_groundtorch_green", new Color(0.3f, 1, 0.3f));
        AddFire(holder, "piece_groundtorch_blue", new Color(0.3f, 0.5f, 1));

        // Where the modding library would hook the game's start.
        PrefabManager.VanillaPrefabsAvailable();
    }

    /// <summary>Back to before the game started, for the tests.</summary>
    internal static void Reset()
    {
        GameLoop.Reset();
        PrefabManager.Reset();
        Prefabs.Clear();
        PieceTables.Clear();
        Player.m_localPlayer = null;
        Minimap.instance = null;
        ZNet.instance = null;
        ZNetView.m_forceDisableInit = false;
    }

    /// <summary>A piece with a view, a model of one mesh with a collider, and a vanilla icon.</summary>
    private static GameObject AddPiece(GameObject holder, string name, float x, float y, float z, bool centred)
    {
        var prefab = new GameObject(name);
        prefab.transform.SetParent(holder.transform, false);
        var model = new GameObject("new");
        model.transform.SetParent(prefab.transform, false);

        var size = new Vector3(x, y, z);
        var mesh = new Mesh { bounds = new Bounds(new Vector3(0, centred ? 0 : y / 2, 0), size) };
        model.AddComponent<MeshFilter>().sharedMesh = mesh;
        model.AddComponent<MeshRenderer>();
        model.AddComponent<BoxCollider>().size = size;

        prefab.AddComponent<ZNetView>();
        prefab.AddComponent<WearNTear>().m_new = model;
        var piece = prefab.AddComponent<Piece>();
        piece.m_name = name;
        piece.m_icon = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        Prefabs[name] = prefab;
        return prefab;
    }

    /// <summary>A torch centred on its pivot, whose flames above it are inactive until lit.</summary>
    private static void AddFire(GameObject holder, string name, Color color)
    {
        GameObject prefab = AddPiece(holder, name, 0.3f, 1.2f, 0.3f, centred: true);
        var flames = new GameObject("_enabled");
        flames.SetActive(false);
        flames.transform.SetParent(prefab.transform, false);
        flames.transform.localPosition = new Vector3(0, 0.7f, 0);

        var light = flames.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = color;
        light.range = 6;
        light.intensity = 1.5f;
        flames.AddComponent<LightFlicker>();
        flames.AddComponent<LightLod>();
        flames.AddComponent<SmokeSpawner>();
        flames.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.5f, 0.3f);
        prefab.AddComponent<Fireplace>().m_enabledObject = flames;
    }
}

/// <summary>What a tool shows of a piece it can build.</summary>
public class Piece : MonoBehaviour
{
    public string m_name;
    public string m_description;
    public string m_category;
    public string m_craftingStation;
    public (string Item, int Amount)[] m_resources;
    public Sprite m_icon;
}

public class WearNTear : MonoBehaviour
{
    /// <summary>The piece's model.</summary>
    public GameObject m_new;
}

public class Fireplace : MonoBehaviour
{
    /// <summary>The flames, shown while the fire burns.</summary>
    public GameObject m_enabledObject;
}

public class LightFlicker : MonoBehaviour
{
}

public class LightLod : MonoBehaviour
{
}

public class SmokeSpawner : MonoBehaviour
{
}

/// <summary>An object's link to the network: valid once the object lives in the world.</summary>
public class ZNetView : MonoBehaviour
{
    /// <summary>Set while a placement ghost is made, whose view then stays invalid.</summary>
    public static bool m_forceDisableInit;

    private bool valid;

    private void Awake()
    {
        valid = !m_forceDisableInit;
    }

    public bool IsValid() => valid;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>A server with no player of its own.</summary>
    public bool dedicated;

    public bool IsDedicated() => dedicated;
}

/// <summary>The map: it remembers the circles explored on it.</summary>
public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    private readonly List<(Vector3 Centre, float Radius)> explored = new List<(Vector3 Centre, float Radius)>();

    public void Explore(Vector3 position, float radius) => explored.Add((position, radius));

    /// <summary>Whether the point lies in an explored circle, measured across the ground.</summary>
    public bool IsExplored(Vector3 point) =>
        explored.Any(circle => Square(point.x - circle.Centre.x) + Square(point.z - circle.Centre.z) <=
                               Square(circle.Radius));

    private static float Square(float value) => value * value;
}
