/*
 * Shows the document's layers as a tree that mirrors their parent and child nesting, with each
 * level ordered by SortIndex and each item's Tag carrying the layer index. The tree is built
 * depth-first from the top-level layers. While it is built, the item for the document's current
 * layer is remembered so it can be selected afterwards. Selecting an item hands its layer index to
 * the shared conduit and redraws the views, and the current layer's item is drawn bold.
 */
using Eto.Forms;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garage.Commands
{
    /// <summary>
    /// TreeGridView of document layers
    /// </summary>
    class LayerTreeView : TreeGridView
    {
        private readonly RhinoDoc m_doc;
        private readonly LayerWalkerConduit m_conduit;
        /// <summary>
        /// Set by CreateLayerItem during the build; it stays null if no built item is the current
        /// layer, leaving nothing selected by the constructor.
        /// </summary>
        private TreeGridItem m_current_item;

        public LayerTreeView(RhinoDoc doc, LayerWalkerConduit conduit)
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

            SelectedItemChanged += (a, b) => {
                if (null != SelectedItem)
                {
                    if (SelectedItem is TreeGridItem item)
                    {
                        // Tag is the boxed layer index stored by CreateLayerItem.
                        m_conduit.LayerIndex = (int)item.Tag;
                        m_doc.Views.Redraw();
                    }
                }
            };

            CellFormatting += (sender, e) => {
                if (e.Item is TreeGridItem item)
                {
                    if ((int)item.Tag == m_doc.Layers.CurrentLayerIndex)
                        e.Font = Eto.Drawing.SystemFonts.Bold();
                    else
                        e.Font = Eto.Drawing.SystemFonts.Default();
                }
                else
                    e.Font = Eto.Drawing.SystemFonts.Default();
            };

            // Building the tree finds the current layer's item, which is selected once the tree
            // holds it.
            DataStore = GetLayerItems();
            SelectedItem = m_current_item;
        }

        /// <summary>
        /// Build hierarchical tree
        /// </summary>
        private TreeGridItem GetLayerItems()
        {
            // The root is the container handed to DataStore; its Tag of -1 is not a layer index
            // but keeps the int casts in both handlers from failing.
            TreeGridItem root = new()
            {
                Expanded = true,
                Tag = -1
            };

            foreach (Rhino.DocObjects.Layer layer in GetRootLayers())
            {
                CreateLayerItem(root, layer);
            }

            return root;
        }

        private void CreateLayerItem(TreeGridItem parent, Rhino.DocObjects.Layer layer)
        {
            // A null parent or layer adds nothing and ends the recursion on that branch.
            if ((null != parent) && (null != layer))
            {
                TreeGridItem item = new TreeGridItem()
                {
                    Values = new object[] { layer.Name },
                    Expanded = layer.IsExpanded,
                    Tag = layer.Index
                };
                parent.Children.Add(item);
                // Selecting this item once the tree is built raises SelectedItemChanged, which
                // pushes the layer index to the conduit and redraws.
                if (layer.Index == m_doc.Layers.CurrentLayerIndex)
                    m_current_item = item;

                // Recursion goes depth-first, so a layer's whole subtree is added before its next
                // sibling: A, A's children, then B.
                foreach (var child_layer in GetChildLayers(layer))
                {
                    CreateLayerItem(item, child_layer);
                }
            }
        }

        private Rhino.DocObjects.Layer[] GetRootLayers()
        {
            var root_layers = new List<Rhino.DocObjects.Layer>();

            foreach(Rhino.DocObjects.Layer layer in m_doc.Layers)
            {
                if (false == layer.IsDeleted)
                {
                    if (layer.ParentLayerId == Guid.Empty)
                    {
                        root_layers.Add(layer);
                    }
                }
            }
            // Only layers without a parent start the tree; nested layers are reached through
            // GetChildLayers.
            return root_layers.OrderBy((l) => l.SortIndex).ToArray();
        }

        private Rhino.DocObjects.Layer[] GetChildLayers(Rhino.DocObjects.Layer layer)
        {
            if (null != layer)
            {
                var child_layers = layer.GetChildren();
                // A null layer or a null result from GetChildren yields an empty array, so the
                // loop in CreateLayerItem simply ends for that branch.
                if (null != child_layers)
                    return child_layers.OrderBy((l) => l.SortIndex).ToArray();
            }
            return new Rhino.DocObjects.Layer[0];
        }
    }
}
