// Stand-in for the CAD host's SDK: the one open document (Rhino.RhinoDoc). Partial: the UI part
// adds layers, selection and its events; it can supply layer facts through the partial methods.
using System;
using System.Collections.Generic;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    /// <summary>
    /// Holds the single active document, replaces it in OpenNew with close and new-document events,
    /// and looks documents up by runtime serial number.
    /// </summary>
    public class DocumentEventArgs : EventArgs
    {
        internal DocumentEventArgs(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
        public uint DocumentSerialNumber => Document.RuntimeSerialNumber;
    }

    public partial class RhinoDoc
    {
        static uint s_serial;
        static readonly List<RhinoDoc> s_docs = new List<RhinoDoc>();

        RhinoDoc()
        {
            RuntimeSerialNumber = ++s_serial;
            Objects = new ObjectTable(this);
            Views = new ViewTable(this);
        }

        public static RhinoDoc ActiveDoc { get; private set; }
        public static event EventHandler<DocumentEventArgs> NewDocument;
        public static event EventHandler<DocumentEventArgs> CloseDocument;

        /// <summary>Closes the open document (if any) and opens an empty one.</summary>
        internal static RhinoDoc OpenNew()
        {
            if (ActiveDoc != null)
            {
                CloseDocument?.Invoke(null, new DocumentEventArgs(ActiveDoc));
                s_docs.Remove(ActiveDoc);
            }
            ActiveDoc = new RhinoDoc();
            s_docs.Add(ActiveDoc);
            NewDocument?.Invoke(null, new DocumentEventArgs(ActiveDoc));
            return ActiveDoc;
        }

        public static RhinoDoc FromRuntimeSerialNumber(uint serialNumber) => s_docs.Find(d => d.RuntimeSerialNumber == serialNumber);

        public uint RuntimeSerialNumber { get; }
        public ObjectTable Objects { get; }
        public ViewTable Views { get; }
        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        public string FormatNumber(double value) => RhinoMath.Format(value);

        public ObjectAttributes CreateDefaultAttributes()
        {
            int layer = 0;
            GetCurrentLayerIndex(ref layer);
            return new ObjectAttributes { LayerIndex = layer };
        }

        internal string LayerName(int index)
        {
            string name = index.ToString();
            GetLayerName(index, ref name);
            return name;
        }

        partial void GetCurrentLayerIndex(ref int index);
        partial void GetLayerName(int index, ref string name);
    }
}
