/*
 * Turns a list of command descriptions into text requests for ModuleClient, one request per
 * command, and fills each command's parameters from the configuration, form controls, expressions
 * or literal values. Both methods first pick the ResponsePaintTimer of the control that triggered
 * them and start or reset it. They then walk the list in order, build each command through
 * Module_json's command table, check the configured device version, and pass a request line with a
 * response callback to ModuleClient.SendData. SendRecvCmds chooses a COM or Ethernet request from
 * the configured interface, while UDPSearch always sends a UDP search request over Ethernet.
 * Failures such as a version that is too low, or a list with no usable command, are written to
 * DetailForm and shown by recoloring the paint timer.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
	public partial class IOForm : DockContent
    {
        /// <summary>
        /// Sends the commands of CMDs in list order. CTR is the control whose action started the
        /// send and may be null; in that case no paint timer is touched and every callback receives
        /// null. Replies are handled later in DisplayResponse, so this method only builds, checks
        /// and hands over requests.
        /// </summary>
        public void SendRecvCmds(List<JSON_Interpreter.CMDs> CMDs, Control CTR)
        {
            // Set as soon as any command passes the version check and never cleared. It decides
            // whether the "No Valid Commands" message is written after the last command.
            var bValidCommand = false;
            // One dictionary serves the whole call. Values from earlier commands stay in it and
            // can be overwritten by later ones. The same object goes to every response callback,
            // so a callback reads whatever the dictionary holds at the moment the callback runs.
            var inputpara = new Dictionary<string, string>();
            // Stays null when CTR is null or is none of the six control types handled below.
            cResponsePaintTimer painttimer = null;
            if (CTR != null)
            {
                // Each handled control type carries its own ResponsePaintTimer, and this chain of
                // casts picks it. A timer that is not painting yet is marked and started; a timer
                // that is already painting is reset.
                var button = CTR as cButton;
                if (button != null)
                {
                    painttimer = button.ResponsePaintTimer;
                    // Painting is set here, so a later call for the same control finds it true and
                    // resets the timer instead of starting it again.
                    if (painttimer.Painting == false)
                    {
                        painttimer.Painting = true;
                        painttimer.Start();
                    }
                    else
                    {
                        painttimer.Reset();
                    }
                }
                else
                {
                    var textbox = CTR as cTextBox;
                    if (textbox != null)
                    {
                        painttimer = textbox.ResponsePaintTimer;
                        if (painttimer.Painting == false)
                        {
                            painttimer.Painting = true;
                            painttimer.Start();
                        }
                        else
                        {
                            painttimer.Reset();
                        }
                    }
                    else
                    {
                        var checkbox = CTR as cCheckBox;
                        if (checkbox != null)
                        {
                            painttimer = checkbox.ResponsePaintTimer;
                            if (painttimer.Painting == false)
                            {
                                painttimer.Painting = true;
                                painttimer.Start();
                            }
                            else
                            {
                                painttimer.Reset();
                            }
                        }
                        else
                        {
                            var combobox = CTR as cComboBox;
                            if (combobox != null)
                            {
                                painttimer = combobox.ResponsePaintTimer;
                                if (painttimer.Painting == false)
                                {
                                    painttimer.Painting = true;
                                    painttimer.Start();
                                }
                                else
                                {
                                    painttimer.Reset();
                                }
                            }
                            else
                            {
                                var nupDown = CTR as cNumericUpDown;
                                if (nupDown != null)
                                {
                                    painttimer = nupDown.ResponsePaintTimer;
                                    if (painttimer.Painting == false)
                                    {
                                        painttimer.Painting = true;
                                        painttimer.Start();
                                    }
                                    else
                                    {
                                        painttimer.Reset();
                                    }
                                }
                                else
                                {
                                    // Unlike the other types, a cTimer whose timer is already
                                    // painting is left alone, because this branch has no Reset.
                                    var timer = CTR as cTimer;
                                    if (timer != null)
                                    {
                                        painttimer = timer.ResponsePaintTimer;
                                        if (painttimer.Painting == false)
                                        {
                                            painttimer.Painting = true;
                                            painttimer.Start();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Commands are processed in list order. An empty list sends nothing, writes no message
            // and leaves the paint timer as it was started above.
            foreach (var cmd in CMDs)
            {
                var cmdname = cmd.Name;
                var paras = cmd.Parameters;
                var output = cmd.Refers;
                var ctrls = cmd.Controls;
                var msgs = cmd.Messages;
                // A command without Parameters is built from whatever inputpara already holds from
                // earlier commands.
                if (paras != null)
                {
                    foreach (var para in paras)
                    {
                        // Only entries whose first key is "Para" are used. The value of "Para"
                        // names the template parameter, and the second key names where its value
                        // comes from. Entries with a single key, or with any other second key, are
                        // skipped.
                        if (para.Count > 0 && para.Keys.ElementAt(0) == "Para")
                        {
                            if (para.Count > 1 && para.Keys.ElementAt(1) == "Current")
                            {
                                // Current copies a configuration value, named by the entry,
                                // unchanged as text.
                                inputpara[para["Para"].ToString()] = cConfig[para["Current"].ToString()].ToString();
                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "Control")
                            {
                                // Control reads one named control. A control of none of the four
                                // types below writes nothing, so the parameter keeps any earlier
                                // value or stays absent.
                                var xcombo = _Controls[para["Control"].ToString()] as cComboBox;
                                if (xcombo != null)
                                {
                                    // For a combo box, the selected item's Code is written in hex
                                    // with no padding, so a Code of 10 gives "A" and 300 gives
                                    // "12C".
                                    inputpara[para["Para"].ToString()] = (((cComboBoxItem)xcombo.SelectedItem).Code).ToString("X");
                                }
                                else
                                {
                                    var xtext = _Controls[para["Control"].ToString()] as cTextBox;
                                    if (xtext != null)
                                    {
                                        // For a text box, the text is read as a decimal integer
                                        // and written as hex with at least two digits, so "10"
                                        // gives "0A" and "300" gives "12C".
                                        inputpara[para["Para"].ToString()] = (int.Parse(xtext.Text)).ToString("X2");
                                    }
                                    else
                                    {
                                        var xupdown = _Controls[para["Control"].ToString()] as cNumericUpDown;
                                        if (xupdown != null)
                                        {
                                            // For a numeric up-down, the value is converted to
                                            // Int16, rounded to the nearest whole number with ties
                                            // going to even, and written as at least two hex
                                            // digits. A negative value such as -1 comes out as
                                            // "FFFF".
                                            inputpara[para["Para"].ToString()] = (Convert.ToInt16(xupdown.Value)).ToString("X2");
                                        }
                                        else
                                        {
                                            var xcheck = _Controls[para["Control"].ToString()] as cCheckBox;
                                            if (xcheck != null)
                                            {
                                                // For a check box, the value is "FF" when checked
                                                // and "00" when not.
                                                if (xcheck.Checked == true)
                                                {
                                                    inputpara[para["Para"].ToString()] = ("FF");
                                                }
                                                else
                                                {
                                                    inputpara[para["Para"].ToString()] = ("00");
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "Controls")
                            {
                                // Controls packs several check boxes into one number, one bit
                                // each. The names are separated by '+', and the first name ends up
                                // in the most significant bit.
                                var bits = 0;
                                var bitControls = para["Controls"].ToString().Split('+');
                                foreach (var bitControl in bitControls)
                                {
                                    // Combo boxes, text boxes and up-downs in the list are skipped
                                    // without taking a bit, and so is a control of any other type.
                                    var xcombo = _Controls[bitControl] as cComboBox;
                                    if (xcombo != null)
                                    {
                                        continue;
                                    }
                                    var xtext = _Controls[bitControl] as cTextBox;
                                    if (xtext != null)
                                    {
                                        continue;
                                    }
                                    var xupdown = _Controls[bitControl] as cNumericUpDown;
                                    if (xupdown != null)
                                    {
                                        continue;
                                    }
                                    var xcheck = _Controls[bitControl] as cCheckBox;
                                    if (xcheck != null)
                                    {
                                        if (xcheck.Checked == true)
                                        {
                                            // Each check box shifts the earlier bits left by one
                                            // and puts its own state in bit 0. For "A+B+C" with A
                                            // checked, B clear and C checked, bits goes 1, then
                                            // 10, then 101, so it ends at 5 and the parameter is
                                            // "05".
                                            bits = bits << 1;
                                            bits = bits | 0x01;
                                        }
                                        else
                                        {
                                            bits = bits << 1;
                                            // After the shift, bit 0 is already zero. The mask
                                            // also drops anything above bit 15 at this step, while
                                            // the checked branch keeps every bit.
                                            bits = bits & 0xFFFE;
                                        }
                                    }
                                }
                                // X2 pads to two digits but never cuts, so nine check boxes can
                                // give three hex digits. If none of the names is a check box, the
                                // parameter is "00".
                                inputpara[para["Para"].ToString()] = bits.ToString("X2");
                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "Controlf")
                            {
                                // Controlf evaluates an expression whose parameters come from the
                                // form's controls. The result is read as a float and narrowed to a
                                // signed byte, which drops any fraction: 2.7 gives "02", and -3
                                // gives "FD", its two's-complement byte.
                                var ef = new Expression_Function(para["Controlf"].ToString());
                                ef.SetParametersfromControls(_Controls);
                                inputpara[para["Para"].ToString()] =
                                    ((SByte)Convert.ToSingle(ef.ReturnObject().ToString())).ToString("X2");
                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "ControlX")
                            {
                                // ControlX works like Controlf but narrows to Int16 and writes
                                // four hex digits: 300.9 gives "012C" and -3 gives "FFFD".
                                var ef = new Expression_Function(para["ControlX"].ToString());
                                ef.SetParametersfromControls(_Controls);
                                inputpara[para["Para"].ToString()] =
                                    ((Int16)Convert.ToSingle(ef.ReturnObject().ToString())).ToString("X4");
                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "ControlStr")
                            {
                                // ControlStr uses the expression result as text, with no numeric
                                // conversion.
                                var ef = new Expression_Function(para["ControlStr"].ToString());
                                ef.SetParametersfromControls(_Controls);
                                inputpara[para["Para"].ToString()] = ef.ReturnObject().ToString();
                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "Input")
                            {
                                // Input takes a literal value from the entry itself.
                                inputpara[para["Para"].ToString()] = para["Input"].ToString();
                            }
                        }
                    }
                }
                // The template is built for the protocol named in the configuration. A null or
                // empty result skips the command without a message, though the last-command check
                // below still runs.
                var cmdtemplate = Module_json.Info.Command.BuildCommand(cConfig["Protocol"].ToString(), cmdname, inputpara);
                if (!String.IsNullOrEmpty(cmdtemplate))
                {
                    // The configured Version text is parsed as a decimal unsigned number on every
                    // pass and must be at least the command's support version.
                    var vers = Module_json.Info.Command.GetSupportVersion(cConfig["Protocol"].ToString(), cmdname);
                    if (UInt32.Parse(cConfig["Version"].ToString()) >= vers)
                    {
                        // The command is marked valid before the interface is checked. It
                        // therefore still counts as valid when the interface matches neither
                        // branch or the subnet check fails, even though nothing is sent.
                        bValidCommand = true;
                        var nPriority = Module_json.Info.Command.GetPriority(cConfig["Protocol"].ToString(), cmdname);
                        // When IsValidResponse is false, the COM request carries /NoResponse; the
                        // Ethernet request has no such option.
                        var IsValidRes = Module_json.Info.Command.IsValidResponse(cConfig["Protocol"].ToString(), cmdname);
                        // COM is tested first, so an interface string that contains both words
                        // takes this path.
                        if (cConfig["Interface"].ToString().Contains("COM"))
                        {
                            // The request is a single line: the SendCOM verb, slash options taken
                            // from the configuration, then /Cmd: with the built template, ended by
                            // a newline.
                            var sendData =
                                "SendCOM " +
                                string.Format("/COM:{0} ", cConfig["COM"]) +
                                string.Format("/Pro:{0} ", cConfig["Protocol"]) +
                                string.Format("/Par:{0} ", cConfig["Parity"]) +
                                string.Format("/Bau:{0} ", cConfig["BaudRate"]) +
                                string.Format("/Add:{0} ", cConfig["Address"]) +
                                (!IsValidRes ? "/NoResponse" : "") +
                                " /Cmd:" + cmdtemplate + "\n";
                            // The callback runs only when ModuleClient delivers a response. Each
                            // loop pass declares its own output, ctrls, msgs, cmdname and
                            // cmdtemplate, so each callback hands its own command's values on.
                            // painttimer is shared by every command in the list, and red from any
                            // reply stays whatever the other replies bring.
                            ModuleClient.SendData(cmdname, nPriority, sendData, (string res) =>
                            {
                                DisplayResponse(res, cmdname, output, ctrls, msgs, cmdtemplate, painttimer, inputpara);
                            });
                        }
                        else if (cConfig["Interface"].ToString().Contains("Ethernet"))
                        {
                            // Ethernet sends only when Is_SameSubnet holds. Otherwise an error
                            // line is logged and the paint timer is left as it is.
                            if (Is_SameSubnet)
                            {
                                // Same shape as the COM line, but it carries the local and remote
                                // IP and port instead of the serial settings.
                                var sendData =
                                    "SendEthernet " +
                                    string.Format("/cIP:{0} ", cConfig["MyIP"]) +
                                    string.Format("/cPort:{0} ", cConfig["MyPort"]) +
                                    string.Format("/sIP:{0} ", cConfig["IP"]) +
                                    string.Format("/sPort:{0} ", cConfig["Port"]) +
                                    string.Format("/Pro:{0} ", cConfig["Protocol"]) +
                                    "/Cmd:" + cmdtemplate + " \n";
                                ModuleClient.SendData(cmdname, nPriority, sendData, (string res) =>
                                {
                                    DisplayResponse(res, cmdname, output, ctrls, msgs, cmdtemplate, painttimer, inputpara);
                                });
                            }
                            else
                            {
                                // This log line has fixed placeholder fields where the version
                                // error puts the template and the versions.
                                DetailForm.Add(TabText + "_--_--_ERROR_" + LanguageManager.DefaultMessages["_Not_Same_Subnet_"].GetString());
                            }
                        }
                    }
                    else
                    {
                        // The version is too low, so the timer turns red and the log line shows
                        // both versions as four hex digits. For example, Version "258" against a
                        // support version of 0x0200 logs "0102:0200".
                        if (painttimer != null)
                        {
                            painttimer.Color = Color.Red;
                            painttimer.PaintStart = true;
                        }
                        string sMsg = LanguageManager.Translate("Command not support", "English:en");
                        DetailForm.Add(TabText + "_" + cmdtemplate + "_" + UInt32.Parse(cConfig["Version"].ToString()).ToString("X4") + ":" + vers.ToString("X4") + "_ERROR_" + sMsg);
                    }
                }
                // The end-of-list check compares the command with CMDs.Last() using ==, so it runs
                // on the final pass. If no command passed the version check, the timer turns dark
                // gray; when the last command was itself unsupported, this replaces the red set
                // just above.
                if (cmd == CMDs.Last() )
                {
                    if (bValidCommand == false)
                    {
                        if (painttimer != null)
                        {
                            painttimer.Color = Color.DarkGray;
                            painttimer.PaintStart = true;
                        }
                        string sMsg = LanguageManager.Translate("No Valid Commands", "English:en");
                        // cmdtemplate here belongs to the last command and may be null or empty.
                        DetailForm.Add(TabText + "_" + cmdtemplate + "__ERROR_" + sMsg); 
                    }
                }
            }
        }
        /// <summary>
        /// Follows SendRecvCmds, with these differences. The protocol is always "UDPSearch" and
        /// only Ethernet is used. "ControlX" and "ControlStr" sources are ignored. Text box values
        /// are passed as typed. The search response is added to the log as it came.
        /// </summary>
        public void UDPSearch(List<JSON_Interpreter.CMDs> CMDs, Control CTR)
        {
            // Uses the same control lookup, parameter sources and end-of-list rule as
            // SendRecvCmds; the comments below cover only where this method differs.
            var bValidCommand = false;
            var inputpara = new Dictionary<string, string>();
            // As above, this stays null for a null CTR or an unhandled control type, and every
            // callback then receives null.
            cResponsePaintTimer painttimer = null;
            if (CTR != null)
            {
                var button = CTR as cButton;
                if (button != null)
                {
                    painttimer = button.ResponsePaintTimer;
                    if (painttimer.Painting == false)
                    {
                        painttimer.Painting = true;
                        painttimer.Start();
                    }
                    else
                    {
                        painttimer.Reset();
                    }
                }
                else
                {
                    var textbox = CTR as cTextBox;
                    if (textbox != null)
                    {
                        painttimer = textbox.ResponsePaintTimer;
                        if (painttimer.Painting == false)
                        {
                            painttimer.Painting = true;
                            painttimer.Start();
                        }
                        else
                        {
                            painttimer.Reset();
                        }
                    }
                    else
                    {
                        var checkbox = CTR as cCheckBox;
                        if (checkbox != null)
                        {
                            painttimer = checkbox.ResponsePaintTimer;
                            if (painttimer.Painting == false)
                            {
                                painttimer.Painting = true;
                                painttimer.Start();
                            }
                            else
                            {
                                painttimer.Reset();
                            }
                        }
                        else
                        {
                            var combobox = CTR as cComboBox;
                            if (combobox != null)
                            {
                                painttimer = combobox.ResponsePaintTimer;
                                if (painttimer.Painting == false)
                                {
                                    painttimer.Painting = true;
                                    painttimer.Start();
                                }
                                else
                                {
                                    painttimer.Reset();
                                }
                            }
                            else
                            {
                                var nupDown = CTR as cNumericUpDown;
                                if (nupDown != null)
                                {
                                    painttimer = nupDown.ResponsePaintTimer;
                                    if (painttimer.Painting == false)
                                    {
                                        painttimer.Painting = true;
                                        painttimer.Start();
                                    }
                                    else
                                    {
                                        painttimer.Reset();
                                    }
                                }
                                else
                                {
                                    // As in SendRecvCmds, a cTimer that is already painting gets
                                    // no Reset.
                                    var timer = CTR as cTimer;
                                    if (timer != null)
                                    {
                                        painttimer = timer.ResponsePaintTimer;
                                        if (painttimer.Painting == false)
                                        {
                                            painttimer.Painting = true;
                                            painttimer.Start();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // One inputpara again serves every command and every callback in the list.
            foreach (var cmd in CMDs)
            {
                var cmdname = cmd.Name;
                var paras = cmd.Parameters;
                var output = cmd.Refers;
                var ctrls = cmd.Controls;
                var msgs = cmd.Messages;
                // A fresh ValidationResult is made for each command. Each callback gets the one
                // created on its own loop pass, unlike inputpara and painttimer, which all
                // callbacks share.
                var ret = new JSON_Interpreter.Command.ValidationResult();
                if (paras != null)
                {
                    foreach (var para in paras)
                    {
                        if (para.Count > 0 && para.Keys.ElementAt(0) == "Para")
                        {
                            if (para.Count > 1 && para.Keys.ElementAt(1) == "Current")
                            {
                                inputpara[para["Para"].ToString()] = cConfig[para["Current"].ToString()].ToString();
                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "Control")
                            {
                                var xcombo = _Controls[para["Control"].ToString()] as cComboBox;
                                if (xcombo != null)
                                {
                                    inputpara[para["Para"].ToString()] = (((cComboBoxItem)xcombo.SelectedItem).Code).ToString("X");
                                }
                                else
                                {
                                    var xtext = _Controls[para["Control"].ToString()] as cTextBox;
                                    if (xtext != null)
                                    {
                                        // No parsing happens here, so an empty text box becomes an
                                        // empty parameter value instead of a number.
                                        inputpara[para["Para"].ToString()] = xtext.Text;
                                    }
                                    else
                                    {
                                        var xupdown = _Controls[para["Control"].ToString()] as cNumericUpDown;
                                        if (xupdown != null)
                                        {
                                            inputpara[para["Para"].ToString()] = (Convert.ToInt16(xupdown.Value)).ToString("X2");
                                        }
                                        else
                                        {
                                            var xcheck = _Controls[para["Control"].ToString()] as cCheckBox;
                                            if (xcheck != null)
                                            {
                                                if (xcheck.Checked == true)
                                                {
                                                    inputpara[para["Para"].ToString()] = ("FF");
                                                }
                                                else
                                                {
                                                    inputpara[para["Para"].ToString()] = ("00");
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "Controls")
                            {
                                // Bits are packed as in SendRecvCmds: the first name becomes the
                                // most significant bit, and non-check-box names take no bit.
                                var bits = 0;
                                var bitControls = para["Controls"].ToString().Split('+');
                                foreach (var bitControl in bitControls)
                                {
                                    var xcombo = _Controls[bitControl] as cComboBox;
                                    if (xcombo != null)
                                    {
                                        continue;
                                    }
                                    var xtext = _Controls[bitControl] as cTextBox;
                                    if (xtext != null)
                                    {
                                        continue;
                                    }
                                    var xupdown = _Controls[bitControl] as cNumericUpDown;
                                    if (xupdown != null)
                                    {
                                        continue;
                                    }
                                    var xcheck = _Controls[bitControl] as cCheckBox;
                                    if (xcheck != null)
                                    {
                                        if (xcheck.Checked == true)
                                        {
                                            bits = bits << 1;
                                            bits = bits | 0x01;
                                        }
                                        else
                                        {
                                            bits = bits << 1;
                                            bits = bits & 0xFFFE;
                                        }
                                    }
                                }
                                inputpara[para["Para"].ToString()] = bits.ToString("X2");
                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "Controlf")
                            {
                                // The result is narrowed to a signed byte as in SendRecvCmds, so
                                // -3 again gives "FD".
                                var ef = new Expression_Function(para["Controlf"].ToString());
                                ef.SetParametersfromControls(_Controls);
                                inputpara[para["Para"].ToString()] =
                                    ((SByte)Convert.ToSingle(ef.ReturnObject().ToString())).ToString("X2");
                            }
                            else if (para.Count > 1 && para.Keys.ElementAt(1) == "Input")
                            {
                                inputpara[para["Para"].ToString()] = para["Input"].ToString();
                            }
                        }
                    }
                }
                // The protocol name is fixed, so the configured Protocol is not read. The
                // configured Version is still checked against the command's support version.
                var cmdtemplate = Module_json.Info.Command.BuildCommand("UDPSearch", cmdname, inputpara);
                if (!String.IsNullOrEmpty(cmdtemplate))
                {
                    var vers = Module_json.Info.Command.GetSupportVersion("UDPSearch", cmdname);
                    if (UInt32.Parse(cConfig["Version"].ToString()) >= vers)
                    {
                        bValidCommand = true;
                        var nPriority = Module_json.Info.Command.GetPriority("UDPSearch", cmdname);
                        // Only Ethernet interfaces send, and no subnet check is made. For any
                        // other interface the command counts as valid, but nothing is sent and
                        // nothing is logged, so the end-of-list message does not appear either.
                        if (cConfig["Interface"].ToString().Contains("Ethernet"))
                        {
                            // The request names only the local IP and the fixed protocol; it gives
                            // no server address or port.
                            var sendData =
                                "SendUDPSearch " +
                                string.Format("/cIP:{0} ", cConfig["MyIP"]) +
                                "/Pro:UDPSearch " +
                                "/Cmd:" + cmdtemplate + "\n";
                            ModuleClient.SendData(cmdname, nPriority, sendData, (string res) =>
                            {
                                // DisplayUDPSearchResponse receives the same values as
                                // DisplayResponse, plus this command's own ValidationResult.
                                DisplayUDPSearchResponse(res, cmdname, output, ctrls, msgs, cmdtemplate, painttimer, inputpara, ret);
                            });
                        } 
                    }
                    else
                    {
                        // For a version that is too low, the red timer and the log line match
                        // SendRecvCmds.
                        if (painttimer != null)
                        {
                            painttimer.Color = Color.Red;
                            painttimer.PaintStart = true;
                        }
                        string sMsg = LanguageManager.Translate("Command not support", "English:en");
                        DetailForm.Add(TabText + "_" + cmdtemplate + "_" + UInt32.Parse(cConfig["Version"].ToString()).ToString("X4") + ":" + vers.ToString("X4") + "_ERROR_" + sMsg);
                    }
                }
                // If no command passed the version check, the final pass paints dark gray and
                // logs, just as in SendRecvCmds.
                if (cmd == CMDs.Last())
                {
                    if (bValidCommand == false)
                    {
                        if (painttimer != null)
                        {
                            painttimer.Color = Color.DarkGray;
                            painttimer.PaintStart = true;
                        }
                        string sMsg = LanguageManager.Translate("No Valid Commands", "English:en");
                        DetailForm.Add(TabText + "_" + cmdtemplate + "__ERROR_" + sMsg); 
                    }
                }
            }
        }
    }
}
