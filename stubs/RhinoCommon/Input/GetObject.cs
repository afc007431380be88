// Stand-in for the CAD host's SDK: number, option and object getters (Rhino.Input.Custom).
// Objects are picked by typing their names (several lines for several objects) or "all";
// objects already selected count when preselection is on.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Rhino.Input.Custom
{
    using Rhino.Input;

    /// <summary>
    /// The getters read typed answers from the command line; GetObject picks objects by name or
    /// "all", takes acceptable selected objects first when preselection is on, and checks type,
    /// closed or open state and the custom filter through Accepts.
    /// </summary>
    [Flags]
    public enum GeometryAttributeFilter
    {
        ClosedCurve = 1, OpenCurve = 2, ClosedSurface = 0x10, OpenSurface = 0x20, ClosedPolysrf = 0x100,
        OpenPolysrf = 0x200, ClosedMesh = 0x1000, OpenMesh = 0x2000,
    }

    public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);

    public class GetNumber : GetBaseClass
    {
        double? m_lower;
        bool m_strict;

        public void SetDefaultNumber(double defaultNumber) => DefaultNumber = defaultNumber;
        public void SetLowerLimit(double lowerLimit, bool strictlyGreaterThan) { m_lower = lowerLimit; m_strict = strictlyGreaterThan; }
        public GetResult Get() => Run();

        internal override bool AcceptsNumber => true;
        internal override bool NumberAllowed(double number)
        {
            if (m_lower.HasValue && (m_strict ? number <= m_lower : number < m_lower))
            {
                RhinoApp.WriteLine($"Number must be greater than {(m_strict ? "" : "or equal to ")}{RhinoMath.Format(m_lower.Value)}");
                return false;
            }
            return base.NumberAllowed(number);
        }
    }

    public class GetOption : GetBaseClass
    {
        public GetResult Get() => Run();
    }

    public class GetObject : GetBaseClass
    {
        readonly List<RhinoObject> m_picked = new List<RhinoObject>();
        GetObjectGeometryFilter m_filter;
        bool m_preselect = true;
        int m_max;

        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
        public GeometryAttributeFilter GeometryAttributeFilter { get; set; }
        /// <summary>
        /// GroupSelect and SubObjectSelect are stored but never read in this stub, unlike the host,
        /// where they make a pick take whole groups or subobjects.
        /// </summary>
        public bool GroupSelect { get; set; }
        public bool SubObjectSelect { get; set; } = true;
        public bool DeselectAllBeforePostSelect { get; set; } = true;

        /// <summary>
        /// The second flag is ignored in this stub: preselected objects the filters reject are
        /// always skipped and the rest are used, while the host, when that flag is false, does not
        /// use such a preselection.
        /// </summary>
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) => m_preselect = enable;
        public void SetCustomGeometryFilter(GetObjectGeometryFilter filter) => m_filter = filter;
        public virtual bool CustomGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex) =>
            m_filter == null || m_filter(rhObject, geometry, componentIndex);

        public int ObjectCount => m_picked.Count;
        public ObjRef Object(int index) => new ObjRef(m_picked[index]);
        public ObjRef[] Objects() => m_picked.Select(o => new ObjRef(o)).ToArray();

        public GetResult Get() => GetMultiple(1, 1);

        /// <summary>At least minimumNumber objects; maximumNumber 0 means no limit (Enter ends).</summary>
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            m_picked.Clear();
            m_max = maximumNumber;
            var doc = RhinoDoc.ActiveDoc;
            if (m_preselect)
            {
                m_picked.AddRange(doc.Objects.Where(o => o.HostIsSelected && Accepts(o)));
                if (m_picked.Count > 0 && (maximumNumber <= 0 || m_picked.Count <= maximumNumber)) return Done(GetResult.Object);
                m_picked.Clear();
            }
            if (DeselectAllBeforePostSelect)
                foreach (var o in doc.Objects) o.HostSelect(false);
            return Done(Run());
        }

        GetResult Done(GetResult result)
        {
            if (result != GetResult.Object) m_picked.Clear();
            return SetResult(result);
        }

        internal override GetResult OnEnter() => m_picked.Count > 0 ? GetResult.Object : base.OnEnter();

        internal override bool TryOther(string entry, ref GetResult? result)
        {
            var doc = RhinoDoc.ActiveDoc;
            bool all = entry.Equals("all", StringComparison.OrdinalIgnoreCase);
            var named = doc.Objects.Where(o => all || string.Equals(o.Name, entry, StringComparison.OrdinalIgnoreCase)).ToList();
            if (named.Count == 0)
            {
                RhinoApp.WriteLine($"No object named {entry}");
                return true;
            }
            foreach (var o in named)
            {
                if (!Accepts(o))
                {
                    if (!all) RhinoApp.WriteLine($"{o.Name} ({o.ShortDescription(false)}) cannot be picked here");
                    continue;
                }
                if (m_picked.Contains(o)) continue;
                m_picked.Add(o);
                o.HostSelect(true);
                CommandLine.PostSelected.Add(o);
                if (m_max > 0 && m_picked.Count >= m_max) { result = GetResult.Object; break; }
            }
            return true;
        }

        internal bool Accepts(RhinoObject o)
        {
            var type = o.ObjectType;
            var filter = GeometryFilter;
            bool typeOk = (filter & type) != 0 || (type == ObjectType.Brep && (filter & ObjectType.PolysrfFilter) != 0);
            if (!typeOk || o.Geometry == null) return false;
            if (GeometryAttributeFilter != 0)
            {
                GeometryAttributeFilter need;
                switch (o.Geometry)
                {
                    case Brep b: need = type == ObjectType.Surface ? (b.IsSolid ? GeometryAttributeFilter.ClosedSurface : GeometryAttributeFilter.OpenSurface)
                                                                    : (b.IsSolid ? GeometryAttributeFilter.ClosedPolysrf : GeometryAttributeFilter.OpenPolysrf); break;
                    case Mesh m: need = m.IsClosed ? GeometryAttributeFilter.ClosedMesh : GeometryAttributeFilter.OpenMesh; break;
                    case Curve c: need = c.IsClosed ? GeometryAttributeFilter.ClosedCurve : GeometryAttributeFilter.OpenCurve; break;
                    default: need = 0; break;
                }
                if ((GeometryAttributeFilter & need) == 0) return false;
            }
            return CustomGeometryFilter(o, o.Geometry, new ComponentIndex());
        }
    }
}
