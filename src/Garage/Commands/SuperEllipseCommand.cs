/*
 * Lets the user draw an ellipse, then reshapes its four corner control points into a superellipse
 * whose exponent is adjusted in a live preview loop. The conduit shows the current result, and a
 * changed number recomputes it. Entering the same number or pressing Enter accepts and adds the
 * curve. The last exponent is remembered for later runs.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Linq;

namespace Garage.Commands;

public class SuperEllipseCommand : Command
{
  public override string EnglishName => "SuperEllipse";

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    // Get 9 point base ellipse
    var ellipse = new GetEllipse
    {
      MarkFoci = false
    };
    Result rc = ellipse.Get(out NurbsCurve curve);
    if (rc != Result.Success)
      return rc;
    // The corner reshaping depends on the 9-control-point layout, with corners at the odd indices.
    if (null == curve || !curve.IsValid || 9 != curve.Points.Count)
      return Result.Failure;

    var conduit = new SuperEllipseConduit { Enabled = true };
    double exponent = Exponent;
    while (true)
    {
      conduit.Ellipse = ComputeSuperEllipse(curve, exponent);
      doc.Views.Redraw();

      var gn = new GetNumber();
      gn.SetCommandPrompt("Exponent. Press Enter when done.");
      gn.SetDefaultNumber(exponent);
      // Strictly positive, matching ComputeSuperEllipse returning null for exponents at or below
      // zero.
      gn.SetLowerLimit(0.0, true); 
      var get_rc = gn.Get();

      if (GetResult.Number == get_rc)
      {
        double e = gn.Number();
        // Re-entering the current value counts as acceptance; a different value triggers another
        // preview pass.
        if (exponent != e)
        {
          exponent = e;
          continue;
        }
        break;
      }

      // NoResult accepts; any other result cancels without adding anything.
      if (GetResult.NoResult != get_rc)
      {
        conduit.Enabled = false;
        doc.Views.Redraw();
        return Result.Cancel;
      }
      break;
    }

    conduit.Enabled = false;
    doc.Objects.Add(conduit.Ellipse);
    doc.Views.Redraw();

    Exponent = exponent;
    return Result.Success;
  }

  double Exponent { get; set; } = 2.0;

  NurbsCurve ComputeSuperEllipse(NurbsCurve curve, double exponent)
  {
    if (null == curve || !curve.IsValid || 9 != curve.Points.Count || 0.0 >= exponent)
      return null;

    var newCurve = new NurbsCurve(curve);
    // For exponent 2, w = 0.7071 and s = 0.2071 / 0.2929 = 0.7071, which is the circular corner
    // weight.
    var w = System.Math.Pow(0.5, 1.0 / exponent);
    var s = (w - 0.5) / (1.0 - w);

    for (int i = 1; i < 9; i++)
    {
      // Indices 1, 3, 5 and 7 are changed; index 0 and the even midpoints stay untouched.
      if (0 != i % 2)  // corners only
      {
        newCurve.Points.GetPoint(i, out Point3d pt);
        pt *= s;
        newCurve.Points.SetPoint(i, pt);
        newCurve.Points.SetWeight(i, s);
      }
    }

    return newCurve;
  }
}

class SuperEllipseConduit : DisplayConduit
{
  public NurbsCurve Ellipse { get; set; }

  protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
  {
    if (null != Ellipse)
      e.IncludeBoundingBox(Ellipse.GetBoundingBox(false));
  }

  protected override void CalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs e)
  {
    CalculateBoundingBox(e);
  }

  protected override void DrawOverlay(DrawEventArgs e)
  {
    if (null != Ellipse)
      e.Display.DrawCurve(Ellipse, e.Display.DisplayPipelineAttributes.ObjectColor);
  }
}
