/*
 * Builds a fresh game world for each test, with the plugin loaded against its own temporary config
 * folder and the console redirected into Log, and tears it all down on Dispose. The constructor's
 * order matters: the config path and file are set before the plugin loads so it reads them,
 * beforeLoad runs after the game starts but before the plugin, and one frame runs once vanilla
 * prefabs are raised. The static helpers drive the local player, the GUI and frames. Parallel
 * tests are disabled because the console and config path are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerElec.Tests
{
    /// <summary>The game with the plugin loaded as the example host joins them, in a config folder
    /// of its own, with the console captured as the log.</summary>
    internal sealed class World : IDisposable
    {
        /// <summary>
        /// A unique folder per instance keeps one test's config from reaching the next.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "powerelec-" + Guid.NewGuid().ToString("N"));
        private readonly TextWriter console = Console.Out;
        internal readonly StringWriter Log = new StringWriter();

        internal World(bool headless = false, string config = null, Action<World> beforeLoad = null)
        {
            Directory.CreateDirectory(folder);
            Paths.ConfigPath = folder;
            if (config != null) File.WriteAllText(ConfigFile, config);
            Console.SetOut(Log);
            GameWorld.Start(headless);
            beforeLoad?.Invoke(this);
            Chainloader.Load(typeof(PowerElecPlugin));
            PrefabManager.RaiseVanillaPrefabsAvailable();
            Engine.Frame(0.1f);
        }

        internal string ConfigFile => Path.Combine(folder, PowerElecPlugin.Id + ".cfg");
        internal PowerElecPlugin Plugin => PowerElecPlugin.Instance;
        internal static Player Player => Player.m_localPlayer;
        internal static string Drawn => string.Join("\n", GUI.Drawn);

        internal GameObject Place(string prefab, float x, float y = 0f, float z = 0f) => GameWorld.Place(prefab, new Vector3(x, y, z));
        /// <summary>
        /// Steps 0.1-second frames with 0.05 of slack against float drift; Wait(.2f) runs two
        /// frames (t = 0 and 0.1), and anything at or below 0.05 runs none.
        /// </summary>
        internal static void Wait(float seconds) { for (float t = 0; t < seconds - .05f; t += .1f) Engine.Frame(.1f); }
        internal static void Walk(float x) { Player.transform.position = new Vector3(x, 0, 0); Engine.Frame(.1f); }
        internal static bool Use(GameObject piece) => piece.GetComponent<Interactable>().Interact(Player, false, false);
        internal static void Click(string label) { GUI.Click(label); Wait(.2f); }
        internal static Light Lamp(GameObject piece) => piece.GetComponentsInChildren<Light>(true).Single();
        /// <summary>
        /// Searches inactive children too, so a switched-off lamp is found and reports false rather
        /// than being missed.
        /// </summary>
        internal static bool Lit(GameObject piece) => piece.GetComponentsInChildren<Light>(true).Any(l => l.isActiveAndEnabled);
        internal static string Hover(GameObject piece) => piece.GetComponent<Hoverable>().GetHoverText();

        /// <summary>A turbine at the origin in a wind of 0.8, sampled.</summary>
        internal GameObject Turbine()
        {
            GameObject turbine = Place("PowerElec_WindTurbine", 0);
            EnvMan.instance.SetWindIntensity(.8f);
            return turbine;
        }

        public void Dispose()
        {
            // The engine is reset before the console is restored, so output during teardown still
            // goes to Log.
            Engine.Reset();
            Console.SetOut(console);
            Directory.Delete(folder, true);
        }
    }
}
