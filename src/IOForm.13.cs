using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System;
using WeifenLuo.WinFormsUI.Docking;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Drawing.Printing;

namespace WelvaTro
{
    public partial class IOForm : DockContent
    {

        /// <summary>
        /// Writes raw register values into the controls bound to each parameter for the current
        /// "Base".
        /// </summary>
        private async Task UpdateViewAsync(List<Parameter> param)
        {
            foreach (Parameter p in param)
            {
                // First throws if no reference matches the current "Base". This is outside the try
                // block, so the exception reaches the caller.
                var refer = p.Reference.First(x => x["Base"].Equals(Conf.GetValue("Base")));
                UserDevice.ConfigData data = new UserDevice.ConfigData(Controls);
                data.ReadControlsValue = false;
                Dictionary<string, Control> ctlDic = data._Control(refer["Obje"].ToString());
                foreach (Control control in ctlDic.Select(x=>x.Value))
                {
                    // Each control is updated in its own Task.Run, awaited before the next starts,
                    // so updates run one after another.
                    await Task.Run(() => 
                    {
                        try
                        {
                            if (control is cTypeCodeComboBox)
                            {
                                var c = control as cTypeCodeComboBox;
                                // Combo box values are decimal codes. If no item has that code,
                                // the selection stays as it was.
                                int targetCode = Convert.ToInt32(p.Value.ToString(),10);
                                var citem = c.Items.OfType<cTypeCodeComboBoxItem>().FirstOrDefault(x => x.Code == targetCode);
                                if (citem != null)
                                {
                                    c.SelectedItem = citem;
                                }
                            }
                            else if (control is cComboBox)
                            {
                                var c = control as cComboBox;
                                int targetCode = Convert.ToInt32(p.Value.ToString(), 10);
                                var citem = c.Items.OfType<cComboBoxItem>().FirstOrDefault(x => x.Code == targetCode);
                                if (citem != null)
                                {
                                    c.SelectedItem = citem;
                                }
                            }
                            else if (control is cLabel)
                            {
                                var c = control as cLabel;
                                // Labels and text boxes read the value as hexadecimal and show it
                                // in decimal, e.g. "1A" shows as 26.
                                c.Text = Convert.ToInt32(p.Value.ToString(), 16).ToString();
                            }
                            else if (control is cTextBox)
                            {
                                var c = control as cTextBox;
                                c.Text = Convert.ToInt32(p.Value.ToString(), 16).ToString();
                            }
                            else if (control is cNumericUpDown)
                            {
                                var c = control as cNumericUpDown;
                                // The control's current value is shifted up one byte and the new
                                // value is added. For example, 3 and "5" give 3*256+5 = 773.
                                decimal uddata = c.Value;
                                uddata *= 256;
                                uddata += Convert.ToInt16(p.Value.ToString(), 10);
                                c.Value = uddata;
                            }
                            else if (control is cCheckBox)
                            {
                                var c = control as cCheckBox;
                                // The reference text after the first ':' must hold "bit[n]".
                                // Splitting on the brackets leaves "bit" and n, so cf[1] is the
                                // bit index.
                                if (refer["Refe"].ToString().Contains(":"))
                                {
                                    string command = refer["Refe"].ToString().Split(':')[1];
                                    if (command.Contains("bit"))
                                    {
                                        var cf = command.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                        Int16 bit = Convert.ToInt16(cf[1]);
                                        Int16 value = Convert.ToInt16(p.Value.ToString());
                                        // For example, bit 3 with value 12 (binary 1100): 12 >> 3
                                        // = 1, so the box is checked.
                                        value >>= bit;
                                        if ((value & 1) > 0)
                                        {
                                            c.Checked = true;
                                        }
                                        else
                                        {
                                            c.Checked = false;
                                        }
                                    }
                                }
                            }
                            else if (control is cPictureBox)
                            {
                                var c = control as cPictureBox;
                                if (refer["Refe"].ToString().Contains(":"))
                                {
                                    string command = refer["Refe"].ToString().Split(':')[1];
                                    if (command.Contains("bit"))
                                    {
                                        var cf = command.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                        Int16 bit = Convert.ToInt16(cf[1]);
                                        Int16 value = Convert.ToInt16(p.Value.ToString());
                                        value >>= bit;
                                        if ((value & 1) > 0)
                                        {
                                            c.Status = true;
                                        }
                                        else
                                        {
                                            c.Status = false;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ns)
                        {
                            DebugForm.WriteLineTime(ns.Message ?? "");
                        }

                    });
                }
            }
        }




        /// <summary>
        /// Resets labels and text boxes to the text stored after the ':' in the "Refer" entry.
        /// </summary>
        private async Task MoveClearAsync(List<Fruits> fruits)
        {
            foreach (Fruits f in fruits)
            {
                var refer = f.refer.First(x => x["Base"].Equals(Conf.GetValue("Base")));
                UserDevice.ConfigData data = new UserDevice.ConfigData(Controls);
                data.ReadControlsValue = false;
                Dictionary<string, Control> ctlDic = data._Control(refer["Obje"].ToString());

                foreach (Control control in ctlDic.Select(x => x.Value))
                {
                    // This runs outside the try block. A "Refer" value without ':' throws an index
                    // exception that reaches the caller.
                    string txt = refer["Refer"].ToString().Split(':')[1];
                    await Task.Run(() =>
                    {
                        try
                        {
                            if (control is cLabel)
                            {
                                var c = control as cLabel;
                                c.Text = txt;
                            }
                            else if (control is cTextBox)
                            {
                               var c = control as cTextBox;
                               c.Text = txt;
                            }
                        }
                        catch (Exception ns)
                        {
                            DebugForm.WriteLineTime(ns.Message ?? "");
                        }
                    });
                }

            }
        }




        /// <summary>
        /// Evaluates each reference's "Refef" expression against the returned data and the current
        /// control values, then shows the result.
        /// </summary>
        private async Task UpdateView(List<Fruits> fruits)
        {
            foreach (Fruits f in fruits)
            {
                var refer = f.refer.First(x => x["Base"].Equals(Conf.GetValue("Base")));
              
                UserDevice.ConfigData data = new UserDevice.ConfigData(Controls);
                data.ReadControlsValue = false;
                Dictionary<string, Control> ctlDic = data._Control(refer["Obje"].ToString());

                foreach (Control control in ctlDic.Select(x => x.Value))
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            if (control is cComboBox)
                            {
                                var c = control as cComboBox;

                                Expression_Function Ef = new Expression_Function(refer["Refef"].ToString());
                                Ef.SetParametersfromData(f.data.@return.Result);
                                // Control values are set after the data values, so the expression
                                // sees both sets of parameters.
                                Ef.SetParametersfromControls(f.data.device.old_d._Controls);
                                // Convert.ToInt32 rounds the float to the nearest integer, with
                                // halves going to even. So 2.5 gives code 2 and 3.5 gives code 4.
                                int targetCode = Convert.ToInt32((float)Convert.ToSingle(Ef.ReturnObject()));

                                var citem = c.Items.OfType<cComboBoxItem>().FirstOrDefault(x => x.Code == targetCode);
                                if (citem != null)
                                {
                                    c.SelectedItem = citem;
                                }
                            }
                            else if (control is cTextBox)
                            {
                                var c = control as cTextBox;
                                Expression_Function Ef = new Expression_Function(refer["Refef"].ToString());
                                Ef.SetParametersfromData(f.data.@return.Result);
                                Ef.SetParametersfromControls(f.data.device.old_d._Controls);
                                c.Text = Ef.ReturnString();
                            }
                            else if (control is cLabel)
                            {
                                var c = control as cLabel;
                                Expression_Function Ef = new Expression_Function(refer["Refef"].ToString());
                                Ef.SetParametersfromData(f.data.@return.Result);
                                Ef.SetParametersfromControls(f.data.device.old_d._Controls);
                                c.Text = Ef.ReturnObject().ToString();
                            }
                            else if (control is cNumericUpDown)
                            {

                                var c = control as cNumericUpDown;
                                Expression_Function Ef = new Expression_Function(refer["Refef"].ToString());
                                Ef.SetParametersfromData(f.data.@return.Result);
                                Ef.SetParametersfromControls(f.data.device.old_d._Controls);
                                // Controls with decimal places take the result as a float. A value
                                // outside Minimum..Maximum sets Minimum instead of throwing.
                                if (c.DecimalPlaces >= 1)
                                {
                                    decimal value = Convert.ToDecimal(Convert.ToSingle(Ef.ReturnObject()));
                                    if (value <= c.Maximum && value >= c.Minimum)
                                    {
                                        c.Value = value;
                                    }
                                    else
                                    {
                                        c.Value = c.Minimum;
                                    }
                                }
                                else
                                {
                                    // Integer controls branch on the runtime type of the result. A
                                    // type not listed here, such as double, leaves the value
                                    // unchanged.
                                    object obj = Ef.ReturnObject();
                                    if (obj is ulong)
                                    {
                                        // Narrowing conversion: a result above uint.MaxValue
                                        // throws OverflowException, which is logged.
                                        uint value = Convert.ToUInt32(obj);
                                        if (value <= c.Maximum && value >= c.Minimum)
                                        {
                                            c.Value = value;
                                        }
                                        else
                                        {
                                            c.Value = c.Minimum;
                                        }
                                    }
                                    else if (obj is long)
                                    {
                                        int value = Convert.ToInt32(obj);
                                        if (value <= c.Maximum && value >= c.Minimum)
                                        {
                                            c.Value = value;
                                        }
                                        else
                                        {
                                            c.Value = c.Minimum;
                                        }
                                    }
                                    else if (obj is UInt32)
                                    {
                                        // A UInt32 result is narrowed to UInt16, so values above
                                        // 65535 throw OverflowException and are logged.
                                        UInt16 value = Convert.ToUInt16(obj);
                                        if (value <= c.Maximum && value >= c.Minimum)
                                        {
                                            c.Value = value;
                                        }
                                        else
                                        {
                                            c.Value = c.Minimum;
                                        }
                                    }
                                    else if (obj is Int32)
                                    {
                                        // An Int32 result is narrowed to Int16, so values outside
                                        // -32768..32767 throw OverflowException and are logged.
                                        Int16 value = Convert.ToInt16(obj);
                                        if (value <= c.Maximum && value >= c.Minimum)
                                        {
                                            c.Value = value;
                                        }
                                        else
                                        {
                                            c.Value = c.Minimum;
                                        }
                                    }
                                }
                            }
                            else if (control is cCheckBox)
                            {
                                var c = control as cCheckBox;
                                Expression_Function Ef = new Expression_Function(refer["Refef"].ToString());
                                Ef.SetParametersfromData(f.data.@return.Result);
                                Ef.SetParametersfromControls(f.data.device.old_d._Controls);
                                // Convert.ToBoolean treats any non-zero number as true. A string
                                // must be "True" or "False", or it throws and is logged.
                                c.Checked = Convert.ToBoolean(Ef.ReturnObject());
                            }
                        }
                        catch (Exception ns)
                        {
                            DebugForm.WriteLineTime(ns.Message ?? "");
                        }
                    });
                }
            }
        }

    }
}
