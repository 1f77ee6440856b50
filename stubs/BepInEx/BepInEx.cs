// Stand-in for the BepInEx mod loader (not BepInEx itself): the plugin attributes, a plugin base
// with its config file and logger, a config file that reads and writes "<guid>.cfg" and clamps values
// to their range, and a loader that starts a plugin on a new GameObject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; } public string Name { get; }
        /// <summary>
        /// The version argument is ignored here, whereas BepInEx keeps it as the plugin's Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// Both arguments are ignored, so no dependency is checked. BepInEx refuses to load a
        /// plugin whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string guid, string minimumVersion) { }
    }

    public static class Paths
    {
        /// <summary>Where plugins' config files live: BepInEx/config under the working folder.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public BepInPlugin Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            Info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"));
            Logger = new ManualLogSource(Info.Name);
        }
    }

    namespace Bootstrap
    {
        public static class Chainloader
        {
            /// <summary>Starts a plugin the way the loader does: a component on the manager object.</summary>
            public static BaseUnityPlugin Load(Type pluginType)
            {
                return (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(pluginType);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        /// <summary>
        /// Writes straight to the console, whereas BepInEx hands log events to its log listeners.
        /// </summary>
        private void Log(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + source.PadLeft(10) + "] " + data); }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogError(object data) { Log("Error", data); }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string Describe();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; } public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value)
        {
            T v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }
        public override string Describe() { return "# Acceptable value range: From " + Text(MinValue) + " to " + Text(MaxValue); }
        internal static string Text(object v) { return Convert.ToString(v, CultureInfo.InvariantCulture); }
    }

    public sealed class ConfigDescription
    {
        public string Description { get; } public AcceptableValueBase AcceptableValues { get; }
        /// <summary>
        /// Tags are dropped here, whereas BepInEx keeps them in the description's Tags.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; } public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public object DefaultValue { get; internal set; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        internal ConfigFile File;
        /// <summary>Every value is clamped to the acceptable range, and each change saves the file.</summary>
        public T Value
        {
            get { return value; }
            set { this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value); File?.Save(); }
        }
        public override object BoxedValue { get { return Value; } }
    }

    /// <summary>A plugin's settings file: "[Section]" headers and "Key = value" lines.</summary>
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> orphans = new Dictionary<(string, string), string>();
        public string ConfigFilePath { get; }

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!System.IO.File.Exists(path)) return;
            string section = "";
            foreach (string raw in System.IO.File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                    orphans[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key twice adds a second entry here, whereas BepInEx returns
        /// the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, DefaultValue = defaultValue, Description = configDescription ?? new ConfigDescription("") };
            entry.Value = defaultValue;
            if (orphans.TryGetValue((section, key), out string text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
                orphans.Remove((section, key));
            }
            entries.Add(entry);
            entry.File = this;
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (ConfigEntryBase e in group)
                {
                    lines.Add("");
                    lines.Add("## " + e.Description.Description);
                    lines.Add("# Setting type: " + e.DefaultValue.GetType().Name);
                    lines.Add("# Default value: " + AcceptableValueRange<int>.Text(e.DefaultValue));
                    if (e.Description.AcceptableValues != null) lines.Add(e.Description.AcceptableValues.Describe());
                    lines.Add(e.Key + " = " + AcceptableValueRange<int>.Text(e.BoxedValue));
                }
                lines.Add("");
            }
            foreach (var o in orphans) lines.Add("[" + o.Key.Item1 + "]\n" + o.Key.Item2 + " = " + o.Value + "\n");
            System.IO.File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
