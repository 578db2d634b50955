using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using WeifenLuo.WinFormsUI.Docking;
using System.Linq;

namespace WelvaTro
{
    /// <summary>
    /// The tree and the per-port flow panels are siblings in this form's Controls, not parent and
    /// child. Each panel's Top is therefore the tree's Top plus its node's row Top, and its Left is
    /// the measured TreeViewMaxWidth. Controls are matched to rows through their Tag, which holds
    /// the port's cTreeNode.
    /// </summary>
    public class Interface : DockContent
    {
        /// <summary>
        /// The tree has three levels: top nodes named by interface type ("COM Port" or "Ethernet"),
        /// level 1 port nodes, and level 2 module nodes. The handlers below branch on Level and on
        /// the text of these nodes.
        /// </summary>
        cTreeView InterfaceTreeView;
        /// <summary>
        /// This client is used for the host queries in the Shown handler and for the setinterface
        /// command sent by the Settings button, which does nothing unless this client is connected.
        /// FormClosing closes it.
        /// </summary>
        TCPClientNoBlock InterfaceClient = null;
        /// <summary>
        /// The code uses images by index: 0 is the idle search image, 2 is the image shown while a
        /// search runs, and 3 is the settings image. The keys are set in InitializeComponent.
        /// </summary>
        private ImageList imageList1;
        /// <summary>
        /// This is the right edge, in pixels, of the widest port-row text DrawNode has measured,
        /// and it is used as the Left of every flow panel. It only grows during painting; the
        /// FontChanged handler resets it to zero so the next paint measures it again.
        /// </summary>
        int TreeViewMaxWidth = 0;
        /// <summary>
        /// This is the right edge of the rightmost flow panel plus a 50 pixel margin. It is raised
        /// in UpdateControls and UpdateLocation and is never lowered here.
        /// </summary>
        public int FormMaxWidth = 0;
        /// <summary>
        /// A name's position in this list is the index into InterfaceClients for that interface.
        /// COM names are the text before ':'; Ethernet names are the node's whole text. Every
        /// lookup walks this list and stops at the first match.
        /// </summary>
        List<string> Interface_Name_List = new List<string>();
        /// <summary>
        /// Each entry is a getinterface reply without its leading token. Entries exist only for COM
        /// ports whose reply began with '!'. Because those are added before any Ethernet name, the
        /// COM positions in Interface_Name_List also index this list.
        /// </summary>
        List<string[]> Interface_Settings_List = new List<string[]>();
        /// <summary>
        /// This list matches Interface_Settings_List entry for entry; each value is the product
        /// computed from that entry's fields. It supplies the progress bar's Maximum.
        /// </summary>
        List<UInt32> Interface_Settings_Count = new List<UInt32>();
        /// <summary>
        /// There is one client per name in Interface_Name_List, at the same position. They are
        /// created without connecting (false as the third argument), and the search handlers call
        /// Connect when Is_Connect is false.
        /// </summary>
        List<TCPClientNoBlock> InterfaceClients = new List<TCPClientNoBlock>();
        /// <summary>
        /// Maps the name a search reports before its first '[' to a full model name. Full names map
        /// to themselves so that they pass the check in AddModule, and a short name with or without
        /// its suffix letters maps to the same model. AddModule drops any module whose name prefix
        /// is not one of the values.
        /// </summary>
        Dictionary <string,string> ModuleNameMask = new Dictionary<string, string>()
        {
            {"C7015","CPSR-M7015G" },
            {"C7017","CPSR-M7017G" },
            {"C7018","CPSR-M7018ZGS" },
            {"C7018Z","CPSR-M7018ZGS" },
            {"C7028","CPSR-M7028DG" },
            {"C7028D","CPSR-M7028DG" },
            {"C7051","CPSR-M7051DG" },
            {"C7051D","CPSR-M7051DG" },
            {"C7052","CPSR-M7052DG" },
            {"C7052D","CPSR-M7052DG" },
            {"C7053","CPSR-M7053DG" },
            {"C7053D","CPSR-M7053DG" },
            {"C7055","CPSR-M7055UDG" },
            {"C7055UD","CPSR-M7055UDG" },
            {"C7060","CPSR-M7060PDG" },
            {"C7060PD","CPSR-M7060PDG" },
            {"C7066","CPSR-M7066PDG" },
            {"C7066PD","CPSR-M7066PDG" },
            {"CPSR-ET7015","CPSR-ET7015" },
            {"CPSR-ET7017","CPSR-ET7017" },
            {"CPSR-ET7217","CPSR-ET7217" },
            {"CPSR-ET7018ZS","CPSR-ET7018ZS" },
            {"CPSR-ET7224","CPSR-ET7224" },
            {"CPSR-ET7026","CPSR-ET7026" },
            {"CPSR-ET7028","CPSR-ET7028" },
            {"CPSR-ET7044","CPSR-ET7044" },
            {"CPSR-ET7244","CPSR-ET7244" },
            {"CPSR-ET7051","CPSR-ET7051" },
            {"CPSR-ET7052","CPSR-ET7052" },
            {"CPSR-ET7053","CPSR-ET7053" },
            {"CPSR-ET7060","CPSR-ET7060" },
            {"CPSR-ET7066","CPSR-ET7066" },
            {"CPSR-ET2255","CPSR-ET2255" },
        };

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only the local image list and the tree are built here. The service is first contacted in
        /// the Shown handler, once the form and its tree are on screen and the rows have bounds to
        /// place controls against.
        /// </summary>
        public Interface()
        {
            InitializeComponent();
            InitializeTreeViewWithControls();

            // The panel can be docked only on the left side of the main dock area.
            this.DockAreas = DockAreas.DockLeft;
            // The order of these steps matters. The nodes are filled while drawing is paused, the
            // top nodes are expanded so port rows have bounds, a paint is forced so DrawNode
            // measures TreeViewMaxWidth, the controls are built against those bounds, and then
            // everything is collapsed.
            this.Shown += (sender, e) =>
            {
                // The array starts as one empty string. If the COM query fails, the settings loop
                // below sees only that entry and its empty-string check skips it.
                string[] response = new string[] { "" } ;
                string Reply = "";
                // The two-argument constructor is used for this client, unlike the per-interface
                // clients. Everything below runs only if Is_Connect reports a connection.
                InterfaceClient = new TCPClientNoBlock("127.0.0.1", 35770);
                // BeginUpdate stops repainting while nodes are added; EndUpdate below turns it
                // back on.
                InterfaceTreeView.BeginUpdate();
                if (InterfaceClient.Is_Connect)
                {
                    // The reply is a comma-separated list whose first token starts with '!'. Every
                    // later token is one COM port entry in the form "name:rest".
                    InterfaceClient.SendData("gethostcominfo\n", ref Reply);
                    if (Reply != string.Empty)
                    {
                        // Only a reply whose first character is '!' is treated as a port list; any
                        // other reply adds no COM nodes, and response keeps its empty entry.
                        if (Reply[0] == '!')
                        {
                            response = Reply.Split(',');
                            foreach (string part in response)
                            {
                                // This skips the leading '!' token, so only port entries become
                                // nodes. Each entry becomes a child of the "COM Port" top node
                                // with its full text, colon part included.
                                if (part[0] != '!')
                                {
                                    AddInterface_invoke("COM Port", part);
                                }
                            }
                        }
                    }
                    // This runs over the same tokens as the loop above. It skips the '!' token
                    // and, when the COM reply failed, the initial empty string.
                    foreach (string part in response)
                    {
                        if (part != string.Empty && part[0] != '!')
                        {
                            // portFields[0] is the port name, for example "COM3" from "COM3:..."
                            // It becomes the key in Interface_Name_List and the name sent in
                            // commands.
                            string[] portFields = part.Split(':');
                            // Reply is reused for each port. A port whose reply does not begin
                            // with '!' gets a tree node but no client, name or settings entry.
                            InterfaceClient.SendData("getinterface:" + portFields[0] + "\n", ref Reply);
                            if (Reply != string.Empty)
                            {
                                if (Reply[0] == '!')
                                {
                                    // A separate client per port lets each one run its own module
                                    // search. Desc records which port the client belongs to.
                                    TCPClientNoBlock TmpInterfaceClient = new TCPClientNoBlock("127.0.0.1", 35770, false);
                                    TmpInterfaceClient.Desc = portFields[0];
                                    InterfaceClients.Add(TmpInterfaceClient);
                                    // The name, client, settings and total are appended together
                                    // here, which keeps the four lists aligned for COM ports.
                                    Interface_Name_List.Add(portFields[0]);
                                    // Skip(1) drops the leading '!' token, so portSettings[0] is
                                    // the first real field. At least six fields must follow it for
                                    // the count below, and the setinterface command later reads a
                                    // seventh.
                                    string[] portSettings = Reply.Split(',').Skip(1).ToArray();
                                    Interface_Settings_List.Add(portSettings);
                                    // Fields 0 and 1 are hex bounds, counted inclusively. For
                                    // example, "01" and "08" give 8 − 1 + 1 = 8 channels.
                                    // Convert.ToUInt32 with base 16 throws FormatException on text
                                    // that is not hex.
                                    UInt32 CH_Count = Convert.ToUInt32(portSettings[1], 16) - Convert.ToUInt32(portSettings[0], 16) + 1;
                                    // Fields 2 to 5 are hex values, and each is passed through
                                    // BitsLookup.BitsCount. Each result becomes one factor of the
                                    // total below.
                                    int PositiveWord_Count = BitsLookup.BitsCount(Convert.ToUInt32(portSettings[2], 16));
                                    int NegativeWord_Count = BitsLookup.BitsCount(Convert.ToUInt32(portSettings[3], 16));
                                    int DigitalInput_Count = BitsLookup.BitsCount(Convert.ToUInt32(portSettings[4], 16));
                                    int DigitalOutput_Count = BitsLookup.BitsCount(Convert.ToUInt32(portSettings[5], 16));
                                    // The total is the channel count times the four counts. For
                                    // example, 8 channels with counts 2, 1, 1 and 1 give 16. A
                                    // zero in any count makes the total 0.
                                    UInt32 TotalCount = CH_Count * (UInt32)PositiveWord_Count * (UInt32)NegativeWord_Count * (UInt32)DigitalInput_Count * (UInt32)DigitalOutput_Count;
                                    Interface_Settings_Count.Add(TotalCount);
                                }
                            }
                        }
                    }
                    // The reply has the same shape as the COM reply: a '!' token followed by one
                    // entry per IPv4 interface. response is reused for it.
                    InterfaceClient.SendData("gethostipv4ipinfo\n", ref Reply);
                    if (Reply != string.Empty)
                    {
                        if (Reply[0] == '!')
                        {
                            response = Reply.Split(',');
                            foreach (string part in response)
                            {
                                // Each entry adds a client and its full text as the name, but no
                                // settings or total. These entries sit after all COM entries in
                                // InterfaceClients and Interface_Name_List.
                                if (part[0] != '!')
                                {
                                    TCPClientNoBlock TmpInterfaceClient = new TCPClientNoBlock("127.0.0.1", 35770, false);
                                    InterfaceClients.Add(TmpInterfaceClient);
                                    Interface_Name_List.Add(part);
                                    // The node text is the whole entry. UpdateControls later
                                    // expects the part before ':' to contain "Ethernet" and logs
                                    // the part after ':' as the IP.
                                    AddInterface_invoke("Ethernet", part);
                                }
                            }
                        }
                    }
                }
                InterfaceTreeView.EndUpdate();
                // The top nodes are expanded so that their port rows are laid out and have real
                // Bounds when the controls are positioned in UpdateControls.
                foreach (cTreeNode node in InterfaceTreeView.Nodes)
                {
                    node.Expand();
                }
                // DrawNode measures the rows' texts for the panels' column; Mono paints the tree
                // only later unless asked to now.
                InterfaceTreeView.Update();
                {
                    // Builds the panels for every port node that exists now, placed against the
                    // expanded rows and the width just measured. Each call adds new panels and
                    // menu items, and nothing here removes earlier ones.
                    UpdateControls_invoke(null, null);
                }
                // Collapsing fires AfterCollapse for each top node, which hides and disables the
                // panels tagged with its ports. The tree therefore starts closed, with no stray
                // controls over it.
                foreach (cTreeNode node in InterfaceTreeView.Nodes)
                {
                    node.Collapse();
                }
            };
            // Only the shared query client is closed here; the per-interface clients are not
            // touched by this handler.
            this.FormClosing += (sender, e) =>
            {
                if (InterfaceClient.Is_Connect)
                {
                    InterfaceClient.Close();
                }
            };
        }

        /// <summary>
        /// Creates the owner-drawn tree and attaches all its event handlers. It then adds the tree
        /// to Controls, after InitializeComponent has created imageList1.
        /// </summary>
        private void InitializeTreeViewWithControls()
        {
            // OwnerDrawText means the DrawNode handler below paints every node's text, and the
            // tree itself still draws lines, glyphs and selection. Dock Fill makes the tree cover
            // the form, so the panels must be brought to the front.
            this.InterfaceTreeView = new cTreeView
            {
                Text = "InterfaceTreeView",
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                DrawMode = TreeViewDrawMode.OwnerDrawText,
                Font = new Font("微軟正黑體", 12.0f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)))
            };
            // Hides and disables each control whose Tag is a child of the collapsed node. That
            // covers the port panels when a top node closes, because each panel's Tag is its port
            // node.
            this.InterfaceTreeView.AfterCollapse += (s, e) =>
            {
                foreach (cTreeNode tn in e.Node.Nodes)
                {
                    foreach (Control ctrl in this.Controls)
                    {
                        if (ctrl.Tag == tn)
                        {
                            ctrl.Visible = false;
                            ctrl.Enabled = false;
                        }
                    }
                }
            };
            // This mirrors AfterCollapse: controls tagged with the expanded node's children are
            // shown and enabled again. Their positions are fixed later by UpdateLocation when the
            // rows repaint.
            this.InterfaceTreeView.AfterExpand += (s, e) =>
            {
                foreach (cTreeNode tn in e.Node.Nodes)
                {
                    foreach (Control ctrl in this.Controls)
                    {
                        if (ctrl.Tag == tn)
                        {
                            ctrl.Visible = true;
                            ctrl.Enabled = true;
                        }
                    }
                }
            };
            // Resetting to zero lets the next paint measure the width again with the new font.
            // Without the reset, a smaller font would leave the panels at the old, wider position.
            this.InterfaceTreeView.FontChanged += (sender, e) =>
            {
                TreeViewMaxWidth = 0;
            };
            // The handler acts on the selected node, so double-clicking a row works on whichever
            // node the click selected.
            this.InterfaceTreeView.DoubleClick += (sender, e) =>
            {
                if (((cTreeView)sender).SelectedNode != null)
                {
                    // A port row with no module children acts like a click on its search button.
                    // UpdateControls stores that cButton in the port node's Tag, so a double-click
                    // starts or stops a search.
                    if (((cTreeView)sender).SelectedNode.Level == 1)
                    {
                        if (((cTreeView)sender).SelectedNode.Nodes.Count == 0)
                        {
                            ((cButton)((cTreeNode)((cTreeView)sender).SelectedNode).Tag).PerformClick();
                        }
                    }
                    // A level 2 node is a module, and double-clicking it opens its I/O form
                    // through the port's client.
                    if ((((cTreeView)sender).SelectedNode.Level == 2))
                    {
                        if (((cTreeView)sender).SelectedNode.Parent as cTreeNode != null)
                        {
                            // The port node is disabled while a COM search runs. In that state the
                            // form is not opened, and the else branch shows a "searching" message.
                            if (((cTreeNode)((cTreeView)sender).SelectedNode.Parent).Enabled == true)
                            {
                                // The position of the name that the parent's text holds whole (an
                                // Ethernet card) or before its first ':' (a COM port) is used as the
                                // index into InterfaceClients.
                                int count = 0;
                                // This finds the client index as the position of the first name
                                // that equals the parent's whole text or the part before its first
                                // ':'. For example, a parent "COM3:..." matches the name "COM3".
                                foreach (string name in Interface_Name_List)
                                {
                                    if (((cTreeNode)((cTreeView)sender).SelectedNode.Parent).Text == name || ((cTreeNode)((cTreeView)sender).SelectedNode.Parent).Text.Split(':')[0] == name)
                                    {
                                        break;
                                    }
                                    count++;
                                }
                                // Any parent text containing "COM" takes this branch. The form is
                                // then keyed by the port name alone, and the image list is passed
                                // on.
                                if (((cTreeView)sender).SelectedNode.Parent.Text.Contains("COM") == true)
                                {
                                    // The form name joins the module text and port name, for
                                    // example "CPSR-M7015G[...]::COM3". Opening the same module
                                    // twice gives the same name.
                                    string Form_Name = ((cTreeView)sender).SelectedNode.Text + "::" + ((cTreeView)sender).SelectedNode.Parent.Text.Split(':')[0];
                                    TreeNode node = ((cTreeView)sender).SelectedNode;
                                    DiaryManager.WriteLine("[Info]::Open[" + ((cTreeView)sender).SelectedNode.Text + ":" + ((cTreeView)sender).SelectedNode.Parent.Text.Split(':')[0] + "] Form");
                                    // The module node and the port's search button are passed
                                    // along with the port's client, so the opened form works
                                    // against the same connection and controls as this tree.
                                    DockContent ret = DockContectManager.OpenChildForm(typeof(IOForm), Form_Name, DockState.Document, InterfaceClients[count],(cTreeNode)((cTreeView)sender).SelectedNode,(cButton)((cTreeNode)((cTreeView)sender).SelectedNode.Parent).Tag,imageList1);
                                    if (ret != null)
                                    {
                                        // The opened form is tagged with the module node it came
                                        // from. OpenChildForm can return null, so the tag is set
                                        // only on a form it returns.
                                        ret.Tag = node;
                                    }
                                }
                                else
                                {
                                    // For Ethernet ports the whole parent text is used in the form
                                    // name, so forms for two cards stay separate even when the
                                    // text before ':' is the same.
                                    string Form_Name = ((cTreeView)sender).SelectedNode.Text + "::" + ((cTreeView)sender).SelectedNode.Parent.Text;
                                    TreeNode node = ((cTreeView)sender).SelectedNode;
                                    DiaryManager.WriteLine("[Info]::Open [" + ((cTreeView)sender).SelectedNode.Text + ":" + ((cTreeView)sender).SelectedNode.Parent.Text + "] Form");
                                    // Unlike the COM branch, no image list is passed to the
                                    // Ethernet form.
                                    DockContent ret = DockContectManager.OpenChildForm(typeof(IOForm), Form_Name, DockState.Document, InterfaceClients[count], (cTreeNode)((cTreeView)sender).SelectedNode,(cButton)((cTreeNode)((cTreeView)sender).SelectedNode.Parent).Tag);
                                    if (ret != null)
                                    {
                                        ret.Tag = node;
                                    }
                                }
                            }
                            else
                            {
                                // The message appears at the bottom-left corner of the parent
                                // form, just below it on screen.
                                MessageForm.Write(LanguageManager.DefaultMessages["_COM_Searching_"].GetString(), new Point(this.ParentForm.Location.X, this.ParentForm.Location.Y + this.ParentForm.Height));
                            }
                        }
                    }
                }
            };

            // Paints one node's text and records how wide the port rows are, then repositions the
            // side controls. It runs for every node painted, so all controls are realigned on each
            // repaint.
            this.InterfaceTreeView.DrawNode += (sender, e) =>
            {
                cTreeNode Node = (cTreeNode)e.Node;
                // One small font and one text brush for this paint, released when it ends.
                using Font SmallFont = new Font("微軟正黑體", InterfaceTreeView.Font.Size - 2.0f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
                using SolidBrush ForeBrush = new SolidBrush(InterfaceTreeView.ForeColor);
                // A disabled node, such as a port during its search or a module added while its
                // port was disabled, gets a light gray background. The rectangle is inset by 1
                // pixel on the left and 5 on the right.
                if (!Node.Enabled)
                {
                    e.Graphics.FillRectangle(Brushes.LightGray, new Rectangle(e.Bounds.X + 1, e.Bounds.Y, e.Bounds.Width - 5, e.Bounds.Height));
                }
                // Text containing '[' is split at the first '['. The part before it is drawn in
                // the tree font, and the bracketed rest in a font 2 points smaller and in gray.
                if (Node.Text.Contains('['))
                {
                    // Module rows are drawn split only when their bounds start right of x = 0.
                    // They are never measured for TreeViewMaxWidth, since no panels sit beside
                    // module rows.
                    if (Node.Level == 2 && e.Bounds.X > 0)
                    {
                        string SendSourceText = Node.Text.Substring(0, Node.Text.IndexOf('['));
                        string CommunicationText = Node.Text.Substring(Node.Text.IndexOf('['));
                        SizeF SendSourceSize = e.Graphics.MeasureString(SendSourceText, InterfaceTreeView.Font);
                        SizeF CommunicationSize = e.Graphics.MeasureString(CommunicationText, SmallFont);
                        // The small gray text starts where the first part ends and shares its
                        // bottom edge with the row. For example, a prefix 60 pixels wide at Left
                        // 40 puts it at x = 100.
                        PointF CommunicationType_Location = new PointF(e.Bounds.Left + SendSourceSize.Width, e.Bounds.Bottom - CommunicationSize.Height);

                        // IsVisible keeps text from being drawn for nodes outside the visible part
                        // of the tree.
                        if (Node.IsVisible)
                        {
                            e.Graphics.DrawString(SendSourceText, InterfaceTreeView.Font, ForeBrush, e.Bounds.Location);
                            e.Graphics.DrawString(CommunicationText, SmallFont, Brushes.Gray, CommunicationType_Location);
                        }
                    }
                    else if (Node.Level == 1)
                    {
                        string SendSourceText = Node.Text.Substring(0, Node.Text.IndexOf('['));
                        string CommunicationText = Node.Text.Substring(Node.Text.IndexOf('['));
                        SizeF SendSourceSize = e.Graphics.MeasureString(SendSourceText, InterfaceTreeView.Font);
                        SizeF CommunicationSize = e.Graphics.MeasureString(CommunicationText, SmallFont);
                        PointF CommunicationType_Location = new PointF(e.Bounds.Left + SendSourceSize.Width, e.Bounds.Bottom - CommunicationSize.Height);
                        if (Node.IsVisible)
                        {
                            e.Graphics.DrawString(SendSourceText, InterfaceTreeView.Font, ForeBrush, e.Bounds.Location);
                            e.Graphics.DrawString(CommunicationText, SmallFont, Brushes.Gray, CommunicationType_Location);
                        }
                        // The right edge of the gray text raises TreeViewMaxWidth. With the text
                        // placed at x = 100 and 80 pixels wide, the width becomes at least 180.
                        if (TreeViewMaxWidth < (int)(CommunicationType_Location.X + CommunicationSize.Width))
                        {
                            TreeViewMaxWidth = (int)(CommunicationType_Location.X + CommunicationSize.Width);
                        }
                    }
                }
                else if (Node.Text.Contains(':'))
                {
                    // Port rows such as "COM3:xyz" are split at the first ':'. "COM3" is drawn in
                    // the tree font, and ":xyz", colon included, in the small gray font.
                    string SendSourceText = Node.Text.Substring(0, Node.Text.IndexOf(':'));
                    string CommunicationText = Node.Text.Substring(Node.Text.IndexOf(':'));
                    SizeF SendSourceSize = e.Graphics.MeasureString(SendSourceText, InterfaceTreeView.Font);
                    SizeF CommunicationSize = e.Graphics.MeasureString(CommunicationText, SmallFont);
                    PointF CommunicationType_Location = new PointF(e.Bounds.Left + SendSourceSize.Width, e.Bounds.Bottom - CommunicationSize.Height);
                    if (Node.IsVisible)
                    {
                        e.Graphics.DrawString(SendSourceText, InterfaceTreeView.Font, ForeBrush, e.Bounds.Location);
                        e.Graphics.DrawString(CommunicationText, SmallFont, Brushes.Gray, CommunicationType_Location);
                    }
                    // Port rows set the panels' left edge. The widest port text among painted rows
                    // wins, so every panel lines up in one column.
                    if (TreeViewMaxWidth < (int)(CommunicationType_Location.X + CommunicationSize.Width))
                    {
                        TreeViewMaxWidth = (int)(CommunicationType_Location.X + CommunicationSize.Width);
                    }
                }
                else
                {
                    // Top nodes such as "COM Port" and "Ethernet" have neither '[' nor ':', so
                    // they are drawn whole and do not affect TreeViewMaxWidth.
                    if (Node.IsVisible)
                    {
                        e.Graphics.DrawString(Node.Text, InterfaceTreeView.Font, ForeBrush, e.Bounds.Location);
                    }
                }
                // Repositions every tagged control against the current rows and width. Scrolling,
                // expanding and font changes therefore move the panels with their rows.
                UpdateLocation(null, null);
            };

            // The tree is added before any flow panel. The panels call BringToFront when created
            // so that they sit above it.
            this.Controls.Add(this.InterfaceTreeView);
        }
        /// <summary>
        /// Runs AddInterface on the tree's UI thread, using Invoke when the caller is on another
        /// thread.
        /// </summary>
        public void AddInterface_invoke(string interfacename, string name)
        {
            if (InterfaceTreeView.InvokeRequired)
            {
                InterfaceTreeView.Invoke((Action)(() => AddInterface(interfacename, name)));
            }
            else
            {
                AddInterface(interfacename, name);
            }
        }
        /// <summary>
        /// Adds a port under the top node whose text equals the interface type and creates that top
        /// node on first use. A name already present is added again as another child.
        /// </summary>
        private void AddInterface(string interfacetype, string name)
        {
            // Only top nodes are searched. The return after adding keeps a second top node with
            // the same text from getting the port too.
            foreach (cTreeNode node in InterfaceTreeView.Nodes)
            {
                if (node.Text == interfacetype)
                {
                    cTreeNode InterfaceNode = new cTreeNode(name);
                    // Each node gets its own empty context menu that is tagged with the node.
                    // UpdateControls and AddModule later add their items, and the click handlers
                    // reach the node through the item tags.
                    InterfaceNode.ContextMenuStrip = new ContextMenuStrip();
                    InterfaceNode.ContextMenuStrip.Tag = InterfaceNode;
                    node.Nodes.Add(InterfaceNode);
                    return;
                }
            }
            // When no top node matched, the type node is created and its first child is added
            // right after it.
            cTreeNode CommunicationNode = new cTreeNode(interfacetype);
            CommunicationNode.ContextMenuStrip = new ContextMenuStrip();
            CommunicationNode.ContextMenuStrip.Tag = CommunicationNode;
            InterfaceTreeView.Nodes.Add(CommunicationNode);
            cTreeNode InterfaceNode1 = new cTreeNode(name);
            InterfaceNode1.ContextMenuStrip = new ContextMenuStrip();
            InterfaceNode1.ContextMenuStrip.Tag = InterfaceNode1;
            CommunicationNode.Nodes.Add(InterfaceNode1);
        }

        /// <summary>
        /// Marshals AddModule onto the tree's UI thread. The search callbacks need this because
        /// they may run on another thread.
        /// </summary>
        public void AddModule_invoke(cTreeNode node, string name)
        {
            if (InterfaceTreeView.InvokeRequired)
            {
                InterfaceTreeView.Invoke((Action)(() => AddModule(node, name)));
            }
            else
            {
                AddModule(node, name);
            }
        }
        /// <summary>
        /// Adds one module found by a search under its port node. Short names are mapped to full
        /// model names first, and names not known to ModuleNameMask are dropped silently.
        /// </summary>
        private void AddModule(cTreeNode node, string name)
        {
            // The lookup key is the text before the first '['. For example, "C7018Z[...]" has the
            // key "C7018Z".
            if (ModuleNameMask.Keys.Contains(name.Split('[')[0]))
            {
                // Replace rewrites every occurrence of the key in the name, so "C7018Z[...]"
                // becomes "CPSR-M7018ZGS[...]".
                name = name.Replace(name.Split('[')[0], ModuleNameMask[name.Split('[')[0]]);
            }
            // Only names whose prefix is now a full model name are added. Entries that map to
            // themselves pass unchanged.
            if (ModuleNameMask.Values.Contains(name.Split('[')[0]))
            {
                cTreeNode ModuleNode;
                // Modules under COM ports keep the whole reported name as their node text.
                if (node.Text.Contains("COM") == true)
                {
                    ModuleNode = new cTreeNode(name);
                }
                else
                {
                    // Ethernet module names carry extra data after '='. The text before the first
                    // '=' becomes the node text, and the text after it is stored in Info. A name
                    // without '=' makes the [1] index throw.
                    ModuleNode = new cTreeNode(name.Split('=')[0]);
                    ModuleNode.Info = name.Split('=')[1];
                    DebugForm.WriteLineTime(name??"");
                }
                ModuleNode.ContextMenuStrip = new ContextMenuStrip();
                ModuleNode.ContextMenuStrip.Tag = ModuleNode;
                // The module's menu has a single "Open" item at index 0. ClearModule removes that
                // same item from LanguageManager when it clears the port.
                ModuleNode.ContextMenuStrip.Items.Add("Open");
                LanguageManager.Add(ModuleNode.ContextMenuStrip.Items[0], "Text", new LanguageManager.Languages()
                {
                    en = "Open",
                    _default = "Open"
                });
                LanguageManager.Refresh(ModuleNode.ContextMenuStrip.Items[0]);
                ModuleNode.ContextMenuStrip.Items[0].Tag = ModuleNode;
                // This does the same as double-clicking a module. The parent port must be enabled,
                // the client index is found by name, and an IOForm is opened with the same name
                // pattern and arguments.
                ModuleNode.ContextMenuStrip.Items[0].Click += (s, e) =>
                {
                    // The menu item's Tag is the module node, so its Parent is the port. A
                    // disabled port means a COM search is still running.
                    if (((cTreeNode)((cTreeNode)((ToolStripMenuItem)s).Tag).Parent).Enabled)
                    {
                        int count = 0;
                        foreach (string interface_name in Interface_Name_List)
                        {
                            if (((cTreeNode)((ToolStripMenuItem)s).Tag).Parent.Text == interface_name || ((cTreeNode)((ToolStripMenuItem)s).Tag).Parent.Text.Split(':')[0] == interface_name)
                            {
                                break;
                            }
                            count++;
                        }
                        // The captured port node decides the branch and the form name, so a COM
                        // port's form is keyed by the port name before ':'.
                        if (node.Text.Contains("COM") == true)
                        {
                            string Form_Name = ((cTreeNode)((ToolStripMenuItem)s).Tag).Text + "::" + node.Text.Split(':')[0];
                            DiaryManager.WriteLine("[Info]::Open [" + ((cTreeNode)((ToolStripMenuItem)s).Tag).Text + ":" + node.Text.Split(':')[0] + "] Form");
                            DockContent ret = DockContectManager.OpenChildForm(typeof(IOForm), Form_Name, DockState.Document, InterfaceClients[count], (cTreeNode)((ToolStripMenuItem)s).Tag,(cButton)((cTreeNode)((cTreeNode)((ToolStripMenuItem)s).Tag).Parent).Tag, imageList1);
                            if (ret != null)
                            {
                                // The opened form is tagged with this module node, which matches
                                // what DoubleClick does.
                                ret.Tag = ModuleNode;
                            }
                        }
                        else
                        {
                            string Form_Name = ((cTreeNode)((ToolStripMenuItem)s).Tag).Text + "::" + node.Text;
                            DiaryManager.WriteLine("[Info]::Open [" + ((cTreeNode)((ToolStripMenuItem)s).Tag).Text + ":" + node.Text + "] Form");
                            DockContent ret = DockContectManager.OpenChildForm(typeof(IOForm), Form_Name, DockState.Document, InterfaceClients[count], (cTreeNode)((ToolStripMenuItem)s).Tag,(cButton)((cTreeNode)((cTreeNode)((ToolStripMenuItem)s).Tag).Parent).Tag);
                            if (ret != null)
                            {
                                ret.Tag = ModuleNode;
                            }
                        }
                    }
                    else
                    {
                        // While a search runs, only COM ports show the "searching" message. On a
                        // disabled Ethernet port the click does nothing.
                        if (node.Text.Contains("COM") == true)
                        {
                            MessageForm.Write(LanguageManager.DefaultMessages["_COM_Searching_"].GetString(), new Point(this.ParentForm.Location.X, this.ParentForm.Location.Y + this.ParentForm.Height));
                        }
                    }
                };
                // The module is added before the port's expand and enable states are applied
                // below.
                node.Nodes.Add(ModuleNode);

                // The port is expanded so that a newly found module is visible without the user
                // opening the row.
                if(node.IsExpanded == false)
                {
                    node.Expand();
                }
                // A module added during a COM search takes the port's disabled look. It is not
                // re-enabled here when the port is enabled again.
                if (node.Enabled == false)
                {
                    ModuleNode.Enabled = false;
                }
            }

        }
        /// <summary>
        /// Marshals ClearModule onto the tree's UI thread when called from another thread.
        /// </summary>
        public void ClearModule_invoke(string node)
        {
            if (InterfaceTreeView.InvokeRequired)
            {
                InterfaceTreeView.Invoke((Action)(() => ClearModule(node)));
            }
            else
            {
                ClearModule(node);
            }
        }
        /// <summary>
        /// Clears the modules of every port node, under every top node, whose text equals the given
        /// string, for example "COM3:xyz". Each search calls it before starting so that results do
        /// not pile up.
        /// </summary>
        private void ClearModule(string node)
        {
            foreach (cTreeNode InterfaceNode in InterfaceTreeView.Nodes)
            {
                foreach (cTreeNode IONode in InterfaceNode.Nodes)
                {
                    if (IONode.Text == node)
                    {
                        foreach (cTreeNode Module in IONode.Nodes)
                        {
                            // Removes each module's "Open" menu item from LanguageManager before
                            // the nodes are dropped. Item 0 is the only item AddModule creates.
                            LanguageManager.Remove(Module.ContextMenuStrip.Items[0]);
                        }
                        IONode.Nodes.Clear();
                    }
                }
            }

        }

        /// <summary>
        /// Marshals UpdateControls onto the tree's UI thread when called from another thread.
        /// </summary>
        public void UpdateControls_invoke(object sender, EventArgs e)
        {
            if (InterfaceTreeView.InvokeRequired)
            {
                InterfaceTreeView.Invoke((Action)(() => UpdateControls(sender, e)));
            }
            else
            {
                UpdateControls(sender, e);
            }
        }
        /// <summary>
        /// Builds the side controls for every port node, using its current row bounds and
        /// TreeViewMaxWidth. COM ports get a search button, a settings button and a progress bar;
        /// Ethernet ports get only a search button.
        /// </summary>
        private void UpdateControls(object sender, EventArgs e)
        {
            System.Collections.IEnumerator InterfaceNodes = InterfaceTreeView.Nodes.GetEnumerator();

            while (InterfaceNodes.MoveNext())
            {
                cTreeNode InterfaceNode = (cTreeNode)InterfaceNodes.Current;
                // Only the children of top nodes are visited, so modules never get controls of
                // their own.
                System.Collections.IEnumerator portNodes = InterfaceNode.Nodes.GetEnumerator();
                while (portNodes.MoveNext())
                {
                    cTreeNode portNode = (cTreeNode)portNodes.Current;
                    Rectangle NodeRectangle = new Rectangle(portNode.Bounds.X, portNode.Bounds.Y, portNode.Bounds.Width, portNode.Bounds.Height);

                    // NodeText[0] is the port name before the first ':'. The COM and Ethernet
                    // branches below branch on this text only, not on which top node the port sits
                    // under.
                    string[] NodeText = portNode.Text.Split(':');
                    if (NodeText[0].Contains("COM"))
                    {
                        cFlowLayoutPanel com_FlowLayoutPanel;
                        cButton com_buttonsearch;
                        cButton com_interfacesetting;
                        {
                            // The panel's Name is the port name, and its Tag is the port node.
                            // UpdateLocation and the collapse and expand handlers find it through
                            // that Tag.
                            com_FlowLayoutPanel = new cFlowLayoutPanel
                            {
                                Name = NodeText[0],
                                AutoSize = false,
                                Height = NodeRectangle.Height,
                                Left = TreeViewMaxWidth,
                                Top = InterfaceTreeView.Top + NodeRectangle.Top,
                                Tag = portNode,
                                Margin = new Padding(0),
                                Padding = new Padding(0)
                            };
                            // The button is square, with each side equal to the row height. Its
                            // DialogResult is used as state: OK means idle and shows image 0, and
                            // Cancel means a search is running and shows image 2.
                            com_buttonsearch = new cButton
                            {
                                Name = NodeText[0],
                                AutoSize = false,
                                Text = "",
                                Width = NodeRectangle.Height,
                                Height = NodeRectangle.Height,
                                Left = 0,
                                Top = 0,
                                Tag = portNode,
                                Cursor = Cursors.Hand,
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.OK,
                                BackgroundImage = imageList1.Images[0],
                                BackgroundImageLayout = ImageLayout.Stretch,
                                Margin = new Padding(0)
                            };
                            // The port node's Tag holds its search button. DoubleClick, the
                            // command line item and the opened forms reach the button through this
                            // Tag.
                            portNode.Tag = com_buttonsearch;
                            com_buttonsearch.FlatAppearance.BorderSize = 0;
                            // Starts a search when idle, or asks the service to stop when one is
                            // running. ClickStatus 0 allows the action, and 1 shows a busy message
                            // instead.
                            com_buttonsearch.Click += (ss, ev) =>
                            {
                                int count = 0;
                                cProgressBar percent_bar = null;
                                if (((cButton)ss).ClickStatus == 0)
                                {
                                    // OK means no search is running, so this branch starts one.
                                    // The else branch further down sends the stop command.
                                    if (com_buttonsearch.DialogResult == DialogResult.OK)
                                    {
                                        // DialogResult must be set before BackgroundImage. The
                                        // BackgroundImageChanged handler reads DialogResult to
                                        // choose the "Stop" label.
                                        com_buttonsearch.DialogResult = DialogResult.Cancel;
                                        com_buttonsearch.BackgroundImage = imageList1.Images[2];
                                        // Old modules are removed first, so the list shows only
                                        // what this search finds.
                                        ClearModule_invoke(portNode.Text);

                                        // Disabling the port grays its row and stops its modules
                                        // from opening until FINISH or ERROR enables it again.
                                        portNode.Enabled = false;
                                        // This finds the progress bar among the flow panels. It
                                        // must be named like this button, and the name must be in
                                        // Interface_Name_List.
                                        foreach (Control ctrl in this.Controls)
                                        {
                                            if (ctrl is cFlowLayoutPanel)
                                            {
                                                foreach (Control flowctrl in ctrl.Controls)
                                                {
                                                    foreach (string name in Interface_Name_List)
                                                    {
                                                        if (flowctrl.Name == name && com_buttonsearch.Name == name)
                                                        {
                                                            if (flowctrl is cProgressBar)
                                                            {
                                                                percent_bar = (cProgressBar)flowctrl;
                                                                percent_bar.VisualMode = cProgressBarMode.TextAndCurrProgress;
                                                                percent_bar.CustomText = "Searching...";
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        // The client is the one at the position of the button's
                                        // name in Interface_Name_List, and the loop stops at the
                                        // first match.
                                        count = 0;
                                        foreach (string interface_name in Interface_Name_List)
                                        {
                                            if (com_buttonsearch.Name == interface_name)
                                            {
                                                // A client that lost or never made its connection is
                                                // connected here, on first use.
                                                if (InterfaceClients[count].Is_Connect == false)
                                                {
                                                    InterfaceClients[count].Connect();
                                                }
                                                if (InterfaceClients[count].Is_Connect == true)
                                                {
                                                        // UsingCount goes up once per started search.
                                                        // Nothing in this handler lowers it.
                                                        InterfaceClients[count].UsingCount++;
                                                        // Each reply line from the service reaches this
                                                        // callback. It may run off the UI thread, which is
                                                        // why every control update below checks
                                                        // InvokeRequired.
                                                        InterfaceClients[count].SearchModules("startsearchmodules:" + com_buttonsearch.Name + "\n", (response) =>
                                                        {
                                                            if (response != string.Empty)
                                                            {
                                                                // The checks run in order NEW, FINISH, ERROR, EMPTY,
                                                                // so a reply containing several of these words is
                                                                // handled by the first. A NEW reply is
                                                                // "word,progress,module", for example
                                                                // "NEW,40,C7015[...]".
                                                                if (response.Contains("NEW"))
                                                                {
                                                                    string[] part = response.Split(',');
                                                                    AddModule_invoke(portNode, part[2]);
                                                                    // Field 1 is parsed as a 16-bit number and becomes
                                                                    // the bar's value. The bar's Maximum is the settings
                                                                    // total, or 100 when the port has no settings entry.
                                                                    if (percent_bar.InvokeRequired)
                                                                    {
                                                                        percent_bar.Invoke(new Action(() => percent_bar.Value = Int16.Parse(part[1])));
                                                                    }
                                                                    else
                                                                    {
                                                                        percent_bar.Value = Int16.Parse(part[1]);
                                                                    }
                                                                }
                                                                else if (response.Contains("FINISH"))
                                                                {
                                                                    // FINISH returns the button to idle. DialogResult is
                                                                    // set first, then the image, which also changes the
                                                                    // menu label back to "Search".
                                                                    if (com_buttonsearch.InvokeRequired)
                                                                    {
                                                                        com_buttonsearch.Invoke((Action)(() =>
                                                                        {
                                                                            com_buttonsearch.DialogResult = DialogResult.OK;
                                                                            com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        com_buttonsearch.DialogResult = DialogResult.OK;
                                                                        com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                    }
                                                                    // The bar switches to plain text, so "Finished!!"
                                                                    // replaces the progress display.
                                                                    if (percent_bar.InvokeRequired)
                                                                    {
                                                                        percent_bar.Invoke(new Action(() =>
                                                                        {
                                                                            percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                                            percent_bar.CustomText = "Finished!!";
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                                        percent_bar.CustomText = "Finished!!";
                                                                    }
                                                                    // The port row is enabled again on the UI thread, so
                                                                    // its modules can be opened.
                                                                    if (InterfaceTreeView.InvokeRequired)
                                                                    {
                                                                        InterfaceTreeView.Invoke((Action)(() => portNode.Enabled = true));
                                                                    }
                                                                    else
                                                                    {
                                                                        portNode.Enabled = true;
                                                                    }
                                                                }
                                                                else if (response.Contains("ERROR"))
                                                                {
                                                                    if (com_buttonsearch.InvokeRequired)
                                                                    {
                                                                        com_buttonsearch.Invoke((Action)(() =>
                                                                        {
                                                                            com_buttonsearch.DialogResult = DialogResult.OK;
                                                                            com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        com_buttonsearch.DialogResult = DialogResult.OK;
                                                                        com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                    }
                                                                    if (percent_bar.InvokeRequired)
                                                                    {
                                                                        percent_bar.Invoke(new Action(() =>
                                                                        {
                                                                            percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                                            // The bar shows "ERROR," followed by field 1 of the
                                                                            // reply. A reply with no comma makes that index
                                                                            // throw.
                                                                            percent_bar.CustomText = "ERROR," + response.Split(',')[1];
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                                        percent_bar.CustomText = "ERROR," + response.Split(',')[1];
                                                                    }
                                                                    if (InterfaceTreeView.InvokeRequired)
                                                                    {
                                                                        InterfaceTreeView.Invoke((Action)(() => portNode.Enabled = true));
                                                                    }
                                                                    else
                                                                    {
                                                                        portNode.Enabled = true;
                                                                    }
                                                                }
                                                                else if (response.Contains("EMPTY"))
                                                                {
                                                                    // EMPTY replies carry only progress in field 1. No
                                                                    // module is added for them.
                                                                    if (percent_bar.InvokeRequired)
                                                                    {
                                                                        percent_bar.Invoke(new Action(() => percent_bar.Value = Int16.Parse(response.Split(',')[1])));
                                                                    }
                                                                    else
                                                                    {
                                                                        percent_bar.Value = Int16.Parse(response.Split(',')[1]);
                                                                    }
                                                                }
                                                            }
                                                        });
                                                }
                                                else
                                                {
                                                    // If the connection cannot be made, the search never
                                                    // starts. The button goes back to idle and the bar
                                                    // shows "Excessive load".
                                                    if (com_buttonsearch.InvokeRequired)
                                                    {
                                                        com_buttonsearch.Invoke((Action)(() =>
                                                        {
                                                            com_buttonsearch.DialogResult = DialogResult.OK;
                                                            com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        com_buttonsearch.DialogResult = DialogResult.OK;
                                                        com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                    }
                                                    if (percent_bar.InvokeRequired)
                                                    {
                                                        percent_bar.Invoke((Action)(() =>
                                                        {
                                                            percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                            percent_bar.CustomText = "ERROR,Excessive load";
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                        percent_bar.CustomText = "ERROR,Excessive load";
                                                    }
                                                    // The port is enabled again, because no FINISH or
                                                    // ERROR will arrive to do it.
                                                    if (InterfaceTreeView.InvokeRequired)
                                                    {
                                                        InterfaceTreeView.Invoke((Action)(() => portNode.Enabled = true));
                                                    }
                                                    else
                                                    {
                                                        portNode.Enabled = true;
                                                    }
                                                }
                                                // After the matching name is handled, the loop
                                                // stops, so only one client gets the command.
                                                break;
                                            }
                                            count++;
                                        }
                                    }
                                    else
                                    {
                                        // The button stays disabled until the stop request is
                                        // answered with FINISH or ERROR. Those branches enable it
                                        // again, which stops repeated stop clicks.
                                        com_buttonsearch.Enabled = false;
                                        // This finds the bar in the same way as when starting, but
                                        // its text is left unchanged.
                                        foreach (Control ctrl in this.Controls)
                                        {
                                            if (ctrl is cFlowLayoutPanel)
                                            {
                                                foreach (Control flowctrl in ctrl.Controls)
                                                {
                                                    foreach (string name in Interface_Name_List)
                                                    {
                                                        if (flowctrl.Name == name && com_buttonsearch.Name == name)
                                                        {
                                                            if (flowctrl is cProgressBar)
                                                            {
                                                                percent_bar = (cProgressBar)flowctrl;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        count = 0;
                                        foreach (string interface_name in Interface_Name_List)
                                        {
                                            if (com_buttonsearch.Name == interface_name)
                                            {
                                                // Unlike starting, stopping does not try to connect.
                                                // A lost connection goes to the else branch below.
                                                if (InterfaceClients[count].Is_Connect == true)
                                                {
                                                        // The stop request uses the same reply format. Its
                                                        // callback also handles NEW and EMPTY replies that
                                                        // arrive before the stop completes.
                                                        InterfaceClients[count].SearchModules("stopsearchmodules:" + com_buttonsearch.Name + "\n", (response) =>
                                                        {
                                                            if (response != string.Empty)
                                                            {
                                                                if (response.Contains("NEW"))
                                                                {
                                                                    string[] part = response.Split(',');
                                                                    AddModule_invoke(portNode, part[2]);
                                                                    if (percent_bar.InvokeRequired)
                                                                    {
                                                                        percent_bar.Invoke(new Action(() => percent_bar.Value = Int16.Parse(part[1])));
                                                                    }
                                                                    else
                                                                    {
                                                                        percent_bar.Value = Int16.Parse(part[1]);
                                                                    }
                                                                }
                                                                else if (response.Contains("FINISH"))
                                                                {
                                                                    // Besides resetting state and image, FINISH enables
                                                                    // the button again that was disabled when the stop
                                                                    // was requested.
                                                                    if (com_buttonsearch.InvokeRequired)
                                                                    {
                                                                        com_buttonsearch.Invoke((Action)(() =>
                                                                        {
                                                                            com_buttonsearch.DialogResult = DialogResult.OK;
                                                                            com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                            com_buttonsearch.Enabled = true;
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        com_buttonsearch.DialogResult = DialogResult.OK;
                                                                        com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                        com_buttonsearch.Enabled = true;
                                                                    }
                                                                    if (percent_bar.InvokeRequired)
                                                                    {
                                                                        percent_bar.Invoke(new Action(() =>
                                                                        {
                                                                            percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                                            percent_bar.CustomText = "Finished!!";
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                                        percent_bar.CustomText = "Finished!!";
                                                                    }
                                                                    if (InterfaceTreeView.InvokeRequired)
                                                                    {
                                                                        InterfaceTreeView.Invoke((Action)(() => portNode.Enabled = true));
                                                                    }
                                                                    else
                                                                    {
                                                                        portNode.Enabled = true;
                                                                    }
                                                                }
                                                                else if (response.Contains("ERROR"))
                                                                {
                                                                    // ERROR after a stop also enables the button again,
                                                                    // so the user is not left with a dead control.
                                                                    if (com_buttonsearch.InvokeRequired)
                                                                    {
                                                                        com_buttonsearch.Invoke((Action)(() =>
                                                                        {
                                                                            com_buttonsearch.DialogResult = DialogResult.OK;
                                                                            com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                            com_buttonsearch.Enabled = true;
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        com_buttonsearch.DialogResult = DialogResult.OK;
                                                                        com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                        com_buttonsearch.Enabled = true;
                                                                    }
                                                                    if (percent_bar.InvokeRequired)
                                                                    {
                                                                        percent_bar.Invoke(new Action(() =>
                                                                        {
                                                                            percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                                            percent_bar.CustomText = "ERROR," + response.Split(',')[1];
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        percent_bar.VisualMode = cProgressBarMode.CustomText;
                                                                        percent_bar.CustomText = "ERROR," + response.Split(',')[1];
                                                                    }
                                                                    if (InterfaceTreeView.InvokeRequired)
                                                                    {
                                                                        InterfaceTreeView.Invoke((Action)(() => portNode.Enabled = true));
                                                                    }
                                                                    else
                                                                    {
                                                                        portNode.Enabled = true;
                                                                    }
                                                                }
                                                                else if (response.Contains("EMPTY"))
                                                                {
                                                                    // Progress updates still apply while the stop is
                                                                    // pending.
                                                                    if (percent_bar.InvokeRequired)
                                                                    {
                                                                        percent_bar.Invoke(new Action(() => percent_bar.Value = Int16.Parse(response.Split(',')[1])));
                                                                    }
                                                                    else
                                                                    {
                                                                        percent_bar.Value = Int16.Parse(response.Split(',')[1]);
                                                                    }
                                                                }
                                                            }
                                                        });
                                                }
                                                else
                                                {
                                                    // With no connection no search runs: the button
                                                    // returns to its idle state.
                                                    com_buttonsearch.DialogResult = DialogResult.OK;
                                                    com_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                    com_buttonsearch.Enabled = true;
                                                    portNode.Enabled = true;
                                                }
                                                break;
                                            }
                                            count++;
                                        }
                                    }
                                }
                                else if (((cButton)ss).ClickStatus == 1)
                                {
                                    // ClickStatus 1 means the button is busy. The user sees the
                                    // busy message below the parent form, and no command is sent.
                                    MessageForm.Write(LanguageManager.DefaultMessages["_COM_BUSY_"].GetString(), new Point(this.ParentForm.Location.X, this.ParentForm.Location.Y + this.ParentForm.Height));
                                }
                            };
                            // The port's first menu item follows the search button. It takes the
                            // button's image and shows "Search" when idle or "Stop" while a search
                            // runs. The item is added further down, before any click can change
                            // the image.
                            com_buttonsearch.BackgroundImageChanged += (ss, ev) =>
                            {
                                portNode.ContextMenuStrip.Items[0].Image = ((cButton)ss).BackgroundImage;
                                // DialogResult already holds the new state at this point, because
                                // every toggle assigns it before the image.
                                if (com_buttonsearch.DialogResult == DialogResult.OK)
                                {
                                    LanguageManager.GetLanguages(portNode.ContextMenuStrip.Items[0], "Text").en = "Search";
                                    LanguageManager.GetLanguages(portNode.ContextMenuStrip.Items[0], "Text")._default = "Search";
                                    LanguageManager.Refresh(portNode.ContextMenuStrip.Items[0]);
                                }
                                else
                                {
                                    LanguageManager.GetLanguages(portNode.ContextMenuStrip.Items[0], "Text").en = "Stop";
                                    LanguageManager.GetLanguages(portNode.ContextMenuStrip.Items[0], "Text")._default = "Stop";
                                    LanguageManager.Refresh(portNode.ContextMenuStrip.Items[0]);
                                }
                            };
                            // The settings button has the same square size as the search button
                            // and shows image 3.
                            com_interfacesetting = new cButton
                            {
                                Name = NodeText[0],
                                AutoSize = false,
                                Text = "",
                                Width = NodeRectangle.Height,
                                Height = NodeRectangle.Height,
                                Left = 0,
                                Top = 0,
                                Tag = portNode,
                                Cursor = Cursors.Hand,
                                TextAlign = ContentAlignment.MiddleCenter,
                                BackgroundImage = imageList1.Images[3],
                                BackgroundImageLayout = ImageLayout.Stretch,
                                Margin = new Padding(0)
                            };
                            com_interfacesetting.FlatAppearance.BorderSize = 0;
                            // Opens the settings dialog for this port. When the user accepts, the
                            // settings are stored, the total is recomputed, the bar's Maximum is
                            // updated, and setinterface is sent over the shared query client.
                            com_interfacesetting.Click += (ss, ev) =>
                             {
                                 cProgressBar percent_bar = null;
                                 int count = 0;
                                 // Nothing happens unless the shared query client is connected.
                                 if (InterfaceClient.Is_Connect == true)
                                 {
                                     foreach (Control ctrl in this.Controls)
                                     {
                                         if (ctrl is cFlowLayoutPanel)
                                         {
                                             foreach (Control flowctrl in ctrl.Controls)
                                             {
                                                 foreach (string name in Interface_Name_List)
                                                 {
                                                     if (flowctrl.Name == name && com_interfacesetting.Name == name)
                                                     {
                                                         if (flowctrl is cProgressBar)
                                                         {
                                                             percent_bar = (cProgressBar)flowctrl;
                                                         }
                                                     }
                                                 }
                                             }
                                         }
                                     }
                                     count = 0;
                                     // The loop does not break, so each position in
                                     // Interface_Name_List holding this name opens the dialog.
                                     // That index also selects the settings entry.
                                     foreach (string interface_name in Interface_Name_List)
                                     {
                                         if (interface_name == com_interfacesetting.Name)
                                         {
                                             // The dialog is placed at the location of this
                                             // panel's fourth ancestor. It starts with the port's
                                             // stored settings array.
                                             Interface_Settings InterfaceSetting = new Interface_Settings
                                             {
                                                 Text = "Interface " + com_interfacesetting.Name + " configuration",
                                                 StartPosition = FormStartPosition.Manual,
                                                 Location = this.Parent.Parent.Parent.Parent.Location,
                                                 Settings = Interface_Settings_List[count]
                                             };
                                             StyleManager.ApplyFont(InterfaceSetting);
                                             StyleManager.ApplyForeColor(InterfaceSetting);
                                             StyleManager.ApplyBackColor(InterfaceSetting);
                                             // ShowDialog blocks until the dialog closes. Only an
                                             // OK result changes anything.
                                             InterfaceSetting.ShowDialog();
                                             if (InterfaceSetting.DialogResult == DialogResult.OK)
                                             {
                                                 // The new array replaces the stored one, and
                                                 // everything below reads the stored entry.
                                                 Interface_Settings_List[count] = InterfaceSetting.Settings;
                                                 UInt32 CH_Count = Convert.ToUInt32(InterfaceSetting.Settings[1], 16) - Convert.ToUInt32(InterfaceSetting.Settings[0], 16) + 1;
                                                 int PositiveWord_Count = BitsLookup.BitsCount(Convert.ToUInt32(InterfaceSetting.Settings[2], 16));
                                                 int NegativeWord_Count = BitsLookup.BitsCount(Convert.ToUInt32(InterfaceSetting.Settings[3], 16));
                                                 int DigitalInput_Count = BitsLookup.BitsCount(Convert.ToUInt32(InterfaceSetting.Settings[4], 16));
                                                 int DigitalOutput_Count = BitsLookup.BitsCount(Convert.ToUInt32(InterfaceSetting.Settings[5], 16));
                                                 // The total uses the same formula as in the Shown
                                                 // handler, so the count always matches the saved
                                                 // fields.
                                                 UInt32 TotalCount = CH_Count * (UInt32)PositiveWord_Count * (UInt32)NegativeWord_Count * (UInt32)DigitalInput_Count * (UInt32)DigitalOutput_Count;
                                                 Interface_Settings_Count[count] = TotalCount;
                                                 // The bar's Maximum is set from the new total, so
                                                 // later progress values are measured against it.
                                                 percent_bar.Maximum = (int)Interface_Settings_Count[count];
                                                 string Reply = "";
                                                 // Sends the port name followed by seven settings
                                                 // fields, comma-separated. The reply is stored in
                                                 // Reply but not inspected.
                                                 InterfaceClient.SendData("setinterface:" + com_interfacesetting.Name + "," + Interface_Settings_List[count][0] + "," + Interface_Settings_List[count][1] + "," + Interface_Settings_List[count][2] + "," + Interface_Settings_List[count][3] + "," + Interface_Settings_List[count][4] + "," + Interface_Settings_List[count][5] + "," + Interface_Settings_List[count][6] + "\n", ref Reply);

                                             }
                                         }
                                         count++;
                                     }
                                 }
                             };

                            // This finds the port's position in Interface_Name_List. It ends past
                            // the last entry when the name is absent.
                            int settings_index = 0;
                            foreach (string interface_name in Interface_Name_List)
                            {
                                if (NodeText[0] == interface_name)
                                {
                                    break;
                                }
                                settings_index++;
                            }
                            // Fixed 150 px wide. Its Maximum is the total computed from this
                            // port's settings, or 100 when they could not be read.
                            cProgressBar com_progressbar = new cProgressBar
                            {
                                Name = NodeText[0],
                                Value = 0,
                                Width = 150,
                                Maximum = settings_index < Interface_Settings_Count.Count ? (int)Interface_Settings_Count[settings_index] : 100,
                                Height = NodeRectangle.Height,
                                Tag = portNode,
                                Left = 0,
                                Top = 0,
                                Margin = new Padding(0),
                                Style = ProgressBarStyle.Continuous,
                                VisualMode = cProgressBarMode.CustomText,
                                CustomText = "...",
                                TextFont = new Font("微軟正黑體", 9.0f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)))
                            };

                            // The menu was created empty by AddInterface, so this item is index 0.
                            // The BackgroundImageChanged handler relies on that index.
                            portNode.ContextMenuStrip.Items.Add("Search");
                            LanguageManager.Add(portNode.ContextMenuStrip.Items[0], "Text", new LanguageManager.Languages()
                            {
                                en = "Search",
                                _default = "Search"
                            });
                            LanguageManager.Refresh(portNode.ContextMenuStrip.Items[0]);
                            portNode.ContextMenuStrip.Items[0].Tag = portNode;
                            portNode.ContextMenuStrip.Items[0].Image = imageList1.Images[0];
                            // Choosing Search from the menu runs the same click handler as the
                            // button.
                            portNode.ContextMenuStrip.Items[0].Click += (s, ne) =>
                            {
                                com_buttonsearch.PerformClick();
                            };
                            // Settings becomes item 1 and reuses the settings button's click
                            // handler.
                            portNode.ContextMenuStrip.Items.Add("Settings");
                            LanguageManager.Add(portNode.ContextMenuStrip.Items[1], "Text", new LanguageManager.Languages()
                            {
                                en = "Settings",
                                _default = "Settings"
                            });
                            LanguageManager.Refresh(portNode.ContextMenuStrip.Items[1]);
                            portNode.ContextMenuStrip.Items[1].Tag = portNode;
                            portNode.ContextMenuStrip.Items[1].Image = imageList1.Images[3];
                            portNode.ContextMenuStrip.Items[1].Click += (s, ne) =>
                            {
                                com_interfacesetting.PerformClick();
                            };

                            // Command Line is item 2. It opens a CommandLineForm for the port,
                            // using the same client lookup as for modules.
                            portNode.ContextMenuStrip.Items.Add("Command Line");
                            LanguageManager.Add(portNode.ContextMenuStrip.Items[2], "Text", new LanguageManager.Languages()
                            {
                                en = "Command Line",
                                _default = "Command Line"
                            });
                            LanguageManager.Refresh(portNode.ContextMenuStrip.Items[2]);
                            portNode.ContextMenuStrip.Items[2].Tag = portNode;
                            portNode.ContextMenuStrip.Items[2].Click += (s, ne) =>
                            {
                                int count = 0;
                                foreach (string name in Interface_Name_List)
                                {
                                    // Resolves the client index the same way as the module
                                    // lookups: the name the node text holds whole or before ':'.
                                    if (((cTreeNode)((ToolStripMenuItem)s).Tag).Text == name || ((cTreeNode)((ToolStripMenuItem)s).Tag).Text.Split(':')[0] == name)
                                    {
                                        break;
                                    }
                                    count++;
                                }
                                // Only port text containing "COM" opens the form in this handler.
                                if (((cTreeNode)((ToolStripMenuItem)s).Tag).Text.Contains("COM") == true)
                                {
                                    string Form_Name = "Command Line::" + ((cTreeNode)((ToolStripMenuItem)s).Tag).Text;
                                    DiaryManager.WriteLine("[Info]::Open [Command Line:" + ((cTreeNode)((ToolStripMenuItem)s).Tag).Text + "] Form");
                                    // The form gets the port's client, its node, the search button
                                    // from the node's Tag, and the image list. Its name is
                                    // "Command Line::" plus the port text.
                                    DockContent ret = DockContectManager.OpenChildForm(typeof(CommandLineForm), Form_Name, DockState.Document, InterfaceClients[count], (cTreeNode)((ToolStripMenuItem)s).Tag,(cButton)((cTreeNode)((ToolStripMenuItem)s).Tag).Tag,imageList1);
                                }
                            };

                            // The order of adding sets the order on screen: search, settings,
                            // progress bar.
                            com_FlowLayoutPanel.Controls.Add(com_buttonsearch);
                            com_FlowLayoutPanel.Controls.Add(com_interfacesetting);
                            com_FlowLayoutPanel.Controls.Add(com_progressbar);
                            this.Controls.Add(com_FlowLayoutPanel);
                            // The starting width is the sum of the three controls plus one pixel.
                            // AutoSize with GrowAndShrink then keeps the panel sized to its
                            // contents.
                            com_FlowLayoutPanel.Width = com_buttonsearch.Width + com_interfacesetting.Width + com_progressbar.Width + 1;
                            com_FlowLayoutPanel.AutoSize = true;
                            com_FlowLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                            // The tree fills the form, so the panel must be brought to the front
                            // to be drawn and clicked above it.
                            com_FlowLayoutPanel.BringToFront();
                            // FormMaxWidth tracks the rightmost panel plus a 50 pixel margin.
                            if (com_FlowLayoutPanel.Right + 50 > FormMaxWidth)
                            {
                                FormMaxWidth = com_FlowLayoutPanel.Right + 50;
                            }
                        }
                    }
                    else if (NodeText[0].Contains("Ethernet"))
                    {
                        cFlowLayoutPanel eth_FlowLayoutPanel;
                        cButton eth_buttonsearch;
                        {
                            // The Ethernet panel holds only a search button. It uses the same
                            // placement rules as the COM panel.
                            eth_FlowLayoutPanel = new cFlowLayoutPanel
                            {
                                Name = NodeText[0],
                                AutoSize = false,
                                Height = NodeRectangle.Height,
                                Left = TreeViewMaxWidth,
                                Top = InterfaceTreeView.Top + NodeRectangle.Top,
                                Tag = portNode,
                                Margin = new Padding(0),
                                Padding = new Padding(0)
                            };
                            // The button's Name is the port's whole text, which is how Ethernet
                            // ports are stored in Interface_Name_List. The client lookup below
                            // matches on it.
                            eth_buttonsearch = new cButton
                            {
                                Name = portNode.Text,
                                AutoSize = false,
                                Text = "",
                                Width = NodeRectangle.Height,
                                Height = NodeRectangle.Height,
                                Left = 0,
                                Top = 0,
                                Tag = portNode,
                                Cursor = Cursors.Hand,
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.OK,
                                BackgroundImage = imageList1.Images[0],
                                BackgroundImageLayout = ImageLayout.Stretch,
                                Margin = new Padding(0)
                            };
                            // The button is stored in the port node's Tag, as for COM ports, so
                            // double-click and the command line form can reach it.
                            portNode.Tag = eth_buttonsearch;
                            eth_buttonsearch.FlatAppearance.BorderSize = 0;
                            // Each click, start or stop, first runs "arp -d" through cmd.exe,
                            // which deletes entries from the ARP cache. Failures to start it are
                            // swallowed, so the click goes on either way.
                            eth_buttonsearch.Click += (ss, ev) =>
                            {
                                try
                                {
                                    Process.Start(new ProcessStartInfo()
                                    {
                                        FileName = "cmd.exe",
                                        Arguments = $@"/c arp -d",
                                        Verb = "runas",
                                        CreateNoWindow = true,
                                        UseShellExecute = false,
                                    });
                                }
                                catch
                                {
                                }
                                // OK means idle, so a search starts. Otherwise the else branch
                                // only resets the button; no stop command is sent for Ethernet.
                                if (eth_buttonsearch.DialogResult == DialogResult.OK)
                                {
                                    // NodeText[1] is the text after the first ':'. A port text
                                    // with no ':' makes this index throw.
                                    DiaryManager.WriteLine("[Info]::Begin UDP Search for IP:" + NodeText[1]);
                                    eth_buttonsearch.DialogResult = DialogResult.Cancel;
                                    eth_buttonsearch.BackgroundImage = imageList1.Images[2];
                                    // Old modules are removed first. Unlike COM, the port row is
                                    // not disabled, so modules stay openable during the search.
                                    ClearModule_invoke(portNode.Text);
                                    int count = 0;
                                    foreach (string interface_name in Interface_Name_List)
                                    {
                                        if (eth_buttonsearch.Name == interface_name)
                                        {
                                            // A client that is not connected is connected first.
                                            // If that fails, nothing resets the button, and a
                                            // second click only returns it to idle.
                                            if (InterfaceClients[count].Is_Connect == false)
                                            {
                                                InterfaceClients[count].Connect();
                                            }
                                            if (InterfaceClients[count].Is_Connect == true)
                                            {
                                                    // As with COM, UsingCount is raised once per started
                                                    // search.
                                                    InterfaceClients[count].UsingCount++;
                                                    InterfaceClients[count].SearchModules("startsearchmodules:" + eth_buttonsearch.Name + "\n", (response) =>
                                                    {
                                                        if (response != string.Empty)
                                                        {
                                                            // A NEW reply adds a module from field 2. AddModule
                                                            // needs an '=' in that name for Ethernet ports. No
                                                            // progress is shown, because Ethernet panels have no
                                                            // bar.
                                                            if (response.Contains("NEW"))
                                                            {
                                                                string[] part = response.Split(',');
                                                                AddModule_invoke(portNode, part[2]);
                                                            }
                                                            else if (response.Contains("FINISH"))
                                                            {
                                                                // FINISH and ERROR are logged with the IP text and
                                                                // then reset the button.
                                                                DiaryManager.WriteLine("[Info]::Finished UDP Search for IP:" + NodeText[1]);
                                                                if (eth_buttonsearch.InvokeRequired)
                                                                {
                                                                    eth_buttonsearch.Invoke((Action)(() =>
                                                                    {
                                                                        eth_buttonsearch.DialogResult = DialogResult.OK;
                                                                        eth_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                    }));
                                                                }
                                                                else
                                                                {
                                                                    eth_buttonsearch.DialogResult = DialogResult.OK;
                                                                    eth_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                }
                                                                if (InterfaceTreeView.InvokeRequired)
                                                                {
                                                                    InterfaceTreeView.Invoke((Action)(() => portNode.Enabled = true));
                                                                }
                                                                else
                                                                {
                                                                    portNode.Enabled = true;
                                                                }
                                                            }
                                                            else if (response.Contains("ERROR"))
                                                            {
                                                                DiaryManager.WriteLine("[Error]::Finished UDP Search for IP:" + NodeText[1]);
                                                                if (eth_buttonsearch.InvokeRequired)
                                                                {
                                                                    eth_buttonsearch.Invoke((Action)(() =>
                                                                    {
                                                                        eth_buttonsearch.DialogResult = DialogResult.OK;
                                                                        eth_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                    }));
                                                                }
                                                                else
                                                                {
                                                                    eth_buttonsearch.DialogResult = DialogResult.OK;
                                                                    eth_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                }
                                                                if (InterfaceTreeView.InvokeRequired)
                                                                {
                                                                    InterfaceTreeView.Invoke((Action)(() => portNode.Enabled = true));
                                                                }
                                                                else
                                                                {
                                                                    portNode.Enabled = true;
                                                                }
                                                            }
                                                            else if (response.Contains("EMPTY"))
                                                            {
                                                            }
                                                            else if (response.Contains("BUSY"))
                                                            {
                                                                // BUSY shows a message below the parent form and
                                                                // returns the button to idle, so the user can try
                                                                // again.
                                                                MessageForm.Write(LanguageManager.DefaultMessages["_Ethernet_BUSY_"].GetString(), new Point(this.ParentForm.Location.X, this.ParentForm.Location.Y + this.ParentForm.Height));
                                                                if (eth_buttonsearch.InvokeRequired)
                                                                {
                                                                    eth_buttonsearch.Invoke((Action)(() =>
                                                                    {
                                                                        eth_buttonsearch.DialogResult = DialogResult.OK;
                                                                        eth_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                    }));
                                                                }
                                                                else
                                                                {
                                                                    eth_buttonsearch.DialogResult = DialogResult.OK;
                                                                    eth_buttonsearch.BackgroundImage = imageList1.Images[0];
                                                                }
                                                                if (InterfaceTreeView.InvokeRequired)
                                                                {
                                                                    InterfaceTreeView.Invoke((Action)(() => portNode.Enabled = true));
                                                                }
                                                                else
                                                                {
                                                                    portNode.Enabled = true;
                                                                }
                                                            }
                                                        }
                                                    });
                                            }
                                            break;
                                        }
                                        count++;
                                    }
                                }
                                else
                                {
                                    // Clicking while searching only returns the button to idle. No
                                    // stop command is sent.
                                    eth_buttonsearch.DialogResult = DialogResult.OK;
                                    eth_buttonsearch.BackgroundImage = imageList1.Images[0];
                                }
                            };
                            // Item 0 of the port's menu follows the search button's image. It
                            // shows "Search" through LanguageManager when idle and "Stop"
                            // otherwise.
                            eth_buttonsearch.BackgroundImageChanged += (ss, ev) =>
                            {
                                portNode.ContextMenuStrip.Items[0].Image = ((cButton)ss).BackgroundImage;
                                if (eth_buttonsearch.DialogResult == DialogResult.OK)
                                {
                                    // The label update runs on the menu's thread when needed,
                                    // because this handler can fire from a search callback.
                                    if (portNode.ContextMenuStrip.InvokeRequired)
                                    {
                                        portNode.ContextMenuStrip.Invoke((Action)(() =>
                                        {
                                            LanguageManager.GetLanguages(portNode.ContextMenuStrip.Items[0], "Text").en = "Search";
                                            LanguageManager.GetLanguages(portNode.ContextMenuStrip.Items[0], "Text")._default = "Search";
                                            LanguageManager.Refresh(portNode.ContextMenuStrip.Items[0]);
                                        }));
                                    }
                                    else
                                    {
                                        LanguageManager.GetLanguages(portNode.ContextMenuStrip.Items[0], "Text").en = "Search";
                                        LanguageManager.GetLanguages(portNode.ContextMenuStrip.Items[0], "Text")._default = "Search";
                                        LanguageManager.Refresh(portNode.ContextMenuStrip.Items[0]);
                                    }
                                }
                                else
                                {
                                    // "Stop" is written straight to Text without LanguageManager.
                                    // The next idle state restores the localized "Search" label.
                                    portNode.ContextMenuStrip.Items[0].Text = "Stop";
                                }
                            };
                            // The menu was empty, so Search is item 0, which the image handler
                            // above expects. It runs the same handler as the button.
                            portNode.ContextMenuStrip.Items.Add("Search");
                            LanguageManager.Add(portNode.ContextMenuStrip.Items[0], "Text", new LanguageManager.Languages()
                            {
                                en = "Search",
                                _default = "Search"
                            });
                            LanguageManager.Refresh(portNode.ContextMenuStrip.Items[0]);
                            portNode.ContextMenuStrip.Items[0].Tag = portNode;
                            portNode.ContextMenuStrip.Items[0].Image = imageList1.Images[0];
                            portNode.ContextMenuStrip.Items[0].Click += (s, ne) =>
                            {
                                eth_buttonsearch.PerformClick();
                            };
                            // Command Line is item 1 for Ethernet ports. It uses the same client
                            // lookup as for COM ports.
                            portNode.ContextMenuStrip.Items.Add("Command Line");
                            LanguageManager.Add(portNode.ContextMenuStrip.Items[1], "Text", new LanguageManager.Languages()
                            {
                                en = "Command Line",
                                _default = "Command Line"
                            });
                            LanguageManager.Refresh(portNode.ContextMenuStrip.Items[1]);
                            portNode.ContextMenuStrip.Items[1].Tag = portNode;
                            portNode.ContextMenuStrip.Items[1].Click += (s, ne) =>
                            {
                                int count = 0;
                                foreach (string name in Interface_Name_List)
                                {
                                    if (((cTreeNode)((ToolStripMenuItem)s).Tag).Text == name || ((cTreeNode)((ToolStripMenuItem)s).Tag).Text.Split(':')[0] == name)
                                    {
                                        break;
                                    }
                                    count++;
                                }
                                // This checks for "Ethernet" in the port text. No image list is
                                // passed to this form.
                                if (((cTreeNode)((ToolStripMenuItem)s).Tag).Text.Contains("Ethernet") == true)
                                {
                                    string Form_Name = "Command Line::" + ((cTreeNode)((ToolStripMenuItem)s).Tag).Text;
                                    DiaryManager.WriteLine("[Info]::Open [Command Line:" + ((cTreeNode)((ToolStripMenuItem)s).Tag).Text + "] Form");
                                    DockContent ret = DockContectManager.OpenChildForm(typeof(CommandLineForm), Form_Name, DockState.Document, InterfaceClients[count], (cTreeNode)((ToolStripMenuItem)s).Tag,(cButton)((cTreeNode)((ToolStripMenuItem)s).Tag).Tag);
                                }
                            };

                            eth_FlowLayoutPanel.Controls.Add(eth_buttonsearch);
                            this.Controls.Add(eth_FlowLayoutPanel);
                            // The panel starts one pixel wider than its button, and AutoSize then
                            // keeps it sized to the button.
                            eth_FlowLayoutPanel.Width = eth_buttonsearch.Width + 1;
                            eth_FlowLayoutPanel.AutoSize = true;
                            eth_FlowLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                            eth_FlowLayoutPanel.BringToFront();
                            // The FormMaxWidth rule is the same as for COM panels.
                            if (eth_FlowLayoutPanel.Right + 50 > FormMaxWidth)
                            {
                                FormMaxWidth = eth_FlowLayoutPanel.Right + 50;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves and resizes every control whose Tag is a cTreeNode so it matches that node's
        /// current row. DrawNode calls it on every node paint, and each property is assigned only
        /// when its value differs.
        /// </summary>
        public void UpdateLocation(object sender, EventArgs e)
        {
            foreach (Control ctrl in this.Controls)
            {
                // Controls without a cTreeNode tag, such as the tree itself, are skipped.
                cTreeNode node = ctrl.Tag as cTreeNode;
                if (node != null)
                {
                    Rectangle NodeRectangle = new Rectangle(node.Bounds.X, node.Bounds.Y, node.Bounds.Width, node.Bounds.Height);
                    // Loose buttons, progress bars and labels get the row's height and top. Only
                    // flow panels are moved sideways.
                    if (ctrl is cButton)
                    {
                        if (ctrl.Height != NodeRectangle.Height)
                        {
                            ctrl.Height = NodeRectangle.Height;
                        }
                        if (ctrl.Top != InterfaceTreeView.Top + NodeRectangle.Top)
                        {
                            ctrl.Top = InterfaceTreeView.Top + NodeRectangle.Top;
                        }
                    }
                    else if (ctrl is cProgressBar)
                    {
                        if (ctrl.Height != NodeRectangle.Height)
                        {
                            ctrl.Height = NodeRectangle.Height;
                        }
                        if (ctrl.Top != InterfaceTreeView.Top + NodeRectangle.Top)
                        {
                            ctrl.Top = InterfaceTreeView.Top + NodeRectangle.Top;
                        }
                    }
                    else if (ctrl is cLabel)
                    {
                        if (ctrl.Height != NodeRectangle.Height)
                        {
                            ctrl.Height = NodeRectangle.Height;
                        }
                        if (ctrl.Top != InterfaceTreeView.Top + NodeRectangle.Top)
                        {
                            ctrl.Top = InterfaceTreeView.Top + NodeRectangle.Top;
                        }
                    }
                    else if (ctrl is cFlowLayoutPanel)
                    {
                        if (ctrl.Height != NodeRectangle.Height)
                        {
                            ctrl.Height = NodeRectangle.Height;
                        }
                        if (ctrl.Top != InterfaceTreeView.Top + NodeRectangle.Top)
                        {
                            ctrl.Top = InterfaceTreeView.Top + NodeRectangle.Top;
                        }
                        // The panel's Left follows TreeViewMaxWidth, so all panels shift together
                        // when the measured text width changes.
                        if (ctrl.Left != TreeViewMaxWidth)
                        {
                            ctrl.Left = TreeViewMaxWidth;
                        }
                        // Every child takes the row height, and buttons also take it as their
                        // width, so they stay square when the font changes the row height.
                        foreach (Control flowctrl in ctrl.Controls)
                        {
                            if (flowctrl.Height != NodeRectangle.Height)
                            {
                                flowctrl.Height = NodeRectangle.Height;
                            }
                            if (flowctrl is cButton)
                            {
                                if (flowctrl.Width != NodeRectangle.Height)
                                {
                                    flowctrl.Width = NodeRectangle.Height;
                                }
                            }

                        }
                        // FormMaxWidth is raised with the same rule used when the panels were
                        // created.
                        if (ctrl.Right + 50 > FormMaxWidth)
                        {
                            FormMaxWidth = ctrl.Right + 50;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // The components container holds imageList1, so it is disposed along with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Loads the image list from the form's resources and sets the form's size and names. The
        /// keys give the image meanings used by index: 0 start, 1 timeout, 2 stop, 3 setting, 4
        /// start_disable.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Interface));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "start.png");
            this.imageList1.Images.SetKeyName(1, "timeout.png");
            this.imageList1.Images.SetKeyName(2, "stop.png");
            this.imageList1.Images.SetKeyName(3, "setting.png");
            this.imageList1.Images.SetKeyName(4, "start_disable.png");
            // 
            // Interface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(715, 509);
            this.Name = "Interface";
            this.Text = "Interface";
            this.ResumeLayout(false);
        }
    }
}
