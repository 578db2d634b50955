/*
 * Sets up a borderless main window that the user can drag by its top strip and resize from a
 * 10-pixel band along its edges. On construction it starts the ScanKernel.exe process and connects
 * a TCP client to it on the local machine. It then opens the docked Interface and Detail pages and
 * registers menu texts for translation. The menus rearrange the document pages, open the style
 * page and an About box, switch language and open the diary. On closing, it sends "exit" over the
 * client and kills the kernel process if it is still running.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using WeifenLuo.WinFormsUI.Docking;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms.VisualStyles;

namespace WelvaTro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Ends the mouse capture that the pressed control holds, so a faked caption press can
        /// start the system move loop.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// Sends a window message and waits for it to be handled; used to post a non-client
        /// left-button press to this form.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        /// <summary>
        /// Set by the constructor when the argument string contains "ShowKernel"; it decides
        /// whether the kernel process gets a console window.
        /// </summary>
        public bool Is_Show_Kernel = false;

        /// <summary>
        /// Client connected to the kernel process; set to null once shutdown has sent "exit" and
        /// closed it, so shutdown does not repeat that step.
        /// </summary>
        private TCPClientNoBlock MainClient = null;

        /// <summary>
        /// Kernel process started in the constructor; killed on close if it has not exited by then.
        /// </summary>
        private Process KernelProcess =  null;
        /// <summary>The page controls hidden for a drag, shown again when it ends.</summary>
        private List<Control> ResizeHidden = new List<Control>();

        /// <summary>
        /// Non-client left-button-down message; sent with HTCAPTION to make a press on a panel act
        /// like a press on a title bar.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 161;
        private const int HTCAPTION = 2;

        /// <summary>
        /// Gives the borderless form resize edges by rewriting hit-test results. Other messages
        /// pass straight to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Hit-test codes returned for each edge and corner; Windows then shows the matching
            // resize cursor and starts a resize drag.
            const int HTLEFT = 10;
            const int HTRIGHT = 11;
            const int HTTOP = 12;
            const int HTTOPLEFT = 13;
            const int HTTOPRIGHT = 14;
            const int HTBOTTOM = 15;
            const int HTBOTTOMLEFT = 16;
            const int HTBOTTOMRIGHT = 17;

            // Only the hit-test message is changed; every other message takes the else branch.
            if (m.Msg == 0x84)  // WM_NCHITTEST
            {
                // The base handler runs first so that points outside the edge band keep the result
                // it sets.
                base.WndProc(ref m);
                // The cursor position is taken in client coordinates so it can be compared with
                // ClientSize.
                var cursor = PointToClient(Cursor.Position);

                // Corners are tested before plain edges so a point near two edges counts as the
                // corner. With ClientSize 1292x581 and the cursor at (1285, 575), X is at least
                // 1282 and Y is at least 571, so the result is HTBOTTOMRIGHT.
                if (cursor.X <= 10 && cursor.Y <= 10)
                    m.Result = (IntPtr)HTTOPLEFT;
                else if (cursor.X >= ClientSize.Width - 10 && cursor.Y <= 10)
                    m.Result = (IntPtr)HTTOPRIGHT;
                else if (cursor.X <= 10 && cursor.Y >= ClientSize.Height - 10)
                    m.Result = (IntPtr)HTBOTTOMLEFT;
                else if (cursor.X >= ClientSize.Width - 10 && cursor.Y >= ClientSize.Height - 10)
                    m.Result = (IntPtr)HTBOTTOMRIGHT;
                else if (cursor.X <= 10)
                    m.Result = (IntPtr)HTLEFT;
                else if (cursor.X >= ClientSize.Width - 10)
                    m.Result = (IntPtr)HTRIGHT;
                else if (cursor.Y <= 10)
                    m.Result = (IntPtr)HTTOP;
                else if (cursor.Y >= ClientSize.Height - 10)
                    m.Result = (IntPtr)HTBOTTOM;
            }
            else
                base.WndProc(ref m);
        }

        /// <summary>
        /// Lets the user drag the window by the panel that holds the menu strip, because the form
        /// has no title bar.
        /// </summary>
        private void Panel1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                // The system drags the window as if its title bar were pressed. Capture has to be
                // released first, or the panel keeps the mouse and the move loop never starts.
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }
        /// <summary>
        /// Does the same caption drag as Panel1_MouseDown, for the top strip that holds the logo,
        /// menu panel and exit button.
        /// </summary>
        private void Panel2_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }
        
        /// <summary>
        /// Builds the window, starts the kernel and the client, opens the first pages and wires
        /// every handler. Steps that use the docking manager, the language manager or the kernel
        /// depend on the order they run in here.
        /// </summary>
        public MainForm(string argstr)
        {
            InitializeComponent();
            // Any occurrence of the substring turns the flag on; the flag is read later when the
            // kernel process is started.
            if (argstr.Contains("ShowKernel"))
            {
                Is_Show_Kernel = true;
            }
            Icon = new Icon("./DCON Utility.ico");
            // The flag is cleared and saved before the welcome dialog opens. That dialog is modal
            // and blocks the rest of construction until a language is picked.
            if (WelvaTro.Properties.Settings.Default.Is_First_Run)
            {
                WelvaTro.Properties.Settings.Default.Is_First_Run = false;
                WelvaTro.Properties.Settings.Default.Save();
                InitializeWelcomeForm();
            }
            // Captured by the Style menu handler, which keeps the last page returned by
            // OpenChildForm.
            DockContent frmtmp = null;
            DoubleBuffered = true;
            Name = "IXRORA Robust I/O Utility";
            Text = "IXRORA Robust I/O Utility";
            // The window is two thirds of the primary screen in each direction; a 1920x1080 screen
            // gives 1280x720.
            Size = new Size((int)(Screen.PrimaryScreen.Bounds.Width * (2.0 / 3)), (int)(Screen.PrimaryScreen.Bounds.Height * (2.0 / 3)));
            // Lets the form see key presses before the focused child control does, so the
            // Ctrl+Shift shortcuts below work anywhere in the window.
            KeyPreview = true;
            KeyDown += (s, e) =>
            {
                // Ctrl+Shift+D opens the debug window and adds click logging to this form and
                // every control under it at that moment.
                if (e.Control && e.Shift && e.KeyCode == Keys.D)
                {
                    DebugForm.Open();
                    ControlClickMessage(this);
                }
                if (e.Control && e.Shift && e.KeyCode == Keys.C)
                {
                    DebugForm.Clear();
                }
                if(e.Control && e.Shift && e.KeyCode == Keys.Q)
                {
                    Close();
                }
            };
            // The docking manager gets the dock panel and the Windows menu item. It must be set up
            // before any OpenChildForm call below.
            DockContectManager.Init(MainDockPanel, Windows_tsmi);
            // The module folder must exist before ComputeVersionHash lists it, because
            // Directory.GetFiles throws when the folder is missing.
            if (!Directory.Exists(".\\System"))
            {
                Directory.CreateDirectory(".\\System");
            }
            if (!Directory.Exists(".\\System\\Modules"))
            {
                Directory.CreateDirectory(".\\System\\Modules");
            }
            // The logo is read from an image resource embedded in the assembly.
            LOGO_pb.Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("WelvaTro.image.@PELLETIX_logo_GEPS_01.png"));
            LOGO_pb.SizeMode = PictureBoxSizeMode.Zoom;
            btn_Exit.Font = new Font("微軟正黑體", 9f, FontStyle.Regular, GraphicsUnit.Point, (byte)136);
            // Places the exit button at the right end of the top strip, at its top edge.
            btn_Exit.Location = new Point(panel2.Width - btn_Exit.Width, 0);
            btn_Exit.Click += (s, e) =>
            {
                Close();
            };
            Name_tstxt.Text = Text;
            Name_tstxt.Width = 211;

            Diary_tsmi.Click += (s, e) =>
            {
                DiaryManager.Open();
            };
            Exit_tsmi.Click += (s, e) =>
            {
                Close();
            };
            // Stacks all document pages vertically inside the first document's pane. Only pages in
            // the Document state take part, taken in the dock panel's content order. With zero or
            // one page nothing is moved.
            Vertical_tsmi.Click += (s, e) =>
            {
                List<DockContent> frms = new List<DockContent>();
                foreach (var i in MainDockPanel.Contents)
                {
                    var frm = i as DockContent;
                    if (frm != null)
                    {
                        if (frm.DockState == DockState.Document)
                        {
                            frms.Add(frm);
                        }
                    }
                }
                // Runs from the last page down to index 1. Each page is docked below the first
                // pane at nested index i-1.
                for(int i = frms.Count - 1; 0 <= i; i--)
                {
                    if (i != 0)
                    {
                        frms[i].DockTo(frms[0].Pane, DockStyle.Bottom, i - 1);
                    }
                }
                // Gives nested panes 1 to Count-2 the proportion 1/(Count+1-i); the first and last
                // panes are skipped. With four pages, panes 1 and 2 get 1/4 and 1/3.
                for(int i = 0; i < frms.Count; i++)
                {
                    if(i != 0 && i != frms.Count - 1)
                    {
                        frms[0].Pane.DockWindow.NestedPanes[i].SetNestedDockingProportion(1f / (frms.Count + 1 - i));
                    }
                }
            };
            // Does the same as Vertical, but docks each page to the right, which lays the pages
            // out side by side.
            Horizontal_tsmi.Click += (s, e) =>
            {
                List<DockContent> frms = new List<DockContent>();
                foreach (var i in MainDockPanel.Contents)
                {
                    var frm = i as DockContent;
                    if (frm != null)
                    {
                        if (frm.DockState == DockState.Document)
                        {
                            frms.Add(frm);
                        }
                    }
                }
                for (int i = frms.Count - 1; 0 <= i; i--)
                {
                    if (i != 0)
                    {
                        frms[i].DockTo(frms[0].Pane, DockStyle.Right, i - 1);
                    }
                }
                for (int i = 0; i < frms.Count; i++)
                {
                    if (i != 0 && i != frms.Count - 1)
                    {
                        frms[0].Pane.DockWindow.NestedPanes[i].SetNestedDockingProportion(1f / (frms.Count + 1 - i));
                    }
                }
            };
            // Docks every document page into the first page's pane with Fill, so they share one
            // tabbed pane; no proportions are set.
            Overlapping_tsmi.Click += (s, e) =>
            {
                List<DockContent> frms = new List<DockContent>();
                foreach (var i in MainDockPanel.Contents)
                {
                    var frm = i as DockContent;
                    if (frm != null)
                    {
                        if (frm.DockState == DockState.Document)
                        {
                            frms.Add(frm);
                        }
                    }
                }
                for (int i = frms.Count - 1; 0 <= i; i--)
                {
                    if (i != 0)
                    {
                        frms[i].DockTo(frms[0].Pane, DockStyle.Fill, i - 1);
                    }
                }
            };
            // Opens the style page docked on the right. It is given the dock panel through Tag
            // when OpenChildForm returns a page.
            Style_tsmi.Click += (s, e) =>
            {
                frmtmp = DockContectManager.OpenChildForm(typeof(Style), "Style Page", DockState.DockRight);
                if (frmtmp != null)
                {
                    frmtmp.Tag = MainDockPanel;
                }
            };
            // Builds the About box in code on every click. It shows the program version, the file
            // versions of two executables and a hash of the module versions.
            About_tsmi.Click += (s, e) =>
            {
                Form Aboutform = new Form()
                {
                    FormBorderStyle = FormBorderStyle.None,
                    Padding = new Padding(10),
                    StartPosition = FormStartPosition.CenterParent,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink
                };
                var Info_tlp = new cTableLayoutPanel()
                {
                    Dock = DockStyle.None,
                    ColumnCount = 1,
                    Parent = Aboutform
                };
                var LOGO_pb = new PictureBox()
                {
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Anchor = AnchorStyles.None,
                    Parent = Info_tlp,
                };
                LOGO_pb.Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("WelvaTro.image.@PELLETIX_logo_GEPS_01.png"));
                var Utility_flp = new cFlowLayoutPanel()
                {
                    Anchor = AnchorStyles.None,
                    Dock = DockStyle.None,
                    AutoSize = true,
                    Parent = Info_tlp
                };
                var Utility_lbl = new cLabel()
                {
                    Text = "IXRORA Robust I/O Utility Version:",
                    Parent = Utility_flp,
                };
                var Utility_val_lbl = new cLabel()
                {
                    Text = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    Parent = Utility_flp
                };
                var Launcher_flp = new cFlowLayoutPanel()
                {
                    Anchor = AnchorStyles.None,
                    Dock = DockStyle.None,
                    AutoSize = true,
                    Parent = Info_tlp
                };
                var Launcher_lbl = new cLabel()
                {
                    Text = "Launcher Version:",
                    Parent = Launcher_flp
                };
                var Launcher_val_lbl = new cLabel()
                {
                    Text = new Version(FileVersionInfo.GetVersionInfo(".\\\\PELLETIX Robust IO Launcher.exe").FileVersion ?? "0.0.0.0").ToString(),
                    Parent = Launcher_flp
                };
                var Main_flp = new cFlowLayoutPanel()
                {
                    Anchor = AnchorStyles.None,
                    Dock = DockStyle.None,
                    AutoSize = true,
                    Parent = Info_tlp
                };
                var Main_lbl = new cLabel()
                {
                    Text = "Main part Version:",
                    Parent = Main_flp
                };
                var Main_val_lbl = new cLabel()
                {
                    Text = new Version(FileVersionInfo.GetVersionInfo(".\\\\PELLETIX Robust IO.exe").FileVersion ?? "0.0.0.0").ToString(),
                    Parent = Main_flp
                };
                var Files_flp = new cFlowLayoutPanel()
                {
                    Anchor = AnchorStyles.None,
                    Dock = DockStyle.None,
                    AutoSize = true,
                    Parent = Info_tlp
                };
                var Files_lbl = new cLabel()
                {
                    Text = "IO Files Version:",
                    Parent = Files_flp
                };
                // Shows the first 8 hex characters of the 64-character module hash.
                var Files_val_lbl = new cLabel()
                {
                    Text = ComputeVersionHash().Substring(0, 8),
                    Parent = Files_flp
                };
                var Close_btn = new cButton()
                {
                    Text = LanguageManager.Translate("Exit", "English:en"),
                    Parent = Info_tlp
                };
                Close_btn.Click += (sb, eb) =>
                {
                    Aboutform.Close();
                };
                // Blocks until the box closes. After that the logo image and the form are
                // disposed, because a form shown with ShowDialog is not disposed on close.
                Aboutform.ShowDialog();
                LOGO_pb.Image.Dispose();
                Aboutform.Dispose();
            };

            // Adds one menu item per supported language. The click handler reads the clicked
            // item's own Text, then Refresh applies the new language.
            foreach (var i in LanguageManager.GetSupportLanguages())
            {
                var languageItem = new ToolStripMenuItem()
                {
                    Text = i
                };
                languageItem.Click += (s, e) =>
                {
                    LanguageManager.SetLanguage((s as ToolStripMenuItem).Text);
                    LanguageManager.Refresh();
                };
                Language_tsmi.DropDownItems.Add(languageItem);
            }
            MainDockPanel.Dock = DockStyle.Fill;
            // The dark theme is set before the tab font is changed, because the font is set on
            // this theme's skin. DockLeftPortion 0.4 holds only until Shown replaces it.
            MainDockPanel.Theme = new VS2015DarkTheme();
            MainDockPanel.DockLeftPortion = 0.4;
            MainDockPanel.UpdateDockWindowZOrder(DockStyle.Right, true);
            MainDockPanel.Theme.Skin.DockPaneStripSkin.TextFont = new Font("微軟正黑體", 11, FontStyle.Regular, GraphicsUnit.Point, (byte)136);

            // The kernel gets a console window only when Is_Show_Kernel is set. UseShellExecute
            // must be false for CreateNoWindow to take effect.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = "ScanKernel.exe",
                Arguments = null,
                CreateNoWindow = !Is_Show_Kernel,
                UseShellExecute = false
            };
            KernelProcess = Process.Start(psi);
            Thread.Sleep(500);
            MainClient = new TCPClientNoBlock("127.0.0.1", 35770);
            DiaryManager.Init();
            DiaryManager.WriteLine("[Info]::IXRORA Robust IO Utility Start");
            // The Interface page docks left and the Detail page docks bottom. Both get this form
            // through Tag, and Interface is activated so it has focus first.
            DockContent Interface_frm = DockContectManager.OpenChildForm(typeof(Interface), "Interface Page", DockState.DockLeft);
            Interface_frm.Tag = this;
            DockContent Detail_frm = DockContectManager.OpenChildForm(typeof(DetailForm), "Detail Page", DockState.DockBottom);
            Detail_frm.Tag = this;
            Interface_frm.Activate();

            // Registers each menu item's Text with its texts per language, so
            // LanguageManager.Refresh can rewrite them. The language items added above are not
            // registered.
            LanguageManager.Add(File_tsmi,"Text",new LanguageManager.Languages() { en = "File", _default = "File"});
            LanguageManager.Add(Diary_tsmi,"Text", new LanguageManager.Languages() { en = "Diary", _default = "Diary"});
            LanguageManager.Add(Exit_tsmi,"Text", new LanguageManager.Languages() { en = "Exit", _default = "Exit"});

            LanguageManager.Add(Function_tsmi, "Text", new LanguageManager.Languages() { en = "Function", _default = "Function"});
            LanguageManager.Add(Windows_tsmi, "Text", new LanguageManager.Languages() { en = "Windows", _default = "Windows"});
            LanguageManager.Add(Layout_tsmi, "Text", new LanguageManager.Languages() { en = "Layout", _default = "Layout"});
            LanguageManager.Add(Vertical_tsmi, "Text", new LanguageManager.Languages() { en = "Vertical", _default = "Vertical"});
            LanguageManager.Add(Horizontal_tsmi, "Text", new LanguageManager.Languages() { en = "Horizontal", _default = "Horizontal"});
            LanguageManager.Add(Overlapping_tsmi, "Text", new LanguageManager.Languages() { en = "Overlapping", _default = "Overlapping"});

            LanguageManager.Add(Settings_stmi, "Text",new LanguageManager.Languages() { en = "Settings", _default = "Settings"});
            LanguageManager.Add(Style_tsmi, "Text", new LanguageManager.Languages() { en = "Style Page", _default = "Style Page"});
            LanguageManager.Add(Language_tsmi, "Text", new LanguageManager.Languages() { en = "Language", _default = "Language"});

            LanguageManager.Add(Help_tsmi, "Text", new LanguageManager.Languages() { en = "Help", _default = "Help"});
            LanguageManager.Add(About_tsmi, "Text", new LanguageManager.Languages() { en = "About", _default = "About"});

            // While the size changes, the form repaints and then draws a 5-pixel red dashed
            // outline straight onto its surface. The outline stays until the next repaint.
            Resize += (s, e) =>
            {
                using (Graphics view = this.CreateGraphics())
                {
                    Refresh();
                    using (Pen p = new Pen(Color.Red, 5))
                    {
                        p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        view.DrawRectangle(p, 0, 0, this.Width - 1, this.Height - 1);
                    }
                }
            };
            // At the start of a drag-resize the window turns half transparent. Each visible child
            // control of every docked page is hidden and recorded in ResizeHidden.
            ResizeBegin += (s, e) =>
            {
                 Opacity = 0.5;
                foreach (var i in MainDockPanel.Contents)
                {
                    var frm = i as DockContent;
                    if(frm != null)
                    {
                        foreach(Control c in frm.Controls)
                        {
                            if(c != null && c.Visible) { c.Visible = false; ResizeHidden.Add(c); }
                        }
                    }
                }
            };
            // Makes the window opaque again and shows only the recorded controls. It clears the
            // list for the next drag, and Refresh replaces the red outline with the normal border.
            ResizeEnd += (s, e) =>
            {
                Opacity = 1;
                foreach (var i in MainDockPanel.Contents)
                {
                    var frm = i as DockContent;
                    if (frm != null)
                    {
                        foreach (Control c in frm.Controls)
                        {
                            if (c != null)
                            {
                                // Only the controls hidden for the drag are shown again.
                                if (ResizeHidden.Contains(c)) { c.Visible = true; }
                            }
                        }
                    }
                }
                ResizeHidden.Clear();
                Refresh();
            };
            // Runs once the window is on screen and Width is final. The left dock portion is set
            // to fit the Interface page: FormMaxWidth 400 on a 1280-pixel window gives 0.3125 +
            // 0.01 = 0.3225.
            Shown += (s, e) =>
            {
                foreach (var i in MainDockPanel.Contents)
                {
                    if (i is Interface)
                    {
                        MainDockPanel.DockLeftPortion = (float)((Interface)i).FormMaxWidth / (float)Width + 0.01;
                        break;
                    }
                }
                // Applies the font and colors from StyleManager to every docked page, then
                // refreshes the language texts.
                foreach(var i in MainDockPanel.Contents)
                {
                    var frm = i as DockContent;
                    if (frm != null)
                    {
                        StyleManager.ApplyFont(frm);
                        StyleManager.ApplyForeColor(frm);
                        StyleManager.ApplyBackColor(frm);
                    }
                }
                LanguageManager.Refresh();
                // Setting TopMost and then clearing it brings the window to the front without
                // keeping it above other windows.
                TopMost = true;
                Activate();
                TopMost = false;
            };
            // Draws a 1-pixel black inset border, since the form has no system frame.
            Paint += (s, e) => 
            {
                using (Pen p = new Pen(Color.Black, 1))
                {
                    p.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                    e.Graphics.DrawRectangle(p, 0, 0, this.Width - 1, this.Height - 1);
                }
            };
            // When the main window loses focus, the message window is closed unless
            // MessageForm.Activate is set.
            Deactivate += (s, e) =>
            {
                if (!MessageForm.Activate)
                    MessageForm.Instance.Close();
            };
            // Tells the kernel to exit and closes the client, then waits 200 ms. If the kernel
            // process is still running it is killed, and the call waits for it to end.
            FormClosing += (s, e) =>
            {
                string str = "";
                if (MainClient != null)
                {
                    DiaryManager.WriteLine("[Info]::IXRORA Robust IO Utility Stop");
                    MainClient.SendData("exit\n",ref str);
                    MainClient.Close();
                    MainClient = null;
                }
                if (KernelProcess != null)
                {
                    Thread.Sleep(200);
                    if (!KernelProcess.HasExited)
                    {
                        KernelProcess.Kill();
                        KernelProcess.WaitForExit();
                    }
                }
            };
            // Repeats the shutdown. After FormClosing has run, MainClient is already null, so only
            // the kernel check and its 200 ms wait run again.
            FormClosed += (s, e) =>
            {
                string str = "";
                if (MainClient != null)
                {
                    DiaryManager.WriteLine("[Info]::IXRORA Robust IO Utility Stop");
                    MainClient.SendData("exit\n",ref str);
                    MainClient.Close();
                    MainClient = null;
                }
                if (KernelProcess != null)
                {
                    Thread.Sleep(200);
                    if (!KernelProcess.HasExited)
                    {
                        KernelProcess.Kill();
                        KernelProcess.WaitForExit();
                    }
                }
            };
        }

        /// <summary>
        /// Shows a modal, borderless, black window, a third of the screen in size. It offers
        /// English, Japanese and Traditional Chinese, each with a welcome text and a Select button.
        /// </summary>
        private void InitializeWelcomeForm()
        {
            Form WelcomeForm = new Form()
            {
                Size = new Size((int)(Screen.PrimaryScreen.Bounds.Width * (1.0 / 3)), (int)(Screen.PrimaryScreen.Bounds.Height * (1.0 / 3))),
                AutoSize = true,
                FormBorderStyle = FormBorderStyle.None,
                BackColor = Color.Black,
                Opacity = 0.9,
                Padding = new Padding(1),
                Text = "",
                StartPosition = FormStartPosition.CenterScreen,
                ShowInTaskbar = false,
                TopMost = true,
                ForeColor = Color.White
            };
            cTableLayoutPanel Welcome_tlp = new cTableLayoutPanel()
            {
                ColumnCount = 1,
                RowCount = 3
            };
            Welcome_tlp.Dock = DockStyle.None;
            Welcome_tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Welcome_tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Welcome_tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Welcome_tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            var English_flp = new cFlowLayoutPanel()
            {
                FlowDirection = FlowDirection.TopDown,
                Anchor = AnchorStyles.None,
                AutoSize = true
            };
            English_flp.Controls.Add(new cLabel() { Text = LanguageManager.DefaultMessages["_Welcome_"].en });
            var English_btn = new cButton()
            {
                Text = LanguageManager.Translate("Select", "English:en", "English:en")
            };
            // Each Select button sets its language and closes the dialog, which lets the
            // constructor continue.
            English_btn.Click += (s, e) =>
            {
                LanguageManager.SetLanguage("English:en");
                WelcomeForm.Close();
            };
            English_flp.Controls.Add(English_btn);
            var Japanese_flp = new cFlowLayoutPanel()
            {
                FlowDirection = FlowDirection.TopDown,
                Anchor = AnchorStyles.None,
                AutoSize = true
            };
            Japanese_flp.Controls.Add(new cLabel() { Text = LanguageManager.DefaultMessages["_Welcome_"].ja });
            var Japanese_btn = new cButton()
            {
                Text = LanguageManager.Translate("Select", "English:en", "日本語:ja")
            };
            Japanese_btn.Click += (s, e) =>
            {
                LanguageManager.SetLanguage("日本語:ja");
                WelcomeForm.Close();
            };
            Japanese_flp.Controls.Add(Japanese_btn);
            var Chinese_flp = new cFlowLayoutPanel()
            {
                FlowDirection = FlowDirection.TopDown,
                Anchor = AnchorStyles.None,
                AutoSize = true
            };
            Chinese_flp.Controls.Add(new cLabel() { Text = LanguageManager.DefaultMessages["_Welcome_"].zhTW });
            var Chinese_btn = new cButton()
            {
                Text = LanguageManager.Translate("Select", "English:en", "繁體中文:zh-TW")
            };
            Chinese_btn.Click += (s, e) =>
            {
                LanguageManager.SetLanguage("繁體中文:zh-TW");
                WelcomeForm.Close();
            };
            Chinese_flp.Controls.Add(Chinese_btn);
            Welcome_tlp.Controls.Add(English_flp);
            Welcome_tlp.Controls.Add(Japanese_flp);
            Welcome_tlp.Controls.Add(Chinese_flp);
            WelcomeForm.Controls.Add(Welcome_tlp);
            // The table is not docked, so it is centered by hand once sizes are known. A 640x360
            // form with a 300x200 table puts it at (170, 80).
            WelcomeForm.Shown += (s, e) =>
            {
                Welcome_tlp.Location = new Point((WelcomeForm.Width - Welcome_tlp.Width) / 2, (WelcomeForm.Height - Welcome_tlp.Height) / 2);
            };
            WelcomeForm.ShowDialog();
        }

        /// <summary>
        /// Builds one fingerprint of all module JSON files under System\Modules, including
        /// subfolders. It returns a lowercase hex SHA-256 string of 64 characters.
        /// </summary>
        private static string ComputeVersionHash()
        {
            var entries = new List<File_cls>();
            string[] modFiles = Directory.GetFiles(@".\System\Modules\", "*.json", SearchOption.AllDirectories);
            JSON_Interpreter jsonInterpreter = new JSON_Interpreter();
            foreach (var file in modFiles)
            {
                // One interpreter is reused for every file. A file adds an entry only when the
                // interpreter's Info is not null after loading.
                jsonInterpreter.LoadJson(file ?? "");
                if (jsonInterpreter.Info != null)
                {
                    entries.Add(new File_cls()
                    {
                        Name = Path.GetFileNameWithoutExtension(file),
                        Version = jsonInterpreter.Info.DocumentVersion.ToString()
                    });
                }
            }
            // Sorting by name makes the hash the same whatever order the files are listed in.
            // Files with the same name in different subfolders each add an entry.
            var sorted = entries.OrderBy(f => f.Name).ToList();
            // Entries are joined as "Name:Version" with semicolons, for example "a:1.0;b:2.1".
            // With no entries the string is empty, and the result is still a 64-character hash.
            var combined = string.Join(";", sorted.Select(f => $"{f.Name}:{f.Version}").ToArray());
            using (var sha = SHA256.Create())
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(combined);
                var hashBytes = sha.ComputeHash(bytes);
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
        }
        /// <summary>
        /// Adds a click handler that writes the control, its name and its bounds to the debug
        /// window. It then calls itself for every child, so each control in the tree at call time
        /// gets one.
        /// </summary>
        private void ControlClickMessage(Control ctrl)
        {
            ctrl.Click += (s, e) =>
            {
                DebugForm.WriteLineTime($"{ctrl} : {ctrl.Name} : {ctrl.Bounds}");
            };
            foreach (var c in ctrl.Controls)
            {
                ControlClickMessage((Control)c);
            }
        }
    }
}
