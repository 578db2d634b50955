using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using static WelvaTro.JSON_Interpreter;

using WeifenLuo.WinFormsUI.Docking;


namespace WelvaTro
{
    public partial class IOForm : DockContent
    {
        public override string Text { set { cFont.SetControlsFont(Controls, new Font("MS UI Gothic", 9F)); base.Text = value; } get { return base.Text; } }
        /// <summary>
        /// Shown once loading has ended when a reply to an Initialize command failed.
        /// </summary>
        private void _Func_Dialog_Invalid_Register()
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
                label.Text = this.TabText.Substring(0, this.TabText.IndexOf(':')) + ": " + LanguageManager.Translate("Warning/Message1:Response data mismatch!", "English:en");
                thisForm.Controls.Add(label);
                Label label1 = new Label();
                label1.Width = thisForm.ClientSize.Width - 40;
                label1.AutoSize = false;
                label1.Location = new System.Drawing.Point(label.Height, label.Height * 2 + 12);
                label1.Text = this.TabText.Substring(0, this.TabText.IndexOf(':')) + ": " + LanguageManager.Translate("Warning/Message2:Please check the Detail.", "English:en");
                thisForm.Controls.Add(label1);
                Button button = new Button();
                button.Width = label.Height * 2;
                button.Height = label.Height;
                button.Location = new System.Drawing.Point(((thisForm.ClientSize.Width - button.Width) / 2), label.Height * 3 + 12);
                button.Text = LanguageManager.Translate("OK:OK", "English:en");
                button.Click += new EventHandler((sender1, e1) =>
                {
                    thisForm.Close();
                });
                thisForm.Controls.Add(button);
                thisForm.ShowDialog();
            }
            DetailForm.Open();
        }

        /// <summary>
        /// Shown once loading has ended when the module reported a version of 0 or less.
        /// </summary>
        private void _Func_Dialog_Version_Invalid()
        {
            cMessageBox.Show(this.TabText.Substring(0, this.TabText.IndexOf(':')) + ": " + LanguageManager.Translate("Warning/Message3:Invalid module version!", "English:en"), "WARNING!", LanguageManager.Translate("OK:OK", "English:en"));
        }

        /// <summary>
        /// Runs on the UI thread when the kernel could not connect to the module: the tab leaves
        /// its loading state, as when the module file does not load, and can be closed.
        /// </summary>
        private void _Func_Leave_Loading()
        {
            loading_pl.Controls.Remove(load_cpb);
            Controls.Remove(loading_pl);
            CloseButton = true;
        }

        /// <summary>
        /// Applies each entry's Properties to the control it names and runs its CMDs, with
        /// _sender (the control whose event called this, or null) marked by the replies. An entry
        /// with a Condition is applied only when that expression, evaluated over the form's
        /// controls, is true.
        /// </summary>
        public void SetControls(List<Controls> _controls, Control _sender = null)
        {
            if (_controls == null) return;
            foreach (Controls _entry in _controls)
            {
                if (!String.IsNullOrEmpty(_entry.Condition))
                {
                    Expression_Function _condition = new Expression_Function(_entry.Condition);
                    _condition.SetParametersfromControls(_Controls);
                    if (!Convert.ToBoolean(_condition.ReturnObject())) continue;
                }
                Control _control;
                if (_entry.Properties != null && _Controls.TryGetValue(_entry.Name ?? "", out _control) && _control != null)
                {
                    Action _apply = () =>
                    {
                        foreach (Dictionary<String, Object> _properties in _entry.Properties)
                        {
                            foreach (KeyValuePair<String, Object> _property in _properties)
                            {
                                PropertyInfo _info = _control.GetType().GetProperty(_property.Key);
                                if (_info != null && _info.CanWrite)
                                {
                                    object _value = ConvertValue(_property.Value, _info.PropertyType);
                                    if (_value != null)
                                    {
                                        _info.SetValue(_control, _value, null);
                                    }
                                }
                            }
                        }
                    };
                    if (_control.InvokeRequired) _control.Invoke(_apply); else _apply();
                }
                if (_entry.CMDs != null && _entry.CMDs.Count > 0)
                {
                    SendRecvCmds(_entry.CMDs, _sender);
                }
            }
        }
    }
}
