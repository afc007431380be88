/*
 * Shows a semi-modal dialog with the document's layer tree and, while the dialog is open, limits
 * every viewport to objects on the layer picked in that tree. The command creates the dialog. The
 * dialog owns a display conduit and hands it to the tree view, whose selection handler writes the
 * chosen layer index into the conduit and redraws the views. The conduit decides for each object
 * as it is drawn, and it keeps block instances that contain anything on the chosen layer. The
 * dialog turns the conduit on once it has loaded and off on unload or when a document closes, so
 * the filtering lasts only while the dialog exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;

namespace Garage.Commands
{
    public class LayerWalkerCommand : Rhino.Commands.Command
    {
        public override string EnglishName => "LayerWalker";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            LayerWalkerDialog dialog = new LayerWalkerDialog(doc);
            // Success is returned right after the dialog is shown; the filtering is switched off
            // later by the dialog's own unload and close handlers, not here.
            dialog.ShowSemiModal(doc, RhinoEtoApp.MainWindow);
            return Result.Success;
        }
    }

    // Display conduit that implements LayerWalker's drawing: Selected layer objects are drawn, all other objects are hidden.
    internal class LayerWalkerConduit : DisplayConduit
    {
        /// <summary>
        /// Layer whose objects stay visible. The tree view writes it on each selection and every
        /// object draw reads it, so a change shows at the next redraw.
        /// </summary>
        public int LayerIndex { get; set; }
        protected override void PreDrawObject(DrawObjectEventArgs args)
        {
            // Call into the base class first just in case there's existing conduit filtering
            base.PreDrawObject(args);
            // Now hide any object that's not on the desired layer index
            if (args != null && args.RhinoObject != null && args.DrawObject)
            {
                // Block instances are judged by their definition's contents rather than their own
                // layer. An instance on another layer still draws if it nests something on the
                // target layer, and when it draws it draws whole, including parts on other layers.
                if (args.RhinoObject is InstanceObject instanceObject)
                    args.DrawObject = DrawInstanceObject(instanceObject);
                else if (args.RhinoObject.Attributes.LayerIndex != LayerIndex)
                    args.DrawObject = false;
            }
        }

        /// <summary>
        /// Recursive method for testing InstanceObjects
        /// </summary>
        /// <param name="instanceObject">Instance object to test for target layer (including nested instances)</param>
        /// <returns>True if the instance object draws some object on the target layer, otherwise false</returns>
        private bool DrawInstanceObject(InstanceObject instanceObject)
        {
            bool rc = false;
            if (instanceObject != null)
            {
                InstanceDefinition instanceDefinition = instanceObject.InstanceDefinition;
                if (instanceDefinition != null)
                {
                    bool drawInstanceDefinition = false;
                    // The loop stops at the first definition object that qualifies, and a nested
                    // instance is tested by recursing into its own definition. Example: block A
                    // holds block B, which holds a curve on the target layer; A's loop recurses
                    // into B, B returns true, so A returns true.
                    for (int i = 0; i < instanceDefinition.ObjectCount; i++)
                    {
                        RhinoObject rhinoObject = instanceDefinition.Object(i);
                        if (rhinoObject != null)
                        {
                            if (rhinoObject is InstanceObject io)
                                drawInstanceDefinition = DrawInstanceObject(io);
                            else
                                drawInstanceDefinition = rhinoObject.Attributes.LayerIndex == LayerIndex;
                        }
                        if (drawInstanceDefinition)
                        {
                            rc = true;
                            break;
                        }
                    }
                }
            }
            return rc;
        }
    }

    /// <summary>
    /// Tree of all document layers used as the picker. Its selection drives the conduit's layer
    /// index, and its formatting marks the document's current layer in bold.
    /// </summary>
    internal class LayerTreeGridView : TreeGridView
    {
        readonly RhinoDoc m_doc;
        readonly LayerWalkerConduit m_conduit;
        /// <summary>
        /// Row for the document's current layer, found while the tree is built; it stays null if no
        /// row matches.
        /// </summary>
        LayerTreeGridItem m_current_item;

        public LayerTreeGridView(RhinoDoc doc, LayerWalkerConduit conduit)
        {
            m_doc = doc ?? throw new ArgumentNullException(nameof(doc));
            m_conduit = conduit ?? throw new ArgumentNullException(nameof(conduit));

            ShowHeader = false;
            AllowEmptySelection = false;
            AllowMultipleSelection = false;
            Border = BorderType.Line;
            GridLines = GridLines.Horizontal;

            Columns.Add(new GridColumn
            {
                DataCell = new LayerColorTextCell(),
                HeaderText = "Layer",
                AutoSize = true,
                Expand = true,
                Resizable = true,
                Editable = false,
                Sortable = false,
            });

            // Items that are not layer rows are ignored. Each accepted selection repaints all
            // views so that only the newly chosen layer's objects show.
            SelectedItemChanged += (a, b) =>
            {
                if (SelectedItem != null && SelectedItem is LayerTreeGridItem item)
                {
                    m_conduit.LayerIndex = item.Index;
                    m_doc.Views.Redraw();
                }
            };

            // Bold marks the document's current layer, which is not necessarily the layer selected
            // in the tree.
            CellFormatting += (sender, e) =>
            {
                if (e.Item is LayerTreeGridItem item && item.Index == m_doc.Layers.CurrentLayerIndex)
                    e.Font = SystemFonts.Bold();
                else
                    e.Font = SystemFonts.Default();
            };

            // The tree must be built before the selection is set, because building it is what
            // fills m_current_item.
            DataStore = GetLayerItems();
            SelectedItem = m_current_item;
        }

#region Gather layer data
        /// <summary>
        /// The returned root is a hidden container with index -1; top-level layers become its
        /// children in sort order.
        /// </summary>
        private LayerTreeGridItem GetLayerItems()
        {
            LayerTreeGridItem root = new LayerTreeGridItem(null);

            var layers = GetRootLayers();
            foreach (var doc in layers)
            {
                CreateLayerItem(root, doc);
            }
            return root;
        }

        private void CreateLayerItem(TreeGridItem parent, Layer layer)
        {
            if (parent is null || null == layer)
                return;

            var item = new LayerTreeGridItem(layer);
            parent.Children.Add(item);
            // The current layer's row is selected once the tree is built, so the initial selection
            // matches the conduit's starting layer.
            if (layer.Index == m_doc.Layers.CurrentLayerIndex)
                m_current_item = item;

            // Recursing depth-first puts each child row under its parent row, mirroring the layer
            // hierarchy.
            var children = GetChildLayers(layer);
            foreach (var child in children)
            {
                CreateLayerItem(item, child);
            }
        }

        private Layer[] GetRootLayers()
        {
            // Get the document layer hierarchy (all layers with no parents)
            List<Layer> layers = new List<Layer>();
            foreach (var layer in m_doc.Layers)
            {
                // Deleted layers are skipped, and a layer with an empty parent id counts as
                // top-level.
                if (!layer.IsDeleted && layer.ParentLayerId == Guid.Empty)
                    layers.Add(layer);
            }
            // Sorting by SortIndex gives the document's layer order instead of layer table order.
            return layers.OrderBy(l => l.SortIndex).ToArray();
        }

        private Layer[] GetChildLayers(Layer layer)
        {
            if (null != layer)
            {
                // A null result becomes an empty array, so the caller's loop simply does nothing.
                var children = layer.GetChildren();
                if (null != children)
                    return children.OrderBy(l => l.SortIndex).ToArray();
            }
            return Array.Empty<Layer>();
        }
#endregion
    }

    /// <summary>
    /// Label subclass that maintains a static alignment property regardless of layer object state
    /// </summary>
    internal class StaticAlignedLabel : Label
    {
        public StaticAlignedLabel() : base()
        {
            VerticalAlignment = VerticalAlignment.Center;
            TextAlignment = TextAlignment.Left;
        }
    }

    /// <summary>
    /// TreeGridItem subclass for holding layer information
    /// </summary>
    internal class LayerTreeGridItem : TreeGridItem
    {
        /// <summary>
        /// Layer table index of the row, or -1 for the root container.
        /// </summary>
        public int Index { get; private set; }
        public string Text { get; private set; }
        public Color Color { get; private set; }
        /// <summary>
        /// The cell draws reference layers in the disabled text color.
        /// </summary>
        public bool IsReference { get; private set; }

        public LayerTreeGridItem(Layer layer) : base()
        {
            if (null != layer)
            {
                Index = layer.Index;
                // The row opens or collapses to match the layer's own expanded state.
                Expanded = layer.IsExpanded;
                Text = GetDisplayName(layer);
                Color = layer.Color.ToEto();
                IsReference = layer.IsReference;
            }
            else
            {
                // Root
                Index = -1;
                // The root stays expanded so that its children, the top-level layers, are visible.
                Expanded = true;
            }
        }

        private static string GetDisplayName(Layer layer)
        {
            string text = layer.Name;
            // Only named reference layers get a marker, and an instance definition serial number
            // wins when both numbers are set. Example: a layer named Walls with only a reference
            // model serial number shows as " [ Walls ]", and with an instance definition serial
            // number as " > Walls".
            if (!string.IsNullOrEmpty(text) && layer.IsReference)
            {
                if (layer.InstanceDefinitionModelSerialNumber > 0)
                    text = " > " + text;
                else if (layer.ReferenceModelSerialNumber > 0)
                    text = " [ " + text + " ]";
            }
            return text;
        }
    }

    /// <summary>
    /// Custom DataCell that displays layer colors and layer names
    /// </summary>
    internal class LayerColorTextCell : CustomCell
    {
        /// <summary>
        /// These hold the controls from the most recent OnCreateCell call; each call replaces them.
        /// </summary>
        private LayerColorDrawable m_drawable;
        private Label m_label;

        protected override Control OnCreateCell(CellEventArgs args)
        {
            m_drawable = new LayerColorDrawable();
            // Each control is bound one way through its data context to the row's
            // LayerTreeGridItem, so the swatch and text follow whatever row the cell shows.
            m_drawable.BindDataContext(c => c.DrawColor, (LayerTreeGridItem m) => m.Color, DualBindingMode.OneWay);

            m_label = new StaticAlignedLabel { VerticalAlignment = VerticalAlignment.Center };
            m_label.TextBinding.BindDataContext((LayerTreeGridItem m) => m.Text, DualBindingMode.OneWay);

            // Reference layers get the disabled text color; all other layers get the enabled one.
            m_label.BindDataContext(c => c.TextColor, (LayerTreeGridItem m) => TextColor(!m.IsReference), DualBindingMode.OneWay);

            var layout = new TableLayout
            {
                Padding = Padding.Empty,
                Spacing = new Size(2, 0),
                Rows =
                {
                    new TableRow(new TableCell(m_drawable), new TableCell(m_label, true)),
                },
            };

            return layout;
        }

        /// <summary>
        /// macOS uses the dynamic system colors, and other platforms use Rhino's panel paint colors
        /// converted to Eto.
        /// </summary>
        private static Color TextColor(bool enabled)
        {
            // Dynamic system color for macOS and get the Rhino UI panel color otherwise
            return HostUtils.RunningOnOSX
                ? (enabled ? SystemColors.ControlText : SystemColors.DisabledText)
                : Rhino.ApplicationSettings.AppearanceSettings.GetPaintColor(enabled ? Rhino.ApplicationSettings.PaintColor.TextEnabled : Rhino.ApplicationSettings.PaintColor.TextDisabled).ToEto();
        }
    }

    /// <summary>
    /// Small square swatch showing a layer color, with a checkerboard behind colors that are not
    /// fully opaque.
    /// </summary>
    internal class LayerColorDrawable : Drawable
    {
        const float Padding1 = 1.0f;
        const float Padding3 = 3.0f;
        /// <summary>
        /// The swatch is black until a binding supplies the row's color.
        /// </summary>
        Color m_draw_color = Colors.Black;

        public LayerColorDrawable() : base()
        {
            Height = 20;
            Width = 20;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Color DrawColor
        {
            get => m_draw_color;

            set
            {
                if (m_draw_color != value)
                {
                    m_draw_color = value;
                    OnPropertyChanged(nameof(DrawColor));
                }
            }
        }

        /// <summary>
        /// The outline is near-white in dark mode and black otherwise.
        /// </summary>
        public static Color OutlineColor => HostUtils.RunningInDarkMode ? Color.FromArgb(225, 225, 225, 255) : Colors.Black;

        protected override void OnPaint(PaintEventArgs args)
        {
            base.OnPaint(args);

            // Configure drawing
            args.Graphics.AntiAlias = true;

            // Create a square cell for the swatch
            RectangleF bounds = new RectangleF(Size);
            // Using the height for both sides keeps the swatch square and centered even if the
            // control is wider than it is tall. Example at 20 by 20: the square is 20 by 20,
            // shrinks to 14 by 14 at (3,3) after this inset, and then to 12 by 12 at (4,4).
            RectangleF swatch = RectangleF.FromCenter(bounds.Center, new SizeF(bounds.Height, bounds.Height));
            swatch.Inflate(-Padding3, -Padding3);

            // Outline
            args.Graphics.FillRectangle(OutlineColor, swatch);
            // The one-unit inset leaves a border of outline color around the color fill.
            swatch.Inflate(-Padding1, -Padding1);

            // Eto alpha runs from 0 to 1, so any color below full opacity gets the checker.
            if (DrawColor.A < 1)
            {
                // Translucent color sample shows a checker pattern
                args.Graphics.FillRectangle(Colors.White, swatch);
                SizeF half = new SizeF(swatch.Width / 2, swatch.Height / 2.0f);
                bool start = false;
                // Each cell is half the swatch, giving a 2 by 2 checker; start flips per row so
                // the gray cells sit diagonally. At 12 by 12 the rows are at y 0 and 6, and gray
                // fills (6,0) and (0,6) relative to the swatch.
                for (float y = 0; y < swatch.Height; y += half.Height)
                {
                    bool fill = start;
                    for (float x = 0; x < swatch.Width; x += half.Width)
                    {
                        if (fill)
                            args.Graphics.FillRectangle(Colors.Gray, new RectangleF(x + swatch.X, y + swatch.Y, half.Width, half.Height));
                        fill = !fill;
                    }
                    start = !start;
                }
            }
            // Color sample
            args.Graphics.FillRectangle(DrawColor, swatch);
        }

        private void OnPropertyChanged([CallerMemberName] string memberName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(memberName));
        }
    }

    /// <summary>
    /// Wraps RhinoDialogTableLayout with its constructor flag fixed to false.
    /// </summary>
    internal class LayerWalkerTableLayout : RhinoDialogTableLayout
    {
        public LayerWalkerTableLayout() : base(false) { }
    }

    /// <summary>
    /// Owns the conduit for its whole life: it enables it once loaded and disables it on unload or
    /// when any document closes.
    /// </summary>
    internal class LayerWalkerDialog : CommandDialog
    {
        readonly RhinoDoc m_doc;
        readonly LayerWalkerConduit m_conduit;
        LayerTreeGridView m_grid;

        public LayerWalkerDialog(RhinoDoc doc)
        {
            m_doc = doc ?? throw new ArgumentNullException(nameof(doc));

            Title = "Layer Walker";
            Size = new Size(350, 450);
            Buttons = ShowButtons.Close;
            ShowHelpButton = false;

            // Starting at the current layer matches the tree's initial selection, so the views
            // show that layer before any click.
            m_conduit = new LayerWalkerConduit { LayerIndex = doc.Layers.CurrentLayerIndex };

            LoadComplete += OnLoadComplete;
            UnLoad += OnUnload;
            // CloseDocument is a static event, so OnUnload removes the handler; otherwise the
            // event would keep a reference to the dialog after it is gone.
            RhinoDoc.CloseDocument += OnCloseDocument;

            this.UseRhinoStyle();
            Style = Rhino.UI.Panels.EtoPanelStyleName;
            Content = CreateLayout();
        }

        /// <summary>
        /// Any document closing shuts the dialog, because the conduit and tree were built from this
        /// dialog's document.
        /// </summary>
        private void OnCloseDocument(object sender, DocumentEventArgs e)
        {
            m_conduit.Enabled = false;
            Close();
        }

        /// <summary>
        /// The conduit is switched on only after load, so filtering starts once the dialog is up;
        /// the redraw applies it at once.
        /// </summary>
        private void OnLoadComplete(object sender, EventArgs e)
        {
            m_conduit.Enabled = true;
            m_doc.Views.Redraw();
        }

        /// <summary>
        /// Disabling and redrawing brings back the normal display of all objects.
        /// </summary>
        private void OnUnload(object sender, EventArgs e)
        {
            m_conduit.Enabled = false;
            m_doc.Views.Redraw();
            RhinoDoc.CloseDocument -= OnCloseDocument;
        }

        private TableLayout CreateLayout()
        {
            var layout = new LayerWalkerTableLayout
            {
                Rows =
                {
                    new Label { Text = "Select layer to turn on:" },
                    CreateLayerControl(),
                },
            };
            return layout;
        }

        /// <summary>
        /// ScaleHeight lets the tree take the dialog's spare height while the label row keeps its
        /// own.
        /// </summary>
        private TableRow CreateLayerControl()
        {
            m_grid = new LayerTreeGridView(m_doc, m_conduit);

            var row = new TableRow(
                new TableCell(m_grid))
            {
                ScaleHeight = true,
            };
            return row;
        }
    }
}
