// Stand-in for BepInEx 5's configuration: a .cfg file of [Section] and Key = Value lines, read when
// opened and written again on every Bind and every change of a value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        // Every value by section and key, as text, in the order first seen.
        private readonly List<KeyValuePair<string, string>> _order = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _descriptions = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    Put(section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Each call here builds a new entry, even for a key that is already bound, whereas BepInEx
        /// returns the entry it already holds for that key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            _descriptions[section + "\n" + key] = configDescription?.Description;
            string text;
            T value = _values.TryGetValue(section + "\n" + key, out text) ? Parse(text, defaultValue) : defaultValue;
            return new ConfigEntry<T>(this, section, key, value, configDescription?.AcceptableValues);
        }

        internal void Set(string section, string key, object value)
        {
            Put(section, key, Convert.ToString(value, CultureInfo.InvariantCulture));
            var sb = new StringBuilder();
            foreach (var group in _order.GroupBy(p => p.Key))
            {
                sb.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var p in group)
                {
                    string id = p.Key + "\n" + p.Value, description;
                    if (_descriptions.TryGetValue(id, out description) && description != null)
                        sb.Append("## ").Append(description).Append('\n');
                    // The file written here holds only a description line above each key, without
                    // the setting-type and default-value comments that BepInEx writes.
                    sb.Append(p.Value).Append(" = ").Append(_values[id]).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, sb.ToString());
        }

        private void Put(string section, string key, string text)
        {
            string id = section + "\n" + key;
            if (!_values.ContainsKey(id)) _order.Add(new KeyValuePair<string, string>(section, key));
            _values[id] = text;
        }

        private static T Parse<T>(string text, T fallback)
        {
            try
            {
                if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), text, true);
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception) { return fallback; }
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private readonly string _section, _key;
        private readonly AcceptableValueBase _acceptable;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value, AcceptableValueBase acceptable)
        {
            _file = file;
            _section = section;
            _key = key;
            _acceptable = acceptable;
            Value = value;
        }

        /// <summary>
        /// Setting a value here raises no SettingChanged event, unlike BepInEx's ConfigEntry.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            {
                _value = _acceptable != null ? (T)_acceptable.Clamp(value) : value;
                _file.Set(_section, _key, _value);
            }
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        /// <summary>
        /// BepInEx throws when MinValue is not below MaxValue; this stub accepts any pair.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }
}
