// Stand-in for the BepInEx mod loader: not BepInEx, only the plug-in attribute, the base class with
// what the loader gives a plug-in (its info, a log source and a settings file), the log and the
// settings file that the plug-in calls.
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
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    public sealed class PluginInfo
    {
        internal PluginInfo(BepInPlugin metadata)
        {
            Metadata = metadata;
        }

        public BepInPlugin Metadata { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // What the loader gives the plug-in when it is created, before its Awake.
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo(metadata);
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", metadata.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    // Prints each message as one line on standard output, as [Level:Source] text.
    public sealed class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    // A settings file of [Section] headers and Key = Value lines; every bound entry is written back
    // with its description as a comment.
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private Dictionary<string, string> values;

        public ConfigFile(string path)
        {
            this.path = path;
            values = Read();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(section, key, defaultValue, description);
            Load(entry);
            entries.Add(entry);
            Save();
            return entry;
        }

        // Reads the file again and sets each bound entry's value from it.
        public void Reload()
        {
            values = Read();
            entries.ForEach(Load);
        }

        private void Load(ConfigEntryBase entry)
        {
            if (values.TryGetValue(entry.Section + "." + entry.Key, out string text))
            {
                entry.SetText(text);
            }
        }

        private Dictionary<string, string> Read()
        {
            Dictionary<string, string> read = new Dictionary<string, string>();
            if (!File.Exists(path))
            {
                return read;
            }

            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    read[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }

            return read;
        }

        private void Save()
        {
            // Each bound entry gets only a [Section] header, a ## description and a Key = Value
            // line, and keys that are in the file but not bound are dropped; BepInEx also writes a
            // file header and type, default and range comments, and keeps the values of unbound
            // keys.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using StreamWriter writer = new StreamWriter(path);
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(entry => entry.Section))
            {
                writer.WriteLine($"[{section.Key}]");
                foreach (ConfigEntryBase entry in section)
                {
                    writer.WriteLine();
                    writer.WriteLine($"## {entry.Description.Description}");
                    writer.WriteLine($"{entry.Key} = {entry.GetText()}");
                }

                writer.WriteLine();
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        internal string Section { get; }

        internal string Key { get; }

        internal ConfigDescription Description { get; }

        internal abstract string GetText();

        internal abstract void SetText(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description)
        {
            Value = defaultValue;
        }

        public event EventHandler SettingChanged;

        // Setting the value clamps it to the acceptable values and raises SettingChanged when it changes.
        public T Value
        {
            get => value;
            set
            {
                T clamped = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                if (EqualityComparer<T>.Default.Equals(clamped, this.value))
                {
                    return;
                }

                this.value = clamped;
                // Setting Value never writes the file here, unlike BepInEx, whose config file
                // saves on every change by default.
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string GetText() => Convert.ToString(value, CultureInfo.InvariantCulture);

        // Text that does not convert to T leaves the value as it is.
        internal override void SetText(string text)
        {
            // Only a FormatException is caught, and silently, so an overflowing number throws;
            // BepInEx ignores any value that does not parse and logs a warning about it.
            try
            {
                Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
        }
    }

    public sealed class ConfigDescription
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
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min;
        private readonly T max;

        public AcceptableValueRange(T min, T max)
        {
            // There is no check that min is below max, unlike BepInEx, which throws an
            // ArgumentException when it is not.
            this.min = min;
            this.max = max;
        }

        public override object Clamp(object value)
        {
            T given = (T)value;
            return given.CompareTo(min) < 0 ? min : given.CompareTo(max) > 0 ? max : given;
        }
    }
}
