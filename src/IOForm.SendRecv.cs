/*
 * Sends one command for this form's device and turns the space-separated reply into an indicator
 * color, configuration values, control updates, popup messages and a log line. SENDRECV reads the
 * inputs, calls SendCmd, then scans each reply token. A /Ret token sets the result code and a /Msg
 * token the logged text. A /Rec value is checked against the protocol held in cConfig and, if
 * valid, goes through the output entries: each entry's first key picks a source (Refe, Refes,
 * Refef, Refec, Para) and its second key a target (Current, Control, this). Afterwards the msgs
 * entries raise popups on success or failure, the indicator paint starts, and one line goes to
 * DetailForm.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Linq;


namespace WelvaTro
{
    public partial class IOForm : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        /// <summary>
        /// Changes to when displaying the response value to the label.
        /// </summary>
        /// <param name="cmdname"> command name</param>
        /// <param name="output"> response value </param>
        /// <param name="ctrls"> outout label control</param>
        public void SENDRECV(string cmdname, List<Dictionary<string, object>> output, List<JSON_Interpreter.Controls> ctrls, List<Dictionary<string, object>> msgs, string cmdtemplate)
        { 
            // Command Sending
            GetInputValue();
            // The reply is cut at every space into tokens, and each token is matched on its own,
            // so a value that itself contains a space is split across tokens and only its first
            // part is read. GetInputValue is called before the send, and inputpara, passed to
            // SendCmd here, is read again later by the Para entries.
            string[] recdata = this.SendCmd(this.serialnum, cmdname, inputpara).Split(' ');

            // r holds the /Ret value. It stays empty when no /Ret token comes back, and the msgs
            // check at the end counts that as failure because only the exact text OK counts as
            // success. An invalid /Rec reply sets it to ERROR.
            string r = "";
            // effect is the text logged at the end. A /Msg token sets it and a /Rec token replaces
            // it with the command's description, so whichever of the two comes last in the reply
            // wins.
            string effect = "";
            // recv keeps the raw /Rec value for the DetailForm log line and stays empty when the
            // reply carries none.
            string recv = "";

            // Tokens are tested in the order Ret, Msg, Rec. A token holding more than one marker
            // is handled only by the first test that matches, and tokens with no marker are
            // ignored.
            foreach (string x in recdata)
            {
                // Contains is used rather than a prefix test, so the marker may sit anywhere
                // inside the token.
                if (x.Contains("/Ret:"))
                {
                    // Split(':')[1] keeps only the text between the first and second colon, so the
                    // token /Ret:OK yields OK and anything after a further colon is dropped. A
                    // token with no text after the colon yields an empty value.
                    r = x.Split(':')[1];
                    // Any value other than exactly OK, including a different letter case, turns
                    // the indicator red. OK leaves the color alone here, and the /Rec handling
                    // decides the color instead.
                    if (r != "OK")
                    {
                        if (painttimer != null)
                        {
                            painttimer.Color = Color.Red;
                        }
                    }
                }
                else if (x.Contains("/Msg:"))
                {
                    // As with /Ret, only the text up to the next colon is taken, so a message that
                    // contains a colon is cut there.
                    effect = x.Split(':')[1];
                    // The message is logged at once with a timestamp and is also kept in effect
                    // for the final log line.
                    DebugForm.WriteLineTime(effect);
                }
                else if (x.Contains("/Rec:"))
                {
                    // recv and the value passed to CheckResponse on the next line are both the
                    // text between this token's first and second colon.
                    recv = x.Split(':')[1];
                    // Command response judgment
                    JSON_Interpreter.Command.ValidationResult result = this.Module_json.Info.Command.CheckResponse(this.cConfig["Protocol"].ToString(), cmdname, x.Split(':')[1]);
                    // The description replaces any /Msg text collected earlier. It is looked up
                    // with the same Protocol entry of cConfig and the same command name that
                    // CheckResponse used.
                    effect = this.Module_json.Info.Command.GetDescription(this.cConfig["Protocol"].ToString(), cmdname);
                    // Only a reply that CheckResponse accepts updates the indicator, the output
                    // entries and ctrls. A rejected reply goes to the else branch at the end of
                    // this block and changes no control.
                    if (result.IsValid)
                    {
                        // Change of command exchange indicator (effect)
                        int cmd_effect = this.Module_json.Info.Command.GetCommandEffect(this.cConfig["Protocol"].ToString(), cmdname);
                        // Effect code 0 turns the indicator light green only when it is still dark
                        // gray, so it does not override an orange, purple or red set earlier.
                        // Codes 1 and 2 override any color but red, and any other code leaves the
                        // color unchanged.
                        if (cmd_effect == 0)
                        {
                            // GREEN
                            if (painttimer != null)
                            {
                                if (painttimer.Color == Color.DarkGray)
                                {
                                    painttimer.Color = Color.LightGreen;
                                }
                            }
                        }
                        else if (cmd_effect == 1)
                        {
                            // YELLOW
                            if (painttimer != null)
                            {
                                // Red, set by a failed /Ret or a rejected /Rec, is not replaced by
                                // either of these codes, so a failure stays visible for the rest
                                // of the call.
                                if (painttimer.Color != Color.Red)
                                {
                                    painttimer.Color = Color.Orange;
                                }
                            }
                        }
                        else if (cmd_effect == 2)
                        {
                            // VIOLET
                            if (painttimer != null)
                            {
                                if (painttimer.Color != Color.Red)
                                {
                                    painttimer.Color = Color.Purple;
                                }
                            }
                        }
                            
                        // output value
                        if (output != null)
                        {
                            // Each entry is a small dictionary. Its first key in enumeration order
                            // names the source and its second names the target, so key order
                            // inside an entry matters. An entry whose first key is Event_Disable
                            // matches none of the branches below.
                            foreach (Dictionary<string, object> refer in output)
                            {
                                // Event GUI Control Enable / Disable
                                if (refer.Keys.Contains("Event_Disable"))
                                {
                                    // The comparison is on the value's text and is case-sensitive,
                                    // so only the string true disables events. The matching check
                                    // at the end of this loop body sets Is_Event_Enable back to
                                    // true.
                                    if (refer["Event_Disable"].ToString() == "true")
                                    {
                                        // Is_Event_Enable stays false while this entry writes its
                                        // controls. The check at the end of the entry then sets it
                                        // to true, whatever it was before SENDRECV ran.
                                        this.Is_Event_Enable = false;
                                    }
                                }
                                // Data acquisition only for the requested command
                                if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refe")
                                {
                                    // refer: Tree node name that holds a command response value
                                    decimal accumulated = 0;
                                    // accumulated is declared per entry, so joining numeric bytes
                                    // starts from 0 for each Refe entry. Every parameter of the
                                    // validated reply is tested in result.Result's enumeration
                                    // order, and that order decides both which match is applied
                                    // last and the byte order of joined values.
                                    foreach (KeyValuePair<string, object> param in result.Result)
                                    {
                                        // Keys match as whole words of the text. A Refe of
                                        // "Data:bit[3]" matches the parameter "Data" but not "Dat".
                                        // Every parameter whose key occurs in the text is applied
                                        // in turn, so the last one applied wins.
                                        if (System.Text.RegularExpressions.Regex.IsMatch(refer["Refe"].ToString(), @"\b" + System.Text.RegularExpressions.Regex.Escape(param.Key) + @"\b"))
                                        {
                                            // With a Current target, the matching value is stored
                                            // as text in cConfig under the name given by Current,
                                            // where the Para this branch can later put it into the
                                            // tab title.
                                            if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                            {
                                                // Overwrite command template
                                                this.cConfig[refer["Current"].ToString()] = param.Value.ToString();
                                            }
                                            else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Control")
                                            {
                                                // Overwrite Form Controls
                                                if (this._Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                                {
                                                    // The control is written through Invoke when it is
                                                    // owned by another thread and not disposed. Invoke
                                                    // waits for the delegate to finish, so the
                                                    // accumulated value the delegate updates is in place
                                                    // before the next parameter is tested.
                                                    if (control.InvokeRequired  && !control.IsDisposed)
                                                    {
                                                        // The outer try logs a failing Invoke, and the inner
                                                        // one logs parse or setter errors raised inside the
                                                        // delegate. In either case the remaining parameters
                                                        // and entries still run.
                                                        try
                                                        {
                                                            control.Invoke((MethodInvoker)delegate ()
                                                            {
                                                                try
                                                                {
                                                                    // Controls are tried as cComboBox, cTextBox,
                                                                    // cNumericUpDown, cCheckBox and cPictureBox, in that
                                                                    // order, and any other control type is left as it
                                                                    // is. A cTextBox shows the reply value read as
                                                                    // hexadecimal in decimal form, so 1A appears as 26
                                                                    // and a non-hex value throws and is logged.
                                                                    if (control as cComboBox != null)
                                                                    {
                                                                        // The reply value is parsed as a base-10 integer and
                                                                        // compared with each item's Code. A value of 3
                                                                        // selects the item whose Code is 3; with no such
                                                                        // item the selection stays as it was, and a
                                                                        // non-numeric value throws and is only logged.
                                                                        int targetCode = Convert.ToInt32(param.Value.ToString(), 10);
                                                                        // OfType skips items that are not cComboBoxItem, and
                                                                        // FirstOrDefault takes the first item with that Code
                                                                        // if several share it.
                                                                        var match = (control as cComboBox).Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                        if (match != null)
                                                                        {
                                                                            (control as cComboBox).SelectedItem = match;
                                                                        }
                                                                            
                                                                    }
                                                                    else if (control as cTextBox != null)
                                                                    {
                                                                        (control as cTextBox).Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                    }
                                                                    else if (control as cNumericUpDown != null)
                                                                    {
                                                                        // The log text marks which path wrote the value: 0
                                                                        // on this invoked path and 3 on the direct path.
                                                                        DebugForm.WriteLine("SENDRECV Refe Control 0");
                                                                        decimal resultValue = accumulated;
                                                                        resultValue *= 256;
                                                                        // The value built so far is shifted up one byte
                                                                        // before the new value is added, so matching
                                                                        // parameters combine high byte first. A value of 1
                                                                        // followed by "2" gives 1 * 256 + 2 = 258. Each reply
                                                                        // starts from 0. A sum outside Minimum..Maximum makes
                                                                        // the Value setter throw, and the catch below only
                                                                        // logs it.
                                                                        resultValue += (decimal)Convert.ToInt16(param.Value.ToString(), 10);
                                                                        // Storing the sum back into the captured accumulated
                                                                        // lets the next matching parameter of the same entry
                                                                        // build on it. Convert.ToInt16 limits each added
                                                                        // value to -32768..32767, and a value outside that
                                                                        // range throws and is logged.
                                                                        accumulated = resultValue;

                                                                        (control as cNumericUpDown).Value = resultValue;
                                                                    }
                                                                    else if (control as cCheckBox != null)
                                                                    {
                                                                        if (refer["Refe"].ToString().Contains(":"))
                                                                        {
                                                                            // For a Refe of Name:bit[3], mode is the text
                                                                            // between the first and second colon, which is
                                                                            // bit[3]. A Refe without a colon, or a mode without
                                                                            // bit, leaves the check box unchanged.
                                                                            string mode = refer["Refe"].ToString().Split(':')[1];
                                                                            if (mode.Contains("bit"))
                                                                            {
                                                                                // Splitting on the brackets with empty entries
                                                                                // removed gives bit and 3, so wkstr[1] is the bit
                                                                                // position 3. A mode with no number after bit leaves
                                                                                // one element, and the index throws into the logging
                                                                                // catch.
                                                                                string[] wkstr = mode.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                Int16 bitpos = Convert.ToInt16(wkstr[1]);
                                                                                // The value is read as a decimal 16-bit number and
                                                                                // shifted right by the bit position, and bit 0 of
                                                                                // the result decides the state. With value 10,
                                                                                // binary 1010, and bit[3], 10 >> 3 is 1, so the box
                                                                                // is checked; with bit[2], 10 >> 2 is 2, whose low
                                                                                // bit is 0, so the box is cleared.
                                                                                Int16 mask = Convert.ToInt16(param.Value.ToString());
                                                                                mask = (Int16)(mask >> bitpos);
                                                                                if ((mask & 1) > 0)
                                                                                {
                                                                                    (control as cCheckBox).Checked = true;
                                                                                }
                                                                                else
                                                                                {
                                                                                    (control as cCheckBox).Checked = false;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else if (control as cPictureBox != null)
                                                                    {
                                                                        if (refer["Refe"].ToString().Contains(":"))
                                                                        {
                                                                            string mode = refer["Refe"].ToString().Split(':')[1];
                                                                            if (mode.Contains("bit"))
                                                                            {
                                                                                string[] wkstr = mode.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                Int16 bitpos = Convert.ToInt16(wkstr[1]);
                                                                                // The length of the value's text picks the integer
                                                                                // width: up to 4 characters is read as Int16, 5 to 8
                                                                                // as Int32, and a longer value leaves Status
                                                                                // unchanged. Every 4-digit decimal fits Int16 and
                                                                                // every 8-digit one fits Int32. A minus sign counts
                                                                                // as a character.
                                                                                if (param.Value.ToString().Length <= 4)
                                                                                {
                                                                                    Int16 mask = Convert.ToInt16(param.Value.ToString());
                                                                                    mask = (Int16)(mask >> bitpos);
                                                                                    if ((mask & 1) > 0)
                                                                                    {
                                                                                        (control as cPictureBox).Status = true;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        (control as cPictureBox).Status = false;
                                                                                    }
                                                                                }
                                                                                else if (param.Value.ToString().Length <= 8)
                                                                                {
                                                                                    // Same shift and low-bit test as the Int16 branch,
                                                                                    // for values of 5 to 8 characters.
                                                                                    Int32 mask = Convert.ToInt32(param.Value.ToString());
                                                                                    mask = (Int32)(mask >> bitpos);
                                                                                    if ((mask & 1) > 0)
                                                                                    {
                                                                                        (control as cPictureBox).Status = true;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        (control as cPictureBox).Status = false;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception e) { DebugForm.WriteLineTime(e.Message); }
                                                            });
                                                        }
                                                        catch (Exception e) { DebugForm.WriteLineTime(e.Message); }
                                                    }
                                                    else
                                                    {
                                                        // Direct path: the same type checks, parsing and
                                                        // byte joining as in the delegate above, run inline
                                                        // on the calling thread, with one try that logs any
                                                        // error.
                                                        try
                                                        {
                                                            if (control as cComboBox != null)
                                                            {
                                                                int targetCode = Convert.ToInt32(param.Value.ToString(), 10);
                                                                // Same lookup by Code as on the invoked path; with
                                                                // no match, the current selection is kept.
                                                                var match = (control as cComboBox).Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                if (match != null)
                                                                {
                                                                    (control as cComboBox).SelectedItem = match;
                                                                }
                                                            }
                                                            else if (control as cTextBox != null)
                                                            {
                                                                (control as cTextBox).Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                            }
                                                            else if (control as cNumericUpDown != null)
                                                            {
                                                                DebugForm.WriteLine("SENDRECV Refe Control 3");
                                                                decimal resultValue = accumulated;
                                                                resultValue *= 256;
                                                                // Same byte-append rule as on the invoked path:
                                                                // value so far * 256 plus the decimal reply value,
                                                                // so 3 followed by "4" gives 772.
                                                                resultValue += (decimal)Convert.ToInt16(param.Value.ToString(), 10);
                                                                accumulated = resultValue;

                                                                (control as cNumericUpDown).Value = resultValue;
                                                            }
                                                            else if (control as cCheckBox != null)
                                                            {
                                                                if (refer["Refe"].ToString().Contains(":"))
                                                                {
                                                                    // Same bit[n] parsing and low-bit test as on the
                                                                    // invoked path.
                                                                    string mode = refer["Refe"].ToString().Split(':')[1];
                                                                    if (mode.Contains("bit"))
                                                                    {
                                                                        string[] wkstr = mode.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                        Int16 bitpos = Convert.ToInt16(wkstr[1]);
                                                                        Int16 mask = Convert.ToInt16(param.Value.ToString());
                                                                        mask = (Int16)(mask >> bitpos);
                                                                        if ((mask & 1) > 0)
                                                                        {
                                                                            (control as cCheckBox).Checked = true;
                                                                        }
                                                                        else
                                                                        {
                                                                            (control as cCheckBox).Checked = false;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (control as cPictureBox != null)
                                                            {
                                                                // The same bit test as on the invoked path, for
                                                                // values of up to 8 characters.
                                                                if (refer["Refe"].ToString().Contains(":"))
                                                                {
                                                                    string mode = refer["Refe"].ToString().Split(':')[1];
                                                                    // The length limit is checked together with the bit
                                                                    // mode here. A value longer than 8 characters leaves
                                                                    // Status unchanged, as on the invoked path.
                                                                    if (mode.Contains("bit") && param.Value.ToString().Length <= 8)
                                                                    {
                                                                        string[] wkstr = mode.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                        // Every value of up to 8 characters is read as Int32
                                                                        // here. For a 4-character value this gives the same
                                                                        // bit as the Int16 step on the invoked path, because
                                                                        // the number has the same low bits in either width.
                                                                        Int16 bitpos = Convert.ToInt16(wkstr[1]);
                                                                        (control as cPictureBox).Status = ((Convert.ToInt32(param.Value.ToString()) >> bitpos) & 1) > 0;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e) { DebugForm.WriteLineTime(e.Message); }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refes")
                                {
                                    // Configuration of command response values and form controls to be concatenated
                                    if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                    {
                                    }
                                    else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Control")
                                    {
                                        // Overwrite Form Controls
                                        if (this._Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                        {
                                            // Refes names several reply parameters joined by plus
                                            // signs. Their values are concatenated as text in the
                                            // listed order, and names missing from the reply are
                                            // skipped. With Hi+Lo and values 12 and 34 the control
                                            // shows 1234; if Lo is absent it shows 12; if none are
                                            // present the text becomes empty.
                                            string mergedata = "";
                                            string[] refers = refer["Refes"].ToString().Split('+');
                                            foreach(string s in refers)
                                            {
                                                if (result.Result.TryGetValue(s, out object data))
                                                {
                                                    mergedata += data.ToString();
                                                }
                                            }
                                            // A reply handled off the UI thread writes the control through Invoke.
                                            if (control.InvokeRequired)
                                            {
                                                // Invoke blocks until the text is set on the
                                                // control's own thread.
                                                control.Invoke((Action)(() => control.Text = mergedata));
                                            }
                                            else
                                            {
                                                control.Text = mergedata;
                                            }
                                        }
                                    }
                                }
                                // Expression type command response value
                                // refef:data_json_key[flag:Result_Data[unsigned]], refef:data_json_key[flag:Result_Data[signed]], refef:data_json_key[flag:Result_Data[float]]
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refef")
                                {
                                    // A Refef entry holds an expression, in the forms listed
                                    // above. With a Current target it is evaluated on the reply's
                                    // parameters only, and its result is stored as text in
                                    // cConfig; nothing is stored when Is_Valid is false.
                                    if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                    {
                                        Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                        function.SetParametersfromData(result.Result);
                                        if (function.Is_Valid() == true)
                                        {
                                            // Overwrite command template
                                            this.cConfig[refer["Current"].ToString()] = function.ReturnObject().ToString();
                                        }
                                    }
                                    else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Control")
                                    {
                                        // Overwrite Form Controls
                                        if (this._Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                        {
                                            // Same thread rule as for Refe: Invoke is used for a
                                            // live control owned by another thread, and otherwise
                                            // the same branches run inline further below.
                                            if (control.InvokeRequired && !control.IsDisposed)
                                            {
                                                try
                                                {
                                                    control.Invoke((MethodInvoker)delegate ()
                                                    {
                                                        try
                                                        {
                                                            // A cComboBox target is matched but left unchanged.
                                                            // Each other type builds a fresh Expression_Function
                                                            // for its write and gives it the reply parameters,
                                                            // and every type except cLabel also gives it the
                                                            // control table through SetParametersfromControls.
                                                            if (control as cComboBox != null)
                                                            {
                                                            }
                                                            else if (control as cTextBox != null)
                                                            {
                                                                Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                                function.SetParametersfromData(result.Result);
                                                                function.SetParametersfromControls(this._Controls);
                                                                // Only a valid expression replaces the text; an
                                                                // invalid one leaves the box as it was.
                                                                if (function.Is_Valid() == true)
                                                                {
                                                                    (control as cTextBox).Text = function.ReturnString();
                                                                }
                                                            }
                                                            else if (control as cNumericUpDown != null)
                                                            {
                                                                Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                                function.SetParametersfromData(result.Result);
                                                                function.SetParametersfromControls(this._Controls);
                                                                // With decimal places, the result goes through float
                                                                // to decimal and carries single precision. A result
                                                                // outside Minimum..Maximum sets Minimum rather than
                                                                // the nearer bound: with a range of 0 to 100, a
                                                                // result of 150 shows 0, not 100.
                                                                if ((control as cNumericUpDown).DecimalPlaces >= 1)
                                                                {
                                                                    decimal ddata;
                                                                     ddata= (decimal)Convert.ToSingle(function.ReturnObject());
                                                                    if (ddata <= (control as cNumericUpDown).Maximum && ddata >= (control as cNumericUpDown).Minimum)
                                                                    {
                                                                        (control as cNumericUpDown).Value = ddata;
                                                                    }
                                                                    else
                                                                    {
                                                                        (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    object num = function.ReturnObject();
                                                                    // Integer results are narrowed by their runtime
                                                                    // type: ulong to uint, long to int, uint to ushort,
                                                                    // and int stays int. A result too large for the
                                                                    // narrower type throws OverflowException, which the
                                                                    // catch logs, and the value stays unchanged. A
                                                                    // result of any other type also leaves the control
                                                                    // unchanged.
                                                                    if (num is ulong)
                                                                    {
                                                                        uint snum = Convert.ToUInt32(num);
                                                                        if (snum <= (control as cNumericUpDown).Maximum && snum >= (control as cNumericUpDown).Minimum)
                                                                        {
                                                                            (control as cNumericUpDown).Value = snum;
                                                                        }
                                                                        else
                                                                        {
                                                                            (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                        }
                                                                    }
                                                                    else if (num is long)
                                                                    {
                                                                        int snum = Convert.ToInt32(num);
                                                                        if (snum <= (control as cNumericUpDown).Maximum && snum >= (control as cNumericUpDown).Minimum)
                                                                        {
                                                                            (control as cNumericUpDown).Value = snum;
                                                                        }
                                                                        else
                                                                        {
                                                                            (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                        }
                                                                    }
                                                                    else if (num is uint)
                                                                    {
                                                                        ushort snum = Convert.ToUInt16(num);
                                                                        if (snum <= (control as cNumericUpDown).Maximum && snum >= (control as cNumericUpDown).Minimum)
                                                                        {
                                                                            (control as cNumericUpDown).Value = snum;
                                                                        }
                                                                        else
                                                                        {
                                                                            (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                        }
                                                                    }
                                                                    else if (num is int)
                                                                    {
                                                                        int snum = Convert.ToInt32(num);
                                                                        if (snum <= (control as cNumericUpDown).Maximum && snum >= (control as cNumericUpDown).Minimum)
                                                                        {
                                                                            (control as cNumericUpDown).Value = snum;
                                                                        }
                                                                        else
                                                                        {
                                                                            (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                        }
                                                                    }

                                                                }
                                                            }
                                                            else if (control as cCheckBox != null)
                                                            {
                                                                // The check state comes from ReturnBool with no
                                                                // Is_Valid test, so the expression's boolean result
                                                                // is applied as returned.
                                                                Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                                function.SetParametersfromData(result.Result);
                                                                function.SetParametersfromControls(this._Controls);
                                                                (control as cCheckBox).Checked = Convert.ToBoolean(function.ReturnBool());
                                                            }
                                                            else if (control as cPictureBox != null)
                                                            {
                                                                // Same as the check box: ReturnBool's result sets
                                                                // the picture's Status with no validity test.
                                                                Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                                function.SetParametersfromData(result.Result);
                                                                function.SetParametersfromControls(this._Controls);
                                                                (control as cPictureBox).Status = Convert.ToBoolean(function.ReturnBool());
                                                            }
                                                            else if (control as cLabel != null)
                                                            {
                                                                // A cLabel is given only the reply parameters, not
                                                                // the control table. Its text is the result
                                                                // converted through float to decimal, so an integer
                                                                // result of 5 shows 5 and a fractional result keeps
                                                                // at most seven significant digits.
                                                                Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                                function.SetParametersfromData(result.Result);
                                                                (control as cLabel).Text = ((decimal)Convert.ToSingle(function.ReturnObject())).ToString();
                                                            }
                                                        }
                                                        catch (Exception e) { DebugForm.WriteLineTime(e.Message); }
                                                    });
                                                }
                                                catch (Exception e) { DebugForm.WriteLineTime(e.Message); }
                                            }
                                            else
                                            {
                                                // Inline path with the same branches as the delegate
                                                // above. One try logs any conversion or setter
                                                // error.
                                                try
                                                {
                                                    if (control as cComboBox != null)
                                                    {
                                                    }
                                                    else if (control as cTextBox != null)
                                                    {
                                                        Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                        function.SetParametersfromData(result.Result);
                                                        function.SetParametersfromControls(this._Controls);
                                                        if (function.Is_Valid() == true)
                                                        {
                                                            (control as cTextBox).Text = function.ReturnString();
                                                        }
                                                    }
                                                    else if (control as cNumericUpDown != null)
                                                    {
                                                        DebugForm.WriteLine("SENDRECV Refef Control 3");
                                                        Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                        function.SetParametersfromData(result.Result);
                                                        function.SetParametersfromControls(this._Controls);
                                                        if ((control as cNumericUpDown).DecimalPlaces >= 1)
                                                        {
                                                            decimal ddata;
                                                            ddata = (decimal)Convert.ToSingle(function.ReturnObject());
                                                            if (ddata <= (control as cNumericUpDown).Maximum && ddata >= (control as cNumericUpDown).Minimum)
                                                            {
                                                                (control as cNumericUpDown).Value = ddata;
                                                            }
                                                            else
                                                            {
                                                                (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            object num = function.ReturnObject();
                                                            // ulong goes to uint, long to int, uint to ushort
                                                            // and int stays int. Overflow is only logged, and
                                                            // other types are ignored.
                                                            if (num is ulong)
                                                            {
                                                                uint snum = Convert.ToUInt32(num);
                                                                if (snum <= (control as cNumericUpDown).Maximum && snum >= (control as cNumericUpDown).Minimum)
                                                                {
                                                                    (control as cNumericUpDown).Value = snum;
                                                                }
                                                                else
                                                                {
                                                                    (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                }
                                                            }
                                                            else if (num is long)
                                                            {
                                                                int snum = Convert.ToInt32(num);
                                                                if (snum <= (control as cNumericUpDown).Maximum && snum >= (control as cNumericUpDown).Minimum)
                                                                {
                                                                    (control as cNumericUpDown).Value = snum;
                                                                }
                                                                else
                                                                {
                                                                    (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                }
                                                            }
                                                            else if (num is uint)
                                                            {
                                                                ushort snum = Convert.ToUInt16(num);
                                                                if (snum <= (control as cNumericUpDown).Maximum && snum >= (control as cNumericUpDown).Minimum)
                                                                {
                                                                    (control as cNumericUpDown).Value = snum;
                                                                }
                                                                else
                                                                {
                                                                    (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                }
                                                            }
                                                            else if (num is int)
                                                            {
                                                                int snum = Convert.ToInt32(num);
                                                                if (snum <= (control as cNumericUpDown).Maximum && snum >= (control as cNumericUpDown).Minimum)
                                                                {
                                                                    (control as cNumericUpDown).Value = snum;
                                                                }
                                                                else
                                                                {
                                                                    (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (control as cCheckBox != null)
                                                    {
                                                        Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                        function.SetParametersfromData(result.Result);
                                                        function.SetParametersfromControls(this._Controls);
                                                        (control as cCheckBox).Checked = Convert.ToBoolean(function.ReturnBool());
                                                    }
                                                    else if (control as cPictureBox != null)
                                                    {
                                                        Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                        function.SetParametersfromData(result.Result);
                                                        function.SetParametersfromControls(this._Controls);
                                                        (control as cPictureBox).Status = Convert.ToBoolean(function.ReturnBool());
                                                    }
                                                    else if (control as cLabel != null)
                                                    {
                                                        // As on the invoked path, a cLabel expression sees
                                                        // only the reply data.
                                                        Expression_Function function = new Expression_Function(refer["Refef"].ToString());
                                                        function.SetParametersfromData(result.Result);
                                                        (control as cLabel).Text = ((decimal)Convert.ToSingle(function.ReturnObject())).ToString();
                                                    }
                                                }
                                                catch (Exception e) { DebugForm.WriteLineTime(e.Message); }
                                            }
                                        }
                                    }
                                }
                                // To concatenate character strings
                                // var{text:K1-K2}
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refec")
                                {

                                }
                                // Storage of the output of parameters in the command template
                                // Parameters of output: para:select[1,2,3]
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Para")
                                {
                                    // Para copies an input parameter, not reply data, into
                                    // cConfig. The entry's Para value names a key of inputpara,
                                    // and Current names the cConfig key to overwrite.
                                    if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                    {
                                        // Overwrite command template
                                        this.cConfig[refer["Current"].ToString()] = inputpara[refer["Para"].ToString()];
                                    }
                                    else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "this")
                                    {
                                        // Overwrite command template
                                        string ntxt = "";
                                        // The title is rebuilt from TabTextFormat rather than the
                                        // current TabText, so every call starts again from the
                                        // template. Each cConfig key found in it is replaced by
                                        // that key's current value as text.
                                        ntxt = this.TabTextFormat;
                                        foreach (KeyValuePair<string, object> cf in this.cConfig)
                                        {
                                            if (ntxt.Contains(cf.Key))
                                            {
                                                // Replacement is plain text in cConfig's enumeration
                                                // order: with a key ADDR of value 5, Drive
                                                // ADDR::Port becomes Drive 5::Port. A key that also
                                                // appears inside a longer key or other text is
                                                // replaced there too.
                                                ntxt = ntxt.Replace(cf.Key, cf.Value.ToString());
                                            }
                                        }
                                        // Title, tree node and menu item are written through a
                                        // blocking Invoke when called from another thread.
                                        if (this.InvokeRequired)
                                        {
                                            this.Invoke((MethodInvoker)delegate ()
                                            {
                                                // The tab and the menu item show the whole text,
                                                // while the tree node shows only the part before the
                                                // first ::, Drive 5 in the example above. The form's
                                                // Tag must be a cTreeNode whose own Tag is a
                                                // ToolStripMenuItem, or these casts fail.
                                                this.TabText = ntxt;
                                                (this.Tag as cTreeNode).Text = ntxt.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                                                ((ToolStripMenuItem)(this.Tag as cTreeNode).Tag).Text = ntxt;
                                            });
                                        }
                                        else
                                        {
                                            // Direct path when already on the form's thread; the
                                            // same three writes.
                                            this.TabText = ntxt;
                                            (this.Tag as cTreeNode).Text = ntxt.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                                            ((ToolStripMenuItem)(this.Tag as cTreeNode).Tag).Text = ntxt;
                                        }
                                    }
                                }

                                // Event GUI Control Enable / Disable
                                if (refer.Keys.Contains("Event_Disable"))
                                {
                                    if (refer["Event_Disable"].ToString() == "true")
                                    {
                                        // Closes the Event_Disable bracket opened at the top of
                                        // this entry: events are enabled again once this entry's
                                        // controls are written, and each entry that has the key
                                        // repeats the pair.
                                        this.Is_Event_Enable = true;
                                    }
                                }
                            }
                        }
                        // SetControls runs once per valid /Rec token, after all output entries
                        // have written cConfig and the controls. When ctrls is null this step is
                        // skipped.
                        if (ctrls != null)
                        {
                            this.SetControls(ctrls, null);
                        }
                    }
                    else {
                        // Setting r to ERROR makes any Command failed message below fire even if
                        // an earlier /Ret token said OK. A /Ret token later in the reply would
                        // overwrite r again.
                        r = "ERROR";
                        if (painttimer != null)
                        {
                            // A rejected reply turns the indicator red over any color, and no
                            // later valid reply in this call changes red.
                            painttimer.Color = Color.Red;
                        }
                        // The logged text is the raw value that failed validation, cut at its next
                        // colon.
                        DebugForm.WriteLineTime("Invalid response format: " + x.Split(':')[1]);
                    }
                }
            }

            // messages based on response values
            if (msgs != null)
            {
                // Messages are checked only after every token has been read, so they use the final
                // r. Each entry needs Condition as its first key and String as its second. A
                // Command failed entry fires for any r other than OK, including an empty r when
                // the reply had no /Ret token.
                foreach (Dictionary<string, object> msg in msgs)
                {
                    if (msg.Count > 0 && msg.Keys.ElementAt(0) == "Condition")
                    {
                        if (msg["Condition"].ToString() == "Command failed")
                        {
                            // When the response value is not 'OK'
                            if (r != "OK") 
                            {
                                if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                {
                                    // The popup is shown through this form's Invoke even on the
                                    // form's own thread. It is placed at the parent form's left
                                    // edge, just below its bottom edge, and its text is the
                                    // command name, a colon and the translated string.
                                    this.Invoke((MethodInvoker)delegate () 
                                    {
                                        MessageForm.Write(cmdname + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en")
                                            , new Point((this.ParentForm.Location.X), (this.ParentForm.Location.Y + this.ParentForm.Height)));
                                    });
                                }
                            }
                        }
                        else if (msg["Condition"].ToString() == "Command success")
                        {
                            // When the response value is 'OK'
                            if (r == "OK")
                            {
                                // A Command success entry fires only when the final r is exactly
                                // OK, which holds when the last token to set r was /Ret:OK.
                                if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                {
                                    this.Invoke((MethodInvoker)delegate ()
                                    {
                                        MessageForm.Write(cmdname + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en")
                                            , new Point((this.ParentForm.Location.X), (this.ParentForm.Location.Y + this.ParentForm.Height)));
                                    });
                                }
                            }
                        }
                    }
                }
            }
            // Color display
            if (painttimer != null)
            {
                // PaintStart is set on every call, whether it succeeded or failed, once all color
                // changes above are done. Without a painttimer no color is shown.
                painttimer.PaintStart = true;
            }
            

            // effect, from /Msg or the command description, is translated just before logging. The
            // DetailForm line joins TabText, cmdtemplate, recv, r and effect with underscores, so
            // tab Drive 5, template T, value 01, r OK and effect E give Drive 5_T_01_OK_E. Empty
            // parts leave two underscores side by side.
            effect = LanguageManager.Translate(effect, "English:en");

            // Logging
            DetailForm.Add(this.TabText + "_" + cmdtemplate + "_" + recv + "_" + r + "_" + effect);
        }
    }
}
