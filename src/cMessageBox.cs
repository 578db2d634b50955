/*
 * Shows a modal message dialog with centred text and up to two stacked buttons whose captions the
 * caller chooses. The static Show builds the dialog, runs it with ShowDialog, disposes it and
 * returns the result: OK for the first button, Cancel for the second. A null caption leaves that
 * button out, so the default call shows only the message, and closing it through the window's
 * close box yields Cancel.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Printing;
using System.Runtime.Serialization.Formatters;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace WelvaTro
{
    public class cMessageBox : Form
    {
        private TableLayoutPanel tlp;
        private Label labelMessage;
        private Button button1;
        private Button button2;
        /// <summary>
        /// Starts with a 20 x 20 client area and lets AutoSize grow the form around the table, so
        /// the box is only as large as its message and buttons.
        /// </summary>
        public cMessageBox(string message, string title, string button1Text, string button2Text)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AutoSize = true;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(20, 20);

            tlp = new TableLayoutPanel();
            tlp.ColumnCount = 1;
            tlp.AutoSize = true;
            tlp.Dock = DockStyle.Fill;
            Controls.Add(tlp);

            labelMessage = new Label();
            labelMessage.Text = message;
            labelMessage.AutoSize = true;
            labelMessage.Anchor = AnchorStyles.None;
            labelMessage.TextAlign = ContentAlignment.MiddleCenter;
            labelMessage.Padding = new Padding(10);
            tlp.Controls.Add(labelMessage);

            // A button is made only for a non-null caption; an empty string still produces a
            // button.
            if(button1Text != null)
            {
                button1 = new Button();
                button1.Text = button1Text;
                button1.Anchor = AnchorStyles.None;
                button1.DialogResult = DialogResult.OK;
                button1.AutoSize = true;
                // Sets the same result as the button's DialogResult and closes the form.
                button1.Click += (s, e) =>
                {
                    DialogResult = DialogResult.OK;
                    Close();
                };
                tlp.Controls.Add(button1);
            }

            if(button2Text != null)
            {
                button2 = new Button();
                button2.Text = button2Text;
                button2.Anchor = AnchorStyles.None;
                button2.Anchor = AnchorStyles.None;
                button2.DialogResult = DialogResult.Cancel;
                button2.AutoSize = true;
                button2.Click += (s, e) =>
                {
                    DialogResult = DialogResult.Cancel;
                    Close();
                };
                tlp.Controls.Add(button2);
            }            
        }
        /// <summary>
        /// The using block disposes the dialog once it closes, so only the returned result outlives
        /// the call.
        /// </summary>
        public static DialogResult Show(string message, string title = "Message", string button1Text = null, string button2Text = null)
        {
            using (cMessageBox c = new cMessageBox(message, title, button1Text, button2Text))
            {
                return c.ShowDialog();
            }
        }
    }
}
