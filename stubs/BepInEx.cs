// Stand-in for BepInEx, the plugin loader: the plugin attribute and base class, a log that prints
// to standard output, and a config file that is really read and written.
using System.Globalization;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Logger = new ManualLogSource(info.Name);
            // The path is relative to the working directory here; BepInEx puts config files in its
            // config folder under the game's root.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new();
        private readonly Dictionary<(string, string), string> read = new();

        public event EventHandler<SettingChangedEventArgs>? SettingChanged;

        public ConfigFile(string configPath)
        {
            path = configPath;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var eq)
                    read[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (read.TryGetValue((section, key), out var text)) entry.SetSerializedValue(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        private void Save()
        {
            var text = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.Section))
            {
                text.Append($"[{section.Key}]\n");
                foreach (var entry in section)
                {
                    // Only the description and the value are written here; BepInEx also writes the
                    // setting's type, default value and acceptable values as comment lines.
                    foreach (var line in entry.Description.Description.Split('\n')) text.Append($"\n## {line}");
                    text.Append($"\n{entry.Key} = {entry.GetSerializedValue()}\n");
                }
                text.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, text.ToString());
        }
    }

    public sealed class SettingChangedEventArgs(ConfigEntryBase changedSetting) : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; } = changedSetting;
    }

    public abstract class ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
    {
        public ConfigFile ConfigFile { get; } = file;
        public string Section { get; } = section;
        public string Key { get; } = key;
        public object DefaultValue { get; } = defaultValue;
        public ConfigDescription Description { get; } = description;
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => BoxedValue switch
        {
            float f => f.ToString(CultureInfo.InvariantCulture),
            bool b => b ? "true" : "false",
            var v => v.ToString()!,
        };

        // A value that can't be read keeps the current one.
        public void SetSerializedValue(string value)
        {
            // Only bool, float, shortcut and enum values are read here; any other type keeps its
            // default, where BepInEx converts every type it has a converter for, such as int or
            // string.
            object? parsed = DefaultValue switch
            {
                bool => bool.TryParse(value, out var b) ? b : null,
                float => float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : null,
                KeyboardShortcut => Enum.TryParse<KeyCode>(value, true, out var k) ? new KeyboardShortcut(k) : null,
                Enum => Enum.TryParse(DefaultValue.GetType(), value, true, out var e) ? e : null,
                _ => null,
            };
            if (parsed != null) BoxedValue = parsed;
        }
    }

    public sealed class ConfigEntry<T>(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        : ConfigEntryBase(file, section, key, defaultValue!, description)
    {
        private T current = defaultValue;

        // Clamped to the description's range; a real change saves the file and raises SettingChanged.
        public T Value
        {
            get => current;
            set
            {
                var clamped = Description.AcceptableValues is { } range ? (T)range.Clamp(value!) : value;
                if (Equals(current, clamped)) return;
                current = clamped;
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => current!; set => Value = (T)value; }
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    /// <summary>
    /// Only a main key here; BepInEx's KeyboardShortcut also takes modifier keys, and IsDown
    /// requires them to be held.
    /// </summary>
    public readonly struct KeyboardShortcut(KeyCode mainKey)
    {
        public KeyCode MainKey { get; } = mainKey;
        public bool IsDown() => Input.GetKeyDown(MainKey);
        public override string ToString() => MainKey.ToString();
    }
}
