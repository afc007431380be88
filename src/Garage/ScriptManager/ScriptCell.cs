/*
 * Builds each cell of the script list as the item's icon stacked above a borderless title box,
 * both bound to the cell's ScriptItem.
 */
using Eto.Forms;

namespace Garage.ScriptManager
{
  class ScriptCell : CustomCell
  {
    protected override Control OnCreateCell(CellEventArgs args)
    {
      var image = new ImageView();
      image.BindDataContext(c => c.Image, (ScriptItem m) => m.Image);

      var label = new TextBox { ShowBorder = false, TextAlignment = TextAlignment.Center };
      label.BindDataContext(c => c.Text, (ScriptItem m) => m.Title);
      label.BackgroundColor = Eto.Drawing.Colors.Transparent;

      // While the box is not being edited, its text color follows the cell's color.
      var colorBinding = label.Bind(c => c.TextColor, args, a => a.CellTextColor);
      label.GotFocus += (sender, e) =>
      {
        // Manual mode stops the cell color from overwriting the edit colors set below.
        colorBinding.Mode = DualBindingMode.Manual;
        label.BackgroundColor = Eto.Drawing.SystemColors.ControlBackground;
        label.TextColor = Eto.Drawing.SystemColors.ControlText;
      };
      label.LostFocus += (sender, e) =>
      {
        label.BackgroundColor = Eto.Drawing.Colors.Transparent;
        // The binding is reattached and the current cell color is pulled at once, because changes
        // made during manual mode were not applied.
        colorBinding.Mode = DualBindingMode.TwoWay;
        colorBinding.Update(BindingUpdateMode.Destination);
      };

      var layout = new TableLayout();
      layout.Rows.Add(new TableRow(new TableCell(image)));
      layout.Rows.Add(new TableRow(new TableCell(label)));

      return layout;
    }
  }
}
