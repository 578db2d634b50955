/*
 * Turns one space-separated command reply into updates on this IOForm panel. Each /Rec: payload is
 * checked against the "UDPSearch" definition of cmdname, and a valid one is then written out: the
 * paint timer colour changes, each output entry copies reply or input values into controls,
 * cConfig or the tab title, and SetControls runs. Output entries are dispatched by the kind named
 * in their first key and the target named in their second. They read the validated result, the
 * inputpara dictionary and the current values in _Controls, and cConfig carries values from one
 * entry to a later "this" entry. After all tokens, the messages whose condition fits the final
 * status are shown, painting starts, and one underscore-joined line goes to DetailForm. Control
 * writes go through Invoke when the calling thread does not own the control, and each such Invoke
 * waits for the UI thread to finish.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static WelvaTro.JSON_Interpreter;
using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
    public partial class IOForm : DockContent
    {
        /// <summary>
        /// Handles one reply to the command cmdname. It sets the status colour, applies the output
        /// mappings and SetControls when the reply is valid, shows the configured messages and logs
        /// the exchange. It can be called off the UI thread, which is why control writes check
        /// InvokeRequired.
        /// </summary>
        public void DisplayUDPSearchResponse(string _response, string cmdname, List<Dictionary<string, object>> output, List<JSON_Interpreter.Controls> ctrls, List<Dictionary<string, object>> msgs, string cmdtemplate, cResponsePaintTimer painttimer, Dictionary<string, string> inputpara, JSON_Interpreter.Command.ValidationResult _return)
        {
            // The reply is a space-separated list of tokens such as "/Ret:...", "/Msg:..." and
            // "/Rec:...". Tokens are handled in order, and each value is the text between the
            // first and second colon, so a value containing a space or a colon is cut short there.
            string[] tokens = _response.Split(' ');
            // Res holds the status text of the reply. It starts empty and stays empty when the
            // reply has no /Ret: or /Rec: token. The message stage below treats an empty status as
            // failed, and the log line then shows an empty status field.
            string Res = "";
            // Msg ends up holding the last /Msg: value, or the command description if a /Rec:
            // token came later. It is translated and logged once, at the end of the method.
            string Msg = "";
            // cmdres keeps the payload of the last /Rec: token, whether or not it passed
            // validation, and goes into the log line.
            string cmdres = "";

            // Split(' ') keeps empty strings for leading or repeated spaces. They contain no
            // marker and fall through every branch. Each /Rec: token runs the whole validation and
            // mapping pass, so a reply with two /Rec: tokens updates the controls twice.
            foreach (string token in tokens)
            {
                // Markers are found with Contains, not StartsWith, so text before the marker in
                // the same token is allowed. Because /Ret: is tested first, a token holding both
                // /Ret: and /Rec: counts only as a status. The matched marker includes a colon, so
                // index 1 of the split always exists, though it may be empty.
                if (token.Contains("/Ret:"))
                {
                    // Res keeps the last status written. A later /Ret: token can replace the
                    // "ERROR" set by an invalid /Rec: token, and the reverse also holds, so token
                    // order decides which message conditions fire below.
                    Res = token.Split(':')[1];
                    // Any status other than exactly "OK" counts as failure, including the empty
                    // value from a bare "/Ret:". The comparison is case-sensitive, so "ok" also
                    // fails.
                    if (Res != "OK")
                    {
                        // A failed /Ret: sets the status to Red. Nothing later in this method
                        // replaces Red: effects 1 and 2 skip it, and effect 0 only changes
                        // DarkGray.
                        if (painttimer != null)
                        { painttimer.Color = Color.Red; }
                    }
                }
                else if (token.Contains("/Msg:"))
                {
                    // Each /Msg: token replaces the previous value, so only the last one can reach
                    // the log line.
                    Msg = token.Split(':')[1];
                    // Every /Msg: value goes to the debug log untranslated as soon as it is read,
                    // so values that are overwritten later are still recorded there.
                    DebugForm.WriteLineTime(Msg);
                }
                else if (token.Contains("/Rec:"))
                {
                    // cmdres is set before the payload is validated, so an invalid payload still
                    // appears in the log line at the end.
                    cmdres = token.Split(':')[1];
                    // The /Rec: payload is checked against the "UDPSearch" definition of cmdname.
                    _return = Module_json.Info.Command.CheckResponse("UDPSearch", cmdname, token.Split(':')[1]);
                    // Msg is replaced by the command description, so after a /Rec: token the
                    // logged message is the description, not any earlier /Msg: text.
                    Msg = Module_json.Info.Command.GetDescription("UDPSearch", cmdname);

                    // _return here always holds the check result for this token's payload, because
                    // the assignment above replaces whatever was passed in through the parameter.
                    if (_return.IsValid == true)
                    {
                        // The effect code is looked up by cmdname alone, so every valid /Rec:
                        // token in one reply gets the same code.
                        int effect = Module_json.Info.Command.GetCommandEffect("UDPSearch", cmdname);
                        // The effect code of the command picks the status colour. Effect 0 turns
                        // DarkGray into LightGreen and otherwise keeps any colour already set,
                        // including one set by an earlier reply. Effects 1 and 2 replace any
                        // colour except Red. Any other code leaves the colour as it is.
                        if (effect == 0)
                        {
                            // Without a paint timer every colour branch does nothing, but the
                            // output mappings and SetControls below still run.
                            if (painttimer != null)
                            {
                                // Color equality in System.Drawing also compares how a colour was
                                // made. Only a colour stored as the named DarkGray matches here,
                                // not one built from the same ARGB values.
                                if (painttimer.Color == Color.DarkGray)
                                {
                                    // LightGreen is only reached from DarkGray. A reply that
                                    // arrives while the timer shows Orange, Purple or Red keeps
                                    // that colour under effect 0.
                                    painttimer.Color = Color.LightGreen;
                                }
                            }
                        }
                        else if (effect == 1)
                        {
                            // Across replies, Orange and Purple can replace each other, and either
                            // one replaces DarkGray or LightGreen. Red set by an earlier /Ret:
                            // token or an earlier reply blocks both.
                            if (painttimer != null)
                            {
                                if (painttimer.Color != Color.Red)
                                {
                                    painttimer.Color = Color.Orange;
                                }
                            }
                        }
                        else if (effect == 2)
                        {
                            if (painttimer != null)
                            {
                                if (painttimer.Color != Color.Red)
                                {
                                    painttimer.Color = Color.Purple;
                                }
                            }
                        }
 
                        // Without output entries no value is written anywhere, but SetControls
                        // below still runs for a valid reply.
                        if (output != null)
                        {
                            // Entries are applied in list order. A later entry sees the cConfig
                            // values that earlier entries wrote for this reply, and the formulas
                            // of Refef entries see control values that earlier entries have
                            // already changed.
                            foreach (Dictionary<string, Object> refer in output)
                            {
                                // Each output entry is read by key position. The first key names
                                // the source kind (Refe, Refes, Refef, Refec or Para) and the
                                // second names the target (Current, Control or this). ElementAt
                                // follows the dictionary's enumeration order, so the keys must
                                // have been added in that order.
                                if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refe")
                                {
                                    // A numeric box builds its number from this reply's values
                                    // alone.
                                    decimal accumulated = 0;
                                    // The loop walks every key of the validated result, so one
                                    // Refe entry can be applied several times in a single reply:
                                    // once for each key its text names, in the order the result
                                    // yields them.
                                    foreach (var param in _return.Result)
                                    {
                                        // Keys match as whole words of the Refe text, which lets
                                        // "Key:bit[n]" match the key "Key". A key that is only part
                                        // of a longer name, such as "Reg1" inside "Reg10", does not
                                        // match.
                                        if (System.Text.RegularExpressions.Regex.IsMatch(refer["Refe"].ToString(), @"\b" + System.Text.RegularExpressions.Regex.Escape(param.Key) + @"\b"))
                                        {
                                            // The second key picks the target. An entry whose
                                            // second key is neither Current nor Control can match
                                            // keys but writes nothing. Because the key name is
                                            // checked by position first, the indexer lookup by
                                            // that name below always finds it.
                                            if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                            {
                                                // The reply value is stored as a string in cConfig
                                                // under the Current name. It is then available to a
                                                // later "this" entry when the tab text is built.
                                                cConfig[refer["Current"].ToString()] = (Object)param.Value.ToString();
                                            }
                                            else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Control")
                                            {
                                                Control control;
                                                // A control name that is not in _Controls is
                                                // skipped, and nothing is logged.
                                                if (_Controls.TryGetValue(refer["Control"].ToString(), out control))
                                                {
                                                    // Controls must be written on the thread that owns
                                                    // their handle. From any other thread, the update is
                                                    // marshalled with Invoke, which blocks until the UI
                                                    // thread has run it. The delegate catches its own
                                                    // exceptions, so the outer catch only gets failures
                                                    // of Invoke itself.
                                                    if (control.InvokeRequired == true && control.IsDisposed != true)
                                                        {
                                                            try
                                                            {
                                                                // Invoke waits for the delegate to finish. The
                                                                // running total that the delegate writes to
                                                                // accumulated on the UI thread is therefore in place
                                                                // before the loop moves to the next result key.
                                                                control.Invoke((Action)(() =>
                                                                {
                                                                    // The type tests run in order and the first match
                                                                    // handles the value. A control of none of these
                                                                    // types is left unchanged.
                                                                    try
                                                                    {
                                                                        // Each control type reads the value its own way. A
                                                                        // combo box selects the item whose Code equals the
                                                                        // value read as decimal, and no match keeps the
                                                                        // current selection. A text box reads the value as
                                                                        // hexadecimal and shows it in decimal ("1A" shows as
                                                                        // "26"). A numeric box shifts its value and adds the
                                                                        // new one. Check and picture boxes take a single
                                                                        // bit.
                                                                        if (control as cComboBox != null)
                                                                        {
                                                                            // Convert.ToInt32 with base 10 accepts a leading
                                                                            // minus sign. Text that is not a decimal number
                                                                            // throws, and the catch logs it. Example: the value
                                                                            // "3" selects the item whose Code is 3.
                                                                            int targetCode = Convert.ToInt32(param.Value.ToString(), 10);
                                                                            // Only items that are cComboBoxItem are searched,
                                                                            // and other item objects are ignored. If several
                                                                            // items share a Code, the first in the list wins.
                                                                            cComboBoxItem item = (control as cComboBox).Items.OfType<cComboBoxItem>()
                                                                                .FirstOrDefault(citem => citem.Code == targetCode);
                                                                            if (item != null)
                                                                            {
                                                                                (control as cComboBox).SelectedItem = item;
                                                                            }
                                                                        }
                                                                        else if (control as cTextBox != null)
                                                                        {
                                                                            (control as cTextBox).Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                        }
                                                                        else if (control as cNumericUpDown != null)
                                                                        {
                                                                            // accumulated is declared inside this output entry's
                                                                            // branch, so each Refe entry starts its own total at
                                                                            // 0 and two Refe entries never share one.
                                                                            decimal temp = accumulated;
                                                                            // The value built so far is multiplied by 256
                                                                            // before the new value is added, so several result
                                                                            // keys matched by one Refe build up a single number
                                                                            // in the order _return.Result yields them. Example:
                                                                            // values "18" then "52" give 18*256+52 = 4660. The
                                                                            // start is 0 for each reply, and the value is read
                                                                            // as a decimal Int16. A total
                                                                            // outside Minimum..Maximum makes the Value setter
                                                                            // throw ArgumentOutOfRangeException; the catch below
                                                                            // logs it and the box keeps its old value.
                                                                            temp *= 256;
                                                                            // Convert.ToInt16 with base 10 takes text in
                                                                            // -32768..32767, and a negative value lowers the
                                                                            // total. Example: after "1", the value "-1" gives
                                                                            // 1*256-1 = 255.
                                                                            temp += Convert.ToInt16(param.Value.ToString(), 10);
                                                                            // accumulated is updated before Value is set. A
                                                                            // total that the box rejects therefore still carries
                                                                            // into the next matched key of this entry.
                                                                            accumulated = temp;
                                                                            (control as cNumericUpDown).Value = temp;
                                                                        }
                                                                        else if (control as cCheckBox != null)
                                                                        { 
                                                                            // A Refe text without a colon names no bit, and the
                                                                            // check box keeps its state.
                                                                            if (refer["Refe"].ToString().Contains(":"))
                                                                            {
                                                                                // Split(':')[1] is the text between the first and
                                                                                // second colon, so "Key:bit[3]:x" still reads
                                                                                // "bit[3]".
                                                                                string bitField = refer["Refe"].ToString().Split(':')[1];
                                                                                // Only a bit field that contains "bit" is read. Any
                                                                                // other text after the colon leaves the box as it
                                                                                // is.
                                                                                if (bitField.Contains("bit"))
                                                                                {
                                                                                    // The Refe text after the colon is expected in the
                                                                                    // form "bit[n]". Splitting on the brackets with
                                                                                    // empty parts removed gives {"bit", "n"}, so index 1
                                                                                    // is the bit number. Example: "bit[3]" with value
                                                                                    // "10" (binary 1010) shifted right by 3 leaves 1, so
                                                                                    // the box is ticked. A name with "bit" but no
                                                                                    // bracketed number has no index 1 and throws; the
                                                                                    // catch logs it.
                                                                                    string[] bitParts = bitField.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                    // Convert.ToInt16 without a base reads plain decimal
                                                                                    // digits, so "bit[0x3]" throws and the catch logs
                                                                                    // it.
                                                                                    Int16 bitIndex = Convert.ToInt16(bitParts[1]);
                                                                                    // The value is read as decimal into Int16. Text
                                                                                    // outside -32768..32767 or not a number throws, and
                                                                                    // the catch logs it, leaving the tick state
                                                                                    // unchanged.
                                                                                    Int16 temp = Convert.ToInt16(param.Value.ToString());
                                                                                    // temp is promoted to int for the shift and narrowed
                                                                                    // back by the compound assignment. A negative value
                                                                                    // shifts in ones from the sign. The shift count
                                                                                    // keeps only its low five bits, so bit[32] reads the
                                                                                    // same bit as bit[0], and bits 16 to 31 of a
                                                                                    // positive value read 0.
                                                                                    temp >>= bitIndex;
                                                                                    // Example: the value "5" (binary 101) gives 1 for
                                                                                    // bit[0] and bit[2], and 0 for bit[1].
                                                                                    if ((temp & 1) > 0)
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
                                                                            // The picture box reads its bit exactly as the check
                                                                            // box does, and sets Status instead of Checked.
                                                                            if (refer["Refe"].ToString().Contains(":"))
                                                                            {
                                                                                string bitField = refer["Refe"].ToString().Split(':')[1];
                                                                                if (bitField.Contains("bit"))
                                                                                {
                                                                                    string[] bitParts = bitField.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                    Int16 bitIndex = Convert.ToInt16(bitParts[1]);
                                                                                    // A value that is not a decimal Int16 throws here.
                                                                                    // The catch below logs it, and Status stays
                                                                                    // unchanged.
                                                                                    Int16 temp = Convert.ToInt16(param.Value.ToString());
                                                                                    temp >>= bitIndex;
                                                                                    if ((temp & 1) > 0)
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
                                                                    catch (Exception te)
                                                                    {
                                                                        // A conversion or range error inside the delegate is
                                                                        // logged on the UI thread. It stops only this
                                                                        // control's update, and the loop carries on with the
                                                                        // next result key.
                                                                        DebugForm.WriteLineTime(te.Message);
                                                                    }
                                                                }));
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Only the exception message is logged. The loop
                                                                // then continues with the next result key as if this
                                                                // update had been skipped.
                                                                DebugForm.WriteLineTime(ex.Message);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // These are the same per-type conversions as the
                                                            // marshalled branch above, run directly on the
                                                            // calling thread.
                                                            try
                                                            {
                                                                // This branch runs when the calling thread owns the
                                                                // control. It also runs for any control that
                                                                // IsDisposed reports as disposed, because the test
                                                                // above sends such a control here.
                                                                if (control as cComboBox != null)
                                                                {
                                                                    int targetCode = Convert.ToInt32(param.Value.ToString(), 10);
                                                                    cComboBoxItem item = (control as cComboBox).Items.OfType<cComboBoxItem>()
                                                                        .FirstOrDefault(citem => citem.Code == targetCode);
                                                                    if (item != null)
                                                                    {
                                                                        (control as cComboBox).SelectedItem = item;
                                                                    }
                                                                }
                                                                else if (control as cTextBox != null)
                                                                {
                                                                    (control as cTextBox).Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                }
                                                                else if (control as cNumericUpDown != null)
                                                                {
                                                                    // As in the marshalled branch, the total gains one
                                                                    // byte place per matched key. Example: three keys
                                                                    // with "1", "0" and "2" give ((1*256)+0)*256+2 =
                                                                    // 65538.
                                                                    decimal temp = accumulated;
                                                                    temp *= 256;
                                                                    temp += Convert.ToInt16(param.Value.ToString(), 10);
                                                                    accumulated = temp;
                                                                    (control as cNumericUpDown).Value = temp;
                                                                }
                                                                else if (control as cCheckBox != null)
                                                                {
                                                                    // As above, a check box needs the "Key:bit[n]" form
                                                                    // in its Refe text, or it keeps its state.
                                                                    if (refer["Refe"].ToString().Contains(":"))
                                                                    {
                                                                        string bitField = refer["Refe"].ToString().Split(':')[1];
                                                                        if (bitField.Contains("bit"))
                                                                        {
                                                                            // RemoveEmptyEntries drops the empty piece after
                                                                            // ']', so "bit[12]" gives {"bit", "12"} and bit 12
                                                                            // is read.
                                                                            string[] bitParts = bitField.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                            Int16 bitIndex = Convert.ToInt16(bitParts[1]);
                                                                            // The value read here belongs to the current result
                                                                            // key. A Refe text that names several keys therefore
                                                                            // sets the box from each key in turn, and the last
                                                                            // matching key decides.
                                                                            Int16 temp = Convert.ToInt16(param.Value.ToString());
                                                                            temp >>= bitIndex;
                                                                            if ((temp & 1) > 0)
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
                                                                        string bitField = refer["Refe"].ToString().Split(':')[1];
                                                                        if (bitField.Contains("bit"))
                                                                        {
                                                                            string[] bitParts = bitField.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                            Int16 bitIndex = Convert.ToInt16(bitParts[1]);
                                                                            // This computes the same bit in one expression and
                                                                            // sets Status from it. Example: value "6" with
                                                                            // bit[1] gives (6 >> 1) & 1 = 1, so Status is true.
                                                                            Int16 temp = Convert.ToInt16(param.Value.ToString());
                                                                            (control as cPictureBox).Status = ((temp >> bitIndex) & 1) > 0;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                // The error is logged, and the loop moves on to the
                                                                // next result key.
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
                                        Control control;
                                        // A Refes entry needs a Control target whose name is in
                                        // _Controls. Any other entry of this kind writes nothing.
                                        if (_Controls.TryGetValue(refer["Control"].ToString(), out control))
                                        {
                                            // value starts empty for each entry, so nothing is
                                            // carried over from another entry or an earlier reply.
                                            string value = "";
                                            // Refes lists result keys joined by '+'. Their values
                                            // are joined as text in that order, and keys missing
                                            // from the result are skipped. Example: "Hi+Lo" with
                                            // Hi="12" and Lo="34" gives "1234". If no key is
                                            // present, the control is set to an empty string.
                                            string[] refes = refer["Refes"].ToString().Split('+');
                                            // Names are used as written, surrounding spaces
                                            // included, so "Hi + Lo" looks up "Hi " and " Lo".
                                            foreach (string refer_str in refes)
                                            {
                                                // Unlike Refe, these lookups are exact key matches,
                                                // not whole-word searches in the text.
                                                if (_return.Result.TryGetValue(refer_str, out Object _obj))
                                                {
                                                    // Each value is appended through ToString with no
                                                    // separator between values.
                                                    value += _obj.ToString();
                                                }
                                            }
                                            // A reply handled off the UI thread writes the control through Invoke.
                                            if (control.InvokeRequired)
                                            {
                                                // The Text property of the base Control is set, so
                                                // any control type can be a target, including those
                                                // the Refe branch passes over. Invoke waits until
                                                // the text is written.
                                                control.Invoke((Action)(() => control.Text = value));
                                            }
                                            else
                                            {
                                                // This is the same write, done directly when the
                                                // calling thread owns the control.
                                                control.Text = value;
                                            }
                                        }
                                    }
                                }
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refef")
                                {
                                    if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                    {
                                    }
                                    else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Control")
                                    {
                                        Control control;
                                        // A Refef entry acts only on a Control target found in
                                        // _Controls. Other targets write nothing.
                                        if (_Controls.TryGetValue(refer["Control"].ToString(), out control))
                                        {
                                            // Marshalling follows the same test as the Refe
                                            // branch: Invoke is used only when the calling thread
                                            // does not own the control and the control is not
                                            // disposed.
                                            if (control.InvokeRequired == true && control.IsDisposed != true)
                                                {
                                                    try
                                                    {
                                                        // The whole formula is evaluated inside the
                                                        // delegate, so SetParametersfromControls reads the
                                                        // control values on the UI thread.
                                                        control.Invoke((Action)(() =>
                                                        {
                                                            try
                                                            {
                                                                if (control as cComboBox != null)
                                                                {
                                                                }
                                                                else if (control as cTextBox != null)
                                                                {
                                                                    // The Refef text is a formula. Its parameters come
                                                                    // from the reply values and from the current values
                                                                    // of this panel's controls, so it can combine a
                                                                    // reply value with a setting shown on screen. The
                                                                    // text box is only written when the formula is
                                                                    // valid.
                                                                    Expression_Function expression = new Expression_Function(refer["Refef"].ToString());
                                                                    // For every target type in this branch, reply values
                                                                    // are supplied before control values.
                                                                    expression.SetParametersfromData(_return.Result);
                                                                    expression.SetParametersfromControls(_Controls);
                                                                    // When Is_Valid is false, the text box keeps its
                                                                    // text.
                                                                    if (expression.Is_Valid() == true)
                                                                    {
                                                                        (control as cTextBox).Text = expression.ReturnFloat();
                                                                    }
                                                                }
                                                                else if (control as cNumericUpDown != null)
                                                                {
                                                                    // A new Expression_Function is built from the Refef
                                                                    // text each time this entry is applied.
                                                                    Expression_Function expression = new Expression_Function(refer["Refef"].ToString());
                                                                    expression.SetParametersfromData(_return.Result);
                                                                    expression.SetParametersfromControls(_Controls);

                                                                    // DecimalPlaces picks how the result is read. One or
                                                                    // more means the result is taken as a fractional
                                                                    // number. Zero means it must come back as one of the
                                                                    // integer types tested below.
                                                                    if ((control as cNumericUpDown).DecimalPlaces >= 1)
                                                                    {
                                                                        // A box with decimal places takes the result through
                                                                        // float, so only about seven significant digits
                                                                        // survive the conversion to decimal. A result
                                                                        // outside Minimum..Maximum writes Minimum instead of
                                                                        // throwing.
                                                                        decimal? ld = (decimal)Convert.ToSingle(expression.ReturnObject());
                                                                        // Both bounds are inclusive. A NaN or infinite float
                                                                        // makes the cast above throw OverflowException, so
                                                                        // that case reaches the catch, not this test.
                                                                        // Example: with Minimum 0 and Maximum 10, a result
                                                                        // of 2.5 is written, while 12.5 writes 0.
                                                                        if (ld <= (control as cNumericUpDown).Maximum && ld >= (control as cNumericUpDown).Minimum)
                                                                        {
                                                                            (control as cNumericUpDown).Value = ld.GetValueOrDefault();
                                                                        }
                                                                        else
                                                                        {
                                                                            (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // The is tests match the exact boxed type, so a
                                                                        // Double or Int16 result matches none of them.
                                                                        Object obj = expression.ReturnObject();
                                                                        // Integer results are narrowed by their type: UInt64
                                                                        // to uint, Int64 to int, UInt32 to ushort; Int32
                                                                        // stays int. A value too big for the narrower type
                                                                        // throws OverflowException, which the catch logs. A
                                                                        // result of any other type leaves the box unchanged.
                                                                        // Out-of-range values write Minimum instead of
                                                                        // throwing.
                                                                        if (obj is UInt64)
                                                                        {
                                                                            // Example: a UInt64 result of 70000 becomes the uint
                                                                            // 70000. A result of 5000000000 does not fit in uint
                                                                            // and throws.
                                                                            uint ld = Convert.ToUInt32(obj);
                                                                            // Both sides are converted to decimal, so every uint
                                                                            // value, including those above int.MaxValue,
                                                                            // compares correctly with the bounds.
                                                                            if ((decimal)ld <= (decimal)((control as cNumericUpDown).Maximum) && (decimal)ld >= (decimal)((control as cNumericUpDown).Minimum))
                                                                            {
                                                                                (control as cNumericUpDown).Value = ld;
                                                                            }
                                                                            else
                                                                            {
                                                                                (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                            }
                                                                        }
                                                                        else if (obj is Int64)
                                                                        {
                                                                            // Example: an Int64 result of -5 fits in int. With
                                                                            // Minimum 0 the test below fails, and Minimum is
                                                                            // written.
                                                                            int ld = Convert.ToInt32(obj);
                                                                            if ((decimal)ld <= (control as cNumericUpDown).Maximum && (decimal)ld >= (control as cNumericUpDown).Minimum)
                                                                            {
                                                                                (control as cNumericUpDown).Value = ld;
                                                                            }
                                                                            else
                                                                            {
                                                                                (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                            }
                                                                        }
                                                                        else if (obj is UInt32)
                                                                        {
                                                                            // Example: a UInt32 result of 65535 passes the
                                                                            // narrowing to ushort, and 65536 throws
                                                                            // OverflowException.
                                                                            ushort ld = Convert.ToUInt16(obj);
                                                                            if ((decimal)ld <= (control as cNumericUpDown).Maximum && (decimal)ld >= (control as cNumericUpDown).Minimum)
                                                                            {
                                                                                (control as cNumericUpDown).Value = ld;
                                                                            }
                                                                            else
                                                                            {
                                                                                (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                            }
                                                                        }
                                                                        else if (obj is Int32)
                                                                        {
                                                                            // An Int32 result is used as it is, with only the
                                                                            // bounds test.
                                                                            int ld = Convert.ToInt32(obj);
                                                                            if ((decimal)ld <= (control as cNumericUpDown).Maximum && (decimal)ld >= (control as cNumericUpDown).Minimum)
                                                                            {
                                                                                (control as cNumericUpDown).Value = ld;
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
                                                                    // The formula's result is taken as a boolean and
                                                                    // sets the tick state.
                                                                    Expression_Function expression = new Expression_Function(refer["Refef"].ToString());
                                                                    // Convert.ToBoolean accepts a bool, a number
                                                                    // (non-zero is true) or the text "True" or "False".
                                                                    // Other values throw, and the catch below logs them.
                                                                    expression.SetParametersfromData(_return.Result);
                                                                    expression.SetParametersfromControls(_Controls);
                                                                    (control as cCheckBox).Checked = Convert.ToBoolean(expression.ReturnBool());
                                                                }
                                                                else if (control as cPictureBox != null)
                                                                {
                                                                    // The picture box goes through the same formula
                                                                    // steps as the check box and sets Status from the
                                                                    // result.
                                                                    Expression_Function expression = new Expression_Function(refer["Refef"].ToString());
                                                                    expression.SetParametersfromData(_return.Result);
                                                                    expression.SetParametersfromControls(_Controls);
                                                                    (control as cPictureBox).Status = Convert.ToBoolean(expression.ReturnBool());
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // A failure in one Refef entry is logged, and the
                                                                // remaining output entries still run.
                                                                DebugForm.WriteLineTime(ex.Message);
                                                            }
                                                        }));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failure of Invoke itself is logged here, and the
                                                        // remaining output entries still run.
                                                        DebugForm.WriteLineTime(ex.Message);
                                                    }
                                                }
                                                else
                                                {
                                                    // This runs the Refef mappings directly when no
                                                    // marshalling is needed.
                                                    try
                                                    {
                                                        // The same handling runs here, on the calling
                                                        // thread, when the control is owned by that thread
                                                        // or is disposed.
                                                        if (control as cComboBox != null)
                                                        {
                                                        }
                                                        else if (control as cTextBox != null)
                                                        {
                                                            // As in the marshalled branch, the parameters come
                                                            // first from the reply and then from the controls,
                                                            // here read on the calling thread.
                                                            Expression_Function expression = new Expression_Function(refer["Refef"].ToString());
                                                            expression.SetParametersfromData(_return.Result);
                                                            expression.SetParametersfromControls(_Controls);
                                                            if (expression.Is_Valid() == true)
                                                            {
                                                                (control as cTextBox).Text = expression.ReturnFloat();
                                                            }
                                                        }
                                                        else if (control as cNumericUpDown != null)
                                                        {
                                                            Expression_Function expression = new Expression_Function(refer["Refef"].ToString());
                                                            expression.SetParametersfromData(_return.Result);
                                                            expression.SetParametersfromControls(_Controls);

                                                            // A box with zero decimal places never takes the
                                                            // float path, even when the formula yields a
                                                            // fractional number. Such a result matches none of
                                                            // the integer types below, and the box keeps its
                                                            // value.
                                                            if ((control as cNumericUpDown).DecimalPlaces >= 1)
                                                            {
                                                                // Convert.ToSingle accepts any IConvertible result,
                                                                // including numeric text, so this path is not
                                                                // limited to float results.
                                                                decimal? ld = (decimal)Convert.ToSingle(expression.ReturnObject());
                                                                // Example: with Minimum -10 and Maximum 10, a result
                                                                // of -12 writes -10.
                                                                if (ld <= (control as cNumericUpDown).Maximum && ld >= (control as cNumericUpDown).Minimum)
                                                                {
                                                                    (control as cNumericUpDown).Value = ld.GetValueOrDefault();
                                                                }
                                                                else
                                                                {
                                                                    (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Object obj = expression.ReturnObject();
                                                                // The integer types are tested from widest to
                                                                // narrowest, and a result matching none of them is
                                                                // ignored.
                                                                if (obj is UInt64)
                                                                {
                                                                    uint ld = Convert.ToUInt32(obj);
                                                                    if ((decimal)ld <= (decimal)((control as cNumericUpDown).Maximum) && (decimal)ld >= (decimal)((control as cNumericUpDown).Minimum))
                                                                    {
                                                                        (control as cNumericUpDown).Value = ld;
                                                                    }
                                                                    else
                                                                    {
                                                                        (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                    }
                                                                }
                                                                else if (obj is Int64)
                                                                {
                                                                    int ld = Convert.ToInt32(obj);
                                                                    if ((decimal)ld <= (control as cNumericUpDown).Maximum && (decimal)ld >= (control as cNumericUpDown).Minimum)
                                                                    {
                                                                        (control as cNumericUpDown).Value = ld;
                                                                    }
                                                                    else
                                                                    {
                                                                        (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                    }
                                                                }
                                                                else if (obj is UInt32)
                                                                {
                                                                    ushort ld = Convert.ToUInt16(obj);
                                                                    if ((decimal)ld <= (control as cNumericUpDown).Maximum && (decimal)ld >= (control as cNumericUpDown).Minimum)
                                                                    {
                                                                        (control as cNumericUpDown).Value = ld;
                                                                    }
                                                                    else
                                                                    {
                                                                        (control as cNumericUpDown).Value = (control as cNumericUpDown).Minimum;
                                                                    }
                                                                }
                                                                else if (obj is Int32)
                                                                {
                                                                    int ld = Convert.ToInt32(obj);
                                                                    if ((decimal)ld <= (control as cNumericUpDown).Maximum && (decimal)ld >= (control as cNumericUpDown).Minimum)
                                                                    {
                                                                        (control as cNumericUpDown).Value = ld;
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
                                                            // The check box sets its tick from the formula, as
                                                            // in the marshalled branch.
                                                            Expression_Function expression = new Expression_Function(refer["Refef"].ToString());
                                                            expression.SetParametersfromData(_return.Result);
                                                            expression.SetParametersfromControls(_Controls);
                                                            (control as cCheckBox).Checked = Convert.ToBoolean(expression.ReturnBool());
                                                        }
                                                        else if (control as cPictureBox != null)
                                                        {
                                                            Expression_Function expression = new Expression_Function(refer["Refef"].ToString());
                                                            expression.SetParametersfromData(_return.Result);
                                                            expression.SetParametersfromControls(_Controls);
                                                            (control as cPictureBox).Status = Convert.ToBoolean(expression.ReturnBool());
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // The error is logged as in the marshalled branch,
                                                        // and the next output entry still runs.
                                                        DebugForm.WriteLineTime(ex.Message);
                                                    }
                                                }
                                        }
                                    }
                                }
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Refec")
                                {
                                }
                                else if (refer.Count > 0 && refer.Keys.ElementAt(0) == "Para")
                                {
                                    // Para entries copy an input parameter of the command, not a
                                    // reply value.
                                    if (refer.Count > 1 && refer.Keys.ElementAt(1) == "Current")
                                    {
                                        // inputpara must not be null and must contain the Para
                                        // name. Otherwise the lookup throws, and nothing in this
                                        // method catches it. The value is stored as a string, so
                                        // cConfig holds strings for both Para and Refe entries.
                                        cConfig[refer["Current"].ToString()] = (Object)inputpara[refer["Para"].ToString()];
                                    }
                                    else if (refer.Count > 1 && refer.Keys.ElementAt(1) == "this")
                                    {
                                        // The tab text is rebuilt from TabTextFormat by plain text
                                        // replacement of each cConfig key with its value, in
                                        // cConfig's enumeration order. Only the output entries
                                        // before this one have written cConfig for this reply, so
                                        // a "this" entry must come after the entries that set the
                                        // values it shows. When one key is contained in another,
                                        // the one replaced first decides the result.
                                        string ntxt = "";
                                        // ntxt starts from TabTextFormat on each run, so
                                        // replacements never build up on an earlier title.
                                        ntxt = TabTextFormat;
                                        // Every cConfig entry is tried, including ones written
                                        // before this reply, so values from earlier replies still
                                        // fill their places in the title.
                                        foreach (KeyValuePair<string, object> setconf in cConfig)
                                        {
                                            // Example: TabTextFormat "Name::Slot" with cConfig
                                            // {Name: "IO1", Slot: "2"} gives "IO1::2".
                                            if (ntxt.Contains(setconf.Key))
                                            {
                                                // Replace changes every occurrence and is
                                                // case-sensitive. A value that contains a later key
                                                // is itself replaced when that key comes up.
                                                ntxt = ntxt.Replace(setconf.Key, setconf.Value.ToString());
                                            }
                                        }

                                        // The form's own InvokeRequired is tested because TabText,
                                        // the tree node and the menu item are updated together in
                                        // one step.
                                        if (InvokeRequired == true)
                                        {
                                            Invoke((Action)(() =>
                                            {
                                                // The tree node shows only the part before the first
                                                // "::", while the tab and its menu item keep the
                                                // full text. Example: "IO1::Slot2" gives the node
                                                // text "IO1". Tag must be a cTreeNode whose own Tag
                                                // is a ToolStripMenuItem, otherwise these lines
                                                // throw NullReferenceException.
                                                TabText = ntxt;
                                                (Tag as cTreeNode).Text = ntxt.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                                                ((Tag as cTreeNode).Tag as ToolStripMenuItem).Text = ntxt;
                                            }));
                                        }
                                        else
                                        {
                                            // These are the same three updates, run directly when
                                            // the calling thread owns the form.
                                            TabText = ntxt;
                                            (Tag as cTreeNode).Text = ntxt.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                                            ((Tag as cTreeNode).Tag as ToolStripMenuItem).Text = ntxt;
                                        }
                                    }
                                }
                            }
                        }
                        // SetControls runs only for a valid reply, and only after every output
                        // entry has been applied.
                        if (ctrls != null)
                        {
                            // Every valid /Rec: token calls SetControls once, with null as its
                            // second argument.
                            SetControls(ctrls, null);
                        }
                    }
                    else
                    {
                        // An invalid reply sets Res to "ERROR". Unless a later /Ret: token changes
                        // Res, this makes the "Command failed" messages fire and the "Command
                        // success" messages stay quiet.
                        Res = "ERROR";
                        // Red replaces even a LightGreen set by effect 0 earlier in this reply,
                        // and no colour branch replaces it later.
                        if (painttimer != null)
                        { painttimer.Color = Color.Red; }
                        // The log shows only the text between the first and second colon of the
                        // token.
                        DebugForm.WriteLineTime("Invalid response format: " + token.Split(':')[1]);
                    }
                }
            }

            // Messages are chosen from Res as it stands after all tokens. A reply with neither
            // /Ret: nor /Rec: leaves Res empty, which counts as failed.
            if (msgs != null)
            {
                // Each entry is tested on its own, so one reply can show several messages, in list
                // order.
                foreach (Dictionary<string, Object> msg in msgs)
                {
                    // The first key must be Condition and the second String. Entries in any other
                    // order, or with an unrecognised Condition, show nothing.
                    if (msg.Count > 0 && msg.Keys.ElementAt(0) == "Condition")
                    {
                        // Conditions are compared case-sensitively against these exact phrases.
                        if (msg["Condition"].ToString() == "Command failed")
                        {
                            if (Res != "OK")
                            {
                                if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                {
                                    // The message window is created on the form's thread and
                                    // placed just below the bottom-left corner of the parent form.
                                    Invoke((Action)(() =>
                                    {
                                        // The shown text is cmdname, a colon, then the translated
                                        // message. Invoke is used even on the UI thread, where it
                                        // runs the delegate at once, and it waits until
                                        // MessageForm.Write returns.
                                        MessageForm.Write(cmdname + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en"), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                    }));
                                }
                            }
                        }
                        else if (msg["Condition"].ToString() == "Command success")
                        {
                            // Success needs Res to be exactly "OK" after the last token. A reply
                            // whose /Rec: payload failed, with no later /Ret: token, shows no
                            // success message.
                            if (Res == "OK")
                            {
                                if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                {
                                    Invoke((Action)(() =>
                                    {
                                        MessageForm.Write(cmdname + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en"), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                    }));
                                }
                            }
                        }
                        else if (msg["Condition"].ToString() == "Always")
                        {
                            // Always messages ignore Res and are shown for every reply, valid or
                            // not.
                            if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                            {
                                Invoke((Action)(() =>
                                {
                                    // "Always" messages are shown as written. Only the failed and
                                    // success messages go through LanguageManager.Translate.
                                    MessageForm.Write(cmdname + ":" + msg["String"].ToString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                }));
                            }
                        }
                    }
                }
            }

            // Painting starts with whatever colour the tokens above left in place. This happens
            // for every reply, even one with no recognised tokens.
            if (painttimer != null)
            { painttimer.PaintStart = true; }
            // Msg is translated only here, after the messages above. The debug log lines written
            // earlier keep the untranslated text.
            Msg = LanguageManager.Translate(Msg, "English:en");
            // The log line joins its fields with underscores. cmdres and Msg are empty when their
            // tokens are missing. Example: tab "IO1", template "RD", payload "0A", status "OK" and
            // message "Done" give "IO1_RD_0A_OK_Done".
            DetailForm.Add($"{TabText}_{cmdtemplate}_{cmdres}_{Res}_{Msg}");
        }
    }
}
