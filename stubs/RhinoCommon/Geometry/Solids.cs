// Stand-in for the CAD host's SDK: planar-faced breps, meshes, text dots and volumes
// (Rhino.Geometry).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Solids are held as polygon lists. Brep keeps faces as corner arrays and takes its box from
    /// the eight-vertex Mesh, whose faces index a shared vertex list. Brep.ClosedFaces decides
    /// closure for both by requiring every directed edge to appear once together with its reverse,
    /// and Brep.Volume sums fan triangles for VolumeMassProperties. BrepEdge here is a straight
    /// PolylineCurve segment, whereas in RhinoCommon it derives from CurveProxy.
    /// </summary>
    public class BrepEdge : PolylineCurve
    {
        internal BrepEdge(Point3d a, Point3d b, int index, double tolerance) : base(new[] { a, b })
        {
            EdgeIndex = index;
            Tolerance = tolerance;
        }
        public int EdgeIndex { get; }
        public double Tolerance { get; }
    }

    /// <summary>A boundary of planar polygon faces, each listed counter-clockwise seen from outside.</summary>
    public class Brep : GeometryBase
    {
        internal List<Point3d[]> Faces = new List<Point3d[]>();
        public List<BrepEdge> Edges { get; } = new List<BrepEdge>();

        /// <summary>The host's Box: an axis-aligned box from two corners; every edge gets the tolerance.</summary>
        internal static Brep CreateBox(Point3d a, Point3d b, double edgeTolerance)
        {
            var m = MeshBox(a, b);
            var brep = new Brep();
            foreach (var f in m.Faces) brep.Faces.Add(f.Select(i => m.Vertices[i]).ToArray());
            foreach (var (i, j) in m.EdgePairs()) brep.Edges.Add(new BrepEdge(m.Vertices[i], m.Vertices[j], brep.Edges.Count, edgeTolerance));
            return brep;
        }

        internal static Mesh MeshBox(Point3d a, Point3d b)
        {
            double[] x = { Math.Min(a.X, b.X), Math.Max(a.X, b.X) }, y = { Math.Min(a.Y, b.Y), Math.Max(a.Y, b.Y) }, z = { Math.Min(a.Z, b.Z), Math.Max(a.Z, b.Z) };
            var mesh = new Mesh();
            for (int k = 0; k < 2; k++)
                for (int j = 0; j < 2; j++)
                    for (int i = 0; i < 2; i++) mesh.Vertices.Add(new Point3d(x[i], y[j], z[k]));
            // vertex index = i + 2j + 4k; faces counter-clockwise from outside
            mesh.Faces.AddRange(new[] { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 },
                new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } });
            return mesh;
        }

        public bool IsSolid => Edges.Count > 0 && Faces.Count > 0 && ClosedFaces(Faces.Select(f => f.ToList()));

        internal static bool ClosedFaces<T>(IEnumerable<List<T>> faces)
        {
            var count = new Dictionary<(T, T), int>();
            foreach (var f in faces)
                for (int i = 0; i < f.Count; i++)
                {
                    var e = (f[i], f[(i + 1) % f.Count]);
                    count[e] = count.TryGetValue(e, out var c) ? c + 1 : 1;
                }
            return count.All(kv => kv.Value == 1 && count.ContainsKey((kv.Key.Item2, kv.Key.Item1)));
        }

        /// <summary>Divergence theorem over fan triangles of the outward faces.</summary>
        internal static double Volume(IEnumerable<Point3d[]> faces)
        {
            double v = 0;
            foreach (var f in faces)
                for (int i = 1; i + 1 < f.Length; i++)
                    v += (Vector3d)f[0] * Vector3d.CrossProduct(f[i], f[i + 1]);
            return v / 6;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Faces.SelectMany(f => f));
        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Faces.Count; i++) Faces[i] = Faces[i].Select(p => xform * p).ToArray();
            foreach (var e in Edges) e.Transform(xform);
            return true;
        }
        public override GeometryBase Duplicate()
        {
            var b = new Brep();
            b.Faces.AddRange(Faces.Select(f => (Point3d[])f.Clone()));
            b.Edges.AddRange(Edges.Select(e => new BrepEdge(e.PointAtStart, e.PointAtEnd, e.EdgeIndex, e.Tolerance)));
            return b;
        }
    }

    public class MeshPoint
    {
        public Point3d Point { get; internal set; }
        public int FaceIndex { get; internal set; }
    }

    /// <summary>
    /// Faces here are index arrays of any corner count over double-precision vertices, whereas
    /// RhinoCommon meshes hold triangle and quad faces over single-precision vertices.
    /// </summary>
    public class Mesh : GeometryBase
    {
        internal List<Point3d> Vertices = new List<Point3d>();
        internal List<int[]> Faces = new List<int[]>();

        public bool IsClosed => Faces.Count > 0 && Brep.ClosedFaces(Faces.Select(f => f.ToList()));
        internal IEnumerable<Point3d[]> FacePoints => Faces.Select(f => f.Select(i => Vertices[i]).ToArray());

        internal IEnumerable<(int, int)> EdgePairs() =>
            Faces.SelectMany(f => f.Select((v, i) => (v, f[(i + 1) % f.Length]))).Where(e => e.Item1 < e.Item2).Distinct();

        /// <summary>The point of the mesh nearest the test point (fan triangles of each face);
        /// null when it is farther than maximumDistance (0: any distance).</summary>
        public MeshPoint ClosestMeshPoint(Point3d testPoint, double maximumDistance)
        {
            MeshPoint best = null;
            double bestD = double.MaxValue;
            int fi = 0;
            foreach (var f in FacePoints)
            {
                for (int i = 1; i + 1 < f.Length; i++)
                {
                    var p = ClosestOnTriangle(testPoint, f[0], f[i], f[i + 1]);
                    var d = p.DistanceTo(testPoint);
                    if (d < bestD) { bestD = d; best = new MeshPoint { Point = p, FaceIndex = fi }; }
                }
                fi++;
            }
            return maximumDistance > 0 && bestD > maximumDistance ? null : best;
        }

        /// <summary>The unit normal of the face the mesh point lies on.</summary>
        public Vector3d NormalAt(MeshPoint meshPoint)
        {
            var f = FacePoints.ElementAt(meshPoint.FaceIndex);
            var n = Vector3d.CrossProduct(f[1] - f[0], f[2] - f[0]);
            n.Unitize();
            return n;
        }

        static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            var n = Vector3d.CrossProduct(b - a, c - a);
            n.Unitize();
            var q = p - n * ((p - a) * n);
            bool inside = true;
            foreach (var (u, v) in new[] { (a, b), (b, c), (c, a) })
                if (Vector3d.CrossProduct(v - u, q - u) * n < 0) inside = false;
            if (inside) return q;
            Point3d best = a;
            foreach (var (u, v) in new[] { (a, b), (b, c), (c, a) })
            {
                var seg = new PolylineCurve(new[] { u, v });
                seg.ClosestPoint(p, out double t);
                if (seg.PointAt(t).DistanceTo(p) < best.DistanceTo(p)) best = seg.PointAt(t);
            }
            return best;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices);
        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices[i] = xform * Vertices[i];
            return true;
        }
        public override GeometryBase Duplicate() =>
            new Mesh { Vertices = new List<Point3d>(Vertices), Faces = Faces.Select(f => (int[])f.Clone()).ToList() };
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location) { Text = text; Point = location; }
        public string Text { get; set; }
        public Point3d Point { get; set; }
        public string SecondaryText { get; set; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { Point });
        public override bool Transform(Transform xform) { Point = xform * Point; return true; }
        public override GeometryBase Duplicate() => new TextDot(Text, Point) { SecondaryText = SecondaryText };
    }

    public class VolumeMassProperties
    {
        public double Volume { get; private set; }

        /// <summary>The enclosed volume of a closed brep; null when it is open.</summary>
        public static VolumeMassProperties Compute(Brep brep) =>
            brep != null && brep.IsSolid ? new VolumeMassProperties { Volume = Math.Abs(Brep.Volume(brep.Faces)) } : null;

        public static VolumeMassProperties Compute(Mesh mesh) =>
            mesh != null && mesh.IsClosed ? new VolumeMassProperties { Volume = Math.Abs(Brep.Volume(mesh.FacePoints)) } : null;
    }
}
