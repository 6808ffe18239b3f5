// Stand-in for the BepInEx mod loader's settings: a value the user wrote in the file wins over the
// default, and the file is written anew with every bound setting whenever one is bound or set.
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
        readonly string path;
        readonly Dictionary<string, string> written = new Dictionary<string, string>();
        readonly List<(string section, string key, ConfigDescription description, Func<object> value)> bound =
            new List<(string, string, ConfigDescription, Func<object>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (var raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("["))
                    section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && eq > 0)
                    written[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T>(this, defaultValue);
            if (written.TryGetValue(section + "." + key, out var text))
            {
                // A value that can't be read keeps the default.
                try
                {
                    entry.value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text)
                        : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
            }
            bound.Add((section, key, configDescription, () => entry.Value));
            Save();
            return entry;
        }

        internal void Save()
        {
            var text = new StringBuilder();
            // Only settings that have been bound are written, so a key read from the file but
            // never bound is gone after the next save; BepInEx keeps such orphaned entries and
            // writes them back.
            foreach (var group in bound.GroupBy(b => b.section))
            {
                text.AppendLine("[" + group.Key + "]").AppendLine();
                foreach (var (_, key, description, value) in group)
                {
                    if (description != null)
                        text.AppendLine("## " + description.Description);
                    if (description?.AcceptableValues != null)
                        text.AppendLine("# Acceptable values: " + description.AcceptableValues);
                    // Each setting gets only its description, acceptable values and "key = value";
                    // BepInEx also writes the setting's type and default value.
                    text.AppendLine(key + " = " + value()).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    public sealed class ConfigEntry<T>
    {
        readonly ConfigFile file;
        internal T value;

        internal ConfigEntry(ConfigFile file, T defaultValue)
        {
            this.file = file;
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                // The value is stored exactly as given; BepInEx first passes it through the
                // description's acceptable values, so a value outside an AcceptableValueList
                // becomes the list's first item.
                this.value = value;
                file.Save();
            }
        }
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

    public abstract class AcceptableValueBase { }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        readonly T[] values;

        public AcceptableValueList(params T[] acceptableValues) => values = acceptableValues;

        public override string ToString() => string.Join(", ", values);
    }
}
