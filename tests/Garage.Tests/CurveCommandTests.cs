/*
 * Checks the curve commands ZigZag, SuperEllipse and SimplifyPolyline through the command line.
 * ZigZag.Create and SimplifyDouglasPeucker are also called directly. Command tests start the host
 * fresh and inspect the newest object via Cad.Last. Option memory is tested by restarting the host
 * several times on one settings file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garage.Commands;
using Rhino.Geometry;
using Xunit;

namespace Garage.Tests
{
    [Collection("CAD host")]
    public class CurveCommandTests
    {
        [Fact]
        public void ZigZagRunsBetweenThePointsWithPeaksOfTheAmplitude()
        {
            Cad.Start();
            Cad.Type("ZigZag", "0,0,0", "10,0,0");
            var curve = Cad.Last<Curve>();
            Assert.Equal(0, curve.PointAtStart.DistanceTo(new Point3d(0, 0, 0)), 3);
            Assert.Equal(0, curve.PointAtEnd.DistanceTo(new Point3d(10, 0, 0)), 3);
            var box = curve.GetBoundingBox(true);
            Assert.Equal(1, box.Max.Y, 3);
            Assert.Equal(-1, box.Min.Y, 3);
            // (1.25,1,0) is where the sharp style's first peak sits, and the smooth curve must
            // pass through it exactly.
            curve.ClosestPoint(new Point3d(1.25, 1, 0), out double t);
            Assert.Equal(0, curve.PointAt(t).DistanceTo(new Point3d(1.25, 1, 0)), 6);

            Cad.Type("ZigZag", "0,0,0", "Style=Sharp", "10,0,0");
            var sharp = Cad.Last<PolylineCurve>();
            // Nine points spaced 1.25 apart over 10 units make two full waves of 0, 1, 0, -1.
            Assert.Equal(new double[] { 0, 1, 0, -1, 0, 1, 0, -1, 0 }, sharp.ToArray().Select(p => p.Y));

            // Coincident end points fail with a message and add no object, so the count stays at
            // 2.
            var text = Cad.Type("ZigZag", "0,0,0", "0,0,0");
            Assert.Contains("Unable to create zig zag curve.", text);
            Assert.Equal(2, Cad.Objects.Length);
        }

        [Fact]
        public void ZigZagOptionsOutliveARestartButNotACancelledRun()
        {
            // Using one settings file for all three starts lets option values carry over a
            // restart.
            var settings = System.IO.Path.GetTempFileName();
            Cad.Start(settings);
            // Escape cancels the run, so Amplitude=3 is never stored, and the next prompt still
            // shows 1.
            Cad.Type("ZigZag", "0,0,0", "Amplitude=3", "Escape");
            Cad.Start(settings);
            // The prompt shows the values in force before this run's changes; the completed run
            // then stores Amplitude=2 and Ridges=6.
            Assert.Contains("( Amplitude=1 ", Cad.Type("ZigZag", "0,0,0", "Amplitude=2", "Ridges=6", "10,0,0"));
            Cad.Start(settings);
            Assert.Contains("( Amplitude=2 Divide=Count Ridges=6 ", Cad.Type("ZigZag", "0,0,0", "Escape"));
        }

        [Fact]
        public void ZigZagSideAndCountRules()
        {
            // Start, end, amplitude and the fixed boolean and Z axis stay the same; only the ridge
            // count, wave length, by-length flag, flip and peak vary.
            Curve zigzag(int ridges, double waveLength, bool byLength, bool flip, bool peak) =>
                ZigZag.Create(new Point3d(0, 0, 0), new Point3d(10, 0, 0), 1, ridges, waveLength, byLength, false, Vector3d.ZAxis, flip, peak);
            // Each ridge adds two points plus one closing point: 4 ridges give 4*2+1 = 9, and 6
            // ridges give 13.
            Assert.Equal(9, ((PolylineCurve)zigzag(4, 1, false, false, false)).PointCount);
            Assert.Equal(13, ((PolylineCurve)zigzag(6, 1, false, false, false)).PointCount);
            // By length with wave length 2 over 10 units gives 5 ridges, so 11 points, and the
            // ridge count of 4 is ignored.
            Assert.Equal(11, ((PolylineCurve)zigzag(4, 2, true, false, false)).PointCount);
            // Flip sends the first peak to -1; peak makes the curve start on a peak at y=1; zero
            // ridges gives null.
            Assert.Equal(-1, ((PolylineCurve)zigzag(4, 1, false, true, false)).Point(1).Y);
            Assert.Equal(1, ((PolylineCurve)zigzag(4, 1, false, false, true)).Point(0).Y);
            Assert.Null(zigzag(0, 1, false, false, false));
        }

        [Fact]
        public void SuperEllipseReweightsTheEllipseCorners()
        {
            Cad.Start();
            string[] ellipse = { "SuperEllipse", "0,0,0", "4,0,0", "0,2,0" };
            // Center 0,0,0 with radii 4 and 2; 0 is refused as an exponent and 4 is then accepted.
            var text = Cad.Type(ellipse.Concat(new[] { "0", "4", "" }).ToArray());
            Assert.Contains("Number must be greater than 0", text);
            var curve = Cad.Last<NurbsCurve>();
            Assert.True(curve.IsClosed);
            var box = curve.GetBoundingBox(true);
            Assert.True(box.Max.X <= 4 + 1e-9 && box.Max.Y <= 2 + 1e-9 && box.Min.X >= -4 - 1e-9);
            // At exponent 4, (3.364/4)^4 + (1.682/2)^4 = 0.5 + 0.5 = 1, a point that lies outside
            // the plain ellipse.
            var mid = curve.PointAt(0.5);
            Assert.Equal(3.364, mid.X, 3);
            Assert.Equal(1.682, mid.Y, 3);

            // Exponent 2 gives the ellipse back: x²/16 + y²/4 = 1 all round.
            Cad.Type(ellipse.Concat(new[] { "2", "" }).ToArray());
            var round = Cad.Last<NurbsCurve>();
            for (double t = 0; t < 4; t += 0.1)
            {
                var p = round.PointAt(t);
                Assert.Equal(1, p.X * p.X / 16 + p.Y * p.Y / 4, 9);
            }

            // Escape at the exponent prompt adds nothing, so there are still two curves.
            Cad.Type(ellipse.Concat(new[] { "Escape" }).ToArray());
            Assert.Equal(2, Cad.Objects.Length);
        }

        [Fact]
        public void SimplifyPolylineReplacesOnEnterAndLeavesItOnEscape()
        {
            Cad.Start();
            string[] polyline = { "Polyline", "0,0,0", "1,0.01,0", "2,0,0", "3,0.5,0", "4,0,0", "", "Name P" };
            // After P is picked, a first preview gives 2 points with deviation up to 0.5. Typing
            // 0.1 keeps 4 points, dropping only (1,0.01,0), and the empty line replaces P.
            var text = Cad.Type(polyline.Concat(new[] { "SimplifyPolyline", "P", "", "0.1", "" }).ToArray());
            Assert.Contains("Polyline point count: 5", text);
            Assert.Contains("Simplifed polyline point count: 2\n  Minimum deviation: 0\n  Maximum deviation: 0.5", text);
            Assert.Contains("Simplifed polyline point count: 4", text);
            Assert.Contains("4 points (0,0,0) (2,0,0) (3,0.5,0) (4,0,0)", Cad.Type("List"));

            // Escape leaves the already simplified 4-point P as it is.
            Cad.Type("SimplifyPolyline", "P", "", "Escape");
            Assert.Equal(4, Cad.Last<PolylineCurve>().PointCount);

            // A smooth ZigZag is not a polyline, so SimplifyPolyline will not take it.
            Assert.Contains("ZigZag (curve) cannot be picked here", Cad.Type("ZigZag", "0,0,0", "10,0,0", "SimplifyPolyline", "ZigZag", "Escape"));
        }

        [Fact]
        public void DouglasPeuckerKeepsTheFarthestPoint()
        {
            var points = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(1, 0.2, 0), new Point3d(2, 1, 0), new Point3d(3, 0.2, 0), new Point3d(4, 0, 0) };
            // The tolerance goes in squared. (2,1) is 1 from the chord, beyond 0.5, so it is kept.
            // (1,0.2) is then about 0.27 from its new chord, so it is dropped, and so is (3,0.2).
            var kept = new SimplifyPolylineCommand().SimplifyDouglasPeucker(points, 0.5 * 0.5);
            Assert.Equal(new[] { 0.0, 2, 4 }, kept.Select(p => p.X));
        }
    }
}
