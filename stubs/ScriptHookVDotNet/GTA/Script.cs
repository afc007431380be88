// Stand-in for the game's script host API: GTA.Script, the base of a script the host runs.
using System;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event EventHandler Aborted;

        /// <summary>Pauses the script: the game goes on for that long.</summary>
        public static void Wait(int ms) => World.Advance(System.Math.Max(ms, 0));
        public static void Yield() => World.Advance(ScriptHost.FrameTime);

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
        internal void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        internal void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
        internal void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }
}
