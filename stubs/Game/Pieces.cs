// Stand-in for the game's item, piece and building classes (not the game itself): the fields a
// plugin fills, the object database of items and recipes, the prefab registry, the windmill's output
// from the weather's wind, and the effect areas.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public float m_durability = 100f;
        public int m_quality = 1;
        public ItemData Clone() { return (ItemData)MemberwiseClone(); }
        public Sprite GetIcon() { return m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null; }

        [Serializable]
        public class SharedData
        {
            public string m_name = "", m_description = "";
            public PieceTable m_buildPieces;
            public int m_maxQuality = 4;
            public float m_maxDurability = 100f, m_durabilityPerLevel = 50f, m_weight = 1f;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class Piece : MonoBehaviour
{
    [Flags] public enum UsageTagFlags { None = 0, RequiresTag = 1 }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    public string m_name = "", m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public UsageTagFlags m_usage;
    public bool m_enabled = true, m_isUpgrade, m_canBeRemoved = true, m_noInWater, m_groundPiece, m_groundOnly,
        m_notOnFloor, m_notOnWood, m_waterPiece, m_inCeilingOnly;
    public int m_comfort;
    public GameObject m_comfortObject;
    public Heightmap.Biome m_onlyInBiome;
    public float m_spaceRequirement;
    private long m_creator;
    public long GetCreator() { return m_creator; }
    public void SetCreator(long uid) { m_creator = uid; }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour { public string m_name = ""; }

public class Heightmap : MonoBehaviour
{
    [Flags] public enum Biome { None = 0 }
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    private void Awake() { instance = this; }
    /// <summary>
    /// Searches the list by name on every call, so an item added to m_items is found at once. The
    /// game instead looks names up in a hash table built from m_items.
    /// </summary>
    public GameObject GetItemPrefab(string name) { return m_items.Find(i => i && i.name == name); }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private void Awake() { instance = this; }
    /// <summary>
    /// Also searches by name on each call, whereas the game's ZNetScene looks prefabs up in a
    /// name-hash table.
    /// </summary>
    public GameObject GetPrefab(string name) { return m_prefabs.Find(p => p && p.name == name); }
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Iron }
    public GameObject m_new, m_worn, m_broken, m_wet, m_snow, m_snowWorn, m_snowBroken;
    public bool m_noRoofWear = true, m_noSupportWear = true, m_supports = true, m_burnable = true;
    public MaterialType m_materialType;
    public float m_health = 100f;
    public GameObject[] m_fragmentRoots = new GameObject[0];
    public List<Renderer> m_nonSolidRenderers = new List<Renderer>();
}

public class Windmill : MonoBehaviour
{
    public Transform m_propeller, m_grindstone, m_bom;
    public GameObject m_propellerAOE;
    public AudioSource[] m_sfxLoops = new AudioSource[0];
    public float m_minAOEPropellerSpeed = 5f, m_minWindSpeed = .1f, m_bomRotationSpeed = 10f, m_propellerRotationSpeed = 10f,
        m_grindstoneRotationSpeed = 10f, m_minPitch = 1f, m_maxPitch = 1.5f, m_maxPitchVel = 10f, m_maxVol = 1f,
        m_maxVolVel = 10f, m_audioChangeSpeed = 2f;

    /// <summary>0 in wind at or below the minimum speed, rising to 1 in full wind.</summary>
    public float GetPowerOutput()
    {
        float wind = EnvMan.instance.GetWindIntensity();
        return wind <= m_minWindSpeed ? 0f : Mathf.Clamp((wind - m_minWindSpeed) / (1f - m_minWindSpeed), 0f, 1f);
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    private float wind;
    private void Awake() { instance = this; }
    public float GetWindIntensity() { return wind; }
    /// <summary>The weather, as the host sets it: 0 is calm, 1 a storm.</summary>
    public void SetWindIntensity(float value) { wind = Mathf.Clamp(value, 0f, 1f); }
}

public class EffectArea : MonoBehaviour
{
    [Flags] public enum Type { None = 0, Heat = 1 }
    public Type m_type;
    public bool m_playerOnly;
    public string m_statusEffect = "";
}
