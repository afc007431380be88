/*
 * Builds each grid cell as a two-row table, with the script's image above its title in a
 * borderless, centred text box. The title colour follows the cell's text colour. While the box has
 * focus, system colours are shown and the colour binding is paused.
 */
using Eto.Drawing;
using Eto.Forms;

namespace Commands.ScriptManager
{
  class ScriptCell : CustomCell
  {
    protected override Control OnCreateCell(CellEventArgs args)
    {
      ImageView imageView = new ImageView();
      imageView.BindDataContext(c => c.Image, (ScriptItem m) => m.Image);

      var textBox = new TextBox
      {
        ShowBorder = false,
        TextAlignment = TextAlignment.Center
      };
      textBox.BindDataContext(c => c.Text, (ScriptItem m) => m.Title);

      textBox.BackgroundColor = Colors.Transparent;
      // Kept so the focus handlers can pause and resume this binding.
      var colorBinding = textBox.Bind(c => c.TextColor, args, a => a.CellTextColor);
      textBox.GotFocus += (sender, e) =>
      {
        colorBinding.Mode = DualBindingMode.Manual;
        textBox.BackgroundColor = SystemColors.ControlBackground;
        textBox.TextColor = SystemColors.ControlText;
      };
      textBox.LostFocus += (sender, e) =>
      {
        textBox.BackgroundColor = Colors.Transparent;
        colorBinding.Mode = DualBindingMode.TwoWay;
        // Pulls in the cell's current colour, which may have changed while the binding was paused.
        colorBinding.Update(BindingUpdateMode.Destination);
      };

      var panel = new TableLayout();
      panel.Rows.Add(new TableRow(new TableCell(imageView, false)));
      panel.Rows.Add(new TableRow(new TableCell(textBox, false)));

      return panel;
    }
  }
}
