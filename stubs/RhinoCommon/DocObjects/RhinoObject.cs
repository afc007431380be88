// Stand-in for the CAD host's SDK: document objects, their attributes and references
// (Rhino.DocObjects). Partial: the UI part (stubs/RhinoCommon/UI) keeps selection by implementing
// GetSelected/SetSelected below, and may add members.
using System;
using System.Linq;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0, Point = 1, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20, TextDot = 0x2000,
        InstanceReference = 0x1000, PolysrfFilter = 0x200000, AnyObject = 0xFFFFFFFF,
    }

    public class ObjectAttributes
    {
        public string Name { get; set; }
        public int LayerIndex { get; set; }
        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public partial class RhinoObject
    {
        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc;
            Geometry = geometry;
            Attributes = attributes ?? doc.CreateDefaultAttributes();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public Guid ObjectId => Id;
        public RhinoDoc Document { get; }
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; set; }
        public string Name => Attributes.Name;
        /// <summary>Whether the last redraw drew it (display conduits may hide it).</summary>
        public bool Drawn { get; internal set; } = true;

        public ObjectType ObjectType
        {
            get
            {
                switch (Geometry)
                {
                    case Curve _: return ObjectType.Curve;
                    case Brep b: return b.Faces.Count == 1 ? ObjectType.Surface : ObjectType.Brep;
                    case Mesh _: return ObjectType.Mesh;
                    case TextDot _: return ObjectType.TextDot;
                    // Geometry of any other type gives None here. The host's objects report their
                    // own type, such as Point for a point object and InstanceReference for a block
                    // instance, whose Geometry is null in this stub.
                    default: return ObjectType.None;
                }
            }
        }

        public string ShortDescription(bool plural)
        {
            string s;
            switch (ObjectType)
            {
                case ObjectType.Curve: s = Geometry is PolylineCurve ? "polyline curve" : "curve"; break;
                case ObjectType.Surface: s = "surface"; break;
                case ObjectType.Brep: s = (Geometry as Brep).IsSolid ? "closed polysurface" : "open polysurface"; break;
                case ObjectType.Mesh: s = (Geometry as Mesh).IsClosed ? "closed mesh" : "open mesh"; break;
                case ObjectType.TextDot: s = "text dot"; break;
                default: s = "object"; break;
            }
            return plural ? s + "s" : s;
        }

        /// <summary>Name, type and key geometry, as the host's List and What print them.</summary>
        public void Description(TextLog log)
        {
            log.Print($"name: {Name ?? "(none)"}");
            log.Print($"type: {ShortDescription(false)}");
            log.Print(KeyGeometry());
        }

        internal string KeyGeometry()
        {
            switch (Geometry)
            {
                case PolylineCurve p: return $"{p.PointCount} points {string.Join(" ", p.ToArray())}";
                case NurbsCurve n:
                    var weights = n.IsRational ? ", weights " + string.Join(" ", Enumerable.Range(0, n.Points.Count).Select(i => RhinoMath.Format(n.Points.Weight(i)))) : "";
                    return $"degree {n.Degree}, {n.Points.Count} control points{(n.IsClosed ? ", closed" : "")}, from {n.PointAtStart} to {n.PointAtEnd}, box {n.GetBoundingBox(true)}{weights}";
                case Brep b: return $"{b.Faces.Count} faces, {b.Edges.Count} edges, box {b.GetBoundingBox(true)}";
                case Mesh m: return $"{m.Vertices.Count} vertices, {m.Faces.Count} faces, box {m.GetBoundingBox(true)}";
                case TextDot d: return $"\"{d.Text}\" at {d.Point}{(d.SecondaryText != null ? $", secondary \"{d.SecondaryText}\"" : "")}";
                default: return "";
            }
        }

        partial void GetSelected(ref bool selected);
        partial void SetSelected(bool select);
        internal bool HostIsSelected { get { bool s = false; GetSelected(ref s); return s; } }
        internal void HostSelect(bool select) => SetSelected(select);
    }

    public class InstanceDefinition
    {
        readonly RhinoObject[] m_objects;
        internal InstanceDefinition(RhinoObject[] objects) { m_objects = objects; }
        public int ObjectCount => m_objects.Length;
        public RhinoObject Object(int index) => m_objects[index];
    }

    public class InstanceObject : RhinoObject
    {
        internal InstanceObject(RhinoDoc doc, InstanceDefinition definition, ObjectAttributes attributes) : base(doc, null, attributes)
        {
            InstanceDefinition = definition;
        }
        public InstanceDefinition InstanceDefinition { get; }
    }

    /// <summary>A picked object, as a getter returns it.</summary>
    public class ObjRef
    {
        readonly RhinoObject m_object;
        internal ObjRef(RhinoObject obj) { m_object = obj; }
        public Guid ObjectId => m_object.Id;
        public RhinoObject Object() => m_object;
        public Curve Curve() => m_object.Geometry as Curve;
        public Brep Brep() => m_object.Geometry as Brep;
        public Mesh Mesh() => m_object.Geometry as Mesh;
    }
}
