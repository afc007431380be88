// Stand-in for the CAD host's SDK: point getters (Rhino.Input.Custom). A typed point is taken as
// picked in the active view: the getter's constraint applies, then OnMouseMove and OnDynamicDraw
// run for it as the cursor would make them, then it is returned.
using System;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
    using Rhino.Input;

    /// <summary>
    /// Typed points are taken as picks in the active view, constrained, then passed to the
    /// mouse-move and dynamic-draw hooks; GetTransform and GetEllipse build on GetPoint.
    /// </summary>
    public class GetPointMouseEventArgs : EventArgs
    {
        internal GetPointMouseEventArgs(RhinoViewport viewport, Point3d point) { Viewport = viewport; Point = point; }
        public RhinoViewport Viewport { get; }
        public Point3d Point { get; }
    }

    public class GetPointDrawEventArgs : DrawEventArgs
    {
        internal GetPointDrawEventArgs(RhinoViewport viewport, Point3d point) : base(new DisplayPipeline()) { Viewport = viewport; CurrentPoint = point; }
        public RhinoViewport Viewport { get; }
        public Point3d CurrentPoint { get; }
    }

    public class GetPoint : GetBaseClass
    {
        Point3d m_base = Point3d.Unset, m_lineFrom = Point3d.Unset;
        Plane? m_plane;
        Mesh m_mesh;

        /// <summary>
        /// The distance flags are ignored and the base point is stored but never read in this stub,
        /// unlike the host, which shows the distance from it.
        /// </summary>
        public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) => m_base = basePoint;
        public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar) => m_lineFrom = startPoint;
        /// <summary>
        /// Both Constrain overloads ignore their second flag in this stub, so a typed point is
        /// always moved onto the plane or mesh.
        /// </summary>
        public bool Constrain(Plane plane, bool allowElevator) { m_plane = plane; return true; }
        public bool Constrain(Mesh mesh, bool allowPickingPointOffObject) { m_mesh = mesh; return mesh != null; }

        public GetResult Get() => Run();

        internal override bool AcceptsPoint => true;
        internal override GetResult? OnPoint(Point3d point)
        {
            if (m_plane.HasValue) point = m_plane.Value.ClosestPoint(point);
            if (m_mesh != null) point = m_mesh.ClosestMeshPoint(point, 0).Point;
            var viewport = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            OnMouseMove(new GetPointMouseEventArgs(viewport, point));
            OnDynamicDraw(new GetPointDrawEventArgs(viewport, point));
            m_point = point;
            return GetResult.Point;
        }

        protected virtual void OnMouseMove(GetPointMouseEventArgs e) { }

        protected virtual void OnDynamicDraw(GetPointDrawEventArgs e)
        {
            if (m_lineFrom.IsValid) e.Display.DrawLine(m_lineFrom, e.CurrentPoint, e.Display.DisplayPipelineAttributes.ObjectColor);
        }
    }

    /// <summary>A point getter whose point defines a transform of the objects it was given.</summary>
    public abstract class GetTransform : GetPoint
    {
        protected TransformObjectList ObjectList { get; private set; } = new TransformObjectList();
        public void AddTransformObjects(TransformObjectList list) => ObjectList = list;
        public GetResult GetXform() => Get();
        public abstract Transform CalculateTransform(RhinoViewport viewport, Point3d point);

        /// <summary>Draws the objects moved by the transform at the current point.</summary>
        protected override void OnDynamicDraw(GetPointDrawEventArgs e)
        {
            base.OnDynamicDraw(e);
            var xf = CalculateTransform(e.Viewport, e.CurrentPoint);
            if (!xf.IsValid) return;
            foreach (var obj in ObjectList)
            {
                var g = obj.Geometry.Duplicate();
                g.Transform(xf);
                // Only curves are drawn in this stub, unlike the host, which draws every object in
                // the list.
                if (g is Curve c) e.Display.DrawCurve(c, e.Display.DisplayPipelineAttributes.ObjectColor);
            }
        }
    }

    /// <summary>Center, end of the first axis, end of the second axis; the ellipse as a closed
    /// rational degree-2 curve of 9 control points starting at the first axis end, corners (odd
    /// indices) weighted √2/2.</summary>
    public class GetEllipse
    {
        public bool MarkFoci { get; set; }

        public Commands.Result Get(out NurbsCurve ellipse)
        {
            ellipse = null;
            var pts = new Point3d[3];
            string[] prompts = { "Center of ellipse", "End of first axis", "End of second axis" };
            for (int i = 0; i < 3; i++)
            {
                var gp = new GetPoint();
                gp.SetCommandPrompt(prompts[i]);
                if (i > 0) gp.SetBasePoint(pts[0], true);
                if (gp.Get() != GetResult.Point) return gp.CommandResult();
                pts[i] = gp.Point();
            }
            var u = pts[1] - pts[0];
            var w = pts[2] - pts[0];
            var v = u.Length > 0 ? w - u * ((w * u) / (u * u)) : w;
            if (u.IsTiny(RhinoMath.ZeroTolerance) || v.IsTiny(RhinoMath.ZeroTolerance))
            {
                RhinoApp.WriteLine("Ellipse axes must not be zero.");
                return Commands.Result.Failure;
            }
            ellipse = new NurbsCurve(2, 9);
            int[][] uv = { new[] { 1, 0 }, new[] { 1, 1 }, new[] { 0, 1 }, new[] { -1, 1 }, new[] { -1, 0 }, new[] { -1, -1 }, new[] { 0, -1 }, new[] { 1, -1 }, new[] { 1, 0 } };
            double corner = Math.Sqrt(0.5);
            for (int i = 0; i < 9; i++)
            {
                var p = pts[0] + u * uv[i][0] + v * uv[i][1];
                var wt = i % 2 == 1 ? corner : 1.0;
                ellipse.Points.SetPoint(i, p * wt);
                ellipse.Points.SetWeight(i, wt);
            }
            double[] knots = { 0, 0, 1, 1, 2, 2, 3, 3, 4, 4 };
            knots.CopyTo(ellipse.Knots, 0);
            return Commands.Result.Success;
        }
    }
}
