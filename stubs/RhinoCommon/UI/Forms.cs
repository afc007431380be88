// Stand-in for the CAD host's SDK: the dialog its commands open (Rhino.UI.Forms).
using Eto.Forms;

namespace Rhino.UI.Forms
{
    public enum ShowButtons { None, Close }

    /// <summary>A command's dialog; with ShowButtons.Close it carries a Close button that closes it.</summary>
    public class CommandDialog : Dialog<DialogResult>
    {
        ShowButtons m_buttons;

        public ShowButtons Buttons
        {
            get { return m_buttons; }
            set
            {
                m_buttons = value;
                NegativeButtons.Clear();
                if (value == ShowButtons.Close)
                {
                    var close = new Button { Text = "Close" };
                    close.Click += (sender, e) => Close(DialogResult.Cancel);
                    NegativeButtons.Add(close);
                }
            }
        }

        public bool ShowHelpButton { get; set; }
    }
}
