/*
 * Lets the user pick only closed, planar curves that can be read as a polyline, with planarity
 * checked against the tolerance given at construction.
 */
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Garage.Commands
{
    class GetClosedPlanarPolyline : GetObject
    {
        private double Tolerance { get; }

        public GetClosedPlanarPolyline(double tolerance) : base()
        {
            Tolerance = tolerance;
        }

        public override bool CustomGeometryFilter(RhinoObject rhinoObject, GeometryBase geometry, ComponentIndex componentIndex)
        {
            // All three tests must pass for the object to be selectable; any other geometry or an
            // open curve is rejected.
            if (geometry is Curve curve && curve.IsClosed)
            {
                if (curve.IsPlanar(Tolerance))
                {
                    if (curve.TryGetPolyline(out Polyline _))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
