/*
 * Adds an electrician's hammer with its own build table, a wind turbine, and a set of powered
 * lamps and a heater, all cloned from the game's prefabs once they become available. On the client
 * that owns a turbine, the native windmill output is sampled every two seconds and written, with a
 * timestamp, into the turbine's networked data. On the client that owns an appliance, the code
 * checks every second whether any loaded turbine supplies it, and stores a powered flag with a
 * timestamp. Every client then shows glow, heat and room lighting only while that flag is set and
 * its timestamp is fresh. The static Active set of enabled turbines is the shared state that
 * appliances read. PowerRules supplies the distance, freshness and output checks.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.Rendering;

namespace PowerElec
{
    [BepInPlugin(Id, "Power Elec", Version)]
    [BepInDependency(Jotunn.Main.ModGuid, "2.30.2")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
    public sealed partial class PowerElecPlugin : BaseUnityPlugin
    {
        public const string Id = "powerelec.valheim.power";
        public const string Version = "0.1.4";
        public const string HammerName = "PowerElec_Hammer";
        /// <summary>
        /// Name of the build table that RegisterHammer creates and that RegisterCustomPiece places
        /// every piece on; the two must match for the pieces to appear on this hammer.
        /// </summary>
        public const string TableName = "_PowerElec_PieceTable";
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; static helpers and the components check it before
        /// they read config or log.
        /// </summary>
        internal static PowerElecPlugin Instance;
        internal ConfigEntry<float> Range, MinimumOutput, HeatRadius;
        internal ConfigEntry<float> LampBrightness, LampReach;
        internal ConfigEntry<int> DefaultLampBrightness;
        /// <summary>
        /// Set only after every registration step has succeeded, and checked first so Register does
        /// its work at most once.
        /// </summary>
        private bool registered;

        /// <summary>
        /// True when no graphics device exists, as on a dedicated server; icon generation and the
        /// settings UI are then skipped.
        /// </summary>
        internal static bool Headless
        {
            get { return SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null; }
        }

        private void Awake()
        {
            Instance = this;
            // Each Setting is an admin-only float in the Electricity section, limited to its
            // range; for example, DistributionRadius defaults to 60 and is held between 10 and
            // 120.
            Range = Setting("DistributionRadius", 60f, 10f, 120f, "Supply radius in metres, measured in 3D from turbine base. Default 60m is a new baseline. Nearby source and consumers must be loaded.");
            MinimumOutput = Setting("MinimumOutput", 0.02f, 0f, 0.9f, "Output (0..1) must exceed this value to supply power. Native wind and obstruction determine turbine output.");
            HeatRadius = Setting("HeaterRadius", 6f, 1f, 12f, "Radius of the heater's native warmth effect in metres. No burning damage, fuel or smoke.");
            // Bound before DefaultLampBrightness because its value is converted by
            // LampPolicy.FromLegacy into that entry's default percentage.
            LampBrightness = Config.Bind("Lighting", "LampBrightnessMultiplier", 1f, new ConfigDescription("Legacy setting used only to migrate the default brightness for lamps without a saved percentage. Use DefaultLampBrightnessPercent for defaults, or press E at a lamp to adjust it.", new AcceptableValueRange<float>(0.25f, 4f), new ConfigurationManagerAttributes { IsAdminOnly = true }));
            DefaultLampBrightness = Config.Bind("Lighting", "DefaultLampBrightnessPercent", LampPolicy.FromLegacy(LampBrightness.Value), new ConfigDescription("Default brightness for lamps without a saved setting, from 20 to 100 percent of the original 0.1.2 lamp intensity. 60 preserves the 0.1.3 baseline. Each lamp can be adjusted in game. Heater excluded.", new AcceptableValueRange<int>(20, 100), new ConfigurationManagerAttributes { IsAdminOnly = true }));
            LampReach = Config.Bind("Lighting", "LampRangeMultiplier", 1f, new ConfigDescription("Light reach multiplier for pendant, garden and wall lamps only. Does not change electrical supply radius or the heater.", new AcceptableValueRange<float>(0.5f, 2f), new ConfigurationManagerAttributes { IsAdminOnly = true }));
            AddTranslations();
            if (!Headless) gameObject.AddComponent<LampSettingsUI>();
            // The prefabs are cloned and registered later, when the vanilla prefabs are available;
            // Register removes this handler itself.
            PrefabManager.OnVanillaPrefabsAvailable += Register;
            Logger.LogInfo("Power Elec " + Version + " loading: electrical hammer, turbine, pendant lamp, garden lamp, wall lamp and smokeless heater.");
        }
        private ConfigEntry<float> Setting(string key, float value, float min, float max, string description)
        { return Config.Bind("Electricity", key, value, new ConfigDescription(description, new AcceptableValueRange<float>(min, max), new ConfigurationManagerAttributes { IsAdminOnly = true })); }

        /// <summary>
        /// Throws instead of returning null, so a missing prefab aborts Register's try block before
        /// anything half-built is added.
        /// </summary>
        internal static GameObject Prefab(string name)
        {
            GameObject go = PrefabManager.Instance.GetPrefab(name);
            if (!go) throw new InvalidOperationException("Required vanilla prefab not found: " + name);
            return go;
        }

        private void Register()
        {
            if (registered) return;
            // Unsubscribes before doing any work, so the event cannot start registration a second
            // time.
            PrefabManager.OnVanillaPrefabsAvailable -= Register;
            try
            {
                // Each prefab that a later step clones or costs is looked up first, so a missing
                // one throws before any table, item or piece is added.
                string[] required = { "Hammer", "windmill", "wood_pole", "piece_dvergr_lantern_pole",
                    "piece_workbench", "forge", "Wood", "RoundLog", "Stone", "Copper", "SurtlingCore",
                    "Resin", "GreydwarfEye", "Guck" };
                foreach (string name in required) Prefab(name);
                // Models must be initialised before any of the Build calls below use it.
                Models.Initialize();
                RegisterHammer();
                RegisterTurbine();
                // The int argument is the appliance kind: 0 pendant, 1 garden lamp, 2 heater, 3
                // wall lamp. RegisterApplianceInternal uses it to choose the icon and the wear
                // health, and to decide whether LampSettings is added.
                RegisterAppliance("PowerElec_Pendant", "pe_pendant", Models.BuildPendant, 0,
                    Cost("Wood", 2), Cost("Copper", 1), Cost("Resin", 2));
                RegisterAppliance("PowerElec_GardenLamp", "pe_garden", Models.BuildGarden, 1,
                    Cost("RoundLog", 2), Cost("Copper", 1), Cost("Resin", 2));
                RegisterAppliance("PowerElec_Heater", "pe_heater", Models.BuildHeater, 2,
                    Cost("Stone", 10), Cost("Copper", 5), Cost("SurtlingCore", 1));
                RegisterAppliance("PowerElec_WallLamp", "pe_wall", Models.BuildWall, 3,
                    Cost("Wood", 2), Cost("Copper", 1), Cost("Resin", 2));
                // Coloured variants use the same path but pass their kind and non-zero tint
                // through, so they get a tinted icon and a tinted model.
                foreach (LampVariant variant in LampVariants.Added())
                {
                    RegisterApplianceInternal(variant.Name, variant.Token,
                        target => Models.BuildColored(target, variant.Kind, variant.Tint), variant.Kind, variant.Tint,
                        Cost(variant.BaseItem, 2), Cost("Copper", 1), Cost(variant.ColorItem, 2));
                }
                registered = true;
                Logger.LogInfo("Power Elec ready: separate hammer, turbine, nine adjustable lamps and unchanged heater registered.");
            }
            catch (Exception e)
            {
                // Any exception from the steps above is logged here, and is not thrown out of the
                // event handler.
                Logger.LogError("Power Elec registration failed. Do not save a modded world until fixed: " + e);
            }
        }

        private void RegisterHammer()
        {
            // GuessUsage is off and every piece sets its own usage, so pieces are shown only
            // through this table's own tags.
            var table = new CustomPieceTable(TableName, new PieceTableConfig { CanRemovePieces = true, GuessUsage = false });
            if (!PieceManager.Instance.AddPieceTable(table)) throw new InvalidOperationException("Electrical build table registration failed.");
            ItemDrop original = Prefab("Hammer").GetComponent<ItemDrop>();
            GameObject hammerGo = PrefabManager.Instance.CreateClonedPrefab(HammerName, original.gameObject);
            RequireInactive(hammerGo);
            ItemDrop hammer = hammerGo.GetComponent<ItemDrop>();
            // A new SharedData is filled by copying every public instance field from the original
            // by reflection, and is then assigned. The name, piece table and stats set below are
            // therefore written to this new object, not to the original's shared data.
            hammer.m_itemData = original.m_itemData.Clone();
            ItemDrop.ItemData.SharedData shared = new ItemDrop.ItemData.SharedData();
            foreach (var field in typeof(ItemDrop.ItemData.SharedData).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)) field.SetValue(shared, field.GetValue(original.m_itemData.m_shared));
            hammer.m_itemData.m_shared = shared;
            // Points the drop prefab at the clone, so a dropped hammer spawns as the electrical
            // hammer.
            hammer.m_itemData.m_dropPrefab = hammerGo;
            shared.m_name = "$pe_hammer"; shared.m_description = "$pe_hammer_desc"; shared.m_buildPieces = table.PieceTable;
            // Non-upgradeable electrician's hammer with its own world/carry visual.
            shared.m_maxQuality = 1;
            // 200 durability with no gain per level; together with a max quality of 1, the hammer
            // has one fixed durability.
            shared.m_maxDurability = 200f; shared.m_durabilityPerLevel = 0f; shared.m_weight = 2f;
            if (!Headless) shared.m_icons = new Sprite[] { Models.Icon("hammer", original.m_itemData.GetIcon()) };
            // Sets the durability only after the maximum is set, so a newly crafted hammer starts
            // full.
            hammer.m_itemData.m_durability = shared.m_maxDurability;
            Models.BuildHammer(hammerGo);
            // Crafted and repaired at a forge of at least level 1, for 5 Wood, 2 Copper and 1
            // SurtlingCore.
            var recipe = new ItemConfig { Amount = 1, CraftingStation = "forge", RepairStation = "forge", MinStationLevel = 1 };
            recipe.AddRequirement("Wood", 5, 0);
            recipe.AddRequirement("Copper", 2, 0);
            recipe.AddRequirement("SurtlingCore", 1, 0);
            if (!ItemManager.Instance.AddItem(new CustomItem(hammerGo, false, recipe))) throw new InvalidOperationException("Electrical hammer registration failed.");
        }
        /// <summary>
        /// Throws on a null or active object. On an active object, components added later, such as
        /// ElectricAppliance, would run Awake at once, before Configure has set their fields.
        /// </summary>
        private static void RequireInactive(GameObject go) { if (!go || go.activeInHierarchy) throw new InvalidOperationException("Prefab must be configured inside the inactive prefab container."); }
        /// <summary>
        /// m_recover lets the materials come back when the piece is removed; a missing item name
        /// throws through Prefab.
        /// </summary>
        private static Piece.Requirement Cost(string item, int amount)
        { return new Piece.Requirement { m_resItem = Prefab(item).GetComponent<ItemDrop>(), m_amount = amount, m_recover = true }; }
        /// <summary>
        /// Takes a cloned, inactive piece prefab and gives it localisation tokens ("$" + token and
        /// "$" + token + "_desc"), costs, a workbench requirement and an icon. It also makes it
        /// removable, with no comfort or biome limit.
        /// </summary>
        private void ConfigurePiece(GameObject go, string token, string icon, params Piece.Requirement[] resources)
        {
            RequireInactive(go);
            Piece piece = go.GetComponent<Piece>();
            piece.m_name = "$" + token; piece.m_description = "$" + token + "_desc";
            piece.m_resources = resources;
            piece.m_craftingStation = Prefab("piece_workbench").GetComponent<CraftingStation>();
            // RequiresTag, together with the "Crafting" usage set in RegisterCustomPiece, controls
            // when the piece is offered.
            piece.m_usage = Piece.UsageTagFlags.RequiresTag;
            piece.m_enabled = true; piece.m_isUpgrade = false; piece.m_comfort = 0;
            piece.m_comfortObject = null; piece.m_canBeRemoved = true;
            piece.m_onlyInBiome = Heightmap.Biome.None;
            if (!Headless) piece.m_icon = Models.Icon(icon, piece.m_icon);
            // Persistent, so the networked data, and with it the power flags and timestamps, is
            // saved with the world.
            go.GetComponent<ZNetView>().m_persistent = true;
        }
        private void RegisterCustomPiece(GameObject go)
        {
            Models.SetRenderedIcon(go); // Jotunn may snapshot piece.m_icon immediately during add.
            CustomPiece piece = new CustomPiece(go, TableName, false);
            // Gives every piece the "Crafting" usage tag, which the RequiresTag usage set in
            // ConfigurePiece relies on.
            piece.Usage = new string[] { "Crafting" };
            if (!PieceManager.Instance.AddPiece(piece)) throw new InvalidOperationException("Piece registration failed: " + go.name);
        }

        /// <summary>
        /// Clones the plain pole, not the windmill; the vanilla Windmill is only passed to
        /// BuildTurbine. WindGenerator reads a Windmill on its own object and reports 0 output when
        /// there is none.
        /// </summary>
        private void RegisterTurbine()
        {
            Windmill vanilla = Prefab("windmill").GetComponent<Windmill>();
            if (!vanilla) throw new InvalidOperationException("Native Windmill settings missing.");
            GameObject go = PrefabManager.Instance.CreateClonedPrefab("PowerElec_WindTurbine", Prefab("wood_pole"));
            ConfigurePiece(go, "pe_turbine", "turbine", Cost("RoundLog", 20), Cost("Stone", 20), Cost("Copper", 5), Cost("SurtlingCore", 2));
            Models.ClearPiece(go);
            go.GetComponent<Piece>().m_noInWater = true;
            GameObject model = Models.BuildTurbine(go, vanilla);
            // 1500 health; supports is true, so other pieces may rest on the turbine.
            ConfigureWear(go, model, 1500f, true);
            go.AddComponent<WindGenerator>();
            RegisterCustomPiece(go);
        }

        /// <summary>
        /// Every wear state shows the same model, so damage does not swap visuals. Snow and wet
        /// variants are cleared, the material is Iron, the piece cannot burn, and the model is the
        /// only fragment root.
        /// </summary>
        private static void ConfigureWear(GameObject go, GameObject model, float health, bool supports)
        {
            WearNTear wear = go.GetComponent<WearNTear>();
            wear.m_new = wear.m_worn = wear.m_broken = model;
            wear.m_wet = null; wear.m_snowBroken = null;
            wear.m_snow = wear.m_snowWorn = null;
            wear.m_noRoofWear = wear.m_noSupportWear = false; wear.m_supports = supports;
            wear.m_burnable = false;
            wear.m_materialType = WearNTear.MaterialType.Iron;
            wear.m_health = health;
            wear.m_fragmentRoots = new GameObject[] { model };
            wear.m_nonSolidRenderers = new List<Renderer>();
        }

        /// <summary>
        /// Convenience overload for the untinted appliances; it passes tint 0.
        /// </summary>
        private void RegisterAppliance(string name, string token, Func<GameObject, GameObject> build,
            int type, params Piece.Requirement[] costs)
        {
            RegisterApplianceInternal(name, token, build, type, 0, costs);
        }

        /// <summary>
        /// Clones the plain pole into the named appliance, rebuilds its model, and adds the power
        /// component with its kind and tint. Pieces are placed on the electrical table.
        /// </summary>
        private void RegisterApplianceInternal(string name, string token, Func<GameObject, GameObject> build,
            int type, int tint, params Piece.Requirement[] costs)
        {
            GameObject go = PrefabManager.Instance.CreateClonedPrefab(name, Prefab("wood_pole"));
            // Chooses the icon by kind: 3 wall, 1 garden, 0 pendant, any other value heater.
            string icon = type == 3 ? "wall" : type == 1 ? "garden" : type == 0 ? "pendant" : "heater";
            ConfigurePiece(go, token, icon, costs);
            Models.ClearPiece(go);
            if (!Headless && tint != 0)
            {
                // A non-zero tint adds a suffix to the lamp icon: tint 1 gives "_blue" and any
                // other value gives "_green"; for example, kind 0 with tint 2 gives
                // "pendant_green".
                string baseIcon = type == 1 ? "garden" : type == 0 ? "pendant" : "wall";
                go.GetComponent<Piece>().m_icon = Models.Icon(baseIcon + (tint == 1 ? "_blue" : "_green"), go.GetComponent<Piece>().m_icon);
            }
            Piece piece = go.GetComponent<Piece>();
            // Clears the placement limits inherited from the pole, so appliances can go on floors,
            // wood or walls, but not in water.
            piece.m_groundPiece = false; piece.m_groundOnly = false;
            piece.m_notOnFloor = false; piece.m_notOnWood = false;
            piece.m_noInWater = true; piece.m_waterPiece = false;
            piece.m_inCeilingOnly = false; piece.m_spaceRequirement = 0f;
            // The builder returns the model root, which the wear setup below uses for every wear
            // state and fragment.
            GameObject model = build(go);
            // The heater (kind 2) gets no LampSettings, so it shows no brightness line and cannot
            // be opened with the use key.
            if (type != 2) go.AddComponent<LampSettings>();
            // The heater gets 800 health and lamps get 300; neither supports other pieces.
            ConfigureWear(go, model, type == 2 ? 800f : 300f, false);
            // Called while the prefab is still inactive, so kind and tint are set before any
            // instance runs Awake.
            go.AddComponent<ElectricAppliance>().Configure(type, tint);
            RegisterCustomPiece(go);
        }

        internal static long Now
        {
            // Network time in ticks, or 0 when no network is running; callers treat a value of 0
            // or less as unknown and skip writing or count the data as stale.
            get { return ZNet.instance ? ZNet.instance.GetTime().Ticks : 0L; }
        }

        /// <summary>
        /// Logging helpers do nothing once Instance has been cleared, so components can call them
        /// safely during shutdown.
        /// </summary>
        internal static void LogModelInfo(string message)
        {
            if (Instance)
            {
                Instance.Logger.LogInfo(message);
            }
        }

        internal static void LogError(string context, Exception e)
        {
            if (Instance)
            {
                Instance.Logger.LogError(context + ": " + e);
            }
        }

        /// <summary>
        /// Removes the handler in case Register never ran, and clears Instance so static callers
        /// stop reading config.
        /// </summary>
        private void OnDestroy()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= Register;
            Instance = null;
        }
    }

    public sealed class WindGenerator : MonoBehaviour, Hoverable
    {
        /// <summary>
        /// Keys in each turbine's networked data: the output from 0 to 1, and the network tick at
        /// which it was written.
        /// </summary>
        private const string OutputKey = "pe_output_v1", TickKey = "pe_output_tick_v1";
        /// <summary>
        /// Every enabled turbine on this client; Supplies scans it, so only loaded, enabled
        /// turbines can power an appliance.
        /// </summary>
        private static readonly HashSet<WindGenerator> Active = new HashSet<WindGenerator>();
        private ZNetView view;
        private Windmill wind;
        private float nextTick;
        private bool faulted;
        /// <summary>
        /// The first sample is taken one second after Awake.
        /// </summary>
        private void Awake() { view = GetComponent<ZNetView>(); wind = GetComponent<Windmill>(); nextTick = Time.time + 1f; }
        private void OnEnable() { Active.Add(this); }
        private void OnDisable() { Active.Remove(this); }
        private void OnDestroy() { Active.Remove(this); }
        private void Update()
        {
            // Samples every two seconds. The eight-second freshness window in PowerRules lets a
            // few missed samples pass before appliances turn off.
            if (Time.time < nextTick) return; nextTick = Time.time + 2f;
            // Only the owner writes, so each turbine's output comes from a single client.
            if (!view || !PowerRules.CanWrite(view.IsValid(), view.IsOwner())) return;
            long now = PowerElecPlugin.Now;
            // Skips the sample while network time is unknown, so no zero timestamp is written.
            if (now <= 0) return;
            try
            {
                // Windmill output is clamped to 0..1, and NaN or infinity becomes 0; without a
                // Windmill or environment manager, the output is 0.
                float output = wind && EnvMan.instance != null
                    ? PowerRules.SanitizeOutput(wind.GetPowerOutput()) : 0f;
                view.GetZDO().Set(OutputKey, output);
                view.GetZDO().Set(TickKey, now);
            }
            catch (Exception e)
            {
                // Missing prefab fields/schema drift, never crash the in-world update loop.
                view.GetZDO().Set(OutputKey, 0f);
                // faulted limits the error to one log per turbine instance, while the output is
                // still set to 0 on each failing sample.
                if (!faulted) { faulted = true; PowerElecPlugin.LogError("Generator power sampling failed", e); }
            }
        }
        /// <summary>
        /// Position is always filled in. Valid stays false for a destroyed or disabled turbine, or
        /// one with an invalid view, and CanSupply rejects any snapshot that is not Valid.
        /// </summary>
        internal SupplySnapshot Snapshot()
        {
            Vector3 p = transform.position;
            SupplySnapshot s = new SupplySnapshot { X = p.x, Y = p.y, Z = p.z };
            if (!this || !isActiveAndEnabled || !view || !view.IsValid()) return s;
            ZDO z = view.GetZDO();
            s.Valid = true; s.Output = z.GetFloat(OutputKey, 0f); s.Updated = z.GetLong(TickKey, 0L);
            return s;
        }

        /// <summary>
        /// Reads the radius and minimum output from config on every call, and returns true at the
        /// first turbine that passes CanSupply; it returns false when the plugin instance is gone.
        /// </summary>
        internal static bool Supplies(Vector3 position, long now)
        {
            if (!PowerElecPlugin.Instance) return false;
            float range = PowerElecPlugin.Instance.Range.Value;
            float min = PowerElecPlugin.Instance.MinimumOutput.Value;
            foreach (WindGenerator generator in Active)
                if (generator && PowerRules.CanSupply(generator.Snapshot(), position.x, position.y, position.z, range, min, now)) return true;
            return false;
        }
        public string GetHoverName() { return Localization.instance.Localize("$pe_turbine"); }
        public float GetHoverOffset() { return 0f; }
        public string GetHoverText()
        {
            SupplySnapshot supply = Snapshot();
            // Falls back to the 60 m default when the plugin instance is gone.
            float range = PowerElecPlugin.Instance ? PowerElecPlugin.Instance.Range.Value : 60f;
            // Shows a fresh output as a rounded percentage, for example 0.437 becomes 44%; stale
            // or missing data shows the waiting text.
            string output = PowerRules.Fresh(PowerElecPlugin.Now, supply.Updated) ? Math.Round(supply.Output * 100f) + "%" : "$pe_wait";
            return Localization.instance.Localize("$pe_turbine\n$pe_output: " + output + "\n$pe_range: " + range.ToString("0") + " m");
        }
    }

    public sealed class ElectricAppliance : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Keys in each appliance's networked data: whether a turbine supplies it, and the network
        /// tick of that check.
        /// </summary>
        private const string PowerKey = "pe_powered_v1", TickKey = "pe_power_tick_v1";
        /// <summary>
        /// Serialized, so the values set by Configure on the prefab are copied into every placed
        /// instance.
        /// </summary>
        [SerializeField] private int kind, tint;
        /// <summary>Configure before Awake, never by searching hierarchy names at runtime.</summary>
        internal void Configure(int value, int color = 0) { kind = value; tint = color; }
        private ZNetView view;
        private GameObject glow, heat;
        private SphereCollider heatCollider;
        private RoomLighting roomLighting;
        private LampSettings settings;
        private float nextTick;
        private bool faulted;
        private void Awake()
        {
            view = GetComponent<ZNetView>();
            // Looks up the child objects built by Models; a missing child leaves its field null,
            // and SetEffects then skips it.
            Transform glowObject = transform.Find("PowerElecModel/PoweredGlow");
            Transform heatObject = transform.Find("PowerElecModel/PoweredHeat");
            glow = glowObject ? glowObject.gameObject : null;
            heat = heatObject ? heatObject.gameObject : null;
            if (heat) heatCollider = heat.GetComponent<SphereCollider>();
            roomLighting = GetComponentInChildren<RoomLighting>(true);
            settings = GetComponent<LampSettings>();
            // Starts switched off until the first power check, due after half a second.
            SetEffects(false);
            nextTick = Time.time + 0.5f;
        }
        private void Update()
        {
            // Checks power once per second.
            if (Time.time < nextTick) return; nextTick = Time.time + 1f;
            if (!view || !view.IsValid()) { SetEffects(false); return; }
            try
            {
                long now = PowerElecPlugin.Now;
                ZDO z = view.GetZDO();
                // Only the owner, and only while network time is known, decides supply and stamps
                // the time.
                if (PowerRules.CanWrite(view.IsValid(), view.IsOwner()) && now > 0)
                {
                    z.Set(PowerKey, WindGenerator.Supplies(transform.position, now));
                    z.Set(TickKey, now);
                }
                // Applies the heater radius every tick, so a config change takes effect without
                // placing the heater again.
                if (heatCollider && PowerElecPlugin.Instance) heatCollider.radius = PowerElecPlugin.Instance.HeatRadius.Value;
                // Every client, including the owner, takes its state from the stored flag and
                // timestamp. If the owner stops updating, the data goes stale after eight seconds
                // and the effects turn off.
                SetEffects(PowerRules.ConsumerOn(z.GetBool(PowerKey, false), now, z.GetLong(TickKey, 0L)));
            }
            catch (Exception e)
            {
                SetEffects(false);
                if (!faulted) { faulted = true; PowerElecPlugin.LogError("Appliance power update failed", e); }
            }
        }
        private void SetEffects(bool on)
        {
            // Uses 60 percent when there is no LampSettings, as for the heater.
            if (roomLighting) roomLighting.SetPowered(on, settings ? settings.Percent : 60);
            // Calls SetActive only when the state changes, to avoid toggling each second.
            if (glow && glow.activeSelf != on) glow.SetActive(on);
            if (heat && heat.activeSelf != on) heat.SetActive(on);
        }
        private void OnDisable() { SetEffects(false); }
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Opens the brightness settings only on a press, not a hold, only for a Player, and
            // only on appliances that have LampSettings.
            return !hold && settings && user is Player && settings.Open((Player)user);
        }
        public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
        /// <summary>
        /// The localisation token comes from the kind and tint, so coloured variants show their own
        /// names.
        /// </summary>
        public string GetHoverName() { return Localization.instance.Localize("$" + LampVariants.Token(kind, tint)); }
        public float GetHoverOffset() { return 0f; }
        public string GetHoverText()
        {
            bool on = view && view.IsValid() && PowerRules.ConsumerOn(view.GetZDO().GetBool(PowerKey, false),
                PowerElecPlugin.Now, view.GetZDO().GetLong(TickKey, 0L));
            string text = GetHoverName() + "\n" + Localization.instance.Localize(on ? "$pe_on" : "$pe_off");
            if (settings)
            {
                text += "\n" + Localization.instance.Localize("$pe_brightness") + ": " + settings.Percent + "%\n"
                    + Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>] $pe_adjust");
            }
            return text;
        }
    }
}
