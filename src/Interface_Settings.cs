/*
 * Edits seven settings in a docking dialog that is built entirely in code. The Shown handler
 * decodes Settings: entries 0, 1 and 6 are hex numbers shown as decimal text, and entries 2 to 5
 * are bit masks in which bit i checks the i-th box of the protocol, baud rate, parity and checksum
 * groups. The OK handler reverses that mapping and closes with DialogResult.OK, and Cancel leaves
 * Settings untouched. Captions are registered with LanguageManager in the constructor, refreshed
 * on Shown and removed on FormClosing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Timers;

using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
    /// <summary>
    /// Dialog that edits Settings as hex strings. The caller must assign Settings, with at least
    /// seven entries, before the form is shown. OK replaces it with an array of the new entries.
    /// </summary>
    public class Interface_Settings : DockContent
    {
        /// <summary>
        /// The order of each of these arrays fixes the bit positions: the box made from index i is
        /// bit i of its mask. In baudrate_str, "921600" is bit 0 and "9600" (index 10) is bit 10,
        /// mask 0x400.
        /// </summary>
        private string[] protocol_str = { "ASC Code", "Modbus RTU" };
        private string[] baudrate_str = { "921600", "576000", "460800", "230400", "115200", "76800", "57600", "38400", "28800",
                                          "19200", "9600", "4800", "2400", "1200" };
        private string[] parity_str = { "None, 8 Data Bit, 1 Stop Bit", "None, 8 Data Bit, 2 Stop Bit", "Even, 8 Data Bit, 1 Stop Bit", "Odd, 8 Data Bit, 1 Stop Bit" };
        private string[] checksum_str = { "Disable", "Enable" };
        /// <summary>
        /// Both handlers use this index layout: 0 start address, 1 end address, 2 protocol mask, 3
        /// baud rate mask, 4 parity mask, 5 checksum mask, 6 timeout in milliseconds.
        /// </summary>
        public string[] Settings;

        /// <summary>
        /// These text boxes hold decimal text; conversion to and from the hex form in Settings
        /// happens only in the Shown and OK handlers.
        /// </summary>
        private cTextBox sAddress_txt, eAddress_txt, Timeout_txt;
        /// <summary>
        /// Each list keeps its boxes in creation order, which is the bit order of the matching
        /// mask. Nothing makes the boxes exclusive, so a mask can carry several bits.
        /// </summary>
        private List<cCheckBox> protocol_list = new List<cCheckBox>();
        private List<cCheckBox> baudrate_list = new List<cCheckBox>();
        private List<cCheckBox> parity_list =  new List<cCheckBox>();
        private List<cCheckBox> checksum_list = new List<cCheckBox>();

        private IContainer components = null;

        public Interface_Settings()
        {
            InitializeComponent();
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            cFlowLayoutPanel flpc = new cFlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            Controls.Add(flpc);
            
            cPanel btn_pel = new cPanel() { Height = 70, Dock = DockStyle.Bottom };
            Controls.Add(btn_pel);
            cButton OK_btn = new cButton() { Text = "OK", Width = 80, Height = 60};
            OK_btn.Click += (s, be) =>
            {
                uint mask = 0;
                // The entries are written to a copy, which replaces Settings only once all of them
                // are read.
                string[] values = (string[])Settings.Clone();

                // Non-digit text throws FormatException, and values above 65535 throw
                // OverflowException. Either one stops the handler before the dialog closes, and
                // Settings stays as it was.
                values[0] = Convert.ToUInt16(sAddress_txt.Text).ToString("X");
                values[1] = Convert.ToUInt16(eAddress_txt.Text).ToString("X");

                mask = 0;
                // Walking from the last box to the first and shifting before each OR puts box 0 in
                // bit 0. Example with the two protocol boxes and only "Modbus RTU" checked: i=1
                // gives mask 1, then i=0 shifts it to 2, so the entry becomes "2".
                for (int i = protocol_list.Count - 1; i >= 0; i--)
                {
                    mask <<= 1;
                    if (protocol_list[i].Checked == true)
                    {
                        mask |= 0x01;
                    }
                }
                // The "X" format gives upper-case hex without leading zeros, so an empty selection
                // is stored as "0".
                values[2] = mask.ToString("X");

                mask = 0;
                // The same encoding runs over the 14 baud boxes, which fit in the 32-bit mask.
                // Checking "115200" (index 4) and "9600" (index 10) gives "410".
                for (int i = baudrate_list.Count - 1; i >= 0; i--)
                {
                    mask <<= 1;
                    if (baudrate_list[i].Checked == true)
                    {
                        mask |= 0x01;
                    }
                }
                values[3] = mask.ToString("X");

                mask = 0;
                // The same encoding applies to the four parity boxes; checking only the third
                // gives "4".
                for (int i = parity_list.Count - 1; i >= 0; i--)
                {
                    mask <<= 1;
                    if (parity_list[i].Checked == true)
                    {
                        mask |= 0x01;
                    }
                }
                values[4] = mask.ToString("X");

                mask = 0;
                for (int i = checksum_list.Count - 1; i >= 0; i--)
                {
                    mask <<= 1;
                    if (checksum_list[i].Checked == true)
                    {
                        mask |= 0x01;
                    }
                }
                values[5] = mask.ToString("X");

                // Empty or non-numeric timeout text throws here, before Settings is replaced.
                values[6] = Convert.ToUInt32(Timeout_txt.Text).ToString("X");

                // Settings now refers to a new array, so the caller has to read Settings from the
                // form after OK to see the new entries.
                Settings = values;
                // Setting DialogResult before Close lets a ShowDialog caller see OK.
                DialogResult = DialogResult.OK;
                Close();
            };
            btn_pel.Controls.Add(OK_btn);
            cButton Cancel_btn = new cButton() { Text = "Cancel", Width = 80, Height = 60};
            Cancel_btn.Click += (s, be) =>
            {
                // Settings is not touched, so the caller keeps the array it assigned.
                DialogResult = DialogResult.Cancel;
                Close();
            };
            btn_pel.Controls.Add(Cancel_btn);

            cGroupBox Address_gb = new cGroupBox() { Text = "Search Range" };
            flpc.Controls.Add(Address_gb);
            cFlowLayoutPanel flpc_from = new cFlowLayoutPanel() { Dock = DockStyle.Fill };
            Address_gb.Controls.Add(flpc_from);
            cLabel from_lab = new cLabel() { Text = "From" };
            flpc_from.Controls.Add(from_lab);
            // The "0" defaults are replaced from Settings when the form is shown.
            sAddress_txt = new cTextBox() { Text = "0" };
            flpc_from.Controls.Add(sAddress_txt);
            cLabel to_lab = new cLabel() { Text = "to" };
            flpc_from.Controls.Add(to_lab);
            eAddress_txt = new cTextBox() { Text = "0" };
            flpc_from.Controls.Add(eAddress_txt);

            cGroupBox Protocol_gb = new cGroupBox() { Text = "Protocol" };
            flpc.Controls.Add(Protocol_gb);
            cFlowLayoutPanel flpc_protocol = new cFlowLayoutPanel() { Dock = DockStyle.Fill };
            Protocol_gb.Controls.Add(flpc_protocol);
            for (int i = 0; i < protocol_str.Length; i++)
            {
                cCheckBox ccb = new cCheckBox { Text = protocol_str[i] };
                protocol_list.Add(ccb);
                flpc_protocol.Controls.Add(ccb);
            }

            cGroupBox Baudrate_gb = new cGroupBox() { Text = "Baud Rate" };
            flpc.Controls.Add(Baudrate_gb);
            cFlowLayoutPanel flpc_baudrate = new cFlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            Baudrate_gb.Controls.Add(flpc_baudrate);
            cFlowLayoutPanel flpc_baudrate_left = new cFlowLayoutPanel() { Dock = DockStyle.Fill };
            flpc_baudrate.Controls.Add(flpc_baudrate_left);
            // The first half of the 14 rates, indexes 0 to 6, goes to the first panel and the rest
            // to the second. Both loops append to baudrate_list, so its order still matches
            // baudrate_str.
            for (int i = 0; i < baudrate_str.Length / 2; i++)
            {
                cCheckBox ccb = new cCheckBox() { Text = baudrate_str[i], AutoSize = false, Width = 80 };
                baudrate_list.Add(ccb);
                flpc_baudrate_left.Controls.Add(ccb);
            }
            cFlowLayoutPanel flpc_baudrate_rignt = new cFlowLayoutPanel() { Dock = DockStyle.Fill };
            flpc_baudrate.Controls.Add(flpc_baudrate_rignt);
            for (int i = baudrate_str.Length / 2; i < baudrate_str.Length; i++)
            {
                cCheckBox ccb = new cCheckBox() { Text = baudrate_str[i], AutoSize = false, Width = 80 };
                baudrate_list.Add(ccb);
                flpc_baudrate_rignt.Controls.Add(ccb);
            }

            cGroupBox Parity_gb = new cGroupBox() { Text = "Parity" };
            flpc.Controls.Add(Parity_gb);
            cFlowLayoutPanel flpc_parity = new cFlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            Parity_gb.Controls.Add(flpc_parity);
            for (int i = 0; i < parity_str.Length; i++)
            {
                cCheckBox ccb = new cCheckBox { Text = parity_str[i] };
                parity_list.Add(ccb);
                flpc_parity.Controls.Add(ccb);
            }

            cGroupBox Checksum_gb = new cGroupBox() { Text = "Checksum" };
            flpc.Controls.Add(Checksum_gb);
            cFlowLayoutPanel flpc_checksum = new cFlowLayoutPanel() { Dock = DockStyle.Fill };
            Checksum_gb.Controls.Add(flpc_checksum);
            for (int i = 0; i < checksum_str.Length; i++) {
                cCheckBox ccb = new cCheckBox { Text = checksum_str[i] };
                checksum_list.Add(ccb);
                flpc_checksum.Controls.Add(ccb);
            }
            cGroupBox Timeout_gb = new cGroupBox() { Text = "Timeout(ms)" };
            flpc.Controls.Add(Timeout_gb);
            cFlowLayoutPanel timeout_fpl = new cFlowLayoutPanel() { Dock = DockStyle.Fill };
            Timeout_gb.Controls.Add(timeout_fpl);
            // Left empty here; the Shown handler fills it from Settings[6].
            Timeout_txt = new cTextBox() { Text = "" };
            timeout_fpl.Controls.Add(Timeout_txt);

            // Each registration names the control, its "Text" property and the English and default
            // captions. The same ten controls are removed in the FormClosing handler.
            LanguageManager.Add(OK_btn, "Text", new LanguageManager.Languages { en = "OK", _default = "OK" });
            LanguageManager.Add(Cancel_btn, "Text", new LanguageManager.Languages { en = "Cancel", _default = "Cancel" });
            LanguageManager.Add(Address_gb, "Text", new LanguageManager.Languages { en = "Search Range", _default = "Search Range" });
            LanguageManager.Add(from_lab, "Text", new LanguageManager.Languages { en = "From", _default = "From" });
            LanguageManager.Add(to_lab, "Text", new LanguageManager.Languages { en = "to", _default = "to" });
            LanguageManager.Add(Protocol_gb, "Text", new LanguageManager.Languages { en = "Protocol", _default = "Protocol" });
            LanguageManager.Add(Baudrate_gb, "Text", new LanguageManager.Languages { en = "Baud Rate", _default = "Baud Rate" });
            LanguageManager.Add(Parity_gb, "Text", new LanguageManager.Languages { en = "Parity", _default = "Parity" });
            LanguageManager.Add(Checksum_gb, "Text", new LanguageManager.Languages { en = "Checksum", _default = "Checksum" });
            LanguageManager.Add(Timeout_gb, "Text", new LanguageManager.Languages { en = "Timeout(ms)", _default = "Timeout(ms)" });

            // Layout and values are set here rather than in the constructor, because button
            // placement needs the docked panel width and Settings has to be assigned by the time
            // the form is shown.
            this.Shown += (sender, e) =>
            {
                uint mask;
                this.Padding = new Padding(20);
                this.AutoSize = true;

                // OK goes right of centre and Cancel left, each 10 pixels beyond a centred button
                // position. For a 600-pixel panel, (600-80)/2 = 260, so OK lands at x 350 and
                // Cancel at x 170, both at y (70-60)/2 = 5.
                OK_btn.Location = new Point((btn_pel.Width - OK_btn.Width) / 2 + OK_btn.Width + 10, (btn_pel.Height - OK_btn.Height) / 2);
                Cancel_btn.Location = new Point((btn_pel.Width - Cancel_btn.Width) / 2 - Cancel_btn.Width - 10, (btn_pel.Height - Cancel_btn.Height) / 2);

                // Entries are parsed as base 16. Text that is not hex throws FormatException, and
                // an address above FFFF throws OverflowException.
                sAddress_txt.Text = Convert.ToUInt16(Settings[0], 16).ToString();
                eAddress_txt.Text = Convert.ToUInt16(Settings[1], 16).ToString();

                // Bit 0 goes to the first box and the mask shifts right once per box. Bits beyond
                // the box count are ignored, and a clear bit leaves a box as it is rather than
                // unchecking it; for the parity group, "5" checks boxes 0 and 2.
                mask = Convert.ToUInt32(Settings[2], 16);
                foreach (cCheckBox ccb in protocol_list)
                {
                    if ((mask & 0x01) != 0)
                    {
                        ccb.Checked = true;
                    }
                    mask >>= 1;
                }

                mask = Convert.ToUInt32(Settings[3], 16);
                foreach (cCheckBox ccb in baudrate_list)
                {
                    if ((mask & 0x01) != 0)
                    {
                        ccb.Checked = true;
                    }
                    mask >>= 1;
                }

                mask = Convert.ToUInt32(Settings[4], 16);
                foreach (cCheckBox ccb in parity_list)
                {
                    if ((mask & 0x01) != 0)
                    {
                        ccb.Checked = true;
                    }
                    mask >>= 1;
                }

                mask = Convert.ToUInt32(Settings[5], 16);
                foreach (cCheckBox ccb in checksum_list)
                {
                    if ((mask & 0x01) != 0)
                    {
                        ccb.Checked = true;
                    }
                    mask >>= 1;
                }

                // A stored "3E8" is shown as "1000".
                Timeout_txt.Text = Convert.ToUInt32(Settings[6], 16).ToString();

                // Refresh runs after every caption is registered and the values are loaded.
                LanguageManager.Refresh();
            };
            this.FormClosing += (s, e) =>
            {
                // Removes the ten registrations made in the constructor, whether the form closes
                // through OK, Cancel or another way.
                LanguageManager.Remove(OK_btn);
                LanguageManager.Remove(Cancel_btn);
                LanguageManager.Remove(Address_gb);
                LanguageManager.Remove(from_lab);
                LanguageManager.Remove(to_lab);
                LanguageManager.Remove(Protocol_gb);
                LanguageManager.Remove(Baudrate_gb);
                LanguageManager.Remove(Parity_gb);
                LanguageManager.Remove(Checksum_gb);
                LanguageManager.Remove(Timeout_gb);
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Font-based autoscaling and a 602 by 334 client size are only a starting point; the Shown
        /// handler later sets padding and AutoSize.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(602, 334);
            this.Name = "Interface_Settings";
            this.Text = "Interface_Settings";
            this.ResumeLayout(false);
        }
    }
}
