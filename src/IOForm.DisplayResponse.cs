/*
 * Turns one device reply into settings and screen changes for the command that produced it.
 * DisplayResponse splits the reply into /Ret, /Msg and /Rec tokens. It checks the /Rec payload
 * against the protocol named in cConfig through Module_json.Info.Command and picks an indicator
 * colour on the given cResponsePaintTimer. For a valid payload it walks the command's output
 * binding entries, each classed by its first key, and writes results into cConfig, into controls
 * found in _Controls, or into the tab, tree node and menu texts. It then calls SetControls, shows
 * success or failure messages through MessageForm, sets PaintStart and appends one line to
 * DetailForm, with control updates marshalled through Invoke when the reply arrives off the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WelvaTro
{
    public partial class IOForm : DockContent
    {
        #region SEND RECV FUNCTION
        /// <summary>
        /// 制御コード送信後のレスポンスデータを以下の通り分けて表示し、メッセージ定義の Condition == Command success or Command failed のケースにて条件判定してメッセージを表示します。
        /// /Ret:OK or ERROR
        /// /Msg:cmdname
        /// /Rec:response
        /// </summary>
        /// <param name="_response">レスポンス文字列</param>
        /// The other parameters are the sent command's own values from SendRecvCmds.
        public void DisplayResponse(string _response, string cmdname, List<Dictionary<string, object>> output, List<JSON_Interpreter.Controls> ctrls, List<Dictionary<string, object>> msgs, string cmdtemplate, cResponsePaintTimer painttimer, Dictionary<string, string> inputpara)
        {
            // This splits the reply on single spaces into /Ret, /Msg and /Rec tokens, so no token
            // value may contain a space. After that it colours the indicator, applies each output
            // binding, shows the configured messages and writes one detail-log line.
            string[] tokens = _response.Split(' ');
            // The empty default means that a reply without a /Ret token counts as not OK. "Command
            // failed" messages then fire and "Command success" messages do not.
            string ret = "";
            // Stays empty when the reply carries neither a /Msg nor a /Rec token. Whatever it
            // holds at the end is passed to LanguageManager.Translate before it is logged.
            string responsemsg = "";
            // Holds the /Rec payload with backticks turned into spaces. It is used only in the
            // detail-log line, and it is set before validation, so an invalid payload still
            // appears there next to ERROR.
            string recv = "";
            foreach (string token in tokens)
            {
                // Contains, not StartsWith, is used, so a token holding "/Ret:" anywhere inside it
                // is taken as the return code. The three tags are tested in this order, and each
                // token is classified at most once.
                if(token.Contains("/Ret:"))
                {
                    // Takes the text between the first and second colon, so "/Ret:OK" gives "OK".
                    // Every /Ret token overwrites ret, so with two such tokens the later one
                    // decides the message condition, while red set by the earlier one remains.
                    ret = token.Split(':')[1];
                    // Any result other than exactly "OK" turns the indicator red. This includes a
                    // lower-case "ok" or an empty value after the colon.
                    if (ret != "OK")
                    {
                        // With no timer the colour logic is skipped, but the message display and
                        // the detail log below still run.
                        if (painttimer != null)
                        {
                            // Red is never replaced later in this method. The warning and error
                            // branches leave red alone, and info only changes DarkGray.
                            painttimer.Color = Color.Red;
                        }
                    }
                    continue;
                }
                else if(token.Contains("/Msg:"))
                {
                    // This may be overwritten by the command description from a later /Rec token.
                    // Whichever of the two comes last in the reply is what reaches the detail log.
                    responsemsg = token.Split(':')[1];
                    // Each /Msg value goes to the debug window as soon as it is read and
                    // untranslated, whereas the detail log only gets the translated value at the
                    // end.
                    DebugForm.WriteLineTime(responsemsg);
                    continue;
                }
                else if(token.Contains("/Rec:"))
                {
                    // Backticks in the Rec payload stand in for spaces, because the reply was
                    // split on spaces. For example "/Rec:00`1F" gives "00 1F". Split(':')[1] keeps
                    // only the text between the first and second colon, so anything after a second
                    // colon is dropped.
                    recv = token.Split(':')[1].Replace('`',' ');
                    // The protocol name is read from the settings on every call, so changing
                    // "Protocol" in cConfig changes how later replies are checked.
                    JSON_Interpreter.Command.ValidationResult _return = Module_json.Info.Command.CheckResponse(cConfig["Protocol"].ToString(), cmdname, token.Split(':')[1].Replace('`',' '));
                    // The description is fetched before the validity check, so it replaces any
                    // /Msg text even when the payload turns out to be invalid.
                    responsemsg = Module_json.Info.Command.GetDescription(cConfig["Protocol"].ToString(), cmdname);
                    // IsValid chooses between the binding path and the failure path.
                    // _return.Result is the key-to-value set that every binding below reads from.
                    if (_return.IsValid)
                    {
                        // A judge value other than 0, 1 or 2 leaves the colour as it is, but the
                        // bindings below are still applied.
                        int judge = Module_json.Info.Command.GetCommandEffect(cConfig["Protocol"].ToString(), cmdname);
                        //0 Info
                        //1 Warning
                        //2 Error
                        if (judge == 0)
                        {
                            // Each branch repeats the null check because the colour is optional.
                            // The binding and message steps below do not depend on the timer.
                            if (painttimer != null)
                            {
                                // Info only lifts the indicator from idle DarkGray to green. An
                                // indicator already orange, purple or red keeps its colour.
                                if(painttimer.Color == Color.DarkGray)
                                {
                                    // For example, a reply "/Ret:OK" plus a valid /Rec whose
                                    // command effect is 0, handled while the indicator is
                                    // DarkGray, ends LightGreen.
                                    painttimer.Color = Color.LightGreen;
                                }
                            }
                        }
                        else if(judge == 1)
                        {
                            if (painttimer != null)
                            {
                                // Warning overrides green or purple but never red, so a failed
                                // /Ret in the same reply still shows.
                                if(painttimer.Color != Color.Red)
                                {
                                    // For example, /Ret:OK followed by a valid /Rec with effect 1
                                    // ends orange, while /Ret:NG followed by the same /Rec stays
                                    // red.
                                    painttimer.Color = Color.Orange;
                                }
                            }
                        }
                        else if(judge == 2)
                        {
                            if(painttimer != null)
                            {
                                // Error overrides green or orange but never red.
                                if(painttimer.Color != Color.Red)
                                {
                                    // Purple therefore marks a valid reply for a command whose
                                    // effect is 2, as long as the same reply has no failed /Ret,
                                    // which turns it red whether it comes before or after.
                                    painttimer.Color = Color.Purple;
                                }
                            }
                        }
                        // Bindings run only for a reply that passed CheckResponse.
                        if (output != null)
                        {
                            // Entries are applied in list order, so when two entries write the
                            // same setting or control, the later entry's value is what remains.
                            foreach (Dictionary<string, object> refer in output)
                            {
                                // Only the exact string "true" disables events. A boolean true
                                // stored in the entry gives "True" from ToString and leaves events
                                // enabled.
                                if (refer.Keys.Contains("Event_Disable"))
                                {
                                    // Events stay disabled only while this one entry is applied.
                                    // The matching check at the end of the loop turns them back
                                    // on.
                                    if (refer["Event_Disable"].ToString() == "true")
                                    {
                                        // The flag belongs to the whole form, so it is false for
                                        // every update this entry makes, including those run on
                                        // the UI thread through Invoke.
                                        Is_Event_Enable = false;
                                    }
                                }
                                // Each binding entry is classified by its first key and targets by
                                // its second, in the entry's enumeration order. The key order in
                                // the message definition therefore matters. An entry whose first
                                // key is Event_Disable matches none of the branches below.
                                if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refe")
                                {
                                    // The byte accumulator is reset for every Refe entry and
                                    // shared across that entry's matches. The Invoke below runs
                                    // its delegate synchronously, so the value the delegate stores
                                    // is in place before the next match is handled.
                                    decimal accumulated = 0;
                                    // The order in which Result yields its pairs decides which
                                    // matched value ends up in the higher byte of a numeric
                                    // up-down.
                                    foreach (KeyValuePair<string, object> param in _return.Result)
                                    {
                                        // Keys match as whole words, so one Refe text can name
                                        // several result keys. For example "DI10:bit[2]" matches
                                        // "DI10" but not "DI1". Each match is applied in turn.
                                        if (System.Text.RegularExpressions.Regex.IsMatch(refer["Refe"].ToString(), @"\b" + System.Text.RegularExpressions.Regex.Escape(param.Key) + @"\b"))
                                        {
                                            // The Current value names the cConfig key to write.
                                            // With several matched keys each match overwrites the
                                            // same setting, so the last match in Result order
                                            // remains.
                                            if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                            {
                                                // The response value is stored as its string form,
                                                // not as a parsed number.
                                                cConfig[refer["Current"].ToString()] = param.Value.ToString();
                                            }
                                            else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Control")
                                            {
                                                // An unknown control name is skipped without any log
                                                // entry.
                                                if (_Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                                {
                                                    // Off the UI thread, the update is marshalled with
                                                    // Invoke. A disposed control is skipped on this
                                                    // path.
                                                    if (control.InvokeRequired && !control.IsDisposed)
                                                    {
                                                        // The outer try guards the Invoke call itself. The
                                                        // inner one inside the delegate guards parsing and
                                                        // the control setters.
                                                        try
                                                        {
                                                            // Control.Invoke waits for the UI thread to finish
                                                            // the delegate, so this loop does not move to the
                                                            // next result key until the control has been
                                                            // updated.
                                                            control.Invoke((Action)(() =>
                                                            {
                                                                // Parse and range errors inside the delegate are
                                                                // caught on the UI thread, so one bad value does not
                                                                // stop the remaining bindings.
                                                                try
                                                                {
                                                                    // Controls whose type is not tested below are left
                                                                    // unchanged by a Refe binding.
                                                                    if (control as cComboBox is { } combobox)
                                                                    {
                                                                        // Code 値に基づいて選択アイテムを決定する例
                                                                        int targetCode = Convert.ToInt32(param.Value.ToString(), 10); // 文字列を 10 進数に変換
                                                                        // Only cComboBoxItem entries are searched. When no
                                                                        // item has the code, the current selection is kept.
                                                                        var findItem = combobox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                        if (findItem != null)
                                                                        {
                                                                            combobox.SelectedItem = findItem;
                                                                        }
                                                                    }
                                                                    else if (control as cTextBox is { } textbox)
                                                                    {
                                                                        // The response value is read as hexadecimal and
                                                                        // shown in decimal. For example "1A" shows "26".
                                                                        textbox.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                    }
                                                                    else if (control as cNumericUpDown is { } updown)
                                                                    {
                                                                        // The trailing 0 marks the Invoke path and 1 the
                                                                        // direct path in the debug output.
                                                                        DebugForm.WriteLine("SENDRECV Refe Control 0");
                                                                        // Each match shifts the value built so far up one byte
                                                                        // and adds the decimal response value. For example
                                                                        // values "18" then "52" give 18*256+52 = 4660.
                                                                        // Each reply starts from 0. A result outside
                                                                        // Minimum..Maximum makes the setter throw, which the
                                                                        // catch below logs.
                                                                        decimal value = accumulated;
                                                                        value = value * 256;
                                                                        // Each piece is parsed as a decimal Int16 and added
                                                                        // as it is, without masking to a byte, so "1" then
                                                                        // "300" gives 1*256+300 = 556. A piece above 32767
                                                                        // throws.
                                                                        value = value + (decimal)Convert.ToInt16(param.Value.ToString(), 10);
                                                                        // The running total is saved before the setter, so
                                                                        // if Value rejects it as out of range, the next
                                                                        // match still builds on that rejected total.
                                                                        accumulated = value;
                                                                        updown.Value = value;
                                                                    }
                                                                    else if (control as cCheckBox is { } checkbox)
                                                                    {
                                                                        // A Refe text without a colon, such as "DI10", gives
                                                                        // no bit position, and the box is left as it is.
                                                                        if (refer["Refe"].ToString().Contains(":"))
                                                                        {
                                                                            // Only the part between the first and second colon
                                                                            // is read. In "DI:bit[3]" that is "bit[3]".
                                                                            string bitField = refer["Refe"].ToString().Split(':')[1];
                                                                            // The bit index is the second non-empty piece after
                                                                            // splitting on brackets. For example "DI:bit[3]"
                                                                            // gives "bit[3]", then ["bit","3"], then 3. A
                                                                            // response value of "10" (decimal) shifted right by
                                                                            // 3 leaves 1, so the box is checked.
                                                                            if (bitField.Contains("bit"))
                                                                            {
                                                                                string[] bitParts = bitField.Split(new Char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                // The index is parsed as decimal text. Text that is
                                                                                // not a number throws, and the catch below logs it.
                                                                                short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                                // The response value is read as decimal here, unlike
                                                                                // the hexadecimal text-box branch. A value above
                                                                                // 32767 throws.
                                                                                short shifted = Convert.ToInt16(param.Value.ToString());
                                                                                // The shift works on the sign-extended value, so a
                                                                                // negative value reads its high positions as set.
                                                                                // For example -1 gives 1 for every index from 0 to
                                                                                // 15.
                                                                                shifted = (short)(shifted >> bitIndex);
                                                                                if ((shifted & 1) > 0)
                                                                                {
                                                                                    checkbox.Checked = true;
                                                                                }
                                                                                else
                                                                                {
                                                                                    checkbox.Checked = false;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else if (control as cPictureBox is { } picturebox)
                                                                    {
                                                                        // A picture box uses the same Refe bit syntax as a
                                                                        // check box and sets Status instead of Checked.
                                                                        if (refer["Refe"].ToString().Contains(":"))
                                                                        {
                                                                            string bitField = refer["Refe"].ToString().Split(':')[1];
                                                                            if (bitField.Contains("bit"))
                                                                            {
                                                                                string[] bitParts = bitField.Split(new Char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                // A Refe text such as "X:bit3" with no brackets
                                                                                // leaves a single piece, so bitParts[1] throws and
                                                                                // the error is logged.
                                                                                short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                                // The digit count picks the integer width. Up to 4
                                                                                // characters are parsed as Int16 and up to 8 as
                                                                                // Int32. A longer value leaves Status unchanged. The
                                                                                // length includes any minus sign.
                                                                                if(param.Value.ToString().Length <= 4)
                                                                                {
                                                                                    // Four characters cover every decimal value up to
                                                                                    // 9999, which always fits in Int16. For example "12"
                                                                                    // shifted right by 2 leaves 3, so bit 2 is set and
                                                                                    // Status becomes true.
                                                                                    short shifted = Convert.ToInt16(param.Value.ToString());
                                                                                    shifted = (short)(shifted >> bitIndex);
                                                                                    if ((shifted & 1) > 0)
                                                                                    {
                                                                                        picturebox.Status = true;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        picturebox.Status = false;
                                                                                    }
                                                                                }
                                                                                else if(param.Value.ToString().Length <= 8)
                                                                                {
                                                                                    // Eight characters stay below 100000000, so Int32
                                                                                    // does not overflow here. For example "65536" with
                                                                                    // bit[16] shifts to 1 and sets Status.
                                                                                    int shifted = Convert.ToInt32(param.Value.ToString());
                                                                                    shifted = shifted >> bitIndex;
                                                                                    if ((shifted & 1) > 0)
                                                                                    {
                                                                                        picturebox.Status = true;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        picturebox.Status = false;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    // Only the exception message is logged, with a time
                                                                    // stamp, and the binding loop then continues with
                                                                    // the next result key.
                                                                    DebugForm.WriteLineTime(e.Message);
                                                                }
                                                            }));
                                                        }
                                                        catch(Exception e)
                                                        {
                                                            // Invoke itself can fail, for example when the
                                                            // control has no window handle. The error is logged
                                                            // and this binding is skipped.
                                                            DebugForm.WriteLineTime(e.Message);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // This path runs on the UI thread, and also when the
                                                        // control is already disposed, because the test
                                                        // above sends disposed controls here. Errors from
                                                        // either case are caught below.
                                                        try
                                                        {
                                                            if (control as cComboBox is { } combobox)
                                                            {
                                                                // Code 値に基づいて選択アイテムを決定する例
                                                                int targetCode = Convert.ToInt32(param.Value.ToString(), 10); // 文字列を 10 進数に変換
                                                                // The code is parsed as decimal here, while the Para
                                                                // path parses its code as hexadecimal. For example
                                                                // "16" selects code 16 here but code 22 there.
                                                                var findItem = combobox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                if (findItem != null)
                                                                {
                                                                    combobox.SelectedItem = findItem;
                                                                }
                                                            }
                                                            else if (control as cTextBox is { } textbox)
                                                            {
                                                                // The value is read as hexadecimal and displayed as
                                                                // decimal, so "FF" becomes "255".
                                                                textbox.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                            }
                                                            else if (control as cNumericUpDown is { } updown)
                                                            {
                                                                DebugForm.WriteLine("SENDRECV Refe Control 1");
                                                                // Same byte-wise build-up as the UI-thread path.
                                                                // Values "18" then "52" give 4660. An
                                                                // out-of-range result throws and is logged below.
                                                                decimal value = accumulated;
                                                                value = value * 256;
                                                                // As on the Invoke path, a piece above 32767 throws
                                                                // in Convert.ToInt16 before the setter is reached,
                                                                // so the logged error leaves accumulated unchanged.
                                                                value = value + (decimal)Convert.ToInt16(param.Value.ToString(), 10);
                                                                accumulated = value;
                                                                updown.Value = value;
                                                            }
                                                            else if (control as cCheckBox is { } checkbox)
                                                            {
                                                                if (refer["Refe"].ToString().Contains(":"))
                                                                {
                                                                    // The bit syntax is the same as on the Invoke path.
                                                                    // A Refe text without "bit" after its first colon
                                                                    // leaves the box unchanged.
                                                                    string bitField = refer["Refe"].ToString().Split(':')[1];
                                                                    if (bitField.Contains("bit"))
                                                                    {
                                                                        string[] bitParts = bitField.Split(new Char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                        // The bit index comes from the Refe text, as in
                                                                        // "X:bit[3]", which gives 3. The response value is
                                                                        // read as decimal. A missing bracket throws on
                                                                        // bitParts[1] and is logged below.
                                                                        short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                        // The value is read as decimal Int16, so "40"
                                                                        // shifted right by 3 gives 5 and checks the box,
                                                                        // while "100000" throws and is logged.
                                                                        short shifted = Convert.ToInt16(param.Value.ToString());
                                                                        shifted = (short)(shifted >> bitIndex);
                                                                        if ((shifted & 1) > 0)
                                                                        {
                                                                            checkbox.Checked = true;
                                                                        }
                                                                        else
                                                                        {
                                                                            checkbox.Checked = false;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                        }
                                                        catch(Exception e)
                                                        {
                                                            // The error is logged per matched key, so a failure
                                                            // for one key does not stop the others in the same
                                                            // entry.
                                                            DebugForm.WriteLineTime(e.Message);
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refes")
                                {
                                    if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                    {
                                       
                                    }
                                    else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Control")
                                    {
                                        // An unknown control name is skipped without any log
                                        // entry.
                                        if (_Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                        {
                                            // The joined text starts empty, so when none of the
                                            // listed keys are in Result the control's text is
                                            // cleared.
                                            string join_string = "";
                                            // The listed keys are joined with no separator, in the
                                            // order written. For example "Serial+Rev" with "AB12"
                                            // and "3" gives "AB123". Keys missing from the result
                                            // are skipped.
                                            string[] params_lst = refer["Refes"].ToString().Split(new Char[] { '+' });
                                            // Pieces are not trimmed, so "Serial + Rev" looks up
                                            // "Serial " and " Rev" with the spaces kept.
                                            foreach (string param in params_lst)
                                            {
                                                if (_return.Result.TryGetValue(param, out object paramvalue))
                                                {
                                                    // Each value is appended through ToString, with no
                                                    // padding or separator between pieces.
                                                    join_string += paramvalue.ToString();
                                                }
                                            }

                                            // A reply handled off the UI thread writes the control through Invoke.
                                            if (control.InvokeRequired)
                                            {
                                                // The text is written through the base Control.Text,
                                                // so any control type found in _Controls can take a
                                                // Refes binding.
                                                control.Invoke((Action)(() => control.Text = join_string));
                                            }
                                            else
                                            {
                                                control.Text = join_string;
                                            }
                                        }
                                    }
                                }
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refef")
                                {
                                    // A Refef entry evaluates its text as an expression with
                                    // Expression_Function instead of copying a single result
                                    // value.
                                    if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                    {
                                        // Response data and the current control values both feed
                                        // the expression. The setting is written only when
                                        // Is_Valid holds.
                                        Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                        // A new evaluator is built for every entry, so nothing
                                        // from an earlier entry's expression carries over.
                                        expression_Function.SetParametersfromData(_return.Result);
                                        // Control values are added after the response data, so one
                                        // expression can combine both sources.
                                        expression_Function.SetParametersfromControls(_Controls);
                                        if (expression_Function.Is_Valid())
                                        {
                                            // ReturnString supplies the stored text. The setting
                                            // is left as it was when the expression is not valid.
                                            cConfig[refer["Current"].ToString()] = expression_Function.ReturnString();
                                        }
                                    }
                                    else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Control")
                                    {
                                        // An unknown control name is skipped without any log
                                        // entry.
                                        if (_Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                        {
                                            // Off the UI thread a live control is updated through
                                            // Invoke. Otherwise the direct branch further down is
                                            // used.
                                            if (control.InvokeRequired && !control.IsDisposed)
                                            {
                                                try
                                                {
                                                    // Each target type builds its own evaluator inside
                                                    // the delegate, so the expression, including its
                                                    // reading of _Controls, is evaluated on the UI
                                                    // thread.
                                                    control.Invoke((Action)(() =>
                                                    {
                                                        try
                                                        {
                                                            if (control as cComboBox is { } combobox)
                                                            {
                                                            }
                                                            else if (control as cTextBox is { } textbox)
                                                            {
                                                                // The text is updated only when the expression
                                                                // evaluates as valid.
                                                                Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                                expression_Function.SetParametersfromData(_return.Result);
                                                                expression_Function.SetParametersfromControls(_Controls);
                                                                if (expression_Function.Is_Valid())
                                                                {
                                                                    textbox.Text = expression_Function.ReturnString();
                                                                }
                                                            }
                                                            else if (control as cNumericUpDown is { } updown)
                                                            {
                                                                // This marks the Invoke path in the debug output.
                                                                // The direct path logs the same text ending in 1.
                                                                DebugForm.WriteLine("SENDRECV Refef Control 0");
                                                                Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                                expression_Function.SetParametersfromData(_return.Result);
                                                                expression_Function.SetParametersfromControls(_Controls);
                                                                // Nothing is written when the expression is not
                                                                // valid, so the control keeps its previous value.
                                                                if (expression_Function.Is_Valid())
                                                                {
                                                                    // A control showing decimals takes the result as a
                                                                    // fraction. One showing whole numbers goes through
                                                                    // the integer type dispatch below.
                                                                    if (updown.DecimalPlaces >= 1)
                                                                    {
                                                                        // Fractional values pass through float, so only
                                                                        // about seven significant digits survive. For
                                                                        // example 123.456789 shows as roughly 123.4568.
                                                                        decimal input_val = (decimal)Convert.ToSingle(expression_Function.ReturnObject());
                                                                        // Both limits are inclusive, so a result equal to
                                                                        // Maximum or Minimum is accepted as it is.
                                                                        if (input_val <= updown.Maximum && input_val >= updown.Minimum)
                                                                        {
                                                                            updown.Value = input_val;
                                                                        }
                                                                        else
                                                                        {
                                                                            // An out-of-range value resets to Minimum instead of
                                                                            // clamping to the nearer limit. With Minimum 0 and
                                                                            // Maximum 100, a value of 150 shows 0.
                                                                            updown.Value = updown.Minimum;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // ReturnObject yields a boxed value. Its exact
                                                                        // runtime type decides which branch below narrows
                                                                        // it.
                                                                        object input_val = expression_Function.ReturnObject();
                                                                        // The branch is picked by the exact boxed type,
                                                                        // because unboxing to a nullable requires that type.
                                                                        // A boxed long never matches ulong?. A type matching
                                                                        // none of the four leaves Value unchanged.
                                                                        if (input_val as ulong? is ulong ulongType)
                                                                        {
                                                                            // The value is narrowed before the range test. A
                                                                            // ulong above uint.MaxValue makes Convert throw
                                                                            // OverflowException. The catch below logs it and
                                                                            // leaves Value unchanged.
                                                                            uint ulongtype = Convert.ToUInt32(input_val);
                                                                            // The narrowed uint is widened implicitly to decimal
                                                                            // for the comparison with the limits, so this test
                                                                            // loses no precision.
                                                                            if (ulongtype <= updown.Maximum && ulongtype >= updown.Minimum)
                                                                            {
                                                                                updown.Value = ulongtype;
                                                                            }
                                                                            else
                                                                            {
                                                                                updown.Value = updown.Minimum;
                                                                            }
                                                                        }
                                                                        else if (input_val as long? is long longType)
                                                                        {
                                                                            // A long outside the Int32 range throws
                                                                            // OverflowException here. The catch below logs it,
                                                                            // and Value is left as it was.
                                                                            int longtype = Convert.ToInt32(input_val);
                                                                            if (longtype <= updown.Maximum && longtype >= updown.Minimum)
                                                                            {
                                                                                updown.Value = longtype;
                                                                            }
                                                                            else
                                                                            {
                                                                                updown.Value = updown.Minimum;
                                                                            }
                                                                        }
                                                                        else if (input_val as uint? is uint uintType)
                                                                        {
                                                                            // A uint above 65535 overflows Convert.ToUInt16. For
                                                                            // example 70000 throws, is logged, and Value stays
                                                                            // as it was.
                                                                            ushort uinttype = Convert.ToUInt16(input_val);
                                                                            if (uinttype <= updown.Maximum && uinttype >= updown.Minimum)
                                                                            {
                                                                                updown.Value = uinttype;
                                                                            }
                                                                            else
                                                                            {
                                                                                updown.Value = updown.Minimum;
                                                                            }
                                                                        }
                                                                        else if (input_val as int? is int intType)
                                                                        {
                                                                            // An int outside -32768..32767 overflows
                                                                            // Convert.ToInt16 and is logged. Values inside that
                                                                            // range are then tested against the control's
                                                                            // limits.
                                                                            short inttype = Convert.ToInt16(input_val);
                                                                            if (inttype <= updown.Maximum && inttype >= updown.Minimum)
                                                                            {
                                                                                updown.Value = inttype;
                                                                            }
                                                                            else
                                                                            {
                                                                                updown.Value = updown.Minimum;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (control as cCheckBox is { } checkbox)
                                                            {
                                                                // The check box takes the Boolean result directly,
                                                                // without the Is_Valid test used by the text box
                                                                // branch.
                                                                Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                                expression_Function.SetParametersfromData(_return.Result);
                                                                expression_Function.SetParametersfromControls(_Controls);
                                                                // 判定
                                                                checkbox.Checked = Convert.ToBoolean(expression_Function.ReturnBool());
                                                            }

                                                            else if (control as cPictureBox is { } picturebox)
                                                            {
                                                                // A picture box follows the same rule as the check
                                                                // box and sets Status from ReturnBool.
                                                                Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                                expression_Function.SetParametersfromData(_return.Result);
                                                                expression_Function.SetParametersfromControls(_Controls);
                                                                // 判定
                                                                picturebox.Status = Convert.ToBoolean(expression_Function.ReturnBool());
                                                            }
                                                            else if (control as cLabel is { } label)
                                                            {
                                                                Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                                expression_Function.SetParametersfromData(_return.Result);
                                                                // Only the response data is bound for a label.
                                                                // Control values are not supplied to this
                                                                // expression. The number is rounded through float
                                                                // before it is shown.
                                                                label.Text = Convert.ToDecimal(Convert.ToSingle(expression_Function.ReturnObject())).ToString();
                                                            }
                                                        }
                                                        catch(Exception e)
                                                        {
                                                            // Errors from the expression or the control setters
                                                            // are logged here, and the next binding entry still
                                                            // runs.
                                                            DebugForm.WriteLineTime(e.Message);
                                                        }
                                                    }));
                                                }
                                                catch(Exception e)
                                                {
                                                    // This catches failures of the Invoke call itself,
                                                    // separately from errors raised inside the delegate.
                                                    DebugForm.WriteLineTime(e.Message);
                                                }
                                            }
                                            else
                                            {
                                                // Runs on the UI thread, or for a disposed control,
                                                // and uses the same per-type rules as the delegate
                                                // above.
                                                try
                                                {
                                                    if (control as cComboBox is { } combobox)
                                                    {

                                                    }
                                                    else if (control as cTextBox is { } textbox)
                                                    {
                                                        // Text is replaced only for a valid expression, as
                                                        // on the Invoke path.
                                                        Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                        expression_Function.SetParametersfromData(_return.Result);
                                                        expression_Function.SetParametersfromControls(_Controls);
                                                        if (expression_Function.Is_Valid())
                                                        {
                                                            textbox.Text = expression_Function.ReturnString();
                                                        }
                                                    }
                                                    else if (control as cNumericUpDown is { } updown)
                                                    {
                                                        DebugForm.WriteLine("SENDRECV Refef Control 1");
                                                        Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                        expression_Function.SetParametersfromData(_return.Result);
                                                        expression_Function.SetParametersfromControls(_Controls);
                                                        if (updown.DecimalPlaces >= 1)
                                                        {
                                                            // The value passes through float as on the UI-thread
                                                            // path. A value outside Minimum..Maximum resets to
                                                            // Minimum, not to the nearer limit.
                                                            decimal input_val = (decimal)Convert.ToSingle(expression_Function.ReturnObject());
                                                            if (input_val <= updown.Maximum && input_val >= updown.Minimum)
                                                            {
                                                                updown.Value = input_val;
                                                            }
                                                            else
                                                            {
                                                                updown.Value = updown.Minimum;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            object input_val = expression_Function.ReturnObject();
                                                            // Same exact-type dispatch as the UI-thread path.
                                                            // Narrowing overflow throws and is logged, and an
                                                            // out-of-range value falls back to Minimum.
                                                            if (input_val as ulong? is ulong ulongType)
                                                            {
                                                                // A ulong result above 4294967295 throws here and is
                                                                // logged.
                                                                uint ulongtype = Convert.ToUInt32(input_val);
                                                                if (ulongtype <= updown.Maximum && ulongtype >= updown.Minimum)
                                                                {
                                                                    updown.Value = ulongtype;
                                                                }
                                                                else
                                                                {
                                                                    updown.Value = updown.Minimum;
                                                                }
                                                            }
                                                            else if (input_val as long? is long longType)
                                                            {
                                                                // A long result outside -2147483648..2147483647
                                                                // throws here and is logged.
                                                                int longtype = Convert.ToInt32(input_val);
                                                                if (longtype <= updown.Maximum && longtype >= updown.Minimum)
                                                                {
                                                                    updown.Value = longtype;
                                                                }
                                                                else
                                                                {
                                                                    updown.Value = updown.Minimum;
                                                                }
                                                            }
                                                            else if (input_val as uint? is uint uintType)
                                                            {
                                                                // A uint result above 65535 throws here and is
                                                                // logged.
                                                                ushort uinttype = Convert.ToUInt16(input_val);
                                                                if (uinttype <= updown.Maximum && uinttype >= updown.Minimum)
                                                                {
                                                                    updown.Value = uinttype;
                                                                }
                                                                else
                                                                {
                                                                    updown.Value = updown.Minimum;
                                                                }
                                                            }
                                                            else if (input_val as int? is int intType)
                                                            {
                                                                // An int result outside -32768..32767 throws here
                                                                // and is logged.
                                                                short inttype = Convert.ToInt16(input_val);
                                                                if (inttype <= updown.Maximum && inttype >= updown.Minimum)
                                                                {
                                                                    updown.Value = inttype;
                                                                }
                                                                else
                                                                {
                                                                    updown.Value = updown.Minimum;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (control as cCheckBox is { } checkbox)
                                                    {
                                                        // As on the Invoke path, the Boolean result is
                                                        // applied without an Is_Valid test.
                                                        Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                        expression_Function.SetParametersfromData(_return.Result);
                                                        expression_Function.SetParametersfromControls(_Controls);
                                                        // 判定
                                                        checkbox.Checked = Convert.ToBoolean(expression_Function.ReturnBool());
                                                    }

                                                    else if (control as cPictureBox is { } picturebox)
                                                    {
                                                        Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                        expression_Function.SetParametersfromData(_return.Result);
                                                        expression_Function.SetParametersfromControls(_Controls);
                                                        // 判定
                                                        picturebox.Status = Convert.ToBoolean(expression_Function.ReturnBool());
                                                    }
                                                    else if (control as cLabel is { } label)
                                                    {
                                                        Expression_Function expression_Function = new Expression_Function(refer["Refef"].ToString());
                                                        expression_Function.SetParametersfromData(_return.Result);
                                                        // Label binding uses response data only, and the
                                                        // displayed number is rounded through float.
                                                        label.Text = Convert.ToDecimal(Convert.ToSingle(expression_Function.ReturnObject())).ToString();
                                                    }
                                                }
                                                catch(Exception e)
                                                {
                                                    // Only the message is logged. Processing moves on to
                                                    // the re-enable check and the next entry.
                                                    DebugForm.WriteLineTime(e.Message);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refec")
                                {
                                    // 何もしない
                                }
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Para")
                                {
                                    // The Para name must be a key of inputpara. A missing name
                                    // throws KeyNotFoundException, and no catch surrounds this
                                    // branch.
                                    if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                    {
                                        // The value sent with the command is copied into the
                                        // settings rather than a value read from the reply.
                                        cConfig[refer["Current"].ToString()] = inputpara[refer["Para"].ToString()];
                                    }
                                    else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "this")
                                    {
                                        // The tab text is rebuilt from TabTextFormat on each call,
                                        // so earlier substitutions do not pile up.
                                        string ntxt = "";
                                        ntxt = TabTextFormat;
                                        // Every cConfig key found in the text is replaced by its
                                        // value as a plain substring, in enumeration order. For
                                        // example, TabTextFormat "NAME::ADDR" with NAME = "Unit1"
                                        // and ADDR = "3" gives "Unit1::3". A key that is part of
                                        // another key, or part of a value already inserted, is
                                        // also replaced.
                                        foreach (KeyValuePair<string, object> conf in cConfig)
                                        {
                                            if (ntxt.Contains(conf.Key))
                                            {
                                                ntxt = ntxt.Replace(conf.Key, conf.Value.ToString());
                                            }
                                        }
                                        // Tag must hold a cTreeNode whose Tag is a
                                        // ToolStripMenuItem, or the casts throw. Nothing in this
                                        // branch catches that.
                                        if (InvokeRequired)
                                        {
                                            // Invoke runs on the form's own thread, which owns
                                            // TabText, the tree node and the menu item.
                                            Invoke((Action)(() =>
                                            {
                                                // The tree node shows only the text before the first
                                                // "::", for example "Unit1". The tab and the menu
                                                // item show the full text.
                                                TabText = ntxt;
                                                ((cTreeNode)Tag).Text = ntxt.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                                                ((ToolStripMenuItem)((cTreeNode)Tag).Tag).Text = ntxt;
                                            }));
                                        }
                                        else
                                        {
                                            TabText = ntxt;
                                            ((cTreeNode)Tag).Text = ntxt.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                                            ((ToolStripMenuItem)((cTreeNode)Tag).Tag).Text = ntxt;
                                        }
                                    }
                                    else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Control")
                                    {
                                        // An unknown control name is skipped without any log
                                        // entry.
                                        if (_Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                        {
                                            // Unlike Refe, the value written to the control is the
                                            // sent parameter, so the reply's data is not read for
                                            // this binding.
                                            if (control.InvokeRequired && !control.IsDisposed)
                                            {
                                                try
                                                {
                                                    control.Invoke((Action)(() =>
                                                    {
                                                        try
                                                        {
                                                            if (control as cComboBox is { } combobox)
                                                            {
                                                                // The sent code is parsed as hexadecimal, so "1A"
                                                                // selects the item whose Code is 26. The Refe path
                                                                // parses its code as decimal.
                                                                int targetCode = Convert.ToInt32(inputpara[refer["Para"].ToString()].ToString(), 16);
                                                                var findItem = combobox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                if (findItem != null)
                                                                {
                                                                    combobox.SelectedItem = findItem;
                                                                }
                                                            }
                                                            else if (control as cTextBox is { } textbox)
                                                            {
                                                                // The sent value is read as hexadecimal and shown in
                                                                // decimal, so "7F" shows "127".
                                                                textbox.Text = Convert.ToInt32(inputpara[refer["Para"].ToString()].ToString(), 16).ToString();
                                                            }
                                                            else if (control as cNumericUpDown is { } updown)
                                                            {
                                                                // The debug text matches the Refe path, so the log
                                                                // cannot tell these two bindings apart.
                                                                DebugForm.WriteLine("SENDRECV Refe Control 0");
                                                                // Same byte-wise accumulation, but the byte comes
                                                                // from the sent parameter rather than the response.
                                                                decimal value = updown.Value;
                                                                value = value * 256;
                                                                value = value + (decimal)Convert.ToInt16(inputpara[refer["Para"].ToString()].ToString(), 10);
                                                                updown.Value = value;
                                                            }
                                                            else if (control as cCheckBox is { } checkbox)
                                                            {
                                                                // The bit position still comes from a Refe key in
                                                                // this same entry, while the value comes from the
                                                                // sent parameter. Without a Refe key the lookup
                                                                // throws and the error is logged.
                                                                if (refer["Refe"].ToString().Contains(":"))
                                                                {
                                                                    string bitField = refer["Refe"].ToString().Split(':')[1];
                                                                    if (bitField.Contains("bit"))
                                                                    {
                                                                        string[] bitParts = bitField.Split(new Char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                        short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                        // The sent parameter is read as decimal, unlike the
                                                                        // hexadecimal combo box and text box branches of
                                                                        // this entry.
                                                                        short shifted = Convert.ToInt16(inputpara[refer["Para"].ToString()].ToString());
                                                                        shifted = (short)(shifted >> bitIndex);
                                                                        if ((shifted & 1) > 0)
                                                                        {
                                                                            checkbox.Checked = true;
                                                                        }
                                                                        else
                                                                        {
                                                                            checkbox.Checked = false;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (control as cPictureBox is { } picturebox)
                                                            {
                                                                // As for the check box, the bit position needs a
                                                                // Refe key in the same entry. Without one the lookup
                                                                // throws and the error is logged.
                                                                if (refer["Refe"].ToString().Contains(":"))
                                                                {
                                                                    string bitField = refer["Refe"].ToString().Split(':')[1];
                                                                    if (bitField.Contains("bit"))
                                                                    {
                                                                        string[] bitParts = bitField.Split(new Char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                        short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                        // Same width selection as for the response path. Up
                                                                        // to 4 characters are read as Int16, up to 8 as
                                                                        // Int32, and longer values leave Status unchanged.
                                                                        if(inputpara[refer["Para"].ToString()].ToString().Length <= 4)
                                                                        {
                                                                            // For example a sent "5" with bit[0] stays 5, which
                                                                            // is odd, so Status becomes true.
                                                                            short shifted = Convert.ToInt16(inputpara[refer["Para"].ToString()].ToString());
                                                                            shifted = (short)(shifted >> bitIndex);
                                                                            if ((shifted & 1) > 0)
                                                                            {
                                                                                picturebox.Status = true;
                                                                            }
                                                                            else
                                                                            {
                                                                                picturebox.Status = false;
                                                                            }
                                                                        }
                                                                        else if(inputpara[refer["Para"].ToString()].ToString().Length <= 8)
                                                                        {
                                                                            // Values of five to eight characters are read as
                                                                            // Int32 before the shift.
                                                                            int shifted = Convert.ToInt32(inputpara[refer["Para"].ToString()].ToString());
                                                                            shifted = shifted >> bitIndex;
                                                                            if ((shifted & 1) > 0)
                                                                            {
                                                                                picturebox.Status = true;
                                                                            }
                                                                            else
                                                                            {
                                                                                picturebox.Status = false;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            // The error is logged with a time stamp, and the
                                                            // entry's re-enable step still runs afterwards.
                                                            DebugForm.WriteLineTime(e.Message);
                                                        }
                                                    }));
                                                }
                                                catch (Exception e)
                                                {
                                                    // This catches failures of the Invoke call itself
                                                    // for a Para binding.
                                                    DebugForm.WriteLineTime(e.Message);
                                                }
                                            }
                                            else
                                            {
                                                // This is the direct path for a Para binding, used
                                                // on the UI thread or for a disposed control.
                                                try
                                                {
                                                    if (control as cComboBox is { } combobox)
                                                    {
                                                        // The code is parsed as hexadecimal, the same as on
                                                        // the Invoke path above.
                                                        int targetCode = Convert.ToInt32(inputpara[refer["Para"].ToString()].ToString(), 16);
                                                        var findItem = combobox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                        if (findItem != null)
                                                        {
                                                            combobox.SelectedItem = findItem;
                                                        }
                                                    }
                                                    else if (control as cTextBox is { } textbox)
                                                    {
                                                        textbox.Text = Convert.ToInt32(inputpara[refer["Para"].ToString()].ToString(), 16).ToString();
                                                    }
                                                    else if (control as cNumericUpDown is { } updown)
                                                    {
                                                        DebugForm.WriteLine("SENDRECV Refe Control 1");
                                                        // Same byte-wise accumulation from the sent
                                                        // parameter. The previous control value is the high
                                                        // part.
                                                        decimal value = updown.Value;
                                                        value = value * 256;
                                                        value = value + (decimal)Convert.ToInt16(inputpara[refer["Para"].ToString()].ToString(), 10);
                                                        updown.Value = value;
                                                    }
                                                    else if (control as cCheckBox is { } checkbox)
                                                    {
                                                        // The bit position is read from the entry's Refe
                                                        // key, and the tested value is the sent parameter
                                                        // read as decimal.
                                                        if (refer["Refe"].ToString().Contains(":"))
                                                        {
                                                            string bitField = refer["Refe"].ToString().Split(':')[1];
                                                            if (bitField.Contains("bit"))
                                                            {
                                                                string[] bitParts = bitField.Split(new Char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                // The value is read as decimal, as on the Invoke
                                                                // path. A sent "6" with bit[1] gives 3 and checks
                                                                // the box.
                                                                short shifted = Convert.ToInt16(inputpara[refer["Para"].ToString()].ToString());
                                                                shifted = (short)(shifted >> bitIndex);
                                                                if ((shifted & 1) > 0)
                                                                {
                                                                    checkbox.Checked = true;
                                                                }
                                                                else
                                                                {
                                                                    checkbox.Checked = false;
                                                                }
                                                            }
                                                        }
                                                    }

                                                }
                                                catch (Exception e)
                                                {
                                                    DebugForm.WriteLineTime(e.Message);
                                                }
                                            }
                                        }
                                    }
                                }
                                // This re-enables events for the entry that disabled them. It runs
                                // after the entry's updates, so those updates do not fire events
                                // themselves.
                                if (refer.Keys.Contains("Event_Disable"))
                                {
                                    // The same exact "true" test as at the start of the entry
                                    // decides whether events come back on. An entry without
                                    // Event_Disable leaves the flag as it was.
                                    if (refer["Event_Disable"].ToString() == "true")
                                    {
                                        Is_Event_Enable = true;
                                    }
                                }
                            }
                        }
                        // This runs only for a valid reply, and only after every binding above has
                        // been applied.
                        if (ctrls != null)
                        {
                            // SetControls receives the command's control list with null as its
                            // second argument, after all bindings and the colour choice for this
                            // token.
                            SetControls(ctrls, null);
                        }
                    }
                    else
                    {
                        // An invalid /Rec forces the failure path for messages and the log. A /Ret
                        // token later in the same reply would overwrite ret again, but the
                        // indicator stays red.
                        ret = "ERROR";
                        // Red here overrides any colour, including green from an earlier valid
                        // /Rec token in the same reply.
                        if (painttimer != null)
                        {
                            painttimer.Color = Color.Red;
                        }
                        // The logged payload is the raw text after the colon, with its backticks
                        // still in it.
                        DebugForm.WriteLineTime("Invalid response format: " + token.Split(':')[1]);
                    }
                }
            }
            // Messages are shown once per reply, after all tokens are processed, so they see the
            // final value of ret.
            if (msgs != null)
            {
                // Every matching entry is shown, so two success entries give two messages in list
                // order.
                foreach (Dictionary<string, object> msg in msgs)
                {
                    // Message entries need Condition as the first key and String as the second.
                    if (msg.Count > 0 && msg.Keys.ElementAt(0) == "Condition")
                    {
                        // Condition values are compared exactly and case-sensitively. Any other
                        // text matches neither branch.
                        if (msg["Condition"].ToString() == "Command failed")
                        {
                            // Failure covers any ret other than "OK", including an empty ret and
                            // the "ERROR" set for an invalid /Rec.
                            if (ret != "OK")
                            {
                                // An entry whose second key is not String shows nothing.
                                if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                {
                                    // UIからMessageFormを呼び出す時にはUIではない場合メッセージボックスをスレッドセーフに呼び出します。
                                    Invoke((Action)(() =>
                                    {
                                        // The message is prefixed with the command name. It is
                                        // placed at the parent form's left edge, just below its
                                        // bottom edge.
                                        MessageForm.Write(cmdname + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en"), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                    }));
                                }
                            }
                        }
                        else if (msg["Condition"].ToString() == "Command success")
                        {
                            // Success requires ret to be exactly "OK". A reply with a valid /Rec
                            // but no /Ret shows no success message.
                            if (ret == "OK")
                            {
                                if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                {
                                    // Invoke runs the delegate synchronously, and it runs directly
                                    // when already on the UI thread.
                                    Invoke((Action)(() =>
                                    {
                                        // UIからMessageFormを呼び出す時にはUIではない場合メッセージボックスをスレッドセーフに呼び出します。
                                        MessageForm.Write(cmdname + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en"), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                    }));
                                }
                            }
                        }
                    }
                }
            }
            // PaintStart is set for every reply that has a timer, including replies whose
            // indicator colour this method left unchanged.
            if (painttimer != null)
            {
                // Painting starts only after every colour decision for this reply has been made.
                painttimer.PaintStart = true;
            }
            // Translation happens once, after every token, so only the final message text is
            // translated.
            responsemsg = LanguageManager.Translate(responsemsg, "English:en");
            // Fields are joined with "_", for example "Unit1_GET_00 1F_OK_Read status". A field
            // that itself contains "_" makes the line ambiguous to split.
            DetailForm.Add(TabText + "_" + cmdtemplate + "_" + recv + "_" + ret + "_" + responsemsg);
        }
        #endregion
    }
}
