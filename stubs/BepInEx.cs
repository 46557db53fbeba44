// Stand-in for the BepInEx plug-in loader: the plug-in attribute, the plug-in base class with its
// settings and log, and settings read from BepInEx/config/<plug-in Id>.cfg under the working
// directory, in the loader's plain form ("[Section]", then "Key = value" lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
namespace BepInEx {
    public sealed class BepInPlugin : Attribute {
        public readonly string GUID, Name;
        /// <summary>
        /// The version argument is dropped here. The loader's attribute keeps it, parsed, as
        /// Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }
    public class BaseUnityPlugin : MonoBehaviour {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin() {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg")); Logger = new ManualLogSource(info.Name);
        }
    }
}
namespace BepInEx.Logging {
    public sealed class ManualLogSource {
        readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogError(object data) { Log("Error", data); }
        void Log(string level, object data) { Console.WriteLine("[" + level + ": " + source + "] " + data); }
    }
}
namespace BepInEx.Configuration {
    public sealed class ConfigFile {
        readonly Dictionary<string, string> values = new();
        /// <summary>
        /// The file is read only once, here. The loader's ConfigFile also writes bound entries with
        /// their defaults back into the file.
        /// </summary>
        public ConfigFile(string path) {
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var line in File.ReadAllLines(path)) {
                var trimmed = line.Trim(); var parts = trimmed.Split('=', 2);
                if (trimmed.StartsWith('[') && trimmed.EndsWith(']')) section = trimmed[1..^1];
                else if (parts.Length == 2 && !trimmed.StartsWith('#')) values[section + "." + parts[0].Trim()] = parts[1].Trim();
            }
        }
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) { return Bind(section, key, defaultValue, new ConfigDescription(description)); }
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) {
            var entry = new ConfigEntry<T>(description);
            entry.Value = values.TryGetValue(section + "." + key, out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            return entry;
        }
    }
    public sealed class ConfigDescription {
        internal readonly AcceptableValueBase AcceptableValues;
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { AcceptableValues = acceptableValues; }
    }
    public abstract class AcceptableValueBase { internal abstract object Clamp(object value); }
    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
        readonly T minimum, maximum;
        public AcceptableValueRange(T minValue, T maxValue) { minimum = minValue; maximum = maxValue; }
        internal override object Clamp(object value) { return minimum.CompareTo(value) > 0 ? minimum : maximum.CompareTo(value) < 0 ? maximum : value; }
    }
    public sealed class ConfigEntry<T> {
        readonly ConfigDescription description;
        T value;
        internal ConfigEntry(ConfigDescription description) { this.description = description; }
        public T Value { get => value; set => this.value = description.AcceptableValues == null ? value : (T)description.AcceptableValues.Clamp(value); }
    }
}
