// The host's part: starts the stand-in game, loads the plugin the way BepInEx does, raises Jotunn's
// "vanilla prefabs available", then plays the player from one typed action a line and prints what
// the player would see. "-nographics" starts it as a headless server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using PowerElec;
using UnityEngine;

/// <summary>
/// Keeps one piece of state across commands, the placed list. Every numbered argument is a 1-based
/// index into that list, and all number parsing relies on the invariant culture set at the start of
/// Main.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Each frame advances the game by a tenth of a second. Wait counts its frames in these steps,
    /// and walk, use, slide, key and click step the world before they print.
    /// </summary>
    private const float Step = 0.1f;
    private const string Usage = "usage: hammer | place <prefab> <x> <y> <z> | remove <n> | wind <0..1> | wait <seconds> | hover <n> | look <n>"
        + " | walk <x> <y> <z> | use <n> | slide <percent> | click <label> | key <name> | screen | ward <x> <y> <z> <radius>";
    /// <summary>
    /// Pieces in the order they were placed. Remove destroys the object but keeps its slot, so
    /// later pieces keep their numbers and a removed number reports "no piece".
    /// </summary>
    private static readonly List<GameObject> placed = new List<GameObject>();

    private static void Main(string[] args)
    {
        // Both the process default and the current thread get the invariant culture. Typed numbers
        // then parse, and vectors and floats print, with a dot whatever the machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Start builds the singletons and game prefabs that the plugin and every command look up,
        // so it must run first. Headless mode also leaves Player.m_localPlayer unset.
        GameWorld.Start(args.Contains("-nographics"));
        Chainloader.Load(typeof(PowerElecPlugin));
        PrefabManager.RaiseVanillaPrefabsAvailable();
        Engine.Frame(Step);
        string line;
        // Reads until end of input, where ReadLine gives null.
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so runs of spaces count as one separator and a blank line
            // is skipped.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // Run returns false for an unknown verb or a wrong word count. A number that fails to
            // parse or overflows also prints the usage, while an ArgumentException (a bad piece
            // number or key name) prints its own message. Any other exception ends the program.
            try { if (!Run(words)) Console.WriteLine(Usage); }
            catch (Exception e) when (e is FormatException || e is OverflowException) { Console.WriteLine(Usage); }
            catch (ArgumentException e) { Console.WriteLine(e.Message); }
        }
    }

    private static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }
    /// <summary>
    /// Reads three consecutive words as x, y and z: for "place lamp 1 2 3", At(w, 2) gives (1, 2,
    /// 3). Each caller checks the word count first.
    /// </summary>
    private static Vector3 At(string[] w, int from) { return new Vector3(Number(w[from]), Number(w[from + 1]), Number(w[from + 2])); }
    private static string Text(string s) { return Localization.instance.Localize(s); }
    /// <summary>
    /// Maps a typed 1-based number to its object: "2" gives placed[1]. Unity's bool test is false
    /// for a destroyed object, so a removed or out-of-range number throws "no piece n".
    /// </summary>
    private static GameObject Piece(string word)
    {
        int n = int.Parse(word);
        if (n < 1 || n > placed.Count || !placed[n - 1]) throw new ArgumentException("no piece " + n);
        return placed[n - 1];
    }
    private static void Frame() { Engine.Frame(Step); }

    /// <summary>
    /// Returns true whenever the command was handled, even if it only printed an error. A wrong
    /// word count fails the when clause, falls to default and returns false.
    /// </summary>
    private static bool Run(string[] w)
    {
        // Null on a headless server, which is why walk and use require it in their when clauses.
        Player player = Player.m_localPlayer;
        switch (w[0])
        {
            case "hammer" when w.Length == 1: Hammer(); return true;
            case "place" when w.Length == 5:
                GameObject go = GameWorld.Place(w[1], At(w, 2));
                // A null result, for an unknown name or a prefab without a Piece, adds nothing, so
                // numbering is unchanged.
                if (!go) { Console.WriteLine("no buildable piece named " + w[1]); return true; }
                placed.Add(go);
                Console.WriteLine("placed #" + placed.Count + " " + w[1] + " at " + go.transform.position);
                return true;
            case "remove" when w.Length == 2: UnityEngine.Object.Destroy(Piece(w[1])); Console.WriteLine("removed #" + w[1]); return true;
            // Prints the value read back, which EnvMan clamps to 0..1, so "wind 3" prints wind 1.
            case "wind" when w.Length == 2: EnvMan.instance.SetWindIntensity(Number(w[1])); Console.WriteLine("wind " + EnvMan.instance.GetWindIntensity()); return true;
            case "wait" when w.Length == 2:
                // Half a step is subtracted so the count rounds to the nearest whole step and
                // float drift adds no frame. For example, wait 1 runs 10 frames and wait 0.04 runs
                // none.
                for (float t = 0; t < Number(w[1]) - Step / 2; t += Step) Frame();
                Console.WriteLine("time " + Time.time.ToString("0.0") + " s");
                return true;
            case "hover" when w.Length == 2:
                Hoverable hover = Piece(w[1]).GetComponent<Hoverable>();
                Console.WriteLine(hover == null ? "nothing to hover" : "  " + hover.GetHoverText().Replace("\n", "\n  "));
                return true;
            case "look" when w.Length == 2: Look(Piece(w[1])); return true;
            case "walk" when w.Length == 4 && player: player.transform.position = At(w, 1); Frame(); Console.WriteLine("player at " + player.transform.position); return true;
            case "use" when w.Length == 2 && player:
                Interactable use = Piece(w[1]).GetComponent<Interactable>();
                // Hold and alt are false, as for a single plain press. A piece without an
                // Interactable reports "nothing opened" without any call.
                bool opened = use != null && use.Interact(player, false, false);
                Frame();
                Console.WriteLine(opened ? "opened" : "nothing opened");
                return true;
            case "slide" when w.Length == 2: GUI.Slide(Number(w[1])); Frame(); Console.WriteLine(string.Join("\n", GUI.Drawn.Where(d => d.StartsWith("slider")).DefaultIfEmpty("no slider"))); return true;
            // There is no word-count check: the label is every later word joined by single spaces,
            // so it may contain spaces or be empty.
            case "click": GUI.Click(string.Join(" ", w.Skip(1))); Frame(); Frame(); Console.WriteLine("clicked " + string.Join(" ", w.Skip(1))); return true;
            // Key names match KeyCode members ignoring case. An unknown name throws
            // ArgumentException, which Main prints.
            case "key" when w.Length == 2: Input.Press(Enum.Parse<KeyCode>(w[1], true)); Frame(); Console.WriteLine("pressed " + w[1]); return true;
            case "screen" when w.Length == 1:
                foreach (string drawn in GUI.Drawn) Console.WriteLine("  " + drawn);
                if (GUI.Drawn.Count == 0) Console.WriteLine("  (no panel)");
                Console.WriteLine("input blocked: " + (GUIManager.InputBlocked ? "yes" : "no"));
                return true;
            case "ward" when w.Length == 5: GameWorld.Ward(At(w, 1), Number(w[4])); Console.WriteLine("ward at " + At(w, 1) + " radius " + w[4]); return true;
            default:
                // Reached when walk or use had the right count but there is no player. A headless
                // walk with a wrong count also gets this message instead of the usage.
                if ((w[0] == "walk" || w[0] == "use") && !player) { Console.WriteLine("no local player on a headless server"); return true; }
                return false;
        }
    }

    /// <summary>
    /// Lists each requirement as item name and amount, for example "Wood 2, Stone 1", with "?"
    /// where no item is set.
    /// </summary>
    private static string Costs(Piece.Requirement[] resources)
    {
        return string.Join(", ", resources.Select(r => (r.m_resItem ? r.m_resItem.name : "?") + " " + r.m_amount));
    }
    private static string Icon(Sprite icon) { return icon ? icon.name + " " + icon.texture.width + "x" + icon.texture.height : "none"; }

    /// <summary>
    /// Shows the plugin's hammer beside the game's Hammer prefab, then each build-table piece. It
    /// expects a hammer recipe, an attach child and a crafting station on every piece; a missing
    /// one throws, and Main does not catch that.
    /// </summary>
    private static void Hammer()
    {
        ItemDrop hammer = ObjectDB.instance.GetItemPrefab(PowerElecPlugin.HammerName)?.GetComponent<ItemDrop>();
        if (!hammer) { Console.WriteLine("no electrical hammer registered"); return; }
        ItemDrop.ItemData.SharedData shared = hammer.m_itemData.m_shared;
        Console.WriteLine("equipped " + Text(shared.m_name) + " (" + hammer.name + "): " + Text(shared.m_description));
        Console.WriteLine("  durability " + hammer.m_itemData.m_durability + "/" + shared.m_maxDurability + ", quality " + hammer.m_itemData.m_quality
            + " (max " + shared.m_maxQuality + "), weight " + shared.m_weight + ", icon " + Icon(hammer.m_itemData.GetIcon())
            + ", model parts " + hammer.transform.Find("attach").GetComponentsInChildren<MeshRenderer>(true).Length);
        // The recipe is matched by reference to the hammer's ItemDrop component, not by name.
        Recipe recipe = ObjectDB.instance.m_recipes.Find(r => r.m_item == hammer);
        Console.WriteLine("  recipe at " + (recipe.m_craftingStation ? recipe.m_craftingStation.name : "hand") + ": " + Costs(recipe.m_resources));
        ItemDrop.ItemData.SharedData game = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared;
        Console.WriteLine("  the game's own hammer: " + Text(game.m_name) + ", durability " + game.m_maxDurability + ", builds from " + game.m_buildPieces.name);
        Console.WriteLine("build menu (" + shared.m_buildPieces.m_pieces.Count + " pieces):");
        foreach (GameObject prefab in shared.m_buildPieces.m_pieces)
        {
            Piece piece = prefab.GetComponent<Piece>();
            Console.WriteLine("  " + Text(piece.m_name) + " (" + prefab.name + "): " + Costs(piece.m_resources) + "; at " + piece.m_craftingStation.name
                + "; icon " + Icon(piece.m_icon));
            // Gives one entry per MeshRenderer, inactive children included. Each entry is named
            // without " mesh" and marked "(hidden)" when its renderer is disabled.
            Console.WriteLine("    batches: " + string.Join(", ", prefab.GetComponentsInChildren<MeshRenderer>(true).Select(r =>
                r.gameObject.name.Replace(" mesh", "") + "=" + (r.sharedMaterial ? r.sharedMaterial.name : "no material") + (r.enabled ? "" : " (hidden)"))));
        }
    }

    /// <summary>
    /// Prints every Light, inactive ones included, then the glow and warmth children if present.
    /// The warmth child must carry a SphereCollider.
    /// </summary>
    private static void Look(GameObject go)
    {
        foreach (Light light in go.GetComponentsInChildren<Light>(true))
            Console.WriteLine("  light " + light.name + ": " + (light.isActiveAndEnabled ? "lit" : "dark") + ", intensity " + light.intensity.ToString("0.##")
                + ", range " + light.range.ToString("0.##") + ", colour " + light.color);
        Transform glow = go.transform.Find("PowerElecModel/PoweredGlow"), heat = go.transform.Find("PowerElecModel/PoweredHeat");
        if (glow) Console.WriteLine("  glow " + (glow.gameObject.activeInHierarchy ? "shown" : "hidden"));
        if (heat) Console.WriteLine("  warmth area " + (heat.gameObject.activeInHierarchy ? "active" : "inactive") + ", radius " + heat.GetComponent<SphereCollider>().radius);
    }
}
