// Stand-in for the CAD host: its own commands, typed at "Command:" to make input.
// Registry shape: HostCommands.Register(name, (doc, rest) => ...): the handler gets the document
// and the rest of the typed line after the name ("" when none); it reads further entries with
// CommandLine.ReadLine(prompt) or the Get* classes and prints with RhinoApp.WriteLine. Names match
// case-insensitively; a later Register of the same name replaces the earlier one. Other parts of
// the stand-in add theirs from RegisterUiCommands / RegisterMoreCommands (partial methods,
// implemented in their own files), which run before the first command is looked up.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Rhino.Runtime
{
    public static partial class HostCommands
    {
        static readonly Dictionary<string, Action<RhinoDoc, string>> s_commands =
            new Dictionary<string, Action<RhinoDoc, string>>(StringComparer.OrdinalIgnoreCase);

        static HostCommands()
        {
            Register("Exit", (doc, rest) => CommandLine.Exit());
            Register("Polyline", Polyline);
            Register("Name", Name);
            Register("List", List);
            Register("Box", (doc, rest) => Box(doc, false));
            Register("MeshBox", (doc, rest) => Box(doc, true));
            RegisterUiCommands();
            RegisterMoreCommands();
        }

        static partial void RegisterUiCommands();
        static partial void RegisterMoreCommands();

        public static void Register(string name, Action<RhinoDoc, string> run) => s_commands[name] = run;
        internal static bool TryGet(string name, out Action<RhinoDoc, string> run) => s_commands.TryGetValue(name, out run);

        /// <summary>Points, one a line; a blank line ends; two or more make a polyline curve.</summary>
        static void Polyline(RhinoDoc doc, string rest)
        {
            var points = new List<Point3d>();
            while (true)
            {
                var gp = new GetPoint();
                gp.SetCommandPrompt(points.Count == 0 ? "Start of polyline" : "Next point of polyline. Press Enter when done");
                gp.AcceptNothing(true);
                var r = gp.Get();
                if (r == GetResult.Point) points.Add(gp.Point());
                else if (r == GetResult.Nothing) break;
                else return;
            }
            if (points.Count < 2 || doc.Objects.AddCurve(new PolylineCurve(points)) == Guid.Empty)
                RhinoApp.WriteLine("A polyline needs two points or more.");
            doc.Views.Redraw();
        }

        /// <summary>Names the object added last.</summary>
        static void Name(RhinoDoc doc, string rest)
        {
            var obj = doc.Objects.Last;
            if (obj == null) { RhinoApp.WriteLine("No object to name."); return; }
            var name = rest.Length > 0 ? rest : CommandLine.ReadLine("Object name")?.Trim();
            if (!string.IsNullOrEmpty(name)) obj.Attributes.Name = name;
        }

        /// <summary>Every object: name, type, layer, selected and drawn, key geometry.</summary>
        static void List(RhinoDoc doc, string rest)
        {
            if (doc.Objects.Count == 0) RhinoApp.WriteLine("No objects.");
            foreach (var o in doc.Objects)
                RhinoApp.WriteLine($"{o.Name ?? "(unnamed)"}: {o.ShortDescription(false)}, layer {doc.LayerName(o.Attributes.LayerIndex)}, "
                    + $"{(o.HostIsSelected ? "selected" : "not selected")}, {(o.Drawn ? "drawn" : "not drawn")}, {o.KeyGeometry()}");
        }

        /// <summary>A box (or mesh box) from two corners; option EdgeTolerance for the box's edges.</summary>
        static void Box(RhinoDoc doc, bool mesh)
        {
            var tolerance = new OptionDouble(0.0, true, 0.0);
            var corners = new Point3d[2];
            for (int i = 0; i < 2; i++)
            {
                var gp = new GetPoint();
                gp.SetCommandPrompt(i == 0 ? "First corner of box" : "Other corner of box");
                if (!mesh) gp.AddOptionDouble("EdgeTolerance", ref tolerance);
                GetResult r;
                while ((r = gp.Get()) == GetResult.Option) { }
                if (r != GetResult.Point) return;
                corners[i] = gp.Point();
            }
            var min = corners[0]; var max = corners[1];
            if (Math.Abs(min.X - max.X) < RhinoMath.ZeroTolerance || Math.Abs(min.Y - max.Y) < RhinoMath.ZeroTolerance || Math.Abs(min.Z - max.Z) < RhinoMath.ZeroTolerance)
            {
                RhinoApp.WriteLine("A box needs three nonzero sides.");
                return;
            }
            if (mesh) doc.Objects.AddMesh(Brep.MeshBox(min, max));
            else doc.Objects.AddBrep(Brep.CreateBox(min, max, tolerance.CurrentValue));
            doc.Views.Redraw();
        }
    }
}
