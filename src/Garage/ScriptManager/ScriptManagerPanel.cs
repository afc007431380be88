/*
 * Dockable Rhino panel, one per document, that stacks a button row, a search box, the current
 * script folder and the script grid. Each instance creates its own view model keyed by a document
 * serial number, and every control binds to it. Button clicks are deferred with AsyncInvoke and
 * call the view model's run, edit and folder-browse methods.
 */
using System;
using System.Runtime.InteropServices;
using Rhino.UI;
using Eto.Forms;
using Rhino;
using Rhino.UI.Controls;
using Eto.Drawing;


namespace Garage.ScriptManager
{
  /// <summary>
  /// The GUID on this attribute is the panel's identity. PanelId reads it back, and the command
  /// uses it to open and close the panel.
  /// </summary>
  [System.Runtime.InteropServices.Guid("8E40B456-7E20-43A0-92E6-A6991419CC91")]
  public class ScriptManagerPanel : Panel, IPanel
  {

    public static Guid PanelId
    {
      get { return typeof(ScriptManagerPanel).GUID; }
    }

    public static void Register()
    {
      var assembly = System.Reflection.Assembly.GetExecutingAssembly();
      var resource = $"{nameof(Garage)}.Resources.ScriptManager.svg";
      // Must run before the panel can be shown. PerDoc makes Rhino keep a separate panel for each
      // document.
      Panels.RegisterPanel(GaragePlugin.Instance, typeof(ScriptManagerPanel), "ScriptManager", assembly, resource, PanelType.PerDoc);
    }

    public ScriptManagerPanel()
    {
      // No document is given, so serial number 0 is passed.
      DataContext = new ScriptManagerViewModel(0);
      // CreateUI reads ViewModel, so the data context has to be assigned first.
      Content = CreateUI();
    }

    public ScriptManagerPanel(RhinoDoc doc)
    {
      DataContext = new ScriptManagerViewModel(doc.RuntimeSerialNumber);
      Content = CreateUI();
    }

    public ScriptManagerPanel(uint documentSerialNumber)
    {
      DataContext = new ScriptManagerViewModel(documentSerialNumber);
      Content = CreateUI();
    }

    ScriptManagerViewModel ViewModel => DataContext as ScriptManagerViewModel;


    private RhinoPanelTableLayout CreateUI()
    {
      var buttons = CreateButtons();
      m_search_box = CreateSearchBox();

      var directory_label = new Label { Wrap = WrapMode.None };
      directory_label.TextBinding.BindDataContext((ScriptManagerViewModel m) => m.ScriptPath);

      m_grid = CreateGridView();

      var layout = new Rhino.UI.Controls.RhinoPanelTableLayout();
      layout.Rows.Add(new TableRow(new TableCell(buttons, true)));
      layout.Rows.Add(new TableRow(new TableCell(m_search_box, true)));
      layout.Rows.Add(new TableRow(new TableCell(directory_label, true)));
      // Only the grid row scales, so it takes whatever height the other rows leave.
      layout.Rows.Add(new TableRow(new TableCell(m_grid, true)) { ScaleHeight = true });

      return layout;
    }


    RhinoButtonRow CreateButtons()
    {
      var vm = ViewModel;
      if (null == vm)
        return null;

      var buttons = new RhinoButtonRow();

      var btn_run = buttons.AddButton(vm.RunImage, "Run");
      btn_run.Click += (sender, e) =>
      {
        Application.Instance.AsyncInvoke(() => vm.RunPythonScript());
      };

      var btn_edit = buttons.AddButton(vm.EditImage, "Edit");
      btn_edit.Click += (sender, e) =>
      {
        Application.Instance.AsyncInvoke(() => vm.EditPythonScript());
      };

      var btn_browse = buttons.AddButton(vm.BrowseImage, "Browse");
      btn_browse.Click += (sender, e) =>
      {
        // Choosing a folder sets the view model's ScriptPath, and the label row shows the new
        // folder through its binding.
        Application.Instance.AsyncInvoke(() => vm.BrowseForFolder());
      };

      return buttons;
    }

    SearchBox CreateSearchBox()
    {
      var vm = ViewModel;
      if (null == vm)
        return null;

      var search = new SearchBox { PlaceholderText = "Search" };
      // Typing updates FilterText, which filters the grid's collection.
      search.TextBinding.BindDataContext((ScriptManagerViewModel m) => m.FilterText);

      return search;
    }

    private ScriptManagerGridView CreateGridView()
    {
      var grid = new ScriptManagerGridView(ViewModel);
      return grid;
    }

    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
    }

    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
    }

    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
    }

    // Controls
    SearchBox m_search_box;
    ScriptManagerGridView m_grid;
  }
}
