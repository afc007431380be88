// Stand-in for the CAD host's SDK: curve-plane intersection (Rhino.Geometry.Intersect).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public Point3d PointA { get; internal set; }
        public double ParameterA { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        internal readonly List<IntersectionEvent> Events = new List<IntersectionEvent>();
        public int Count => Events.Count;
        public IntersectionEvent this[int index] => Events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => Events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Intersection
    {
        /// <summary>Points where the curve crosses or touches the plane: sign changes of the
        /// distance between samples, refined by bisection.</summary>
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            var result = new CurveIntersections();
            void Add(double t)
            {
                var pt = curve.PointAt(t);
                foreach (var e in result.Events)
                    if (e.PointA.DistanceTo(pt) <= tolerance) return;
                result.Events.Add(new IntersectionEvent { PointA = pt, ParameterA = t });
            }
            double prevT = double.NaN, prevD = 0;
            foreach (var t in curve.Samples(curve is PolylineCurve ? 1 : 32))
            {
                var d = plane.DistanceTo(curve.PointAt(t));
                // A stretch lying in the plane gives separate point events here, not the overlap
                // event the host reports. The tolerance only merges events nearer than it.
                if (Math.Abs(d) <= RhinoMath.ZeroTolerance) Add(t);
                else if (!double.IsNaN(prevT) && Math.Abs(prevD) > RhinoMath.ZeroTolerance && Math.Sign(d) != Math.Sign(prevD))
                {
                    double a = prevT, b = t, da = prevD;
                    for (int i = 0; i < 100 && b - a > 1e-15; i++)
                    {
                        var m = 0.5 * (a + b);
                        var dm = plane.DistanceTo(curve.PointAt(m));
                        if (Math.Sign(dm) == Math.Sign(da)) { a = m; da = dm; } else b = m;
                    }
                    Add(0.5 * (a + b));
                }
                prevT = t; prevD = d;
            }
            return result;
        }
    }
}
