namespace WelvaTro
{
    partial class MainForm
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            Main_MenuStrip = new System.Windows.Forms.MenuStrip();
            Name_tstxt = new System.Windows.Forms.ToolStripTextBox();
            File_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Diary_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Exit_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Function_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Windows_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Layout_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Vertical_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Horizontal_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Overlapping_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Settings_stmi = new System.Windows.Forms.ToolStripMenuItem();
            Style_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Language_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            Help_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            About_tsmi = new System.Windows.Forms.ToolStripMenuItem();
            panel1 = new System.Windows.Forms.Panel();
            LOGO_pb = new System.Windows.Forms.PictureBox();
            panel2 = new System.Windows.Forms.Panel();
            btn_Exit = new System.Windows.Forms.Button();
            imgl_icon = new System.Windows.Forms.ImageList(components);
            MainDockPanel = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            Main_MenuStrip.SuspendLayout();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)LOGO_pb).BeginInit();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // Main_MenuStrip
            // 
            Main_MenuStrip.BackColor = System.Drawing.Color.Transparent;
            Main_MenuStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            Main_MenuStrip.Font = new System.Drawing.Font("微軟正黑體", 9.75F);
            Main_MenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { Name_tstxt, File_tsmi, Function_tsmi, Settings_stmi, Help_tsmi });
            Main_MenuStrip.Location = new System.Drawing.Point(3, 3);
            Main_MenuStrip.Name = "Main_MenuStrip";
            Main_MenuStrip.Padding = new System.Windows.Forms.Padding(0);
            Main_MenuStrip.Size = new System.Drawing.Size(449, 39);
            Main_MenuStrip.TabIndex = 1;
            // 
            // Name_tstxt
            // 
            Name_tstxt.BackColor = System.Drawing.SystemColors.Control;
            Name_tstxt.BorderStyle = System.Windows.Forms.BorderStyle.None;
            Name_tstxt.Enabled = false;
            Name_tstxt.Font = new System.Drawing.Font("微軟正黑體", 9.75F);
            Name_tstxt.Name = "Name_tstxt";
            Name_tstxt.ReadOnly = true;
            Name_tstxt.Size = new System.Drawing.Size(215, 39);
            Name_tstxt.Text = "IXRORA Robust I/O Utility";
            Name_tstxt.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // File_tsmi
            // 
            File_tsmi.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { Diary_tsmi, Exit_tsmi });
            File_tsmi.Name = "File_tsmi";
            File_tsmi.Size = new System.Drawing.Size(40, 39);
            File_tsmi.Text = "File";
            // 
            // Diary_tsmi
            // 
            Diary_tsmi.Name = "Diary_tsmi";
            Diary_tsmi.Size = new System.Drawing.Size(108, 22);
            Diary_tsmi.Text = "Diary";
            // 
            // Exit_tsmi
            // 
            Exit_tsmi.BackColor = System.Drawing.Color.Transparent;
            Exit_tsmi.Name = "Exit_tsmi";
            Exit_tsmi.Size = new System.Drawing.Size(108, 22);
            Exit_tsmi.Text = "Exit";
            // 
            // Function_tsmi
            // 
            Function_tsmi.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { Windows_tsmi, Layout_tsmi });
            Function_tsmi.Name = "Function_tsmi";
            Function_tsmi.Size = new System.Drawing.Size(73, 39);
            Function_tsmi.Text = "Function";
            // 
            // Windows_tsmi
            // 
            Windows_tsmi.BackColor = System.Drawing.Color.Transparent;
            Windows_tsmi.Name = "Windows_tsmi";
            Windows_tsmi.Size = new System.Drawing.Size(132, 22);
            Windows_tsmi.Text = "Windows";
            // 
            // Layout_tsmi
            // 
            Layout_tsmi.BackColor = System.Drawing.Color.Transparent;
            Layout_tsmi.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { Vertical_tsmi, Horizontal_tsmi, Overlapping_tsmi });
            Layout_tsmi.Name = "Layout_tsmi";
            Layout_tsmi.Size = new System.Drawing.Size(132, 22);
            Layout_tsmi.Text = "Layout";
            // 
            // Vertical_tsmi
            // 
            Vertical_tsmi.Name = "Vertical_tsmi";
            Vertical_tsmi.Size = new System.Drawing.Size(151, 22);
            Vertical_tsmi.Text = "Vertical";
            // 
            // Horizontal_tsmi
            // 
            Horizontal_tsmi.Name = "Horizontal_tsmi";
            Horizontal_tsmi.Size = new System.Drawing.Size(151, 22);
            Horizontal_tsmi.Text = "Horizontal";
            // 
            // Overlapping_tsmi
            // 
            Overlapping_tsmi.Name = "Overlapping_tsmi";
            Overlapping_tsmi.Size = new System.Drawing.Size(151, 22);
            Overlapping_tsmi.Text = "Overlapping";
            // 
            // Settings_stmi
            // 
            Settings_stmi.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { Style_tsmi, Language_tsmi });
            Settings_stmi.Name = "Settings_stmi";
            Settings_stmi.Size = new System.Drawing.Size(69, 39);
            Settings_stmi.Text = "Settings";
            // 
            // Style_tsmi
            // 
            Style_tsmi.BackColor = System.Drawing.Color.Transparent;
            Style_tsmi.Name = "Style_tsmi";
            Style_tsmi.Size = new System.Drawing.Size(136, 22);
            Style_tsmi.Text = "Style";
            // 
            // Language_tsmi
            // 
            Language_tsmi.Name = "Language_tsmi";
            Language_tsmi.Size = new System.Drawing.Size(136, 22);
            Language_tsmi.Text = "Language";
            // 
            // Help_tsmi
            // 
            Help_tsmi.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { About_tsmi });
            Help_tsmi.Name = "Help_tsmi";
            Help_tsmi.Size = new System.Drawing.Size(48, 39);
            Help_tsmi.Text = "Help";
            // 
            // About_tsmi
            // 
            About_tsmi.Name = "About_tsmi";
            About_tsmi.Size = new System.Drawing.Size(114, 22);
            About_tsmi.Text = "About";
            // 
            // panel1
            // 
            panel1.AutoSize = true;
            panel1.Controls.Add(Main_MenuStrip);
            panel1.Dock = System.Windows.Forms.DockStyle.Left;
            panel1.Font = new System.Drawing.Font("微軟正黑體", 9.75F);
            panel1.Location = new System.Drawing.Point(137, 0);
            panel1.Margin = new System.Windows.Forms.Padding(0);
            panel1.Name = "panel1";
            panel1.Padding = new System.Windows.Forms.Padding(3);
            panel1.Size = new System.Drawing.Size(455, 45);
            panel1.TabIndex = 3;
            panel1.MouseDown += Panel1_MouseDown;
            // 
            // LOGO_pb
            // 
            LOGO_pb.Dock = System.Windows.Forms.DockStyle.Left;
            LOGO_pb.Location = new System.Drawing.Point(0, 0);
            LOGO_pb.Name = "LOGO_pb";
            LOGO_pb.Padding = new System.Windows.Forms.Padding(3);
            LOGO_pb.Size = new System.Drawing.Size(137, 45);
            LOGO_pb.TabIndex = 2;
            LOGO_pb.TabStop = false;
            // 
            // panel2
            // 
            panel2.BackColor = System.Drawing.Color.Transparent;
            panel2.Controls.Add(btn_Exit);
            panel2.Controls.Add(panel1);
            panel2.Controls.Add(LOGO_pb);
            panel2.Dock = System.Windows.Forms.DockStyle.Top;
            panel2.Location = new System.Drawing.Point(5, 5);
            panel2.Margin = new System.Windows.Forms.Padding(0);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(1282, 45);
            panel2.TabIndex = 4;
            panel2.MouseDown += Panel2_MouseDown;
            // 
            // btn_Exit
            // 
            btn_Exit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btn_Exit.Cursor = System.Windows.Forms.Cursors.Hand;
            btn_Exit.FlatAppearance.BorderSize = 0;
            btn_Exit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btn_Exit.ImageIndex = 1;
            btn_Exit.ImageList = imgl_icon;
            btn_Exit.Location = new System.Drawing.Point(1239, 5);
            btn_Exit.Name = "btn_Exit";
            btn_Exit.Size = new System.Drawing.Size(40, 40);
            btn_Exit.TabIndex = 8;
            btn_Exit.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            btn_Exit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            btn_Exit.UseVisualStyleBackColor = true;
            // 
            // imgl_icon
            // 
            imgl_icon.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imgl_icon.ImageStream");
            imgl_icon.TransparentColor = System.Drawing.Color.Transparent;
            imgl_icon.Images.SetKeyName(0, "Connect_LocalHost.png");
            imgl_icon.Images.SetKeyName(1, "Exit.png");
            imgl_icon.Images.SetKeyName(2, "Light_8_01_128pt.png");
            imgl_icon.Images.SetKeyName(3, "Light_8_02_128pt.png");
            imgl_icon.Images.SetKeyName(4, "Exit_white.png");
            imgl_icon.Images.SetKeyName(5, "Exit_red.png");
            imgl_icon.Images.SetKeyName(6, "btn_icon.png");
            imgl_icon.Images.SetKeyName(7, "Diary_enable.png");
            imgl_icon.Images.SetKeyName(8, "Diary_Disable.png");
            // 
            // MainDockPanel
            // 
            MainDockPanel.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            MainDockPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            MainDockPanel.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,  136);
            MainDockPanel.Location = new System.Drawing.Point(5, 50);
            MainDockPanel.Name = "MainDockPanel";
            MainDockPanel.Size = new System.Drawing.Size(1282, 526);
            MainDockPanel.TabIndex = 6;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Control;
            ClientSize = new System.Drawing.Size(1292, 581);
            ControlBox = false;
            Controls.Add(MainDockPanel);
            Controls.Add(panel2);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            MainMenuStrip = Main_MenuStrip;
            Name = "MainForm";
            Padding = new System.Windows.Forms.Padding(5);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "IXRORA Robust I/O Utility";
            Main_MenuStrip.ResumeLayout(false);
            Main_MenuStrip.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)LOGO_pb).EndInit();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.MenuStrip Main_MenuStrip;
        private System.Windows.Forms.ToolStripMenuItem File_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Exit_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Settings_stmi;
        private System.Windows.Forms.ToolStripMenuItem Help_tsmi;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox LOGO_pb;
        private System.Windows.Forms.Panel panel2;
        private WeifenLuo.WinFormsUI.Docking.DockPanel MainDockPanel;
        private System.Windows.Forms.Button btn_Exit;
        private System.Windows.Forms.ImageList imgl_icon;
        private System.Windows.Forms.ToolStripTextBox Name_tstxt;
        private System.Windows.Forms.ToolStripMenuItem Style_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Language_tsmi;
        private System.Windows.Forms.ToolStripMenuItem About_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Function_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Windows_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Layout_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Vertical_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Horizontal_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Overlapping_tsmi;
        private System.Windows.Forms.ToolStripMenuItem Diary_tsmi;
    }
}
