// Stand-in for BepInEx, the plugin loader: BaseUnityPlugin with its Logger, Config and Info, the plugin
// attributes, config files and keyboard shortcuts. The chainloader itself is the host's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// Both arguments are dropped in this stub, while BepInEx keeps the GUID and flags and its
        /// chainloader uses them to order plugins and skip ones whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { }
    }

    public static class Paths
    {
        /// <summary>The folder of the plugins' config files; the host sets it.</summary>
        public static string ConfigPath = "config";
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }

        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        /// <summary>
        /// Lines go straight to the console here; BepInEx hands them to its log listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}: {SourceName}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only changes the field; in BepInEx it also raises SettingChanged and
        /// can save the file.
        /// </summary>
        public T Value { get; set; }
    }

    // <file>: [Section] lines, then "## description" and "Key = value" for each entry
    public class ConfigFile
    {
        private readonly string path;
        private readonly string[] lines;
        private readonly List<(string section, string key, string value, string description)> entries =
            new List<(string, string, string, string)>();

        public ConfigFile(string path, bool saveOnInit)
        {
            this.path = path;
            lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string text = Read(section, key) ?? (defaultValue is KeyboardShortcut k ? k.MainKey.ToString() : defaultValue.ToString().ToLowerInvariant());
            entries.Add((section, key, text, description));
            Save();
            object value = typeof(T) == typeof(KeyboardShortcut)
                ? new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text, true))
                : Convert.ChangeType(text, typeof(T));
            return new ConfigEntry<T> { Value = (T)value };
        }

        private string Read(string section, string key)
        {
            string current = null;
            foreach (string line in lines.Select(l => l.Trim()))
            {
                if (line.StartsWith("[")) current = line.Trim('[', ']');
                else if (current == section && !line.StartsWith("#") && line.Contains("=") && line.Split('=')[0].Trim() == key)
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return null;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var e in group) lines.AddRange(new[] { "", "## " + e.description, e.key + " = " + e.value, "" });
            }
            File.WriteAllLines(path, lines);
        }
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        /// <summary>
        /// Modifiers are dropped here and IsDown checks only the main key, while BepInEx's shortcut
        /// needs its modifiers held too.
        /// </summary>
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; }
        public bool IsDown() => Input.GetKeyDown(MainKey);
        public override string ToString() => MainKey.ToString();
    }
}
