/*
 * Holds the per-panel state behind the script grid: the script collection, a watcher on its
 * folder, the current selection and cached button images. When the watcher reports a change, the
 * collection is reloaded. Choosing a new folder updates the collection and the watcher together.
 * Run, edit and show act only when exactly one script is selected.
 */
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;

namespace Garage.ScriptManager
{
  internal class ScriptManagerViewModel : ViewModel
  {
    public ScriptManagerViewModel(uint documentSerialNumber)
    {
      this.DocumentSerialNumber = documentSerialNumber;
      Collection = new ScriptCollection();
      m_watcher = new ScriptFolderWatcher(Collection.ScriptFolder, true);
      // The reload clears the filter text, so FilterText is announced again to let bound controls
      // pick up the cleared value.
      m_watcher.Changed += () => { Collection.LoadCollecton(); RaisePropertyChanged(nameof(FilterText)); };
    }

    readonly ScriptFolderWatcher m_watcher;

    public uint DocumentSerialNumber { get; private set; }
    public ScriptCollection Collection { get; }

    IEnumerable<int> m_selected_rows = Enumerable.Empty<int>();
    public IEnumerable<int> SelectedRows
    {
      get { return m_selected_rows; }
      set { SetProperty(value, ref m_selected_rows); }
    }
    /// <summary>
    /// Sets the field without raising a change notice, unlike the SelectedRows setter, so bound
    /// controls are not told.
    /// </summary>
    public void SetSelectedRows(IEnumerable<int> rows)
    {
      this.m_selected_rows = rows;
    }

    IEnumerable<object> m_selected_items = Enumerable.Empty<Object>();
    public IEnumerable<object> SelectedItems
    {
      get { return m_selected_items; }
      set { SetProperty(value, ref m_selected_items); }
    }
    public void SetSelectedItems(IEnumerable<object> items)
    {
      this.m_selected_items = items;
    }

    object m_selected_item;
    public object SelectedItem
    {
      get { return m_selected_item; }
      set { SetProperty(value, ref m_selected_item); }
    }
    public void SetSelectedItem(object item)
    {
      this.m_selected_item = item;
    }

    public string FilterText
    {
      get { return Collection.FilterText; }
      // Handing the text to the collection filters it at once, and the notice keeps other bound
      // controls in step.
      set { Collection.FilterText = value; RaisePropertyChanged(nameof(FilterText)); }
    }

    public string ScriptPath
    {
      get { return Collection.ScriptFolder; }
      // Order matters: the collection resolves the folder first, and the watcher is then pointed
      // at the value the collection settled on, not at the raw input.
      set { Collection.ScriptFolder = value; m_watcher.Folder = Collection.ScriptFolder; RaisePropertyChanged(nameof(ScriptPath)); }
    }

    public void RunPythonScript()
    {
      ScriptItem item = null;
      // Copies the selection into a list to count it. With nothing selected, several items
      // selected or a non-script item, nothing runs; for example, two selected rows give a count
      // of 2 and no action.
      if (null != SelectedItems)
      {
        var selected_tags = new List<Object>();
        selected_tags.AddRange(SelectedItems);

        if (1 == selected_tags.Count)
        {
          item = selected_tags[0] as ScriptItem;
        }
      }

      if (null != item)
        item.Run();
    }

    public void EditPythonScript()
    {
      ScriptItem item = null;
      if (null != SelectedItems)
      {
        var selected_tags = new List<Object>();
        selected_tags.AddRange(SelectedItems);

        if (1 == selected_tags.Count)
        {
          item = selected_tags[0] as ScriptItem;
        }
      }

      if (null != item)
        item.Edit();
    }

    public void ShowInExplorer()
    {
      ScriptItem item = null;
      if (null != SelectedItems)
      {
        var selected_tags = new List<Object>();
        selected_tags.AddRange(SelectedItems);

        if (1 == selected_tags.Count)
        {
          item = selected_tags[0] as ScriptItem;
        }
      }

      if (null != item)
        item.Show();
    }

    public void BrowseForFolder()
    {
      // The dialog opens at the current folder, and cancelling it leaves the folder unchanged.
      var dlg = new SelectFolderDialog
      {
        Title = "Select Script Folder",
        Directory = ScriptPath
      };

      if (dlg.ShowDialog(RhinoEtoApp.MainWindow) == DialogResult.Ok)
        ScriptPath = dlg.Directory;
    }


    Image m_run_image;
    public Image RunImage
    {
      get
      {
        // Loaded on first use and cached for the life of this view model.
        if (null == m_run_image)
          m_run_image = ButtonImageFromResource("Garage.Resources.Run.ico");
        return m_run_image;
      }
    }

    Image m_edit_image;
    public Image EditImage
    {
      get
      {
        if (null == m_edit_image)
          m_edit_image = ButtonImageFromResource("Garage.Resources.Edit.ico");
        return m_edit_image;
      }
    }

    Image m_browse_image;
    public Image BrowseImage
    {
      get
      {
        if (null == m_browse_image)
          m_browse_image = ButtonImageFromResource("Garage.Resources.Browse.ico");
        return m_browse_image;
      }
    }

    Image m_settings_image;
    public Image SettingsImage
    {
      get
      {
        if (null == m_settings_image)
          m_settings_image = ButtonImageFromResource("Garage.Resources.Settings.ico");
        return m_settings_image;
      }
    }


    public static Image SvgImageFromResource(string resource)
    {
      // Reads the SVG text from a resource embedded in this assembly and renders it at 24 by 24
      // pixels.
      using (var reader = new System.IO.StreamReader(typeof(ScriptManagerViewModel).Assembly.GetManifestResourceStream(resource)))
        return Rhino.UI.DrawingUtilities.BitmapFromSvg(reader.ReadToEnd(), 24, 24).ToEto();
    }

    private Image ButtonImageFromResource(string resource)
    {
      // Loads a bitmap resource by name, scaled down to 24 pixels for the button row.
      return Rhino.UI.DrawingUtilities.LoadBitmapWithScaleDown(resource, 24).ToEto();
    }
  }
}
