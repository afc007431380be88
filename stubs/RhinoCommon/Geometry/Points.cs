// Stand-in for the CAD host's SDK: points, vectors, intervals and boxes (Rhino.Geometry).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>
    /// Plain value types for points, vectors, intervals and boxes. Point3d.Unset's sentinel
    /// coordinates mark a point as invalid, and a BoundingBox built from points starts from that
    /// unset pair and grows through Union.
    /// </summary>
    public struct Point3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public static Point3d Origin => new Point3d(0, 0, 0);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double DistanceTo(Point3d p) => (this - p).Length;
        public void Transform(Transform xf) => this = xf * this;
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator *(Point3d a, double s) => new Point3d(a.X * s, a.Y * s, a.Z * s);
        public static Point3d operator *(double s, Point3d a) => a * s;
        public static Point3d operator /(Point3d a, double s) => new Point3d(a.X / s, a.Y / s, a.Z / s);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static implicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Z.GetHashCode() * 13;
        public override string ToString() => $"({RhinoMath.Format(X)},{RhinoMath.Format(Y)},{RhinoMath.Format(Z)})";

        /// <summary>Parses the command line's "x,y,z" (or "x,y", z = 0).</summary>
        public static bool TryParse(string text, out Point3d point)
        {
            point = Unset;
            var parts = text.Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }
    }

    public struct Point2d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point2d(double x, double y) { X = x; Y = y; }
        public Point2d(Point3d p) : this(p.X, p.Y) { }
        public double DistanceTo(Point2d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
    }

    public struct Vector3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsTiny(double tolerance) => Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;
        public bool Unitize()
        {
            var l = Length;
            if (l <= 0) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public override string ToString() => new Point3d(X, Y, Z).ToString();
    }

    public struct Interval
    {
        public double T0 { get; set; }
        public double T1 { get; set; }
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double Mid => 0.5 * (T0 + T1);
        public double Length => T1 - T0;
    }

    public struct BoundingBox
    {
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(IEnumerable<Point3d> points) : this(Point3d.Unset, Point3d.Unset)
        {
            foreach (var p in points) Union(p);
        }
        public static BoundingBox Empty => new BoundingBox(Point3d.Unset, Point3d.Unset);
        /// <summary>
        /// This checks only that both corners have valid coordinates, so a box built from swapped
        /// corners still counts as valid. RhinoCommon's IsValid also requires Min to be at most Max
        /// on each axis, and its Empty box has corners (1,0,0) and (-1,0,0), not unset ones.
        /// </summary>
        public bool IsValid => Min.IsValid && Max.IsValid;
        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }
        public void Union(BoundingBox b)
        {
            if (!b.IsValid) return;
            Union(b.Min); Union(b.Max);
        }
        public override string ToString() => IsValid ? $"{Min} to {Max}" : "empty";
    }

    /// <summary>
    /// Empty here, whereas RhinoCommon's ComponentIndex carries a component type and an index.
    /// </summary>
    public struct ComponentIndex { }
}
