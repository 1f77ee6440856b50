// Stand-in for the Jotunn mod library (not Jotunn itself): the configs, entities and managers a
// plugin calls to clone prefabs, add piece tables, pieces, items with recipes and translations,
// block input, and render icons (a plain stand-in: the renderer is not rebuilt).
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    public static class Main { public const string ModGuid = "com.jotunn.jotunn"; }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { Patch }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// The level and strictness are dropped here, whereas Jotunn's attribute keeps them for its
        /// version check between client and server.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) { }
    }
}

namespace Jotunn.Configs
{
    public sealed class ConfigurationManagerAttributes { public bool? IsAdminOnly; }
    public sealed class PieceTableConfig { public bool CanRemovePieces = true; public bool GuessUsage = true; }
    public sealed class RequirementConfig { public string Item; public int Amount; }
    public sealed class ItemConfig
    {
        public int Amount = 1, MinStationLevel = 1;
        public string CraftingStation = "", RepairStation = "";
        public List<RequirementConfig> Requirements { get; } = new List<RequirementConfig>();
        /// <summary>
        /// The per-level amount is ignored here, whereas Jotunn keeps it on the requirement for
        /// upgrade costs.
        /// </summary>
        public void AddRequirement(string item, int amount, int amountPerLevel)
        { Requirements.Add(new RequirementConfig { Item = item, Amount = amount }); }
    }
}

namespace Jotunn.Entities
{
    public sealed class CustomPieceTable
    {
        public GameObject PieceTablePrefab { get; }
        public PieceTable PieceTable { get; }
        /// <summary>
        /// The config is ignored here, whereas Jotunn applies settings such as CanRemovePieces to
        /// the new table.
        /// </summary>
        public CustomPieceTable(string name, PieceTableConfig config)
        {
            PieceTablePrefab = PrefabManager.Instance.CreateEmptyPrefab(name);
            PieceTable = PieceTablePrefab.AddComponent<PieceTable>();
        }
    }

    public sealed class CustomPiece
    {
        public GameObject PiecePrefab { get; } public Piece Piece { get; } public string PieceTable { get; }
        public string[] Usage;
        /// <summary>
        /// fixReference is ignored here, whereas in Jotunn it has mock references in the prefab
        /// swapped for the game's real prefabs.
        /// </summary>
        public CustomPiece(GameObject piecePrefab, string pieceTable, bool fixReference)
        { PiecePrefab = piecePrefab; Piece = piecePrefab.GetComponent<Piece>(); PieceTable = pieceTable; }
    }

    public sealed class CustomItem
    {
        public GameObject ItemPrefab { get; } public ItemDrop ItemDrop { get; } public ItemConfig Recipe { get; }
        /// <summary>
        /// As with pieces, fixReference is ignored here, whereas in Jotunn it swaps mock references
        /// for the game's real prefabs.
        /// </summary>
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig)
        { ItemPrefab = itemPrefab; ItemDrop = itemPrefab.GetComponent<ItemDrop>(); Recipe = itemConfig; }
    }

    public sealed class CustomLocalization
    {
        /// <summary>English texts go straight into the game's localization.</summary>
        public void AddTranslation(string language, Dictionary<string, string> words)
        {
            // Other languages are dropped here, whereas Jotunn keeps every language and applies
            // the one the game is set to.
            if (language == "English") foreach (var word in words) Localization.instance.AddWord(word.Key, word.Value);
        }
    }
}

namespace Jotunn.Managers
{
    public sealed class PrefabManager
    {
        public static PrefabManager Instance { get; private set; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        private readonly GameObject container;
        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private PrefabManager() { container = new GameObject("_JotunnPrefabContainer"); container.SetActive(false); }

        /// <summary>Starts afresh with the host's new world.</summary>
        public static void Reset()
        {
            OnVanillaPrefabsAvailable = null;
            Instance = new PrefabManager(); PieceManager.Instance = new PieceManager(); ItemManager.Instance = new ItemManager();
            LocalizationManager.Instance = new LocalizationManager(); GUIManager.InputBlocked = false;
        }
        /// <summary>The host's signal that the game's own prefabs exist.</summary>
        public static void RaiseVanillaPrefabsAvailable() { OnVanillaPrefabsAvailable?.Invoke(); }

        public GameObject GetPrefab(string name)
        {
            if (prefabs.TryGetValue(name, out GameObject go) && go) return go;
            return ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;
        }
        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            GameObject go = UnityEngine.Object.Instantiate(baseObject, container.transform);
            go.name = name;
            prefabs[name] = go;
            return go;
        }
        internal GameObject CreateEmptyPrefab(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(container.transform, false);
            return prefabs[name] = go;
        }
    }

    public sealed class PieceManager
    {
        public static PieceManager Instance { get; internal set; } = new PieceManager();
        private readonly Dictionary<string, PieceTable> tables = new Dictionary<string, PieceTable>();
        public bool AddPieceTable(CustomPieceTable table)
        {
            if (tables.ContainsKey(table.PieceTablePrefab.name)) return false;
            tables.Add(table.PieceTablePrefab.name, table.PieceTable);
            return true;
        }
        public PieceTable GetPieceTable(string name) { return tables.TryGetValue(name, out PieceTable t) ? t : null; }
        /// <summary>Adds the piece to its table and to the game's prefabs, so it can be built.</summary>
        public bool AddPiece(CustomPiece piece)
        {
            PieceTable table = GetPieceTable(piece.PieceTable);
            if (!table || !piece.Piece || ZNetScene.instance.GetPrefab(piece.PiecePrefab.name)) return false;
            table.m_pieces.Add(piece.PiecePrefab);
            ZNetScene.instance.m_prefabs.Add(piece.PiecePrefab);
            return true;
        }
    }

    public sealed class ItemManager
    {
        public static ItemManager Instance { get; internal set; } = new ItemManager();
        /// <summary>Adds the item and its recipe to the game's object database.</summary>
        public bool AddItem(CustomItem item)
        {
            ObjectDB db = ObjectDB.instance;
            if (!item.ItemDrop || db.GetItemPrefab(item.ItemPrefab.name)) return false;
            var recipe = new Recipe
            {
                name = "Recipe_" + item.ItemPrefab.name, m_item = item.ItemDrop, m_craftingStation = Station(item.Recipe.CraftingStation),
                m_resources = item.Recipe.Requirements.Select(r => new Piece.Requirement
                { m_resItem = db.GetItemPrefab(r.Item)?.GetComponent<ItemDrop>(), m_amount = r.Amount }).ToArray()
            };
            if (recipe.m_resources.Any(r => !r.m_resItem)) return false;
            db.m_items.Add(item.ItemPrefab);
            db.m_recipes.Add(recipe);
            ZNetScene.instance.m_prefabs.Add(item.ItemPrefab);
            return true;
        }
        private static CraftingStation Station(string name)
        {
            GameObject go = string.IsNullOrEmpty(name) ? null : ZNetScene.instance.GetPrefab(name);
            return go ? go.GetComponent<CraftingStation>() : null;
        }
    }

    public sealed class LocalizationManager
    {
        public static LocalizationManager Instance { get; internal set; } = new LocalizationManager();
        private readonly CustomLocalization localization = new CustomLocalization();
        public CustomLocalization GetLocalization() { return localization; }
    }

    public static class GUIManager
    {
        /// <summary>Whether game input is blocked by a mod's window.</summary>
        public static bool InputBlocked { get; internal set; }
        public static void BlockInput(bool block) { InputBlocked = block; }
    }

    /// <summary>Plain stand-in for the icon renderer: no picture is drawn, a blank sprite of the
    /// render size named after the object comes back.</summary>
    public sealed class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();
        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);
        public Sprite Render(GameObject target, Quaternion rotation)
        {
            if (!target || target.GetComponentsInChildren<MeshRenderer>(true).Length == 0) return null;
            var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false) { name = "Rendered_" + target.transform.parent?.name };
            return Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(.5f, .5f), 100f);
        }
    }
}
