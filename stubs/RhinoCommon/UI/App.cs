// Stand-in for the CAD host's SDK: the application's idle event, its script runner and its UI
// thread (RhinoApp.Idle, RunScript, InvokeOnUiThread), list settings, and the host's setup of the
// Eto platform before it loads a plug-in. Work posted to the UI thread runs when the command line
// next waits for input, before Idle is raised.
using System;
using Rhino.UI;

namespace Rhino
{
    public static partial class RhinoApp
    {
        public static event EventHandler Idle;

        static partial void OnIdle()
        {
            HeadlessPlatform.RunPending();
            Idle?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>The host's own script editor is not rebuilt here: the macro is printed.</summary>
        public static bool RunScript(string script, bool echo)
        {
            WriteLine(script);
            return true;
        }

        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            if (method != null)
                HeadlessPlatform.Pending.Enqueue(() => method.DynamicInvoke(args));
        }
    }

    public partial class PersistentSettings
    {
        public bool TryGetStringList(string key, out string[] value)
        {
            value = TryGetString(key, out var text) ? text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : null;
            return value != null;
        }

        public void SetStringList(string key, string[] value) => SetString(key, string.Join("\n", value));
    }
}

namespace Rhino.Runtime
{
    public static partial class HostUtils
    {
        static HostUtils()
        {
            HeadlessPlatform.Start();
        }
    }
}
