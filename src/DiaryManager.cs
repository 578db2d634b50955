/*
 * Lists the diary text files under .\Diary in a borderless window, shows their lines, and
 * exchanges diary settings and messages with a client aimed at 127.0.0.1. The static Instance
 * getter keeps one form. Init creates the client and pulls the settings with GetDiaryMode, Open
 * shows the form and starts a one-second timer, and the Exit button hides the form and stops the
 * timer. Picking a file loads it whole and records a byte offset; each tick rescans the folder
 * and, when the chosen file's listed size differs, reads only past that offset. The settings
 * dialog edits the mode fields and pushes them through SetDiaryMode, and the Write and WriteLine
 * overloads turn values into text sent as WriteDiary commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;

namespace WelvaTro
{
    /// <summary>
    /// Only the private constructor builds the form, so callers reach it through Instance. The
    /// public mode fields mirror the service's diary settings: GetDiaryMode fills them, the
    /// settings dialog edits them, and SetDiaryMode sends them back.
    /// </summary>
    class DiaryManager : Form
    {
        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Message and hit-test values passed to SendMessage so that a press on the top panel is
        /// handled as a press on a title bar, which the borderless form lacks.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;

        /// <summary>
        /// Win32 hit-test results that WndProc returns for edges and corners; WndProc also uses
        /// HTLEFT's value, 10, as the width in pixels of the resize border on every side.
        /// </summary>
        private const Int32 HTLEFT = 10;
        private const Int32 HTRIGHT = 11;
        private const Int32 HTTOP = 12;
        private const Int32 HTTOPLEFT = 13;
        private const Int32 HTTOPRIGHT = 14;
        private const Int32 HTBOTTOM = 15;
        private const Int32 HTBOTTOMLEFT = 16;
        private const Int32 HTBOTTOMRIGHT = 17;

        /// <summary>
        /// The single form handed out by Instance, replaced under _lock when it is null or
        /// disposed.
        /// </summary>
        private static DiaryManager _instance;

        /// <summary>
        /// Starts null and is assigned only in Init, so GetDiaryMode, SetDiaryMode and the Write
        /// overloads need Init to have run on the current instance first.
        /// </summary>
        private TCPClientNoBlock DiaryClient = null;

        private cSplitContainer Diary_sc;
        private cListView Directory_lv;
        /// <summary>
        /// The file picked in Directory_lv. Path and Size come from the selected row, lPosition is
        /// the byte offset up to which complete lines are shown, and Changed is set by the timer
        /// when the listed size no longer matches Size.
        /// </summary>
        private Diary SelectedDiary;
        private cListView Content_lv;
        private cPanel Diary_pl;
        private cButton Settings_btn;
        private cButton Exit_btn;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Drives the one-second folder rescan and tail read; Open enables it and the Exit button
        /// disables it.
        /// </summary>
        private System.Windows.Forms.Timer Diary_tm;
        private static readonly object _lock = new object();

        public bool Diary_Enable = false;
        /// <summary>
        /// Bit mask built by the settings dialog: 0x01 means a new file by message count, 0x02 by
        /// size, 0x04 by recording time.
        /// </summary>
        public uint Diary_Create_Behavior = 0;
        /// <summary>
        /// Bit mask with only 0x01 used here, set by the "By File Limit" checkbox.
        /// </summary>
        public uint Diary_Delete_Behavior = 0;

        /// <summary>
        /// Limits paired with the mask bits. The settings dialog bounds them to 0..10000 rows,
        /// 0..20971520 bytes, 0..1440 minutes and 0..100 files, and it sends them even when their
        /// checkbox is cleared.
        /// </summary>
        public uint MAX_Message_Count_Per_File = 0;
        public uint MAX_Diary_Size_Per_File = 0;
        public uint MAX_Recording_Time_Per_File = 0;
        public uint MAX_File_Limit = 0;

        /// <summary>
        /// Builds every control in code and wires every handler. The layout is a top bar holding
        /// the settings and exit buttons above a split view, with the file list on the left and the
        /// line list on the right.
        /// </summary>
        private DiaryManager()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowIcon = false;
            this.Margin = new Padding(3);
            this.Padding = new Padding(3);
            this.StartPosition = FormStartPosition.CenterScreen;
            // Starts at half the primary screen in each direction; for example, a 1920 by 1080
            // screen gives 960 by 540.
            this.Size = new System.Drawing.Size((int)(Screen.PrimaryScreen.Bounds.Width * 0.5), (int)(Screen.PrimaryScreen.Bounds.Height * 0.5));
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

            Diary_sc = new cSplitContainer()
            {
                Dock = DockStyle.Fill,
                SplitterWidth = 3,
                Orientation = Orientation.Vertical,
                Parent = this
            };

            // Each row holds the row number, file name, last write time and length, plus the full
            // path as subitem 4. The selection handler and the timer use that path as the row's
            // key.
            Directory_lv = new cListView()
            {
                ColumnsHeaders = LanguageManager.Translate("NO,Name,Date,Size", "English:en"),
                Font = new System.Drawing.Font("微軟正黑體", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136))),
                Parent = Diary_sc.Panel1
            };

            // Created up front and never reassigned, so the selection handler and the timer always
            // have an object to update.
            SelectedDiary = new Diary();
            // Each row is a number followed by the fields of one diary line split on "::".
            Content_lv = new cListView()
            {
                ColumnsHeaders = LanguageManager.Translate("NO,Timestamp,Part,Level,Content", "English:en"),
                Font = new System.Drawing.Font("微軟正黑體", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136))),
                Parent = Diary_sc.Panel2
            };

            // Top bar, 42 pixels high, holding the two buttons; its MouseDown handler also makes
            // it the drag handle for the window.
            Diary_pl = new cPanel()
            {
                AutoSize = false,
                Dock = DockStyle.Top,
                Margin = new Padding(0),
                Padding = new Padding(1),
                Height = 42,
                BorderStyle = BorderStyle.FixedSingle,
                Parent = this
            };

            // The image comes from an embedded resource looked up by its exact manifest name. A
            // mismatch makes GetManifestResourceStream return null, and the image load then fails
            // inside the constructor.
            Settings_btn = new cButton()
            {
                Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left))),
                Margin = new System.Windows.Forms.Padding(0),
                Padding = new System.Windows.Forms.Padding(0),
                BackgroundImage = new Bitmap(System.Drawing.Image.FromStream(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("WelvaTro.image.Diary_enable.png")), new System.Drawing.Size(29, 36)),
                BackgroundImageLayout = ImageLayout.Stretch,
                FlatStyle = FlatStyle.Flat,
                Size = new System.Drawing.Size(29, 36),
                Location = new System.Drawing.Point(2, 3),
                Parent = Diary_pl
            };
            Settings_btn.FlatAppearance.BorderSize = 0;
            Exit_btn = new cButton()
            {
                Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right))),
                Image = new Bitmap(System.Drawing.Image.FromStream(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("WelvaTro.image.Exit.png")), new System.Drawing.Size(16, 16)),
                FlatStyle = FlatStyle.Flat,
                Size = new System.Drawing.Size(40, 40),
                Location = new System.Drawing.Point(Diary_pl.Width - 42, 1),
                Parent = Diary_pl
            };
            Exit_btn.FlatAppearance.BorderSize = 0;

            // Ticks every 1000 ms once enabled; it starts disabled until Open runs.
            Diary_tm = new System.Windows.Forms.Timer
            {
                Interval = 1000
            };
            //訊息紀錄
            this.Directory_lv.SelectedIndexChanged += new System.EventHandler((object ls, EventArgs le) =>
            {
                int rowNumber = 0;
                string buf = "";
                // SelectedIndexChanged also fires when the old selection is dropped and nothing is
                // selected yet. That call returns here and leaves the line list as it was.
                if (Directory_lv.SelectedItems.Count == 0)
                {
                    return;
                }
                // The line list is rebuilt from scratch for each newly selected file.
                Content_lv.Items.Clear();
                SelectedDiary.Path = Directory_lv.SelectedItems[0].SubItems[4].Text;
                // Size is the listed length as text. It becomes the value the timer compares
                // against, and Int32.Parse throws OverflowException for lengths above
                // Int32.MaxValue.
                SelectedDiary.Size = Int32.Parse(Directory_lv.SelectedItems[0].SubItems[3].Text);
                if (File.Exists(SelectedDiary.Path))
                {
                    // FileShare.ReadWrite lets the file be opened while another process still
                    // holds it open for writing.
                    using (FileStream fs = new FileStream(SelectedDiary.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite |FileShare.Write))
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        // The whole file is read once here; later ticks read only what follows
                        // lPosition.
                        buf = sr.ReadToEnd();
                        // The length reached by the full read, less a last line that is not
                        // finished yet, becomes the start point for the timer's tail reads.
                        string partial = buf.Substring(buf.LastIndexOf('\n') + 1);
                        buf = buf.Substring(0, buf.Length - partial.Length);
                        // StreamReader decodes UTF-8 unless a byte order mark says otherwise, so
                        // the unfinished tail is counted back into bytes with UTF8. For example, a
                        // 1000-byte file ending in the unterminated "ab" gives an lPosition of
                        // 998.
                        SelectedDiary.lPosition = fs.Length - System.Text.Encoding.UTF8.GetByteCount(partial);
                        sr.Close();
                    }

                    // Lines are split on '\n' only; the empty piece after a trailing newline is
                    // skipped below. A '\r' before each '\n' would stay at the end of the last
                    // field.
                    string[] LogArray = buf.Split(new char[] { '\n' });
                    foreach (string data in LogArray)
                    {
                        if (String.IsNullOrEmpty(data))
                        {
                            continue;
                        }
                        // The fields fill the Timestamp, Part, Level and Content columns in order.
                        // A line with more or fewer "::" separators gets more or fewer subitems.
                        string[] fields = data.Split(new string[] { "::" }, StringSplitOptions.None);
                        var lvi = new ListViewItem
                        {
                            Text = rowNumber++.ToString()
                        };
                        foreach (var field in fields)
                        {
                            lvi.SubItems.Add(field);
                        }
                        Content_lv.Items.Add(lvi);
                    }
                }
                // Column widths are refitted to the loaded lines after each reload.
                foreach (ColumnHeader clm in Content_lv.Columns)
                {
                    clm.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                }
            });
            // A left press on the top bar releases mouse capture and tells the window its caption
            // was pressed, so the native move loop drags the whole form.
            this.Diary_pl.MouseDown += new MouseEventHandler((object ps, MouseEventArgs pe) =>
            {
                if (pe.Button == MouseButtons.Left)
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
                }
            });
            // Builds a throwaway modal dialog prefilled from the current mode fields. Nothing is
            // written back unless Confirm is pressed.
            Settings_btn.Click += new System.EventHandler((object bs, EventArgs be) =>
            {
                var Settingform = new Form
                {
                    FormBorderStyle = FormBorderStyle.None,
                    Padding = new Padding(2),
                    StartPosition = FormStartPosition.CenterParent,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink
                };
                var Settingtlp = new cTableLayoutPanel()
                {
                    ColumnCount = 1,
                    Parent = Settingform
                };
                var Diary_Settings_gb = new cGroupBox()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.None))),
                    Dock = DockStyle.Fill,
                    Text = LanguageManager.Translate("Diary Settings", "English:en"),
                    Parent = Settingtlp
                };
                var Diary_Settings_tlp = new cTableLayoutPanel()
                {
                    ColumnCount = 2,
                    Parent = Diary_Settings_gb
                };
                // Each checkbox starts from the current field or mask bit; for example, a create
                // mask of 0x05 ticks message count and recording time but not size.
                var Enable_ckb = new cCheckBox()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Appearance = System.Windows.Forms.Appearance.Normal,
                    Checked = Diary_Enable,
                    Text = LanguageManager.Translate("Enable Diary", "English:en"),
                    CheckedText = LanguageManager.Translate("Enable Diary", "English:en"),
                    UncheckedText = LanguageManager.Translate("Disable Diary", "English:en"),
                    Parent = Diary_Settings_tlp
                };
                var Open_Diary_Location_btn = new cButton()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Text = LanguageManager.Translate("Open Diary Location", "English:en"),
                    Parent = Diary_Settings_tlp
                };
                Open_Diary_Location_btn.Click += new System.EventHandler((object bbs, EventArgs bbe) =>
                {
                    // The relative .\Diary path resolves against the process working directory,
                    // the same folder the lists read.
                    System.Diagnostics.Process.Start("explorer.exe", ".\\Diary");
                });
                var Files_Creation_Policy_gb = new cGroupBox()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.None))),
                    Dock = DockStyle.Fill,
                    Text = LanguageManager.Translate("Create Diary Behavior", "English:en"),
                    Parent = Settingtlp
                };
                var Files_Creation_Policy_tlp = new cTableLayoutPanel()
                {
                    ColumnCount = 2,
                    Parent = Files_Creation_Policy_gb
                };
                var Create_By_Message_Count_ckb = new cCheckBox()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Appearance = System.Windows.Forms.Appearance.Normal,
                    Checked = ((Diary_Create_Behavior & 0x01) > 0),
                    Text = LanguageManager.Translate("By Message Counts", "English:en"),
                    CheckedText = LanguageManager.Translate("By Message Counts", "English:en"),
                    UncheckedText = LanguageManager.Translate("By Message Counts", "English:en"),
                    Parent = Files_Creation_Policy_tlp
                };
                var Message_Counts_flp = new cFlowLayoutPanel()
                {
                    Parent = Files_Creation_Policy_tlp
                };
                // The up-down control takes the uint field as its starting value and keeps edits
                // within its Minimum and Maximum.
                var Message_Count_nud = new cNumericUpDown()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Maximum = 10000,
                    Minimum = 0,
                    Value = MAX_Message_Count_Per_File,
                    Parent = Message_Counts_flp,
                };
                var Message_Count_lbl = new cLabel()
                {
                    Text = LanguageManager.Translate("Rows", "English:en"),
                    Parent = Message_Counts_flp
                };

                var Create_By_Diary_Size_ckb = new cCheckBox()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Appearance = System.Windows.Forms.Appearance.Normal,
                    Checked = ((Diary_Create_Behavior & 0x02) > 0),
                    Text = LanguageManager.Translate("By Diary Size", "English:en"),
                    CheckedText = LanguageManager.Translate("By Diary Size", "English:en"),
                    UncheckedText = LanguageManager.Translate("By Diary Size", "English:en"),
                    Parent = Files_Creation_Policy_tlp
                };
                var Diary_Size_flp = new cFlowLayoutPanel()
                {
                    Parent = Files_Creation_Policy_tlp
                };
                var Diary_Size_nud = new cNumericUpDown()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Maximum = 20971520,
                    Minimum = 0,
                    Value = MAX_Diary_Size_Per_File,
                    Parent = Diary_Size_flp,
                };
                var Bytes_lbl = new cLabel()
                {
                    Text = LanguageManager.Translate("Bytes", "English:en"),
                    Parent = Diary_Size_flp
                };

                var Create_By_Recording_Time_ckb = new cCheckBox()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Appearance = System.Windows.Forms.Appearance.Normal,
                    Checked = ((Diary_Create_Behavior & 0x04) > 0),
                    Text = LanguageManager.Translate("By Recording Time", "English:en"),
                    CheckedText = LanguageManager.Translate("By Recording Time", "English:en"),
                    UncheckedText = LanguageManager.Translate("By Recording Time", "English:en"),
                    Parent = Files_Creation_Policy_tlp
                };
                var Recording_Time_flp = new cFlowLayoutPanel()
                {
                    Parent = Files_Creation_Policy_tlp
                };
                var Recording_Time_nud = new cNumericUpDown()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Maximum = 1440,
                    Minimum = 0,
                    Value = MAX_Recording_Time_Per_File,
                    Parent = Recording_Time_flp,
                };
                var Minutes_lbl = new cLabel()
                {
                    Text = LanguageManager.Translate("Minutes", "English:en"),
                    Parent = Recording_Time_flp
                };

                var Files_Delete_Policy_gb = new cGroupBox()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.None))),
                    Dock = DockStyle.Fill,
                    Text = LanguageManager.Translate("Delete Diary Behavior", "English:en"),
                    Parent = Settingtlp
                };
                var Files_Delete_Policy_tlp = new cTableLayoutPanel()
                {
                    ColumnCount = 2,
                    Parent = Files_Delete_Policy_gb
                };
                var Delete_By_Files_Limit_ckb = new cCheckBox()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Appearance = System.Windows.Forms.Appearance.Normal,
                    Checked = ((Diary_Delete_Behavior & 0x01) > 0),
                    Text = LanguageManager.Translate("By File Limit", "English:en"),
                    CheckedText = LanguageManager.Translate("By File Limit", "English:en"),
                    UncheckedText = LanguageManager.Translate("By File Limit", "English:en"),
                    Parent = Files_Delete_Policy_tlp
                };
                var Files_Counts_flp = new cFlowLayoutPanel()
                {
                    Parent = Files_Delete_Policy_tlp
                };
                var Files_Limit_nud = new cNumericUpDown()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.Left))),
                    Maximum = 100,
                    Minimum = 0,
                    Value = MAX_File_Limit,
                    Parent = Files_Counts_flp,
                };
                var File_lbl = new cLabel()
                {
                    Text = LanguageManager.Translate("File", "English:en"),
                    Parent = Files_Counts_flp
                };

                var button_tlp = new cTableLayoutPanel()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.None))),
                    ColumnCount = 2,
                    Parent = Settingtlp
                };
                var Confirm_btn = new cButton()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.None))),
                    Text = LanguageManager.Translate("Confirm", "English:en"),
                    Parent = button_tlp
                };
                var Cancel_btn = new cButton()
                {
                    Anchor = ((AnchorStyles)((AnchorStyles.None))),
                    Text = LanguageManager.Translate("Cancel", "English:en"),
                    Parent = button_tlp
                };
                Confirm_btn.Click += new System.EventHandler((object sb, EventArgs eb) =>
                {
                    Diary_Enable = Enable_ckb.Checked;
                    // Rebuilds the mask from the three checkboxes; for example, count and time
                    // checked with size cleared gives 0x01 | 0x04 = 0x05.
                    Diary_Create_Behavior = (uint)(((Create_By_Message_Count_ckb.Checked) ? 0x01 : 0x00) | ((Create_By_Diary_Size_ckb.Checked) ? 0x02 : 0x00) | ((Create_By_Recording_Time_ckb.Checked) ? 0x04 : 0x00));
                    Diary_Delete_Behavior = (uint)(((Delete_By_Files_Limit_ckb.Checked) ? 0x01 : 0x00));
                    MAX_Message_Count_Per_File = (uint)Message_Count_nud.Value;
                    MAX_Diary_Size_Per_File = (uint)Diary_Size_nud.Value;
                    MAX_Recording_Time_Per_File = (uint)Recording_Time_nud.Value;
                    MAX_File_Limit = (uint)Files_Limit_nud.Value;

                    // Sends the new fields to the service before the dialog closes, using the same
                    // DiaryClient that Init created.
                    SetDiaryMode();

                    Settingform.Close();
                });
                Cancel_btn.Click += new System.EventHandler((object sb, EventArgs eb) =>
                {
                    Settingform.Close();
                });
                // ShowDialog blocks until Confirm or Cancel closes the dialog. A form shown
                // modally is not disposed by Close, so it is disposed here.
                Settingform.ShowDialog();
                Settingform.Dispose();
            });
            // Hides rather than closes, so the instance, its lists and SelectedDiary survive until
            // the next Open. Stopping the timer halts the rescans while the form is hidden.
            Exit_btn.Click += new System.EventHandler((object bs, EventArgs be) =>
            {
                this.Visible = false;
                this.Diary_tm.Enabled = false;
            });
            // Each tick first syncs the file list with the *.txt files in .\Diary, then appends
            // newly completed lines of the selected file.
            Diary_tm.Tick += new System.EventHandler((object ts, EventArgs te) =>
            {
                bool NotContain = false;
                int rowNumber = 0;
                if (Directory.Exists(".\\Diary"))
                {
                    // GetFiles returns paths prefixed with .\Diary, so each one is wrapped in
                    // FileInfo and compared on FullName with the stored subitem 4.
                    string[] diarys = Directory.GetFiles(".\\Diary", "*.txt");
                    foreach (ListViewItem lvi in Directory_lv.Items)
                    {
                        // NotContain starts true for each row and is cleared on the first file
                        // with the same full path; rows left true are dropped.
                        NotContain = true;
                        foreach (string path in diarys)
                        {
                            FileInfo file = new FileInfo(path);
                            if (lvi.SubItems[4].Text == file.FullName)
                            {
                                NotContain = false;
                                break;
                            }
                        }
                        if (NotContain)
                        {
                            Directory_lv.Items.Remove(lvi);
                        }
                    }
                    // Second pass: each row is numbered by its position in the current file list.
                    // A row whose full path matches is updated in place, and every other file is
                    // added at the end.
                    foreach (string path in diarys)
                    {
                        FileInfo file = new FileInfo(path);
                        var lvi = new ListViewItem
                        {
                            Text = rowNumber++.ToString()
                        };
                        lvi.SubItems.Add(file.Name);
                        lvi.SubItems.Add(file.LastWriteTime.ToString());
                        lvi.SubItems.Add(file.Length.ToString());
                        lvi.SubItems.Add(file.FullName);
                        // Matches on subitem count and full path, so a renamed file shows up as
                        // one removed row plus one new row.
                        ListViewItem item = Directory_lv.Items.Cast<ListViewItem>().FirstOrDefault(it => it.SubItems.Count == lvi.SubItems.Count && it.SubItems[4].Text == lvi.SubItems[4].Text);
                        if (item != null)
                        {
                            // Every subitem is compared, including the row number, so rows
                            // renumber when files ahead of them disappear.
                            for (int i = 0; i < item.SubItems.Count; i++)
                            {
                                if (item.SubItems[i].Text != lvi.SubItems[i].Text)
                                {
                                    item.SubItems[i].Text = lvi.SubItems[i].Text;
                                }
                            }
                            if (SelectedDiary != null)
                            {
                                if (SelectedDiary.Path == lvi.SubItems[4].Text)
                                {
                                    // Size is set only when a file is selected, so once the file
                                    // has grown, every later tick sets Changed again. The
                                    // lPosition check below keeps those repeated reads empty until
                                    // more data arrives.
                                    if (SelectedDiary.Size != Int32.Parse(lvi.SubItems[3].Text))
                                    {
                                        SelectedDiary.Changed = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Directory_lv.Items.Add(lvi);
                            Directory_lv.EnsureVisible(Directory_lv.Items.Count - 1);
                        }
                    }
                }
                // Appended rows go on from the rows already shown.
                rowNumber = Content_lv.Items.Count;
                if (SelectedDiary == null)
                {
                    return;
                }
                if (File.Exists(SelectedDiary.Path) && SelectedDiary.Changed)
                {
                    string buf = "";
                    SelectedDiary.Changed = false;
                    using (FileStream fs = new FileStream(SelectedDiary.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Write))
                    {
                        // A file shorter than the saved offset has been truncated or replaced, so
                        // reading starts over from byte 0.
                        if (fs.Length < SelectedDiary.lPosition)
                        {
                            SelectedDiary.lPosition = 0;
                        }
                        // An equal length means nothing was written since the last read, so buf
                        // stays empty and no rows are added.
                        if (fs.Length > SelectedDiary.lPosition)
                        {
                            // The seek happens before the reader is created, so the reader's first
                            // buffered read starts at the offset.
                            fs.Seek(SelectedDiary.lPosition, SeekOrigin.Begin);
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                buf = sr.ReadToEnd();
                                // The next read starts from the current end, less a last line
                                // that the service has not finished: it is read again whole. For
                                // example, with lPosition at 1200 and a length of 1350, only those
                                // 150 bytes are shown.
                                string partial = buf.Substring(buf.LastIndexOf('\n') + 1);
                                buf = buf.Substring(0, buf.Length - partial.Length);
                                SelectedDiary.lPosition = fs.Length - System.Text.Encoding.UTF8.GetByteCount(partial);
                                sr.Close();
                            }
                        }
                    }
                    // Parses lines the same way as the selection handler, with the numbering
                    // continuing from the rows already shown.
                    string[] LogArray = buf.Split(new char[] { '\n' });
                    foreach (string data in LogArray)
                    {
                        if (String.IsNullOrEmpty(data))
                        {
                            continue;
                        }
                        string[] fields = data.Split(new string[] { "::" }, StringSplitOptions.None);
                        ListViewItem lvi = new ListViewItem();
                        lvi.Text = rowNumber++.ToString();
                        foreach (string field in fields)
                        {
                            lvi.SubItems.Add(field);
                        }
                        // A row is added only when no shown row has exactly the same subitems, row
                        // number included.
                        if (!Content_lv.Items.Cast<ListViewItem>().Any(it =>
                                it.SubItems.Count == lvi.SubItems.Count &&
                                Enumerable.Range(0, it.SubItems.Count).All(i => it.SubItems[i].Text == lvi.SubItems[i].Text)))
                        {
                            Content_lv.Items.Add(lvi);
                            // Keeps the newest line in view as rows arrive.
                            Content_lv.EnsureVisible(Content_lv.Items.Count - 1);
                        }
                    }
                }
            });
            // While the form is being resized, it is repainted and a thick red dashed outline is
            // drawn straight onto it. ResizeEnd's Refresh later paints only the black border
            // again.
            this.Resize += new System.EventHandler((object s, EventArgs e) =>
            {
                using (Graphics g = this.CreateGraphics())
                {
                    // Refresh runs the Paint handler synchronously first, so the dashed outline
                    // drawn after it is not erased straight away.
                    this.Refresh();
                    using (Pen pen = new Pen(Color.Red, 5.0f))
                    {
                        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        g.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
                    }
                }
            });

            // Half opacity marks a resize in progress; ResizeEnd sets it back to full.
            this.ResizeBegin += new System.EventHandler((object s, EventArgs e) =>
            {
                this.Opacity = 0.5f;
            });

            this.ResizeEnd += new System.EventHandler((object s, EventArgs e) =>
            {
                this.Opacity = 1.0f;
                this.Refresh();
            });
            // Shown fires only the first time the form appears, so this fills the file list once
            // and the timer keeps it in sync afterwards. The line list stays empty until a row is
            // picked.
            this.Shown += new System.EventHandler((object fs, EventArgs fe) =>
            {
                int rowNumber = 0;
                //訊息紀錄
                if (Directory.Exists(".\\Diary"))
                {
                    string[] diarys = Directory.GetFiles(".\\Diary", "*.txt");
                    foreach (string path in diarys)
                    {
                        FileInfo file = new FileInfo(path);
                        var lvi = new ListViewItem
                        {
                            Text = rowNumber++.ToString()
                        };
                        lvi.SubItems.Add(file.Name);
                        lvi.SubItems.Add(file.LastWriteTime.ToString());
                        lvi.SubItems.Add(file.Length.ToString());
                        lvi.SubItems.Add(file.FullName);
                        Directory_lv.Items.Add(lvi);
                    }
                }
                foreach (ColumnHeader clm in Directory_lv.Columns)
                {
                    clm.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                }
            });
            this.Paint += new PaintEventHandler((object fs, PaintEventArgs fe) =>
            {
                using (Pen pen = new Pen(Color.Black, 1.0f))
                {
                    // Inset alignment keeps the 1-pixel black frame inside the form's own bounds.
                    pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                    fe.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
                }
            });

        }
        /// <summary>
        /// The base handler sets the default hit-test result first. That result is replaced when
        /// the cursor is within 10 pixels of an edge, so the borderless form can be resized by
        /// dragging there. Corners are tested before edges, so on an 800 by 600 client, the point
        /// (795, 3) passes both the right and top tests and returns HTTOPRIGHT.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x84)
            {  // Trap WM_NCHITTEST
                base.WndProc(ref m);
                // Cursor.Position is in screen coordinates, and PointToClient makes it relative to
                // the client area so it can be compared with ClientSize.
                Point pos = this.PointToClient(Cursor.Position);
                if (pos.X <= HTLEFT && pos.Y <= HTLEFT)
                    m.Result = (IntPtr)HTTOPLEFT;
                else if (pos.X >= ClientSize.Width - HTLEFT && pos.Y <= HTLEFT)
                    m.Result = (IntPtr)HTTOPRIGHT;
                else if (pos.X <= HTLEFT && pos.Y >= ClientSize.Height - HTLEFT)
                    m.Result = (IntPtr)HTBOTTOMLEFT;
                else if (pos.X >= ClientSize.Width - HTLEFT && pos.Y >= ClientSize.Height - HTLEFT)
                    m.Result = (IntPtr)HTBOTTOMRIGHT;

                else if (pos.X <= HTLEFT) //left resize
                    m.Result = (IntPtr)HTLEFT;
                else if (pos.X >= ClientSize.Width - HTLEFT) // right resize 
                    m.Result = (IntPtr)HTRIGHT;
                else if (pos.Y <= HTLEFT) //top resize
                    m.Result = (IntPtr)HTTOP;
                else if (pos.Y >= ClientSize.Height - HTLEFT) //bottom resize
                    m.Result = (IntPtr)HTBOTTOM;
            }
            else { base.WndProc(ref m); }
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DiaryManager
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "DiaryManager";
            this.ResumeLayout(false);

        }
        /// <summary>
        /// The lock makes concurrent first calls share one form. A disposed form is replaced by a
        /// fresh one whose DiaryClient is null and whose mode fields are back to zero until Init
        /// runs again.
        /// </summary>
        public static DiaryManager Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null || _instance.IsDisposed)
                    {
                        _instance = new DiaryManager();
                    }
                    return _instance;
                }
            }
        }
        public static void Init()
        {
            if (Instance.Visible == false)
            {
                Instance.DiaryClient = new TCPClientNoBlock("127.0.0.1", 35770);
                GetDiaryMode();
            }
        }
        /// <summary>
        /// Sends the query, and when the reply starts with '!' splits it on commas. Field 0 is
        /// whatever precedes the first comma, field 1 is "1" when the diary is enabled, fields 2
        /// and 3 are hex masks and fields 4 to 7 are decimal limits. For example,
        /// "!,1,5,1,500,4096,60,10" enables the diary with create mask 0x05, delete mask 0x01, 500
        /// rows, 4096 bytes, 60 minutes and 10 files. An empty reply, or one without the leading
        /// '!', leaves the fields unchanged.
        /// </summary>
        public static void GetDiaryMode()
        {
            string resp = "";
            if (Instance.IsDisposed == false)
            {
                // Off the UI thread, the exchange runs on the form's thread through Invoke, which
                // blocks the caller until it finishes; both branches do the same work.
                if (Instance.InvokeRequired)
                {
                    Instance.Invoke(new System.Action(() => {
                        Instance.DiaryClient.SendData("GetDiaryMode\n", ref resp);
                        if (resp != string.Empty)
                        {
                            if ((resp[0] == '!'))
                            {
                                string[] respdata = resp.Split(new char[] { ',' });
                                // A '!' reply with fewer than eight comma-separated fields throws
                                // IndexOutOfRangeException at the first missing index, and a
                                // non-numeric field throws FormatException.
                                Instance.Diary_Enable = (respdata[1] == "1");
                                Instance.Diary_Create_Behavior = Convert.ToUInt32(respdata[2], 16);
                                Instance.Diary_Delete_Behavior = Convert.ToUInt32(respdata[3], 16);
                                Instance.MAX_Message_Count_Per_File = UInt32.Parse(respdata[4]);
                                Instance.MAX_Diary_Size_Per_File = UInt32.Parse(respdata[5]);
                                Instance.MAX_Recording_Time_Per_File = UInt32.Parse(respdata[6]);
                                Instance.MAX_File_Limit = UInt32.Parse(respdata[7]);
                            }
                        }
                    }));
                }
                else
                {
                    Instance.DiaryClient.SendData("GetDiaryMode\n", ref resp);
                    if (resp != string.Empty)
                    {
                        if ((resp[0] == '!'))
                        {
                            string[] respdata = resp.Split(new char[] { ',' });
                            Instance.Diary_Enable = (respdata[1] == "1");
                            Instance.Diary_Create_Behavior = Convert.ToUInt32(respdata[2], 16);
                            Instance.Diary_Delete_Behavior = Convert.ToUInt32(respdata[3], 16);
                            Instance.MAX_Message_Count_Per_File = UInt32.Parse(respdata[4]);
                            Instance.MAX_Diary_Size_Per_File = UInt32.Parse(respdata[5]);
                            Instance.MAX_Recording_Time_Per_File = UInt32.Parse(respdata[6]);
                            Instance.MAX_File_Limit = UInt32.Parse(respdata[7]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends all fields as one line: the enable flag, the two masks, then the four limits, each
        /// limit followed by a comma. For example, this gives "SetDiaryMode:1,5,1,500,4096,60,10,"
        /// and a newline. ToString("X") writes the masks in the hex form that GetDiaryMode reads
        /// back with base 16.
        /// </summary>
        public static void SetDiaryMode()
        {
            string resp = "";
            if (Instance.IsDisposed == false)
            {
                if (Instance.InvokeRequired)
                {
                    Instance.Invoke(new System.Action(() => {
                        Instance.DiaryClient.SendData("SetDiaryMode:" +
                        ((Instance.Diary_Enable) ? "1" : "0") + "," +
                        Instance.Diary_Create_Behavior.ToString("X") + "," +
                        Instance.Diary_Delete_Behavior.ToString("X") + "," +
                        string.Format("{0},", Instance.MAX_Message_Count_Per_File) +
                        string.Format("{0},", Instance.MAX_Diary_Size_Per_File) +
                        string.Format("{0},", Instance.MAX_Recording_Time_Per_File) +
                        string.Format("{0},", Instance.MAX_File_Limit) + "\n", ref resp);
                    }));
                }
                else
                {
                    Instance.DiaryClient.SendData("SetDiaryMode:" +
                        ((Instance.Diary_Enable) ? "1" : "0") + "," +
                        Instance.Diary_Create_Behavior.ToString("X") + "," +
                        Instance.Diary_Delete_Behavior.ToString("X") + "," +
                        string.Format("{0},", Instance.MAX_Message_Count_Per_File) +
                        string.Format("{0},", Instance.MAX_Diary_Size_Per_File) +
                        string.Format("{0},", Instance.MAX_Recording_Time_Per_File) +
                        string.Format("{0},", Instance.MAX_File_Limit) + "\n", ref resp);
                }
            }
        }
        /// <summary>
        /// Shows a hidden form or brings a shown one to the front. In both cases it starts the
        /// timer, which the Exit button stops.
        /// </summary>
        public static void Open()
        {
            if (Instance.Visible == false)
            {
                Instance.Show();
            }
            else
            {
                Instance.Activate();
                Instance.Focus();
            }
            Instance.Diary_tm.Enabled = true;
        }
        /// <summary>
        /// Prefixes the text with the WriteDiary command and a [User Interface] field followed by
        /// "::", the same separator the line list splits on. No newline is added, so callers
        /// wanting one use WriteLine.
        /// </summary>
        public static void Write(string value)
        {
            string resp = "";
            if (Instance.IsDisposed == false)
            {
                if (Instance.InvokeRequired)
                {
                    Instance.Invoke(new System.Action(() => {
                        Instance.DiaryClient.SendData("WriteDiary:[User Interface]::" + value, ref resp);
                    }));
                }
                else
                {
                    Instance.DiaryClient.SendData("WriteDiary:[User Interface]::" + value, ref resp);
                }
            }
        }
        /// <summary>
        /// Each typed overload sends value.ToString() under the current culture, so a double 1.5
        /// can go out as "1,5" where the comma is the decimal separator.
        /// </summary>
        public static void Write(uint value)
        {
            Write(value.ToString());
        }
        public static void Write(int value)
        {
            Write(value.ToString());
        }
        public static void Write(float value)
        {
            Write(value.ToString());
        }
        public static void Write(char value)
        {
            Write(value.ToString());
        }
        public static void Write(decimal value)
        {
            Write(value.ToString());
        }
        public static void Write(long value)
        {
            Write(value.ToString());
        }
        public static void Write(double value)
        {
            Write(value.ToString());
        }
        public static void Write(ulong value)
        {
            Write(value.ToString());
        }
        public static void Write(bool value)
        {
            Write(value.ToString());
        }
        /// <summary>
        /// Sends only a newline, the same text as WriteLine().
        /// </summary>
        public static void Write()
        {
            Write("\n");
        }
        /// <summary>
        /// Sends whatever the object's own ToString returns.
        /// </summary>
        public static void Write(object value)
        {
            Write(value.ToString());
        }
        /// <summary>
        /// The WriteLine overloads send the same text as Write with "\n" appended; for example,
        /// WriteLine(42) sends "42\n".
        /// </summary>
        public static void WriteLine(uint value)
        {
            Write(value.ToString() + "\n");
        }
        public static void WriteLine(int value)
        {
            Write(value.ToString() + "\n");
        }
        public static void WriteLine(float value)
        {
            Write(value.ToString() + "\n");
        }
        public static void WriteLine(char value)
        {
            Write(value.ToString() + "\n");
        }
        public static void WriteLine(decimal value)
        {
            Write(value.ToString() + "\n");
        }
        public static void WriteLine(long value)
        {
            Write(value.ToString() + "\n");
        }
        public static void WriteLine(double value)
        {
            Write(value.ToString() + "\n");
        }
        public static void WriteLine(ulong value)
        {
            Write(value.ToString() + "\n");
        }
        public static void WriteLine(string value)
        {
            Write(value + "\n");
        }
        public static void WriteLine(bool value)
        {
            Write(value.ToString() + "\n");
        }
        public static void WriteLine()
        {
            Write("\n");
        }
        public static void WriteLine(object value)
        {
            Write(value.ToString() + "\n");
        }
        /// <summary>
        /// The format text is sent as it stands, with each argument's text appended in order and a
        /// newline at the end; for example, ("x=", 5) sends "x=5\n".
        /// </summary>
        public static void WriteLine(string format, object arg0)
        {
            Write(format.ToString() + arg0.ToString() + "\n");
        }
        public static void WriteLine(string format, object arg0, object arg1)
        {
            Write(format.ToString() + arg0.ToString() + arg1.ToString() + "\n");
        }
        public static void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            Write(format.ToString() + arg0.ToString() + arg1.ToString() + arg2.ToString() + "\n");
        }
    }
}
