/*
 * Builds a dockable console for one connection. The tab text names either a COM port or an
 * Ethernet link, and the user can type module commands or pick them from a reference list;
 * commands go out through ModuleClient and each reply is logged. The whole control tree is made in
 * the Shown handler, so TabText must be set before the form is first shown, and ModuleClient
 * before the first send. Picking a module JSON file loads it into _json and lists its commands by
 * protocol. Picking a command fills _paras from editable parameter boxes, and Apply builds, sends
 * and checks that command. Replies arrive in callbacks that hand control updates to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.IO;
using System.Text.RegularExpressions;

namespace WelvaTro
{

	/// <summary>
	/// Every control and handler is a local of the constructor's Shown handler. Only the fields
	/// below outlive that handler, and closing the form unregisters the localized items kept in
	/// _Controls.
	/// </summary>
	public class CommandLineForm : DockContent
	{

		#region === >> Properties << ===

		/// <summary>
		/// The connection used for every send. Each SendData call here passes a callback that
		/// receives the reply text and parses it. It is read when a send happens, not when the form
		/// is built, so it may be assigned at any time before the first send.
		/// </summary>
		public TCPClientNoBlock ModuleClient { get; set; }

		#endregion

		#region === >> Private Properties << ===

		/// <summary>
		/// Localizable items keyed by their Name, so FormClosing can unregister them from
		/// LanguageManager. Values are typed as object because column headers and menu items are
		/// not Controls. The indexer replaces any earlier entry that has the same Name.
		/// </summary>
		public Dictionary<string, object> _Controls = new Dictionary<string, object>();
		public List<cCheckBox> cCheckBox_List = new List<cCheckBox>();
		/// <summary>
		/// Re-entrancy guard for the end-character check boxes. While one box's handler is changing
		/// the other boxes, their handlers see the flag set and return at once. One click therefore
		/// causes a single round of changes instead of a chain of handlers undoing each other.
		/// </summary>
		public bool cCheckBox_Selecting = false;

		/// <summary>
		/// Holds the module file picked in the reference area. Each LoadJson call replaces its
		/// Info, which the protocol list, the command list, BuildCommand and CheckResponse all
		/// read. All three transports' Apply paths share this one instance.
		/// </summary>
		private JSON_Interpreter _json = new JSON_Interpreter();
		/// <summary>
		/// Maps a parameter name to the current text of its box for the selected reference command.
		/// It is cleared and refilled with defaults when a command is selected, kept in step by
		/// each box's TextChanged handler, and passed to BuildCommand on Apply.
		/// </summary>
		private Dictionary<string, string> _paras = new Dictionary<string, string>();

		/// <summary>
		/// Created in InitializeComponent and released in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#endregion

		#region === >> Constructors << ===

		public CommandLineForm()
		{
			InitializeComponent();
			// The close button stays off while the controls are built, and the Shown handler turns
			// it back on as its last step. The form can therefore not be closed halfway through
			// the build.
			this.CloseButton = false;
			// The form may float or sit as a document tab, but it cannot dock to a side panel.
			this.DockAreas = DockAreas.Float | DockAreas.Document;
			// Module definitions are every .json file under System\Modules, searched recursively
			// and relative to the current directory. The list is read once here and reused by the
			// module box and its type-ahead filter, so files added later appear only in a new
			// form. Directory.GetFiles throws DirectoryNotFoundException when the folder is
			// absent, and the form is then never built.
			var files	= Directory.GetFiles(@".\System\Modules\", "*.json", SearchOption.AllDirectories);
			this.AutoScroll	= true;

			#region === >> Form Events << ===

			// The build runs on first Shown rather than in the constructor, so TabText and
			// ModuleClient can be set after construction. The controls are locals captured by the
			// lambdas below, and nothing outside this handler reaches them except through
			// _Controls.
			this.Shown += new EventHandler(( s,  e ) =>
			{
				// Layout stays suspended for the whole build and resumes near the end of this
				// handler. The many Parent assignments therefore do not each trigger a layout pass
				// of the form.
				this.SuspendLayout();
                cFlowLayoutPanel flowLayoutPanel1 = new cFlowLayoutPanel
                {
                    Parent = this,
                };
                // The outer panel stays hidden until language and style have been applied at the
                // end, and is then shown in one step.
                flowLayoutPanel1.Visible = false;

                // A single-column table that stacks the target's boxes in the order they get it as
                // parent. On serial these are configuration, end character, other, the command
                // row, the response row and the log. The table only gets a parent inside the
                // serial or Ethernet branch.
                cTableLayoutPanel tableLayoutPanel7 = new cTableLayoutPanel() { ColumnCount = 1 };

                cGroupBox Configure_gp = new cGroupBox{ Name = "Configure_gp", Text = "Configuration", Parent = tableLayoutPanel7, };
                _Controls[Configure_gp.Name] = Configure_gp;
                // Holds the protocol selector plus the transport-specific settings added later:
                // baud and parity on serial, address and port on Ethernet.
                cFlowLayoutPanel flowLayoutPanel8 = new cFlowLayoutPanel { Dock = DockStyle.Fill, Parent = Configure_gp, };
                cLabel Protocol_lab = new cLabel { Name = "Protocol_lab", Text = "Protocol:", Parent = flowLayoutPanel8, };
                _Controls[Protocol_lab.Name] = Protocol_lab;
                // The sending protocol. Its items are added per branch, and every request maps its
                // index, not its text, to the /Pro field.
                var Protocol_cmb = new cComboBox { Width = 110, Parent = flowLayoutPanel8, };
                // The command and response rows and the log are created without a parent. They are
                // attached to tableLayoutPanel7 in the chosen branch after the branch-specific
                // boxes, which fixes their place at the bottom of the table.
                cFlowLayoutPanel flowLayoutPanel11 = new cFlowLayoutPanel();
                cLabel Command_lab = new cLabel { Name = "Command_lab", Text = "Command:", Parent = flowLayoutPanel11, };
                _Controls[Command_lab.Name] = Command_lab;
                // The command box. Its text is the /Cmd payload of a manual send, and Apply
                // overwrites it with the built command before sending.
                var Command_txt = new cTextBox { Width = 300, Parent = flowLayoutPanel11, };
                cButton Send_btn = new cButton { Name = "Send_btn", Text = "Send", Parent = flowLayoutPanel11, };
                _Controls[Send_btn.Name] = Send_btn;
                cFlowLayoutPanel flowLayoutPanel14 = new cFlowLayoutPanel();
                cLabel Response_lab = new cLabel { Name = "Response_lab", Text = "Response:", Parent = flowLayoutPanel14, };
                _Controls[Response_lab.Name] = Response_lab;
                // Read-only. It shows the last reply's data or message after a button send or an
                // Apply.
                var Response_txt = new cTextBox { Width = 300, ReadOnly = true, Parent = flowLayoutPanel14, };
                // The newest reply goes on top. Every callback inserts its row at index 0 and then
                // resizes all four columns to their content.
                var Log_lv = new cListView { Name = "Log_lv", Height = 200, };
                var Timestamp_ch = new ColumnHeader { Name = "Timestamp_ch", Text = "Timestamp", }; _Controls[Timestamp_ch.Name] = Timestamp_ch;
                var Command_ch = new ColumnHeader { Name = "Command_ch", Text = "Command", }; _Controls[Command_ch.Name] = Command_ch;
                var Response_ch = new ColumnHeader { Name = "Response_ch", Text = "Response", }; _Controls[Response_ch.Name] = Response_ch;
                var Result_ch = new ColumnHeader { Name = "Result_ch", Text = "Result", }; _Controls[Result_ch.Name] = Result_ch;
                Log_lv.Columns.AddRange(new ColumnHeader[] { Timestamp_ch, Command_ch, Response_ch, Result_ch });
                // The Clear item is reached through the log's context menu, which opens on
                // right-click.
                ToolStripMenuItem Clear_tsmi = new ToolStripMenuItem { Name = "Clear_tsmi", Text = "Clear", }; _Controls[Clear_tsmi.Name] = Clear_tsmi;
                Log_lv.ContextMenuStrip = new ContextMenuStrip();
                Log_lv.ContextMenuStrip.Items.Add(Clear_tsmi);

                // The Command Reference group. It is created without a parent and attached to the
                // outer panel only inside a transport branch.
                cGroupBox Refer_gp = new cGroupBox { Name = "Refer_gp", Text = "Command Reference" };
                _Controls[Refer_gp.Name] = Refer_gp;
                cFlowLayoutPanel flowLayoutPanel2 = new cFlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    FlowDirection = FlowDirection.TopDown,
                    Parent = Refer_gp,
                };
                cFlowLayoutPanel flowLayoutPanel3 = new cFlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    Parent = flowLayoutPanel2,
                };
                cLabel rModule_lab = new cLabel { Name = "rModule_lab", Text = "Module:", Parent = flowLayoutPanel3, };
                _Controls[rModule_lab.Name] = rModule_lab;
                // An editable drop-down, so the user can type part of a module name; TextChanged
                // filters the list by that text. DisplayMember Text shows each item's file name
                // without extension, while FilePath keeps the full path for loading.
                var rModule_cmb = new cComboBox { DisplayMember = "Text", DropDownStyle = ComboBoxStyle.DropDown, Anchor = AnchorStyles.Left, Width = 150, Parent = flowLayoutPanel3 };
                // True only from the drop-down closing until the next open, focus loss or
                // selection change. While it is true, text changes are treated as coming from
                // picking an item and do not rebuild the list.
                bool rModule_cmb_is_selecting = false;
                // The initial list has one item per found file, in the order GetFiles returned
                // them.
                foreach (string file in files) {
                    var item = new cComboBoxItem(Path.GetFileNameWithoutExtension(file)) { FilePath = file };
                    rModule_cmb.Items.Add(item);
                }

                cLabel rProtocol_lab = new cLabel { Name = "rProtocol_lab", Text = "Protocol", Parent = flowLayoutPanel3, };
                _Controls[rProtocol_lab.Name] = rProtocol_lab;
                // Lists only the command families the loaded module defines. Its handler fills
                // Commands_lv, and Apply compares its text with Protocol_cmb.
                var rProtocol_cmb = new cComboBox { Anchor = AnchorStyles.Left, Width = 110, Parent = flowLayoutPanel3, };
                // Each row's Tag holds the command object. The selection handler and Apply cast it
                // back to DCON or Modbus to decide how to build and check the command.
                var Commands_lv = new cListView { Name = "Commands_lv", Dock = DockStyle.None, Width = 600, Height = 200, Parent = flowLayoutPanel2, };
                var rCommand_ch = new ColumnHeader { Name = "rCommand_ch", Text = "Command", }; _Controls[rCommand_ch.Name] = rCommand_ch;
                var rDescription_ch = new ColumnHeader { Name = "rDescription_ch", Text = "Description", }; _Controls[rDescription_ch.Name] = rDescription_ch;
                var rSVersion_ch = new ColumnHeader { Name = "rSVersion_ch", Text = "Support Version", }; _Controls[rSVersion_ch.Name] = rSVersion_ch;
                Commands_lv.Columns.AddRange(new ColumnHeader[] { rCommand_ch, rDescription_ch, rSVersion_ch });

                cGroupBox Command_gp = new cGroupBox { Name = "Command_gp", Text = "Command", Parent = flowLayoutPanel2, };
                _Controls[Command_gp.Name] = Command_gp;
                cFlowLayoutPanel flowLayoutPanel5 = new cFlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    FlowDirection = FlowDirection.TopDown,
                    Parent = Command_gp,
                };
                cFlowLayoutPanel flowLayoutPanel4 = new cFlowLayoutPanel()
                {
                    Parent = flowLayoutPanel5,
                };
                cLabel CommandTemplate_lab = new cLabel { Name = "CommandTemplate_lab", Text = "Template", Parent = flowLayoutPanel4, };
                _Controls[CommandTemplate_lab.Name] = CommandTemplate_lab;
                // Shows the selected command's template after replacement, or "..." before a
                // command is chosen.
                var CmdTemplate_lab = new cLabel { Text = "...", Parent = flowLayoutPanel4, };
                // Three columns, so each parameter fills one row: name label, range label, value
                // box. The three header labels form the first row. Apply_btn is removed and
                // re-added last on every rebuild, so it stays after the parameter rows.
                var CommandTemplate_tlp = new cTableLayoutPanel { ColumnCount = 3, Parent = flowLayoutPanel5, };
                var cmdParameter_lab = new cLabel { Name = "cmdParameter_lab", Text = "Parameter", Parent = CommandTemplate_tlp, }; _Controls[cmdParameter_lab.Name] = cmdParameter_lab;
                var cmdRange_lab = new cLabel { Name = "cmdRange_lab", Text = "Range", Parent = CommandTemplate_tlp, }; _Controls[cmdRange_lab.Name] = cmdRange_lab;
                var cmdValue_lab = new cLabel { Name = "cmdValue_lab", Text = "Value", Parent = CommandTemplate_tlp, }; _Controls[cmdValue_lab.Name] = cmdValue_lab;
                var Apply_btn = new cButton { Name = "Apply_btn ", Text = "Apply", Parent = CommandTemplate_tlp, }; _Controls[Apply_btn.Name] = Apply_btn;

                cGroupBox Response_gp = new cGroupBox { Name = "Response_gp", Text = "Response", Parent = flowLayoutPanel2, };
                _Controls[Response_gp.Name] = Response_gp;
                cFlowLayoutPanel flowLayoutPanel6 = new cFlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    FlowDirection = FlowDirection.TopDown,
                    Parent = Response_gp,
                };
                cFlowLayoutPanel flowLayoutPanel7 = new cFlowLayoutPanel()
                {
                    Parent = flowLayoutPanel6,
                };
                cLabel ResponseTemplate_lab = new cLabel { Name = "ResponseTemplate_lab", Text = "Template", Parent = flowLayoutPanel7, };
                _Controls[ResponseTemplate_lab.Name] = ResponseTemplate_lab;
                // Shows the validated reply's template after replacement. It is reset to "..."
                // whenever another reference command is selected.
                var ResTemplate_lab = new cLabel { Text = "...", Parent = flowLayoutPanel7, };
                // The same three-column layout as the command table. Rows are added only from a
                // reply that passes CheckResponse after Apply, and their value boxes are
                // read-only.
                var ResponseTemplate_tlp = new cTableLayoutPanel { ColumnCount = 3, Parent = flowLayoutPanel6, };
                var resParameter_lab = new cLabel { Name = "resParameter_lab", Text = "Parameter", Parent = ResponseTemplate_tlp, }; _Controls[resParameter_lab.Name] = resParameter_lab;
                var resRange_lab = new cLabel { Name = "resRange_lab", Text = "Range", Parent = ResponseTemplate_tlp, }; _Controls[resRange_lab.Name] = resRange_lab;
                var resValue_lab = new cLabel { Name = "resValue_lab", Text = "Value", Parent = ResponseTemplate_tlp, }; _Controls[resValue_lab.Name] = resValue_lab;

                #region === >> Port Configuration << ===

				// The tab text picks the transport. It is read as a prefix, then "::", then
				// colon-separated fields, and both branches index the part after "::"; a tab text
				// without "::" makes that index throw IndexOutOfRangeException. If the text
				// contains neither COM nor Ethernet, the configuration, log and reference groups
				// get no parent and stay off the form.
				if (TabText.Contains("COM"))
				{
					// The group title is the first colon-separated field after "::". For "X::A:B"
					// it is "A", the same value every serial request sends as /COM.
					cGroupBox Target_gp	= new cGroupBox { Text = this.TabText.Split(new[] { "::" }, StringSplitOptions.None)[1].Split(':')[0] , Parent = flowLayoutPanel1 };
					tableLayoutPanel7.Parent = Target_gp;
                    // Serial offers two protocols. Index 0 is sent as DCON and index 1 as MBRTU,
                    // so reordering these items changes what is sent; Apply also matches these
                    // texts against the reference protocol names.
                    Protocol_cmb.Items.AddRange(new cComboBoxItem[] { new cComboBoxItem("ASC Code"), new cComboBoxItem("Modbus RTU") });
				    Protocol_cmb.SelectedIndex = 0;
					cLabel BaudRate_lab = new cLabel { Name = "BaudRate_lab", Text = "Baud Rate:", Parent = flowLayoutPanel8 }; _Controls[BaudRate_lab.Name] = BaudRate_lab;
					cComboBox BaudRate_cmb = new cComboBox { Width = 75, Parent = flowLayoutPanel8 };
                    BaudRate_cmb.Items.AddRange(new cComboBoxItem[] { new cComboBoxItem("921600"), new cComboBoxItem("576000"), new cComboBoxItem("460800"), new cComboBoxItem("230400"), new cComboBoxItem("115200"), new cComboBoxItem("76800"), new cComboBoxItem("57600"), new cComboBoxItem("38400"), new cComboBoxItem("28800"), new cComboBoxItem("19200"), new cComboBoxItem("9600"), new cComboBoxItem("4800"), new cComboBoxItem("2400"), new cComboBoxItem("1200") });
					// Index 4 selects 115200 in the list above. Every serial send casts
					// SelectedItem to read /Bau, so an item must be selected when a send happens.
					BaudRate_cmb.SelectedIndex = 4;
					cLabel Parity_lab = new cLabel { Name = "Parity_lab", Text = "Parity:", Parent = flowLayoutPanel8 }; _Controls[Parity_lab.Name] = Parity_lab;
					cComboBox Parity_cmb = new cComboBox { Width = 150, Parent = flowLayoutPanel8 };
					// Maps an index to a /Par code: 0 is N81, 1 is N82, 2 is E81 and 3 is O81. Any
					// other index falls back to N81.
					Parity_cmb.Items.AddRange(new cComboBoxItem[] { new cComboBoxItem("None, 8 Data Bit, 1 Stop Bit"), new cComboBoxItem("None, 8 Data Bit, 2 Stop Bit"), new cComboBoxItem("Even, 8 Data Bit, 1 Stop Bit"), new cComboBoxItem("Odd, 8 Data Bit, 1 Stop Bit") });
					Parity_cmb.SelectedIndex = 0;
					cGroupBox End_Char_gp = new cGroupBox { Name = "End_Char_gp", Text = "End Character", Parent = tableLayoutPanel7 }; _Controls[End_Char_gp.Name] = End_Char_gp;
					cFlowLayoutPanel flowLayoutPanel9 = new cFlowLayoutPanel { Dock = DockStyle.Fill, Parent = End_Char_gp };
					// The five end-character boxes act as one radio group through the handlers
					// below. Exactly one is checked at a time, starting with CR, which matches the
					// ASC Code default of the protocol box.
					cCheckBox IsNone = new cCheckBox { Text = "None", Parent = flowLayoutPanel9, Checked = false, };
					cCheckBox IsCR = new cCheckBox { Text = "CR (0x0D)", Parent = flowLayoutPanel9, Checked = true, };
					cCheckBox IsLF = new cCheckBox { Text = "LF (0x0A)", Parent = flowLayoutPanel9, Checked = false, };
					cCheckBox IsCRLF = new cCheckBox { Text = "CRLF (0x0D+0x0A)", Parent = flowLayoutPanel9, Checked = false, };
					cCheckBox IsLFCR = new cCheckBox { Text = "LFCR (0x0A+0x0D)", Parent = flowLayoutPanel9, Checked = false, };
					cGroupBox Other_gp = new cGroupBox { Name = "Other_gp", Text = "Other", Parent = tableLayoutPanel7 }; _Controls[Other_gp.Name] = Other_gp;
					cFlowLayoutPanel flowLayoutPanel10 = new cFlowLayoutPanel { Dock = DockStyle.Fill, Parent = Other_gp };
					// CRC starts unchecked and disabled. Only switching the protocol to Modbus RTU
					// checks and enables it, and switching back to ASC Code clears and disables it
					// again.
					cCheckBox IsCRC = new cCheckBox { Text = "CRC", Parent = flowLayoutPanel10, Checked = false, Enabled = false };

					// Attached after the serial boxes, so the command row, response row and log
					// follow them in the table.
					flowLayoutPanel11.Parent	= tableLayoutPanel7;
					flowLayoutPanel14.Parent	= tableLayoutPanel7;
					Log_lv.Parent				= tableLayoutPanel7;

					// Each protocol switch resets the framing. ASC Code gets CR and no CRC; Modbus
					// RTU gets no end character and CRC. Setting Checked here runs the check-box
					// handlers, so the order of these assignments decides the final state.
					Protocol_cmb.SelectedIndexChanged += (sc, ec) =>
					{
						cComboBox cb = sc as cComboBox;

						// Trace from Modbus RTU. Clearing IsNone runs its handler, which re-checks
						// IsNone. Checking IsCR then runs IsCR's handler, which clears IsNone and
						// the other three, leaving only CR. Assigning a value a box already holds
						// raises no event.
						if (cb.SelectedIndex == 0)
						{
							IsNone.Checked      = false;
							IsNone.Enabled      = true;
							IsCR.Checked        = true;
							IsCR.Enabled        = true;
							IsLF.Checked        = false;
							IsLF.Enabled        = true;
							IsCRLF.Checked      = false;
							IsCRLF.Enabled      = true;
							IsLFCR.Checked      = false;
							IsLFCR.Enabled      = true;
							IsCRC.Checked       = false;
							IsCRC.Enabled       = false;
						}
						// Checking IsNone first makes its handler clear CR, LF, CRLF and LFCR, so
						// the later false assignments change nothing. Disabling those boxes keeps
						// the user from choosing an end character while Modbus RTU is selected.
						if (cb.SelectedIndex == 1)
						{
							IsNone.Checked      = true;
							IsNone.Enabled      = false;
							IsCR.Checked        = false;
							IsCR.Enabled        = false;
							IsLF.Checked        = false;
							IsLF.Enabled        = false;
							IsCRLF.Checked      = false;
							IsCRLF.Enabled      = false;
							IsLFCR.Checked      = false;
							IsLFCR.Enabled      = false;
							IsCRC.Checked       = true;
							IsCRC.Enabled       = true;
						}
					};
					// All five handlers follow one pattern. Return if the guard is set; otherwise
					// set it. Then clear the other four if this box became checked, or re-check
					// this box if the user tried to clear it. Finally release the guard. Example:
					// clicking LF while CR is checked runs LF's handler, which clears CR; CR's
					// handler sees the guard and returns.
					IsNone.CheckedChanged += (sc, ec) =>
					{
					    if (cCheckBox_Selecting) return;
					    cCheckBox_Selecting = true;
                        if (((cCheckBox)sc).Checked)
						{
							IsCR.Checked = false;
							IsLF.Checked = false;
							IsCRLF.Checked = false;
							IsLFCR.Checked = false;
						}
						else
						{
							// Unchecking the only checked box is undone, so one end character
							// always stays chosen.
							IsNone.Checked = true;
						}
					    cCheckBox_Selecting = false;
					};
					// The same pattern as IsNone, for CR. Its checked state adds "{CR}" to the
					// logged command and sends /ECh:CR.
					IsCR.CheckedChanged += (sc, ec) =>
					{
					    if (cCheckBox_Selecting) return;
                        cCheckBox_Selecting = true;
                        if (((cCheckBox)sc).Checked)
						{
							IsNone.Checked = false;
							IsLF.Checked = false;
							IsCRLF.Checked = false;
							IsLFCR.Checked = false;
						}
						else
						{
							IsCR.Checked = true;
						}
					    cCheckBox_Selecting = false;
                    };
					// The same pattern for LF, which sends /ECh:LF.
					IsLF.CheckedChanged += (sc, ec) =>
					{
					    if (cCheckBox_Selecting) return;
                        cCheckBox_Selecting = true;
                        if (((cCheckBox)sc).Checked)
						{
							IsNone.Checked = false;
							IsCR.Checked = false;
							IsCRLF.Checked = false;
							IsLFCR.Checked = false;
						}
						else
						{
							IsLF.Checked = true;
						}
					    cCheckBox_Selecting = false;
                    };
					// The same pattern for CRLF, which sends /ECh:CRLF.
					IsCRLF.CheckedChanged += (sc, ec) =>
					{
					    if (cCheckBox_Selecting) return;
                        cCheckBox_Selecting = true;
                        if (((cCheckBox)sc).Checked)
						{
							IsNone.Checked = false;
							IsCR.Checked = false;
							IsLF.Checked = false;
							IsLFCR.Checked = false;
						}
						else
						{
							IsCRLF.Checked = true;
						}
					    cCheckBox_Selecting = false;
                    };
					// The same pattern for LFCR, which sends /ECh:LFCR.
					IsLFCR.CheckedChanged += (sc, ec) =>
					{
					    if (cCheckBox_Selecting) return;
                        cCheckBox_Selecting = true;
                        if (((cCheckBox)sc).Checked)
						{
							IsNone.Checked = false;
							IsCR.Checked = false;
							IsLF.Checked = false;
							IsCRLF.Checked = false;
						}
						else
						{
							IsLFCR.Checked = true;
						}
					    cCheckBox_Selecting = false;
                    };
					// Pressing Enter in the command box sends the same request as the Send button.
					// On this path the reply goes only into the log, and the Response box keeps
					// its earlier text.
					Command_txt.KeyDown += (sk, ek) =>
					{
						if (ek.KeyCode == Keys.Return)
						{
							#region === >> Send_Button_Click

							// Repeats the transport check made when the handler was attached. It
							// holds unless TabText is changed after the form is shown.
							if (TabText.Contains("COM"))
							{
								// Request fields are separated by single spaces, so the command
								// text is normalised to carry none. Runs of whitespace become one
								// comma, then runs of commas collapse to one. Example: " 01
								// 03,,0A" becomes ",01,03,0A"; a leading space turns into a
								// leading comma. The line ends with "\n". The baud cast needs a
								// selected item, which index 4 at start provides.
								// The log shows the command as sent, whatever the box holds when the reply comes.
								string SentCommand = Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + (IsCR.Checked ? "{CR}" : IsLF.Checked ? "{LF}" : IsCRLF.Checked ? "{CRLF}" : IsLFCR.Checked ? "{LFCR}" : "");
								// The request is one line of space-separated /Key:value fields, in
								// the order COM, Pro, Par, Bau, ECh, CRC, Cmd. Each value is read
								// from the controls at the moment of sending, so changes made
								// while a reply is pending affect only later sends. /ECh is
								// checked from None downwards and /CRC is sent as true or false.
								ModuleClient.SendData(
									"SendCOM /COM:" + this.TabText.Split(new[] { "::" }, StringSplitOptions.None)[1].Split(':')[0] + 
									" /Pro:" +
									(Protocol_cmb.SelectedIndex == 0 ? "DCON" : Protocol_cmb.SelectedIndex == 1 ? "MBRTU" : "DCON") +
									" /Par:" +
									(Parity_cmb.SelectedIndex == 0 ? "N81" : Parity_cmb.SelectedIndex == 1 ? "N82" : Parity_cmb.SelectedIndex == 2 ? "E81" : Parity_cmb.SelectedIndex == 3 ? "O81" : "N81") +
									" /Bau:" +
									((cComboBoxItem)BaudRate_cmb.SelectedItem).Text +
									" /ECh:" +
									(IsNone.Checked ? "None" : IsCR.Checked ? "CR" : IsLF.Checked ? "LF" : IsCRLF.Checked ? "CRLF" : IsLFCR.Checked ? "LFCR" : "None") +
									" /CRC:" +
									(IsCRC.Checked ? "true" : "false") +
									" /Cmd:" +
									Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + "\n"
									, _response => {

										// The reply is split on single spaces, and each token is
										// matched by the key it contains. A value is the text
										// between the first and second colon, so "/Rec:12:34"
										// yields "12", and backticks in it become spaces. A key
										// that never appears stays empty, and a repeated key keeps
										// its last value.
										string[] paras	= _response.Split(' ');
										string ret		= "";
										string msg		= "";
										string rec		= "";

										// _reply_msg
										foreach( string str in paras )
										{
											if( str.Contains("/Ret:") )
												ret = str.Split(':')[1];
											else if( str.Contains("/Msg:") )
												msg = str.Split(':')[1].Replace("`", " ");
											else if( str.Contains("/Rec:") )
												rec = str.Split(':')[1].Replace("`", " ");
										}

										// A log row holds the time to the millisecond and the
										// command as sent, with its end-character tag. Next comes
										// the received data when /Ret is exactly "OK", otherwise
										// the message. Last is the /Ret text itself, which is
										// empty when the reply had none.
										ListViewItem lvi = new ListViewItem();

										lvi.Text	= DateTime.Now.ToString("HH:mm:ss.fff");
										lvi.SubItems.Add(SentCommand);
										if( ret == "OK" )
										{
											lvi.SubItems.Add(rec);
										}
										else
										{
											lvi.SubItems.Add(msg);
										}
										lvi.SubItems.Add(ret);

										// The reply may be handled off the UI thread, so the
										// insert and the resizes are passed to Invoke. Invoke runs
										// them on the UI thread and waits until they finish.
										if( Log_lv.InvokeRequired )
										{
											Log_lv.Invoke(new Action(() => { Log_lv.Items.Insert(0, lvi); Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); }));
										}
										else
										{
											Log_lv.Items.Insert(0, lvi);
											Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
											Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
											Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
											Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
										}

									});
							}

							#endregion
						}
					};

					// The button sends the same serial request and builds the same log row as the
					// Enter key. It also copies the received data or the message into the Response
					// box.
					Send_btn.Click += (sb, eb) =>
					{
						#region === >> Send_Button_Click

						if (TabText.Contains("COM"))
						{
							// The log shows the command as sent, whatever the box holds when the reply comes.
							string SentCommand = Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + (IsCR.Checked ? "{CR}" : IsLF.Checked ? "{LF}" : IsCRLF.Checked ? "{CRLF}" : IsLFCR.Checked ? "{LFCR}" : "");
							// Built exactly as on the Enter-key path, so the two must be changed
							// together to keep the request format the same.
							ModuleClient.SendData(
								"SendCOM /COM:" + this.TabText.Split(new[] { "::" }, StringSplitOptions.None)[1].Split(':')[0] +
								" /Pro:" +
								(Protocol_cmb.SelectedIndex == 0 ? "DCON" : Protocol_cmb.SelectedIndex == 1 ? "MBRTU" : "DCON") +
								" /Par:" +
								(Parity_cmb.SelectedIndex == 0 ? "N81" : Parity_cmb.SelectedIndex == 1 ? "N82" : Parity_cmb.SelectedIndex == 2 ? "E81" : Parity_cmb.SelectedIndex == 3 ? "O81" : "N81") +
								" /Bau:" +
								((cComboBoxItem)BaudRate_cmb.SelectedItem).Text +
								" /ECh:" +
								(IsNone.Checked ? "None" : IsCR.Checked ? "CR" : IsLF.Checked ? "LF" : IsCRLF.Checked ? "CRLF" : IsLFCR.Checked ? "LFCR" : "None") +
								" /CRC:" +
								(IsCRC.Checked? "true" : "false" ) +
								" /Cmd:" +
								Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + "\n"
								, _response => {

									string[] paras	= _response.Split(' ');
									string ret		= "";
									string Msg		= "";
									string Rec		= "";

									// _reply_msg
									foreach( string str in paras )
									{
										if( str.Contains("/Ret:") )
											ret = str.Split(':')[1];
										else if( str.Contains("/Msg:") )
											Msg = str.Split(':')[1].Replace("`", " ");
										else if( str.Contains("/Rec:") )
											Rec = str.Split(':')[1].Replace("`", " ");
									}

									ListViewItem lvi = new ListViewItem();

									lvi.Text = DateTime.Now.ToString("HH:mm:ss.fff");
									lvi.SubItems.Add(SentCommand);
									if( ret == "OK" )
									{
										lvi.SubItems.Add(Rec);

										// The Response box shows the received data on OK. Each
										// control checks InvokeRequired on its own, so the box and
										// the log may be updated through separate Invoke calls.
										if( Response_txt.InvokeRequired )
										{
											Response_txt.Invoke(new Action(() => { Response_txt.Text = Rec; }));
										}
										else
										{
											Response_txt.Text = Rec;
										}
									}
									else
									{
										lvi.SubItems.Add(Msg);

										if( Response_txt.InvokeRequired )
										{
											Response_txt.Invoke(new Action(() => { Response_txt.Text = Msg; }));
										}
										else
										{
											Response_txt.Text = Msg;
										}
									}
									lvi.SubItems.Add(ret);

									if( Log_lv.InvokeRequired )
									{
										Log_lv.Invoke(new Action(() => { Log_lv.Items.Insert(0, lvi); Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); }));
									}
									else
									{
										Log_lv.Items.Insert(0, lvi);
										Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
										Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
										Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
										Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
									}

								});
						}

						#endregion
					};

					// The reference area is attached under the configuration group only inside a
					// transport branch.
					Refer_gp.Parent	= flowLayoutPanel1;

					#region === >> (event) Apply_btn - click

					// Apply needs a selected reference command. It checks that the reference
					// protocol is one this connection offers, writes the command built from _paras
					// into the command box and sets the send protocol to match. It then sends, and
					// checks the reply against the command's definition to fill the response
					// table.
					Apply_btn.Click += (sc,ec) =>
					{
						// Assigned again inside the reply callback, which captures this variable,
						// so each reply overwrites it.
						JSON_Interpreter.Command.ValidationResult _return	= new JSON_Interpreter.Command.ValidationResult();
						string protocol_type = "";

						// Without a selected command there is nothing to build, and _paras may
						// hold no values.
						if( Commands_lv.SelectedItems.Count <= 0 ) return;


						// The reference protocol name is compared with the send protocol list by
						// exact text. On serial "Modbus TCP" never matches, so it gets the
						// not-supported message instead of a send.
						protocol_type               = ((cComboBoxItem)rProtocol_cmb.SelectedItem).Text;
                        if (!Protocol_cmb.Items.Cast<cComboBoxItem>().Any(item => item.Text.Equals(protocol_type)))
                        {
                            // The message is placed at the lower left corner of the parent form,
                            // so this path needs ParentForm to be set.
                            MessageForm.Write(LanguageManager.DefaultMessages["_Not_Support_"].GetString(),
                                new Point(this.ParentForm.Location.X, this.ParentForm.Location.Y + this.ParentForm.Height));
                        }
                        else
                        {
                            // BuildCommand and CheckResponse take "DCON" for ASC Code; the Modbus
                            // names are passed through as shown.
                            if (protocol_type == "ASC Code") protocol_type = "DCON";
                            if (TabText.Contains("COM"))
                            {
                                // The Tag set by the protocol handler tells the command family. A
                                // DCON object is built and sent as ASC Code; otherwise the Tag is
                                // tried as Modbus and sent as Modbus RTU.
                                object cmd = Commands_lv.SelectedItems[0].Tag;

                                var dcmd = cmd as JSON_Interpreter.DCON;
                                if (dcmd != null)
                                {
                                    // The template is filled from the parameter boxes' current
                                    // text. The command box is written first because the request
                                    // and the log both read the command back from it.
                                    Command_txt.Text         = _json.Info.Command.BuildCommand(protocol_type, dcmd.Name, _paras);
                                    // When this changes the index, the protocol handler resets the
                                    // end character to CR and turns CRC off before the request
                                    // reads those boxes.
                                    Protocol_cmb.SelectedIndex = 0;
                                    // The log shows the command as sent, whatever the box holds when the reply comes.
                                    string SentCommand = Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + (IsCR.Checked ? "{CR}" : IsLF.Checked ? "{LF}" : IsCRLF.Checked ? "{CRLF}" : IsLFCR.Checked ? "{LFCR}" : "");
                                    ModuleClient.SendData(
                                        "SendCOM /COM:" + this.TabText.Split(new[] { "::" }, StringSplitOptions.None)[1].Split(':')[0] +
                                        " /Pro:" +
                                        (Protocol_cmb.SelectedIndex == 0 ? "DCON" : Protocol_cmb.SelectedIndex == 1 ? "MBRTU" : "DCON") +
                                        " /Par:" +
                                        (Parity_cmb.SelectedIndex == 0 ? "N81" : Parity_cmb.SelectedIndex == 1 ? "N82" : Parity_cmb.SelectedIndex == 2 ? "E81" : Parity_cmb.SelectedIndex == 3 ? "O81" : "N81") +
                                        " /Bau:" + ((cComboBoxItem)BaudRate_cmb.SelectedItem).Text +
                                        " /ECh:" +
                                        (IsNone.Checked ? "None" : IsCR.Checked ? "CR" : IsLF.Checked ? "LF" : IsCRLF.Checked ? "CRLF" : IsLFCR.Checked ? "LFCR" : "None") +
                                        " /CRC:" +
                                        (IsCRC.Checked ? "true" : "false") +
                                        " /Cmd:" +
                                        Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + "\n"
                                        , _response => {

                                            string[] paras = _response.Split(' ');
                                            string ret = "";
                                            string Msg = "";
                                            string Rec = "";

                                            // _reply_msg
                                            foreach (string str in paras)
                                            {
                                                if (str.Contains("/Ret:"))
                                                    ret = str.Split(':')[1];
                                                else if (str.Contains("/Msg:"))
                                                    Msg = str.Split(':')[1].Replace("`", " ");
                                                else if (str.Contains("/Rec:"))
                                                {
                                                    Rec = str.Split(':')[1].Replace("`", " ");

                                                    // The received data is checked only when a /Rec
                                                    // field exists, whatever /Ret says. An invalid
                                                    // result leaves the response template and table
                                                    // showing what they held before.
                                                    _return = _json.Info.Command.CheckResponse(protocol_type, dcmd.Name, str.Split(':')[1].Replace("`", " "));
                                                    if (_return.IsValid)
                                                    {
                                                        if (ResTemplate_lab.InvokeRequired)
                                                        {
                                                            // The label shows the response template with the
                                                            // command's replacements applied.
                                                            ResTemplate_lab.Invoke(new Action(() => { ResTemplate_lab.Text = dcmd.ReplaceTemplate(_return.ResponseTemplate); }));
                                                        }
                                                        else
                                                        {
                                                            ResTemplate_lab.Text = dcmd.ReplaceTemplate(_return.ResponseTemplate);
                                                        }

                                                        if (ResponseTemplate_tlp.InvokeRequired)
                                                        {
                                                            ResponseTemplate_tlp.Invoke(new Action(() =>
                                                                                                        {
                                                                                                            // Layout of the response table is suspended while
                                                                                                            // its rows are removed and re-added.
                                                                                                            ResponseTemplate_tlp.SuspendLayout();
                                                                                                            // The rows of the last command or reply are released, the headers kept.
                                                                                                            ResponseTemplate_tlp.Controls.Cast<Control>().Except(new Control[] { resParameter_lab, resRange_lab, resValue_lab }).ToList().ForEach(old => old.Dispose());
                                                                                                            ResponseTemplate_tlp.Controls.Clear();
                                                                                                            ResponseTemplate_tlp.Controls.Add(resParameter_lab);
                                                                                                            ResponseTemplate_tlp.Controls.Add(resRange_lab);
                                                                                                            ResponseTemplate_tlp.Controls.Add(resValue_lab);
                                                                                                        }));
                                                        }
                                                        else
                                                        {
                                                            ResponseTemplate_tlp.SuspendLayout();
                                                            // The rows of the last command or reply are released, the headers kept.
                                                            ResponseTemplate_tlp.Controls.Cast<Control>().Except(new Control[] { resParameter_lab, resRange_lab, resValue_lab }).ToList().ForEach(old => old.Dispose());
                                                            ResponseTemplate_tlp.Controls.Clear();
                                                            ResponseTemplate_tlp.Controls.Add(resParameter_lab);
                                                            ResponseTemplate_tlp.Controls.Add(resRange_lab);
                                                            ResponseTemplate_tlp.Controls.Add(resValue_lab);
                                                        }
                                                        // Rows follow the command's parameter order, not the
                                                        // order of the result keys. A parameter with no
                                                        // matching key gets no row, and break stops after
                                                        // the first match. Example: parameters addr, value
                                                        // with result keys value, addr give the rows addr
                                                        // then value.
                                                        foreach (var para in dcmd.Parameters)
                                                        {
                                                            foreach (string respara in _return.Result.Keys)
                                                            {
                                                                if (!respara.Equals( para.Name ))
                                                                    continue;

                                                                if (ResponseTemplate_tlp.InvokeRequired)
                                                                {
                                                                    ResponseTemplate_tlp.Invoke(new Action(() => {
                                                                                                                    // Each row is a "{name}" label, the range text and a
                                                                                                                    // read-only box, filling the three columns.
                                                                                                                    cLabel paraLab = new cLabel { Text = "{" + para.Name + "}", Parent = ResponseTemplate_tlp };
                                                                                                                    cLabel rangeLab = new cLabel { Text = para.Range, Parent = ResponseTemplate_tlp };
                                                                                                                    // A hex parameter's value is parsed as a decimal
                                                                                                                    // integer and shown in uppercase hex, so a result of
                                                                                                                    // 255 shows as FF. A value that is not an integer
                                                                                                                    // makes int.Parse throw. Other types show the
                                                                                                                    // value's ToString.
                                                                                                                    cTextBox retTxt = new cTextBox {
                                                                                                                                                       Text = para.Type == "hex" ? int.Parse(_return.Result[respara].ToString()).ToString("X") : _return.Result[respara].ToString(),
                                                                                                                                                       ReadOnly = true,
                                                                                                                                                       Parent = ResponseTemplate_tlp
                                                                                                                                                   };
                                                                                                                    ResponseTemplate_tlp.ResumeLayout();
                                                                                                                }));
                                                                }
                                                                else
                                                                {
                                                                    cLabel paraLab = new cLabel { Text = "{" + para.Name + "}", Parent = ResponseTemplate_tlp };
                                                                    cLabel rangeLab = new cLabel { Text = para.Range, Parent = ResponseTemplate_tlp };
                                                                    cTextBox retTxt = new cTextBox
                                                                    {
                                                                        Text = para.Type == "hex" ? int.Parse(_return.Result[respara].ToString()).ToString("X") : _return.Result[respara].ToString(),
                                                                        ReadOnly = true,
                                                                        Parent = ResponseTemplate_tlp
                                                                    };
                                                                    ResponseTemplate_tlp.ResumeLayout();
                                                                }
                                                                break;
                                                            }
                                                        }
                                                        // Layout resumes also when no row was added.
                                                        if (ResponseTemplate_tlp.InvokeRequired)
                                                        {
                                                            ResponseTemplate_tlp.Invoke(new Action(() => ResponseTemplate_tlp.ResumeLayout()));
                                                        }
                                                        else
                                                        {
                                                            ResponseTemplate_tlp.ResumeLayout();
                                                        }
                                                    }
                                                }
                                            }

                                            // The log row is built after the parsing loop, so a
                                            // reply that fails validation or has no /Rec is still
                                            // logged.
                                            ListViewItem lvi = new ListViewItem();

                                            lvi.Text = DateTime.Now.ToString("HH:mm:ss.fff");
                                            lvi.SubItems.Add(SentCommand);
                                            if (ret == "OK")
                                            {
                                                // The row shows the received data as it arrived, not
                                                // the parsed values shown in the table.
                                                lvi.SubItems.Add(Rec);
                                                if (Response_txt.InvokeRequired)
                                                {
                                                    Response_txt.Invoke(new Action(() => { Response_txt.Text = Rec; }));
                                                }
                                                else
                                                {
                                                    Response_txt.Text = Rec;
                                                }
                                            }
                                            else
                                            {
                                                lvi.SubItems.Add(Msg);
                                                if (Response_txt.InvokeRequired)
                                                {
                                                    Response_txt.Invoke(new Action(() => { Response_txt.Text = Msg; }));
                                                }
                                                else
                                                {
                                                    Response_txt.Text = Msg;
                                                }
                                            }
                                            lvi.SubItems.Add(ret);

                                            if (Log_lv.InvokeRequired)
                                            {
                                                Log_lv.Invoke(new Action(() => { Log_lv.Items.Insert(0, lvi); Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); }));
                                            }
                                            else
                                            {
                                                Log_lv.Items.Insert(0, lvi);
                                                Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                            }

                                        });
                                }
                                else
                                {
                                    // Not a DCON object, so the same Tag is tried as Modbus. A Tag
                                    // of neither type ends Apply without sending.
                                    cmd = Commands_lv.SelectedItems[0].Tag;

                                    var mcmd = cmd as JSON_Interpreter.Modbus;
                                    if ( mcmd != null)
                                    {
                                        Command_txt.Text         = _json.Info.Command.BuildCommand(protocol_type, mcmd.Name, _paras);
                                        // Index 1 is Modbus RTU. When this changes the index, the
                                        // protocol handler selects no end character and turns CRC
                                        // on before the request reads those boxes.
                                        Protocol_cmb.SelectedIndex = 1;
                                        // The log shows the command as sent, whatever the box holds when the reply comes.
                                        string SentCommand = Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + (IsCR.Checked ? "{CR}" : IsLF.Checked ? "{LF}" : IsCRLF.Checked ? "{CRLF}" : IsLFCR.Checked ? "{LFCR}" : "");
                                        // The same serial request as for DCON, now carrying
                                        // /Pro:MBRTU and the framing set by the switch above.
                                        ModuleClient.SendData(
                                            "SendCOM /COM:" + this.TabText.Split(new[] { "::" }, StringSplitOptions.None)[1].Split(':')[0] +
                                            " /Pro:" +
                                            (Protocol_cmb.SelectedIndex == 0 ? "DCON" : Protocol_cmb.SelectedIndex == 1 ? "MBRTU" : "DCON") +
                                            " /Par:" +
                                            (Parity_cmb.SelectedIndex == 0 ? "N81" : Parity_cmb.SelectedIndex == 1 ? "N82" : Parity_cmb.SelectedIndex == 2 ? "E81" : Parity_cmb.SelectedIndex == 3 ? "O81" : "N81") +
                                            " /Bau:" + ((cComboBoxItem)BaudRate_cmb.SelectedItem).Text +
                                            " /ECh:" +
                                            (IsNone.Checked ? "None" : IsCR.Checked ? "CR" : IsLF.Checked ? "LF" : IsCRLF.Checked ? "CRLF" : IsLFCR.Checked ? "LFCR" : "None") +
                                            " /CRC:" +
                                            (IsCRC.Checked ? "true" : "false") +
                                            " /Cmd:" +
                                            Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + "\n"
                                            , _response => {

                                                string[] paras = _response.Split(' ');
                                                string ret = "";
                                                string Msg = "";
                                                string Rec = "";

                                                // _reply_msg
                                                foreach (string str in paras)
                                                {
                                                    if (str.Contains("/Ret:"))
                                                        ret = str.Split(':')[1];
                                                    else if (str.Contains("/Msg:"))
                                                        Msg = str.Split(':')[1].Replace("`", " ");
                                                    else if (str.Contains("/Rec:"))
                                                    {
                                                        Rec = str.Split(':')[1].Replace("`", " ");

                                                        // Checked under the reference protocol name, here
                                                        // Modbus RTU, with the Modbus command's name.
                                                        _return = _json.Info.Command.CheckResponse(protocol_type, mcmd.Name, str.Split(':')[1].Replace("`", " "));
                                                        if (_return.IsValid)
                                                        {
                                                            if (ResTemplate_lab.InvokeRequired)
                                                            {
                                                                ResTemplate_lab.Invoke(new Action(() => { ResTemplate_lab.Text = mcmd.ReplaceTemplate(_return.ResponseTemplate); }));
                                                            }
                                                            else
                                                            {
                                                                ResTemplate_lab.Text = mcmd.ReplaceTemplate(_return.ResponseTemplate);
                                                            }

                                                            if (ResponseTemplate_tlp.InvokeRequired)
                                                            {
                                                                ResponseTemplate_tlp.Invoke(new Action(() =>
                                                                                                       {
                                                                                                           ResponseTemplate_tlp.SuspendLayout();
                                                                                                           // The rows of the last command or reply are released, the headers kept.
                                                                                                           ResponseTemplate_tlp.Controls.Cast<Control>().Except(new Control[] { resParameter_lab, resRange_lab, resValue_lab }).ToList().ForEach(old => old.Dispose());
                                                                                                           ResponseTemplate_tlp.Controls.Clear();
                                                                                                           ResponseTemplate_tlp.Controls.Add(resParameter_lab);
                                                                                                           ResponseTemplate_tlp.Controls.Add(resRange_lab);
                                                                                                           ResponseTemplate_tlp.Controls.Add(resValue_lab);
                                                                                                       }));
                                                            }
                                                            else
                                                            {
                                                                ResponseTemplate_tlp.SuspendLayout();
                                                                // The rows of the last command or reply are released, the headers kept.
                                                                ResponseTemplate_tlp.Controls.Cast<Control>().Except(new Control[] { resParameter_lab, resRange_lab, resValue_lab }).ToList().ForEach(old => old.Dispose());
                                                                ResponseTemplate_tlp.Controls.Clear();
                                                                ResponseTemplate_tlp.Controls.Add(resParameter_lab);
                                                                ResponseTemplate_tlp.Controls.Add(resRange_lab);
                                                                ResponseTemplate_tlp.Controls.Add(resValue_lab);
                                                            }
                                                            // Rows are matched the same way as for DCON:
                                                            // parameter order, exact name match, one row each.
                                                            foreach (var para in mcmd.Parameters)
                                                            {
                                                                foreach (string respara in _return.Result.Keys)
                                                                {
                                                                    if (!respara.Equals( para.Name ))
                                                                        continue;

                                                                    if (ResponseTemplate_tlp.InvokeRequired)
                                                                    {
                                                                        ResponseTemplate_tlp.Invoke(new Action(() => {
                                                                                                                       cLabel paraLab = new cLabel { Text = "{" + para.Name + "}", Parent = ResponseTemplate_tlp };
                                                                                                                       cLabel rangeLab = new cLabel { Text = para.Range, Parent = ResponseTemplate_tlp };
                                                                                                                       cTextBox retTxt = new cTextBox {
                                                                                                                                                          Text = para.Type == "hex" ? int.Parse(_return.Result[respara].ToString()).ToString("X") : _return.Result[respara].ToString(),
                                                                                                                                                          ReadOnly = true,
                                                                                                                                                          Parent = ResponseTemplate_tlp
                                                                                                                                                      };
                                                                                                                       ResponseTemplate_tlp.ResumeLayout();
                                                                                                                   }));
                                                                    }
                                                                    else
                                                                    {
                                                                        cLabel paraLab = new cLabel { Text = "{" + para.Name + "}", Parent = ResponseTemplate_tlp };
                                                                        cLabel rangeLab = new cLabel { Text = para.Range, Parent = ResponseTemplate_tlp };
                                                                        cTextBox retTxt = new cTextBox
                                                                        {
                                                                            Text = para.Type == "hex" ? int.Parse(_return.Result[respara].ToString()).ToString("X") : _return.Result[respara].ToString(),
                                                                            ReadOnly = true,
                                                                            Parent = ResponseTemplate_tlp
                                                                        };
                                                                        ResponseTemplate_tlp.ResumeLayout();
                                                                    }
                                                                    break;
                                                                }
                                                            }
                                                            // Layout resumes also when no row was added.
                                                            if (ResponseTemplate_tlp.InvokeRequired)
                                                            {
                                                                ResponseTemplate_tlp.Invoke(new Action(() => ResponseTemplate_tlp.ResumeLayout()));
                                                            }
                                                            else
                                                            {
                                                                ResponseTemplate_tlp.ResumeLayout();
                                                            }
                                                        }
                                                    }
                                                }

                                                // Logged after parsing, whatever the validation
                                                // result.
                                                ListViewItem lvi = new ListViewItem();

                                                lvi.Text = DateTime.Now.ToString("HH:mm:ss.fff");
                                                lvi.SubItems.Add(SentCommand);
                                                if (ret == "OK")
                                                {
                                                    lvi.SubItems.Add(Rec);
                                                    if (Response_txt.InvokeRequired)
                                                    {
                                                        Response_txt.Invoke(new Action(() => { Response_txt.Text = Rec; }));
                                                    }
                                                    else
                                                    {
                                                        Response_txt.Text = Rec;
                                                    }
                                                }
                                                else
                                                {
                                                    lvi.SubItems.Add(Msg);
                                                    if (Response_txt.InvokeRequired)
                                                    {
                                                        Response_txt.Invoke(new Action(() => { Response_txt.Text = Msg; }));
                                                    }
                                                    else
                                                    {
                                                        Response_txt.Text = Msg;
                                                    }
                                                }
                                                lvi.SubItems.Add(ret);

                                                if (Log_lv.InvokeRequired)
                                                {
                                                    Log_lv.Invoke(new Action(() => { Log_lv.Items.Insert(0, lvi); Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); }));
                                                }
                                                else
                                                {
                                                    Log_lv.Items.Insert(0, lvi);
                                                    Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                    Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                    Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                    Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                }

                                            });
                                    }
                                }
                            }
                        }
					};

					#endregion

					// The serial-only labels and groups are registered here, where they are
					// created. The shared ones are registered at the end of the handler and
					// refreshed there.
					LanguageManager.Add(BaudRate_lab,		"Text", new LanguageManager.Languages { en = "Baud Rate:",		_default = "Baud Rate:" } );
					LanguageManager.Add(Parity_lab,			"Text", new LanguageManager.Languages { en = "Parity:",			_default = "Parity:" } );
					LanguageManager.Add(End_Char_gp,		"Text", new LanguageManager.Languages { en = "End Character",	_default = "End Character" } );
					LanguageManager.Add(Other_gp,			"Text", new LanguageManager.Languages { en = "Other",			_default = "Other" } );
				}
				else if( TabText.Contains("Ethernet") )
				{
					// The Ethernet group title is the whole text after "::", while /cIP uses its
					// second colon-separated field.
					cGroupBox Target_gp		= new cGroupBox { Text = this.TabText.Split(new[] {"::"}, StringSplitOptions.None)[1], Parent = flowLayoutPanel1};
					tableLayoutPanel7.Parent= Target_gp;
                    // A single protocol. Every Ethernet request sends /Pro:MBTCP whatever the
                    // index.
                    Protocol_cmb.Items.AddRange(new cComboBoxItem[] { new cComboBoxItem("Modbus TCP") });
				    Protocol_cmb.SelectedIndex = 0;
                    cLabel IPAddress_lab = new cLabel { Name = "IPAddress_lab", Text = "IP Address:", Parent = flowLayoutPanel8 }; _Controls[IPAddress_lab.Name] = IPAddress_lab;
					// The target address and port are free text and are sent as typed in /sIP and
					// /sPort. This code does not check their format.
					cTextBox IPAddress_txt = new cTextBox { Text = "192.168.0.1", Parent = flowLayoutPanel8 };
					cLabel Port_lab = new cLabel { Name = "Port_lab", Text = "Port:", Parent = flowLayoutPanel8 }; _Controls[Port_lab.Name] = Port_lab;
					cTextBox Port_txt = new cTextBox { Text = "502", Parent = flowLayoutPanel8 };

					// Attached after the address and port row, as on serial.
					flowLayoutPanel11.Parent	= tableLayoutPanel7;
					flowLayoutPanel14.Parent	= tableLayoutPanel7;
					Log_lv.Parent				= tableLayoutPanel7;

					// Enter sends and logs only, as on serial, and leaves the Response box
					// unchanged.
					Command_txt.KeyDown += (sk, ek) =>
					{
						if (ek.KeyCode == Keys.Return)
						{
							#region === >> Send_Button_Click

							if (TabText.Contains("Ethernet"))
							{
								// ModuleClient is read when the key is pressed, so a client
								// assigned later is still used.
								TCPClientNoBlock _module = this.ModuleClient;

								// Ethernet request. /cIP is the second ':' field of the text after
								// "::", so "X::A:B" gives "B". /cPort is always 0. /sIP and /sPort
								// are sent exactly as typed, and /Pro is MBTCP for any index. The
								// command is normalised as on serial, with no end character or CRC
								// fields.
								// The log shows the command as sent, whatever the box holds when the reply comes.
								string SentCommand = Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") ?? "";
								_module.SendData("SendEthernet /cIP:" + this.TabText.Split(new[] { "::" }, StringSplitOptions.None)[1].Split(':')[1] + " /cPort:0" + " /sIP:" +
									IPAddress_txt.Text + " /sPort:" + Port_txt.Text + " /Pro:" + (Protocol_cmb.SelectedIndex == 0 ? "MBTCP" : "MBTCP") + " /Cmd:" + Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + "\n"
									, _response => {

									// The reply is parsed as on serial: space-separated tokens,
									// the value between the first and second colon, backticks
									// turned into spaces.
									string[] paras	= _response.Split(' ');
									string ret		= "";
									string msg		= "";
									string rec		= "";

									// _reply_msg
									foreach( string str in paras )
									{
										if( str.Contains("/Ret:") )
											ret = str.Split(':')[1];
										else if( str.Contains("/Msg:") )
											msg = str.Split(':')[1].Replace("`", " ");
										else if( str.Contains("/Rec:") )
											rec = str.Split(':')[1].Replace("`", " ");
									}

									// The same log row layout as on serial. The command column has
									// no end-character tag because Ethernet requests have none.
									ListViewItem lvi = new ListViewItem();

									lvi.Text	= DateTime.Now.ToString("HH:mm:ss.fff");
									lvi.SubItems.Add(SentCommand);
									if( ret == "OK" )
									{
										lvi.SubItems.Add(rec ?? "");
									}
									else
									{
										lvi.SubItems.Add(msg ?? "");
									}
									lvi.SubItems.Add(ret ?? "");

									if( Log_lv.InvokeRequired )
									{
										Log_lv.Invoke(new Action(() => { Log_lv.Items.Insert(0, lvi); Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); }));
									}
									else
									{
										Log_lv.Items.Insert(0, lvi);
										Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
										Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
										Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
										Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
									}

								});
							}

							#endregion
						}
					};

					// The button sends over Ethernet and also copies the received data or the
					// message into the Response box.
					Send_btn.Click += (sb, eb) =>
					{
						#region === >> Send_Button_Click

						if (TabText.Contains("Ethernet"))
						{
							TCPClientNoBlock _module = this.ModuleClient;

							// The log shows the command as sent, whatever the box holds when the reply comes.
							string SentCommand = Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") ?? "";
							// The same request as on the Enter path. The two builders must stay
							// the same.
							_module.SendData("SendEthernet /cIP:" + this.TabText.Split(new[] { "::" }, StringSplitOptions.None)[1].Split(':')[1] + " /cPort:0" + " /sIP:" +
							                 IPAddress_txt.Text + " /sPort:" + Port_txt.Text + " /Pro:" + (Protocol_cmb.SelectedIndex == 0 ? "MBTCP" : "MBTCP") + " /Cmd:" + Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + "\n"
							                 , _response => {

								string[] paras	= _response.Split(' ');
								string ret		= "";
								string Msg		= "";
								string Rec		= "";

								// _reply_msg
								foreach( string str in paras )
								{
									if( str.Contains("/Ret:") )
										ret = str.Split(':')[1];
									else if( str.Contains("/Msg:") )
										Msg = str.Split(':')[1].Replace("`", " ");
									else if( str.Contains("/Rec:") )
										Rec = str.Split(':')[1].Replace("`", " ");
								}

								ListViewItem lvi = new ListViewItem();

								lvi.Text = DateTime.Now.ToString("HH:mm:ss.fff");
								lvi.SubItems.Add(SentCommand);
								if( ret == "OK" )
								{
									lvi.SubItems.Add(Rec ?? "");

									if( Response_txt.InvokeRequired )
									{
										Response_txt.Invoke(new Action(() => { Response_txt.Text = Rec; }));
									}
									else
									{
										Response_txt.Text = Rec;
									}
								}
								else
								{
									lvi.SubItems.Add(Msg ?? "");

									if( Response_txt.InvokeRequired )
									{
										Response_txt.Invoke(new Action(() => { Response_txt.Text = Msg;	}));
									}
									else
									{
										Response_txt.Text = Msg;
									}
								}
								lvi.SubItems.Add(ret ?? "");

								if( Log_lv.InvokeRequired )
								{
									Log_lv.Invoke(new Action(() => { Log_lv.Items.Insert(0, lvi); Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); }));
								}
								else
								{
									Log_lv.Items.Insert(0, lvi);
									Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
									Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
									Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
									Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
								}

							});
						}

						#endregion
					};

					// Attaches the reference area under the Ethernet configuration group.
					Refer_gp.Parent	= flowLayoutPanel1;

					#region === >> (event) Apply_btn - click

					// Ethernet Apply builds only Modbus command objects. Modbus TCP is the only
					// offered protocol, so any other reference protocol stops at the not-supported
					// message.
					Apply_btn.Click += (sc,ec) =>
					{
						JSON_Interpreter.Command.ValidationResult _return	= new JSON_Interpreter.Command.ValidationResult();
						string protocol_type = "";

						if( Commands_lv.SelectedItems.Count <= 0 ) return;

                        // The name is used as shown. No ASC Code rename is needed, because that
                        // name never passes the check here.
                        protocol_type               = ((cComboBoxItem)rProtocol_cmb.SelectedItem).Text;
                        if (!Protocol_cmb.Items.Cast<cComboBoxItem>().Any(item => item.Text.Equals(protocol_type)))
                        {
                            MessageForm.Write(LanguageManager.DefaultMessages["_Not_Support_"].GetString(),
                                new Point(this.ParentForm.Location.X, this.ParentForm.Location.Y + this.ParentForm.Height));
                        }
                        else
                        {
                            if (TabText.Contains("Ethernet"))
                            {
                                object cmd = Commands_lv.SelectedItems[0].Tag;
    
                                // Only a Modbus object is built; any other Tag leaves Apply
                                // without sending.
                                var mcmd = cmd as JSON_Interpreter.Modbus;
                                if (mcmd != null)
                                {
                                    Command_txt.Text        = _json.Info.Command.BuildCommand(protocol_type, mcmd.Name, _paras);
                                    // Index 0 is the only item, so this never changes the
                                    // protocol.
                                    Protocol_cmb.SelectedIndex = 0;
                                    // The log shows the command as sent, whatever the box holds when the reply comes.
                                    string SentCommand = Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") ?? "";
                                    ModuleClient.SendData(
                                        "SendEthernet /cIP:" + this.TabText.Split(new[] { "::" }, StringSplitOptions.None)[1].Split(':')[1] +
                                        " /cPort:0" +
                                        " /sIP:" + IPAddress_txt.Text +
                                        " /sPort:" + Port_txt.Text +
                                        " /Pro:" +
                                        (Protocol_cmb.SelectedIndex == 0 ? "MBTCP" : "MBTCP") +
                                        " /Cmd:" +
                                        Regex.Replace(Regex.Replace(Command_txt.Text, @"\s+", ","), @",+", ",") + "\n"
                                        , _response => {

                                            string[] paras = _response.Split(' ');
                                            string ret = "";
                                            string Msg = "";
                                            string Rec = "";

                                            // _reply_msg
                                            foreach (string str in paras)
                                            {
                                                if (str.Contains("/Ret:"))
                                                    ret = str.Split(':')[1];
                                                else if (str.Contains("/Msg:"))
                                                    Msg = str.Split(':')[1].Replace("`", " ");
                                                else if (str.Contains("/Rec:"))
                                                {
                                                    Rec = str.Split(':')[1].Replace("`", " ");

                                                    // Checked as Modbus TCP with the command's name. If
                                                    // it is valid, the response template and table are
                                                    // rebuilt the same way as on serial.
                                                    _return = _json.Info.Command.CheckResponse(protocol_type, mcmd.Name, str.Split(':')[1].Replace("`", " "));
                                                    if (_return.IsValid)
                                                    {
                                                        if (ResTemplate_lab.InvokeRequired)
                                                        {
                                                            ResTemplate_lab.Invoke(new Action(() => { ResTemplate_lab.Text = mcmd.ReplaceTemplate(_return.ResponseTemplate); }));
                                                        }
                                                        else
                                                        {
                                                            ResTemplate_lab.Text = mcmd.ReplaceTemplate(_return.ResponseTemplate);
                                                        }

                                                        if (ResponseTemplate_tlp.InvokeRequired)
                                                        {
                                                            ResponseTemplate_tlp.Invoke(new Action(() =>
                                                                                                   {
                                                                                                       ResponseTemplate_tlp.SuspendLayout();
                                                                                                       // The rows of the last command or reply are released, the headers kept.
                                                                                                       ResponseTemplate_tlp.Controls.Cast<Control>().Except(new Control[] { resParameter_lab, resRange_lab, resValue_lab }).ToList().ForEach(old => old.Dispose());
                                                                                                       ResponseTemplate_tlp.Controls.Clear();
                                                                                                       ResponseTemplate_tlp.Controls.Add(resParameter_lab);
                                                                                                       ResponseTemplate_tlp.Controls.Add(resRange_lab);
                                                                                                       ResponseTemplate_tlp.Controls.Add(resValue_lab);
                                                                                                   }));
                                                        }
                                                        else
                                                        {
                                                            ResponseTemplate_tlp.SuspendLayout();
                                                            // The rows of the last command or reply are released, the headers kept.
                                                            ResponseTemplate_tlp.Controls.Cast<Control>().Except(new Control[] { resParameter_lab, resRange_lab, resValue_lab }).ToList().ForEach(old => old.Dispose());
                                                            ResponseTemplate_tlp.Controls.Clear();
                                                            ResponseTemplate_tlp.Controls.Add(resParameter_lab);
                                                            ResponseTemplate_tlp.Controls.Add(resRange_lab);
                                                            ResponseTemplate_tlp.Controls.Add(resValue_lab);
                                                        }
                                                        // Parameter rows are added in the command's order,
                                                        // one per name found among the result keys.
                                                        foreach (var para in mcmd.Parameters)
                                                        {
                                                            foreach (string respara in _return.Result.Keys)
                                                            {
                                                                if (!respara.Equals(para.Name))
                                                                    continue;

                                                                if (ResponseTemplate_tlp.InvokeRequired)
                                                                {
                                                                    ResponseTemplate_tlp.Invoke(new Action(() => {
                                                                                                                   cLabel paraLab = new cLabel { Text = "{" + para.Name + "}", Parent = ResponseTemplate_tlp };
                                                                                                                   cLabel rangeLab = new cLabel { Text = para.Range, Parent = ResponseTemplate_tlp };
                                                                                                                   cTextBox retTxt = new cTextBox {
                                                                                                                                                      Text = para.Type == "hex" ? int.Parse(_return.Result[respara].ToString()).ToString("X") : _return.Result[respara].ToString(),
                                                                                                                                                      ReadOnly = true,
                                                                                                                                                      Parent = ResponseTemplate_tlp
                                                                                                                                                  };
                                                                                                                   ResponseTemplate_tlp.ResumeLayout();
                                                                                                               }));
                                                                }
                                                                else
                                                                {
                                                                    cLabel paraLab = new cLabel { Text = "{" + para.Name + "}", Parent = ResponseTemplate_tlp };
                                                                    cLabel rangeLab = new cLabel { Text = para.Range, Parent = ResponseTemplate_tlp };
                                                                    cTextBox retTxt = new cTextBox
                                                                    {
                                                                        Text = para.Type == "hex" ? int.Parse(_return.Result[respara].ToString()).ToString("X") : _return.Result[respara].ToString(),
                                                                        ReadOnly = true,
                                                                        Parent = ResponseTemplate_tlp
                                                                    };
                                                                    ResponseTemplate_tlp.ResumeLayout();
                                                                }
                                                                break;
                                                            }
                                                        }
                                                        // Layout resumes also when no row was added.
                                                        if (ResponseTemplate_tlp.InvokeRequired)
                                                        {
                                                            ResponseTemplate_tlp.Invoke(new Action(() => ResponseTemplate_tlp.ResumeLayout()));
                                                        }
                                                        else
                                                        {
                                                            ResponseTemplate_tlp.ResumeLayout();
                                                        }
                                                    }
                                                }
                                            }

                                            // Logged after parsing, whatever the validation
                                            // result.
                                            ListViewItem lvi = new ListViewItem();

                                            lvi.Text = DateTime.Now.ToString("HH:mm:ss.fff");
                                            lvi.SubItems.Add(SentCommand);
                                            if (ret == "OK")
                                            {
                                                lvi.SubItems.Add(Rec ?? "");
                                                if (Response_txt.InvokeRequired)
                                                {
                                                    Response_txt.Invoke(new Action(() => { Response_txt.Text = Rec; }));
                                                }
                                                else
                                                {
                                                    Response_txt.Text = Rec;
                                                }
                                            }
                                            else
                                            {
                                                lvi.SubItems.Add(Msg ?? "");
                                                if (Response_txt.InvokeRequired)
                                                {
                                                    Response_txt.Invoke(new Action(() => { Response_txt.Text = Msg; }));
                                                }
                                                else
                                                {
                                                    Response_txt.Text = Msg;
                                                }
                                            }
                                            lvi.SubItems.Add(ret ?? "");

                                            if (Log_lv.InvokeRequired)
                                            {
                                                Log_lv.Invoke(new Action(() => { Log_lv.Items.Insert(0, lvi); Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent); }));
                                            }
                                            else
                                            {
                                                Log_lv.Items.Insert(0, lvi);
                                                Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                                Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                            }

                                        });
                                }
                            }
                        }
					};

					#endregion

					LanguageManager.Add(IPAddress_lab,		"Text", new LanguageManager.Languages { en = "IP Address:",	_default = "IP Address:" } );
					LanguageManager.Add(Port_lab,			"Text", new LanguageManager.Languages { en = "Port:",		_default = "Port:" } );

				}

				#endregion

				#region === >> (event) Log and Command Reference << ===

				// Clearing the log also shrinks its columns back to header width.
				Clear_tsmi.Click += (ss,ee) =>
				{
					Log_lv.Items.Clear();
					Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				};

				// Opening the list ends the picking state, so typing while it is open filters
				// again.
				rModule_cmb.DropDown += (sc, ec) =>
				{
				    rModule_cmb_is_selecting = false;
				};

				// Closing the list starts the picking state, so the text change that follows a
				// pick does not rebuild the list.
				rModule_cmb.DropDownClosed += (sc, ec) =>
				{
				    rModule_cmb_is_selecting = true;
				};

				// Leaving the box ends the picking state.
				rModule_cmb.LostFocus += (sc, ec) =>
				{
				    rModule_cmb_is_selecting = false;
				};

				// Picking a module loads its JSON and rebuilds the reference protocol list from
				// the families it defines, always in the order ASC Code, Modbus RTU, Modbus TCP.
				// An index of -1 loads nothing. If Info is null after loading, the previous
				// protocol and command lists remain.
				rModule_cmb.SelectedIndexChanged += (sc,ec) => {

					cComboBox c = sc as cComboBox;
					if( c.SelectedIndex >= 0 )
					{
						// A null FilePath is passed to LoadJson as an empty path.
						_json.LoadJson(((cComboBoxItem)c.SelectedItem).FilePath ?? "");

						if (_json.Info != null)
						{
							// Cleared first, so a module that lacks a family does not keep that
							// family from the previous module.
							rProtocol_cmb.Items.Clear();
						    if (_json.Info.Command.DCON.Count   > 0)
						    {
						        var item = new cComboBoxItem("ASC Code");
						        rProtocol_cmb.Items.Add(item);
						    }
						    if (_json.Info.Command.ModbusRTU.Count > 0)
						    {
						        var item = new cComboBoxItem("Modbus RTU");
						        rProtocol_cmb.Items.Add(item);
						    }
						    if (_json.Info.Command.ModbusTCP.Count > 0)
						    {
						        var item = new cComboBoxItem("Modbus TCP");
						        rProtocol_cmb.Items.Add(item);
						    }
						    // Selecting the first family runs the protocol handler, which fills
						    // the command list.
						    rProtocol_cmb.SelectedIndex = 0;
						}
					}

                    // A selection ends the picking state, so the next typed change filters again.
                    rModule_cmb_is_selecting = false;

                };

				// The type-ahead filter. Unless an item is being picked, each text change rebuilds
				// the items from the stored file list: all files when the text is empty, otherwise
				// the files whose name contains the text. The match is case-sensitive and ordinal,
				// so "ab" matches "xaby" but not "XABY".
				rModule_cmb.TextChanged += (sc, se) =>  {
				    Console.WriteLine("rModule_cmb.TextChanged");
				    if (!rModule_cmb_is_selecting) { 
                                                      rModule_cmb.Items.Clear();
                                                      if (string.IsNullOrEmpty(rModule_cmb.Text))
                                                      {
                                                          foreach (string file in files)
                                                          {
                                                              var item = new cComboBoxItem(Path.GetFileNameWithoutExtension(file)) { FilePath = file };
                                                              rModule_cmb.Items.Add(item);
                                                          }
                                                      }
                                                      else
                                                      {
                                                          foreach (string file in files)
                                                          {
                                                              string filename = Path.GetFileNameWithoutExtension(file);
                                                              // Compares names without extension, so typing
                                                              // ".json" matches nothing.
                                                              if (filename != null && filename.Contains(rModule_cmb.Text))
                                                              {
                                                                  var item = new cComboBoxItem(filename) { FilePath = file };
                                                                  rModule_cmb.Items.Add(item);
                                                              }
                                                          }
                                                          // A blank item keeps the drop-down from being empty
                                                          // when nothing matches.
                                                          if (rModule_cmb.Items.Count <= 0)
                                                          {
                                                              var item = new cComboBoxItem(" ");
                                                              rModule_cmb.Items.Add(item);
                                                          }
                                                      }
                                                      // The caret goes to the end so typing continues
                                                      // after the filter text, and the list is opened to
                                                      // show the matches.
                                                      rModule_cmb.SelectionStart = rModule_cmb.Text.Length;
                                                      rModule_cmb.Cursor = Cursors.Default;
                                                      if (!rModule_cmb.DroppedDown) rModule_cmb.DroppedDown = true;
				    }
				    
                };

				// Fills the command list from _json for the chosen family. Each row shows the
				// command text with its template replacements, the description translated with
				// "English:en", and the supported version in hex, so 26 shows as 1A. Each row's
				// Tag keeps the command object. Only the command and description columns resize,
				// and an unknown family name resets them to header width.
				rProtocol_cmb.SelectedIndexChanged += (sc, ec) =>
				{
					cComboBox c = sc as cComboBox;

					// Cleared first, so the previous family's commands and selection are dropped.
					Commands_lv.Items.Clear();
					if( ((cComboBoxItem)c.SelectedItem).Text == "ASC Code" )
					{
						foreach( var d in _json.Info.Command.DCON )
						{
							ListViewItem lvi = new ListViewItem();

							lvi.Text = d.ReplaceTemplate(d.CmdTemplate);
							lvi.SubItems.Add(LanguageManager.Translate(d.Description, "English:en"));
							lvi.SubItems.Add(d.SupportVer.ToString("X"));
							lvi.Tag = d;

							Commands_lv.Items.Add(lvi);
						}

						rCommand_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
						rDescription_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
					}
					else if( ((cComboBoxItem)c.SelectedItem).Text == "Modbus RTU" )
					{
						foreach( var m in _json.Info.Command.ModbusRTU )
						{
							ListViewItem lvi = new ListViewItem();

							lvi.Text = m.ReplaceTemplate(m.CmdTemplate);
							lvi.SubItems.Add(LanguageManager.Translate(m.Description, "English:en"));
							lvi.SubItems.Add(m.SupportVer.ToString("X"));
							lvi.Tag = m;

							Commands_lv.Items.Add(lvi);
						}

						rCommand_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
						rDescription_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
					}
					else if( ((cComboBoxItem)c.SelectedItem).Text == "Modbus TCP" )
					{
						foreach( var m in _json.Info.Command.ModbusTCP )
						{
							ListViewItem lvi = new ListViewItem();

							lvi.Text = m.ReplaceTemplate(m.CmdTemplate);
							lvi.SubItems.Add(LanguageManager.Translate(m.Description, "English:en"));
							lvi.SubItems.Add(m.SupportVer.ToString("X"));
							lvi.Tag = m;

							Commands_lv.Items.Add(lvi);
						}

						rCommand_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
						rDescription_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
					}
					else
					{
						rCommand_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
						rDescription_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                    }
				};

				// Selecting a reference command resets both tables and builds parameter rows with
				// default values, which also resets _paras. ListView raises SelectedIndexChanged
				// when the selection is cleared as well, so the early return skips that case.
				Commands_lv.SelectedIndexChanged += (sc,ec) =>
				{
					cListView c = sc as cListView;

					if( c.SelectedItems.Count <= 0 ) return;

					// The previous response view belonged to another command, so it is cleared.
					ResTemplate_lab.Text = "...";
					ResponseTemplate_tlp.SuspendLayout();
					// The rows of the last command or reply are released, the headers kept.
					ResponseTemplate_tlp.Controls.Cast<Control>().Except(new Control[] { resParameter_lab, resRange_lab, resValue_lab }).ToList().ForEach(old => old.Dispose());
					ResponseTemplate_tlp.Controls.Clear();
					ResponseTemplate_tlp.Controls.Add(resParameter_lab);
					ResponseTemplate_tlp.Controls.Add(resRange_lab);
					ResponseTemplate_tlp.Controls.Add(resValue_lab);
					ResponseTemplate_tlp.ResumeLayout();
						
					// The command table is rebuilt with layout suspended. Its layout resumes after
					// Apply_btn is added back at the end.
					CommandTemplate_tlp.SuspendLayout();
					// The rows of the last command or reply are released, the headers kept.
					CommandTemplate_tlp.Controls.Cast<Control>().Except(new Control[] { cmdParameter_lab, cmdRange_lab, cmdValue_lab, Apply_btn }).ToList().ForEach(old => old.Dispose());
					CommandTemplate_tlp.Controls.Clear();
					CommandTemplate_tlp.Controls.Add(cmdParameter_lab);
					CommandTemplate_tlp.Controls.Add(cmdRange_lab);
					CommandTemplate_tlp.Controls.Add(cmdValue_lab);
                    // _paras is emptied so BuildCommand sees only this command's parameters.
                    _paras.Clear();

					var dcmd = c.SelectedItems[0].Tag as JSON_Interpreter.DCON;
					if( dcmd != null )
					{
						CmdTemplate_lab.Text	= dcmd.ReplaceTemplate(dcmd.CmdTemplate);
						// Splitting on both braces leaves the names at the odd positions:
						// "AA{p}B{q}" gives AA, p, B, q and an empty tail. A parameter gets a row
						// only if its name equals some piece, and break keeps it to one row even
						// when the name appears twice.
						var templates			= dcmd.CmdTemplate.Split(new[] { '{', '}' });
						foreach( var para in dcmd.Parameters )
						{
							foreach( string t in templates )
							{
								if( !t.Equals( para.Name ) ) continue;

                                cLabel paraLab = new cLabel { Text = "{" + para.Name + "}", Parent = CommandTemplate_tlp };
                                cLabel rangeLab = new cLabel { Text = para.Range, Parent = CommandTemplate_tlp };
								if( para.Type.Contains("+/-") )
								{
									// The default goes both into the box and into _paras, so Apply
									// works without edits. The TextChanged lambda captures this
									// parameter's name and keeps _paras in step with the box.
									cTextBox paraBox = new cTextBox { Text = para.Default, Parent = CommandTemplate_tlp };
								    _paras[para.Name] = para.Default;
								    paraBox.TextChanged += (st, et) => _paras[para.Name] = ((cTextBox)st).Text;
								}
								else
								{
									cTextBox paraBox = new cTextBox { Text = para.Default, Parent = CommandTemplate_tlp };
								    _paras[para.Name] = para.Default;
								    paraBox.TextChanged += (st, et) => _paras[para.Name] = ((cTextBox)st).Text;
								}

								break;
							}
						}
					}
					else
					{
						// Not DCON, so the Tag is tried as Modbus. A Tag of neither type leaves
						// only the header row and Apply.
						var mcmd	= c.SelectedItems[0].Tag as JSON_Interpreter.Modbus;
						if( mcmd != null )
						{
							CmdTemplate_lab.Text	= mcmd.ReplaceTemplate(mcmd.CmdTemplate);
							// The same brace split and name match as for DCON.
							var templates			= mcmd.CmdTemplate.Split(new[] { '{', '}' });
							foreach( var para in mcmd.Parameters )
							{
								foreach( string t in templates )
								{
									if( !t.Equals( para.Name ) ) continue;

                                    cLabel paraLab = new cLabel { Text = "{" + para.Name + "}", Parent = CommandTemplate_tlp };
                                    cLabel rangeLab = new cLabel { Text = para.Range, Parent = CommandTemplate_tlp };
                                    // One editable box per parameter, starting at its default,
                                    // which is also stored in _paras.
                                    cTextBox paraBox = new cTextBox { Text = para.Default, Parent = CommandTemplate_tlp };
								    _paras[para.Name] = para.Default;
								    paraBox.TextChanged += (st, et) => _paras[para.Name] = ((cTextBox)st).Text;

								    break;
								}
							}
						}
					}

					// Apply is added back last, so it sits after the parameter rows.
					CommandTemplate_tlp.Controls.Add(Apply_btn);
					CommandTemplate_tlp.ResumeLayout();
				};

				#endregion

				#region === >> form control roll

				// * form control roll
				{
					// Each LanguageManager entry pairs an item with its Text property and its
					// English and default strings, and Refresh then applies the current language
					// to the registered items. Every item registered in this handler also has an
					// entry in _Controls, which FormClosing uses to unregister it.
					LanguageManager.Add(Configure_gp,		"Text", new LanguageManager.Languages { en = "Configuration",	_default = "Configuration" } );
					LanguageManager.Add(Protocol_lab,		"Text", new LanguageManager.Languages { en = "Protocol:",		_default = "Protocol:" } );
					LanguageManager.Add(Command_lab,		"Text", new LanguageManager.Languages { en = "Command:",		_default = "Command:" } );
					LanguageManager.Add(Send_btn,			"Text", new LanguageManager.Languages { en = "Send",			_default = "Send" } );
					LanguageManager.Add(Response_lab,		"Text", new LanguageManager.Languages { en = "Response:",		_default = "Response:" } );
					LanguageManager.Add(Timestamp_ch,		"Text", new LanguageManager.Languages { en = "Timestamp",		_default = "Timestamp" } );
					LanguageManager.Add(Command_ch,			"Text", new LanguageManager.Languages { en = "Command",			_default = "Command" } );
					LanguageManager.Add(Response_ch,		"Text", new LanguageManager.Languages { en = "Response",		_default = "Response" } );
					LanguageManager.Add(Result_ch,			"Text", new LanguageManager.Languages { en = "Result",			_default = "Result" } );
					LanguageManager.Add(Clear_tsmi,			"Text", new LanguageManager.Languages { en = "Clear",			_default = "Clear" } );
					LanguageManager.Add(Refer_gp,			"Text", new LanguageManager.Languages { en = "Command Reference",	_default = "Command Reference" } );
					LanguageManager.Add(rModule_lab,		"Text", new LanguageManager.Languages { en = "Module:",				_default = "Module:" } );
					LanguageManager.Add(rProtocol_lab,		"Text", new LanguageManager.Languages { en = "Protocol:",			_default = "Protocol:" } );
					LanguageManager.Add(rCommand_ch,		"Text", new LanguageManager.Languages { en = "Command",				_default = "Command" } );
					LanguageManager.Add(rDescription_ch,	"Text", new LanguageManager.Languages { en = "Description",			_default = "Description" } );
					LanguageManager.Add(rSVersion_ch,		"Text", new LanguageManager.Languages { en = "Support Version",		_default = "Support Version" } );
					LanguageManager.Add(Command_gp,			"Text", new LanguageManager.Languages { en = "Command",				_default = "Command" } );
					LanguageManager.Add(CommandTemplate_lab,"Text", new LanguageManager.Languages { en = "Template",			_default = "Template" } );
					LanguageManager.Add(cmdParameter_lab,	"Text", new LanguageManager.Languages { en = "Parameter",			_default = "Parameter" } );
					LanguageManager.Add(cmdRange_lab,		"Text", new LanguageManager.Languages { en = "Range",				_default = "Range" } );
					LanguageManager.Add(cmdValue_lab,		"Text", new LanguageManager.Languages { en = "Value",				_default = "Value" } );
					LanguageManager.Add(Apply_btn,			"Text", new LanguageManager.Languages { en = "Apply",				_default = "Apply" } );
					LanguageManager.Add(Response_gp,		"Text", new LanguageManager.Languages { en = "Response",			_default = "Response" } );
					LanguageManager.Add(ResponseTemplate_lab, "Text", new LanguageManager.Languages { en = "Template",			_default = "Template" } );
					LanguageManager.Add(resParameter_lab,	"Text", new LanguageManager.Languages { en = "Parameter",			_default = "Parameter" } );
					LanguageManager.Add(resRange_lab,		"Text", new LanguageManager.Languages { en = "Range",				_default = "Range" } );
					LanguageManager.Add(resValue_lab,		"Text", new LanguageManager.Languages { en = "Value",				_default = "Value" } );
					LanguageManager.Refresh();
				}

				{
					// Columns start at header width until rows arrive.
					Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					rCommand_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					rDescription_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				}
                // Styling runs once the control tree is complete and before the outer panel is
                // shown.
                StyleManager.ApplyFont(this);
                StyleManager.ApplyForeColor(this);
                StyleManager.ApplyBackColor(this);

                // Showing the panel and resuming layout finish the build begun when layout was
                // suspended at the top.
                flowLayoutPanel1.Visible = true;
				this.ResumeLayout();

				// The form can be closed only from this point on.
				this.CloseButton = true;

				#endregion
			} );
			// Unregisters each stored item from LanguageManager when the form closes, skipping
			// null values. The controls themselves are left for the form's own disposal.
			this.FormClosing += new FormClosingEventHandler( (s, e) =>
			{
				foreach( object ctrl in _Controls.Values )
				{
					if( ctrl != null )
					{
						LanguageManager.Remove(ctrl);
					}
				}
			} );
			#endregion
		}
		#endregion

		/// <summary>
		/// Releases the designer container, then the base DockContent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "CommandLineForm";

        }
		#endregion
	}
}
