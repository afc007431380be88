// Stand-in for the CAD host's SDK: geometry base, curves, polylines and the curve math the
// commands call (Rhino.Geometry).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        public virtual bool IsValid => true;
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public abstract bool Transform(Transform xform);
        public abstract GeometryBase Duplicate();
    }

    public abstract class Curve : GeometryBase
    {
        public abstract Interval Domain { get; }
        public abstract Point3d PointAt(double t);
        public abstract Curve Trim(double t0, double t1);
        /// <summary>Parameters where the curve's smooth pieces meet (segment ends, knots).</summary>
        internal abstract double[] Spans { get; }
        /// <summary>Points whose plane holds the curve (vertices or control points).</summary>
        internal abstract IEnumerable<Point3d> Hull { get; }

        public Point3d PointAtStart => PointAt(Domain.T0);
        public Point3d PointAtEnd => PointAt(Domain.T1);
        public bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance;
        public virtual bool IsPolyline() => false;
        public virtual bool TryGetPolyline(out Polyline polyline) { polyline = null; return false; }

        public bool IsPlanar(double tolerance)
        {
            var pts = Hull.ToList();
            var p0 = pts[0];
            var p1 = pts.OrderByDescending(p => p.DistanceTo(p0)).First();
            var n = Vector3d.Zero;
            foreach (var p in pts)
            {
                var c = Vector3d.CrossProduct(p1 - p0, p - p0);
                if (c.Length > n.Length) n = c;
            }
            if (n.IsTiny(RhinoMath.ZeroTolerance)) return true; // a line
            var plane = new Plane(p0, n);
            return pts.All(p => Math.Abs(plane.DistanceTo(p)) <= tolerance);
        }

        /// <summary>Points along the curve: each span divided into the given number of parts.</summary>
        internal IEnumerable<double> Samples(int perSpan)
        {
            var s = Spans;
            for (int i = 0; i + 1 < s.Length; i++)
                for (int j = 0; j < perSpan; j++) yield return s[i] + (s[i + 1] - s[i]) * j / perSpan;
            yield return s[s.Length - 1];
        }

        /// <summary>
        /// Both boxes here are built from points. The accurate box comes from 64 samples per span
        /// on the curve, so it can fall just inside the exact box the host computes. The other box
        /// comes from the vertices or control points.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) =>
            new BoundingBox(accurate ? Samples(64).Select(PointAt) : Hull);

        public virtual bool ClosestPoint(Point3d testPoint, out double t)
        {
            // The result is only as global as the 32 samples per span, since a ternary search
            // refines only around the nearest sample. It returns true for every input, whereas the
            // host's method finds the true closest point and can report failure.
            t = Samples(32).OrderBy(u => PointAt(u).DistanceTo(testPoint)).First();
            // Ternary search around the nearest sample.
            var step = Domain.Length / (32.0 * Math.Max(1, Spans.Length - 1));
            double a = Math.Max(Domain.T0, t - step), b = Math.Min(Domain.T1, t + step);
            for (int i = 0; i < 80; i++)
            {
                double m1 = a + (b - a) / 3, m2 = b - (b - a) / 3;
                if (PointAt(m1).DistanceTo(testPoint) < PointAt(m2).DistanceTo(testPoint)) b = m2; else a = m1;
            }
            t = 0.5 * (a + b);
            return true;
        }

        /// <summary>A cubic through the points: chord-length parameters, a C2 spline with natural
        /// ends, written as Bezier spans (triple knots).</summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
        {
            var p = new List<Point3d>();
            foreach (var q in points)
                if (p.Count == 0 || q.DistanceTo(p[p.Count - 1]) > RhinoMath.ZeroTolerance) p.Add(q);
            int n = p.Count - 1;
            // Any degree other than 3, or fewer than two distinct points, gives null here. The
            // host also builds interpolated curves of other odd degrees, such as 1 and 5.
            if (n < 1 || degree != 3) return null;
            var t = new double[n + 1];
            for (int i = 1; i <= n; i++) t[i] = t[i - 1] + p[i].DistanceTo(p[i - 1]);
            // Tridiagonal system for the tangents m: a m[i-1] + b m[i] + c m[i+1] = r.
            var a = new double[n + 1]; var b = new double[n + 1]; var c = new double[n + 1];
            var r = new Vector3d[n + 1];
            b[0] = 2; c[0] = 1; r[0] = 3.0 / (t[1] - t[0]) * (p[1] - p[0]);
            a[n] = 1; b[n] = 2; r[n] = 3.0 / (t[n] - t[n - 1]) * (p[n] - p[n - 1]);
            for (int i = 1; i < n; i++)
            {
                double h0 = t[i] - t[i - 1], h1 = t[i + 1] - t[i];
                a[i] = h1; b[i] = 2 * (h0 + h1); c[i] = h0;
                r[i] = 3 * (h1 / h0 * (p[i] - p[i - 1]) + h0 / h1 * (p[i + 1] - p[i]));
            }
            for (int i = 1; i <= n; i++)
            {
                var f = a[i] / b[i - 1];
                b[i] -= f * c[i - 1];
                r[i] = r[i] - f * r[i - 1];
            }
            var m = new Vector3d[n + 1];
            m[n] = r[n] * (1 / b[n]);
            for (int i = n - 1; i >= 0; i--) m[i] = (r[i] - c[i] * m[i + 1]) * (1 / b[i]);

            var curve = new NurbsCurve(3, 3 * n + 1);
            for (int i = 0; i < n; i++)
            {
                var h = t[i + 1] - t[i];
                curve.Points.SetPoint(3 * i, p[i]);
                curve.Points.SetPoint(3 * i + 1, p[i] + m[i] * (h / 3));
                curve.Points.SetPoint(3 * i + 2, p[i + 1] - m[i + 1] * (h / 3));
            }
            curve.Points.SetPoint(3 * n, p[n]);
            for (int i = 0; i <= n; i++)
                for (int k = 0; k < 3; k++) curve.Knots[3 * i + k] = t[i];
            return curve;
        }

        /// <summary>Largest and smallest distance from either curve's points to the other curve.</summary>
        public static bool GetDistancesBetweenCurves(Curve curveA, Curve curveB, double tolerance,
            out double maxDistance, out double maxDistanceParameterA, out double maxDistanceParameterB,
            out double minDistance, out double minDistanceParameterA, out double minDistanceParameterB)
        {
            maxDistance = maxDistanceParameterA = maxDistanceParameterB = RhinoMath.UnsetValue;
            minDistance = minDistanceParameterA = minDistanceParameterB = RhinoMath.UnsetValue;
            if (curveA == null || curveB == null) return false;
            double max = -1, min = double.MaxValue;
            // The tolerance argument is ignored here. Both results come from 16 samples per span
            // on each curve, each paired with its nearest point on the other curve, so they are
            // estimates rather than the host's tolerance-driven values.
            foreach (var (from, to, aToB) in new[] { (curveA, curveB, true), (curveB, curveA, false) })
            {
                foreach (var s in from.Samples(16))
                {
                    var pt = from.PointAt(s);
                    to.ClosestPoint(pt, out double u);
                    var d = pt.DistanceTo(to.PointAt(u));
                    double ta = aToB ? s : u, tb = aToB ? u : s;
                    if (d > max) { max = d; maxDistanceParameterA = ta; maxDistanceParameterB = tb; }
                    if (d < min) { min = d; minDistanceParameterA = ta; minDistanceParameterB = tb; }
                }
            }
            maxDistance = max;
            minDistance = min;
            return true;
        }
    }

    /// <summary>
    /// The host's Polyline derives from its own point list class, not from List&lt;Point3d&gt;, so
    /// that class's extra members are absent here.
    /// </summary>
    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
    }

    public class PolylineCurve : Curve
    {
        readonly List<Point3d> m_points;
        public PolylineCurve(IEnumerable<Point3d> points) { m_points = new List<Point3d>(points); }

        public int PointCount => m_points.Count;
        public Point3d Point(int index) => m_points[index];
        public Point3d[] ToArray() => m_points.ToArray();
        public override bool IsValid => m_points.Count >= 2;
        public override Interval Domain => new Interval(0, m_points.Count - 1);
        internal override double[] Spans => Enumerable.Range(0, m_points.Count).Select(i => (double)i).ToArray();
        internal override IEnumerable<Point3d> Hull => m_points;
        public override bool IsPolyline() => true;
        public override bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(m_points); return true; }

        public override Point3d PointAt(double t)
        {
            int i = Math.Max(0, Math.Min(m_points.Count - 2, (int)Math.Floor(t)));
            var f = t - i;
            return m_points[i] + (m_points[i + 1] - m_points[i]) * f;
        }

        public override Curve Trim(double t0, double t1)
        {
            if (!(t0 < t1) || t0 < Domain.T0 || t1 > Domain.T1) return null;
            var pts = new List<Point3d> { PointAt(t0) };
            // Vertices at (or within 1e-6 of) a trim end are that end already.
            for (int i = (int)Math.Floor(t0) + 1; i < t1 - 1e-6; i++)
                if (i - t0 > 1e-6) pts.Add(m_points[i]);
            pts.Add(PointAt(t1));
            return new PolylineCurve(pts);
        }

        public override bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = 0;
            double best = double.MaxValue;
            for (int i = 0; i + 1 < m_points.Count; i++)
            {
                var d = m_points[i + 1] - m_points[i];
                var len2 = d * d;
                var s = len2 > 0 ? Math.Max(0, Math.Min(1, (testPoint - m_points[i]) * d / len2)) : 0;
                var dist = (m_points[i] + d * s).DistanceTo(testPoint);
                if (dist < best) { best = dist; t = i + s; }
            }
            return true;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < m_points.Count; i++) m_points[i] = xform * m_points[i];
            return true;
        }

        public override GeometryBase Duplicate() => new PolylineCurve(m_points);
    }
}
