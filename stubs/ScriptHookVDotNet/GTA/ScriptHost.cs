// Stand-in for the game's script host: starts the scripts of an assembly in the game's folder on a fresh world,
// runs frames (KeyDown for a key pressed that frame, then Tick, then game time), and stops them (Aborted).
// What is drawn in a frame prints when it changes: the help text ("Help: ...") and each new marker ("Marker: ...").
// A script whose constructor throws is reported and not run; one that throws later is reported and stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace GTA
{
    public static class ScriptHost
    {
        /// <summary>Milliseconds of game time in one frame.</summary>
        public const int FrameTime = 33;

        static readonly List<Script> running = new List<Script>();
        static string previousFolder;

        public static IReadOnlyList<Script> Scripts => running;

        public static void Print(string line) => Console.WriteLine(line);

        public static void Start(string gameFolder, Assembly assembly)
        {
            Stop();
            new WorldState();
            previousFolder = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(gameFolder);
            foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
            {
                try
                {
                    running.Add((Script)Activator.CreateInstance(type));
                }
                catch (TargetInvocationException e)
                {
                    Exception cause = e.InnerException ?? e;
                    Print($"Script {type.FullName} failed to start: {cause.GetType().Name}: {cause.Message}");
                }
            }
        }

        /// <summary>One frame; with a key (and its modifiers) held down during it.</summary>
        public static void RunFrame(Keys keyData = Keys.None)
        {
            WorldState state = World.State;
            state.KeysDown = keyData;
            state.ControlsPressed.Clear();
            if ((keyData & Keys.KeyCode) == Keys.F) state.ControlsPressed.Add(Control.VehicleExit);
            state.HelpThisFrame = null;
            state.MarkersThisFrame.Clear();
            if (keyData != Keys.None)
            {
                var e = new KeyEventArgs(keyData);
                foreach (Script script in running.ToList()) Run(script, s => s.RaiseKeyDown(e));
            }
            foreach (Script script in running.ToList()) Run(script, s => s.RaiseTick());
            World.Advance(FrameTime);
            if (keyData != Keys.None)
            {
                var e = new KeyEventArgs(keyData);
                foreach (Script script in running.ToList()) Run(script, s => s.RaiseKeyUp(e));
            }
            state.KeysDown = Keys.None;
            state.ControlsPressed.Clear();
            if (state.HelpThisFrame != null && state.HelpThisFrame != state.HelpShown) Print("Help: " + state.HelpThisFrame.Replace("\n", " / "));
            state.HelpShown = state.HelpThisFrame;
            foreach (Marker m in state.MarkersThisFrame)
                if (!state.MarkersShown.Any(o => o.ToString() == m.ToString())) Print("Marker: " + m);
            state.MarkersShown = state.MarkersThisFrame.ToList();
        }

        /// <summary>Frames for the given game time.</summary>
        public static void Wait(int milliseconds)
        {
            for (int t = 0; t < milliseconds; t += FrameTime) RunFrame();
        }

        /// <summary>Queues the answer of the next on-screen keyboard (null cancels it).</summary>
        public static void AnswerKeyboard(string text) => World.State.KeyboardAnswers.Enqueue(text);

        /// <summary>Stops every script (Aborted) and goes back to the folder the host started in.</summary>
        public static void Stop()
        {
            foreach (Script script in running.ToList()) Run(script, s => s.RaiseAborted(), false);
            running.Clear();
            if (previousFolder != null) Directory.SetCurrentDirectory(previousFolder);
            previousFolder = null;
        }

        static void Run(Script script, Action<Script> action, bool abortOnError = true)
        {
            try
            {
                action(script);
            }
            catch (Exception e)
            {
                Print($"Script {script.GetType().FullName} stopped: {e.GetType().Name}: {e.Message}");
                Console.Error.WriteLine(e);
                running.Remove(script);
                if (abortOnError) Run(script, s => s.RaiseAborted(), false);
            }
        }
    }
}
