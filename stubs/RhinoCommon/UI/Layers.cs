// Stand-in for the CAD host's SDK: the document's layers (Rhino.DocObjects.Layer and the layer
// table). A new document holds the layer "Default", which is current; new objects go on the current layer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino.DocObjects
{
    public class Layer
    {
        internal LayerTable Table;

        public string Name { get; set; }
        public Guid Id { get; } = Guid.NewGuid();
        public int Index { get; internal set; } = -1;
        public Guid ParentLayerId { get; set; }
        /// <summary>Its place among its siblings in the layer panel: layers are listed in the order made.</summary>
        public int SortIndex { get; internal set; } = -1;
        public bool IsDeleted { get; internal set; }
        public bool IsExpanded { get; set; } = true;
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Black;
        /// <summary>Layers of reference models and linked blocks; none here, every layer is the document's own.</summary>
        public uint ReferenceModelSerialNumber => 0;
        public uint InstanceDefinitionModelSerialNumber => 0;
        public bool IsReference => ReferenceModelSerialNumber > 0 || InstanceDefinitionModelSerialNumber > 0;

        /// <summary>The layers right under this one, or null when it has none.</summary>
        public Layer[] GetChildren()
        {
            var children = Table?.Where(l => !l.IsDeleted && l.ParentLayerId == Id).ToArray();
            return children == null || children.Length == 0 ? null : children;
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTable : IEnumerable<Layer>
    {
        readonly List<Layer> m_layers = new List<Layer>();

        internal LayerTable()
        {
            Add(new Layer { Name = "Default" });
        }

        public int Count => m_layers.Count;
        public Layer this[int index] => m_layers[index];
        public int CurrentLayerIndex { get; private set; }
        public Layer CurrentLayer => m_layers[CurrentLayerIndex];

        public int Add(Layer layer)
        {
            layer.Table = this;
            layer.Index = layer.SortIndex = m_layers.Count;
            m_layers.Add(layer);
            return layer.Index;
        }

        public Layer FindName(string name) => m_layers.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool SetCurrentLayerIndex(int index, bool quiet)
        {
            if (index < 0 || index >= m_layers.Count || m_layers[index].IsDeleted)
                return false;
            CurrentLayerIndex = index;
            return true;
        }

        public IEnumerator<Layer> GetEnumerator() => m_layers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino
{
    public partial class RhinoDoc
    {
        LayerTable m_layers;
        public LayerTable Layers => m_layers ?? (m_layers = new LayerTable());

        partial void GetCurrentLayerIndex(ref int index) { index = Layers.CurrentLayerIndex; }
        partial void GetLayerName(int index, ref string name)
        {
            if (index >= 0 && index < Layers.Count)
                name = Layers[index].Name;
        }
    }
}
