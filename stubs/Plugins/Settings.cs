// Replacement of Plugin.Settings (not served here): values kept as key=value lines in a file; the path comes from QUABEVIK_SETTINGS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>
        /// In this stub the values live in a plain text file, at the path named by
        /// QUABEVIK_SETTINGS or else under the local application data folder; Plugin.Settings
        /// itself keeps them in each platform's own preference store.
        /// </summary>
        private static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new FileSettings(
            Environment.GetEnvironmentVariable("QUABEVIK_SETTINGS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuabeVik", "settings.txt")));

        public static ISettings Current => current.Value;
    }

    /// <summary>
    /// Each value is stored as invariant text, one "key=value" line a key, and the file is rewritten on every change.
    /// </summary>
    internal class FileSettings : ISettings
    {
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public FileSettings(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var index = line.IndexOf('=');
                    if (index > 0)
                    {
                        values[line.Substring(0, index)] = Uri.UnescapeDataString(line.Substring(index + 1));
                    }
                }
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (values)
            {
                values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                var lines = new List<string>();
                foreach (var pair in values)
                {
                    lines.Add(pair.Key + "=" + Uri.EscapeDataString(pair.Value ?? ""));
                }
                File.WriteAllLines(path, lines);
                return true;
            }
        }
    }
}
