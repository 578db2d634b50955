/*
 * Runs a module's start-up sequence on this form. If the module JSON has an Initialize section,
 * the code builds device commands from its SendRecvCmds entries and sends each one through
 * ModuleClient over serial or Ethernet. Meanwhile a 500 ms WinForms timer polls
 * ModuleClient.RecvResponse and advances load_cpb, and when the bar reaches its maximum the timer
 * removes the loading panel and sets Is_Loading_Finish, Is_Event_Enable and CloseButton.
 * Set_Events binds events named in the UI JSON to this form's methods by reflection, and Encrypt
 * turns a string into Base64 AES ciphertext.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WelvaTro.Properties;
using Newtonsoft.Json.Linq;
using NCalc;
using System.Security.Cryptography;
using Newtonsoft.Json;
using WeifenLuo.WinFormsUI.Docking;
namespace WelvaTro
{
    public partial class IOForm : DockContent
    {
        public void InitModule()
        {
            // Event handling stays off from here until one of the completion paths below turns it
            // back on.
            Is_Event_Enable = false;
            // A module with no Initialize section has nothing to send, so the loading bar and
            // panel are taken down at once. Each removal goes through Invoke when called off the
            // UI thread.
            if (Module_json.Info.Initialize == null)
            {
                if (loading_pl.InvokeRequired)
                {
                    loading_pl.Invoke((Action)(() =>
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
                    Invoke((Action)(() =>
                    {
                        Controls.Remove(loading_pl);
                    }));
                }
                else
                {
                    Controls.Remove(loading_pl);
                }

                Is_Loading_Finish = true;
                CloseButton = true;
                return;
            }
            // initCommands maps each built command string to the CMDs entry it came from. The
            // reply callbacks and the progress maximum both depend on it, so it is reset on every
            // call.
            initReplyCount = 0;
            initCommands = new Dictionary<string, JSON_Interpreter.CMDs>();
            System.Windows.Forms.Timer loadingpaint_tm = new System.Windows.Forms.Timer();
            loadingpaint_tm.Interval = 500;
            // Each tick counts at most one response. The tick awaits RecvResponse and adds one to
            // a local copy of the bar value when it returns true. With Maximum 3 and a true result
            // on every tick, the third tick reaches 3, so loading ends about 1.5 s after the timer
            // starts.
            loadingpaint_tm.Tick += async delegate
            {
                if (load_cpb.Value < load_cpb.Maximum)
                {
                    int t = load_cpb.Value;
                    if (await ModuleClient.RecvResponse())
                    {
                        t++;
                    }

                    // Reaching the maximum ends polling. The timer stops first so no later tick
                    // runs this teardown again, then the bar and panel are removed and the form is
                    // released for events and closing.
                    if (t == load_cpb.Maximum)
                    {
                        loadingpaint_tm.Stop();
                        if (load_cpb.InvokeRequired)
                        {
                            load_cpb.Invoke((Action)(() =>
                            {
                                load_cpb.Value = t;
                            }));
                        }

                        if (loading_pl.InvokeRequired)
                        {
                            loading_pl.Invoke((Action)(() =>
                            {
                                loading_pl.Controls.Remove(load_cpb);
                            }));
                        }
                        else
                        {
                            loading_pl.Controls.Remove(load_cpb);
                        }

                        if (this.InvokeRequired)
                        {
                            this.Invoke((Action)(() =>
                            {
                                Controls.Remove(loading_pl);
                            }));
                        }
                        else
                        {
                            Controls.Remove(loading_pl);
                        }

                        Is_Loading_Finish = true;
                        Is_Event_Enable = true;
                        CloseButton = true;
                    }
                    else
                    {
                        if (load_cpb.InvokeRequired)
                        {
                            load_cpb.Invoke((Action)(() =>
                            {
                                load_cpb.Value = t;
                            }));
                        }
                        else
                        {
                            load_cpb.Value = t;
                        }
                    }
                }
                else
                {
                    loadingpaint_tm.Stop();
                    if (loading_pl.InvokeRequired)
                    {
                        loading_pl.Invoke((Action)(() =>
                        {
                            loading_pl.Controls.Remove(load_cpb);
                        }));
                    }
                    else
                    {
                        loading_pl.Controls.Remove(load_cpb);
                    }

                    if (this.InvokeRequired)
                    {
                        this.Invoke((Action)(() =>
                        {
                            Controls.Remove(loading_pl);
                        }));
                    }
                    else
                    {
                        Controls.Remove(loading_pl);
                    }

                    Is_Loading_Finish = true;
                    Is_Event_Enable = true;
                    CloseButton = true;
                }
            };
            loadingpaint_tm.Start();
            //Inital
            if (cConfig["Interface"].ToString().Contains("COM"))
            {
                // The COM and Ethernet branches build commands in the same way. Each Parameters
                // entry is a dictionary whose first key must be "Para", naming the placeholder.
                // Its second key picks the value: "Current" reads cConfig under the named key,
                // "Control" reads the named control in _Controls, and "Input" takes the literal
                // stored under "Input". Entries with fewer than two keys are ignored.
                foreach (var t in Module_json.Info.Initialize.APIs)
                {
                    if (t.Name == "SendRecvCmds")
                    {
                        foreach (var c in t.CMDs)
                        {
                            var cmdname = c.Name;
                            Dictionary<string, string> inputpara = new Dictionary<string, string>();
                            foreach (var p in c.Parameters)
                            {
                                if (p.Count > 0)
                                {
                                    if (p.ElementAt(0).Key == "Para")
                                    {
                                        if (p.Count > 1)
                                        {
                                            string _control = p.ElementAt(1).Value.ToString();
                                            if (p.ElementAt(1).Key == "Current")
                                            {
                                                inputpara[p["Para"].ToString()] = cConfig[_control].ToString();
                                            }
                                            else if (p.ElementAt(1).Key == "Control")
                                            {
                                                // A combo box contributes the Code of its selected
                                                // item as uppercase hex, at least two digits. A Code
                                                // of 10 becomes "0A" and 300 becomes "12C".
                                                if (_Controls[_control] is cComboBox)
                                                {
                                                    inputpara[p["Para"].ToString()] = ((cComboBoxItem)(_Controls[_control] as cComboBox).SelectedItem).Code.ToString("X2");
                                                }

                                                if (_Controls[_control] is cTextBox)
                                                {
                                                    // The text box is read as a decimal number before
                                                    // the hex conversion, so "12" is sent as "0C". Text
                                                    // that is no number sets no parameter, so its
                                                    // placeholder stays in the command, as for a
                                                    // value out of range.
                                                    if (int.TryParse((_Controls[_control] as cTextBox).Text, out int number))
                                                    {
                                                        inputpara[p["Para"].ToString()] = number.ToString("X2");
                                                    }
                                                }

                                                // The numeric value is truncated to int before the
                                                // hex conversion, so 12.7 is sent as "0C".
                                                if (_Controls[_control] is cNumericUpDown)
                                                {
                                                    inputpara[p["Para"].ToString()] = ((int)(_Controls[_control] as cNumericUpDown).Value).ToString("X2");
                                                }
                                            }
                                            else if (p.ElementAt(1).Key == "Input")
                                            {
                                                inputpara[p["Para"].ToString()] = p["Input"].ToString();
                                            }
                                        }
                                    }
                                }
                            }
                            // A null or empty build result is dropped. If two CMDs entries build
                            // the same string, only the first is kept, so that command is sent
                            // once.
                            string returnMessage = Module_json.Info.Command.BuildCommand(cConfig["Protocol"].ToString(), c.Name, inputpara);
                            if (!string.IsNullOrEmpty(returnMessage))
                            {
                                if (!initCommands.Keys.Contains(returnMessage))
                                {
                                    initCommands.Add(returnMessage, c);
                                }
                            }
                        }
                    }
                    else if (t.Name == "SetControls")
                    {
                        // SetControls entries are handled in their place in the APIs list, between
                        // the command entries around them.
                        SetControls(t.Controls, null);
                    }
                }

                if (initCommands.Count != 0)
                {
                    // The bar's maximum is the number of distinct commands, so loading finishes
                    // after that many successful RecvResponse calls.
                    load_cpb.Maximum = initCommands.Count;
                    // The foreach variable is fresh on each pass, so each callback keeps its own
                    // command and CMDs pair.
                    foreach (var _cmd_ in initCommands)
                    {
                        // Each command goes out as its own SendCOM line with the serial settings
                        // from cConfig and /Retry:3. HandleInitReply handles the reply to this command, and
                        // _cmd_ ties it back to its CMDs entry.
                        ModuleClient.SendData("SendCOM " + string.Format("/COM:{0} ", cConfig["COM"]) + string.Format("/Pro:{0} ", cConfig["Protocol"]) + string.Format("/Par:{0} ", cConfig["Parity"]) + string.Format("/Bau:{0} ", cConfig["BaudRate"]) + string.Format("/Add:{0} ", cConfig["Address"]) + "/Retry:3 " + "/Cmd:" + _cmd_.Key + "\n", (resMessage) =>
                        {
                            HandleInitReply(resMessage, _cmd_);
                        });
                    }
                }
                else
                {
                    // With nothing to send, only the flags are set here. CloseButton and the
                    // loading panel are left to the timer.
                    Is_Loading_Finish = true;
                    Is_Event_Enable = true;
                }
            }
            else if (cConfig["Interface"].ToString().Contains("Ethernet"))
            {
                // An interface string containing both "COM" and "Ethernet" takes the COM branch,
                // because that test runs first.
                foreach (var t in Module_json.Info.Initialize.APIs)
                {
                    if (t.Name == "SendRecvCmds")
                    {
                        foreach (var c in t.CMDs)
                        {
                            var cmdname = c.Name;
                            Dictionary<string, string> inputpara = new Dictionary<string, string>();
                            foreach (var p in c.Parameters)
                            {
                                if (p.Count > 0)
                                {
                                    if (p.ElementAt(0).Key == "Para")
                                    {
                                        if (p.Count > 1)
                                        {
                                            string _control = p.ElementAt(1).Value.ToString();
                                            if (p.ElementAt(1).Key == "Current")
                                            {
                                                inputpara[p["Para"].ToString()] = cConfig[_control].ToString();
                                            }
                                            else if (p.ElementAt(1).Key == "Control")
                                            {
                                                if (_Controls[_control] is cComboBox)
                                                {
                                                    inputpara[p["Para"].ToString()] = ((cComboBoxItem)(_Controls[_control] as cComboBox).SelectedItem).Code.ToString("X2");
                                                }

                                                if (_Controls[_control] is cTextBox)
                                                {
                                                    if (int.TryParse((_Controls[_control] as cTextBox).Text, out int number))
                                                    {
                                                        inputpara[p["Para"].ToString()] = number.ToString("X2");
                                                    }
                                                }

                                                if (_Controls[_control] is cNumericUpDown)
                                                {
                                                    inputpara[p["Para"].ToString()] = ((int)(_Controls[_control] as cNumericUpDown).Value).ToString("X2");
                                                }
                                            }
                                            else if (p.ElementAt(1).Key == "Input")
                                            {
                                                inputpara[p["Para"].ToString()] = p["Input"].ToString();
                                            }
                                        }
                                    }
                                }
                            }
                            string returnMessage = Module_json.Info.Command.BuildCommand(cConfig["Protocol"].ToString(), c.Name, inputpara);
                            // Same rule as the COM branch: empty results and repeated command
                            // strings are skipped.
                            if (!string.IsNullOrEmpty(returnMessage) && !initCommands.Keys.Contains(returnMessage))
                                initCommands.Add(returnMessage, c);
                        }
                    }
                    else if (t.Name == "SetControls")
                    {
                        SetControls(t.Controls, null);
                    }
                }

                if (initCommands.Count != 0)
                {
                    // Commands go out only when Is_SameSubnet holds. Otherwise nothing is sent and
                    // the flags are set here, as when there are no commands.
                    if (Is_SameSubnet)
                    {
                        load_cpb.Maximum = initCommands.Count;
                        foreach (var _cmd_ in initCommands)
                        {
                            // The line carries this side's address from MyIP and MyPort as /cIP
                            // and /cPort, and the device's address from IP and Port as /sIP and
                            // /sPort. Unlike the serial line, it has no /Retry option and ends
                            // with a space before the newline.
                            ModuleClient.SendData("SendEthernet " + string.Format("/cIP:{0} ", cConfig["MyIP"]) + string.Format("/cPort:{0} ", cConfig["MyPort"]) + string.Format("/sIP:{0} ", cConfig["IP"]) + string.Format("/sPort:{0} ", cConfig["Port"]) + string.Format("/Pro:{0} ", cConfig["Protocol"]) + "/Cmd:" + _cmd_.Key + " \n", (resMessage) =>
                            {
                                HandleInitReply(resMessage, _cmd_);
                            });
                        }
                    }
                    else
                    {
                        Is_Loading_Finish = true;
                        Is_Event_Enable = true;
                    }
                }
                else
                {
                    Is_Loading_Finish = true;
                    Is_Event_Enable = true;
                }
            }
        }

        /// <summary>
        /// Binds the events listed in the JSON UI description to public methods of this form, by
        /// name and through reflection. Entries without a name, controls missing from _Controls,
        /// or null there, are skipped.
        /// </summary>
        private void Set_Events(JSON_Interpreter minfo)
        {
            foreach (var e in minfo.Info.UI.Controls)
            {
                Control control;
                if (!String.IsNullOrEmpty(e.Name) && _Controls.TryGetValue(e.Name, out control))
                {
                    if (control != null)
                    {
                        if (e.Events.Count > 0)
                        {
                            foreach (var _e in e.Events)
                            {
                                Type t = control.GetType();
                                // Tag is overwritten for each event, so a control with several
                                // events keeps the APIs of the last one.
                                control.Tag = _e.APIs;
                                // GetMethod(string) finds only public methods. An unknown method
                                // name skips the event without error, but several overloads with
                                // that name throw AmbiguousMatchException.
                                var methodobj = this.GetType().GetMethod(_e.Method);
                                if (methodobj != null)
                                {
                                    // An event name the control lacks makes GetEvent return null,
                                    // and the EventHandlerType access then throws. A method whose
                                    // signature doesn't fit the handler type makes CreateDelegate
                                    // throw.
                                    Delegate d = Delegate.CreateDelegate(t.GetEvent(_e.Event).EventHandlerType, this, methodobj);
                                    control.GetType().GetEvent(_e.Event).AddEventHandler(control, d);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Aes.Create defaults to CBC mode with PKCS7 padding. The Key setter accepts only 16, 24
        /// or 32 bytes and the IV setter only 16 bytes; other lengths throw.
        /// </summary>
        private static string Encrypt(string plainText, byte[] Key, byte[] IV)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;
                // 暗号化基準情報の生成
                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    using (var sw = new StreamWriter(cs))
                    {
                        // StreamWriter encodes the text as UTF-8 without a byte-order mark. Five
                        // ASCII characters give 5 bytes, which pad to one 16-byte block, which is
                        // 24 Base64 characters.
                        sw.Write(plainText);
                    }
                    // The read happens after the writer and CryptoStream are disposed, because
                    // only that flushes the final padded block into ms. ToArray still works on the
                    // closed MemoryStream.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// The components container is disposed only on an explicit Dispose call, not from a
        /// finalizer. The base class then releases the rest of the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets font-based scaling for a 6 by 12 font and an 800 by 450 client area. Layout is
        /// suspended during the changes and resumed without forcing a layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Name = "IOForm";
            Text = "IOForm";
            ResumeLayout(false);
        }
    }
}
