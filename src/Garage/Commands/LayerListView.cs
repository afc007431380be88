/*
 * Shows the document's top-level, non-deleted layers as a flat single-column list ordered by
 * SortIndex, and each row's Tag carries the layer index. Choosing a row hands that index to the
 * shared conduit and redraws the views. The row for the document's current layer is drawn bold and
 * is selected when the list opens.
 */
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garage.Commands
{
    class LayerListView : GridView
    {
        private readonly RhinoDoc m_doc;
        private readonly LayerWalkerConduit m_conduit;
        /// <summary>
        /// Row of the current layer, found by GetLayerItems; it stays -1 when the current layer is
        /// not top-level, so no row is selected on open.
        /// </summary>
        private int m_selected_row = -1;

        public LayerListView(RhinoDoc doc, LayerWalkerConduit conduit)
        {
            m_doc = doc ?? throw new ArgumentNullException(nameof(doc));
            m_conduit = conduit ?? throw new ArgumentNullException(nameof(conduit));

            ShowHeader = true;
            AllowEmptySelection = false;
            AllowMultipleSelection = false;
            Columns.Add(new GridColumn()
            {
                DataCell = new TextBoxCell(0),
                HeaderText = "Layer",
                AutoSize = true,
                Resizable = true,
                Editable = false,
                Sortable = false
            });

            SelectionChanged += (a, b) => {
                if (null != SelectedItem)
                {
                    if (SelectedItem is GridItem item)
                    {
                        // Tag holds the boxed layer index set in GetLayerItems, so the cast to int
                        // recovers it.
                        m_conduit.LayerIndex = (int)item.Tag;
                        m_doc.Views.Redraw();
                    }
                }
            };

            CellFormatting += (sender, e) => {
                if (e.Item is GridItem item)
                {
                    // Compares against the document's current layer rather than the selection, so
                    // the bold row keeps marking the current layer even after another row is
                    // chosen.
                    if ((int)item.Tag == m_doc.Layers.CurrentLayerIndex)
                        e.Font = Eto.Drawing.SystemFonts.Bold();
                    else
                        e.Font = Eto.Drawing.SystemFonts.Default();
                }
                else
                    e.Font = Eto.Drawing.SystemFonts.Default();
            };

            // GetLayerItems must run before the check below, since it is what sets m_selected_row.
            DataStore = GetLayerItems();
            if (m_selected_row >= 0)
                SelectRow(m_selected_row);
        }


        private List<GridItem> GetLayerItems()
        {
            List<GridItem> items = new List<GridItem>();

            int i = 0;
            foreach (Rhino.DocObjects.Layer layer in GetLayers())
            {
                GridItem item = new GridItem()
                {
                    Values = new object[] { layer.Name },
                    Tag = layer.Index
                };
                items.Add(item);
                // i counts rows in list order: for sorted layers [A, B, C] with B current,
                // m_selected_row becomes 1.
                if (layer.Index == m_doc.Layers.CurrentLayerIndex)
                    m_selected_row = i;
                i++;
            }
            return items;
        }

        private Rhino.DocObjects.Layer[] GetLayers()
        {
            var layers = new List<Rhino.DocObjects.Layer>();

            foreach (Rhino.DocObjects.Layer layer in m_doc.Layers)
            {
                if (false == layer.IsDeleted)
                {
                    if (layer.ParentLayerId == Guid.Empty)
                    {
                        layers.Add(layer);
                    }
                }
            }
            // Rows follow SortIndex order rather than the order the layer table enumerates them.
            return layers.OrderBy((l) => l.SortIndex).ToArray();
        }
    }
}
