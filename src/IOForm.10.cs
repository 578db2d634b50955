using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using JSON_Interpreter;

using WeifenLuo.WinFormsUI.Docking;


namespace WelvaTro
{
    public partial class IOForm : DockContent
    {
        public override string Text { set { cFont.SetControlsFont(Controls, new Font("MS UI Gothic", 9F)); base.Text = value; } get { return base.Text; } }
        private void thread_scan(Object _object)
        {
            this.Invoke((Action)(() => { this.TabText = this.Text; }));
            Control _control_sc = (Control)_object;
            KeyValuePair<String, CMDs> _cmd_;
            String _response;
            CMDs _cmds;

            this.idxcpb = 0;
            Action _progress = () => { this.load_cpb.CustomText = "Initializing controls..."; this.load_cpb.Value = this.idxcpb; this.load_cpb.Refresh(); };
            for (int i = 0; i < this.validinit.Count; i++)
            {
                _cmd_ = this.validinit.ElementAt(i);
                _cmds = this.Module_json.Info.CMDs.Get(this.cConfig["Protocol"].ToString(), _cmd_.Value);

                _response = this.Dev_Read(_cmds) as String;
                if (_response != null)
                {
                    if (_response.StartsWith("Ret:NG"))
                    {
                        this.Is_Init_Failed = true;
                        _response = LanguageManager.Translate(_response, "English:en");
                        DetailForm.Add($"{this.TabText}_{_cmd_.Key}_{"None"}_{"NG"}_{_response}");
                    }
                    else
                    {
                        this.idxcpb++;
                        if (this.load_cpb.InvokeRequired)
                        {
                            this.load_cpb.Invoke(_progress);
                        }
                        String[] _lines = _response.Split(' ');
                        String _ret = "";
                        String _msg = "";
                        String _rec = "";
                        for (int j1 = 0; j1 < _lines.Length; j1++)
                        {
                            if (_lines[j1].Contains("/Ret:")) { _ret = _lines[j1].Split(':')[1]; DebugForm.WriteLineTime(_lines[j1].Split(':')[1]); }
                            else if (_lines[j1].Contains("/Msg:")) { _msg = _lines[j1].Split(':')[1]; DebugForm.WriteLineTime(_lines[j1].Split(':')[1]); }
                            else if (_lines[j1].Contains("/Rec:"))
                            {
                                _rec = _lines[j1].Split(':')[1];
                                Command.ValidationResult _return = this.Module_json.Info.Command.CheckResponse(this.cConfig["Protocol"].ToString(), _cmd_.Value.Name, _lines[j1].Split(':')[1]);
                                if (_return.IsValid == true)
                                {
                                    if (_cmd_.Value.Refers != null)
                                    {
                                        foreach (Dictionary<String, Object> refer in _cmd_.Value.Refers)
                                        {
                                            if (refer.Count > 0 && refer.ElementAt(0).Key == "Refe")
                                            {
                                                foreach (KeyValuePair<string, object> param in _return.Result)
                                                {
                                                    if (refer["Refe"].ToString().Contains(param.Key))
                                                    {
                                                        if (refer.Count > 1 && refer.ElementAt(1).Key == "Current")
                                                        {
                                                            this.cConfig[refer["Current"].ToString()] = param.Value.ToString();
                                                        }
                                                        else if (refer.Count > 1 && refer.ElementAt(1).Key == "Control")
                                                        {
                                                            Control control;
                                                            if (this._Controls.TryGetValue(refer["Control"].ToString(), out control))
                                                            {
                                                                if (control.InvokeRequired == true && !control.IsDisposed)
                                                                {
                                                                    try
                                                                    {
                                                                        control.Invoke(new Action(() =>
                                                                        {
                                                                            try
                                                                            {
                                                                                if (control is cTypeCodeComboBox)
                                                                                {
                                                                                    cTypeCodeComboBox _ccomboBox = (cTypeCodeComboBox)control;
                                                                                    int targetCode = Convert.ToInt32(param.Value.ToString(), 10);
                                                                                    cTypeCodeComboBoxItem foundItem = _ccomboBox.Items.OfType<cTypeCodeComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                                    if (foundItem != null)
                                                                                    {
                                                                                        _ccomboBox.SelectedItem = foundItem;
                                                                                    }
                                                                                }
                                                                                else if (control is cComboBox)
                                                                                {
                                                                                    cComboBox _ccomboBox = (cComboBox)control;
                                                                                    int targetCode = Convert.ToInt32(param.Value.ToString(), 10);
                                                                                    cComboBoxItem foundItem = _ccomboBox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                                    if (foundItem != null)
                                                                                    {
                                                                                        _ccomboBox.SelectedItem = foundItem;
                                                                                    }
                                                                                }
                                                                                else if (control is cLabel)
                                                                                {
                                                                                    cLabel _clabel = (cLabel)control;
                                                                                    _clabel.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                                }
                                                                                else if (control is cTextBox)
                                                                                {
                                                                                    cTextBox _ctextBox = (cTextBox)control;
                                                                                    _ctextBox.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                                }
                                                                                else if (control is cNumericUpDown)
                                                                                {
                                                                                    cNumericUpDown _cnumericUpDown = (cNumericUpDown)control;
                                                                                    decimal r = _cnumericUpDown.Value;
                                                                                    r = decimal.Multiply(r, 256);
                                                                                    r = decimal.Add(r, Convert.ToInt16(param.Value.ToString(), 10));
                                                                                    _cnumericUpDown.Value = r;
                                                                                }
                                                                                else if (control is cCheckBox)
                                                                                {
                                                                                    cCheckBox _ccheckBox = (cCheckBox)control;
                                                                                    if (refer["Refe"].ToString().Contains(":"))
                                                                                    {
                                                                                        String _substr = refer["Refe"].ToString().Split(':')[1];
                                                                                        if (_substr.Contains("bit"))
                                                                                        {
                                                                                            String[] _returnsub = _substr.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                            Int16 _bit = Convert.ToInt16(_returnsub[1]);
                                                                                            if (param.Value.ToString().Length <= 4)
                                                                                            {
                                                                                                Int16 __bit = Convert.ToInt16(param.Value.ToString());
                                                                                                __bit >>= _bit;
                                                                                                if ((__bit & 1) > 0) { _ccheckBox.Checked = true; } else { _ccheckBox.Checked = false; }
                                                                                            }
                                                                                            else if (param.Value.ToString().Length <= 8)
                                                                                            {
                                                                                                Int32 __bit = Convert.ToInt32(param.Value.ToString());
                                                                                                __bit >>= _bit;
                                                                                                if ((__bit & 1) > 0) { _ccheckBox.Checked = true; } else { _ccheckBox.Checked = false; }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else if (control is cPictureBox)
                                                                                {
                                                                                    cPictureBox _cpictureBox = (cPictureBox)control;
                                                                                    if (refer["Refe"].ToString().Contains(":"))
                                                                                    {
                                                                                        String _substr = refer["Refe"].ToString().Split(':')[1];
                                                                                        if (_substr.Contains("bit"))
                                                                                        {
                                                                                            String[] _returnsub = _substr.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                            Int16 _bit = Convert.ToInt16(_returnsub[1]);
                                                                                            if (param.Value.ToString().Length <= 4)
                                                                                            {
                                                                                                Int16 __bit = Convert.ToInt16(param.Value.ToString());
                                                                                                __bit >>= _bit;
                                                                                                if ((__bit & 1) > 0) { _cpictureBox.Status = true; } else { _cpictureBox.Status = false; }
                                                                                            }
                                                                                            else if (param.Value.ToString().Length <= 8)
                                                                                            {
                                                                                                Int32 __bit = Convert.ToInt32(param.Value.ToString());
                                                                                                __bit >>= _bit;
                                                                                                if ((__bit & 1) > 0) { _cpictureBox.Status = true; } else { _cpictureBox.Status = false; }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            catch (Exception _ex) { DebugForm.WriteLineTime(_ex.Message); }
                                                                        }));
                                                                    }
                                                                    catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                                }
                                                                else
                                                                {
                                                                    try
                                                                    {
                                                                        if (control is cTypeCodeComboBox)
                                                                        {
                                                                            cTypeCodeComboBox _ccomboBox = (cTypeCodeComboBox)control;
                                                                            int targetCode = Convert.ToInt32(param.Value.ToString(), 10);
                                                                            cTypeCodeComboBoxItem foundItem = _ccomboBox.Items.OfType<cTypeCodeComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                            if (foundItem != null)
                                                                            {
                                                                                _ccomboBox.SelectedItem = foundItem;
                                                                            }
                                                                        }
                                                                        else if (control is cComboBox)
                                                                        {
                                                                            cComboBox _ccomboBox = (cComboBox)control;
                                                                            int targetCode = Convert.ToInt32(param.Value.ToString(), 10);
                                                                            cComboBoxItem foundItem = _ccomboBox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                            if (foundItem != null)
                                                                            {
                                                                                _ccomboBox.SelectedItem = foundItem;
                                                                            }
                                                                        }
                                                                        else if (control is cLabel)
                                                                        {
                                                                            cLabel _clabel = (cLabel)control;
                                                                            _clabel.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                        }
                                                                        else if (control is cTextBox)
                                                                        {
                                                                            cTextBox _ctextBox = (cTextBox)control;
                                                                            _ctextBox.Text = Convert.ToInt32(param.Value.ToString(), 16).ToString();
                                                                        }
                                                                        else if (control is cNumericUpDown)
                                                                        {
                                                                            cNumericUpDown _cnumericUpDown = (cNumericUpDown)control;
                                                                            decimal r = _cnumericUpDown.Value;
                                                                            r = decimal.Multiply(r, 256);
                                                                            r = decimal.Add(r, Convert.ToInt16(param.Value.ToString(), 10));
                                                                            _cnumericUpDown.Value = r;
                                                                        }
                                                                        else if (control is cCheckBox)
                                                                        {
                                                                            cCheckBox _ccheckBox = (cCheckBox)control;
                                                                            if (refer["Refe"].ToString().Contains(":"))
                                                                            {
                                                                                String _substr = refer["Refe"].ToString().Split(':')[1];
                                                                                if (_substr.Contains("bit"))
                                                                                {
                                                                                    String[] _returnsub = _substr.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                    Int16 _bit = Convert.ToInt16(_returnsub[1]);
                                                                                    Int16 __bit = Convert.ToInt16(param.Value.ToString());
                                                                                    __bit >>= _bit;
                                                                                    if ((__bit & 1) > 0) { _ccheckBox.Checked = true; } else { _ccheckBox.Checked = false; }
                                                                                }
                                                                            }
                                                                        }
                                                                        else if (control is cPictureBox)
                                                                        {
                                                                            cPictureBox _cpictureBox = (cPictureBox)control;
                                                                            if (refer["Refe"].ToString().Contains(":"))
                                                                            {
                                                                                String _substr = refer["Refe"].ToString().Split(':')[1];
                                                                                if (_substr.Contains("bit"))
                                                                                {
                                                                                    String[] _returnsub = _substr.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                    Int16 _bit = Convert.ToInt16(_returnsub[1]);
                                                                                    Int16 __bit = Convert.ToInt16(param.Value.ToString());
                                                                                    __bit >>= _bit;
                                                                                    if ((__bit & 1) > 0) { _cpictureBox.Status = true; } else { _cpictureBox.Status = false; }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (refer.Count > 0 && refer.ElementAt(0).Key == "Refes")
                                            {
                                                if (refer.Count > 1 && refer.ElementAt(1).Key == "Current")
                                                {
                                                    String _verB = "";
                                                    foreach (String _verA in refer["Refes"].ToString().Split('+'))
                                                    {
                                                        Object ret;
                                                        if (_return.Result.TryGetValue(_verA, out ret) == true)
                                                        {
                                                            _verB += Convert.ToByte(ret.ToString(), 10).ToString("X2");
                                                        }
                                                    }
                                                    this.cConfig["Version"] = Convert.ToUInt16(_verB, 16);
                                                }
                                                else if (refer.Count > 1 && refer.ElementAt(1).Key == "Control")
                                                {
                                                    Control control;
                                                    String _verB = "";
                                                    foreach (String _verA in refer["Refes"].ToString().Split('+'))
                                                    {
                                                        Object ret;
                                                        if (_return.Result.TryGetValue(_verA, out ret) == true)
                                                        {
                                                            _verB += Convert.ToByte(ret.ToString(), 10).ToString("X2");
                                                        }
                                                    }
                                                    if (this._Controls.TryGetValue(refer["Control"].ToString(), out control))
                                                    {
                                                        if (control.InvokeRequired == true && !control.IsDisposed)
                                                        {
                                                            try
                                                            {
                                                                control.Invoke(new Action(() =>
                                                                {
                                                                    try
                                                                    {
                                                                        if (control is cLabel)
                                                                        {
                                                                            cLabel _clabel = (cLabel)control;
                                                                            _clabel.Text = _verB;
                                                                        }
                                                                        else if (control is cTextBox)
                                                                        {
                                                                            cTextBox _ctextBox = (cTextBox)control;
                                                                            _ctextBox.Text = _verB;
                                                                        }
                                                                    }
                                                                    catch (Exception _ex) { DebugForm.WriteLineTime(_ex.Message); }
                                                                }));
                                                            }
                                                            catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                        }
                                                        else
                                                        {
                                                            try
                                                            {
                                                                if (control is cTextBox)
                                                                {
                                                                    cTextBox _ctextBox = (cTextBox)control;
                                                                    _ctextBox.Text = _verB;
                                                                }
                                                            }
                                                            catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (refer.Count > 0 && refer.ElementAt(0).Key == "Refef")
                                            {
                                                if (refer.Count > 1 && refer.ElementAt(1).Key == "Current")
                                                {
                                                }
                                                else if (refer.Count > 1 && refer.ElementAt(1).Key == "Control")
                                                {
                                                    Control control;
                                                    if (this._Controls.TryGetValue(refer["Control"].ToString(), out control))
                                                    {
                                                        if (control.InvokeRequired == true && !control.IsDisposed)
                                                        {
                                                            try
                                                            {
                                                                control.Invoke(new Action(() =>
                                                                {
                                                                    try
                                                                    {
                                                                        if (control is cComboBox)
                                                                        {
                                                                            cComboBox _ccomboBox = (cComboBox)control;
                                                                            Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                            _ex.SetParametersfromData(_return.Result);
                                                                            int targetCode = Convert.ToInt32(Convert.ToSingle(_ex.ReturnObject()));
                                                                            cComboBoxItem foundItem = _ccomboBox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                            if (foundItem != null)
                                                                            {
                                                                                _ccomboBox.SelectedItem = foundItem;
                                                                            }
                                                                        }
                                                                        else if (control is cTextBox)
                                                                        {
                                                                            cTextBox _ctextBox = (cTextBox)control;
                                                                            Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                            _ex.SetParametersfromData(_return.Result);
                                                                            _ex.SetParametersfromControls(this._Controls);
                                                                            if (_ex.Is_Valid() == true)
                                                                            {
                                                                                _ctextBox.Text = _ex.ReturnFloat();
                                                                            }
                                                                        }
                                                                        else if (control is cLabel)
                                                                        {
                                                                            cLabel _clabel = (cLabel)control;
                                                                            Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                            _ex.SetParametersfromData(_return.Result);
                                                                            _clabel.Text = Convert.ToDecimal(Convert.ToSingle(_ex.ReturnObject())).ToString();
                                                                        }
                                                                        else if (control is cNumericUpDown)
                                                                        {
                                                                            cNumericUpDown _cnumericUpDown = (cNumericUpDown)control;
                                                                            Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                            _ex.SetParametersfromData(_return.Result);
                                                                            _ex.SetParametersfromControls(this._Controls);
                                                                            if (_ex.Is_Valid() == true)
                                                                            {
                                                                                if (_cnumericUpDown.DecimalPlaces >= 1)
                                                                                {
                                                                                    decimal r = Convert.ToDecimal(Convert.ToSingle(_ex.ReturnObject()));
                                                                                    if (r <= _cnumericUpDown.Maximum && r >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = r; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (_ex.ReturnObject() is UInt64)
                                                                                    {
                                                                                        switch (_cnumericUpDown.DecimalPlaces)
                                                                                        {
                                                                                            case 0:
                                                                                                {
                                                                                                    UInt32 _get = Convert.ToUInt32(_ex.ReturnObject());
                                                                                                    if (_get <= _cnumericUpDown.Maximum && _get >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = _get; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                                    break;
                                                                                                }
                                                                                        }
                                                                                    }
                                                                                    else if (_ex.ReturnObject() is Int64)
                                                                                    {
                                                                                        switch (_cnumericUpDown.DecimalPlaces)
                                                                                        {
                                                                                            case 0:
                                                                                                {
                                                                                                    Int32 _get = Convert.ToInt32(_ex.ReturnObject());
                                                                                                    if (_get <= _cnumericUpDown.Maximum && _get >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = _get; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                                    break;
                                                                                                }
                                                                                        }
                                                                                    }
                                                                                    else if (_ex.ReturnObject() is UInt32)
                                                                                    {
                                                                                        switch (_cnumericUpDown.DecimalPlaces)
                                                                                        {
                                                                                            case 0:
                                                                                                {
                                                                                                    UInt16 _get = Convert.ToUInt16(_ex.ReturnObject());
                                                                                                    if (_get <= _cnumericUpDown.Maximum && _get >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = _get; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                                    break;
                                                                                                }
                                                                                        }
                                                                                    }
                                                                                    else if (_ex.ReturnObject() is Int32)
                                                                                    {
                                                                                        switch (_cnumericUpDown.DecimalPlaces)
                                                                                        {
                                                                                            case 0:
                                                                                                {
                                                                                                    Int16 _get = Convert.ToInt16(_ex.ReturnObject());
                                                                                                    if (_get <= _cnumericUpDown.Maximum && _get >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = _get; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                                    break;
                                                                                                }
                                                                                        }
                                                                                    }
                                                                                    else if (_ex.ReturnObject() is Single)
                                                                                    {
                                                                                        switch (_cnumericUpDown.DecimalPlaces)
                                                                                        {
                                                                                            case 0:
                                                                                                {
                                                                                                    Single _get_0 = Convert.ToSingle(_ex.ReturnObject());
                                                                                                    decimal _get = Convert.ToDecimal(_get_0);
                                                                                                    if (_get <= _cnumericUpDown.Maximum && _get >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = _get; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                                    break;
                                                                                                }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        else if (control is cCheckBox)
                                                                        {
                                                                            cCheckBox _ccheckBox = (cCheckBox)control;
                                                                            Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                            _ex.SetParametersfromData(_return.Result);
                                                                            _ccheckBox.Checked = Convert.ToBoolean(_ex.ReturnObject());
                                                                        }
                                                                    }
                                                                    catch (Exception _ex) { DebugForm.WriteLineTime(_ex.Message); }
                                                                }));
                                                            }
                                                            catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                        }
                                                        else
                                                        {
                                                            try
                                                            {
                                                                if (control is cComboBox)
                                                                {
                                                                    cComboBox _ccomboBox = (cComboBox)control;
                                                                    Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                    _ex.SetParametersfromData(_return.Result);
                                                                    int targetCode = Convert.ToInt32(Convert.ToSingle(_ex.ReturnObject()));
                                                                    cComboBoxItem foundItem = _ccomboBox.Items.OfType<cComboBoxItem>().FirstOrDefault(citem => citem.Code == targetCode);
                                                                    if (foundItem != null)
                                                                    {
                                                                        _ccomboBox.SelectedItem = foundItem;
                                                                    }
                                                                }
                                                                else if (control is cTextBox)
                                                                {
                                                                    cTextBox _ctextBox = (cTextBox)control;
                                                                    Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                    _ex.SetParametersfromData(_return.Result);
                                                                    _ctextBox.Text = Convert.ToDecimal(Convert.ToSingle(_ex.ReturnObject())).ToString();
                                                                }
                                                                else if (control is cLabel)
                                                                {
                                                                    cLabel _clabel = (cLabel)control;
                                                                    Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                    _ex.SetParametersfromData(_return.Result);
                                                                    _clabel.Text = Convert.ToDecimal(Convert.ToSingle(_ex.ReturnObject())).ToString();
                                                                }
                                                                else if (control is cNumericUpDown)
                                                                {
                                                                    cNumericUpDown _cnumericUpDown = (cNumericUpDown)control;
                                                                    Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                    _ex.SetParametersfromData(_return.Result);
                                                                    if (_cnumericUpDown.DecimalPlaces >= 1)
                                                                    {
                                                                        decimal r = Convert.ToDecimal(Convert.ToSingle(_ex.ReturnObject()));
                                                                        if (r <= _cnumericUpDown.Maximum && r >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = r; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (_ex.ReturnObject() is UInt64)
                                                                        {
                                                                            switch (_cnumericUpDown.DecimalPlaces)
                                                                            {
                                                                                case 0:
                                                                                    {
                                                                                        UInt32 _get = Convert.ToUInt32(_ex.ReturnObject());
                                                                                        if (_get <= _cnumericUpDown.Maximum && _get >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = _get; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                        break;
                                                                                    }
                                                                            }
                                                                        }
                                                                        else if (_ex.ReturnObject() is Int64)
                                                                        {
                                                                            switch (_cnumericUpDown.DecimalPlaces)
                                                                            {
                                                                                case 0:
                                                                                    {
                                                                                        Int32 _get = Convert.ToInt32(_ex.ReturnObject());
                                                                                        if (_get <= _cnumericUpDown.Maximum && _get >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = _get; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                        break;
                                                                                    }
                                                                            }
                                                                        }
                                                                        else if (_ex.ReturnObject() is UInt32)
                                                                        {
                                                                            switch (_cnumericUpDown.DecimalPlaces)
                                                                            {
                                                                                case 0:
                                                                                    {
                                                                                        UInt16 _get = Convert.ToUInt16(_ex.ReturnObject());
                                                                                        if (_get <= _cnumericUpDown.Maximum && _get >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = _get; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                        break;
                                                                                    }
                                                                            }
                                                                        }
                                                                        else if (_ex.ReturnObject() is Int32)
                                                                        {
                                                                            switch (_cnumericUpDown.DecimalPlaces)
                                                                            {
                                                                                case 0:
                                                                                    {
                                                                                        Int16 _get = Convert.ToInt16(_ex.ReturnObject());
                                                                                        if (_get <= _cnumericUpDown.Maximum && _get >= _cnumericUpDown.Minimum) { _cnumericUpDown.Value = _get; } else { _cnumericUpDown.Value = _cnumericUpDown.Minimum; }
                                                                                        break;
                                                                                    }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (control is cCheckBox)
                                                                {
                                                                    cCheckBox _ccheckBox = (cCheckBox)control;
                                                                    Expression_Function _ex = new Expression_Function(refer["Refef"].ToString());
                                                                    _ex.SetParametersfromData(_return.Result);
                                                                    _ccheckBox.Checked = Convert.ToBoolean(_ex.ReturnObject());
                                                                }
                                                            }
                                                            catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (_cmd_.Value.Controls != null)
                                    {
                                        this.SetControls(_cmd_.Value.Controls, null);
                                    }
                                }
                                else
                                {
                                    DebugForm.WriteLineTime($"Invalid response format: {_lines[j1].Split(':')[1]}");
                                }
                            }
                        }
                        if (_ret != "OK")
                        {
                            this.Is_Init_Failed = true;
                            _msg = LanguageManager.Translate(_msg, "English:en");
                            DetailForm.Add($"{this.TabText}_{_cmd_.Key}_{_rec}_{_ret}_{_msg}");
                        }
                        if (_cmd_.Key == this.validinit.Last().Key && _cmd_.Value == this.validinit.Last().Value)
                        {
                            this.Is_Loading_Finish = true;
                            this.Is_Event_Enable = true;
                            if (Int32.Parse(this.cConfig["Version"].ToString()) <= 0)
                            {
                                this.Invoke(new Action(() =>
                                {
                                    using (StreamReader sr = new StreamReader(".\\files\\add\\cver_cord\\firmware_cord.txt", Encoding.UTF8))
                                    {
                                        while (sr.Peek() >= 0)
                                        {
                                            String _line = sr.ReadLine();
                                            if (_line.Contains(";")) { continue; }
                                            if (_line.Contains(":"))
                                            {
                                                this.con_msgf.Text += _line.Split(':')[0] + "\r\n" + _line.Split(':')[1].Replace(@"\r\n", "\r\n");
                                            }
                                        }
                                    }
                                }));
                            }
                            if (this.Is_Init_Failed == true)
                            {
                                this.Invoke(new Action(() =>
                                {
                                    using (Form thisForm = new Form())
                                    {
                                        thisForm.StartPosition = FormStartPosition.CenterScreen;
                                        thisForm.Text = "WARNING!";
                                        thisForm.Width = 310;
                                        thisForm.Height = 130;
                                        thisForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        thisForm.MaximizeBox = false;
                                        thisForm.MinimizeBox = false;
                                        Label label = new Label();
                                        label.Width = thisForm.ClientSize.Width - 40;
                                        label.AutoSize = false;
                                        label.Location = new System.Drawing.Point(label.Height, 12);
                                        label.Text = this.Text.Substring(0, this.Text.IndexOf(':')) + ": " + (String)(LanguageManager.Translate("Warning/Message1:Response data mismatch!", "English:en"));
                                        thisForm.Controls.Add(label);
                                        Label label1 = new Label();
                                        label1.Width = thisForm.ClientSize.Width - 40;
                                        label1.AutoSize = false;
                                        label1.Location = new System.Drawing.Point(label.Height, label.Height * 2 + 12);
                                        label1.Text = this.Text.Substring(0, this.Text.IndexOf(':')) + ": " + (String)(LanguageManager.Translate("Warning/Message2:Please check the Detail.", "English:en"));
                                        thisForm.Controls.Add(label1);
                                        Button button = new Button();
                                        button.Width = label.Height * 2;
                                        button.Height = label.Height;
                                        button.Location = new System.Drawing.Point(((thisForm.ClientSize.Width - button.Width) / 2), label.Height * 3 + 12);
                                        button.Text = (String)(LanguageManager.Translate("OK:OK", "English:en"));
                                        button.Click += new EventHandler((sender1, e1) =>
                                        {
                                            thisForm.Close();
                                        });
                                        thisForm.Controls.Add(button);
                                        thisForm.ShowDialog();
                                    }
                                    DetailForm.Show();
                                }));
                            }
                        }
                    }
                }
            }
        }
        private void thread_autoupdate(Object _object)
        {
            this.Invoke((Action)(() => { this.TabText = this.Text; }));
            Control _control_au = (Control)_object;
            KeyValuePair<String, CMDs> _cmd_;
            String _response;
            CMDs _cmds;

            this.idxcpb = 0;
            for (int i = 0; i < this.validinit.Count; i++)
            {
                _cmd_ = this.validinit.ElementAt(i);
                _cmds = this.Module_json.Info.CMDs.Get(this.cConfig["Protocol"].ToString(), _cmd_.Value);

                _response = this.Dev_Read(_cmds) as String;
                if (_response != null)
                {
                    if (_response.StartsWith("Ret:NG"))
                    {
                        this.Is_Scan_Failed = true;
                        _response = LanguageManager.Translate(_response, "English:en");
                        DetailForm.Add($"{this.TabText}_{_cmd_.Key}_{"None"}_{"NG"}_{_response}");
                    }
                }
            }

            this.__scan__(null);
        }
        private void thread_update(Object _object)
        {
            this.Invoke((Action)(() => { this.TabText = this.Text; }));
            Control _control_up = (Control)_object;
        }

        public void SetControls(Dictionary<String, Object> _controls, UInt32? _request)
        {
            foreach (KeyValuePair<String, Object> __control in _controls)
            {
                switch (__control.Key)
                {
                    case "CheckBox":
                        {
                            foreach (Dictionary<String, Dictionary<String, Object>> _ccheckBoxcontrols in (List<Dictionary<String, Dictionary<String, Object>>>)__control.Value)
                            {
                                foreach (KeyValuePair<String, Dictionary<String, Object>> _ccheckBoxcontrol in _ccheckBoxcontrols)
                                {
                                    Control _control;
                                    _ccheckBoxcontrol.Value.TryGetValue("Type", out Object _type);
                                    _ccheckBoxcontrol.Value.TryGetValue("Value", out Object _value);
                                    if (_type != null && _value != null)
                                    {
                                        if (_type.ToString() == "1")
                                        {
                                            if (this._Controls.TryGetValue(_ccheckBoxcontrol.Key, out _control))
                                            {
                                                if (_control.InvokeRequired == true && !_control.IsDisposed)
                                                {
                                                    try
                                                    {
                                                        _control.Invoke(new Action(() =>
                                                        {
                                                            try
                                                            {
                                                                cCheckBox _ccheckBox = (cCheckBox)_control;
                                                                var _var = this._Messages;
                                                                foreach (Dictionary<String, String> a in this.GroupMessages)
                                                                {
                                                                    if (a.ContainsKey(_ccheckBoxcontrol.Key))
                                                                    {
                                                                        _var = a;
                                                                        break;
                                                                    }
                                                                }
                                                                Boolean _inputversion = false;
                                                                foreach (Dictionary<String, Dictionary<String, Object>> _ccomboBoxcontrols_ in (List<Dictionary<String, Dictionary<String, Object>>>)_controls["ComboBox"])
                                                                {
                                                                    foreach (KeyValuePair<String, Dictionary<String, Object>> _ccomboBoxcontrol_ in _ccomboBoxcontrols_)
                                                                    {
                                                                        if (System.IO.File.Exists(Application.StartupPath + @"/files/add/cver_cord/" + this.Module_json.Info.Name + "/Ver" + Int32.Parse(cConfig["Version"].ToString()).ToString() + ".txt")
                                                                            && _ccheckBoxcontrol.Key.Contains(_ccomboBoxcontrol_.Key) == true && _ccheckBoxcontrol.Key.EndsWith("_InputReq_"))
                                                                        {
                                                                            _ccheckBox.Checked = false;
                                                                            _inputversion = true;
                                                                        }
                                                                    }
                                                                }
                                                                if (_request == null || _request == 0xFFFFFFFF)
                                                                {
                                                                    if (_value.ToString().Contains(":"))
                                                                    {
                                                                        String _substr = _value.ToString().Split(':')[1];
                                                                        if (_substr.Contains("bit"))
                                                                        {
                                                                            String _get = this.cConfig[_value.ToString().Split(':')[0]].ToString();
                                                                            String[] _returnsub = _substr.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                            Int16 _bit = Convert.ToInt16(_returnsub[1]);
                                                                            Int16 __bit = Convert.ToInt16(_get);
                                                                            __bit >>= _bit;
                                                                            if ((__bit & 1) > 0)
                                                                            {
                                                                                _ccheckBox.Checked = true;
#if WINDOWS7
                                                                                _ccheckBox.Image = Properties.Resources.warning_imageBMP;
                                                                                _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#else
                                                                                _ccheckBox.Image = Properties.Resources.warning_imageIco;
                                                                                _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#endif
                                                                                cPictureBox _cpictureBox = (cPictureBox)_ccheckBox.Tag;
                                                                                if (_cpictureBox.Status == false)
                                                                                {
                                                                                    _cpictureBox.Status = true;
                                                                                    this.BadStatus.Add(_cpictureBox);
                                                                                }
#if WINDOWS7
                                                                                _control.Text = _var["BadChannel:Channel %1 Preparing"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1]);
#else
                                                                                _control.Text = _var["BadChannel:Channel %1 Preparing"].Replace("%1", _control.Name.Split('@')[1]);
#endif
                                                                            }
                                                                            else
                                                                            {
                                                                                _ccheckBox.Checked = false;
                                                                                if (!_inputversion)
                                                                                {
#if WINDOWS7
                                                                                    _ccheckBox.Image = Properties.Resources.information_imageBMP;
                                                                                    _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#else
                                                                                    _ccheckBox.Image = Properties.Resources.information_imageIco;
                                                                                    _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#endif
                                                                                    cPictureBox _cpictureBox = (cPictureBox)_ccheckBox.Tag;
                                                                                    if (_cpictureBox.Status == true)
                                                                                    {
                                                                                        _cpictureBox.Status = false;
                                                                                        this.BadStatus.Remove(_cpictureBox);
                                                                                    }
#if WINDOWS7
                                                                                    _control.Text = _var["PrepareChannel:Prepare channel %1"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1]);
#else
                                                                                    _control.Text = _var["PrepareChannel:Prepare channel %1"].Replace("%1", _control.Name.Split('@')[1]);
#endif
                                                                                }
                                                                                else
                                                                                {
#if WINDOWS7
                                                                                    _ccheckBox.Image = Properties.Resources.warning_imageBMP;
                                                                                    _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#else
                                                                                    _ccheckBox.Image = Properties.Resources.warning_imageIco;
                                                                                    _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#endif
                                                                                    cPictureBox _cpictureBox = (cPictureBox)_ccheckBox.Tag;
                                                                                    if (_cpictureBox.Status == false)
                                                                                    {
                                                                                        _cpictureBox.Status = true;
                                                                                        this.BadStatus.Add(_cpictureBox);
                                                                                    }
#if WINDOWS7
                                                                                    _control.Text = _var["BadChannel:" + "内容が違います" + "_" +"先にファームウェアを更新してください。.Channel %1 Preparing"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1]);
#else
                                                                                    _control.Text = _var["BadChannel:" + "内容が違います" + "_" +"先にファームウェアを更新してください。.Channel %1 Preparing"].Replace("%1", _control.Name.Split('@')[1]);
#endif
                                                                                    this.Invoke(new Action(() => { this.warning_form.ShowMes1(_var["BadChannel:" + "内容が違います" + "_" +"先にファームウェアを更新してください。.Channel %1 Preparing"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1]), _var["BadChannel:" + "内容が違います" + "_" +"先にファームウェアを更新してください。.Channel %1 Preparing"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1])); }));
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                        }));
                                                    }
                                                    catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        cCheckBox _ccheckBox = (cCheckBox)_control;
                                                        var _var = this._Messages;
                                                        foreach (Dictionary<String, String> a in this.GroupMessages)
                                                        {
                                                            if (a.ContainsKey(_ccheckBoxcontrol.Key))
                                                            {
                                                                _var = a;
                                                                break;
                                                            }
                                                        }
                                                        Boolean _inputversion = false;
                                                        foreach (Dictionary<String, Dictionary<String, Object>> _ccomboBoxcontrols_ in (List<Dictionary<String, Dictionary<String, Object>>>)_controls["ComboBox"])
                                                        {
                                                            foreach (KeyValuePair<String, Dictionary<String, Object>> _ccomboBoxcontrol_ in _ccomboBoxcontrols_)
                                                            {
                                                                if (System.IO.File.Exists(Application.StartupPath + @"/files/add/cver_cord/" + this.Module_json.Info.Name + "/Ver" + Int32.Parse(cConfig["Version"].ToString()).ToString() + ".txt")
                                                                    && _ccheckBoxcontrol.Key.Contains(_ccomboBoxcontrol_.Key) == true && _ccheckBoxcontrol.Key.EndsWith("_InputReq_"))
                                                                {
                                                                    _ccheckBox.Checked = false;
                                                                    _inputversion = true;
                                                                }
                                                            }
                                                        }
                                                        if (_request == null || _request == 0xFFFFFFFF)
                                                        {
                                                            if (_value.ToString().Contains(":"))
                                                            {
                                                                String _substr = _value.ToString().Split(':')[1];
                                                                if (_substr.Contains("bit"))
                                                                {
                                                                    String _get = this.cConfig[_value.ToString().Split(':')[0]].ToString();
                                                                    String[] _returnsub = _substr.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                                    Int16 _bit = Convert.ToInt16(_returnsub[1]);
                                                                    Int16 __bit = Convert.ToInt16(_get);
                                                                    __bit >>= _bit;
                                                                    if ((__bit & 1) > 0)
                                                                    {
                                                                        _ccheckBox.Checked = true;
#if WINDOWS7
                                                                        _ccheckBox.Image = Properties.Resources.warning_imageBMP;
                                                                        _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#else
                                                                        _ccheckBox.Image = Properties.Resources.warning_imageIco;
                                                                        _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#endif
                                                                        cPictureBox _cpictureBox = (cPictureBox)_ccheckBox.Tag;
                                                                        if (_cpictureBox.Status == false)
                                                                        {
                                                                            _cpictureBox.Status = true;
                                                                            this.BadStatus.Add(_cpictureBox);
                                                                        }
#if WINDOWS7
                                                                        _control.Text = _var["BadChannel:Channel %1 Preparing"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1]);
#else
                                                                        _control.Text = _var["BadChannel:Channel %1 Preparing"].Replace("%1", _control.Name.Split('@')[1]);
#endif
                                                                    }
                                                                    else
                                                                    {
                                                                        _ccheckBox.Checked = false;
                                                                        if (!_inputversion)
                                                                        {
#if WINDOWS7
                                                                            _ccheckBox.Image = Properties.Resources.information_imageBMP;
                                                                            _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#else
                                                                            _ccheckBox.Image = Properties.Resources.information_imageIco;
                                                                            _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#endif
                                                                            cPictureBox _cpictureBox = (cPictureBox)_ccheckBox.Tag;
                                                                            if (_cpictureBox.Status == true)
                                                                            {
                                                                                _cpictureBox.Status = false;
                                                                                this.BadStatus.Remove(_cpictureBox);
                                                                            }
#if WINDOWS7
                                                                            _control.Text = _var["PrepareChannel:Prepare channel %1"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1]);
#else
                                                                            _control.Text = _var["PrepareChannel:Prepare channel %1"].Replace("%1", _control.Name.Split('@')[1]);
#endif
                                                                        }
                                                                        else
                                                                        {
#if WINDOWS7
                                                                            _ccheckBox.Image = Properties.Resources.warning_imageBMP;
                                                                            _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#else
                                                                            _ccheckBox.Image = Properties.Resources.warning_imageIco;
                                                                            _ccheckBox.ImageAlign = ContentAlignment.MiddleCenter;
#endif
                                                                            cPictureBox _cpictureBox = (cPictureBox)_ccheckBox.Tag;
                                                                            if (_cpictureBox.Status == false)
                                                                            {
                                                                                _cpictureBox.Status = true;
                                                                                this.BadStatus.Add(_cpictureBox);
                                                                            }
#if WINDOWS7
                                                                            _control.Text = _var["BadChannel:" + "内容が違います" + "_" +"先にファームウェアを更新してください。.Channel %1 Preparing"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1]);
#else
                                                                            _control.Text = _var["BadChannel:" + "内容が違います" + "_" +"先にファームウェアを更新してください。.Channel %1 Preparing"].Replace("%1", _control.Name.Split('@')[1]);
#endif
                                                                            this.Invoke(new Action(() => { this.warning_form.ShowMes1(_var["BadChannel:" + "内容が違います" + "_" +"先にファームウェアを更新してください。.Channel %1 Preparing"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1]), _var["BadChannel:" + "内容が違います" + "_" +"先にファームウェアを更新してください。.Channel %1 Preparing"].Replace("%1", _control.Name.Split(DELIMITERS_AT)[1])); }));
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case "ComboBox":
                        {
                            foreach (Dictionary<String, Dictionary<String, Object>> _ccomboBoxcontrols in (List<Dictionary<String, Dictionary<String, Object>>>)__control.Value)
                            {
                                foreach (KeyValuePair<String, Dictionary<String, Object>> _ccomboBoxcontrol in _ccomboBoxcontrols)
                                {
                                    Control _control;
                                    _ccomboBoxcontrol.Value.TryGetValue("Type", out Object _type);
                                    _ccomboBoxcontrol.Value.TryGetValue("Value", out Object _value);
                                    if (_type != null && _value != null)
                                    {
                                        if (_type.ToString() == "1")
                                        {
                                            if (this._Controls.TryGetValue(_ccomboBoxcontrol.Key, out _control))
                                            {
                                                if (_control.InvokeRequired == true && !_control.IsDisposed)
                                                {
                                                    try
                                                    {
                                                        _control.Invoke(new Action(() =>
                                                        {
                                                            try
                                                            {
                                                                cComboBox _ccomboBox = (cComboBox)_control;
                                                                var _var = this._Messages;
                                                                foreach (Dictionary<String, String> a in this.GroupMessages)
                                                                {
                                                                    if (a.ContainsKey(_ccomboBoxcontrol.Key))
                                                                    {
                                                                        _var = a;
                                                                        break;
                                                                    }
                                                                }
                                                                Boolean _inputversion = false;
                                                                foreach (Dictionary<String, Dictionary<String, Object>> _ccomboBoxcontrols_ in (List<Dictionary<String, Dictionary<String, Object>>>)_controls["ComboBox"])
                                                                {
                                                                    foreach (KeyValuePair<String, Dictionary<String, Object>> _ccomboBoxcontrol_ in _ccomboBoxcontrols_)
                                                                    {
                                                                        if (System.IO.File.Exists(Application.StartupPath + @"/files/add/cver_cord/" + this.Module_json.Info.Name + "/Ver" + Int32.Parse(cConfig["Version"].ToString()).ToString() + ".txt")
                                                                            && (_ccomboBoxcontrol.Key.Contains(_ccomboBoxcontrol_.Key) == true || _ccomboBoxcontrol.Key.EndsWith("_InputReq_")))
                                                                        {
                                                                            _ccomboBox.SelectedIndex = 0;
                                                                            _inputversion = true;
                                                                        }
                                                                    }
                                                                }
                                                                if (_request == null || _request == 0xFFFFFFFF)
                                                                {
                                                                    if (!_inputversion) { _ccomboBox.SelectedIndex = Convert.ToInt16(this.cConfig[_value.ToString()]); }
                                                                }
                                                            }
                                                            catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                        }));
                                                    }
                                                    catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        cComboBox _ccomboBox = (cComboBox)_control;
                                                        var _var = this._Messages;
                                                        foreach (Dictionary<String, String> a in this.GroupMessages)
                                                        {
                                                            if (a.ContainsKey(_ccomboBoxcontrol.Key))
                                                            {
                                                                _var = a;
                                                                break;
                                                            }
                                                        }
                                                        Boolean _inputversion = false;
                                                        foreach (Dictionary<String, Dictionary<String, Object>> _ccomboBoxcontrols_ in (List<Dictionary<String, Dictionary<String, Object>>>)_controls["ComboBox"])
                                                        {
                                                            foreach (KeyValuePair<String, Dictionary<String, Object>> _ccomboBoxcontrol_ in _ccomboBoxcontrols_)
                                                            {
                                                                if (System.IO.File.Exists(Application.StartupPath + @"/files/add/cver_cord/" + this.Module_json.Info.Name + "/Ver" + Int32.Parse(cConfig["Version"].ToString()).ToString() + ".txt")
                                                                    && (_ccomboBoxcontrol.Key.Contains(_ccomboBoxcontrol_.Key) == true || _ccomboBoxcontrol.Key.EndsWith("_InputReq_")))
                                                                {
                                                                    _ccomboBox.SelectedIndex = 0;
                                                                    _inputversion = true;
                                                                }
                                                            }
                                                        }
                                                        if (_request == null || _request == 0xFFFFFFFF)
                                                        {
                                                            if (!_inputversion) { _ccomboBox.SelectedIndex = Convert.ToInt16(this.cConfig[_value.ToString()]); }
                                                        }
                                                    }
                                                    catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case "TextBox":
                        {
                            foreach (Dictionary<String, Dictionary<String, Object>> _ctextBoxcontrols in (List<Dictionary<String, Dictionary<String, Object>>>)__control.Value)
                            {
                                foreach (KeyValuePair<String, Dictionary<String, Object>> _ctextBoxcontrol in _ctextBoxcontrols)
                                {
                                    Control _control;
                                    _ctextBoxcontrol.Value.TryGetValue("Type", out Object _type);
                                    _ctextBoxcontrol.Value.TryGetValue("Value", out Object _value);
                                    if (_type != null && _value != null && (_type.ToString() == "1" || _type.ToString() == "5"))
                                    {
                                        if (this._Controls.TryGetValue(_ctextBoxcontrol.Key, out _control))
                                        {
                                            bool _is_Invoke_Required_ = false;
                                            if (_control.InvokeRequired == true && !_control.IsDisposed)
                                            {
                                                _is_Invoke_Required_ = true;
                                            }
                                            if (_is_Invoke_Required_ == false)
                                            {
                                                try
                                                {
                                                    cTextBox _ctextBox = (cTextBox)_control;
                                                    var _var = this._Messages;
                                                    foreach (Dictionary<String, String> a in this.GroupMessages)
                                                    {
                                                        if (a.ContainsKey(_ctextBoxcontrol.Key))
                                                        {
                                                            _var = a;
                                                            break;
                                                        }
                                                    }
                                                    Int64 _bit;
                                                    if (_value.ToString().Contains("Bit:"))
                                                    {
                                                        _bit = Convert.ToInt64(this.cConfig[_value.ToString().Substring(4)].ToString());
                                                    }
                                                    else
                                                    {
                                                        _ctextBox.Text = this.cConfig[_value.ToString()].ToString();
                                                        continue;
                                                    }
                                                    switch (_ctextBox.BitMode)
                                                    {
                                                        case "8":
                                                            {
                                                                _bit = (_bit >> (2 * _ctextBox.ParaMode) & 0xFF);
                                                                break;
                                                            }
                                                        case "16":
                                                            {
                                                                _bit = (_bit >> (4 * _ctextBox.ParaMode) & 0xFFFF);
                                                                break;
                                                            }
                                                    }
                                                    _ctextBox.Text = _bit.ToString(_ctextBox.Form);
                                                }
                                                catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case "Label":
                        {
                            foreach (Dictionary<String, Dictionary<String, Object>> _clabelcontrols in (List<Dictionary<String, Dictionary<String, Object>>>)__control.Value)
                            {
                                foreach (KeyValuePair<String, Dictionary<String, Object>> _clabelcontrol in _clabelcontrols)
                                {
                                    Control _control;
                                    _clabelcontrol.Value.TryGetValue("Type", out Object _type);
                                    _clabelcontrol.Value.TryGetValue("Value", out Object _value);
                                    if (_type != null && _value != null && (_type.ToString() == "1" || _type.ToString() == "5"))
                                    {
                                        if (this._Controls.TryGetValue(_clabelcontrol.Key, out _control))
                                        {
                                            bool _is_Invoke_Required_ = false;
                                            if (_control.InvokeRequired == true && !_control.IsDisposed)
                                            {
                                                _is_Invoke_Required_ = true;
                                            }
                                            if (_is_Invoke_Required_ == false)
                                            {
                                                try
                                                {
                                                    cLabel _clabel = (cLabel)_control;
                                                    var _var = this._Messages;
                                                    foreach (Dictionary<String, String> a in this.GroupMessages)
                                                    {
                                                        if (a.ContainsKey(_clabelcontrol.Key))
                                                        {
                                                            _var = a;
                                                            break;
                                                        }
                                                    }
                                                    Int64 _bit;
                                                    if (_value.ToString().Contains("Bit:"))
                                                    {
                                                        _bit = Convert.ToInt64(this.cConfig[_value.ToString().Substring(4)].ToString());
                                                    }
                                                    else
                                                    {
                                                        _clabel.Text = this.cConfig[_value.ToString()].ToString();
                                                        continue;
                                                    }
                                                    switch (_clabel.BitMode)
                                                    {
                                                        case "8":
                                                            {
                                                                _bit = (_bit >> (2 * _clabel.ParaMode) & 0xFF);
                                                                break;
                                                            }
                                                        case "16":
                                                            {
                                                                _bit = (_bit >> (4 * _clabel.ParaMode) & 0xFFFF);
                                                                break;
                                                            }
                                                    }
                                                    _clabel.Text = _bit.ToString(_clabel.Form);
                                                }
                                                catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case "NumericUpDown":
                        {
                            foreach (Dictionary<String, Dictionary<String, Object>> _cnumericUpDowncontrols in (List<Dictionary<String, Dictionary<String, Object>>>)__control.Value)
                            {
                                foreach (KeyValuePair<String, Dictionary<String, Object>> _cnumericUpDowncontrol in _cnumericUpDowncontrols)
                                {
                                    Control _control;
                                    _cnumericUpDowncontrol.Value.TryGetValue("Type", out Object _type);
                                    _cnumericUpDowncontrol.Value.TryGetValue("Value", out Object _value);
                                    if (_type != null && _value != null)
                                    {
                                        if (_type.ToString() == "5" || (_type.ToString() == "1" && this.cConfig["Protocol"].ToString() == "UDP"
                                            && (this.Module_json.Info.Name == "AX5403" || this.Module_json.Info.Name == "AX5409")))
                                        {
                                            if (this._Controls.TryGetValue(_cnumericUpDowncontrol.Key, out _control))
                                            {
                                                if (_control.InvokeRequired == true && !_control.IsDisposed)
                                                {
                                                    try
                                                    {
                                                        _control.Invoke(new Action(() =>
                                                        {
                                                            try
                                                            {
                                                                cNumericUpDown _cnumericUpDown = (cNumericUpDown)_control;
                                                                if (_value.ToString().Contains("Bit:"))
                                                                {
                                                                    if (!(this.Module_json.Info.Name == "AX5409" && this.cConfig["Protocol"].ToString() == "UDP" && _value.ToString() == "Bit:OnTimeline@102_10"))
                                                                        if (_cnumericUpDown.DecimalPlaces >= 1)
                                                                        {
                                                                            Int64 _get = Convert.ToInt64(this.cConfig[_value.ToString().Substring(4)]);
                                                                            decimal _set = Convert.ToDecimal(_get);
                                                                            switch (_cnumericUpDown.DecimalPlaces)
                                                                            {
                                                                                case 2:
                                                                                    {
                                                                                        _set /= 100;
                                                                                        _cnumericUpDown.Value = _set;
                                                                                        break;
                                                                                    }
                                                                            }
                                                                        }
                                                                        else { _cnumericUpDown.Value = Convert.ToDecimal(Convert.ToInt64(this.cConfig[_value.ToString().Substring(4)])); }
                                                                }
                                                                else
                                                                {
                                                                    if (_cnumericUpDown.DecimalPlaces >= 1)
                                                                    {
                                                                        Int64 _get = Convert.ToInt64(this.cConfig[_value.ToString()]);
                                                                        decimal _set = Convert.ToDecimal(_get);
                                                                        switch (_cnumericUpDown.DecimalPlaces)
                                                                        {
                                                                            case 2:
                                                                                {
                                                                                    _set /= 100;
                                                                                    _cnumericUpDown.Value = _set;
                                                                                    break;
                                                                                }
                                                                        }
                                                                    }
                                                                    else { _cnumericUpDown.Value = Convert.ToDecimal(Convert.ToInt64(this.cConfig[_value.ToString()])); }
                                                                }
                                                            }
                                                            catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                        }));
                                                    }
                                                    catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        cNumericUpDown _cnumericUpDown = (cNumericUpDown)_control;
                                                        if (_value.ToString().Contains("Bit:"))
                                                        {
                                                            if (!(this.Module_json.Info.Name == "AX5409" && this.cConfig["Protocol"].ToString() == "UDP" && _value.ToString() == "Bit:OnTimeline@102_10"))
                                                                if (_cnumericUpDown.DecimalPlaces >= 1)
                                                                {
                                                                    Int64 _get = Convert.ToInt64(this.cConfig[_value.ToString().Substring(4)]);
                                                                    decimal _set = Convert.ToDecimal(_get);
                                                                    switch (_cnumericUpDown.DecimalPlaces)
                                                                    {
                                                                        case 2:
                                                                            {
                                                                                _set /= 100;
                                                                                _cnumericUpDown.Value = _set;
                                                                                break;
                                                                            }
                                                                    }
                                                                }
                                                                else { _cnumericUpDown.Value = Convert.ToDecimal(Convert.ToInt64(this.cConfig[_value.ToString().Substring(4)])); }
                                                        }
                                                        else
                                                        {
                                                            if (_cnumericUpDown.DecimalPlaces >= 1)
                                                            {
                                                                Int64 _get = Convert.ToInt64(this.cConfig[_value.ToString()]);
                                                                decimal _set = Convert.ToDecimal(_get);
                                                                switch (_cnumericUpDown.DecimalPlaces)
                                                                {
                                                                    case 2:
                                                                        {
                                                                            _set /= 100;
                                                                            _cnumericUpDown.Value = _set;
                                                                            break;
                                                                        }
                                                                }
                                                            }
                                                            else { _cnumericUpDown.Value = Convert.ToDecimal(Convert.ToInt64(this.cConfig[_value.ToString()])); }
                                                        }
                                                    }
                                                    catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case "PictureBox":
                        {
                            DebugForm.WriteLineTime(_controls["PictureBox"].ToString());
                            foreach (Dictionary<String, Dictionary<String, Object>> _cpictureBoxcontrols in (List<Dictionary<String, Dictionary<String, Object>>>)__control.Value)
                            {
                                foreach (KeyValuePair<String, Dictionary<String, Object>> _cpictureBoxcontrol in _cpictureBoxcontrols)
                                {
                                    Control _control;
                                    _cpictureBoxcontrol.Value.TryGetValue("Type", out Object _type);
                                    _cpictureBoxcontrol.Value.TryGetValue("Value", out Object _value);
                                    if (_type != null && _value != null && (_type.ToString() == "1" || _type.ToString() == "2" || _type.ToString() == "5"))
                                    {
                                        if (this._Controls.TryGetValue(_cpictureBoxcontrol.Key, out _control))
                                        {
                                            if (_control.InvokeRequired == true && !_control.IsDisposed)
                                            {
                                                try
                                                {
                                                    _control.Invoke(new Action(() =>
                                                    {
                                                        try
                                                        {
                                                            cPictureBox _cpictureBox = (cPictureBox)_control;
                                                            if (_value.ToString().Contains("Bit:32b")) { _cpictureBox.Status = false; return; }
                                                            String _get = this.cConfig[_value.ToString().Split(':')[1]].ToString();
                                                            String[] _returnsub = _value.ToString().Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                            Int16 _bit = Convert.ToInt16(_returnsub[1]);
                                                            Int16 __bit = Convert.ToInt16(_get);
                                                            __bit >>= _bit;
                                                            if ((__bit & 1) > 0) { _cpictureBox.Status = true; } else { _cpictureBox.Status = false; }
                                                        }
                                                        catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                                    }));
                                                }
                                                catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    cPictureBox _cpictureBox = (cPictureBox)_control;
                                                    if (_value.ToString().Contains("Bit:32b")) { _cpictureBox.Status = false; continue; }
                                                    String _get = this.cConfig[_value.ToString().Split(':')[1]].ToString();
                                                    String[] _returnsub = _value.ToString().Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                                                    Int16 _bit = Convert.ToInt16(_returnsub[1]);
                                                    Int16 __bit = Convert.ToInt16(_get);
                                                    __bit >>= _bit;
                                                    if ((__bit & 1) > 0) { _cpictureBox.Status = true; } else { _cpictureBox.Status = false; }
                                                }
                                                catch (Exception ex) { DebugForm.WriteLineTime(ex.Message); }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }
            }
        }
    }
}
