// Stand-in for the CAD host: its command line. At "Command:" a command name runs it (a leading
// "_" or "-" is dropped): first the host's own commands (HostCommands), then the loaded plug-ins'
// commands by EnglishName. Prompts are printed with the answer echoed on the same line, so a run
// reads as a transcript. Tests drive it with Transcript(lines), which returns what was printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Rhino.Runtime
{
    public static partial class CommandLine
    {
        static TextReader s_in = Console.In;
        static readonly Queue<string> s_pending = new Queue<string>();
        static bool s_exit;

        /// <summary>Where the host prints (RhinoApp.WriteLine and the prompts).</summary>
        public static TextWriter Out { get; set; } = Console.Out;
        /// <summary>Echo each answer after its prompt (on when input is not typed at a terminal).</summary>
        public static bool Echo { get; set; } = Console.IsInputRedirected;

        /// <summary>Makes the next ReadLine answer with this entry (a plain option's "Name=value").</summary>
        internal static void Push(string entry) => s_pending.Enqueue(entry);

        /// <summary>Prints the prompt and reads one entry; null at the end of input. Raises
        /// RhinoApp.Idle first, as the host idles while it waits.</summary>
        public static string ReadLine(string prompt)
        {
            RhinoApp.RaiseIdle();
            Out.Write(prompt + ": ");
            bool pushed = s_pending.Count > 0;
            var line = pushed ? s_pending.Dequeue() : s_in.ReadLine();
            if (line == null) { Out.WriteLine(); return null; }
            if (Echo || pushed) Out.WriteLine(line);
            return line;
        }

        /// <summary>Runs typed commands from the reader until its end or Exit.</summary>
        public static void Run(TextReader input)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (RhinoDoc.ActiveDoc == null) RhinoDoc.OpenNew();
            s_in = input;
            s_exit = false;
            s_pending.Clear();
            string line;
            while (!s_exit && (line = ReadLine("Command")) != null) RunCommand(line);
        }

        /// <summary>Runs the lines as typed input and returns the transcript.</summary>
        public static string Transcript(params string[] lines)
        {
            var writer = new StringWriter();
            TextWriter oldOut = Out;
            bool oldEcho = Echo;
            Out = writer;
            Echo = true;
            try { Run(new StringReader(string.Concat(lines.Select(l => l + "\n")))); }
            finally { Out = oldOut; Echo = oldEcho; s_in = Console.In; }
            return writer.ToString();
        }

        internal static void Exit() => s_exit = true;

        /// <summary>Objects picked during the running command; they are unselected when it ends
        /// (objects selected before it stay selected).</summary>
        internal static readonly List<DocObjects.RhinoObject> PostSelected = new List<DocObjects.RhinoObject>();

        static void RunCommand(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return;
            int space = line.IndexOf(' ');
            var name = (space < 0 ? line : line.Substring(0, space)).TrimStart('_', '-');
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var doc = RhinoDoc.ActiveDoc;
            try
            {
                if (HostCommands.TryGet(name, out var hostCommand)) hostCommand(doc, rest);
                else if (HostUtils.FindCommand(name) is Commands.Command command)
                {
                    PostSelected.Clear();
                    command.Run(doc);
                    foreach (var o in PostSelected) o.HostSelect(false);
                }
                else RhinoApp.WriteLine($"Unknown command: {name}");
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine($"{name} failed: {e.GetType().Name}: {e.Message}");
            }
        }
    }
}
