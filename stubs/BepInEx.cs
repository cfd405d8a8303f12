// Stand-in for the BepInEx loader: a plain replacement, not BepInEx itself, with the plug-in
// attributes, BaseUnityPlugin with its settings file, the configuration classes and a small
// chainloader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
        }

        public string GUID { get; }
    }

    /// <summary>Held as declared.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string dependencyGUID)
        {
            DependencyGUID = dependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            // Named after the plug-in's own GUID, under the current folder, as the loader names it.
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", guid + ".cfg"));
        }

        public ConfigFile Config { get; }
    }

    /// <summary>The loader's part: it puts the plug-ins on one manager object.</summary>
    public static class Chainloader
    {
        /// <summary>Adds each plug-in in the assembly to a new manager object, which runs its Awake.</summary>
        public static void LoadPlugins(Assembly assembly)
        {
            var manager = new GameObject("BepInEx_Manager");
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(BaseUnityPlugin)) && !type.IsAbstract &&
                    type.GetCustomAttribute<BepInPlugin>() != null)
                    manager.AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    ///   A settings file: lines of "Key = value" under "[Section]", each after its "## description".
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        // The values as text, by section and key: first as the file has them, then as bound.
        private readonly Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();
        private readonly List<(string Section, string Key, string Description)> bound =
            new List<(string Section, string Key, string Description)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;

            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0)
                    values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        ///   The value in the file where there is one, else the default, kept within the acceptable
        ///   values; the file is written again so that it holds every bound setting.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = values.TryGetValue((section, key), out string text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            if (configDescription.AcceptableValues != null)
                value = (T)configDescription.AcceptableValues.Clamp(value);

            values[(section, key)] = Convert.ToString(value, CultureInfo.InvariantCulture);
            bound.Add((section, key, configDescription.Description));
            Save();
            return new ConfigEntry<T>(value);
        }

        private void Save()
        {
            var file = new StringBuilder();
            foreach (var group in bound.GroupBy(entry => entry.Section))
            {
                file.AppendLine($"[{group.Key}]").AppendLine();
                foreach (var entry in group)
                    file.AppendLine("## " + entry.Description).AppendLine($"{entry.Key} = {values[(group.Key, entry.Key)]}").AppendLine();
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString());
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T minValue;
        private readonly T maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        internal override object Clamp(object value)
        {
            var given = (T)value;
            return given.CompareTo(minValue) < 0 ? minValue : given.CompareTo(maxValue) > 0 ? maxValue : given;
        }
    }
}
