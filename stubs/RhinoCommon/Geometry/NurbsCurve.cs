// Stand-in for the CAD host's SDK: rational NURBS curves (Rhino.Geometry.NurbsCurve). Control
// points are kept homogeneous (wx, wy, wz, w); knots follow the host's convention of
// order + count - 2 values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class NurbsCurve : Curve
    {
        internal double[][] Cv;     // homogeneous control points
        internal double[] Knots;

        /// <summary>
        /// This constructor is internal here, whereas the host's SDK offers it publicly.
        /// </summary>
        internal NurbsCurve(int degree, int pointCount)
        {
            Degree = degree;
            Cv = new double[pointCount][];
            for (int i = 0; i < pointCount; i++) Cv[i] = new double[] { 0, 0, 0, 1 };
            Knots = new double[degree + pointCount - 1];
        }

        public NurbsCurve(NurbsCurve other)
        {
            Degree = other.Degree;
            Cv = other.Cv.Select(c => (double[])c.Clone()).ToArray();
            Knots = (double[])other.Knots.Clone();
        }

        public int Degree { get; }
        public NurbsCurvePointList Points => new NurbsCurvePointList(this);
        /// <summary>
        /// Rational here means some weight differs from 1. In the host it is a stored flag, so a
        /// rational curve whose weights are all 1 still reports true there.
        /// </summary>
        public bool IsRational => Cv.Any(c => c[3] != 1.0);

        public override bool IsValid =>
            Cv.Length > Degree && Cv.All(c => c[3] > 0) && Knots.Zip(Knots.Skip(1), (a, b) => a <= b).All(x => x)
            && Knots[Degree - 1] < Knots[Cv.Length - 1];

        public override Interval Domain => new Interval(Knots[Degree - 1], Knots[Cv.Length - 1]);
        internal override double[] Spans => Knots.Where(k => k >= Domain.T0 && k <= Domain.T1).Distinct().ToArray();
        internal override IEnumerable<Point3d> Hull => Cv.Select(c => new Point3d(c[0] / c[3], c[1] / c[3], c[2] / c[3]));
        public override bool IsPolyline() => Degree == 1;

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = Degree == 1 ? new Polyline(Hull) : null;
            return polyline != null;
        }

        /// <summary>Full knot vector (one extra knot at each end), as the textbook algorithms use.</summary>
        double[] FullKnots
        {
            get
            {
                var u = new double[Knots.Length + 2];
                Knots.CopyTo(u, 1);
                u[0] = Knots[0];
                u[u.Length - 1] = Knots[Knots.Length - 1];
                return u;
            }
        }

        static int Span(double[] u, int n, int p, double t)
        {
            if (t >= u[n]) return n - 1;
            int k = p;
            while (k < n - 1 && u[k + 1] <= t) k++;
            return k;
        }

        public override Point3d PointAt(double t)
        {
            int p = Degree, n = Cv.Length;
            var u = FullKnots;
            int k = Span(u, n, p, t);
            var d = new double[p + 1][];
            for (int j = 0; j <= p; j++) d[j] = (double[])Cv[j + k - p].Clone();
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    double a = (t - u[j + k - p]) / (u[j + 1 + k - r] - u[j + k - p]);
                    for (int c = 0; c < 4; c++) d[j][c] = (1 - a) * d[j - 1][c] + a * d[j][c];
                }
            return new Point3d(d[p][0] / d[p][3], d[p][1] / d[p][3], d[p][2] / d[p][3]);
        }

        /// <summary>Inserts t (Boehm) until it has full multiplicity, so a control point lies on
        /// the curve there; returns that control point's index.</summary>
        int Split(double t)
        {
            int p = Degree;
            while (Knots.Count(k => k == t) < p)
            {
                var u = FullKnots;
                int n = Cv.Length, k = Span(u, n, p, t);
                var q = new double[n + 1][];
                for (int i = 0; i <= n; i++)
                {
                    if (i <= k - p) q[i] = Cv[i];
                    else if (i >= k + 1) q[i] = Cv[i - 1];
                    else
                    {
                        double a = (t - u[i]) / (u[i + p] - u[i]);
                        q[i] = new double[4];
                        for (int c = 0; c < 4; c++) q[i][c] = (1 - a) * Cv[i - 1][c] + a * Cv[i][c];
                    }
                }
                var knots = Knots.ToList();
                knots.Insert(k, t);   // full index k + 1 is Knots index k
                Cv = q;
                Knots = knots.ToArray();
            }
            return Array.IndexOf(Knots, t);
        }

        public override Curve Trim(double t0, double t1)
        {
            if (!(t0 < t1) || t0 < Domain.T0 || t1 > Domain.T1) return null;
            var c = new NurbsCurve(this);
            int a0 = c.Split(t0), a1 = c.Split(t1);
            var trimmed = new NurbsCurve(Degree, a1 - a0 + 1);
            for (int i = a0; i <= a1; i++) trimmed.Cv[i - a0] = c.Cv[i];
            Array.Copy(c.Knots, a0, trimmed.Knots, 0, trimmed.Knots.Length);
            return trimmed;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Cv.Length; i++)
            {
                var w = Cv[i][3];
                Points.SetPoint(i, xform * new Point3d(Cv[i][0] / w, Cv[i][1] / w, Cv[i][2] / w) * w);
                Cv[i][3] = w;
            }
            return true;
        }

        public override GeometryBase Duplicate() => new NurbsCurve(this);
    }

    public class NurbsCurvePointList
    {
        readonly NurbsCurve m_curve;
        internal NurbsCurvePointList(NurbsCurve curve) { m_curve = curve; }

        public int Count => m_curve.Cv.Length;

        /// <summary>The Euclidean point (homogeneous point divided by its weight).</summary>
        public bool GetPoint(int index, out Point3d point)
        {
            var c = m_curve.Cv[index];
            point = new Point3d(c[0] / c[3], c[1] / c[3], c[2] / c[3]);
            return true;
        }

        /// <summary>Stores (x, y, z, 1).</summary>
        public bool SetPoint(int index, Point3d point)
        {
            m_curve.Cv[index] = new[] { point.X, point.Y, point.Z, 1.0 };
            return true;
        }

        /// <summary>Changes the weight alone, leaving the stored (wx, wy, wz).</summary>
        public bool SetWeight(int index, double weight)
        {
            m_curve.Cv[index][3] = weight;
            return true;
        }

        public double Weight(int index) => m_curve.Cv[index][3];
    }
}
