// Stand-in for the BepInEx loader, which can't be had here: plugin attributes, a read-only config file and a
// chainloader that the host starts, with only the members that the plugins, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>The plugin's config file is BepInEx/config/GUID.cfg under the working directory.</summary>
        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    /// <summary>Reads "key = value" lines under "[section]" headers; it writes nothing.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && !line.StartsWith("#")) _values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// The description is dropped here; BepInEx keeps it and writes it with the entry into the
        /// .cfg file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            new ConfigEntry<T>
            {
                Value = _values.TryGetValue(section + "\n" + key, out string text)
                    ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                    : defaultValue
            };
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static GameObject _manager;

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Loads the [BepInPlugin] classes of the assemblies, each after those of its dependencies that are present:
        /// adds it to the manager object, records it and calls its Awake.
        /// </summary>
        public static void Start(params Assembly[] assemblies)
        {
            _manager ??= new GameObject("BepInEx_Manager");
            List<Type> pending = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.GetCustomAttribute<BepInPlugin>() != null)
                .ToList();
            var present = new HashSet<string>(pending.Select(t => t.GetCustomAttribute<BepInPlugin>().GUID));
            while (pending.Count > 0)
            {
                // A dependency that is absent from the given assemblies counts as met here,
                // whether hard or soft. BepInEx does not load a plugin whose hard dependency is
                // missing.
                Type next = pending.FirstOrDefault(t => t.GetCustomAttributes<BepInDependency>()
                    .All(d => !present.Contains(d.DependencyGUID) || PluginInfos.ContainsKey(d.DependencyGUID))) ?? pending[0];
                pending.Remove(next);
                var metadata = next.GetCustomAttribute<BepInPlugin>();
                Console.WriteLine($"[Info   :   BepInEx] Loading [{metadata.Name} {metadata.Version}]");
                var plugin = (BaseUnityPlugin)_manager.AddComponent(next);
                PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata, Instance = plugin };
                // Awake is called here by reflection after AddComponent; in Unity, AddComponent
                // runs Awake itself.
                next.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
            }
        }
    }
}
