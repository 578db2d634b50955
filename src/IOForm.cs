/*
 * Builds the document tab for one controller module, using the tab's caption and the Info string.
 * When the form is first shown, it works out connection settings, either serial or Ethernet, and
 * stores them in cConfig. It then loads the module's JSON description and builds the controls that
 * description lists. Next it applies styling, wires events and initialises the module, showing a
 * progress bar on a grey overlay while it works. Named controls are kept in _Controls so that
 * parents can be resolved by name and the controls can be unregistered from LanguageManager on
 * close.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using static WelvaTro.DetailForm;

namespace WelvaTro
{
    public partial class IOForm : DockContent
    {
        public Assembly WindowsFormsAssembly = typeof(System.Windows.Forms.TextBox).Assembly;
        public String Info { get; set; } = "";//情報
        public TCPClientNoBlock ModuleClient { get; set; }//クライアント
        /// <summary>
        /// Records the layout that TabText was parsed with; it is set to a different template for
        /// the serial and Ethernet cases.
        /// </summary>
        public String TabTextFormat = "";//フォーマット形式
        /// <summary>
        /// Starts true and is cleared only by the Ethernet subnet check in the Shown handler.
        /// </summary>
        public Boolean Is_SameSubnet = true;//サブネットが同じか
        public Boolean Is_Connect = true;//接続できたか
        /// <summary>
        /// Filled in the Shown handler with string or integer values, depending on the connection
        /// type; Address is always held as a two-digit hex string.
        /// </summary>
        public Dictionary<String, Object> cConfig = new Dictionary<String, Object>(); //コントローラの設定
        /// <summary>
        /// Name-to-control registry: "IO_tc" plus every JSON control that has a non-empty name; a
        /// repeated name overwrites the earlier entry.
        /// </summary>
        public Dictionary<String, Control> _Controls = new Dictionary<String, Control>();
        public JSON_Interpreter Module_json = new JSON_Interpreter();
        private Boolean Is_Loading_Finish = false;//読み込み完了
        private Boolean Is_Event_Enable = false;//イベント有効が有効か
        private Boolean Is_Init_Failed = false;//初期化失敗
        private Panel loading_pl = new Panel() { Dock = DockStyle.Fill, BackColor = Color.DarkGray };
        private cProgressBar load_cpb = new cProgressBar()
        {
            Value = 0,
            Maximum = 100,
            Width = 150,
            Height = 30,
            Anchor = AnchorStyles.None,
            Margin = new Padding(0),
            Style = System.Windows.Forms.ProgressBarStyle.Continuous,
            VisualMode = cProgressBarMode.CustomText,
            CustomText = "Loading...",
            TextFont = new Font("微軟正黑體", 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136))),
        };
        ToolTip IOToolTip = new ToolTip(); // ツールチップ    
        private System.ComponentModel.IContainer components = null;
        #region コンストラクタ
        public IOForm()
        {
            this.InitializeComponent();
            // The close button stays hidden during loading; the shown code turns it back on only
            // when the module JSON fails to load.
            CloseButton = false;
            DockAreas = DockAreas.Document;
            Shown += (s, e) =>
             {
                 //loading
                 Controls.Add(loading_pl);
                 // Centres the bar on the form, e.g. a 400x300 form gives (125,135).
                 load_cpb.Location = new Point((Width - load_cpb.Width) / 2, (Height - load_cpb.Height) / 2);
                 loading_pl.Controls.Add(load_cpb);
                 // The controller name is the caption text before the first '['; it also names the
                 // module JSON file that is loaded below.
                 String cName = TabText.Split('[')[0]; //コントローラー名
                 // Checked before "Ethernet", so a caption containing both words is parsed as
                 // serial.
                 if (TabText.Contains("COM"))
                 {
                     //Serial
                     String Serial = TabText.Split('[')[1].Split(']')[0];
                     // The bracketed part splits on ':' into address, protocol, baud rate and
                     // parity, in that order.
                     String[] Ops = Serial.Split(':');
                     cConfig["Name"] = cName;
                     // Takes the text after the closing ']' and drops its first two characters.
                     cConfig["COM"] = TabText.Split('[')[1].Split(']')[1].Substring(2);
                     // The address is parsed as decimal and stored as hex, e.g. "17" becomes "11"
                     // and "1" becomes "01".
                     cConfig["Address"] = Int32.Parse(Ops[0]).ToString("X2");
                     // "ASC Code" is mapped to "DCON"; any other protocol name is kept as it is.
                     cConfig["Protocol"] = Ops[1] == "DCON" ? "DCON" : Ops[1] == "ASC Code" ? "DCON" : Ops[1];
                     cConfig["BaudRate"] = Int32.Parse(Ops[2]);
                     cConfig["Parity"] = Ops[3];
                     cConfig["Version"] = 0;
                     // The interface is the caption text after the first "::".
                     cConfig["Interface"] = TabText.Split(new String[] { "::" }, StringSplitOptions.None)[1];
                     TabTextFormat = "Name[Address:Protocol:BaudRate:Parity]::Interface";
                 }
                 else if (TabText.Contains("Ethernet"))
                 {
                     //Ethernet
                     String[] Eths = Info.Split(new Char[] { '[', ']' });

                     cConfig["Name"] = cName;
                     // The target IP is the first bracketed caption text, cut at '/'.
                     cConfig["IP"] = TabText.Split(new Char[] { '[', ']' })[1].Split('/')[0];
                     cConfig["Protocol"] = Eths[1];
                     // Empty fields fall back to "FF" for the address and "502" for the port; a
                     // non-empty address is turned from decimal into two-digit hex.
                     cConfig["Address"] = String.IsNullOrEmpty(Eths[3]) ? "FF" : Int32.Parse(Eths[3]).ToString("X2");
                     cConfig["Port"] = String.IsNullOrEmpty(Eths[5]) ? "502" : Int32.Parse(Eths[5]).ToString();
                     cConfig["Alias"] = Eths[7];
                     cConfig["Mask"] = Eths[9];
                     cConfig["Gateway"] = Eths[11];
                     cConfig["MAC"] = Eths[13];
                     cConfig["DHCP"] = Eths[15];

                     // The local IP is the second ':'-separated piece of the interface text.
                     cConfig["MyIP"] = TabText.Split(new String[] { "::" }, StringSplitOptions.None)[1].Split(':')[1];
                     cConfig["MyPort"] = 0;

                     cConfig["Version"] = 0;
                     cConfig["Interface"] = TabText.Split(new String[] { "::" }, StringSplitOptions.None)[1];
                     TabTextFormat = "Name[IP/Mask]::Interface";

                     ////Subnet mask
                     Byte[] from_ip = System.Net.IPAddress.Parse(cConfig["MyIP"].ToString()).GetAddressBytes();
                     Byte[] mask = System.Net.IPAddress.Parse("255.255.0.0").GetAddressBytes();
                     Byte[] to_ip = System.Net.IPAddress.Parse(cConfig["IP"].ToString()).GetAddressBytes();
                     for (int i = 0; i < from_ip.Length; i++)
                     {
                         if (((from_ip[i] & mask[i]) == (to_ip[i] & mask[i])) == false)
                         {
                             Is_SameSubnet = false;
                         }
                     }
                     if (Is_SameSubnet == false)
                     {
                         // The message is joined to the caption with the "_--_--_ERROR_" marker.
                         DetailForm.Add(TabText + "_--_--_ERROR_" + LanguageManager.DefaultMessages["_Not_Same_Subnet_"].GetString());
                     }
                 }
                 load_cpb.Value = 100;
                 load_cpb.CustomText = "Loading data from file...";
                 load_cpb.Refresh();
                 // The path is relative, so it is resolved against the process's current
                 // directory.
                 Module_json.LoadJson(@".\System\Modules\" + cName + ".json");
                 if (Module_json.Info != null)
                 {
                     load_cpb.Value = 0;
                     load_cpb.CustomText = "Creating controls...";
                     load_cpb.Refresh();
                     Create_Component();

                     load_cpb.Value = 33;
                     load_cpb.CustomText = "Changing style...";
                     load_cpb.Refresh();
                     StyleManager.ApplyFont(this);
                     load_cpb.Value = 66;
                     load_cpb.Refresh();
                     StyleManager.ApplyForeColor(this);
                     load_cpb.Value = 100;
                     load_cpb.Refresh();
                     StyleManager.ApplyBackColor(this);

                     // Events are wired only after the controls are created and styled.
                     Set_Events(Module_json);
                     InitModule();

                     //エラー処理
                     if (Module_json.Info.Name == "")
                     {
                         MessageForm.Write(TabText.Split(new String[] { "::" }, StringSplitOptions.None)[0] + ":\n    Missing Name in IO file.", new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                     }
                     else if (Module_json.Info.Series == "")
                     {
                         MessageForm.Write(TabText.Split(new String[] { "::" }, StringSplitOptions.None)[0] + ":\n    Missing Series in IO file.", new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                     }
                     else if (Module_json.Info.Description == "")
                     {
                         MessageForm.Write(TabText.Split(new String[] { "::" }, StringSplitOptions.None)[0] + ":\n    Missing Description in IO file.", new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                     }
                     else if (Module_json.Info.Version == 0)
                     {
                         MessageForm.Write(TabText.Split(new String[] { "::" }, StringSplitOptions.None)[0] + ":\n    Missing Version in IO file.", new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                     }
                     else if (Module_json.Info.DocumentVersion == 0)
                     {
                         MessageForm.Write(TabText.Split(new String[] { "::" }, StringSplitOptions.None)[0] + ":\n    Missing DocumentVersion in IO file.", new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                     }
                 }
                 else
                 {
                     // If the JSON failed to load, the bar and overlay are removed, marshalling to
                     // the UI thread when needed, and the close button is turned back on.
                     if (loading_pl.InvokeRequired)
                     {
                         loading_pl.Invoke(new Action(() =>
                         {
                             loading_pl.Controls.Remove(load_cpb);
                         }));
                     }
                     else
                     {
                         loading_pl.Controls.Remove(load_cpb);
                     }
                     if (InvokeRequired)
                     {
                         Invoke(new Action(() =>
                         {
                             Controls.Remove(loading_pl);
                         }));
                     }
                     else
                     {
                         Controls.Remove(loading_pl);
                     }
                     CloseButton = true;
                 }
             };

            FormClosing += (sender, e) =>
            {
                //Control削除
                foreach (Control _ctrl in _Controls.Values)
                {
                    if (_ctrl != null)
                    {
                        LanguageManager.Remove(_ctrl);
                    }
                }
            };
        }
        #endregion
        #region デザイン
        /// <summary>
        /// Runs in two passes over the JSON control list. The first creates and registers every
        /// control; the second sets parents by name, so a parent listed after its child is still
        /// found.
        /// </summary>
        public void Create_Component()
        {
            //TabControl表示
            cTabControl IO_tc = new cTabControl() { Name = "IO_tc", Text = "", Parent = this };
            _Controls["IO_tc"] = IO_tc;
            if (Module_json.Info != null)
            {
                Int32 i = 0;
                foreach (JSON_Interpreter.ControlInfo _ctrl in Module_json.Info.UI.Controls)
                {
                    Control ctrl = CreateControl(_ctrl, Module_json);
                    if (!String.IsNullOrEmpty(_ctrl.Name))
                    {
                        _Controls[_ctrl.Name] = ctrl;
                    }
                    // These container types receive the shared tooltip through a property looked
                    // up by the name "_ToolTip".
                    if (ctrl is cTabPage || ctrl is cFlowLayoutPanel || ctrl is cGroupBox || ctrl is cTableLayoutPanel)
                    {
                        PropertyInfo pi = ctrl.GetType().GetProperty("_ToolTip");
                        pi.SetValue(ctrl, IOToolTip, null);
                    }
                    i++;
                    // Float division keeps the fraction from truncating to zero, e.g. control 3 of
                    // 12 gives 25.
                    load_cpb.Value = (int)(((float)i / (float)Module_json.Info.UI.Controls.Count) * 100);
                    load_cpb.Refresh();
                    // Building happens on the UI thread, so DoEvents lets the progress bar
                    // repaint; it also processes any other pending messages while the loop runs.
                    System.Threading.Thread.Sleep(1);
                    Application.DoEvents();
                }
                //再定義
                foreach (JSON_Interpreter.ControlInfo _ctrl in Module_json.Info.UI.Controls)
                {
                    Control ctrl;
                    // Unnamed controls were never registered, so they keep the parent they got at
                    // creation.
                    if (!String.IsNullOrEmpty(_ctrl.Name) && _Controls.TryGetValue(_ctrl.Name, out ctrl))
                    {
                        if (ctrl != null)
                        {
                            // The literal "this" attaches the control directly to the form.
                            if (_ctrl.Parent == "this")
                            {
                                ctrl.Parent = this;
                            }
                            else
                            {
                                Control p;
                                // If the parent name is missing or not registered, the control keeps
                                // whatever parent it got when it was created.
                                if (_ctrl.Parent != null && _Controls.TryGetValue(_ctrl.Parent, out p))
                                {
                                    ctrl.Parent = p;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
