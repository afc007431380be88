/*
 * Grid layout with no behaviour of its own beyond ControlGridLayout.
 */
using Rhino.UI.Controls;

namespace Garage.ScriptManager
{
  class ScriptManagerGrid : ControlGridLayout
  {
    public ScriptManagerGrid() : base()
    {
    }
  }
}
