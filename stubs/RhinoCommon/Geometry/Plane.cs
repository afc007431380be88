// Stand-in for the CAD host's SDK: planes and 4x4 transforms (Rhino.Geometry).
using System;

namespace Rhino.Geometry
{
    /// <summary>
    /// Planes and 4x4 transforms, where Transform composes plane frames through FromPlane and
    /// Inverse. Plane.IsValid checks only the Z axis length here, while RhinoCommon's Plane.IsValid
    /// also checks the origin and the other axes.
    /// </summary>
    public struct Plane
    {
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;

        /// <summary>A plane through origin with the given normal; its X axis is any direction
        /// perpendicular to the normal.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            var seed = Math.Abs(normal.X) < 0.9 ? Vector3d.XAxis : Vector3d.YAxis;
            var x = Vector3d.CrossProduct(Vector3d.CrossProduct(normal, seed), normal);
            x.Unitize();
            Origin = origin; XAxis = x; YAxis = Vector3d.CrossProduct(normal, x); ZAxis = normal;
        }

        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };
        public bool IsValid => Math.Abs(ZAxis.Length - 1) < 1e-9;

        public double DistanceTo(Point3d p) => (p - Origin) * ZAxis;
        public Point3d ClosestPoint(Point3d p) => p - ZAxis * DistanceTo(p);
    }

    public struct Transform
    {
        readonly double[,] m;
        Transform(double[,] values) { m = values; }

        public double this[int row, int column]
        {
            // A default Transform, whose m is null, reads as the identity here, so IsIdentity is
            // true for it. In RhinoCommon a default Transform holds all zeros.
            get => (m ?? Identity.m)[row, column];
            set { m[row, column] = value; }
        }

        public static Transform Identity
        {
            get
            {
                var t = new Transform(new double[4, 4]);
                for (int i = 0; i < 4; i++) t.m[i, i] = 1;
                return t;
            }
        }

        public bool IsValid
        {
            get
            {
                if (m == null) return false;
                foreach (var x in m) if (!RhinoMath.IsValidDouble(x)) return false;
                return true;
            }
        }

        public bool IsIdentity
        {
            get
            {
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        if (Math.Abs(this[i, j] - (i == j ? 1 : 0)) > RhinoMath.ZeroTolerance) return false;
                return true;
            }
        }

        /// <summary>Turns coordinates measured in plane1 into coordinates measured in plane0
        /// (GetSineWavePoint: world point to construction-plane coordinates).</summary>
        public static Transform ChangeBasis(Plane plane0, Plane plane1)
        {
            return Inverse(FromPlane(plane0)) * FromPlane(plane1);
        }

        /// <summary>Moves geometry so that plane0 lands on plane1: origin on origin, axes on axes.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            return FromPlane(plane1) * Inverse(FromPlane(plane0));
        }

        /// <summary>World coordinates of a point given in the plane's (x, y, z).</summary>
        static Transform FromPlane(Plane p)
        {
            var t = Identity;
            Vector3d[] axes = { p.XAxis, p.YAxis, p.ZAxis };
            for (int j = 0; j < 3; j++)
            {
                t[0, j] = axes[j].X; t[1, j] = axes[j].Y; t[2, j] = axes[j].Z;
            }
            t[0, 3] = p.Origin.X; t[1, 3] = p.Origin.Y; t[2, 3] = p.Origin.Z;
            return t;
        }

        /// <summary>Inverse of a rigid frame: the rotation's transpose and the moved origin.</summary>
        static Transform Inverse(Transform f)
        {
            var t = Identity;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) t[i, j] = f[j, i];
                t[i, 3] = -(f[0, i] * f[0, 3] + f[1, i] * f[1, 3] + f[2, i] * f[2, 3]);
            }
            return t;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var t = new Transform(new double[4, 4]);
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++) t.m[i, j] += a[i, k] * b[k, j];
            return t;
        }

        public static Point3d operator *(Transform t, Point3d p)
        {
            double w = t[3, 0] * p.X + t[3, 1] * p.Y + t[3, 2] * p.Z + t[3, 3];
            return new Point3d(
                (t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3]) / w,
                (t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3]) / w,
                (t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3]) / w);
        }

        public static Vector3d operator *(Transform t, Vector3d v) =>
            new Vector3d(t[0, 0] * v.X + t[0, 1] * v.Y + t[0, 2] * v.Z,
                         t[1, 0] * v.X + t[1, 1] * v.Y + t[1, 2] * v.Z,
                         t[2, 0] * v.X + t[2, 1] * v.Y + t[2, 2] * v.Z);
    }
}
