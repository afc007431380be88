// Stand-in for the CAD host: what it knows of itself and how it loads plug-ins
// (Rhino.Runtime.HostUtils). LoadPlugIn creates the plug-in's PlugIn subclass, calls OnLoad and
// registers every Command subclass by EnglishName; Restart starts the host over (settings read
// back from the settings file, a new empty document, the plug-ins loaded again).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.Commands;
using Rhino.Display;
using Rhino.PlugIns;

namespace Rhino.Runtime
{
    public static partial class HostUtils
    {
        static readonly List<Assembly> s_assemblies = new List<Assembly>();
        static readonly Dictionary<string, Command> s_commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        public static bool RunningOnWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        public static bool RunningOnOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        /// <summary>The host's dark-mode appearance setting.</summary>
        public static bool RunningInDarkMode => PersistentSettings.RhinoAppSettings.AddChild("Appearance").GetBool("DarkMode", false);

        public static PlugIn LoadPlugIn(string path) => LoadPlugIn(Assembly.LoadFrom(path));

        public static PlugIn LoadPlugIn(Assembly assembly)
        {
            if (RhinoDoc.ActiveDoc == null) RhinoDoc.OpenNew();
            var type = assembly.GetTypes().FirstOrDefault(t => typeof(PlugIn).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null) { RhinoApp.WriteLine($"{assembly.GetName().Name} holds no plug-in."); return null; }
            var plugIn = (PlugIn)Activator.CreateInstance(type);
            string error = "";
            if (plugIn.Load(ref error) != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine($"Unable to load plug-in {plugIn.Name}: {error}");
                return null;
            }
            if (!s_assemblies.Contains(assembly)) s_assemblies.Add(assembly);
            foreach (var t in assembly.GetTypes().Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
            {
                var command = (Command)Activator.CreateInstance(t);
                command.PlugIn = plugIn;
                s_commands[command.EnglishName] = command;
            }
            return plugIn;
        }

        public static void Restart()
        {
            DisplayConduit.DisableAll();
            PersistentSettings.Reload();
            RhinoDoc.OpenNew();
            s_commands.Clear();
            foreach (var a in s_assemblies.ToList()) LoadPlugIn(a);
        }

        internal static Command FindCommand(string englishName) => s_commands.TryGetValue(englishName, out var c) ? c : null;
    }
}
