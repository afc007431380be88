// Stand-in for the CAD host's SDK: the document's selection and its events (RhinoDoc.SelectObjects,
// DeselectObjects, DeselectAllObjects), added to the document, object and object table classes.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.DocObjects
{
    public class RhinoObjectSelectionEventArgs : EventArgs
    {
        internal RhinoObjectSelectionEventArgs(RhinoDoc doc, RhinoObject[] objects, bool selected)
        {
            Document = doc;
            RhinoObjects = objects;
            Selected = selected;
        }

        public RhinoDoc Document { get; }
        public RhinoObject[] RhinoObjects { get; }
        public bool Selected { get; }
    }

    public class RhinoDeselectAllObjectsEventArgs : EventArgs
    {
        internal RhinoDeselectAllObjectsEventArgs(RhinoDoc doc, int count)
        {
            Document = doc;
            ObjectCount = count;
        }

        public RhinoDoc Document { get; }
        public int ObjectCount { get; }
    }

    public partial class RhinoObject
    {
        internal bool SelectedState { get; set; }
        partial void GetSelected(ref bool selected) { selected = SelectedState; }
        partial void SetSelected(bool select) { Document.Select(new[] { this }, select); }
    }
}

namespace Rhino.DocObjects.Tables
{
    public partial class ObjectTable
    {
        /// <summary>
        /// Both flags are ignored in this stub, which returns every selected object; in RhinoCommon
        /// they decide whether selected lights and grips are included.
        /// </summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => m_objects.Where(o => o.SelectedState).ToArray();
    }
}

namespace Rhino
{
    public partial class RhinoDoc
    {
        public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
        public static event EventHandler<RhinoObjectSelectionEventArgs> DeselectObjects;
        public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;

        /// <summary>Selects or deselects the objects; those that change are reported in one event.</summary>
        internal int Select(IEnumerable<RhinoObject> objects, bool select)
        {
            var changed = objects.Where(o => o.SelectedState != select).Distinct().ToArray();
            if (changed.Length == 0)
                return 0;
            foreach (var o in changed)
                o.SelectedState = select;
            (select ? SelectObjects : DeselectObjects)?.Invoke(this, new RhinoObjectSelectionEventArgs(this, changed, select));
            return changed.Length;
        }

        /// <summary>Clears the selection with one DeselectAllObjects event.</summary>
        internal void UnselectAll()
        {
            var selected = Objects.Where(o => o.SelectedState).ToArray();
            foreach (var o in selected)
                o.SelectedState = false;
            DeselectAllObjects?.Invoke(this, new RhinoDeselectAllObjectsEventArgs(this, selected.Length));
        }
    }
}
