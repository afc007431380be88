// Stand-in for the CAD host's SDK: views, display conduits and the display pipeline
// (Rhino.Display). A redraw runs every enabled conduit over the document and records what was drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>
    /// Records drawing instead of doing it. On each redraw, every enabled conduit first decides
    /// whether each object is drawn, and that flag is stored on the object. The conduits are then
    /// given a bounding box. Last, they draw into an overlay pipeline, whose geometry is kept in
    /// OverlayDrawn. Conduits are enabled through one static list that every view reads.
    /// </summary>
    public class ViewTable
    {
        readonly RhinoDoc m_doc;
        internal ViewTable(RhinoDoc doc) { m_doc = doc; ActiveView = new RhinoView(doc); }
        public RhinoView ActiveView { get; }
        public void Redraw() => ActiveView.Redraw();
    }

    public class RhinoView
    {
        readonly RhinoDoc m_doc;
        internal RhinoView(RhinoDoc doc) { m_doc = doc; }
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
        /// <summary>What the enabled conduits drew over the objects at the last redraw.</summary>
        public List<GeometryBase> OverlayDrawn { get; private set; } = new List<GeometryBase>();

        public void Redraw()
        {
            var conduits = DisplayConduit.EnabledConduits();
            foreach (var obj in m_doc.Objects)
            {
                var e = new DrawObjectEventArgs(obj);
                foreach (var c in conduits) c.RunPreDrawObject(e);
                obj.Drawn = e.DrawObject;
            }
            var box = new CalculateBoundingBoxEventArgs();
            foreach (var c in conduits) c.RunCalculateBoundingBox(box);
            var draw = new DrawEventArgs(new DisplayPipeline());
            foreach (var c in conduits) c.RunDrawOverlay(draw);
            OverlayDrawn = draw.Display.Drawn;
        }
    }

    /// <summary>
    /// In Rhino the construction plane belongs to the viewport and can be changed, but this stub
    /// gives world XY for every viewport.
    /// </summary>
    public class RhinoViewport
    {
        /// <summary>The view's construction plane: world XY.</summary>
        public Plane ConstructionPlane() => Plane.WorldXY;
    }

    public enum PointStyle { Simple, ControlPoint, RoundControlPoint, ActivePoint, RoundActivePoint, X }

    public class DisplayPipelineAttributes
    {
        public Color ObjectColor { get; set; } = Color.Black;
    }

    public class DisplayPipeline
    {
        internal readonly List<GeometryBase> Drawn = new List<GeometryBase>();
        public DisplayPipelineAttributes DisplayPipelineAttributes { get; } = new DisplayPipelineAttributes();
        public void DrawCurve(Curve curve, Color color) { if (curve != null) Drawn.Add(curve); }
        public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, int radius, Color color)
        {
            foreach (var p in points) Drawn.Add(new TextDot("", p));
        }
        public void DrawLine(Point3d from, Point3d to, Color color) => Drawn.Add(new PolylineCurve(new[] { from, to }));
    }

    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(DisplayPipeline display) { Display = display; }
        public DisplayPipeline Display { get; }
    }

    public class DrawObjectEventArgs : DrawEventArgs
    {
        internal DrawObjectEventArgs(RhinoObject obj) : base(new DisplayPipeline()) { RhinoObject = obj; }
        public RhinoObject RhinoObject { get; }
        public bool DrawObject { get; set; } = true;
    }

    public class CalculateBoundingBoxEventArgs : EventArgs
    {
        public BoundingBox BoundingBox { get; private set; } = BoundingBox.Empty;
        public void IncludeBoundingBox(BoundingBox box)
        {
            var b = BoundingBox;
            b.Union(box);
            BoundingBox = b;
        }
    }

    public class DisplayConduit
    {
        static readonly List<DisplayConduit> s_enabled = new List<DisplayConduit>();
        internal static List<DisplayConduit> EnabledConduits() => new List<DisplayConduit>(s_enabled);
        internal static void DisableAll() => s_enabled.Clear();

        public bool Enabled
        {
            get => s_enabled.Contains(this);
            set
            {
                s_enabled.Remove(this);
                if (value) s_enabled.Add(this);
            }
        }

        protected virtual void PreDrawObject(DrawObjectEventArgs e) { }
        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }
        protected virtual void CalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs e) { }
        protected virtual void DrawOverlay(DrawEventArgs e) { }

        internal void RunPreDrawObject(DrawObjectEventArgs e) => PreDrawObject(e);
        internal void RunCalculateBoundingBox(CalculateBoundingBoxEventArgs e) => CalculateBoundingBox(e);
        internal void RunDrawOverlay(DrawEventArgs e) => DrawOverlay(e);
    }
}
