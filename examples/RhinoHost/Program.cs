// Short start of the CAD host: loads the plug-in as the host does, then runs the commands typed
// on standard input (one entry a line) until the end of input or Exit.
using System;
using System.IO;
using Rhino.Runtime;

namespace RhinoHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            var plugIn = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Garage.dll");
            HostUtils.LoadPlugIn(plugIn);
            CommandLine.Run(Console.In);
        }
    }
}
