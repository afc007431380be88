// Stand-in for the CAD host's SDK: the document's object table (Rhino.DocObjects.Tables).
// Partial: the UI part may add members (e.g. selected objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public partial class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly RhinoDoc m_doc;
        readonly List<RhinoObject> m_objects = new List<RhinoObject>();
        internal ObjectTable(RhinoDoc doc) { m_doc = doc; }

        public int Count => m_objects.Count;
        internal RhinoObject Last => m_objects.LastOrDefault();
        public IEnumerator<RhinoObject> GetEnumerator() => m_objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public RhinoObject Find(Guid id) => m_objects.FirstOrDefault(o => o.Id == id);

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes = null)
        {
            if (geometry == null || !geometry.IsValid) return Guid.Empty;
            var obj = new RhinoObject(m_doc, geometry, attributes?.Duplicate());
            m_objects.Add(obj);
            return obj.Id;
        }

        public Guid AddCurve(Curve curve, ObjectAttributes attributes = null) => Add(curve, attributes);
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes = null) => Add(dot, attributes);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes = null) => Add(brep, attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes = null) => Add(mesh, attributes);

        /// <summary>Gives the object new geometry, keeping its id and attributes.</summary>
        public bool Replace(Guid id, Curve curve)
        {
            var obj = Find(id);
            if (obj == null || curve == null) return false;
            obj.Geometry = curve.Duplicate();
            return true;
        }

        /// <summary>Moves the object, or adds a moved copy when deleteOriginal is false; returns
        /// the id of the moved object.</summary>
        public Guid Transform(Guid id, Transform xform, bool deleteOriginal)
        {
            var obj = Find(id);
            if (obj == null) return Guid.Empty;
            if (deleteOriginal)
            {
                obj.Geometry.Transform(xform);
                return obj.Id;
            }
            var copy = obj.Geometry.Duplicate();
            copy.Transform(xform);
            return Add(copy, obj.Attributes);
        }
    }
}
