// Stand-in for the host's MilleCommons utilities: the top-most message box, the input box and the
// formatting of full names.
using System.Drawing;
using System.Windows.Forms;

namespace Eu.Teltaza.MilleCommons.Utility
{
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        /// <summary>Asks for a line of text; gives the typed text, or "" when cancelled.</summary>
        public static string ShowInputBox(string message, string caption, MessageBoxButtons buttons, string defaultText, string mask, int maxLength, bool topMost, string tooltip, bool password)
        {
            using (var form = new InputBoxForm(message, caption, buttons, defaultText, maxLength, topMost, password))
                return form.ShowDialog() == DialogResult.OK ? form.Value : string.Empty;
        }

        private class InputBoxForm : Form
        {
            private readonly TextBox textBox;

            public InputBoxForm(string message, string caption, MessageBoxButtons buttons, string defaultText, int maxLength, bool topMost, bool password)
            {
                var label = new Label { Text = message, Location = new Point(12, 12), Size = new Size(360, 110) };
                textBox = new TextBox { Text = defaultText, Location = new Point(12, 128), Size = new Size(360, 21), UseSystemPasswordChar = password };
                if (maxLength > 0)
                    textBox.MaxLength = maxLength;
                var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 160), Size = new Size(75, 23) };
                var cancelButton = new Button { Text = "Annulla", DialogResult = DialogResult.Cancel, Location = new Point(297, 160), Size = new Size(75, 23) };
                Controls.AddRange(new Control[] { label, textBox, okButton });
                if (buttons != MessageBoxButtons.OK)
                    Controls.Add(cancelButton);
                Text = caption;
                ClientSize = new Size(384, 195);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MaximizeBox = MinimizeBox = false;
                TopMost = topMost;
                AcceptButton = okButton;
                CancelButton = cancelButton;
            }

            public string Value => textBox.Text;
        }
    }

    public static class MilleUtils
    {
        public enum FullNameFormat
        {
            SurnameComma
        }

        public static string GetFormattedFullName(string nome, string cognome, FullNameFormat format)
        {
            return $"{cognome}, {nome}";
        }
    }
}
