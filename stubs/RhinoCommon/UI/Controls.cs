// Stand-in for the CAD host's SDK: the layouts its panels and dialogs are built from (Rhino.UI.Controls).
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI.Controls
{
    /// <summary>The table a docked panel lays its rows out in.</summary>
    public class RhinoPanelTableLayout : TableLayout { }

    /// <summary>The table a command dialog lays its rows out in.</summary>
    public class RhinoDialogTableLayout : TableLayout
    {
        public RhinoDialogTableLayout(bool spaceRows)
        {
            SpaceRows = spaceRows;
        }

        public bool SpaceRows { get; }
    }

    /// <summary>A grid of labelled controls.</summary>
    public class ControlGridLayout : TableLayout { }

    /// <summary>A row of image buttons along the top of a panel; each button's tooltip names it.</summary>
    public class RhinoButtonRow : StackLayout
    {
        public RhinoButtonRow()
        {
            Orientation = Orientation.Horizontal;
        }

        public Button AddButton(Image image, string toolTip)
        {
            var button = new Button { Image = image, ToolTip = toolTip };
            Items.Add(button);
            return button;
        }
    }
}
