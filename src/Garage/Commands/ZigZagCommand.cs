using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Drawing;

namespace Garage.Commands;

/// <summary>
/// Draws a zigzag between two picked points in the construction plane; option values are saved to
/// settings only after a curve is added.
/// </summary>
public class ZigZagCommand : Command
{
  public override string EnglishName => "ZigZag";

  const double DEF_AMPLITUDE = 1.0;
  const int MIN_RIDGES = 1;
  const int MAX_RIDGES = 1000;
  const int DEF_RIDGES = 4;
  const double DEF_WAVELENGTH = 1.0;

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    var gp = new GetPoint();
    gp.SetCommandPrompt("Start of zig zag");
    gp.Get();

    if (gp.CommandResult() != Result.Success)
      return gp.CommandResult();

    var startPoint = gp.Point();
    // World XY is used when the start point was not picked in a view.
    var plane = Plane.WorldXY;
    var view = gp.View();
    if (null != view)
    {
      plane = view.ActiveViewport.ConstructionPlane();
      // Moving the plane to the start point constrains the end point to the construction plane
      // through the start.
      plane.Origin = startPoint;
    }

    var amplitude = Settings.GetDouble("Amplitude", DEF_AMPLITUDE);
    var ridges = Settings.GetInteger("Ridges", DEF_RIDGES, MIN_RIDGES, MAX_RIDGES);
    var waveLength = Settings.GetDouble("WaveLength", DEF_WAVELENGTH);
    var isSetLength = Settings.GetBool("ByLength", false);
    var isSmooth = Settings.GetBool("Smooth", true);
    var isFlip = Settings.GetBool("Flip", false);
    var isStartAtPeak = Settings.GetBool("StartAtPeak", false);

    var amplitudeOption = new OptionDouble(amplitude, true, 0.0);
    var ridgesOption = new OptionInteger(ridges, MIN_RIDGES, MAX_RIDGES);
    var waveLengthOption = new OptionDouble(waveLength, true, 0.0);
    var lengthToggle = new OptionToggle(isSetLength, "Count", "Length");
    var smoothToggle = new OptionToggle(isSmooth, "Sharp", "Smooth");
    var flipToggle = new OptionToggle(isFlip, "Above", "Below");
    var peakToggle = new OptionToggle(isStartAtPeak, "Line", "Peak");

    var go = new GetZigZagPoint(startPoint)
    {
      Amplitude = amplitude,
      Ridges = ridges,
      WaveLength = waveLength,
      ByLength = isSetLength,
      Smooth = isSmooth,
      Flip = isFlip,
      StartAtPeak = isStartAtPeak,
      PlaneNormal = plane.Normal,
      Tolerance = doc.ModelAbsoluteTolerance,
    };
    go.SetCommandPrompt("End of zig zag");
    go.SetBasePoint(startPoint, true);
    go.DrawLineFromPoint(startPoint, true);
    go.Constrain(plane, false);

    Curve curve = null;
    while (true)
    {
      // Options are rebuilt each pass because Length and Ridges swap with the Divide toggle.
      go.ClearCommandOptions();
      go.AddOptionDouble("Amplitude", ref amplitudeOption);
      go.AddOptionToggle("Divide", ref lengthToggle);
      if (lengthToggle.CurrentValue)
        go.AddOptionDouble("Length", ref waveLengthOption);
      else
        go.AddOptionInteger("Ridges", ref ridgesOption, "Number of ridges");
      go.AddOptionToggle("Style", ref smoothToggle);
      go.AddOptionToggle("Side", ref flipToggle);
      go.AddOptionToggle("Start", ref peakToggle);

      // Copying the option values each pass makes the preview reflect the latest option change.
      go.Amplitude = amplitudeOption.CurrentValue;
      go.ByLength = lengthToggle.CurrentValue;
      go.Ridges = ridgesOption.CurrentValue;
      go.WaveLength = waveLengthOption.CurrentValue;
      go.Smooth = smoothToggle.CurrentValue;
      go.Flip = flipToggle.CurrentValue;
      go.StartAtPeak = peakToggle.CurrentValue;

      var res = go.Get();

      if (res == GetResult.Point)
      {
        curve = go.CurveAt(go.Point());
        break;
      }
      else if (res == GetResult.Option)
      {
        continue;
      }
      return Result.Cancel;
    }

    if (null == curve)
    {
      RhinoApp.WriteLine("Unable to create zig zag curve.");
      return Result.Failure;
    }

    ObjectAttributes attr = doc.CreateDefaultAttributes();
    attr.Name = EnglishName;
    doc.Objects.AddCurve(curve, attr);
    doc.Views.Redraw();

    // Written only after the curve is added, so a cancelled or failed run leaves the previous
    // defaults.
    Settings.SetDouble("Amplitude", amplitudeOption.CurrentValue);
    Settings.SetInteger("Ridges", ridgesOption.CurrentValue);
    Settings.SetDouble("WaveLength", waveLengthOption.CurrentValue);
    Settings.SetBool("ByLength", lengthToggle.CurrentValue);
    Settings.SetBool("Smooth", smoothToggle.CurrentValue);
    Settings.SetBool("Flip", flipToggle.CurrentValue);
    Settings.SetBool("StartAtPeak", peakToggle.CurrentValue);

    return Result.Success;
  }
}

/// <summary>
/// GetPoint that previews the zigzag from a fixed start to the cursor.
/// </summary>
class GetZigZagPoint : GetPoint
{
  private readonly Point3d m_start;
  private Curve m_preview;

  public double Amplitude { get; set; } = 1.0;
  public int Ridges { get; set; } = 4;
  public double WaveLength { get; set; } = 1.0;
  public bool Smooth { get; set; } = true;
  public Vector3d PlaneNormal { get; set; } = Vector3d.ZAxis;

  public GetZigZagPoint(Point3d start)
  {
    m_start = start;
  }

  public bool ByLength { get; set; } = false;
  public bool Flip { get; set; } = false;
  public bool StartAtPeak { get; set; } = false;
  public double Tolerance { get; set; } = 0.0;

  public Curve CurveAt(Point3d end)
  {
    return ZigZag.Create(m_start, end, Amplitude, Ridges, WaveLength, ByLength, Smooth,
      PlaneNormal, Flip, StartAtPeak, Tolerance);
  }

  protected override void OnMouseMove(GetPointMouseEventArgs args)
  {
    base.OnMouseMove(args);
    // The preview can be null, for example with the cursor on the start point, and is then not
    // drawn.
    m_preview = CurveAt(args.Point);
  }

  protected override void OnDynamicDraw(GetPointDrawEventArgs args)
  {
    base.OnDynamicDraw(args);
    if (null != m_preview)
    {
      var colour = args.Display.DisplayPipelineAttributes.ObjectColor;
      args.Display.DrawCurve(m_preview, colour);
    }
  }
}

/// <summary>
/// Zigzag curve generator.
///
/// Alternates between points on the start-to-end line and points offset
/// perpendicular to it at every half-wavelength interval along the line.
/// </summary>
public static class ZigZag
{
  // Returns a smooth or sharp zigzag curve trimmed to [start, end] along the
  // line's direction, or null if the inputs are degenerate.
  //
  // - amplitude: perpendicular offset of the peaks
  // - ridges: number of wavelengths along the line; ignored when byLength=true
  // - waveLength: wavelength; ignored when byLength=false
  // - byLength: true => use waveLength, false => divide line by ridges
  // - smooth: true => interpolate through the nodes
  // - planeNormal: normal used to find the perpendicular offset direction; other
  //   axes are used when it is parallel to the line
  public static Curve Create(
    Point3d start, Point3d end, double amplitude,
    int ridges, double waveLength, bool byLength, bool smooth,
    Vector3d planeNormal,
    bool flip = false, bool startAtPeak = false, double tolerance = 0.0)
  {
    var direction = end - start;
    double len = direction.Length;
    if (len < RhinoMath.ZeroTolerance || amplitude <= 0.0) return null; // invalid inputs
    if (byLength ? waveLength <= RhinoMath.ZeroTolerance : ridges < 1) return null;

    // pick a stable offset direction perpendicular to the line inside planeNormal
    direction.Unitize();
    // Offset lies in the plane with normal planeNormal; if that normal is parallel to the line,
    // world Z and then world X are tried.
    var offsetDir = Vector3d.CrossProduct(planeNormal, direction);
    if (offsetDir.IsTiny(RhinoMath.ZeroTolerance))
    {
      offsetDir = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
      if (offsetDir.IsTiny(RhinoMath.ZeroTolerance))
        offsetDir = Vector3d.CrossProduct(direction, Vector3d.XAxis);
    }
    offsetDir.Unitize();
    if (flip) offsetDir = -offsetDir;

    var offset = offsetDir * amplitude;

    // derive the wavelength from either user input or count
    double wl = byLength ? waveLength : len / ridges;
    // Nodes are half a wavelength apart. Example: length 10 with 4 ridges gives wl 2.5 and half
    // 1.25.
    double half = wl * 0.5;

    Point3d Node(int i)
    {
      var on = start + direction * (i * half);
      // Without startAtPeak, even indices lie on the line and odd indices are peaks; startAtPeak
      // swaps them.
      if (startAtPeak != (i % 2 == 0)) return on;
      // alternate the side of the peaks; the double modulo also handles negative indices
      int cycle = startAtPeak ? i / 2 : (i - 1) / 2;
      // Successive peaks fall on opposite sides: with startAtPeak false, i = 1 is +, i = 3 is -, i
      // = 5 is +.
      return on + offset * ((((cycle % 2) + 2) % 2 == 0) ? 1.0 : -1.0);
    }

    // Number of half-wavelength steps covering the line, rounded up; 1e-9 stops an exact multiple
    // gaining a step from rounding. Length 10 with half 1.25 gives 8. In length mode the last step
    // may pass the end, and the trim cuts it back.
    int n = (int)System.Math.Ceiling(len / half - 1e-9);
    if (n < 1) n = 1;
    // Capacity is n + 1 nodes plus 8 extension nodes.
    var pts = new List<Point3d>(n + 1 + 8);

    // Extend by four nodes before the start and after the end; the trim below
    // cuts the overshoot back to the start and end planes.
    for (int i = -4; i <= n + 4; i++) pts.Add(Node(i));

    Curve curve = smooth
      ? Curve.CreateInterpolatedCurve(pts, 3)
      : (Curve)new PolylineCurve(pts);

    if (null == curve || !curve.IsValid) return null;

    // Falls back to 1e-6 when no positive tolerance is given.
    double tol = tolerance > RhinoMath.ZeroTolerance ? tolerance : 1e-6;
    double p0 = PlaneParameter(curve, start, direction, tol);
    // With no plane crossing, that end stays untrimmed.
    if (!RhinoMath.IsValidDouble(p0)) p0 = curve.Domain.T0;
    double p1 = PlaneParameter(curve, end, direction, tol);
    if (!RhinoMath.IsValidDouble(p1)) p1 = curve.Domain.T1;

    // If Trim returns null, the whole extended curve is returned.
    return curve.Trim(p0, p1) ?? curve;
  }

  /// <summary>
  /// Returns the parameter of the curve-plane crossing nearest origin, with the plane perpendicular
  /// to normal, or UnsetValue when there is none.
  /// </summary>
  static double PlaneParameter(Curve curve, Point3d origin, Vector3d normal, double tolerance)
  {
    var plane = new Plane(origin, normal);
    var ssx = Rhino.Geometry.Intersect.Intersection.CurvePlane(curve, plane, tolerance);
    // pick the closest intersection to origin
    if (null == ssx || ssx.Count == 0) return RhinoMath.UnsetValue;
    double best = double.MaxValue;
    double bestParam = RhinoMath.UnsetValue;
    foreach (var x in ssx)
    {
      double d = x.PointA.DistanceTo(origin);
      if (d < best) { best = d; bestParam = x.ParameterA; }
    }
    return bestParam;
  }
}
