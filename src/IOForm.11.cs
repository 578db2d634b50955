using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
    public partial class IOForm : DockContent
    {
        private sealed partial class go
        {
            /// <summary>
            /// Copies the raw register value in adl.param onto the one control held in control. The
            /// type checks run in the order below and only the first type that matches is updated.
            /// Any parse or range error ends the method through the catch, so the control keeps its
            /// previous state.
            /// </summary>
            internal void adm()
            {
                try
                {
                    cTypeCodeComboBox typeCombo = control as cTypeCodeComboBox;
                    if (typeCombo != null)
                    {
                        int targetCode;
                        cTypeCodeComboBoxItem typeItem;
                        // Combo codes are parsed as base 10, while labels and text boxes below
                        // parse base 16. If no item has this code, the current selection is left
                        // as it is.
                        targetCode = System.Convert.ToInt32(adl.param.Value.ToString(), 10);
                        typeItem = (from citem in typeCombo.Items.OfType<cTypeCodeComboBoxItem>() where citem.Code==targetCode select citem).FirstOrDefault();
                        if (typeItem != null)
                        {
                            typeCombo.SelectedItem = typeItem;
                        }
                    }
                    else
                    {
                        cComboBox combo = control as cComboBox;
                        if (combo != null)
                        {
                            int targetCode;
                            cComboBoxItem comboItem;
                            // Same rule as the type-code combo: a decimal code, and the selection
                            // is unchanged when no item's Code matches.
                            targetCode = System.Convert.ToInt32(adl.param.Value.ToString(), 10);
                            comboItem = (from citem in combo.Items.OfType<cComboBoxItem>() where citem.Code==targetCode select citem).FirstOrDefault();
                            if (comboItem != null)
                            {
                                combo.SelectedItem = comboItem;
                            }
                        }
                        else
                        {
                            cLabel label = control as cLabel;
                            if (label != null)
                            {
                                // The value is read as hexadecimal and shown in decimal, e.g. "1A"
                                // shows as "26". A value that is not valid hex throws and is
                                // logged.
                                label.Text = System.Convert.ToInt32(adl.param.Value.ToString(), 16).ToString();
                            }
                            else
                            {
                                cTextBox textBox = control as cTextBox;
                                if (textBox != null)
                                {
                                    // Same hex-to-decimal display as the label, e.g. "FF" becomes
                                    // "255".
                                    textBox.Text = System.Convert.ToInt32(adl.param.Value.ToString(), 16).ToString();
                                }
                                else
                                {
                                    cNumericUpDown numeric = control as cNumericUpDown;
                                    if (numeric != null)
                                    {
                                        // The value is built up one step per call. The current
                                        // value is shifted up by 256 and the new part is added.
                                        // For example, 18 then "52" gives 18*256+52 = 4660. Calls
                                        // must come in high-to-low order, and the control must
                                        // start from the right base value.
                                        decimal total = numeric.Value;
                                        total *= 256;
                                        // Parsed as a decimal Int16. If the sum falls outside
                                        // Minimum..Maximum, setting Value throws, which is logged,
                                        // and the control keeps its old value.
                                        total += System.Convert.ToInt16(adl.param.Value.ToString(), 10);
                                        numeric.Value = total;
                                    }
                                    else
                                    {
                                        cCheckBox checkBox = control as cCheckBox;
                                        if (checkBox != null)
                                        {
                                            // A status bit is taken only when the reference has
                                            // the form "<x>:...bit[n]...". Only the text between
                                            // the first and second colon is checked.
                                            if (adl.adk.refer["Refe"].ToString().Contains(":"))
                                            {
                                                string txtr = adl.adk.refer["Refe"].ToString().Split(':')[1];
                                                if (txtr.Contains("bit"))
                                                {
                                                    // Splitting on the brackets with empty entries
                                                    // removed makes the second token the bit index. For
                                                    // example, "bit[3]" gives {"bit","3"} and a shift of
                                                    // 3. A reference without a bracketed number throws
                                                    // and is logged.
                                                    string[] arr = txtr.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                    short shift = Convert.ToInt16(arr[1]);
                                                    // The text length picks the parse width: up to 4
                                                    // characters as Int16, up to 8 as Int32. Longer text
                                                    // leaves the check box unchanged. The text is parsed
                                                    // as decimal, not hex.
                                                    if (adl.param.Value.ToString().Length <= 4)
                                                    {
                                                        short value = Convert.ToInt16(adl.param.Value.ToString());
                                                        // For example, value 10 (binary 1010) with shift 3
                                                        // gives 1, so the box is checked. Negative values
                                                        // shift in sign bits. For the Int32 path, C# uses
                                                        // only the low 5 bits of the shift count.
                                                        value >>= shift;
                                                        if ((value & 0x0001) > 0)
                                                        {
                                                            checkBox.Checked = true;
                                                        }
                                                        else
                                                        {
                                                            checkBox.Checked = false;
                                                        }
                                                    }
                                                    else if (adl.param.Value.ToString().Length <= 8)
                                                    {
                                                        int value = Convert.ToInt32(adl.param.Value.ToString());
                                                        value >>= shift;
                                                        if ((value & 0x0001) > 0)
                                                        {
                                                            checkBox.Checked = true;
                                                        }
                                                        else
                                                        {
                                                            checkBox.Checked = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cPictureBox pictureBox = control as cPictureBox;
                                            if (pictureBox != null)
                                            {
                                                // Same "<x>:...bit[n]" reference rule and bit test
                                                // as the check box above, but the result goes to the
                                                // picture's Status.
                                                if (adl.adk.refer["Refe"].ToString().Contains(":"))
                                                {
                                                    string txtr = adl.adk.refer["Refe"].ToString().Split(':')[1];
                                                    if (txtr.Contains("bit"))
                                                    {
                                                        string[] arr = txtr.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                        short shift = Convert.ToInt16(arr[1]);
                                                        // Same width choice as the check box: up to 4
                                                        // characters as Int16, up to 8 as Int32. Longer
                                                        // values leave Status as it is.
                                                        if (adl.param.Value.ToString().Length <= 4)
                                                        {
                                                            short value = Convert.ToInt16(adl.param.Value.ToString());
                                                            value >>= shift;
                                                            if ((value & 0x0001) > 0)
                                                            {
                                                                pictureBox.Status = true;
                                                            }
                                                            else
                                                            {
                                                                pictureBox.Status = false;
                                                            }
                                                        }
                                                        else if (adl.param.Value.ToString().Length <= 8)
                                                        {
                                                            int value = Convert.ToInt32(adl.param.Value.ToString());
                                                            value >>= shift;
                                                            if ((value & 0x0001) > 0)
                                                            {
                                                                pictureBox.Status = true;
                                                            }
                                                            else
                                                            {
                                                                pictureBox.Status = false;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Only the exception message is logged. The exception is not rethrown, so the
                    // caller cannot tell that the update failed.
                    DebugForm.WriteLineTime(e.Message);
                }
            }
        }
        
        private sealed class gr
        {
            public int targetCode;
            public gr()
            {
            }
            
            /// <summary>
            /// Matches an item when its Code equals targetCode exactly.
            /// </summary>
            internal bool adp(cTypeCodeComboBoxItem citem)
            {
                return citem.Code == targetCode;
            }
        }
        
        private sealed class gs
        {
            public int targetCode;
            public gs()
            {
            }
            
            /// <summary>
            /// Matches an item when its Code equals targetCode exactly.
            /// </summary>
            internal bool adq(cComboBoxItem citem)
            {
                return citem.Code == targetCode;
            }
        }
        
        private sealed class gt
        {
            public System.Windows.Forms.Control control;
            public string txt;
            public gt()
            {
            }
            
            /// <summary>
            /// Writes txt unchanged to a label or text box. The other control types reach no
            /// assignment and keep their current content.
            /// </summary>
            internal void adr()
            {
                try
                {
                    cComboBox combo = control as cComboBox;
                    if (combo != null)
                    {
                    }//コンボボックス
                    else
                    {
                        cLabel label = control as cLabel;
                        if (label != null)
                        {
                            label.Text = txt;
                        }//ラベル
                        else
                        {
                            cTextBox textBox = control as cTextBox;
                            if (textBox != null)
                            {
                                textBox.Text = txt;
                            }//テキストボックス
                            else
                            {
                                cNumericUpDown numeric = control as cNumericUpDown;
                                if (numeric != null)
                                {
                                }//コントロール
                                else
                                {
                                    cCheckBox checkBox = control as cCheckBox;
                                    if (checkBox != null)
                                    {
                                    }//チェックボックス
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    DebugForm.WriteLineTime(e.Message);
                }
            }
        }
        
        private sealed class gu
        {
            public System.Windows.Forms.Control control;
            public WelvaTro.IOForm.gm ads;
            public gu()
            {
            }
            
            /// <summary>
            /// Evaluates the expression stored under "Refef" against the last read result and shows
            /// it on the control. Only the text box and numeric paths also take parameters from the
            /// form's controls and check Is_Valid first. The other paths evaluate directly and
            /// depend on the catch for bad expressions.
            /// </summary>
            internal void adt()
            {
                try
                {
                    cComboBox combo = control as cComboBox;
                    if (combo != null)
                    {
                        Expression_Function func = new Expression_Function(ads.refer["Refef"].ToString());
                        func.SetParametersfromData(ads.adj._return.Result);
                        // Convert.ToInt32 on a float rounds to the nearest whole number, with ties
                        // going to the even one. So 2.5 selects code 2 and 3.5 selects code 4.
                        int targetCode = Convert.ToInt32((Single)Convert.ToSingle(func.ReturnObject()));
                        cComboBoxItem citem = (from ct in combo.Items.OfType<cComboBoxItem>() where ct.Code==targetCode select ct).FirstOrDefault();
                        if (citem != null)
                        {
                            combo.SelectedItem = citem;
                        }
                    }
                    else
                    {
                        cTextBox textBox = control as cTextBox;
                        if (textBox != null)
                        {
                            Expression_Function func = new Expression_Function(ads.refer["Refef"].ToString());
                            func.SetParametersfromData(ads.adj._return.Result);
                            func.SetParametersfromControls(ads.adj.adi.adg.acj._Controls);
                            if (func.Is_Valid())
                            {
                                textBox.Text = func.ReturnFloat();
                            }
                        }
                        else
                        {
                            cLabel label = control as cLabel;
                            if (label != null)
                            {
                                Expression_Function func = new Expression_Function(ads.refer["Refef"].ToString());
                                func.SetParametersfromData(ads.adj._return.Result);
                                // Converting a float to decimal keeps about 7 significant digits.
                                // So 0.1f shows as "0.1", not as its longer binary expansion.
                                label.Text = Convert.ToDecimal((Single)Convert.ToSingle(func.ReturnObject())).ToString();
                            }
                            else
                            {
                                cNumericUpDown numeric = control as cNumericUpDown;
                                if (numeric != null)
                                {
                                    Expression_Function func = new Expression_Function(ads.refer["Refef"].ToString());
                                    func.SetParametersfromData(ads.adj._return.Result);
                                    func.SetParametersfromControls(ads.adj.adi.adg.acj._Controls);
                                    if (func.Is_Valid())
                                    {
                                        // With decimal places the result always goes through float
                                        // and then decimal, so precision is limited to about 7
                                        // significant digits.
                                        if (numeric.DecimalPlaces >= 1)
                                        {
                                            decimal val = (decimal)Convert.ToSingle(func.ReturnObject());
                                            // A value outside the control's range is replaced by
                                            // Minimum, not by the nearest bound. So a value just
                                            // above Maximum also shows Minimum.
                                            if (val <= numeric.Maximum && val >= numeric.Minimum)
                                            {
                                                numeric.Value = val;
                                            }
                                            else
                                            {
                                                numeric.Value = numeric.Minimum;
                                            }
                                        }
                                        else
                                        {
                                            // The whole-number path chooses the target width from
                                            // the runtime type of the result. Result types not
                                            // listed here, such as Double or Decimal, leave the
                                            // control unchanged.
                                            object o = func.ReturnObject();
                                            if (o is UInt64)
                                            {
                                                // Narrowed to 32 bits. A result that does not fit
                                                // throws OverflowException, which is logged, and the
                                                // control stays unchanged.
                                                uint val = Convert.ToUInt32(o);
                                                if (val <= numeric.Maximum && val >= numeric.Minimum)
                                                {
                                                    numeric.Value = val;
                                                }
                                                else
                                                {
                                                    numeric.Value = numeric.Minimum;
                                                }
                                            }
                                            else if (o is Int64)
                                            {
                                                // Narrowed to 32 bits. A result that does not fit
                                                // throws OverflowException, which is logged, and the
                                                // control stays unchanged.
                                                int val = Convert.ToInt32(o);
                                                if (val <= numeric.Maximum && val >= numeric.Minimum)
                                                {
                                                    numeric.Value = val;
                                                }
                                                else
                                                {
                                                    numeric.Value = numeric.Minimum;
                                                }
                                            }
                                            else if (o is UInt32)
                                            {
                                                // Narrowed to 16 bits. For example, 70000 throws
                                                // OverflowException instead of wrapping, and the
                                                // control stays unchanged.
                                                ushort val = Convert.ToUInt16(o);
                                                if (val <= numeric.Maximum && val >= numeric.Minimum)
                                                {
                                                    numeric.Value = val;
                                                }
                                                else
                                                {
                                                    numeric.Value = numeric.Minimum;
                                                }
                                            }
                                            else if (o is Int32)
                                            {
                                                // Narrowed to 16 bits. For example, 40000 throws
                                                // OverflowException instead of wrapping, and the
                                                // control stays unchanged.
                                                short val = Convert.ToInt16(o);
                                                if (val <= numeric.Maximum && val >= numeric.Minimum)
                                                {
                                                    numeric.Value = val;
                                                }
                                                else
                                                {
                                                    numeric.Value = numeric.Minimum;
                                                }
                                            }
                                            else if (o is Single)
                                            {
                                                float val = Convert.ToSingle(o);
                                                // Same rule as the decimal-places path: about 7
                                                // significant digits, and Minimum when out of range.
                                                decimal dval = Convert.ToDecimal(val);
                                                if (dval <= numeric.Maximum && dval >= numeric.Minimum)
                                                {
                                                    numeric.Value = dval;
                                                }
                                                else
                                                {
                                                    numeric.Value = numeric.Minimum;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    cCheckBox checkBox = control as cCheckBox;
                                    if (checkBox != null)
                                    {
                                        Expression_Function func = new Expression_Function(ads.refer["Refef"].ToString());
                                        func.SetParametersfromData(ads.adj._return.Result);
                                        // Any nonzero number gives true. A string result must read
                                        // "True" or "False", ignoring case; any other text throws
                                        // and is logged.
                                        checkBox.Checked = Convert.ToBoolean(func.ReturnObject());
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    DebugForm.WriteLineTime(e.Message);
                }
            }
        }
        
        private sealed class gw
        {
            public int targetCode;
            public gw()
            {
            }
            
            /// <summary>
            /// Matches an item when its Code equals targetCode exactly.
            /// </summary>
            internal bool adv(cComboBoxItem citem)
            {
                return citem.Code == targetCode;
            }
        }
        
        private sealed partial class gx
        {
            public System.Collections.Generic.KeyValuePair<string, JSON_Interpreter.CMDs> _cmd_;
            public WelvaTro.IOForm.gj adw;
            public gx()
            {
            }
        }
    }
}
