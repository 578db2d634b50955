/*
 * Processes one reply to a device initialization command and updates the form from it.
 * HandleInitReply splits the reply into space-separated tokens. A Ret token decides success, and a
 * Msg token can mark the connection as lost. A Rec token is validated against the configured
 * protocol, then copied into controls according to the command's Refers entries: directly, by
 * joining registers into hex, or through an expression. Failed entries are added to DetailForm.
 * Calls share initReplyCount, initCommands and the form's flags, and initCommands must be filled
 * before the first reply, because the reply for its last entry ends loading and shows any
 * warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using static WelvaTro.JSON_Interpreter;

namespace WelvaTro
{
    public partial class IOForm : DockContent

    {
                /// <summary>
                /// Replies to InitModule's commands handled so far, and InitModule's commands by
                /// the built command string.
                /// </summary>
                private int initReplyCount = 0;
                /// <summary>
                /// HandleInitReply calls Last() on this dictionary to detect completion, so it must
                /// hold at least one entry whenever a reply arrives. Last() on an empty dictionary
                /// throws InvalidOperationException. The count field above is never reset in this
                /// method, so a second init run keeps counting from where the first one stopped
                /// unless it is cleared elsewhere.
                /// </summary>
                private Dictionary<string, CMDs> initCommands = new Dictionary<string, CMDs>();

                /// <summary>
                /// Handles one reply for the current init entry _cmd_. It advances the progress
                /// bar, copies decoded values into the mapped controls, and records a failed Ret.
                /// After the last entry's reply, it sets the loading flags and shows the warnings.
                /// </summary>
                void HandleInitReply(string _response, KeyValuePair<string, CMDs> _cmd_)
                {
                    // Writes the raw reply with a millisecond time stamp. Together with the End
                    // line near the bottom, it shows how long one reply took to handle, including
                    // time spent waiting in the Invoke calls below.
                    System.Console.WriteLine("Start : " + DateTime.Now.ToString("HH:mm:ss.fff") + ": " + _response);

                    // Tokens are separated by single spaces, so no token can contain a space. A
                    // message carries its spaces as backquotes, which are restored below. Each
                    // token's value is the text between its first and second colon; anything after
                    // a second colon is dropped.
                    string[] _rec = _response.Split(' ');
                    // Each of these stays empty when its token kind is missing from the reply. The
                    // failure entry written at the end then carries an empty field in that
                    // position, between two underscores.
                    string _ret = "";
                    string _msg = "";
                    string _data= "";

                    // initReplyCount counts the replies handled so far and drives the bar. The read and
                    // the write are separate steps, so replies must be handled one at a time for
                    // the count to stay exact.
                    initReplyCount++;

                    // The bar is touched only when this runs off the UI thread. On the UI thread
                    // the count still advances, but the bar is not updated here.
                    if (load_cpb.InvokeRequired)
                    {
                        // Invoke runs the delegate on the thread that owns load_cpb and blocks
                        // this thread until it has finished. A busy UI thread therefore delays the
                        // handling of this reply.
                        load_cpb.Invoke(new Action(() =>
                        {
                            // The same text is written on every reply. It does not change during
                            // an init run.
                            load_cpb.CustomText = "Initializing controls...";
                            // The delegate reads initReplyCount when it runs rather than a per-reply copy.
                            // Invoke waits, so the bar shows this reply's count.
                            load_cpb.Value = initReplyCount;
                            // Refresh repaints at once instead of waiting for the next paint
                            // message. This lets the bar keep up while the UI thread is handling a
                            // series of Invoke calls from replies.
                            load_cpb.Refresh();
                        }
                        ));
                    }

                    // A token that contains none of the three markers is ignored. The tests are
                    // tried in order, Ret then Msg then Rec, so a token that contains two markers
                    // is handled only by the first test it passes.
                    foreach (var token in _rec)
                    {
                        // Contains matches the marker anywhere in the token, so text before
                        // "/Ret:" does not stop the match.
                        if (token.Contains("/Ret:"))
                        {
                            // When a reply holds several tokens of one kind, the last one wins,
                            // for Ret, Msg and Rec alike.
                            _ret = token.Split(':')[1];
                            // Only the value is logged, not the marker. It is split out again
                            // rather than taken from _ret, so the log shows the same text.
                            DebugForm.WriteLineTime(token.Split(':')[1]);
                        }
                        else if (token.Contains("/Msg:"))
                        {
                            // Backquotes become spaces before the comparison, so the reply carries
                            // this message as "Connect`failed".
                            _msg = token.Split(':')[1].Replace('`',' ');
                            // The comparison is ordinal and case-sensitive. Any other spelling or
                            // wording of the message leaves Is_Connect unchanged.
                            if(_msg == "Connect failed")
                            {
                                // With Is_Connect cleared, neither warning dialog is shown when
                                // the last entry's reply arrives.
                                Is_Connect = false;
                                // This runs inside the token loop and waits until the handler has
                                // run on the UI thread. The remaining tokens of this reply,
                                // including any Rec token, are still processed afterwards.
                                Invoke(new Action(_Func_Leave_Loading));
                            }
                            // The log takes the value straight from the token, so it shows the
                            // backquotes rather than the spaces put into _msg.
                            DebugForm.WriteLineTime(token.Split(':')[1]);
                        }
                        else if (token.Contains("/Rec:"))
                        {
                            // This raw text is used only in the failure entry at the end. The
                            // controls are fed from the validated result, not from this string.
                            _data = token.Split(':')[1];

                            // The reply is checked against the protocol in cConfig and the command
                            // name. Only a valid reply updates controls or runs SetControls. An
                            // invalid one is logged and still goes through the Ret check below.
                            Command.ValidationResult _return = Module_json.Info.Command.CheckResponse(cConfig["Protocol"].ToString(), _cmd_.Value.Name, token.Split(':')[1]);

                            // Result maps names to values held as objects. The Refe branch below
                            // iterates over all of it, while the Refes branch looks up single
                            // names with TryGetValue.
                            if (_return.IsValid)
                            {

                                // Refers may be null, in which case only the Controls list below
                                // applies.
                                if (_cmd_.Value.Refers != null)
                                {
                                    // Entries are applied in list order. When two entries target
                                    // the same control, the later one's value is what remains
                                    // visible.
                                    foreach (var refer in _cmd_.Value.Refers)
                                    {
                                        // The order of keys inside each refer entry carries
                                        // meaning. The first key picks how the value is derived:
                                        // Refe for direct result values, Refes for joined
                                        // registers, Refef for an expression. The second key picks
                                        // the target, Current or Control. The Count checks keep
                                        // ElementAt from throwing on short entries.
                                        if ((refer.Count > 0) && (refer.Keys.ElementAt(0) == "Refe"))
                                        {
                                            // accumulated starts at 0 for each refer entry. The
                                            // byte accumulation for a NumericUpDown therefore
                                            // covers only the result keys matched by this one
                                            // entry, and never carries over from another entry or
                                            // another reply.
                                            decimal accumulated = 0;
                                            // Every result key is tested against this entry. If
                                            // the Refe text names none of them, the entry changes
                                            // nothing.
                                            foreach (var param in _return.Result)
                                            {
                                                // Matching is by whole word. Every result key that
                                                // occurs as a name in the Refe text updates this
                                                // control, but not a key that is only part of a
                                                // longer name there. For a NumericUpDown, that feeds
                                                // several bytes into one value.
                                                if (System.Text.RegularExpressions.Regex.IsMatch(refer["Refe"].ToString(), @"\b" + System.Text.RegularExpressions.Regex.Escape(param.Key) + @"\b"))
                                                {
                                                    if ((refer.Count > 1) && (refer.Keys.ElementAt(1) == "Current"))
                                                    {
                                                    }
                                                    else if ((refer.Count > 1) && (refer.Keys.ElementAt(1) == "Control"))
                                                    {
                                                        // A Control name that is not in _Controls is skipped
                                                        // without a log entry.
                                                        if (_Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                                        {
                                                            // Off the UI thread, the update is marshalled with
                                                            // Invoke, which waits until it has run, so the
                                                            // control is filled before the next result key is
                                                            // taken. Otherwise the same conversions run in place
                                                            // below. A change to one path must be made in the
                                                            // other too.
                                                            if (control.InvokeRequired && !control.IsDisposed)
                                                            {
                                                                try
                                                                {
                                                                    // The lambda captures param, refer and the local
                                                                    // accumulated. Because Invoke waits, any value the
                                                                    // lambda writes to accumulated is already there when
                                                                    // the loop takes the next result key.
                                                                    control.Invoke(new Action(() =>
                                                                    {
                                                                        // This inner catch keeps a bad value from escaping
                                                                        // Invoke and stopping the remaining keys. The outer
                                                                        // catch handles Invoke itself failing.
                                                                        try
                                                                        {
                                                                            // Each local receives one as-cast in the chain
                                                                            // below. Only the cast that succeeds first is used.
                                                                            cTypeCodeComboBox _ctypecode;
                                                                            cComboBox _ccombobox;
                                                                            cLabel _clabel;
                                                                            cTextBox _ctextbox;
                                                                            cNumericUpDown _cnumericupdown;
                                                                            cCheckBox _ccheckbox;
                                                                            cPictureBox _cpictureboox;

                                                                            // The first type test that succeeds decides the
                                                                            // update. A control of any other type is left
                                                                            // untouched.
                                                                            if ((_ctypecode = control as cTypeCodeComboBox) != null)
                                                                            {
                                                                                // The value is decimal text, matched against each
                                                                                // item's Code. When no item has that Code, the
                                                                                // current selection stays. A non-numeric value
                                                                                // throws FormatException, which is logged.
                                                                                Int32 _target = Convert.ToInt32(param.Value.ToString(), 10);

                                                                                // OfType skips items of any other class in the list.
                                                                                // FirstOrDefault picks the earliest item with the
                                                                                // matching Code, so when Codes repeat, the later
                                                                                // items can never be selected this way.
                                                                                cTypeCodeComboBoxItem _sel = _ctypecode.Items.OfType<cTypeCodeComboBoxItem>().FirstOrDefault(citem => citem.Code == _target);

                                                                                if (_sel != null)
                                                                                {
                                                                                    _ctypecode.SelectedItem = _sel;
                                                                                }
                                                                            }
                                                                            else
                                                                                if ((_ccombobox = control as cComboBox) != null)
                                                                            {
                                                                                // The type-code test runs first. A control that
                                                                                // would pass both tests is therefore treated as a
                                                                                // type-code combo, and this branch handles only the
                                                                                // remaining cComboBox controls.
                                                                                Int32 _target = Convert.ToInt32(param.Value.ToString(), 10);

                                                                                // The lookup works as in the branch above, but over
                                                                                // cComboBoxItem entries. Duplicate Codes resolve to
                                                                                // the first item in list order.
                                                                                cComboBoxItem _sel = _ccombobox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == _target);

                                                                                if (_sel != null)
                                                                                {
                                                                                    _ccombobox.SelectedItem = _sel;
                                                                                }
                                                                            }
                                                                            else
                                                                                if ((_clabel = control as cLabel) != null)
                                                                            {
                                                                                // Labels and text boxes read the value as hex and
                                                                                // show it in decimal, while the combo boxes read
                                                                                // decimal. Example: "1A" shows as "26". "FFFFFFFF"
                                                                                // shows as "-1", since base-16 parsing returns the
                                                                                // two's-complement Int32.
                                                                                _clabel.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                            }
                                                                            else
                                                                                if ((_ctextbox = control as cTextBox) != null)
                                                                            {
                                                                                // The text box gets the same hex-to-decimal text as
                                                                                // a label. Base-16 parsing also accepts a leading
                                                                                // "0x", so "0x10" shows as "16". Text that is not
                                                                                // hex throws, is logged, and leaves the old text in
                                                                                // place.
                                                                                _ctextbox.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                            }
                                                                            else
                                                                                if ((_cnumericupdown = control as cNumericUpDown) != null)
                                                                            {
                                                                                // Each matching result key shifts the value built so
                                                                                // far from this reply up one byte and adds the new
                                                                                // value. Several keys therefore build one multi-byte
                                                                                // number, in the order the result yields them.
                                                                                // Example: starting from 0, values 1 then 44 give 1,
                                                                                // then 1 * 256 + 44 = 300.
                                                                                Decimal _target = accumulated;
                                                                                // Multiplying by 256 moves the bytes collected so
                                                                                // far up by eight bits to make room for the new one.
                                                                                _target *= 256;
                                                                                // The new value is read as a decimal Int16 and added
                                                                                // without a range check. A value above 255 therefore
                                                                                // spills into the byte above it, for example 1 then
                                                                                // 300 gives 556. A value above 32767 throws
                                                                                // OverflowException before accumulated changes, so
                                                                                // the next key builds on the earlier number.
                                                                                _target += Convert.ToInt16(param.Value.ToString(), 10);
                                                                                // accumulated is written back before the Value
                                                                                // setter runs. Even when the setter rejects the
                                                                                // number as out of range, the next matching key
                                                                                // still builds on it.
                                                                                accumulated = _target;

                                                                                // A value outside Minimum..Maximum makes the Value
                                                                                // setter throw ArgumentOutOfRangeException. The
                                                                                // surrounding catch logs it and the control keeps
                                                                                // its old value.
                                                                                _cnumericupdown.Value = _target;
                                                                            }
                                                                            else
                                                                                if ((_ccheckbox = control as cCheckBox) != null)
                                                                            {
                                                                                // The bit number comes from the Refe text between
                                                                                // its first and second colon, for example
                                                                                // "name:bit[3]". Splitting "bit[3]" on the brackets
                                                                                // gives {"bit", "3"}. Text without a colon, or
                                                                                // without "bit", leaves the checkbox unchanged.
                                                                                // "bit" with no bracketed number throws
                                                                                // IndexOutOfRangeException, which is logged.
                                                                                if (refer["Refe"].ToString().Contains(":"))
                                                                                {
                                                                                    // The bit number comes from the refer text, not from
                                                                                    // the result key. When several result keys match the
                                                                                    // same entry, each one re-tests the same bit in its
                                                                                    // own value and overwrites Checked, so the last
                                                                                    // matching key decides.
                                                                                    string bitField = refer["Refe"].ToString().Split(':')[1];

                                                                                    if (bitField.Contains("bit"))
                                                                                    {
                                                                                        // Text after the closing bracket would become a
                                                                                        // third part, which is ignored.
                                                                                        string[] bitParts = bitField.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);

                                                                                        // The bit number is read as decimal text.
                                                                                        short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                                        // The value is read as decimal, unlike the hex
                                                                                        // parsing used for labels and text boxes. Text such
                                                                                        // as "1A" throws FormatException and a value above
                                                                                        // 32767 throws OverflowException. Both are logged
                                                                                        // and leave the checkbox as it was.
                                                                                        short _val = Convert.ToInt16(param.Value.ToString());

                                                                                        // The value is decimal text, and the low bit after
                                                                                        // the shift decides the state. Example: 10 (binary
                                                                                        // 1010) with bit[3] gives 10 >> 3 = 1, so checked.
                                                                                        // With bit[2] it gives 2, and 2 & 1 = 0, so
                                                                                        // unchecked. Both the value and the bit number must
                                                                                        // fit in a short.
                                                                                        _val >>= bitIndex;

                                                                                        // The shift copies the sign bit in from the left, so
                                                                                        // a negative value keeps testing as set at high bit
                                                                                        // numbers. For example, -1 with bit[5] stays -1, and
                                                                                        // -1 & 1 is 1, so the box is checked.
                                                                                        if ((_val & 0x1) > 0)
                                                                                        {
                                                                                            _ccheckbox.Checked = true;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            _ccheckbox.Checked = false;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                                if ((_cpictureboox = control as cPictureBox) != null)
                                                                            {
                                                                                // The same Refe parsing as the checkbox branch. Only
                                                                                // the target property differs.
                                                                                if (refer["Refe"].ToString().Contains(":"))
                                                                                {
                                                                                    string bitField = refer["Refe"].ToString().Split(':')[1];

                                                                                    if (bitField.Contains("bit"))
                                                                                    {
                                                                                        string[] bitParts = bitField.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);

                                                                                        // The bit number is read as decimal from the
                                                                                        // bracketed part. A missing number throws
                                                                                        // IndexOutOfRangeException, which the catch below
                                                                                        // logs.
                                                                                        short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                                        short _val = Convert.ToInt16(param.Value.ToString());

                                                                                        // Same bit test as the checkbox, driving Status
                                                                                        // instead: 10 with bit[1] gives 5, which is odd, so
                                                                                        // Status is true.
                                                                                        _val >>= bitIndex;

                                                                                        if ((_val & 0x1) > 0)
                                                                                        {
                                                                                            _cpictureboox.Status = true;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            _cpictureboox.Status = false;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        catch (Exception _cexception)
                                                                        {
                                                                            // Only the exception message is logged, without its
                                                                            // type. The loop then continues with the next result
                                                                            // key, so one bad value does not block the rest of
                                                                            // the entry.
                                                                            DebugForm.WriteLineTime(_cexception.Message);
                                                                        }
                                                                    }));
                                                                }
                                                                catch (Exception _cexception)
                                                                {
                                                                    // Catches errors raised by Invoke itself, for
                                                                    // example when the control's window handle does not
                                                                    // exist. The message is logged and the next result
                                                                    // key is still tried.
                                                                    DebugForm.WriteLineTime(_cexception.Message);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Same conversions as the Invoke path, run directly
                                                                // on the calling thread.
                                                                try
                                                                {
                                                                    // This path runs when no marshalling is needed. It
                                                                    // also runs when the control is already disposed,
                                                                    // because the combined test above is then false.
                                                                    cTypeCodeComboBox _ctypecode;
                                                                    cComboBox _ccombobox;
                                                                    cLabel _clabel;
                                                                    cTextBox _ctextbox;
                                                                    cNumericUpDown _cnumericupdown;
                                                                    cCheckBox _ccheckbox;
                                                                    cPictureBox _cpictureboox;

                                                                    // The type tests run in the same order as in the
                                                                    // Invoke path, so the same control type wins when
                                                                    // several could match.
                                                                    if ((_ctypecode = control as cTypeCodeComboBox) != null)
                                                                    {
                                                                        // The value is read as decimal text and matched
                                                                        // against item Codes, as in the Invoke path. When no
                                                                        // item matches, the current selection stays.
                                                                        Int32 _target = Convert.ToInt32(param.Value.ToString(), 10);

                                                                        cTypeCodeComboBoxItem _sel = _ctypecode.Items.OfType<cTypeCodeComboBoxItem>().FirstOrDefault(citem => citem.Code == _target);

                                                                        if (_sel != null)
                                                                        {
                                                                            _ctypecode.SelectedItem = _sel;
                                                                        }
                                                                    }
                                                                    else
                                                                        if ((_ccombobox = control as cComboBox) != null)
                                                                    {
                                                                        // The same decimal Code lookup as the type-code
                                                                        // combo, over cComboBoxItem entries.
                                                                        Int32 _target = Convert.ToInt32(param.Value.ToString(), 10);

                                                                        cComboBoxItem _sel = _ccombobox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == _target);

                                                                        if (_sel != null)
                                                                        {
                                                                            _ccombobox.SelectedItem = _sel;
                                                                        }
                                                                    }
                                                                    else
                                                                        if ((_clabel = control as cLabel) != null)
                                                                    {
                                                                        // The value is read as hex and shown in decimal, for
                                                                        // example "FF" shows as "255".
                                                                        _clabel.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                    }
                                                                    else
                                                                        if ((_ctextbox = control as cTextBox) != null)
                                                                    {
                                                                        // The same hex reading as for labels. "0x10" shows
                                                                        // as "16", and text that is not hex throws and is
                                                                        // logged.
                                                                        _ctextbox.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                    }
                                                                    else
                                                                        if ((_cnumericupdown = control as cNumericUpDown) != null)
                                                                    {
                                                                        // Same byte accumulation as the Invoke path: old
                                                                        // value * 256 + new value, so 1 then 44 gives 300.
                                                                        // Keep both paths in step.
                                                                        Decimal _target = accumulated;
                                                                        _target *= 256;
                                                                        // A value of 32768 or more throws OverflowException
                                                                        // here, before accumulated is changed.
                                                                        _target += Convert.ToInt16(param.Value.ToString(), 10);
                                                                        accumulated = _target;

                                                                        // A total outside Minimum..Maximum throws from the
                                                                        // setter and is logged by the catch below.
                                                                        // accumulated already holds the new total.
                                                                        _cnumericupdown.Value = _target;
                                                                    }
                                                                    else
                                                                            if ((_ccheckbox = control as cCheckBox) != null)
                                                                    {
                                                                        // A Refe text without a colon leaves the checkbox
                                                                        // unchanged.
                                                                        if (refer["Refe"].ToString().Contains(":"))
                                                                        {
                                                                            string bitField = refer["Refe"].ToString().Split(':')[1];

                                                                            if (bitField.Contains("bit"))
                                                                            {
                                                                                string[] bitParts = bitField.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);

                                                                                // The bit number comes from the Refe text, so every
                                                                                // result key matched by this entry tests the same
                                                                                // bit.
                                                                                short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                                short _val = Convert.ToInt16(param.Value.ToString());

                                                                                // Same bit test as the Invoke path: 10 with bit[3]
                                                                                // gives 1, so checked.
                                                                                _val >>= bitIndex;

                                                                                // With bit[0], the value's own low bit decides. For
                                                                                // example, 7 checks the box and 8 clears it.
                                                                                if ((_val & 0x1) > 0)
                                                                                {
                                                                                    _ccheckbox.Checked = true;
                                                                                }
                                                                                else
                                                                                {
                                                                                    _ccheckbox.Checked = false;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                        if ((_cpictureboox = control as cPictureBox) != null)
                                                                    {
                                                                        // The same Refe parsing as the checkbox branch,
                                                                        // driving Status instead of Checked.
                                                                        if (refer["Refe"].ToString().Contains(":"))
                                                                        {
                                                                            string bitField = refer["Refe"].ToString().Split(':')[1];

                                                                            if (bitField.Contains("bit"))
                                                                            {
                                                                                string[] bitParts = bitField.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);

                                                                                // The bit number must be plain decimal text inside
                                                                                // the brackets.
                                                                                short bitIndex = Convert.ToInt16(bitParts[1]);
                                                                                short _val = Convert.ToInt16(param.Value.ToString());

                                                                                _val >>= bitIndex;

                                                                                // Example: 6 with bit[2] gives 1, so Status becomes
                                                                                // true. With bit[0] it stays 6, which is even, so
                                                                                // Status becomes false.
                                                                                if ((_val & 0x1) > 0)
                                                                                {
                                                                                    _cpictureboox.Status = true;
                                                                                }
                                                                                else
                                                                                {
                                                                                    _cpictureboox.Status = false;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception _cexception)
                                                                {
                                                                    // Logs any failure from the parsing or the setters
                                                                    // above. The loop then moves on to the next result
                                                                    // key.
                                                                    DebugForm.WriteLineTime(_cexception.Message);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if ((refer.Count > 0) && (refer.Keys.ElementAt(0) == "Refes"))
                                        {
                                            // The register names are joined with '+'. Each
                                            // register found in the result must be a decimal byte
                                            // from 0 to 255 and adds exactly two upper-case hex
                                            // digits. Registers absent from the result are
                                            // skipped, so later digits move up. Example: "A+B"
                                            // with A=1 and B=2 gives "0102", stored as 0x0102 =
                                            // 258.
                                            if ((refer.Count > 1) && (refer.Keys.ElementAt(1) == "Current"))
                                            {
                                                // These conversions are not inside a try block in
                                                // this method. An exception here leaves
                                                // HandleInitReply before the failure entry and the
                                                // completion check are reached.
                                                string _target = "";
                                                // Names are used exactly as written, with no
                                                // trimming. "A + B" therefore looks up "A " and "
                                                // B".
                                                string[] _regs = refer["Refes"].ToString().Split('+');
                                                // The register order decides the digit order, with
                                                // the first register giving the highest byte. For
                                                // example, "B+A" with A=1 and B=2 gives "0201",
                                                // which is 513.
                                                foreach (var _val in _regs)
                                                {
                                                    // A register missing from the result adds no digits.
                                                    if (_return.Result.TryGetValue(_val, out object _obj))
                                                    {
                                                        // X2 pads each byte to two digits, so 5 becomes "05"
                                                        // and the bytes stay aligned. A value of 256 or a
                                                        // negative value throws OverflowException.
                                                        _target += Convert.ToByte(_obj.ToString(), 10).ToString("X2");
                                                    }
                                                }
                                                // Four hex digits is the most a UInt16 holds, so at
                                                // most two registers may be found. A third makes
                                                // Convert.ToUInt16 throw OverflowException. The
                                                // check after the last entry tests this stored
                                                // value.
                                                cConfig["Version"] = Convert.ToUInt16(_target, 16);
                                            }
                                            else if ((refer.Count > 1) && (refer.Keys.ElementAt(1) == "Control"))
                                            {
                                                // Same hex joining as the Current path, but the text
                                                // is shown as is, not parsed: registers holding 1
                                                // and 2 display as "0102".
                                                string txt = "";
                                                // The register names are split as in the Current
                                                // path and looked up the same way.
                                                string[] _regs = refer["Refes"].ToString().Split('+');
                                                foreach (var _val in _regs)
                                                {
                                                    if (_return.Result.TryGetValue(_val, out object _obj))
                                                    {
                                                        // Unlike the Current path, there is no limit on the
                                                        // number of registers, because the text is never
                                                        // parsed. Three registers holding 1, 2 and 3 show as
                                                        // "010203".
                                                        txt += Convert.ToByte(_obj.ToString(), 10).ToString("X2");
                                                    }
                                                }

                                                // A Control name that is not in _Controls is skipped
                                                // without a log entry, although the text has already
                                                // been built.
                                                if (_Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                                {
                                                    // The same marshalling choice as the Refe branch:
                                                    // Invoke off the UI thread, otherwise a direct
                                                    // update.
                                                    if (control.InvokeRequired && !control.IsDisposed)
                                                    {
                                                        try
                                                        {
                                                            // The lambda captures txt. Invoke waits, so the
                                                            // control shows the text before the next refer entry
                                                            // is handled.
                                                            control.Invoke(new Action(() =>
                                                            {
                                                                try
                                                                {
                                                                    // Only labels and text boxes receive the joined
                                                                    // text. Combo boxes, numeric controls, checkboxes
                                                                    // and any other control types are left unchanged.
                                                                    if (control as cComboBox != null)
                                                                    {

                                                                    }
                                                                    else if (control as cLabel != null)
                                                                    {
                                                                        ((cLabel)control).Text = txt;
                                                                    }
                                                                    else if (control as cTextBox != null)
                                                                    {
                                                                        ((cTextBox)control).Text = txt;
                                                                    }
                                                                    else if (control as cNumericUpDown != null)
                                                                    {

                                                                    }
                                                                    else if (control as cCheckBox != null)
                                                                    {

                                                                    }
                                                                }
                                                                catch (Exception _cexception)
                                                                {
                                                                    // Logs a failure while setting the text. It does not
                                                                    // stop the remaining refer entries.
                                                                    DebugForm.WriteLineTime(_cexception.Message);
                                                                }
                                                            }));
                                                        }
                                                        catch (Exception _cexception)
                                                        {
                                                            // Logs a failure of Invoke itself, such as a missing
                                                            // window handle.
                                                            DebugForm.WriteLineTime(_cexception.Message);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // The same type handling as the Invoke path: only
                                                            // labels and text boxes take the text.
                                                            if (control as cComboBox != null)
                                                            {

                                                            }
                                                            else if (control as cLabel != null)
                                                            {
                                                                ((cLabel)control).Text = txt;
                                                            }
                                                            else if (control as cTextBox != null)
                                                            {
                                                                ((cTextBox)control).Text = txt;
                                                            }
                                                            else if (control as cNumericUpDown != null)
                                                            {

                                                            }
                                                            else if (control as cCheckBox != null)
                                                            {

                                                            }
                                                        }
                                                        catch (Exception _cexception)
                                                        {
                                                            // Logs a failure of the direct update. The remaining
                                                            // refer entries are still processed.
                                                            DebugForm.WriteLineTime(_cexception.Message);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if ((refer.Count > 0) && (refer.Keys.ElementAt(0) == "Refef"))
                                        {
                                            if ((refer.Count > 1) && (refer.Keys.ElementAt(1) == "Current"))
                                            {

                                            }
                                            else if ((refer.Count > 1) && (refer.Keys.ElementAt(1) == "Control"))
                                            {
                                                // An unknown Control name makes the whole expression
                                                // entry do nothing. The expression is never
                                                // evaluated in that case.
                                                if (_Controls.TryGetValue(refer["Control"].ToString(), out Control control))
                                                {
                                                    // Marshalled as in the other branches. The
                                                    // expression is evaluated inside whichever path is
                                                    // taken.
                                                    if (control.InvokeRequired && !control.IsDisposed)
                                                    {
                                                        try
                                                        {
                                                            control.Invoke(new Action(() =>
                                                            {
                                                                try
                                                                {
                                                                    // The type tests below cover only five control
                                                                    // types. A cTypeCodeComboBox or cPictureBox named by
                                                                    // an expression entry is left untouched, unless it
                                                                    // also passes one of these tests.
                                                                    cComboBox _ccombobox;
                                                                    cLabel _clabel;
                                                                    cTextBox _ctextbox;
                                                                    cNumericUpDown _cnumericupdown;
                                                                    cCheckBox _ccheckbox;

                                                                    // The combo box test comes first, so a control that
                                                                    // passes it never reaches the later tests.
                                                                    if ((_ccombobox = control as cComboBox) != null)
                                                                    {
                                                                        // The expression receives this reply's result and
                                                                        // the form's control set as inputs. A new evaluator
                                                                        // is built for every update.
                                                                        Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                        _calctr.SetParametersfromData(_return.Result);
                                                                        _calctr.SetParametersfromControls(_Controls);

                                                                        // Rounds through Single to the nearest integer, ties
                                                                        // to even: 2.5 gives 2, 3.5 gives 4, 2.6 gives 3.
                                                                        // That number then selects the combo item with the
                                                                        // same Code, if there is one.
                                                                        Int32 _target = Convert.ToInt32(Convert.ToSingle(_calctr.ReturnObject()));

                                                                        // The rounded number must equal an item's Code
                                                                        // exactly. The first matching item in list order is
                                                                        // selected.
                                                                        cComboBoxItem _sel = _ccombobox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == _target);

                                                                        if (_sel != null)
                                                                        {
                                                                            _ccombobox.SelectedItem = _sel;
                                                                        }
                                                                    }
                                                                    else
                                                                        if ((_clabel = control as cLabel) != null)
                                                                    {
                                                                        Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                        _calctr.SetParametersfromData(_return.Result);
                                                                        _calctr.SetParametersfromControls(_Controls);
                                                                        // The label shows ReturnObject converted with
                                                                        // ToString. A null result throws
                                                                        // NullReferenceException, which the catch logs.
                                                                        _clabel.Text = _calctr.ReturnObject().ToString();
                                                                    }
                                                                    else
                                                                        if ((_ctextbox = control as cTextBox) != null)
                                                                    {
                                                                        Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                        _calctr.SetParametersfromData(_return.Result);
                                                                        _calctr.SetParametersfromControls(_Controls);
                                                                        // The text box takes the evaluator's own string form
                                                                        // through ReturnString, not ReturnObject converted
                                                                        // with ToString as in the label branch.
                                                                        _ctextbox.Text = _calctr.ReturnString();
                                                                    }
                                                                    else
                                                                        if ((_cnumericupdown = control as cNumericUpDown) != null)
                                                                    {
                                                                        Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                        _calctr.SetParametersfromData(_return.Result);
                                                                        _calctr.SetParametersfromControls(_Controls);

                                                                        // DecimalPlaces decides between two paths: a
                                                                        // fractional path through Single, or integer
                                                                        // narrowing by result type. A NaN or infinite Single
                                                                        // cannot become a Decimal and throws
                                                                        // OverflowException, which is logged.
                                                                        if (_cnumericupdown.DecimalPlaces >= 1)
                                                                        {
                                                                            // Passing through Single keeps only about seven
                                                                            // significant digits. A value outside
                                                                            // Minimum..Maximum sets Minimum instead of throwing.
                                                                            Decimal _target = (Decimal)Convert.ToSingle(_calctr.ReturnObject());

                                                                            // Both bounds are inclusive. For example, with
                                                                            // Minimum 0 and Maximum 10, a result of 10.0 is
                                                                            // kept, while 10.5 sets the control to 0.
                                                                            if ((_target <= _cnumericupdown.Maximum) && (_target >= _cnumericupdown.Minimum))
                                                                            {
                                                                                _cnumericupdown.Value = _target;
                                                                            }
                                                                            else
                                                                            {
                                                                                // An out-of-range result does not raise any log
                                                                                // entry. The control simply shows Minimum.
                                                                                _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // With no decimal places, the result type decides
                                                                            // the narrowing: UInt64 to UInt32, Int64 to Int32,
                                                                            // UInt32 to UInt16; Int32 stays Int32. A value too
                                                                            // large for the narrower type throws
                                                                            // OverflowException before the range check, e.g. a
                                                                            // UInt32 of 70000 for UInt16. That exception is logged
                                                                            // and the control keeps its value. Any other type,
                                                                            // such as a double, leaves the control unchanged. A
                                                                            // value that fits but lies outside Minimum..Maximum
                                                                            // sets Minimum.
                                                                            object _Obj = _calctr.ReturnObject();
                                                                            // A UInt64 within the UInt32 range, such as 70000,
                                                                            // passes through unchanged. Only the range check
                                                                            // against the control decides what is shown.
                                                                            if (_Obj is UInt64)
                                                                            {
                                                                                // Convert.ToUInt32 throws OverflowException for
                                                                                // values above 4294967295. The exception is logged
                                                                                // and the control keeps its value.
                                                                                UInt32 _Array = Convert.ToUInt32(_Obj);
                                                                                // The comparison is done in Decimal, so it is exact
                                                                                // for every UInt32.
                                                                                if (((Decimal)_Array <= _cnumericupdown.Maximum) && ((Decimal)_Array >= _cnumericupdown.Minimum))
                                                                                    _cnumericupdown.Value = _Array;
                                                                                else
                                                                                    _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                            }
                                                                            else
                                                                            if (_Obj is Int64)
                                                                            {
                                                                                // An Int64 of -5 becomes the Int32 -5. With Minimum
                                                                                // 0, the control is set to 0.
                                                                                Int32 _Array = Convert.ToInt32(_Obj);
                                                                                if (((Decimal)_Array <= _cnumericupdown.Maximum) && ((Decimal)_Array >= _cnumericupdown.Minimum))
                                                                                    _cnumericupdown.Value = _Array;
                                                                                else
                                                                                    _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                            }
                                                                            else
                                                                            if (_Obj is UInt32)
                                                                            {
                                                                                UInt16 _Array = Convert.ToUInt16(_Obj);
                                                                                if (((Decimal)_Array <= _cnumericupdown.Maximum) && ((Decimal)_Array >= _cnumericupdown.Minimum))
                                                                                    _cnumericupdown.Value = _Array;
                                                                                else
                                                                                    _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                            }
                                                                            else
                                                                            if (_Obj is Int32)
                                                                            {
                                                                                // An Int32 needs no narrowing and goes straight to
                                                                                // the range check.
                                                                                Int32 _Array = Convert.ToInt32(_Obj);
                                                                                // Example: Minimum 1, Maximum 100 and a result of
                                                                                // 150 set the control to 1.
                                                                                if (((Decimal)_Array <= _cnumericupdown.Maximum) && ((Decimal)_Array >= _cnumericupdown.Minimum))
                                                                                    _cnumericupdown.Value = _Array;
                                                                                else
                                                                                    _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                        if ((_ccheckbox = control as cCheckBox) != null)
                                                                    {
                                                                        // A new evaluator is built for this update, the same
                                                                        // as in the other branches.
                                                                        Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                        _calctr.SetParametersfromData(_return.Result);
                                                                        _calctr.SetParametersfromControls(_Controls);

                                                                        // Convert.ToBoolean makes any nonzero number true. A
                                                                        // string result must read "True" or "False".
                                                                        _ccheckbox.Checked = Convert.ToBoolean(_calctr.ReturnObject());
                                                                    }
                                                                }
                                                                catch (Exception _cexception)
                                                                {
                                                                    // Logs a failure from the expression, the
                                                                    // conversions or the setters. The remaining refer
                                                                    // entries still run.
                                                                    DebugForm.WriteLineTime(_cexception.Message);
                                                                }
                                                            }));
                                                        }
                                                        catch (Exception _cexception)
                                                        {
                                                            // Logs a failure of Invoke itself for this
                                                            // expression entry.
                                                            DebugForm.WriteLineTime(_cexception.Message);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The direct path runs the same expression handling
                                                        // without marshalling.
                                                        try
                                                        {
                                                            cComboBox _ccombobox;
                                                            cLabel _clabel;
                                                            cTextBox _ctextbox;
                                                            cNumericUpDown _cnumericupdown;
                                                            cCheckBox _ccheckbox;

                                                            if ((_ccombobox = control as cComboBox) != null)
                                                            {
                                                                // The expression is built from the Refef text for
                                                                // each update, as in the Invoke path.
                                                                Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                _calctr.SetParametersfromData(_return.Result);
                                                                _calctr.SetParametersfromControls(_Controls);

                                                                // Same rounding as the Invoke path: 2.5 gives 2, 3.5
                                                                // gives 4.
                                                                Int32 _target = Convert.ToInt32(Convert.ToSingle(_calctr.ReturnObject()));

                                                                // A string result such as "3" also works, because
                                                                // Convert.ToSingle parses it with the current
                                                                // culture before rounding.
                                                                cComboBoxItem _sel = _ccombobox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == _target);

                                                                if (_sel != null)
                                                                {
                                                                    _ccombobox.SelectedItem = _sel;
                                                                }
                                                            }
                                                            else
                                                                if ((_clabel = control as cLabel) != null)
                                                            {
                                                                Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                _calctr.SetParametersfromData(_return.Result);
                                                                _calctr.SetParametersfromControls(_Controls);
                                                                // A null result throws here and is logged. The label
                                                                // keeps its old text.
                                                                _clabel.Text = _calctr.ReturnObject().ToString();
                                                            }
                                                            else
                                                                if ((_ctextbox = control as cTextBox) != null)
                                                            {
                                                                Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                _calctr.SetParametersfromData(_return.Result);
                                                                _calctr.SetParametersfromControls(_Controls);
                                                                // ReturnString supplies the text, as in the Invoke
                                                                // path.
                                                                _ctextbox.Text = _calctr.ReturnString();
                                                            }
                                                            else
                                                                if ((_cnumericupdown = control as cNumericUpDown) != null)
                                                            {
                                                                Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                _calctr.SetParametersfromData(_return.Result);
                                                                _calctr.SetParametersfromControls(_Controls);

                                                                // The same choice as the Invoke path: fractional
                                                                // values go through Single when DecimalPlaces is at
                                                                // least 1.
                                                                if (_cnumericupdown.DecimalPlaces >= 1)
                                                                {
                                                                    // Same Single conversion and fallback to Minimum as
                                                                    // the Invoke path.
                                                                    Decimal _target = (Decimal)Convert.ToSingle(_calctr.ReturnObject());

                                                                    // Both bounds are inclusive, so a result equal to
                                                                    // Maximum is kept.
                                                                    if ((_target <= _cnumericupdown.Maximum) && (_target >= _cnumericupdown.Minimum))
                                                                    {
                                                                        _cnumericupdown.Value = _target;
                                                                    }
                                                                    else
                                                                    {
                                                                        // An out-of-range result sets Minimum without any
                                                                        // log entry.
                                                                        _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Same narrowing as the Invoke path. Values too
                                                                    // large for the narrower type throw and are logged,
                                                                    // other types are ignored, and values out of range
                                                                    // set Minimum.
                                                                    object _Obj = _calctr.ReturnObject();
                                                                    if (_Obj is UInt64)
                                                                    {
                                                                        // UInt64 values above 4294967295 throw
                                                                        // OverflowException here.
                                                                        UInt32 _Array = Convert.ToUInt32(_Obj);
                                                                        if (((Decimal)_Array <= _cnumericupdown.Maximum) && ((Decimal)_Array >= _cnumericupdown.Minimum))
                                                                            _cnumericupdown.Value = _Array;
                                                                        else
                                                                            _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                    }
                                                                    else
                                                                    if (_Obj is Int64)
                                                                    {
                                                                        // Int64 values outside the Int32 range throw
                                                                        // OverflowException here.
                                                                        Int32 _Array = Convert.ToInt32(_Obj);
                                                                        if (((Decimal)_Array <= _cnumericupdown.Maximum) && ((Decimal)_Array >= _cnumericupdown.Minimum))
                                                                            _cnumericupdown.Value = _Array;
                                                                        else
                                                                            _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                    }
                                                                    else
                                                                    if (_Obj is UInt32)
                                                                    {
                                                                        // UInt32 values above 65535 throw OverflowException
                                                                        // here, for example 70000.
                                                                        UInt16 _Array = Convert.ToUInt16(_Obj);
                                                                        if (((Decimal)_Array <= _cnumericupdown.Maximum) && ((Decimal)_Array >= _cnumericupdown.Minimum))
                                                                            _cnumericupdown.Value = _Array;
                                                                        else
                                                                            _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                    }
                                                                    else
                                                                    if (_Obj is Int32)
                                                                    {
                                                                        // Int32 results go straight to the range check.
                                                                        Int32 _Array = Convert.ToInt32(_Obj);
                                                                        if (((Decimal)_Array <= _cnumericupdown.Maximum) && ((Decimal)_Array >= _cnumericupdown.Minimum))
                                                                            _cnumericupdown.Value = _Array;
                                                                        else
                                                                            _cnumericupdown.Value = _cnumericupdown.Minimum;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                                    if ((_ccheckbox = control as cCheckBox) != null)
                                                            {
                                                                Expression_Function _calctr = new Expression_Function(refer["Refef"].ToString());
                                                                _calctr.SetParametersfromData(_return.Result);
                                                                _calctr.SetParametersfromControls(_Controls);

                                                                // A null result gives false. A numeric result is
                                                                // true when it is nonzero.
                                                                _ccheckbox.Checked = Convert.ToBoolean(_calctr.ReturnObject());
                                                            }
                                                        }
                                                        catch (Exception _cexception)
                                                        {
                                                            // Logs any failure of the direct expression update.
                                                            DebugForm.WriteLineTime(_cexception.Message);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Runs only for a valid reply, after all refers have been applied.
                                if (_cmd_.Value.Controls != null)
                                {
                                    // This runs once for each valid Rec token. A reply carrying
                                    // two valid Rec tokens calls it twice.
                                    SetControls(_cmd_.Value.Controls);
                                }
                            }
                            else
                            {
                                // Only the raw Rec value is logged, not any detail from the
                                // validation result.
                                DebugForm.WriteLineTime("Invalid response format: " + token.Split(':')[1]);
                            }
                        }
                    }

                    // _ret starts empty, so a reply with no Ret token at all also counts as a
                    // failure. Is_Init_Failed is never cleared in this method, so a single failed
                    // entry raises the register dialog at the end.
                    if (_ret != "OK")
                    {
                        // The flag is set even when the Rec data was valid and the controls were
                        // updated. A Ret other than OK alone decides failure.
                        Is_Init_Failed = true;
                        // Translation happens after the token loop, so only the final Msg value,
                        // with its spaces restored, is translated and recorded.
                        _msg = LanguageManager.Translate(_msg, "English:en");
                        // The entry joins tab text, entry key, Rec data, Ret and the translated
                        // message with underscores.
                        DetailForm.Add(TabText + "_" + _cmd_.Key + "_" + _data + "_" + _ret + "_" + _msg);
                    }

                    // Marks the end of handling for this reply, matching the Start line above.
                    System.Console.WriteLine("End : " + DateTime.Now.ToString("HH:mm:ss.fff") + ": " + _response);

                    // Completion is tied to the reply for the last entry of initCommands, matched on
                    // both key and value, not to a count of replies. The flags and dialogs below
                    // follow from that reply alone.
                    if ((_cmd_.Key == initCommands.Last().Key) && (_cmd_.Value == initCommands.Last().Value))
                    {
                        // The reply for the last entry sets these flags even when entries failed
                        // or the connection was lost. The Version check below reads
                        // cConfig["Version"] whether or not a Refes Current entry ran during this
                        // run. If none did, it still holds its previous value.
                        Is_Loading_Finish = true;
                        // Both flags are set before either dialog is invoked, so they are already
                        // true while the dialogs are shown.
                        Is_Event_Enable = true;

                        // A failed connection skips both dialogs, even when entries failed.
                        if (Is_Connect)
                        {
                            // Version holds the value built from the Refes registers, and a value
                            // of 0 or below raises the version dialog.
                            if (Int32.Parse(cConfig["Version"].ToString()) <= 0)
                            {
                                // Invoke waits for each handler, so the register dialog comes
                                // after the version dialog, not alongside it.
                                Invoke(new Action(_Func_Dialog_Version_Invalid));
                            }

                            // The flag may come from an earlier entry's reply, so the dialog can
                            // appear even when the last entry succeeded.
                            if (Is_Init_Failed == true)
                            {
                                // Invoke waits until the dialog handler returns before
                                // HandleInitReply finishes.
                                Invoke(new Action(_Func_Dialog_Invalid_Register));
                            }
                        }
                    }
                }
    }
}
