/*
 * Lets the user pick polyline curves, previews simplified versions and replaces the originals with
 * them once accepted. Each pass of the prompt loop rebuilds the preview conduit's curve list from
 * the stored polylines using the current distance, and redraws. Pressing Enter accepts, a new
 * number recomputes, and anything else cancels without changing the document. The accepted
 * distance is kept in a field and becomes the default the next time this command instance runs.
 * Simplification is Douglas-Peucker on squared distances, driven by an explicit stack of index
 * ranges.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using DocObjects = Rhino.DocObjects;

namespace Garage.Commands;

public class SimplifyPolylineCommand : Command
{
  public override string EnglishName => "SimplifyPolyline";

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    var go = new GetObject();
    go.SetCommandPrompt("Select polylines to simplify");
    // Only curves that report themselves as polylines can be picked, so the TryGetPolyline calls
    // below are expected to succeed.
    go.SetCustomGeometryFilter(delegate (DocObjects.RhinoObject obj, GeometryBase geometry, ComponentIndex ci) {
      return geometry is Curve curve && curve.IsPolyline(); });
    go.GetMultiple(1, 0);

    if (go.CommandResult() != Result.Success)
      return go.CommandResult();

    var ids = new List<Guid>();
    var curves = new List<Curve>(go.ObjectCount);
    var polylines = new List<Polyline>(go.ObjectCount);
    foreach (var obj in go.Objects())
    {
      var curve = obj.Curve();
      // A single selected object that fails to yield a curve or polyline aborts the whole command,
      // and nothing is replaced.
      if (curve is null)
        return Result.Failure;

      if (!curve.TryGetPolyline(out Polyline polyline))
        return Result.Failure;

      ids.Add(obj.ObjectId);
      curves.Add(curve);
      polylines.Add(polyline);
    }

    if (ids.Count == 0 || curves.Count == 0 || polylines.Count == 0 ||
      ids.Count != curves.Count || curves.Count != polylines.Count)
      return Result.Success;

    if (1 == polylines.Count)
      RhinoApp.WriteLine($"Polyline point count: {polylines[0].Count}");

    // Preview curves are added in selection order, so conduit.Curves[i] matches ids[i]; the
    // replacement step relies on this.
    var conduit = new SimplifyPolylineConduit() { Enabled = true };
    double distance = Math.Abs(m_distance);
    
    while (true)
    {
      // Cleared on every pass so the list holds exactly one simplified curve per polyline for the
      // current distance.
      conduit.Curves.Clear();
      foreach (var item in polylines)
      {
        // Passing true skips the radial-distance pre-pass, so only Douglas-Peucker runs.
        var simplified = SimplifyPolyline(item, distance, true);
        conduit.SetPolyline(simplified);
      }
      doc.Views.Redraw();

      if (1 == conduit.Curves.Count)
      {
        RhinoApp.WriteLine($"Simplifed polyline point count: {conduit.Curves[0].PointCount}");

        // Measures how far the preview strays from the original curve, within the model tolerance.
        if (CurveDeviation(curves[0], conduit.Curves[0], doc.ModelAbsoluteTolerance, out double minDev, out double maxDev))
        {
          var strMin = doc.FormatNumber(maxDev);
          var strMax = doc.FormatNumber(minDev);
          RhinoApp.WriteLine($"  Minimum deviation: {strMin}");
          RhinoApp.WriteLine($"  Maximum deviation: {strMax}");
        }
      }

      var prompt = $"Distance from vertex to other segments to be removed <{distance}>";
      var gn = new GetNumber();
      gn.SetCommandPrompt(prompt);
      // The number must be strictly greater than zero, and an empty entry is allowed so Enter
      // accepts the preview.
      gn.SetLowerLimit(0, true);
      gn.AcceptNothing(true);
      var getResult = gn.Get();

      if (GetResult.Nothing == getResult)
        break;

      if (GetResult.Number == getResult)
      {
        distance = Math.Abs(gn.Number());
        continue;
      }

      // Any other result, such as Escape, hides the preview and leaves the document unchanged.
      conduit.Enabled = false;
      doc.Views.Redraw();
      return Result.Cancel;
    }

    // Stored only on acceptance, so a cancelled run keeps the previous default.
    m_distance = distance;
    
    if (ids.Count == conduit.Curves.Count)
    {
      for (int i = 0; i < ids.Count; i++)
        doc.Objects.Replace(ids[i], conduit.Curves[i]);
    }

    conduit.Enabled = false;
    doc.Views.Redraw();

    return Result.Success;
  }

  /// <summary>
  /// Keeps only the maximum and minimum distances from GetDistancesBetweenCurves and returns false
  /// when that calculation fails.
  /// </summary>
  bool CurveDeviation(Curve curveA, Curve curveB, double modelTolerance, out double maxDistance, out double minDistance)
  {
    return Curve.GetDistancesBetweenCurves(curveA, curveB, modelTolerance,
      out maxDistance, out _, out _, out minDistance, out _, out _);
  }

  /// <summary>
  /// Curves that do not convert to polylines are skipped, so the result can be shorter than the
  /// input.
  /// </summary>
  List<Polyline> SimplifyPolylines(IEnumerable<Curve> curves, double tolerance, bool highestQuality)
  {
    var polylines = new List<Polyline>();
    foreach (var curve in curves)
    {
      if (curve.TryGetPolyline(out Polyline polyline))
      {
        var simplified = SimplifyPolyline(polyline, tolerance, highestQuality);
        polylines.Add(simplified);
      }
    }
    return polylines;
  }

  Polyline SimplifyPolyline(Polyline polyline, double tolerance, bool highestQuality)
  {
    // Squaring once lets the comparisons avoid square roots; a distance of 0.5 compares against
    // 0.25.
    var squareTolerance = tolerance * tolerance;

    var points = new List<Point3d>(polyline);
    if (!highestQuality)
      points = SimplifyRadialDistance(points, squareTolerance);
    points = SimplifyDouglasPeucker(points, squareTolerance);

    return new Polyline(points);
  }

  /// <summary>
  /// Keeps a point only when it lies farther than the tolerance from the last point kept.
  /// </summary>
  List<Point3d> SimplifyRadialDistance(List<Point3d> points, double squareTolerance)
  {
    var point = Point3d.Unset;
    var prevPoint = points[0];
    var newPoints = new List<Point3d>();
    newPoints.Add(prevPoint);
    newPoints.Add(prevPoint);
    
    for (int i = 1; i < points.Count; i++)
    {
      point = points[i];
      if (SquareDistance(point, prevPoint) > squareTolerance)
      {
        newPoints.Add(point);
        prevPoint = point;
      }
    }

    if (prevPoint != point)
      newPoints.Add(point);

    return newPoints;
  }

  public List<Point3d> SimplifyDouglasPeucker(List<Point3d> points, double squareTolerance)
  {
    // The endpoints are always kept; an interior point is kept only when it splits a range.
    var markers = new bool[points.Count];
    markers[0] = true;
    markers[points.Count - 1] = true;

    var ranges = new Stack<Range>();
    var rang = new Range(0, points.Count - 1);
    ranges.Push(rang);

    while (ranges.Count != 0)
    {
      var range = ranges.Pop();
      var maxIndex = -1;
      var maxSquareDistance = 0.0;
      // Finds the interior point farthest from the chord between the range ends. A range of
      // adjacent indices has no interior points, leaves the maximum at 0, and so is never split.
      for (int i = range.First + 1; i < range.Last; i++)
      {
        var distance = SquareSegmentDistance(points[i], points[range.First], points[range.Last]);
        if (distance > maxSquareDistance)
        {
          maxIndex = i;
          maxSquareDistance = distance;
        }
      }

      // Example: (0,0,0), (1,0.6,0), (2,0,0) with distance 0.5 gives 0.36 > 0.25, so the middle
      // point is kept.
      if (maxSquareDistance > squareTolerance)
      {
        markers[maxIndex] = true;
        ranges.Push(new Range(range.First, maxIndex));
        ranges.Push(new Range(maxIndex, range.Last));
      }
    }

    var newPoints = new List<Point3d>();
    for (int i = 0; i < markers.Length; i++)
      if (markers[i])
        newPoints.Add(points[i]);

    return newPoints;
  }

  double SquareDistance(Point3d p0, Point3d p1)
  {
    var dx = p0.X - p1.X;
    var dy = p0.Y - p1.Y;
    var dz = p0.Z - p1.Z;
    return dx * dx + dy * dy + dz * dz;
  }

  /// <summary>
  /// Returns the squared distance from p0 to segment p1–p2, or to p1 alone if the segment has zero
  /// length.
  /// </summary>
  double SquareSegmentDistance(Point3d p0, Point3d p1, Point3d p2)
  {
    var x = p0.X;
    var y = p0.Y;
    var z = p0.Z;
    var a = p1.X;
    var b = p1.Y;
    var c = p1.Z;
    var t = p2.X;
    var u = p2.Y;
    var v = p2.Z;

    var dx = t - a;
    var dy = u - b;
    var dz = v - c;

    if (0 != dx || 0 != dy || 0 != dz)
    {
      // t2 projects p0 onto the segment's line and is clamped to the ends. For p1=(0,0,0),
      // p2=(2,0,0) and p0=(1,1,0), t2=0.5, the closest point is (1,0,0) and the result is 1.
      var t2 = ((x - a) * dx + (y - b) * dy + (z - c) * dz) / (dx * dx + dy * dy + dz * dz);
      if (t2 > 1)
      {
        a = t;
        b = u;
        c = v;
      }
      else if (t2 > 0)
      {
        a += dx * t2;
        b += dy * t2;
        c += dz * t2;
      }
    }

    dx = x - a;
    dy = y - b;
    dz = z - c;

    return dx * dx + dy * dy + dz * dz;
  }

  private double m_distance = 1.0;
}

/// <summary>
/// An inclusive pair of point indices that is still to be tested.
/// </summary>
class Range
{
  public int First { get; private set; }
  public int Last { get; private set; }

  public Range(int first, int last)
  {
    First = first;
    Last = last;
  }
}

class SimplifyPolylineConduit : DisplayConduit
{
  public List<PolylineCurve> Curves { get; set; } =
    new List<PolylineCurve>();

  public void SetPolyline(Polyline polyline)
  {
    var curve = new PolylineCurve(polyline);
    Curves.Add(curve);
  }

  /// <summary>
  /// Including the previews keeps them from being clipped by the view's depth bounds.
  /// </summary>
  protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs args)
  {
    foreach (var curve in Curves)
      args.IncludeBoundingBox(curve.GetBoundingBox(false));
  }

  protected override void CalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs args)
  {
    CalculateBoundingBox(args);
  }

  protected override void DrawOverlay(DrawEventArgs args)
  {
    var colour = args.Display.DisplayPipelineAttributes.ObjectColor;
    foreach (var curve in Curves)
    {
      args.Display.DrawCurve(curve, colour);
      // Vertices are drawn so the effect of removing points is visible.
      args.Display.DrawPoints(curve.ToArray(), PointStyle.RoundActivePoint, 3, colour);
    }
  }
}
