/*
 * Loads the plugin into a fresh World and checks what it registers: the written config, the
 * localized texts, the lamp panel, a cloned hammer with its recipe, and the eleven build pieces
 * with their costs, materials, icons and components. Other cases start the world with changed
 * config, with a game prefab removed before load, or headless, where graphics are skipped but
 * power still flows. BuildMenu reads the pieces through the hammer's piece table, so every menu
 * check also depends on the hammer being registered.
 */
using System.IO;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace PowerElec.Tests
{
    public class PluginTests
    {
        private static GameObject[] BuildMenu() =>
            ObjectDB.instance.GetItemPrefab(PowerElecPlugin.HammerName).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.ToArray();

        private static string[] Materials(GameObject prefab) =>
            prefab.GetComponentsInChildren<MeshRenderer>(true).Select(r => r.sharedMaterial ? r.sharedMaterial.name : null).ToArray();

        [Fact]
        public void Load_WritesSixSettingsAddsTextsAndPanel()
        {
            using var world = new World();
            string config = File.ReadAllText(world.ConfigFile);
            // All six keys must be written with their default values on first load.
            foreach (string key in new[] { "DistributionRadius = 60", "MinimumOutput = 0.02", "HeaterRadius = 6", "LampBrightnessMultiplier = 1",
                "DefaultLampBrightnessPercent = 60", "LampRangeMultiplier = 1" })
                Assert.Contains(key, config);
            Assert.Equal("Blue Garden Lamp: On", Localization.instance.Localize("$pe_garden_blue: $pe_on"));
            Assert.NotNull(world.Plugin.GetComponent<LampSettingsUI>());
            Assert.Contains("Power Elec 0.1.4 loading", world.Log.ToString());
        }

        [Fact]
        public void Load_ClampsSettingsToRangeAndMigratesLegacyBrightness()
        {
            using (var world = new World(config: "[Electricity]\nDistributionRadius = 500\n"))
            {
                // 500 lies above the allowed range, so it is clamped to 120 and the clamped value
                // is written back to the file.
                Assert.Equal(120f, world.Plugin.Range.Value);
                Assert.Contains("DistributionRadius = 120", File.ReadAllText(world.ConfigFile));
            }
            using (var world = new World(config: "[Lighting]\nLampBrightnessMultiplier = 1.5\n"))
                Assert.Equal(90, world.Plugin.DefaultLampBrightness.Value);
        }

        [Fact]
        public void Hammer_IsOwnCloneWithForgeRecipeAndLeavesGameHammer()
        {
            using var world = new World();
            ItemDrop hammer = ObjectDB.instance.GetItemPrefab(PowerElecPlugin.HammerName).GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = hammer.m_itemData.m_shared;
            // The clone has its own name, 200 durability, one quality level and weight 2, while
            // the game hammer checked below keeps its own values.
            Assert.Equal(("$pe_hammer", 200f, 200f, 1, 2f), (shared.m_name, shared.m_maxDurability, hammer.m_itemData.m_durability, shared.m_maxQuality, shared.m_weight));
            Assert.Equal("PowerElec_Icon_hammer", shared.m_icons[0].name);
            // The drop prefab is the clone itself, so a dropped hammer stays this item.
            Assert.Same(hammer.gameObject, hammer.m_itemData.m_dropPrefab);
            Assert.NotNull(hammer.transform.Find("attach/PowerElecHammerModel"));
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item == hammer);
            Assert.Equal("forge", recipe.m_craftingStation.name);
            Assert.Equal("Wood 5, Copper 2, SurtlingCore 1", string.Join(", ", recipe.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount)));
            ItemDrop.ItemData.SharedData game = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal(("$item_hammer", 100f, "_HammerPieceTable"), (game.m_name, game.m_maxDurability, game.m_buildPieces.name));
        }

        [Fact]
        public void Register_BuildsElevenPiecesWithCostsModelsAndTints()
        {
            using var world = new World();
            GameObject[] pieces = BuildMenu();
            Assert.Equal(new[] { "PowerElec_WindTurbine", "PowerElec_Pendant", "PowerElec_GardenLamp", "PowerElec_Heater", "PowerElec_WallLamp",
                "PowerElec_Pendant_Blue", "PowerElec_GardenLamp_Blue", "PowerElec_WallLamp_Blue", "PowerElec_Pendant_Green",
                "PowerElec_GardenLamp_Green", "PowerElec_WallLamp_Green" }, pieces.Select(p => p.name));
            Piece green = pieces[10].GetComponent<Piece>();
            Assert.Equal("Green Wall Lamp", Localization.instance.Localize(green.m_name));
            Assert.Equal("Wood 2, Copper 1, Guck 2", string.Join(", ", green.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount)));
            Assert.Equal("piece_workbench", green.m_craftingStation.name);
            // Index 5 is the blue pendant: blue core and glow replace amber, and the renderers
            // come in the order glow, iron, copper, core.
            Assert.Equal(new[] { "PowerElec_BlueGlow_011", "PowerElec_Iron_011", "PowerElec_Copper_011", "PowerElec_BlueCore_011" }, Materials(pieces[5]));
            Assert.Contains("PowerElec_GreenCore_011", Materials(pieces[9]));
            // Index 9 is the green garden lamp, which must keep no amber material.
            Assert.DoesNotContain("PowerElec_Amber_011", Materials(pieces[9]));
            Assert.All(pieces, p => Assert.NotNull(p.GetComponent<Piece>().m_icon));
            Assert.Equal(1500f, pieces[0].GetComponent<WearNTear>().m_health);
            Assert.NotNull(pieces[0].GetComponent<WindGenerator>());
            // Index 3 is the heater, which gets no LampSettings.
            Assert.Null(pieces[3].GetComponent<LampSettings>());
            Assert.Contains("height matched to native piece_dvergr_lantern_pole: 2.900m", world.Log.ToString());
            Assert.Contains("Power Elec ready", world.Log.ToString());
        }

        [Fact]
        public void Register_WithAGamePrefabMissing_LogsTheErrorAndRegistersNothing()
        {
            // Removing Guck, the green variants' colour item, before load must make the whole
            // registration fail.
            using var world = new World(beforeLoad: w => ZNetScene.instance.m_prefabs.RemoveAll(p => p.name == "Guck"));
            Assert.Contains("Power Elec registration failed", world.Log.ToString());
            Assert.Contains("Required vanilla prefab not found: Guck", world.Log.ToString());
            Assert.Null(ObjectDB.instance.GetItemPrefab(PowerElecPlugin.HammerName));
            // Neither the hammer nor the piece table may remain after the failure.
            Assert.Null(PieceManager.Instance.GetPieceTable(PowerElecPlugin.TableName));
        }

        [Fact]
        public void Headless_RegistersEveryPieceWithoutGraphicsAndStillDistributesPower()
        {
            using var world = new World(headless: true);
            GameObject[] pieces = BuildMenu();
            Assert.Equal(11, pieces.Length);
            // Every renderer must be both disabled and without a material.
            Assert.All(pieces.SelectMany(p => p.GetComponentsInChildren<MeshRenderer>(true)), r => Assert.False(r.enabled || r.sharedMaterial));
            Assert.Null(world.Plugin.GetComponent<LampSettingsUI>());
            Assert.Empty(pieces.SelectMany(p => p.GetComponentsInChildren<Light>(true)));
            world.Turbine();
            GameObject heater = world.Place("PowerElec_Heater", 5);
            World.Wait(4);
            // The heat zone still switches on with no graphics present.
            Assert.True(heater.transform.Find("PowerElecModel/PoweredHeat").gameObject.activeSelf);
        }
    }
}
