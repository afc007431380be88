// Stand-in for the CAD host's SDK: commands (Rhino.Commands). The host creates one instance of
// each Command subclass of a plug-in and runs it when its EnglishName is typed.
using System;

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, CancelModelessDialog = 5, ExitRhino = 0x0FFFFFFF }
    public enum RunMode { Interactive = 0, Scripted = 1 }

    [Flags]
    public enum Style { None = 0, Hidden = 1, ScriptRunner = 2, Transparent = 4, DoNotRepeat = 8, NotUndoable = 16 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandStyleAttribute : Attribute
    {
        public CommandStyleAttribute(Style styles) { Styles = styles; }
        public Style Styles { get; }
    }

    public abstract class Command
    {
        PersistentSettings m_settings;

        public abstract string EnglishName { get; }
        public PlugIns.PlugIn PlugIn { get; internal set; }

        /// <summary>This command's settings, kept in the host's settings file under its plug-in.</summary>
        public PersistentSettings Settings =>
            m_settings ?? (m_settings = PersistentSettings.ForPlugIn(PlugIn?.Name ?? "Host").AddChild("Commands").AddChild(EnglishName));

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
        internal Result Run(RhinoDoc doc) => RunCommand(doc, RunMode.Interactive);
    }
}
