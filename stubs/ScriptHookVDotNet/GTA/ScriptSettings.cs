// Stand-in for the game's script host API: GTA.ScriptSettings, an ini file read and written.
// Section and key names are case-insensitive; values are written invariant (bools as True/False).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GTA
{
    public sealed class ScriptSettings
    {
        readonly string path;
        readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

        ScriptSettings(string path) { this.path = path; }

        /// <summary>The script names its files with backslashes; they are taken relative to the game's folder.</summary>
        internal static string LocalPath(string path) => path.Replace('\\', Path.DirectorySeparatorChar);

        public static ScriptSettings Load(string filename)
        {
            var settings = new ScriptSettings(LocalPath(filename));
            if (!File.Exists(settings.path)) return settings;
            string section = "";
            foreach (string raw in File.ReadAllLines(settings.path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("//")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); settings.Section(section, true); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                settings.Put(section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
            return settings;
        }

        List<KeyValuePair<string, string>> Section(string name, bool create)
        {
            foreach (var s in sections) if (string.Equals(s.Key, name, StringComparison.OrdinalIgnoreCase)) return s.Value;
            if (!create) return null;
            var list = new List<KeyValuePair<string, string>>();
            sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, list));
            return list;
        }

        void Put(string section, string key, string value)
        {
            var list = Section(section, true);
            int i = list.FindIndex(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) list[i] = new KeyValuePair<string, string>(list[i].Key, value);
            else list.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>The value, or the default when the key is missing or does not convert to T.</summary>
        public T GetValue<T>(string section, string name, T defaultvalue)
        {
            var list = Section(section, false);
            int i = list?.FindIndex(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) ?? -1;
            if (i < 0) return defaultvalue;
            string text = list[i].Value;
            try
            {
                if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), text, true);
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception) { return defaultvalue; }
        }

        public void SetValue<T>(string section, string name, T value) =>
            Put(section, name, Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");

        /// <summary>Writes the file (its folder is created if missing): each section, its keys, a blank line.</summary>
        public bool Save()
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            var lines = new List<string>();
            foreach (var s in sections)
            {
                if (s.Key != "") lines.Add("[" + s.Key + "]");
                lines.AddRange(s.Value.Select(kv => kv.Key + "=" + kv.Value));
                lines.Add("");
            }
            File.WriteAllLines(path, lines);
            return true;
        }
    }
}
