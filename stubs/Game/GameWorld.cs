// Stand-in for the game's start-up (not the game itself): a fresh world with this peer, the weather,
// the object database, the game's own prefabs that mods build on, and the local player; and what a
// host does in it: build a piece, raise a ward.
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Rendering;

public static class GameWorld
{
    private static GameObject prefabs;
    private static Shader pieceShader;

    /// <summary>Starts a new world; a headless server has no graphics device and no local player.</summary>
    public static void Start(bool headless)
    {
        Engine.Reset();
        PrefabManager.Reset();
        Localization.Reset();
        // In Unity SystemInfo.graphicsDeviceType is read-only and reports the real device, Null on
        // a headless server; here the host sets it, Null when headless and Vulkan otherwise.
        SystemInfo.graphicsDeviceType = headless ? GraphicsDeviceType.Null : GraphicsDeviceType.Vulkan;
        // Unity has no public Shader constructor and gets shaders from Shader.Find or loaded
        // assets; here one is built directly with these property names and kept across restarts by
        // the ?? check.
        pieceShader = pieceShader ?? new Shader("Custom/Piece", "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_Metallic", "_BumpScale",
            "_EmissionColor", "_ValueNoise", "_ValueNoiseVertex", "_AddSnow", "_AddRain", "_TriplanarMap", "_MoveableObject");
        var game = new GameObject("_GameMain");
        game.AddComponent<ZNet>(); game.AddComponent<ZNetScene>(); game.AddComponent<ObjectDB>(); game.AddComponent<EnvMan>();
        prefabs = new GameObject("_GamePrefabs");
        prefabs.SetActive(false);
        foreach (string item in new[] { "Wood", "RoundLog", "Stone", "Copper", "SurtlingCore", "Resin", "GreydwarfEye", "Guck" }) Item(item, 1f);
        BuildHammer();
        BuildWindmill();
        Model(Piece("wood_pole", "$piece_woodpole"), new Vector3(.2f, 2f, .2f));
        Model(Piece("piece_dvergr_lantern_pole", "$piece_dvergr_lantern_pole"), new Vector3(.15f, 2.9f, .15f));
        Piece("piece_workbench", "$piece_workbench").AddComponent<CraftingStation>().m_name = "$piece_workbench";
        Piece("forge", "$piece_forge").AddComponent<CraftingStation>().m_name = "$piece_forge";
        if (headless) return;
        var player = new GameObject("Player");
        player.AddComponent<ZNetView>();
        global::Player.m_localPlayer = player.AddComponent<Player>();
    }

    /// <summary>Builds a registered piece as the local player (or the server) would.</summary>
    public static GameObject Place(string prefab, Vector3 position)
    {
        GameObject source = ZNetScene.instance.GetPrefab(prefab);
        if (!source || !source.GetComponent<Piece>()) return null;
        GameObject go = Object.Instantiate(source, position, Quaternion.identity);
        if (global::Player.m_localPlayer) go.GetComponent<Piece>().SetCreator(global::Player.m_localPlayer.GetPlayerID());
        return go;
    }

    /// <summary>A ward raised by someone else, which does not permit the local player.</summary>
    public static PrivateArea Ward(Vector3 position, float radius)
    {
        var go = new GameObject("guard_stone");
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        go.AddComponent<Piece>().SetCreator(-1L);
        PrivateArea area = go.AddComponent<PrivateArea>();
        area.m_radius = radius;
        return area;
    }

    private static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(prefabs.transform, false);
        go.AddComponent<ZNetView>().m_persistent = true;
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static ItemDrop Item(string name, float weight)
    {
        GameObject go = Prefab(name);
        ItemDrop item = go.AddComponent<ItemDrop>();
        item.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
        item.m_itemData.m_shared.m_weight = weight;
        var icon = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = "icon_" + name };
        item.m_itemData.m_shared.m_icons = new[] { Sprite.Create(icon, new Rect(0, 0, 64, 64), new Vector2(.5f, .5f), 100f) };
        item.m_itemData.m_dropPrefab = go;
        ObjectDB.instance.m_items.Add(go);
        Localization.instance.AddWord("item_" + name.ToLowerInvariant(), name);
        return item;
    }

    private static GameObject Piece(string name, string token)
    {
        GameObject go = Prefab(name);
        go.AddComponent<Piece>().m_name = token;
        go.AddComponent<WearNTear>();
        return go;
    }

    /// <summary>A plain model under the piece: one mesh of the given size standing on the ground.</summary>
    private static GameObject Model(GameObject parent, Vector3 size)
    {
        var model = new GameObject("New");
        model.transform.SetParent(parent.transform, false);
        model.AddComponent<LODGroup>();
        GameObject mesh = GameObject.CreatePrimitive(PrimitiveType.Cube);
        mesh.transform.SetParent(model.transform, false);
        mesh.transform.localPosition = new Vector3(0, size.y / 2, 0);
        mesh.transform.localScale = size;
        mesh.GetComponent<MeshRenderer>().sharedMaterial = new Material(pieceShader) { name = parent.name + "_mat" };
        return model;
    }

    private static void BuildHammer()
    {
        ItemDrop hammer = Item("Hammer", 2f);
        hammer.m_itemData.m_shared.m_maxQuality = 1;
        hammer.m_itemData.m_shared.m_buildPieces = Prefab("_HammerPieceTable").AddComponent<PieceTable>();
        var attach = new GameObject("attach");
        attach.transform.SetParent(hammer.transform, false);
        Model(attach, new Vector3(.1f, .6f, .1f));
    }

    private static void BuildWindmill()
    {
        GameObject go = Piece("windmill", "$piece_windmill");
        Model(go, new Vector3(3f, 8f, 3f));
        Windmill windmill = go.AddComponent<Windmill>();
        var sfx = new GameObject("sfx");
        sfx.transform.SetParent(go.transform, false);
        AudioSource loop = sfx.AddComponent<AudioSource>();
        // Unity's AudioClip has no public constructor, and clips come from AudioClip.Create or
        // assets; here one is built directly with only a name.
        loop.clip = new AudioClip { name = "windmill_loop" };
        loop.spatialBlend = 1f; loop.maxDistance = 30f;
        windmill.m_sfxLoops = new[] { loop };
    }
}
