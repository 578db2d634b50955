/*
 * Asks for a password in a small borderless box with a masked text field and OK and Cancel
 * buttons, and exposes the entered text through PasswordText. The buttons carry dialog results, so
 * a caller using ShowDialog gets OK or Cancel back and finds the text in PasswordText after OK.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelvaTro
{
    public class PasswordForm : Form
    {
        /// <summary>
        /// Set only when OK is clicked; after Cancel or Escape it keeps its earlier value, which is
        /// null on a new form.
        /// </summary>
        public string PasswordText { get; private set; }
        public PasswordForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            Padding = new Padding(10, 10, 10, 10);
            // Borderless, sized to its contents and centred on the form that opens it.
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // A single column with two rows: the label and password box, then the buttons below
            // them.
            cTableLayoutPanel tlp = new cTableLayoutPanel()
            {
                ColumnCount = 1,
                Parent = this,
            };
            cFlowLayoutPanel flp = new cFlowLayoutPanel()
            {
                FlowDirection = FlowDirection.LeftToRight,
                Anchor = System.Windows.Forms.AnchorStyles.None,
                Parent = tlp,
            };
            cFlowLayoutPanel flp2 = new cFlowLayoutPanel()
            {
                FlowDirection = FlowDirection.LeftToRight,
                Anchor = System.Windows.Forms.AnchorStyles.None,
                Parent = tlp,
            };
            cLabel passwordLabel = new cLabel()
            {
                Text = "Password：",
                AutoSize = true,
                Parent = flp,
            };
            cTextBox passwordBox = new cTextBox()
            {
                Width = 150,
                PasswordChar = '*',
                Parent = flp,
            };
            cButton okButton = new cButton()
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Parent = flp2,
            };
            cButton cancelButton = new cButton()
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                Parent = flp2,
            };
            // Copies the box's text at click time, since the box is a local and not kept as a
            // field.
            okButton.Click += (fs, fe) => 
            {
                PasswordText = passwordBox.Text;
            };

            // Enter presses OK and Escape presses Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Draws the only visible edge of the borderless form, a 1-pixel black frame kept
            // inside the client area by Inset alignment and the Width - 1, Height - 1 size.
            Paint += (fs, fe) =>
            {
                using (Pen pen = new Pen(Color.Black, 1))
                {
                    pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                    fe.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
                }
            };                
        }
    }
}
