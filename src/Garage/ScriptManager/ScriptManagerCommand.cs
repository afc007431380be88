/*
 * Rhino command that asks the user to hide, show or toggle the ScriptManager panel, using a prompt
 * that states whether the panel is visible now.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Garage.ScriptManager
{
  public class ScriptManagerCommand : Command
  {
    public ScriptManagerCommand()
    {
      Instance = this;
    }

    public static ScriptManagerCommand Instance { get; private set; }

    public override string EnglishName => "ScriptManager";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var panel_Id = ScriptManagerPanel.PanelId;
      var visible = Panels.IsPanelVisible(panel_Id);

      var msg = visible
        ? $"{EnglishName} panel is visible. New value"
        : $"{EnglishName} panel is hidden. New value";

      var go = new GetOption();
      go.SetCommandPrompt(msg);
      var idx_hide = go.AddOption("Hide");
      var idx_show = go.AddOption("Show");
      var idx_toggle = go.AddOption("Toggle");

      go.Get();
      // A cancelled prompt, or any other result that isn't success, is passed straight back.
      if (go.CommandResult() != Result.Success)
        return go.CommandResult();

      var opt = go.Option();
      if (null == opt)
        return Result.Failure;

      // The indexes returned by AddOption identify the choice. Hide and Show do nothing when the
      // panel is already in the requested state, and the command still succeeds.
      var idx = opt.Index;
      if (idx == idx_hide) // Hide
      {
        if (visible)
          Panels.ClosePanel(panel_Id);
      }
      else if (idx == idx_show) // Show
      {
        if (!visible)
          Panels.OpenPanel(panel_Id);
      }
      else if (idx == idx_toggle) // toggle
      {
        if (visible)
          Panels.ClosePanel(panel_Id);
        else
          Panels.OpenPanel(panel_Id);
      }

      return Result.Success;
    }
  }
}
