// Stand-in for the CAD host's SDK: persistent settings (Rhino.PersistentSettings), kept as a tree
// in the host's settings file. The file is $RHINO_STUB_SETTINGS, else host-settings.txt in the
// working folder; each line is "Node/Child/Key=value". Every change is written at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Rhino
{
    public partial class PersistentSettings
    {
        static PersistentSettings s_root;
        static string s_file;
        readonly SortedDictionary<string, PersistentSettings> m_children = new SortedDictionary<string, PersistentSettings>();
        readonly SortedDictionary<string, string> m_values = new SortedDictionary<string, string>();

        static PersistentSettings Root
        {
            get
            {
                if (s_root == null) Load(Environment.GetEnvironmentVariable("RHINO_STUB_SETTINGS") ?? Path.GetFullPath("host-settings.txt"));
                return s_root;
            }
        }

        /// <summary>Reads the settings file (as the host does when it starts); later changes go to it.</summary>
        public static void Load(string file)
        {
            s_file = file;
            s_root = new PersistentSettings();
            if (!File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var path = line.Substring(0, eq).Split('/');
                var node = s_root;
                for (int i = 0; i < path.Length - 1; i++) node = node.AddChild(path[i]);
                node.m_values[path[path.Length - 1]] = line.Substring(eq + 1).Replace("\\n", "\n");
            }
        }

        /// <summary>Reads the settings file again (a host restart).</summary>
        internal static void Reload() { if (s_file != null) Load(s_file); }

        static void Save()
        {
            var lines = new List<string>();
            void Walk(PersistentSettings node, string prefix)
            {
                foreach (var kv in node.m_values) lines.Add(prefix + kv.Key + "=" + kv.Value.Replace("\n", "\\n"));
                foreach (var kv in node.m_children) Walk(kv.Value, prefix + kv.Key + "/");
            }
            Walk(s_root, "");
            File.WriteAllLines(s_file, lines);
        }

        public static PersistentSettings RhinoAppSettings => Root.AddChild("RhinoApp");
        internal static PersistentSettings ForPlugIn(string name) => Root.AddChild("Plug-ins").AddChild(name);

        public bool HiddenFromUserInterface { get; set; }

        public PersistentSettings AddChild(string key)
        {
            if (!m_children.TryGetValue(key, out var child)) m_children[key] = child = new PersistentSettings();
            return child;
        }

        public bool TryGetString(string key, out string value) => m_values.TryGetValue(key, out value);
        public void SetString(string key, string value)
        {
            m_values[key] = value ?? "";
            Save();
        }

        public double GetDouble(string key, double defaultValue) =>
            TryGetString(key, out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : defaultValue;
        public void SetDouble(string key, double value) => SetString(key, value.ToString("R", CultureInfo.InvariantCulture));

        /// <summary>The stored integer, or the default when none is stored or it lies outside [min, max].</summary>
        public int GetInteger(string key, int defaultValue, int lowerBound = int.MinValue, int upperBound = int.MaxValue) =>
            TryGetString(key, out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
                && i >= lowerBound && i <= upperBound ? i : defaultValue;
        public void SetInteger(string key, int value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));

        public bool GetBool(string key, bool defaultValue) => TryGetString(key, out var s) && bool.TryParse(s, out var b) ? b : defaultValue;
        public void SetBool(string key, bool value) => SetString(key, value ? "True" : "False");
    }
}
