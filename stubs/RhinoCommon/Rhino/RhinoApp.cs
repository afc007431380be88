// Stand-in for the CAD host's SDK: the application (Rhino.RhinoApp). Partial: the UI part adds
// Idle (by implementing OnIdle, which the command line calls whenever it waits for input),
// RunScript and the rest of its members.
namespace Rhino
{
    public static partial class RhinoApp
    {
        /// <summary>Prints one line on the command line (the host's transcript).</summary>
        public static void WriteLine(string message) => Runtime.CommandLine.Out.WriteLine(message);
        public static void WriteLine(string format, params object[] args) => WriteLine(string.Format(format, args));

        static partial void OnIdle();
        /// <summary>Called by the command line before each wait for input.</summary>
        internal static void RaiseIdle() => OnIdle();
    }
}
