// Stand-in for the CAD host: its own commands for layers, selection and blocks, and the user's
// hand on the open panels and dialogs (OpenPanel, Panels, Type, Pick, DoubleClick, Click, Close).
// The screens searched are the open dialogs, newest first, then the open panels. Work posted to the
// UI thread before the line was typed (a folder watcher's news) runs before these commands.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Rhino.DocObjects;
using Rhino.UI;

namespace Rhino.Runtime
{
    public static partial class HostCommands
    {
        static partial void RegisterUiCommands()
        {
            // In this stub, Layer adds a new layer named by the typed words. The host's own Layer
            // command instead opens the Layers panel.
            Register("Layer", AddLayer);
            Register("CurrentLayer", (doc, rest) =>
            {
                var layer = doc.Layers.FindName(rest);
                if (layer == null || !doc.Layers.SetCurrentLayerIndex(layer.Index, false)) RhinoApp.WriteLine($"No layer named {rest}.");
                else RhinoApp.WriteLine($"Current layer: {layer.Name}");
            });
            Register("SelAll", (doc, rest) => Selected(doc.Select(doc.Objects, true)));
            Register("SelNone", (doc, rest) => doc.UnselectAll());
            Register("SelName", (doc, rest) => Selected(doc.Select(doc.Objects.Where(o => o.Name == rest), true)));
            // In this stub, Block builds the block at once from the selection and a typed name.
            // The host's own Block command first asks for a base point and then for the block's
            // name.
            Register("Block", MakeBlock);
            RegisterScreen("OpenPanel", (doc, rest) =>
            {
                var id = Panels.IdFromCaption(rest);
                if (id == null) RhinoApp.WriteLine($"No panel named {rest}.");
                else Panels.OpenPanel(id.Value);
            });
            RegisterScreen("Panels", (doc, rest) => PrintScreens());
            RegisterScreen("Type", (doc, rest) =>
            {
                var box = Controls().OfType<TextControl>().FirstOrDefault(c => c is TextBox || c is TextArea area && !area.ReadOnly);
                if (box == null) RhinoApp.WriteLine("No text box is open.");
                else box.Text = rest;
            });
            RegisterScreen("Pick", (doc, rest) => { if (!Pick(rest)) RhinoApp.WriteLine($"Nothing to pick named {rest}."); });
            RegisterScreen("DoubleClick", (doc, rest) =>
            {
                var grid = Controls().OfType<GridView>().FirstOrDefault(g => RowOf(g, rest) >= 0);
                if (grid == null) { RhinoApp.WriteLine($"No row named {rest}."); return; }
                int row = RowOf(grid, rest);
                grid.SelectedRows = new[] { row };
                var location = new PointF(0, row + (grid.ShowHeader ? 1 : 0));
                Callback<Control.ICallback>(grid).OnMouseDoubleClick(grid, new MouseEventArgs(MouseButtons.Primary, Keys.None, location, null, 1));
            });
            RegisterScreen("Click", (doc, rest) => { if (!Click(rest)) RhinoApp.WriteLine($"Nothing to click named {rest}."); });
            RegisterScreen("Close", (doc, rest) =>
            {
                var dialog = HeadlessPlatform.OpenWindows.LastOrDefault();
                if (dialog == null) RhinoApp.WriteLine("No dialog is open.");
                else dialog.Close();
            });
        }

        static void RegisterScreen(string name, Action<RhinoDoc, string> run) => Register(name, (doc, rest) =>
        {
            HeadlessPlatform.RunPending();
            run(doc, rest);
        });

        static void Selected(int count) => RhinoApp.WriteLine(count == 1 ? "1 object added to selection." : $"{count} objects added to selection.");

        /// <summary>"Layer name [parent]": a new layer, at the top or under the parent.</summary>
        static void AddLayer(RhinoDoc doc, string rest)
        {
            var words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || doc.Layers.FindName(words[0]) != null) { RhinoApp.WriteLine("Layer needs a new name."); return; }
            var parent = words.Length > 1 ? doc.Layers.FindName(words[1]) : null;
            if (words.Length > 1 && parent == null) { RhinoApp.WriteLine($"No layer named {words[1]}."); return; }
            doc.Layers.Add(new Layer { Name = words[0], ParentLayerId = parent?.Id ?? Guid.Empty });
            RhinoApp.WriteLine(parent == null ? $"Layer {words[0]} added." : $"Layer {words[0]} added under {parent.Name}.");
        }

        /// <summary>"Block name": the selected objects become a block definition, and an instance of it,
        /// named, takes their place on the current layer.</summary>
        static void MakeBlock(RhinoDoc doc, string rest)
        {
            var objects = doc.Objects.GetSelectedObjects(false, false).ToArray();
            if (objects.Length == 0) { RhinoApp.WriteLine("Select the objects for the block first."); return; }
            doc.UnselectAll();
            doc.Objects.Take(objects);
            var attributes = doc.CreateDefaultAttributes();
            attributes.Name = rest.Length > 0 ? rest : null;
            doc.Objects.Put(new InstanceObject(doc, new InstanceDefinition(objects), attributes));
            RhinoApp.WriteLine($"Block {rest} made of {objects.Length} objects.");
        }

        // The screens and their controls

        static IEnumerable<KeyValuePair<string, Control>> Screens() =>
            HeadlessPlatform.OpenWindows.AsEnumerable().Reverse().Select(w => new KeyValuePair<string, Control>("Dialog " + w.Title, w))
                .Concat(Panels.Open().Select(p => new KeyValuePair<string, Control>("Panel " + p.Key, p.Value)));

        static IEnumerable<Control> Controls() => Screens().SelectMany(s => Tree(s.Value));

        static IEnumerable<Control> Tree(Control control)
        {
            yield return control;
            var children = control is Container container ? container.Controls : Enumerable.Empty<Control>();
            if (control is Dialog dialog)
                children = children.Concat(dialog.PositiveButtons).Concat(dialog.NegativeButtons);
            foreach (var child in children.Where(c => c != null))
                foreach (var c in Tree(child))
                    yield return c;
        }

        static T Callback<T>(Widget widget) => (T)((ICallbackSource)widget).Callback;

        /// <summary>The rows a grid shows: each item with its text and depth in the tree.</summary>
        static List<Tuple<object, string, int>> Rows(Grid grid)
        {
            var rows = new List<Tuple<object, string, int>>();
            var column = grid.Columns.FirstOrDefault(c => c.Visible);
            void Add(object item, int depth) => rows.Add(Tuple.Create(item, CellText(grid, column, item, rows.Count), depth));
            void AddTree(ITreeGridStore<ITreeGridItem> store, int depth)
            {
                for (int i = 0; store != null && i < store.Count; i++)
                {
                    Add(store[i], depth);
                    if (store[i].Expanded)
                        AddTree(store[i] as ITreeGridStore<ITreeGridItem>, depth + 1);
                }
            }
            if (grid is TreeGridView tree) AddTree(tree.DataStore, 0);
            else foreach (var item in ((GridView)grid).DataStore ?? Enumerable.Empty<object>()) Add(item, 0);
            return rows;
        }

        static string CellText(Grid grid, GridColumn column, object item, int row)
        {
            switch (column?.DataCell)
            {
                case TextBoxCell cell: return cell.Binding?.GetValue(item);
                case ImageTextCell cell: return cell.TextBinding?.GetValue(item);
                case CustomCell cell:
                    var control = Callback<CustomCell.ICallback>(cell).OnCreateCell(cell, new CellEventArgs(grid, cell, row, item, CellStates.None));
                    control.DataContext = item;
                    return string.Join(" ", Tree(control).OfType<TextControl>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)));
                default: return item?.ToString();
            }
        }

        static int RowOf(GridView grid, string text) => Rows(grid).FindIndex(r => r.Item2 == text);

        static bool Pick(string text)
        {
            foreach (var grid in Controls().OfType<Grid>())
            {
                var row = Rows(grid).FirstOrDefault(r => r.Item2 == text);
                if (row == null) continue;
                if (grid is TreeGridView tree) tree.SelectedItem = (ITreeGridItem)row.Item1;
                else grid.SelectedRows = new[] { Rows(grid).IndexOf(row) };
                return true;
            }
            return false;
        }

        static bool Click(string text)
        {
            foreach (var control in Controls())
            {
                if (control is Button button && (button.Text == text || string.IsNullOrEmpty(button.Text) && button.ToolTip == text))
                {
                    button.PerformClick();
                    return true;
                }
                if (control is Grid grid)
                {
                    var item = control.ContextMenu?.Items.OfType<ButtonMenuItem>().FirstOrDefault(i => i.Text == text);
                    if (item != null) { item.PerformClick(); return true; }
                    var column = grid.ShowHeader ? grid.Columns.FirstOrDefault(c => c.HeaderText == text) : null;
                    if (column != null) { Callback<Grid.ICallback>(grid).OnColumnHeaderClick(grid, new GridColumnEventArgs(column)); return true; }
                }
            }
            return false;
        }

        static void PrintScreens()
        {
            var screens = Screens().ToList();
            if (screens.Count == 0) RhinoApp.WriteLine("No panels or dialogs are open.");
            foreach (var screen in screens)
            {
                RhinoApp.WriteLine(screen.Key + ":");
                foreach (var control in Tree(screen.Value))
                    Print(control);
            }
        }

        static void Print(Control control)
        {
            switch (control)
            {
                case Button b:
                    RhinoApp.WriteLine($"  Button: {(string.IsNullOrEmpty(b.Text) ? b.ToolTip : b.Text)}");
                    break;
                case TextControl t when (t.Text ?? "").Contains("\n"):
                    RhinoApp.WriteLine($"  {t.GetType().Name}:");
                    foreach (var line in (t.Text.EndsWith("\n") ? t.Text.Remove(t.Text.Length - 1) : t.Text).Split('\n')) RhinoApp.WriteLine("    | " + line);
                    break;
                case TextControl t:
                    RhinoApp.WriteLine($"  {t.GetType().Name}: {t.Text}");
                    break;
                case Grid g:
                    var selected = g is TreeGridView tree ? new[] { tree.SelectedItem } : g.SelectedItems;
                    RhinoApp.WriteLine($"  {(g is TreeGridView ? "Tree" : "Grid")}{(g.ShowHeader ? " [" + string.Join(", ", g.Columns.Select(c => c.HeaderText)) + "]" : "")}:");
                    foreach (var row in Rows(g))
                        RhinoApp.WriteLine($"    {new string(' ', 2 * row.Item3)}{row.Item2}{(selected.Contains(row.Item1) ? "  (selected)" : "")}");
                    if (g.ContextMenu != null)
                        RhinoApp.WriteLine("    menu: " + string.Join(" | ", g.ContextMenu.Items.OfType<ButtonMenuItem>().Select(i => i.Text)));
                    break;
            }
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public partial class ObjectTable
    {
        internal void Take(IEnumerable<RhinoObject> objects) => m_objects.RemoveAll(objects.Contains);
        internal void Put(RhinoObject obj) => m_objects.Add(obj);
    }
}
