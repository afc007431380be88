/*
 * Single-selection grid that lists a view model's script collection in one image-and-title column.
 * Its rows, selected rows and selected items are bound to the view model, so menu and double-click
 * actions act on whatever the view model reports as selected. The context menu and double-click
 * run, edit or reveal a script, each deferred with AsyncInvoke. Clicking the header flips the sort
 * direction.
 */
using Eto.Forms;
using System.Linq;

namespace Garage.ScriptManager
{
  class ScriptManagerGridView : GridView
  {

    public ScriptManagerGridView(ScriptManagerViewModel viewModel)
    {
      // DataContext must be set before Create, because the bindings and the context menu read the
      // view model.
      DataContext = viewModel;

      Create();
    }

    ScriptManagerViewModel ViewModel => DataContext as ScriptManagerViewModel;

    void Create()
    {
      AllowColumnReordering = false;
      this.AllowDrop = false;
      AllowMultipleSelection = false;
      Border = BorderType.None;
      GridLines = GridLines.Horizontal;
      ShowHeader = true;

      this.BindDataContext(
        c => c.DataStore,
        (ScriptManagerViewModel m) => m.Collection
      );

      // The binding is two-way, so a selection set from the view model also moves the grid. The
      // empty sequence is the value used when there is no data context.
      this.BindDataContext(
        c => c.SelectedRows,
        (ScriptManagerViewModel m) => m.SelectedRows,
        DualBindingMode.TwoWay,
        Enumerable.Empty<int>()
      );

      this.BindDataContext(
        c => c.SelectedItems,
        (ScriptManagerViewModel m) => m.SelectedItems
      );

      Columns.Add(new GridColumn
      {
        AutoSize = true,
        Editable = false,
        HeaderText = "Script",
        HeaderTextAlignment = TextAlignment.Left,
        ID = "0",
        Sortable = true,
        Visible = true,

        DataCell = new ImageTextCell
        {
          ImageBinding = Binding.Property<ScriptItem, Eto.Drawing.Image>(s => s.Image),
          TextBinding = Binding.Property<ScriptItem, string>(s => s.Title),
          TextAlignment = TextAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top
        }
      });

      ContextMenu = CreateContextMenu();
    }



    private ContextMenu CreateContextMenu()
    {
      // With no view model there is nothing for the menu to act on, so no menu is made.
      var vm = ViewModel;
      if (null == vm)
        return null;

      var cm = new ContextMenu();

      var mi_run = new ButtonMenuItem { Text = "Run Script" };
      mi_run.Click += (sender, e) =>
      {
        Application.Instance.AsyncInvoke(() => ViewModel.RunPythonScript());
      };

      var mi_edit = new ButtonMenuItem { Text = "Edit Script" };
      mi_edit.Click += (sender, e) =>
      {
        Application.Instance.AsyncInvoke(() => vm.EditPythonScript());
      };

      var mi_show = new ButtonMenuItem { Text = "Open Containing Folder" };
      mi_show.Click += (sender, e) =>
      {
        Application.Instance.AsyncInvoke(() => vm.ShowInExplorer());
      };

      cm.Items.Add(mi_run);
      cm.Items.Add(mi_edit);

      cm.Items.AddSeparator();

      cm.Items.Add(mi_show);

      return cm;
    }


    protected override void OnMouseDoubleClick(MouseEventArgs args)
    {
      base.OnMouseDoubleClick(args);
      // Marked as handled so the double-click goes no further. Only a click on a data row, not on
      // the header, runs the script.
      args.Handled = true;

      var cell = GetCellAt(args.Location);
      if (null != cell && cell.Type == GridCellType.Data)
      {
        Application.Instance.AsyncInvoke(() => ViewModel.RunPythonScript());
      }
    }

    protected override void OnColumnHeaderClick(GridColumnEventArgs e)
    {
      base.OnColumnHeaderClick(e);

      var vm = ViewModel;
      // The setter refreshes the collection, which re-sorts it in the new direction.
      if (null != vm)
        vm.Collection.SortAscending = !vm.Collection.SortAscending;
    }
  }
}
