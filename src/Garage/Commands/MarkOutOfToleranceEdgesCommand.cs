/*
 * Lets the user pick surfaces and polysurfaces, then adds a text dot at the middle of every edge
 * whose stored tolerance is above a limit, and reports how many were marked. The limit starts at
 * the document's absolute tolerance. During selection it can be changed by typing a number or
 * through the Tolerance option.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Garage.Commands
{
    public class MarkOutOfToleranceEdgesCommand : Command
    {
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            double tolerance = doc.ModelAbsoluteTolerance;

            const ObjectType filter = ObjectType.Surface | ObjectType.PolysrfFilter;
            GetObject go = new GetObject();
            go.SetCommandPrompt("Select surfaces and polysurfaces");
            go.GeometryFilter = filter;
            go.SubObjectSelect = false;
            // Pressing Enter without a selection leaves the prompt loop with a non-object result,
            // which cancels below.
            go.AcceptNothing(true);
            go.AcceptNumber(true, false);

            // The selection prompt repeats after every tolerance change; any result other than a
            // number or an option leaves the loop.
            for (; ; )
            {
                // Options are rebuilt on each pass so the Tolerance option shows the current
                // value.
                go.ClearCommandOptions();
                go.AddOption("Tolerance", tolerance.ToString());
                // At least one object is required, with no upper limit.
                go.GetMultiple(1, 0);
                if (go.Result() == GetResult.Number)
                {
                    double number = go.Number();
                    // Negative numbers are refused, and the prompt repeats with the old value.
                    if (number < 0.0)
                    {
                        RhinoApp.WriteLine("Tolerance must be greater than or equal to 0");
                        continue;
                    }
                    tolerance = number;
                }
                else if (go.Result() == GetResult.Option)
                {
                    GetNumber gn = new GetNumber();
                    gn.SetCommandPrompt("Tolerance");
                    gn.SetDefaultNumber(tolerance);
                    gn.SetLowerLimit(0.0, false);
                    gn.Get();
                    // Escaping the number prompt cancels the whole command instead of returning to
                    // selection.
                    if (gn.Result() != GetResult.Number)
                        return Result.Cancel;
                    tolerance = gn.Number();
                }
                else
                    break;
            }

            if (go.Result() != GetResult.Object)
                return Result.Cancel;

            int count = 0;
            for (int i = 0; i < go.ObjectCount; i++)
            {
                Brep b = go.Object(i).Brep();
                if (null == b)
                    continue;

                // Collect the edge list
                List<BrepEdge> badEdges = new List<BrepEdge>(b.Edges.Count);
                // Example: with a limit of 0.01, an edge with tolerance 0.05 is collected and one
                // at 0.005 is not.
                foreach (var edge in b.Edges)
                {
                    if (edge.EdgeIndex >= 0 && edge.Tolerance > tolerance)
                        badEdges.Add(edge);
                }

                // Add text dots for the edges that are out of tolerance
                if (badEdges.Count > 0)
                {
                    ObjectAttributes attributes = doc.CreateDefaultAttributes();
                    foreach (var edge in badEdges)
                    {
                        // The dot sits at the parameter midpoint of the edge's domain, which is
                        // not necessarily its arc-length midpoint.
                        Point3d location = edge.PointAt(edge.Domain.Mid);
                        string text = $"Edge tolerance = {edge.Tolerance}";
                        TextDot textDot = new TextDot("!", location)
                        {
                            SecondaryText = text
                        };
                        doc.Objects.AddTextDot(textDot, attributes);
                        count++;
                    }
                }
            }

            if (1 == count)
                RhinoApp.WriteLine("1 edge with large tolerance found.");
            else
                RhinoApp.WriteLine("{0} edges with large tolerance found.", count);

            doc.Views.Redraw();
            return Result.Success;
        }

        public override string EnglishName => "MarkOutOfToleranceEdges";
    }
}
