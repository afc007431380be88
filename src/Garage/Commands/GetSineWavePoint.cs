/*
 * Picks a point after a fixed start point, with a rubber-band line from the start. On each mouse
 * move, both points are mapped into the active construction plane, and the stored curve is drawn
 * only when that step reports success.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Garage.Commands
{
    class GetSineWavePoint : GetPoint
    {
        private readonly Point3d m_startPoint = Point3d.Unset;
        /// <summary>
        /// Set in OnMouseMove and read in OnDynamicDraw, so drawing follows the latest move.
        /// </summary>
        private bool m_draw;
        private NurbsCurve m_curve;
        public double Amplitude { get; set; } = 1;
        public double Phase { get; set; } = 1;

        public GetSineWavePoint(Point3d startPoint)
        {
            m_startPoint = startPoint;
            SetBasePoint(m_startPoint, true);
            DrawLineFromPoint(m_startPoint, true);
        }

        protected override void OnMouseMove(GetPointMouseEventArgs args)
        {
            m_draw = CalculateSineWave(args.Viewport, args.Point);
            base.OnMouseMove(args);
        }

        protected override void OnDynamicDraw(GetPointDrawEventArgs args)
        {
            if (m_draw)
            {
                args.Display.DrawCurve(m_curve, args.Display.DisplayPipelineAttributes.ObjectColor);
            }
            base.OnDynamicDraw(args);
        }

        private bool CalculateSineWave(RhinoViewport viewport, Point3d endPoint)
        {
            // Cleared first so an early return leaves no stale curve from a previous move.
            m_curve = null;
            Plane plane = viewport.ConstructionPlane();

            // Maps construction-plane coordinates to world XY, so x and y become in-plane
            // coordinates and z the height above the plane.
            Transform transformTo = Transform.ChangeBasis(plane, Plane.WorldXY);

            Point3d start = m_startPoint;
            start.Transform(transformTo);
            Point3d end = endPoint;
            end.Transform(transformTo);
            Plane pl = Plane.WorldXY;
            // Projecting onto WorldXY drops that height, so points off the plane compare by their
            // in-plane position only.
            start = pl.ClosestPoint(start);
            end = pl.ClosestPoint(end);

            Point2d start2d = new Point2d(start);
            Point2d end2d = new Point2d(end);
            // Points closer than about 1.5e-8 count as the same; for example, start (0,0) and end
            // (1e-9,0) give false.
            bool equal = start2d.DistanceTo(end2d) < 1.490116119385e-08;
            if (equal) { return false; }
            return m_curve != null && m_curve.IsValid;
        }
    }
}
