/*
 * Runs the actions attached to a form control whenever one of its wired events fires. Each
 * control's Tag holds a list of named actions, which are walked in order. Names that match an
 * instance method on the form go to SendRecvCmds, UDPSearch or SetControls. Other names are
 * handled inline: opening the module's web page, updating firmware over Ethernet, saving a list
 * view's checked rows to JSON, loading them back, sending them to the module and re-running
 * InitModule. Settings come from cConfig, and replies arrive in callbacks passed to
 * ModuleClient.SendData. Results go to DetailForm, DebugForm and MessageForm popups. A load must
 * come before a restore, because the load leaves the dictionary in the list view's Tag that the
 * restore checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using WeifenLuo.WinFormsUI.Docking;
using static WelvaTro.JSON_Interpreter;
using WelvaTro;

namespace WelvaTro
{
    public partial class IOForm : DockContent
    {
        /// <summary>
        /// Shared handler for every configured control: it runs the actions listed in the sender's
        /// Tag, by name.
        /// </summary>
        public void OnEvent(object sender, EventArgs e)
        {
            // Disabled controls trigger nothing, even if the event still fires.
            if (((Control)sender).Enabled)
            {
                // The sender's Tag must be a List<APIs>, or this cast throws. Its actions run in
                // list order, and an action that returns early stops the rest.
                foreach (APIs apiinfo in (List<APIs>)((Control)sender).Tag)
                {
                    // Only names with no instance method of that name on this form reach the else
                    // branch below. Adding a method named like one of those actions would move it
                    // into this branch, where no case matches it and nothing runs.
                    if (GetType().GetMethod(apiinfo.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
                    {
                        // Reflection only decides which group of tests a name reaches. Within this
                        // group the name is matched exactly against three strings, so a name that
                        // finds some other method on the form passes the reflection test, matches
                        // none of the three and is skipped without any log line or popup.
                        if (apiinfo.Name == "SendRecvCmds")
                        {
                            // SendRecvCmds and UDPSearch wait until loading is finished and events
                            // are enabled. SetControls runs regardless, so control state can be
                            // changed during loading.
                            if (this.Is_Loading_Finish & this.Is_Event_Enable)
                            {
                                // The action's own CMDs list and the control that raised the event
                                // are both passed on. What SendRecvCmds sends and how it reports
                                // replies is decided inside that method, not here. If the gate is
                                // closed the action is dropped, not queued, so an event fired
                                // during loading is lost.
                                this.SendRecvCmds(apiinfo.CMDs, (Control)sender);
                            }
                        }
                        else if (apiinfo.Name == "UDPSearch")
                        {
                            // The single & on two bools evaluates both operands. For plain flag
                            // reads the result is the same as &&: both must be true before the
                            // search starts. An event while either flag is false does nothing for
                            // this action, and the loop moves on to the next entry.
                            if (this.Is_Loading_Finish & this.Is_Event_Enable)
                            {
                                // UDPSearch receives the same pair of arguments as SendRecvCmds:
                                // the action's CMDs and the sending control.
                                this.UDPSearch(apiinfo.CMDs, (Control)sender);
                            }
                        }
                        else if (apiinfo.Name == "SetControls")
                        {
                            // This action is driven by the action's Controls entries, not by its
                            // CMDs. The sender is passed too, so the called method can refer back
                            // to the control that fired.
                            this.SetControls(apiinfo.Controls, (Control)sender);
                        }
                    }
                    else
                    {
                        // From here on each action name is compared to a fixed string in turn. A
                        // Tag entry whose name matches none of them falls through every test and
                        // produces nothing, not even a log line.
                        if (apiinfo.Name == "OpenURL")
                        {
                            // The web page, firmware update and Ethernet commands all require the
                            // module to share a subnet with this PC; otherwise one error line goes
                            // to the detail log.
                            if (this.Is_SameSubnet)
                            {
                                // With UseShellExecute the URL opens in the default browser. The
                                // address is the module IP from cConfig, over plain http at the
                                // root path.
                                Process.Start(new ProcessStartInfo()
                                {
                                    FileName = "http://" + cConfig["IP"].ToString() + "/",
                                    UseShellExecute = true,
                                });
                            }
                            else
                            {
                                // The entry follows the detail log's '_'-separated layout. The
                                // fields are the tab text, '--' for both command and record,
                                // 'ERROR' as the result, and the localized subnet message last.
                                // That lets this failure sit in the same columns as real command
                                // results.
                                DetailForm.Add(TabText + "_--_--_ERROR_" + LanguageManager.DefaultMessages["_Not_Same_Subnet_"].GetString());
                            }
                        }
                        else if (apiinfo.Name == "UpdateFirmware")
                        {
                            // Firmware update is offered only over Ethernet; on a COM interface
                            // this action does nothing.
                            if (cConfig["Interface"].ToString().Contains("Ethernet"))
                            {
                                // The interface test comes first. So a module on a COM interface
                                // never reaches this subnet test and gets no subnet error line,
                                // only silence.
                                if (this.Is_SameSubnet)
                                {
                                    // ET-7200 and ET-7000 take an archive that is extracted here
                                    // and sent as a folder path. ET-2200 takes a .dat file sent by
                                    // its own path with a web password. Other series do nothing.
                                    if (Module_json.Info.Series == "ET-7200" || Module_json.Info.Series == "ET-7000")
                                    {
                                        // Kept in a local so the reply callback below can read it
                                        // later. It is consulted only when /StopUpdate arrives. A
                                        // null list means the update finishes with log lines but
                                        // no popups.
                                        List<Dictionary<string, object>> msgs = apiinfo.Messages;
                                        // Stays empty unless the chosen file passes the name
                                        // check. Only then is it set and quoted into the 7za
                                        // command line.
                                        string hexFile = "";
                                        // Single selection, with hex files listed first and all
                                        // files as a second filter, so the extension is not
                                        // enforced. Cancelling skips the whole update, and the
                                        // loop goes on to the next action in the Tag list.
                                        using (OpenFileDialog ofd = new OpenFileDialog()
                                        {
                                            Multiselect = false,
                                            Filter = "hex files(*.hex)|*.hex|All files(*.*)|*.*",
                                        })
                                        {
                                            // Everything below, including extraction and sending,
                                            // runs only after an OK. The dialog stays in scope
                                            // until the send call has been issued, but the
                                            // callback does not use it.
                                            if (ofd.ShowDialog() == DialogResult.OK)
                                            {
                                                // The module name, stripped of dashes and lowercased
                                                // and cut to at most 10 characters, must appear in
                                                // the chosen file name. Example: "ET-7026" gives
                                                // "et7026", matched by "ET7026_fw.hex".
                                                string moduleName = cConfig["Name"].ToString().Replace("-", "").ToLower();
                                                // Both sides are lowercased, and the test sees only
                                                // the file name, without folder or extension. Names
                                                // of ten characters or fewer are required whole;
                                                // longer ones only by their first ten. Example: a
                                                // stripped name 'abcdefghijkl' requires only
                                                // 'abcdefghij' in the file name, so
                                                // 'ABCDEFGHIJ_v2.hex' passes.
                                                if (Path.GetFileNameWithoutExtension(ofd.FileName).ToLower().Contains(moduleName.Length >= 10 ? moduleName.Substring(0, 10) : moduleName))
                                                {
                                                    // From here hexFile holds the full path chosen in
                                                    // the dialog. It is the archive 7za reads, not the
                                                    // file that is sent.
                                                    hexFile = ofd.FileName;
                                                    // Relative paths resolve against the current working
                                                    // directory, not necessarily the program folder.
                                                    if (!Directory.Exists(@".\temp"))
                                                    {
                                                        Directory.CreateDirectory(@".\temp");
                                                    }
                                                    if (!Directory.Exists(@".\temp\update"))
                                                    {
                                                        Directory.CreateDirectory(@".\temp\update");
                                                    }
                                                    // Declared outside the loop so the final names
                                                    // survive the break. targetpath is also captured by
                                                    // the reply callback, which deletes that folder when
                                                    // /StopUpdate arrives.
                                                    string folder = "";
                                                    string targetpath = "";
                                                    // The loop has no attempt counter. It ends only
                                                    // through the break once a folder that did not exist
                                                    // has been created.
                                                    while (true)
                                                    {
                                                        // Four uppercase hex digits from 0000 to FFFE, since
                                                        // the upper bound of Next is exclusive. The loop
                                                        // retries until it hits a name that is not yet a
                                                        // folder, so two updates running at once get
                                                        // separate extraction folders.
                                                        folder = new Random().Next(0, 65535).ToString("X4");
                                                        targetpath = @".\temp\update\" + folder;
                                                        if (!Directory.Exists(targetpath))
                                                        {
                                                            // The folder is created empty here, before 7za
                                                            // writes into it, and claiming it ends the search.
                                                            // Two runs can no longer pick the same name once one
                                                            // of them has created it.
                                                            Directory.CreateDirectory(targetpath);
                                                            break;
                                                        }
                                                    }
                                                    // Declared before its initializer below; it is used
                                                    // only to start the 7za process.
                                                    ProcessStartInfo psi;
                                                    // The selected file is handed to 7za as an archive.
                                                    // "e" extracts every entry flat into the -o folder,
                                                    // ignoring inner directories, and -aoa overwrites
                                                    // without prompting. 7za.exe is looked up by the
                                                    // normal process search, so it must sit beside the
                                                    // program or on PATH.
                                                    psi = new ProcessStartInfo
                                                    {
                                                        FileName = "7za.exe",
                                                        Arguments = $"e \"{hexFile}\" -o\"{targetpath}\" -aoa",
                                                        CreateNoWindow = true,
                                                        UseShellExecute = false,
                                                        RedirectStandardOutput = true,
                                                        RedirectStandardError = true
                                                    };
                                                    // The process object is disposed when this block
                                                    // ends. By then both output streams have been read
                                                    // and the process has exited.
                                                    using (Process proc = Process.Start(psi))
                                                    {
                                                        // Both streams are read to the end and the process
                                                        // is awaited, so extraction has finished before the
                                                        // update command is sent. On an error the folder is
                                                        // removed, the file error is shown and nothing is
                                                        // sent.
                                                        string result = proc.StandardOutput.ReadToEnd();
                                                        // Any text at all on standard error counts as
                                                        // failure, whatever exit code 7za returns. The
                                                        // standard output text read above plays no part in
                                                        // the decision.
                                                        string stdErr = proc.StandardError.ReadToEnd();
                                                        // Called after both ReadToEnd calls, so it returns
                                                        // only once the extraction process has ended. The
                                                        // extracted files are therefore complete before the
                                                        // folder path is sent to the module.
                                                        proc.WaitForExit();
                                                        if (!string.IsNullOrEmpty(stdErr))
                                                        {
                                                            // The detailed error text reaches only the console.
                                                            // The user sees the generic firmware file message
                                                            // instead.
                                                            Console.WriteLine("Error: " + stdErr);
                                                            // Removed recursively, so anything partly extracted
                                                            // before the error is deleted with the folder.
                                                            Directory.Delete(targetpath, true);
                                                            // Popups appear at the parent form's left edge, just
                                                            // below its bottom edge. Every MessageForm call in
                                                            // this file uses the same placement.
                                                            MessageForm.Write(LanguageManager.DefaultMessages["_Firmware_File_Error_"].GetString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                            // Returning leaves OnEvent, so later actions in the
                                                            // sender's list do not run after a failed
                                                            // extraction.
                                                            return;
                                                        }
                                                    }
                                                    // Both bars are created before sending, so every
                                                    // reply callback for this update shares the same two
                                                    // instances. files_cpb counts files, and block_cpb
                                                    // counts blocks within the current file.
                                                    cProgressBar files_cpb = new cProgressBar
                                                    {
                                                        Value = 0,
                                                        Maximum = 100,
                                                        Width = 150,
                                                        Height = 30,
                                                        Anchor = AnchorStyles.None,
                                                        Margin = new Padding(0),
                                                        Style = ProgressBarStyle.Continuous,
                                                        VisualMode = cProgressBarMode.CustomText,
                                                        CustomText = "Loading...",
                                                        TextFont = new System.Drawing.Font("微軟正黑體", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)))
                                                    };
                                                    // Same settings as files_cpb; the two differ only in
                                                    // which reply tokens update them. Both start at 0 of
                                                    // 100 with the text 'Loading...', which is replaced
                                                    // at the first /StartUpdate.
                                                    cProgressBar block_cpb = new cProgressBar
                                                    {
                                                        Value = 0,
                                                        Maximum = 100,
                                                        Width = 150,
                                                        Height = 30,
                                                        Anchor = AnchorStyles.None,
                                                        Margin = new Padding(0),
                                                        Style = ProgressBarStyle.Continuous,
                                                        VisualMode = cProgressBarMode.CustomText,
                                                        CustomText = "Loading...",
                                                        TextFont = new System.Drawing.Font("微軟正黑體", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)))
                                                    };
                                                    // The extracted folder path goes out as /Cmd, and
                                                    // the server port is fixed at 10000 for this series
                                                    // rather than taken from cConfig["Port"]. The folder
                                                    // name is a fixed prefix plus four hex digits, so it
                                                    // holds no spaces to break the space-separated
                                                    // command.
                                                    ModuleClient.SendData("UpdateFW /Series:" + Module_json.Info.Series + " " + string.Format("/cIP:{0} ", cConfig["MyIP"]) + string.Format("/cPort:{0} ", cConfig["MyPort"]) + string.Format("/sIP:{0} ", cConfig["IP"]) + "/sPort:10000" + " /Pro:PROTOCOL_UPDATEFW /Cmd:" + targetpath + "\n", new Action<string>(_response =>
                                                    {
                                                        // Each reply is a set of space-separated tokens read
                                                        // left to right. /Ret:, /Msg: and /Rec: only store
                                                        // values, and the state tokens (/StartUpdate,
                                                        // /BlockProgress, /FileProgress, /StopUpdate) act on
                                                        // whatever was stored earlier in the same reply. So
                                                        // /Rec: must come before the state token or the bars
                                                        // and log get empty text. This callback can run once
                                                        // per reply during one update.
                                                        string[] Slist = _response.Split(' ');
                                                        // Ret, Msg and Rec start empty on every reply and
                                                        // are never carried over from an earlier one. A
                                                        // state token therefore sees only values stored by
                                                        // tokens of the same reply.
                                                        string Ret = "";
                                                        string Msg = "";
                                                        string Rec = "";
                                                        // Tokens are tested in the order Ret, Msg, Rec, then
                                                        // the state tokens. Contains matches anywhere in a
                                                        // token, and the first match wins for that token.
                                                        foreach (string s in Slist)
                                                        {
                                                            if (s.Contains("/Ret:"))
                                                            {
                                                                // Takes the text after the first colon. A token
                                                                // '/Ret:OK' gives 'OK', and a bare '/Ret:' gives an
                                                                // empty string, which later counts as not OK.
                                                                Ret = s.Split(':')[1];
                                                            }
                                                            else if (s.Contains("/Msg:"))
                                                            {
                                                                // Only the part up to a second colon is kept. The
                                                                // raw value is translated with 'English:en' just
                                                                // before each log line below.
                                                                Msg = s.Split(':')[1];
                                                            }
                                                            else if (s.Contains("/Rec:"))
                                                            {
                                                                // Spaces inside the record text arrive as backticks,
                                                                // because a real space would split the token.
                                                                // Split(':')[1] keeps only the text between the
                                                                // first and second colon, so anything after a second
                                                                // colon is dropped.
                                                                Rec = s.Split(':')[1].Replace('`', ' ');
                                                            }
                                                            else if (s.Contains("/StartUpdate"))
                                                            {
                                                                // Example: Rec "Writing files (2/5)" gives fileidx
                                                                // "2" and filecnt "5". With no match both stay "0",
                                                                // and the bar falls back to maximum 100 and value 0.
                                                                Regex regex = new Regex(@"^(?<Desc>.+)\s*\((?<fileidx>[0-9A-Fa-f]+)\/(?<filecnt>[0-9A-Fa-f]+)\)$");
                                                                // The pattern is anchored at both ends, so Rec must
                                                                // end with the closing parenthesis. The two counters
                                                                // are parsed as hexadecimal. Example: 'Writing
                                                                // (A/10)' gives fileidx 'A' and filecnt '10', which
                                                                // the bar reads as 10 of 16.
                                                                Match match = regex.Match(Rec);
                                                                string fileidx = "0";
                                                                string filecnt = "0";
                                                                if (match.Success)
                                                                {
                                                                    fileidx = match.Groups["fileidx"].Value;
                                                                    filecnt = match.Groups["filecnt"].Value;
                                                                }
                                                                // Callbacks may arrive off the UI thread, so each
                                                                // control change is marshalled with Invoke when
                                                                // needed.
                                                                if (this.InvokeRequired)
                                                                {
                                                                    // Invoke blocks this callback until the UI thread
                                                                    // has run the delegate. The panel is therefore on
                                                                    // the form and raised before the bars are placed
                                                                    // into it in the next step.
                                                                    this.Invoke((System.Delegate)(new System.Action(() =>
                                                                    {
                                                                        // The overlay panel is added to the form and raised
                                                                        // first, so the bars placed in it next are on top of
                                                                        // the form's controls.
                                                                        Controls.Add(loading_pl);
                                                                        loading_pl.BringToFront();
                                                                    })));
                                                                }
                                                                else
                                                                {
                                                                    // Already on the UI thread, so the same two steps
                                                                    // run directly.
                                                                    Controls.Add(loading_pl);
                                                                    loading_pl.BringToFront();
                                                                }
                                                                // loading_pl is a field of the form, not a local.
                                                                // The same panel object serves every firmware update
                                                                // on this form, while the bars are new for each
                                                                // update.
                                                                if (loading_pl.InvokeRequired)
                                                                {
                                                                    loading_pl.Invoke((System.Delegate)(new System.Action(() =>
                                                                    {
                                                                        // The file bar is added before the block bar, and
                                                                        // both are added again on every /StartUpdate of the
                                                                        // same update.
                                                                        loading_pl.Controls.Add(files_cpb);
                                                                        loading_pl.Controls.Add(block_cpb);
                                                                        // The bars are centred on the form's size and
                                                                        // stacked. Example: form 600×400 and bars 150×30 put
                                                                        // files_cpb at (225, 170) and block_cpb at (225,
                                                                        // 200).
                                                                        files_cpb.Location = new System.Drawing.Point((Width - files_cpb.Width) / 2, (Height - files_cpb.Height - block_cpb.Height) / 2);
                                                                        // The block bar's top is the file bar's top plus one
                                                                        // bar height. The two bars touch with no gap, and
                                                                        // the pair is centred vertically as one block.
                                                                        block_cpb.Location = new System.Drawing.Point((Width - block_cpb.Width) / 2, ((Height - files_cpb.Height - block_cpb.Height) / 2) + block_cpb.Height);
                                                                    })));
                                                                }
                                                                else
                                                                {
                                                                    // Same placement as above, run directly when no
                                                                    // marshalling is needed.
                                                                    loading_pl.Controls.Add(files_cpb);
                                                                    loading_pl.Controls.Add(block_cpb);
                                                                    files_cpb.Location = new System.Drawing.Point((Width - files_cpb.Width) / 2, (Height - files_cpb.Height - block_cpb.Height) / 2);
                                                                    block_cpb.Location = new System.Drawing.Point((Width - block_cpb.Width) / 2, ((Height - files_cpb.Height - block_cpb.Height) / 2) + block_cpb.Height);
                                                                }
                                                                // The block bar is reset before the file bar is
                                                                // updated. A newly announced file therefore starts
                                                                // with an empty block bar showing '---'.
                                                                if (block_cpb.InvokeRequired)
                                                                {
                                                                    block_cpb.Invoke((System.Delegate)(new System.Action(() =>
                                                                    {
                                                                        // The block bar restarts for every file announced by
                                                                        // /StartUpdate.
                                                                        block_cpb.Maximum = 100;
                                                                        block_cpb.Value = 0;
                                                                        block_cpb.CustomText = "---";
                                                                        // Refresh forces an immediate repaint, so the reset
                                                                        // shows even while the UI thread is busy with other
                                                                        // updates from the same reply.
                                                                        block_cpb.Refresh();
                                                                    })));
                                                                }
                                                                else
                                                                {
                                                                    // Direct path for the same reset when already on the
                                                                    // UI thread.
                                                                    block_cpb.Maximum = 100;
                                                                    block_cpb.Value = 0;
                                                                    block_cpb.CustomText = "---";
                                                                    block_cpb.Refresh();
                                                                }
                                                                if (files_cpb.InvokeRequired)
                                                                {
                                                                    files_cpb.Invoke((System.Delegate)(new System.Action(() =>
                                                                    {
                                                                        // A zero count becomes maximum 100, so the bar never
                                                                        // has a zero range.
                                                                        files_cpb.Maximum = Convert.ToInt32(filecnt, 16) == 0 ? 100 : Convert.ToInt32(filecnt, 16);
                                                                        // Example: fileidx '3' and filecnt '5' put the bar
                                                                        // at 3 of 5. With no match both are '0', giving 0 of
                                                                        // 100.
                                                                        files_cpb.Value = Convert.ToInt32(fileidx, 16);
                                                                        // The bar shows the whole record, counter included,
                                                                        // with backticks already turned into spaces.
                                                                        files_cpb.CustomText = Rec;
                                                                        files_cpb.Refresh();
                                                                    })));
                                                                }
                                                                else
                                                                {
                                                                    // Same hex conversion and zero rule as in the
                                                                    // marshalled branch above.
                                                                    files_cpb.Maximum = Convert.ToInt32(filecnt, 16) == 0 ? 100 : Convert.ToInt32(filecnt, 16);
                                                                    files_cpb.Value = Convert.ToInt32(fileidx, 16);
                                                                    files_cpb.CustomText = Rec;
                                                                    files_cpb.Refresh();
                                                                }
                                                                // Translated each time a state token is handled.
                                                                // With no /Msg: token in the reply, an empty string
                                                                // is passed in.
                                                                Msg = LanguageManager.Translate(Msg, "English:en");
                                                                // Detail log entries are '_'-separated fields: tab,
                                                                // command, record, result, message. Underscores in
                                                                // the record become backticks so they do not split a
                                                                // field.
                                                                DetailForm.Add(TabText + "_Update Firmware_" + Rec.Replace('_', '`') + "_" + Ret + "_" + Msg);
                                                            }
                                                            else if (s.Contains("/StopUpdate"))
                                                            {
                                                                // The bars come out of the panel before the panel
                                                                // leaves the form, so one update's bars are gone
                                                                // before the next one adds its own.
                                                                if (loading_pl.InvokeRequired)
                                                                {
                                                                    // The bars are disposed as soon as they leave the
                                                                    // panel. Each pair belongs to one update only, and
                                                                    // new ones are created for the next.
                                                                    loading_pl.Invoke((System.Delegate)(new System.Action(() =>
                                                                    {
                                                                        loading_pl.Controls.Remove(files_cpb);
                                                                        loading_pl.Controls.Remove(block_cpb);
                                                                        files_cpb.Dispose();
                                                                        block_cpb.Dispose();
                                                                    })));
                                                                }
                                                                else
                                                                {
                                                                    // Direct path for the same removal and disposal.
                                                                    loading_pl.Controls.Remove(files_cpb);
                                                                    loading_pl.Controls.Remove(block_cpb);
                                                                    files_cpb.Dispose();
                                                                    block_cpb.Dispose();
                                                                }
                                                                if (this.InvokeRequired)
                                                                {
                                                                    this.Invoke((System.Delegate)(new System.Action(() =>
                                                                    {
                                                                        // The panel leaves the form but is not disposed, so
                                                                        // the next /StartUpdate can add it again.
                                                                        Controls.Remove(loading_pl);
                                                                    })));
                                                                }
                                                                else
                                                                {
                                                                    Controls.Remove(loading_pl);
                                                                }
                                                                // The stop line uses the same five-field layout as
                                                                // the start and file lines. The record and result of
                                                                // the final step therefore land in the same columns.
                                                                Msg = LanguageManager.Translate(Msg, "English:en");
                                                                DetailForm.Add(TabText + "_Update Firmware_" + Rec.Replace('_', '`') + "_" + Ret + "_" + Msg);
                                                                try
                                                                {
                                                                    // The extraction folder is removed only here, when
                                                                    // /StopUpdate arrives. A failed delete is only
                                                                    // written to the console and does not stop the
                                                                    // result messages below.
                                                                    Directory.Delete(targetpath, true);
                                                                    // The delete's success and failure both go only to
                                                                    // the console, never to the detail log.
                                                                    Console.WriteLine("Deleted: " + targetpath);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    // Only the exception message is printed, and
                                                                    // processing continues with the configured popups.
                                                                    Console.WriteLine("Delete failed: " + ex.Message);
                                                                }
                                                                // A configured message needs "Condition" as its
                                                                // first key and "String" as its second, so it
                                                                // depends on the key order in which the entry was
                                                                // built. "Update failed" shows when Ret is not "OK",
                                                                // including when no /Ret: token came; "Update
                                                                // success" shows only on "OK".
                                                                if (msgs != null)
                                                                {
                                                                    // Entries are checked independently. Two entries
                                                                    // with the same condition each produce their own
                                                                    // popup, in list order.
                                                                    foreach (Dictionary<string, object> msg in msgs)
                                                                    {
                                                                        if (msg.Count > 0 && msg.Keys.ElementAt(0) == "Condition")
                                                                        {
                                                                            // Conditions are compared exactly, case and spacing
                                                                            // included. An entry with any other condition text
                                                                            // is ignored.
                                                                            if (msg["Condition"].ToString() == "Update failed")
                                                                            {
                                                                                if (Ret != "OK")
                                                                                {
                                                                                    if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                                                                    {
                                                                                        // Invoke works from either thread. On the UI thread
                                                                                        // it runs the delegate at once; otherwise the
                                                                                        // callback waits until the popup has been written.
                                                                                        this.Invoke((System.Delegate)(new System.Action(() =>
                                                                                        {
                                                                                            // The popup is prefixed with the tab text before the
                                                                                            // first "::", or the whole tab text if there is
                                                                                            // none. It opens just below the parent form.
                                                                                            MessageForm.Write(TabText.Split(new string[] { "::" }, System.StringSplitOptions.None)[0] + ":" + msg["String"].ToString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                                                        })));
                                                                                    }
                                                                                }
                                                                            }
                                                                            else if (msg["Condition"].ToString() == "Update success")
                                                                            {
                                                                                // Ret is the last /Ret: value seen in this reply,
                                                                                // compared exactly against 'OK'.
                                                                                if (Ret == "OK")
                                                                                {
                                                                                    if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                                                                    {
                                                                                        this.Invoke((System.Delegate)(new System.Action(() =>
                                                                                        {
                                                                                            // Example: tab text 'Dev1::Mod' gives the prefix
                                                                                            // 'Dev1', so the popup reads 'Dev1:' followed by the
                                                                                            // configured string.
                                                                                            MessageForm.Write(TabText.Split(new string[] { "::" }, System.StringSplitOptions.None)[0] + ":" + msg["String"].ToString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                                                        })));
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (s.Contains("/BlockProgress"))
                                                            {
                                                                // This series' block record must name a file with an
                                                                // extension. Example: "app.bin (12/40)" gives 12 of
                                                                // 40. If it does not match, the block bar keeps its
                                                                // last state.
                                                                Regex regex = new Regex(@"^(?<filename>.+\..+)\s*\((?<blockidx>[0-9A-Fa-f]+)\/(?<blockcnt>[0-9A-Fa-f]+)\)$");
                                                                // Both counters are hexadecimal. Example: 'app.bin
                                                                // (1F/40)' gives block 31 of 64. A record with no
                                                                // dot before the parenthesis, such as 'Block (1/2)',
                                                                // fails to match here.
                                                                Match match = regex.Match(Rec);
                                                                // Both start at '0' but are replaced inside the
                                                                // match branch before the bar uses them.
                                                                string blockidx = "0";
                                                                string blockcnt = "0";
                                                                if (match.Success)
                                                                {
                                                                    blockidx = match.Groups["blockidx"].Value;
                                                                    blockcnt = match.Groups["blockcnt"].Value;
                                                                    if (block_cpb.InvokeRequired)
                                                                    {
                                                                        block_cpb.Invoke((System.Delegate)(new System.Action(() =>
                                                                        {
                                                                            // A zero block count becomes a range of 100, as for
                                                                            // the file bar.
                                                                            block_cpb.Maximum = Convert.ToInt32(blockcnt, 16) == 0 ? 100 : Convert.ToInt32(blockcnt, 16);
                                                                            block_cpb.Value = Convert.ToInt32(blockidx, 16);
                                                                            block_cpb.CustomText = Rec;
                                                                            block_cpb.Refresh();
                                                                        })));
                                                                    }
                                                                    else
                                                                    {
                                                                        // Direct path for the same block update.
                                                                        block_cpb.Maximum = Convert.ToInt32(blockcnt, 16) == 0 ? 100 : Convert.ToInt32(blockcnt, 16);
                                                                        block_cpb.Value = Convert.ToInt32(blockidx, 16);
                                                                        block_cpb.CustomText = Rec;
                                                                        block_cpb.Refresh();
                                                                    }
                                                                }
                                                            }
                                                            else if (s.Contains("/FileProgress"))
                                                            {
                                                                // Same pattern as /StartUpdate; each file step is
                                                                // also written to the detail log.
                                                                Regex regex = new Regex(@"^(?<Desc>.+)\s*\((?<fileidx>[0-9A-Fa-f]+)\/(?<filecnt>[0-9A-Fa-f]+)\)$");
                                                                // Unlike /BlockProgress, a record that does not
                                                                // match still updates the file bar. The bar resets
                                                                // to 0 of 100 with the record as its text.
                                                                Match match = regex.Match(Rec);
                                                                string fileidx = "0";
                                                                string filecnt = "0";
                                                                if (match.Success)
                                                                {
                                                                    fileidx = match.Groups["fileidx"].Value;
                                                                    filecnt = match.Groups["filecnt"].Value;
                                                                }
                                                                if (files_cpb.InvokeRequired)
                                                                {
                                                                    files_cpb.Invoke((System.Delegate)(new System.Action(() =>
                                                                    {
                                                                        // Example: '(2/2)' fills the bar to 2 of 2 as the
                                                                        // last file is reported.
                                                                        files_cpb.Maximum = Convert.ToInt32(filecnt, 16) == 0 ? 100 : Convert.ToInt32(filecnt, 16);
                                                                        files_cpb.Value = Convert.ToInt32(fileidx, 16);
                                                                        files_cpb.CustomText = Rec;
                                                                        files_cpb.Refresh();
                                                                    })));
                                                                }
                                                                else
                                                                {
                                                                    files_cpb.Maximum = Convert.ToInt32(filecnt, 16) == 0 ? 100 : Convert.ToInt32(filecnt, 16);
                                                                    files_cpb.Value = Convert.ToInt32(fileidx, 16);
                                                                    files_cpb.CustomText = Rec;
                                                                    files_cpb.Refresh();
                                                                }
                                                                Msg = LanguageManager.Translate(Msg, "English:en");
                                                                // Every /FileProgress adds one detail line, so the
                                                                // log holds one entry per file step.
                                                                DetailForm.Add(TabText + "_Update Firmware_" + Rec.Replace('_', '`') + "_" + Ret + "_" + Msg);
                                                            }
                                                        }
                                                    }));
                                                }
                                                else
                                                {
                                                    // The chosen file name did not contain the module
                                                    // name, so nothing is extracted or sent.
                                                    MessageForm.Write(LanguageManager.DefaultMessages["_Firmware_File_Error_"].GetString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                }
                                            }
                                        }
                                    }
                                    else if (Module_json.Info.Series == "ET-2200")
                                    {
                                        // Read by this branch's callback on /StopUpdate, exactly
                                        // as in the hex branch.
                                        List<Dictionary<string, object>> msgs = apiinfo.Messages;
                                        // Filled only from the password dialog below, and sent in
                                        // the /Webpwd: field exactly as typed.
                                        string webPassword = "";
                                        // The first filter lists .dat files and the second all
                                        // files, so the extension is not enforced.
                                        using (OpenFileDialog ofd = new OpenFileDialog()
                                        {
                                            Multiselect = false,
                                            Filter = "hex files(*.dat)|*.dat|All files(*.*)|*.*"
                                        })
                                        {
                                            // Cancelling the file dialog skips the update, and
                                            // later actions in the list still run.
                                            if (ofd.ShowDialog() == DialogResult.OK)
                                            {
                                                // For ET-2200 the full path, folders included, must
                                                // contain "DIO" (case-sensitive), and the module
                                                // name must contain "et2255"; otherwise the file
                                                // error is shown.
                                                string moduleName = cConfig["Name"].ToString().Replace("-", "").ToLower();
                                                // The test is on the full path and is
                                                // case-sensitive, so a lowercase 'dio' does not
                                                // pass.
                                                if (ofd.FileName.Contains("DIO"))
                                                {
                                                    // moduleName was stripped of dashes and lowercased.
                                                    // Example: a configured 'ET-2255' becomes 'et2255'
                                                    // and passes.
                                                    if (moduleName.Contains("et2255"))
                                                    {
                                                        // Cancelling the password dialog returns from
                                                        // OnEvent, so no update is sent and later actions in
                                                        // the list are skipped.
                                                        using (PasswordForm pf = new PasswordForm())
                                                        {
                                                            // PasswordText is read only when the dialog returns
                                                            // OK.
                                                            if (pf.ShowDialog() == DialogResult.OK)
                                                            {
                                                                webPassword = pf.PasswordText;
                                                            }
                                                            else
                                                            {
                                                                return;
                                                            }
                                                        }
                                                        // The bars are created only after the password is
                                                        // given, so a cancelled dialog leaves none behind.
                                                        cProgressBar files_cpb = new cProgressBar
                                                        {
                                                            Value = 0,
                                                            Maximum = 100,
                                                            Width = 150,
                                                            Height = 30,
                                                            Anchor = AnchorStyles.None,
                                                            Margin = new Padding(0),
                                                            Style = ProgressBarStyle.Continuous,
                                                            VisualMode = cProgressBarMode.CustomText,
                                                            CustomText = "Loading...",
                                                            TextFont = new System.Drawing.Font("微軟正黑體", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)))
                                                        };
                                                        cProgressBar block_cpb = new cProgressBar
                                                        {
                                                            Value = 0,
                                                            Maximum = 100,
                                                            Width = 150,
                                                            Height = 30,
                                                            Anchor = AnchorStyles.None,
                                                            Margin = new Padding(0),
                                                            Style = ProgressBarStyle.Continuous,
                                                            VisualMode = cProgressBarMode.CustomText,
                                                            CustomText = "Loading...",
                                                            TextFont = new System.Drawing.Font("微軟正黑體", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)))
                                                        };
                                                        // Unlike the hex branch, the chosen file's own path
                                                        // goes in /Cmd, with the configured port, the MAC
                                                        // and the password from the dialog. Nothing is
                                                        // extracted, so there is nothing to delete on stop.
                                                        ModuleClient.SendData("UpdateFW /Series:" + Module_json.Info.Series + " " + string.Format("/cIP:{0} ", cConfig["MyIP"]) + string.Format("/cPort:{0} ", cConfig["MyPort"]) + string.Format("/sIP:{0} ", cConfig["IP"]) + string.Format("/sPort:{0} ", cConfig["Port"]) + string.Format("/MAC:{0} ", cConfig["MAC"]) + "/Pro:PROTOCOL_UPDATEFW /Webpwd:" + webPassword + " /Cmd:" + ofd.FileName + "\n", new Action<string>(_response =>
                                                        {
                                                            // Reply parsing matches the hex branch token for
                                                            // token. Only the two regex patterns for
                                                            // /BlockProgress differ.
                                                            string[] Slist = _response.Split(' ');
                                                            string Ret = "";
                                                            string Msg = "";
                                                            string Rec = "";
                                                            foreach (string s in Slist)
                                                            {
                                                                if (s.Contains("/Ret:"))
                                                                {
                                                                    Ret = s.Split(':')[1];
                                                                }
                                                                else if (s.Contains("/Msg:"))
                                                                {
                                                                    Msg = s.Split(':')[1];
                                                                }
                                                                else if (s.Contains("/Rec:"))
                                                                {
                                                                    // Backticks stand for spaces, and only the text up
                                                                    // to the next colon is kept, as in the hex branch.
                                                                    Rec = s.Split(':')[1].Replace('`', ' ');
                                                                }
                                                                else if (s.Contains("/StartUpdate"))
                                                                {
                                                                    // Same file-counter pattern and hex parsing as the
                                                                    // hex branch. No match leaves both counters at '0'.
                                                                    Regex regex = new Regex(@"^(?<Desc>.+)\s*\((?<fileidx>[0-9A-Fa-f]+)\/(?<filecnt>[0-9A-Fa-f]+)\)$");
                                                                    Match match = regex.Match(Rec);
                                                                    string fileidx = "0";
                                                                    string filecnt = "0";
                                                                    if (match.Success)
                                                                    {
                                                                        fileidx = match.Groups["fileidx"].Value;
                                                                        filecnt = match.Groups["filecnt"].Value;
                                                                    }
                                                                    // The panel is put on the form and raised on the UI
                                                                    // thread before the bars go into it.
                                                                    if (this.InvokeRequired)
                                                                    {
                                                                        this.Invoke((System.Delegate)(new System.Action(() =>
                                                                        {
                                                                            Controls.Add(loading_pl);
                                                                            loading_pl.BringToFront();
                                                                        })));
                                                                    }
                                                                    else
                                                                    {
                                                                        Controls.Add(loading_pl);
                                                                        loading_pl.BringToFront();
                                                                    }
                                                                    if (loading_pl.InvokeRequired)
                                                                    {
                                                                        loading_pl.Invoke((System.Delegate)(new System.Action(() =>
                                                                        {
                                                                            loading_pl.Controls.Add(files_cpb);
                                                                            loading_pl.Controls.Add(block_cpb);
                                                                            // Centred on the form's size, with the block bar one
                                                                            // bar height lower, as in the hex branch.
                                                                            files_cpb.Location = new System.Drawing.Point((Width - files_cpb.Width) / 2, (Height - files_cpb.Height - block_cpb.Height) / 2);
                                                                            block_cpb.Location = new System.Drawing.Point((Width - block_cpb.Width) / 2, ((Height - files_cpb.Height - block_cpb.Height) / 2) + block_cpb.Height);
                                                                        })));
                                                                    }
                                                                    else
                                                                    {
                                                                        loading_pl.Controls.Add(files_cpb);
                                                                        loading_pl.Controls.Add(block_cpb);
                                                                        files_cpb.Location = new System.Drawing.Point((Width - files_cpb.Width) / 2, (Height - files_cpb.Height - block_cpb.Height) / 2);
                                                                        block_cpb.Location = new System.Drawing.Point((Width - block_cpb.Width) / 2, ((Height - files_cpb.Height - block_cpb.Height) / 2) + block_cpb.Height);
                                                                    }
                                                                    // The block bar is reset to 0 of 100 with '---' for
                                                                    // each announced file.
                                                                    if (block_cpb.InvokeRequired)
                                                                    {
                                                                        block_cpb.Invoke((System.Delegate)(new System.Action(() =>
                                                                        {
                                                                            block_cpb.Maximum = 100;
                                                                            block_cpb.Value = 0;
                                                                            block_cpb.CustomText = "---";
                                                                            block_cpb.Refresh();
                                                                        })));
                                                                    }
                                                                    else
                                                                    {
                                                                        block_cpb.Maximum = 100;
                                                                        block_cpb.Value = 0;
                                                                        block_cpb.CustomText = "---";
                                                                        block_cpb.Refresh();
                                                                    }
                                                                    if (files_cpb.InvokeRequired)
                                                                    {
                                                                        files_cpb.Invoke((System.Delegate)(new System.Action(() =>
                                                                        {
                                                                            // Hex counters, with a zero count mapped to a range
                                                                            // of 100.
                                                                            files_cpb.Maximum = Convert.ToInt32(filecnt, 16) == 0 ? 100 : Convert.ToInt32(filecnt, 16);
                                                                            files_cpb.Value = Convert.ToInt32(fileidx, 16);
                                                                            files_cpb.CustomText = Rec;
                                                                            files_cpb.Refresh();
                                                                        })));
                                                                    }
                                                                    else
                                                                    {
                                                                        files_cpb.Maximum = Convert.ToInt32(filecnt, 16) == 0 ? 100 : Convert.ToInt32(filecnt, 16);
                                                                        files_cpb.Value = Convert.ToInt32(fileidx, 16);
                                                                        files_cpb.CustomText = Rec;
                                                                        files_cpb.Refresh();
                                                                    }
                                                                    Msg = LanguageManager.Translate(Msg, "English:en");
                                                                    // Logged with the same fields as the hex branch:
                                                                    // tab, command label, record, result and message.
                                                                    DetailForm.Add(TabText + "_Update Firmware_" + Rec.Replace('_', '`') + "_" + Ret + "_" + Msg);
                                                                }
                                                                else if (s.Contains("/StopUpdate"))
                                                                {
                                                                    // Same teardown order as the hex branch: bars out of
                                                                    // the panel, then the panel out of the form.
                                                                    if (loading_pl.InvokeRequired)
                                                                    {
                                                                        // The bars come out of the panel and are disposed
                                                                        // before the panel itself leaves the form.
                                                                        loading_pl.Invoke((System.Delegate)(new System.Action(() =>
                                                                        {
                                                                            loading_pl.Controls.Remove(files_cpb);
                                                                            loading_pl.Controls.Remove(block_cpb);
                                                                            files_cpb.Dispose();
                                                                            block_cpb.Dispose();
                                                                        })));
                                                                    }
                                                                    else
                                                                    {
                                                                        loading_pl.Controls.Remove(files_cpb);
                                                                        loading_pl.Controls.Remove(block_cpb);
                                                                        files_cpb.Dispose();
                                                                        block_cpb.Dispose();
                                                                    }
                                                                    if (this.InvokeRequired)
                                                                    {
                                                                        this.Invoke((System.Delegate)(new System.Action(() =>
                                                                        {
                                                                            // The panel stays undisposed for reuse by later
                                                                            // updates.
                                                                            Controls.Remove(loading_pl);
                                                                        })));
                                                                    }
                                                                    else
                                                                    {
                                                                        Controls.Remove(loading_pl);
                                                                    }
                                                                    // Logged after the overlay is gone. This branch has
                                                                    // no extraction folder, so the configured popups
                                                                    // follow directly.
                                                                    Msg = LanguageManager.Translate(Msg, "English:en");
                                                                    DetailForm.Add(TabText + "_Update Firmware_" + Rec.Replace('_', '`') + "_" + Ret + "_" + Msg);
                                                                    // Same condition rules as the hex branch:
                                                                    // "Condition" first, then "String".
                                                                    if (msgs != null)
                                                                    {
                                                                        // Each entry is checked on its own. Ret decides
                                                                        // between the failure and success popups.
                                                                        foreach (Dictionary<string, object> msg in msgs)
                                                                        {
                                                                            if (msg.Count > 0 && msg.Keys.ElementAt(0) == "Condition")
                                                                            {
                                                                                if (msg["Condition"].ToString() == "Update failed")
                                                                                {
                                                                                    if (Ret != "OK")
                                                                                    {
                                                                                        if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                                                                        {
                                                                                            // Invoke is used without an InvokeRequired test, as
                                                                                            // in the hex branch.
                                                                                            this.Invoke((System.Delegate)(new System.Action(() =>
                                                                                            {
                                                                                                MessageForm.Write(TabText.Split(new string[] { "::" }, System.StringSplitOptions.None)[0] + ":" + msg["String"].ToString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                                                            })));
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else if (msg["Condition"].ToString() == "Update success")
                                                                                {
                                                                                    if (Ret == "OK")
                                                                                    {
                                                                                        if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                                                                        {
                                                                                            this.Invoke((System.Delegate)(new System.Action(() =>
                                                                                            {
                                                                                                MessageForm.Write(TabText.Split(new string[] { "::" }, System.StringSplitOptions.None)[0] + ":" + msg["String"].ToString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                                                            })));
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else if (s.Contains("/BlockProgress"))
                                                                {
                                                                    // Same as the hex branch except the description part
                                                                    // need not contain a dot.
                                                                    Regex regex = new Regex(@"^(?<Desc>.+)\s*\((?<blockidx>[0-9A-Fa-f]+)\/(?<blockcnt>[0-9A-Fa-f]+)\)$");
                                                                    // Example: 'Block (10/20)' gives 16 of 32. No file
                                                                    // name with a dot is needed for this series.
                                                                    Match match = regex.Match(Rec);
                                                                    string blockidx = "0";
                                                                    string blockcnt = "0";
                                                                    if (match.Success)
                                                                    {
                                                                        blockidx = match.Groups["blockidx"].Value;
                                                                        blockcnt = match.Groups["blockcnt"].Value;
                                                                        if (block_cpb.InvokeRequired)
                                                                        {
                                                                            block_cpb.Invoke((System.Delegate)(new System.Action(() =>
                                                                            {
                                                                                // The maximum is set from the hex block count before
                                                                                // the index is applied.
                                                                                block_cpb.Maximum = Convert.ToInt32(blockcnt, 16) == 0 ? 100 : Convert.ToInt32(blockcnt, 16);
                                                                                block_cpb.Value = Convert.ToInt32(blockidx, 16);
                                                                                block_cpb.CustomText = Rec;
                                                                                block_cpb.Refresh();
                                                                            })));
                                                                        }
                                                                        else
                                                                        {
                                                                            block_cpb.Maximum = Convert.ToInt32(blockcnt, 16) == 0 ? 100 : Convert.ToInt32(blockcnt, 16);
                                                                            block_cpb.Value = Convert.ToInt32(blockidx, 16);
                                                                            block_cpb.CustomText = Rec;
                                                                            block_cpb.Refresh();
                                                                        }
                                                                    }
                                                                }
                                                                else if (s.Contains("/FileProgress"))
                                                                {
                                                                    // A record that does not match resets the file bar
                                                                    // to 0 of 100.
                                                                    Regex regex = new Regex(@"^(?<Desc>.+)\s*\((?<fileidx>[0-9A-Fa-f]+)\/(?<filecnt>[0-9A-Fa-f]+)\)$");
                                                                    Match match = regex.Match(Rec);
                                                                    string fileidx = "0";
                                                                    string filecnt = "0";
                                                                    if (match.Success)
                                                                    {
                                                                        fileidx = match.Groups["fileidx"].Value;
                                                                        filecnt = match.Groups["filecnt"].Value;
                                                                    }
                                                                    if (files_cpb.InvokeRequired)
                                                                    {
                                                                        files_cpb.Invoke((System.Delegate)(new System.Action(() =>
                                                                        {
                                                                            files_cpb.Maximum = Convert.ToInt32(filecnt, 16) == 0 ? 100 : Convert.ToInt32(filecnt, 16);
                                                                            files_cpb.Value = Convert.ToInt32(fileidx, 16);
                                                                            files_cpb.CustomText = Rec;
                                                                            files_cpb.Refresh();
                                                                        })));
                                                                    }
                                                                    else
                                                                    {
                                                                        // Direct path for the same file update.
                                                                        files_cpb.Maximum = Convert.ToInt32(filecnt, 16) == 0 ? 100 : Convert.ToInt32(filecnt, 16);
                                                                        files_cpb.Value = Convert.ToInt32(fileidx, 16);
                                                                        files_cpb.CustomText = Rec;
                                                                        files_cpb.Refresh();
                                                                    }
                                                                    Msg = LanguageManager.Translate(Msg, "English:en");
                                                                    // One detail line per file step, the same as in the
                                                                    // hex branch.
                                                                    DetailForm.Add(TabText + "_Update Firmware_" + Rec.Replace('_', '`') + "_" + Ret + "_" + Msg);
                                                                }
                                                            }
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        // Reached only when the path contains 'DIO' but the
                                                        // module name lacks 'et2255'. A path without 'DIO'
                                                        // ends the branch with no message.
                                                        MessageForm.Write(LanguageManager.DefaultMessages["_Firmware_File_Error_"].GetString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Logged once per UpdateFirmware action on an Ethernet
                                    // interface when the module is not in the PC's subnet.
                                    DetailForm.Add(TabText + "_--_--_ERROR_" + LanguageManager.DefaultMessages["_Not_Same_Subnet_"].GetString());
                                }
                            }
                        }
                        else if (apiinfo.Name == "SaveListViewtoFile")
                        {
                            // Each named control is looked up by name; unknown names are skipped.
                            // A found control must be a cListView, or the cast throws.
                            foreach (Controls controls in apiinfo.Controls)
                            {
                                // Every named list view that is found gets its own save dialog,
                                // one after another, in the order of the action's Controls list.
                                Control ctrl;
                                // _Controls maps names to controls on this form. TryGetValue
                                // returns false for unknown names instead of throwing, so they are
                                // skipped.
                                if (_Controls.TryGetValue(controls.Name, out ctrl))
                                {
                                    cListView listview = (cListView)ctrl;
                                    // Becomes the JSON array written to disk: four header strings,
                                    // then one string per checked row.
                                    List<string> datalist = new List<string>();
                                    // Header entries written in a fixed order that
                                    // LoadFiletoListView reads back by index: name, address,
                                    // protocol, version. Only checked rows follow.
                                    datalist.Add(cConfig["Name"].ToString());
                                    // The address is stored as text, exactly as cConfig gives it.
                                    datalist.Add(cConfig["Address"].ToString());
                                    // DCON is written as "ASC Code", and the loader maps it back,
                                    // so the two spellings must change together.
                                    datalist.Add(cConfig["Protocol"].ToString() == "DCON" ? "ASC Code" : cConfig["Protocol"].ToString());
                                    // Saved in its decimal text form. Only the suggested file name
                                    // shows it in hex.
                                    datalist.Add(cConfig["Version"].ToString());
                                    // Rows are visited in display order, and unchecked rows are
                                    // left out of the file.
                                    foreach (ListViewItem item in listview.Items)
                                    {
                                        if (item.Checked)
                                        {
                                            // str collects the ':'-joined subitems. num marks the
                                            // first subitem so no leading colon is written.
                                            string str = "";
                                            int num = 0;
                                            // Subitems are joined with ':' in column order.
                                            // Example: "A", "B", "C", "D" becomes "A:B:C:D". The
                                            // loader splits on ':' and expects at least four
                                            // parts.
                                            foreach (ListViewItem.ListViewSubItem subitem in item.SubItems)
                                            {
                                                if (num == 0)
                                                {
                                                    // The first subitem is the item's own text, which
                                                    // restore sends as the command.
                                                    str += subitem.Text;
                                                }
                                                else
                                                {
                                                    str = str + ":" + subitem.Text;
                                                }
                                                num++;
                                            }
                                            // Each checked row adds exactly one string, so the
                                            // file holds four entries plus the number of checked
                                            // rows.
                                            datalist.Add(str ?? "");
                                        }
                                    }
                                    // Example output: ["Mod", "1", "ASC Code", "256", "A:B:C:D"].
                                    string json = JsonConvert.SerializeObject(datalist, Formatting.Indented);
                                    // Version must be decimal integer text, or int.Parse throws
                                    // before the dialog opens. It appears in hex in the suggested
                                    // file name: version "256" gives "..._100.json".
                                    using (SaveFileDialog sfd = new SaveFileDialog
                                    {
                                        Filter = "json files (*.json)|*.json|All files (*.*)|*.*",
                                        Title = "Save Settings",
                                        FileName = cConfig["Name"].ToString() + "_" + cConfig["Address"].ToString() + "_" + (cConfig["Protocol"].ToString() == "DCON" ? "ASC Code" : cConfig["Protocol"].ToString()) + "_" + int.Parse(cConfig["Version"].ToString()).ToString("X") + ".json"
                                    })
                                    {
                                        // Cancelling writes nothing. The JSON already built is
                                        // simply dropped.
                                        if (sfd.ShowDialog() == DialogResult.OK)
                                        {
                                            string filePath = sfd.FileName;
                                            // An existing file of that name is overwritten. The
                                            // save dialog's own overwrite prompt comes before
                                            // that.
                                            File.WriteAllText(filePath, json);
                                        }
                                    }
                                }
                            }
                        }
                        else if (apiinfo.Name == "LoadFiletoListView")
                        {
                            // Control lookup works as in SaveListViewtoFile.
                            foreach (Controls controls in apiinfo.Controls)
                            {
                                Control ctrl;
                                // Unknown names are skipped silently, as in SaveListViewtoFile.
                                if (_Controls.TryGetValue(controls.Name, out ctrl))
                                {
                                    cListView listview = (cListView)ctrl;
                                    List<string> data = new List<string>();
                                    // One open dialog per named list view. Cancelling leaves that
                                    // list view's rows and its Tag unchanged.
                                    using (OpenFileDialog ofd = new OpenFileDialog
                                    {
                                        Filter = "json files (*.json)|*.json|All files (*.*)|*.*",
                                        Title = "Save Settings"
                                    })
                                    {
                                        if (ofd.ShowDialog() == DialogResult.OK)
                                        {
                                            // The whole file is read as text before parsing. The
                                            // parse must yield a JSON array of strings.
                                            string json = File.ReadAllText(ofd.FileName);
                                            // File layout, as written by SaveListViewtoFile: [0]
                                            // name, [1] address, [2] protocol, [3] version, then
                                            // one row per entry. Fewer than four entries throws on
                                            // indexing. Exactly four loads an empty list.
                                            data = JsonConvert.DeserializeObject<List<string>>(json);
                                            // The list is cleared and refilled even when name or
                                            // protocol do not match. The mismatch is only shown
                                            // and recorded in the tag, and restore then refuses to
                                            // send. A version mismatch only warns and is not
                                            // recorded.
                                            listview.Items.Clear();
                                            // A fresh dictionary replaces any earlier Tag, so the
                                            // match flags always describe the last file loaded
                                            // into this list view.
                                            Dictionary<string, object> Tag = new Dictionary<string, object>();
                                            // The saved name, stored for the comparison just
                                            // below.
                                            Tag["Name"] = data[0];
                                            Tag["Address"] = data[1];
                                            // "ASC Code" is the saved spelling of DCON; this must
                                            // stay the inverse of the mapping in
                                            // SaveListViewtoFile.
                                            Tag["Protocol"] = data[2] == "ASC Code" ? "DCON" : data[2];
                                            // Kept as the saved string and compared as text, so
                                            // '256' and '0256' count as different.
                                            Tag["Version"] = data[3];
                                            // Compared exactly against cConfig's name, case
                                            // included.
                                            if (Tag["Name"].ToString() != cConfig["Name"].ToString())
                                            {
                                                MessageForm.Write(LanguageManager.DefaultMessages["_Load_File_Error_Name_"].GetString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                // Stored as a boxed bool. RestoreListViewtoModule
                                                // reads it back with a (bool) cast.
                                                Tag["IsNameSame"] = false;
                                            }
                                            else
                                            {
                                                Tag["IsNameSame"] = true;
                                            }
                                            // The comparison uses the mapped value, so a saved
                                            // 'ASC Code' matches a configured 'DCON'.
                                            if (Tag["Protocol"].ToString() != cConfig["Protocol"].ToString())
                                            {
                                                MessageForm.Write(LanguageManager.DefaultMessages["_Load_File_Error_Protocol_"].GetString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                Tag["IsProtocolSame"] = false;
                                            }
                                            else
                                            {
                                                Tag["IsProtocolSame"] = true;
                                            }
                                            // Only a warning popup. No flag is stored, so restore
                                            // still goes ahead with a different version.
                                            if (Tag["Version"].ToString() != cConfig["Version"].ToString())
                                            {
                                                MessageForm.Write(LanguageManager.DefaultMessages["_Load_File_Warning_Version_"].GetString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                            }
                                            // Takes every entry after the four header strings.
                                            // With exactly four entries the range is empty, and
                                            // the list view is left cleared.
                                            foreach (string str in data.GetRange(4, data.Count - 4))
                                            {
                                                // Each saved row is its subitems joined by ':'. A
                                                // row needs at least four fields, or indexing
                                                // list[3] throws. A subitem whose text held a ':'
                                                // comes back split across the wrong columns.
                                                string[] list = str.Split(':');
                                                // A new item per saved row, appended after the
                                                // checked state is decided.
                                                ListViewItem item = new ListViewItem();
                                                // A first field with two or more {...} placeholders
                                                // loads unchecked. Restore fills in only {Address},
                                                // so such rows are not sent unless the user checks
                                                // them. Example: "{Address}" loads checked,
                                                // "{Address}{Ch}" loads unchecked.
                                                MatchCollection matches = Regex.Matches(list[0], @"\{[^}]*\}");
                                                // Example: for a row 'A{x}{y}:B:C:D' the first field
                                                // holds two placeholders, so the item loads
                                                // unchecked.
                                                if (matches.Count > 1)
                                                {
                                                    item.Checked = false;
                                                }
                                                else
                                                {
                                                    item.Checked = true;
                                                }
                                                // Fields 0 to 3 become the item text and three
                                                // subitems, and anything past the fourth field is
                                                // dropped.
                                                item.Text = (list[0] ?? "");
                                                item.SubItems.Add(list[1] ?? "");
                                                item.SubItems.Add(list[2] ?? "");
                                                item.SubItems.Add(list[3] ?? "");
                                                // Items are appended in file order, which restores
                                                // the saved row order.
                                                listview.Items.Add(item);
                                            }
                                            foreach (ColumnHeader header in listview.Columns)
                                            {
                                                // Each column is resized to fit the loaded text
                                                // after all rows are in place.
                                                header.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                                            }
                                            // The tag carries the name and protocol match flags
                                            // that RestoreListViewtoModule checks before sending.
                                            listview.Tag = Tag;
                                        }
                                    }
                                }
                            }
                        }
                        else if (apiinfo.Name == "RestoreListViewtoModule")
                        {
                            // Each named list view is restored in turn. A failed check on one
                            // returns before any later list view is handled.
                            foreach (Controls controls in apiinfo.Controls)
                            {
                                Control ctrl;
                                if (_Controls.TryGetValue(controls.Name, out ctrl))
                                {
                                    // A control found under this name must be a cListView, or the
                                    // cast throws.
                                    cListView listview = (cListView)ctrl;
                                    Dictionary<string, object> Tag;
                                    // Restore needs the tag dictionary left by LoadFiletoListView.
                                    // With no file loaded nothing is sent and nothing is shown. A
                                    // name or protocol mismatch shows the error again. Each return
                                    // leaves OnEvent entirely, skipping any later actions in the
                                    // sender's list.
                                    if (listview.Tag != null)
                                    {
                                        Tag = (Dictionary<string, object>)listview.Tag;
                                        // The name check runs first, so with both mismatched only
                                        // the name error is shown.
                                        if (!(bool)Tag["IsNameSame"])
                                        {
                                            MessageForm.Write(LanguageManager.DefaultMessages["_Load_File_Error_Name_"].GetString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                            return;
                                        }
                                        if (!(bool)Tag["IsProtocolSame"])
                                        {
                                            MessageForm.Write(LanguageManager.DefaultMessages["_Load_File_Error_Protocol_"].GetString(), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // With no Tag the action ends OnEvent silently, and no
                                        // painting starts.
                                        return;
                                    }
                                    // Stays null when the sender is none of the handled control
                                    // types. The callbacks then skip every colour and level
                                    // update.
                                    cResponsePaintTimer painttimer = null;
                                    // The sending control's paint timer shows progress: MaxLevel
                                    // is the number of checked rows, and each reply adds one step.
                                    // If it is already painting it is reset instead, keeping the
                                    // earlier MaxLevel.
                                    if ((Control)sender != null)
                                    {
                                        // Each supported control type carries its own
                                        // ResponsePaintTimer. The type tests run in a fixed order,
                                        // and the first match decides.
                                        cButton button = (Control)sender as cButton;
                                        if (button != null)
                                        {
                                            painttimer = button.ResponsePaintTimer;
                                            // An idle timer starts a new run with PaintMode 1.
                                            // Example: 3 checked rows give MaxLevel 3, and each of
                                            // the three replies raises CLevel once.
                                            if (!painttimer.Painting)
                                            {
                                                painttimer.Painting = true;
                                                painttimer.PaintMode = 1;
                                                // Counted before any row is sent, so checking or
                                                // unchecking rows later does not change this run's
                                                // MaxLevel.
                                                painttimer.MaxLevel = listview.Items.Cast<ListViewItem>().Count(item => item.Checked);
                                                painttimer.Start();
                                            }
                                            else
                                            {
                                                // A timer that is already painting is reset and not
                                                // started again.
                                                painttimer.Reset();
                                            }
                                        }
                                        else
                                        {
                                            // Same start-or-reset rule for a cTextBox sender.
                                            cTextBox TextBox = (Control)sender as cTextBox;
                                            if (TextBox != null)
                                            {
                                                painttimer = TextBox.ResponsePaintTimer;
                                                if (!painttimer.Painting)
                                                {
                                                    painttimer.Painting = true;
                                                    painttimer.PaintMode = 1;
                                                    painttimer.MaxLevel = listview.Items.Cast<ListViewItem>().Count(item => item.Checked);
                                                    painttimer.Start();
                                                }
                                                else
                                                {
                                                    painttimer.Reset();
                                                }
                                            }
                                            else
                                            {
                                                // Same start-or-reset rule for a cCheckBox sender.
                                                cCheckBox CheckBox = (Control)sender as cCheckBox;
                                                if (CheckBox != null)
                                                {
                                                    painttimer = CheckBox.ResponsePaintTimer;
                                                    if (!painttimer.Painting)
                                                    {
                                                        painttimer.Painting = true;
                                                        painttimer.PaintMode = 1;
                                                        painttimer.MaxLevel = listview.Items.Cast<ListViewItem>().Count(item => item.Checked);
                                                        painttimer.Start();
                                                    }
                                                    else
                                                    {
                                                        painttimer.Reset();
                                                    }
                                                }
                                                else
                                                {
                                                    // Same start-or-reset rule for a cComboBox sender.
                                                    cComboBox ComboBox = (Control)sender as cComboBox;
                                                    if (ComboBox != null)
                                                    {
                                                        painttimer = ComboBox.ResponsePaintTimer;
                                                        if (!painttimer.Painting)
                                                        {
                                                            painttimer.Painting = true;
                                                            painttimer.PaintMode = 1;
                                                            painttimer.MaxLevel = listview.Items.Cast<ListViewItem>().Count(item => item.Checked);
                                                            painttimer.Start();
                                                        }
                                                        else
                                                        {
                                                            painttimer.Reset();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Same start-or-reset rule for a cNumericUpDown
                                                        // sender.
                                                        cNumericUpDown NumericUpDown = (Control)sender as cNumericUpDown;
                                                        if (NumericUpDown != null)
                                                        {
                                                            painttimer = NumericUpDown.ResponsePaintTimer;
                                                            if (!painttimer.Painting)
                                                            {
                                                                painttimer.Painting = true;
                                                                painttimer.PaintMode = 1;
                                                                painttimer.MaxLevel = listview.Items.Cast<ListViewItem>().Count(item => item.Checked);
                                                                painttimer.Start();
                                                            }
                                                            else
                                                            {
                                                                painttimer.Reset();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A cTimer sender starts a run only when idle. An
                                                            // already painting timer is neither reset nor
                                                            // restarted.
                                                            cTimer Timer = (Control)sender as cTimer;
                                                            if (Timer != null)
                                                            {
                                                                painttimer = Timer.ResponsePaintTimer;
                                                                if (!painttimer.Painting)
                                                                {
                                                                    painttimer.Painting = true;
                                                                    painttimer.PaintMode = 1;
                                                                    painttimer.MaxLevel = listview.Items.Cast<ListViewItem>().Count(item => item.Checked);
                                                                    painttimer.Start();
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // All checked rows are sent one after another without waiting
                                    // for replies. Each callback captures its own row `it`, since
                                    // C# 5 gives every foreach iteration a fresh variable. Replies
                                    // may come back in any order.
                                    foreach (ListViewItem it in listview.Items)
                                    {
                                        // Unchecked rows are skipped, including rows loaded
                                        // unchecked because they hold several placeholders.
                                        if (it.Checked)
                                        {
                                            // COM is tested before Ethernet. An interface naming
                                            // neither sends nothing and logs nothing for this row.
                                            if (cConfig["Interface"].ToString().Contains("COM"))
                                            {
                                                // {Address} in the command text is replaced with the
                                                // module address from cConfig; no other placeholder
                                                // is filled in. SubItems[0] holds the command text
                                                // sent, and SubItems[3] holds the command key used
                                                // for checking and messages.
                                                ModuleClient.SendData("SendCOM " + string.Format("/COM:{0} ", cConfig["COM"]) + string.Format("/Pro:{0} ", cConfig["Protocol"]) + string.Format("/Par:{0} ", cConfig["Parity"]) + string.Format("/Bau:{0} ", cConfig["BaudRate"]) + string.Format("/Add:{0} ", cConfig["Address"]) + "/Cmd:" + it.SubItems[0].Text.Replace("{Address}", cConfig["Address"].ToString()) + "\n", new Action<string>(_response =>
                                                {
                                                    // Each reply gets fresh Ret, Msg and Rec. painttimer
                                                    // and the row it are shared with the sending loop
                                                    // through the closure.
                                                    string[] Slist = _response.Split(' ');
                                                    string Ret = "";
                                                    string Msg = "";
                                                    string Rec = "";
                                                    foreach (string s in Slist)
                                                    {
                                                        if (s.Contains("/Ret:"))
                                                        {
                                                            // Any result other than exactly 'OK' turns the
                                                            // control red at once.
                                                            Ret = s.Split(':')[1];
                                                            if (Ret != "OK")
                                                            {
                                                                if (painttimer != null)
                                                                {
                                                                    painttimer.Color = System.Drawing.Color.Red;
                                                                }
                                                            }
                                                        }
                                                        else if (s.Contains("/Msg:"))
                                                        {
                                                            Msg = s.Split(':')[1];
                                                            // The raw message goes to the debug log right away,
                                                            // before the command description replaces it.
                                                            DebugForm.WriteLineTime(Msg ?? "");
                                                        }
                                                        else if (s.Contains("/Rec:"))
                                                        {
                                                            // Backticks become spaces before storing, and the
                                                            // same conversion is applied again for validation
                                                            // below.
                                                            Rec = s.Split(':')[1].Replace('`', ' ');
                                                            Command.ValidationResult result = new Command.ValidationResult();
                                                            // The reply is checked against the definition of the
                                                            // command named in SubItems[3]. An invalid reply
                                                            // forces Ret to "ERROR" even if /Ret: said OK. That
                                                            // only holds while /Ret: comes before /Rec: in the
                                                            // reply; a later /Ret: would overwrite it.
                                                            result = Module_json.Info.Command.CheckResponse(cConfig["Protocol"].ToString(), it.SubItems[3].Text, s.Split(':')[1].Replace('`', ' '));
                                                            // Msg is replaced by the command's description, so a
                                                            // /Msg: text from the reply reaches only the debug
                                                            // log, not the detail log.
                                                            Msg = Module_json.Info.Command.GetDescription(cConfig["Protocol"].ToString(), it.SubItems[3].Text);
                                                            if (result.IsValid)
                                                            {
                                                                // The effect number comes from the command key. Only
                                                                // 0, 1 and 2 change the colour; other values leave
                                                                // it as it is.
                                                                int effect = Module_json.Info.Command.GetCommandEffect(cConfig["Protocol"].ToString(), it.SubItems[3].Text);
                                                                if (effect == 0)
                                                                {
                                                                    if (painttimer != null)
                                                                    {
                                                                        // Colour rules for the sending control: red wins and
                                                                        // is never overwritten here. Effect 0 turns the
                                                                        // colour light green only while it is still dark
                                                                        // grey. Effect 1 and 2 replace any non-red colour
                                                                        // with orange or purple, so among those the last
                                                                        // reply wins.
                                                                        if (painttimer.Color == System.Drawing.Color.DarkGray)
                                                                        {
                                                                            // Example: an effect 0 reply turns dark grey to
                                                                            // light green. A later effect 1 reply makes it
                                                                            // orange, and a following effect 0 leaves orange.
                                                                            painttimer.Color = System.Drawing.Color.LightGreen;
                                                                        }
                                                                    }
                                                                }
                                                                else if (effect == 1)
                                                                {
                                                                    if (painttimer != null)
                                                                    {
                                                                        if (painttimer.Color != System.Drawing.Color.Red)
                                                                        {
                                                                            painttimer.Color = System.Drawing.Color.Orange;
                                                                        }
                                                                    }
                                                                }
                                                                else if (effect == 2)
                                                                {
                                                                    if (painttimer != null)
                                                                    {
                                                                        if (painttimer.Color != System.Drawing.Color.Red)
                                                                        {
                                                                            painttimer.Color = System.Drawing.Color.Purple;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // An invalid reply also turns the control red, and
                                                                // that is kept for the rest of the run.
                                                                Ret = "ERROR";
                                                                if (painttimer != null)
                                                                {
                                                                    painttimer.Color = System.Drawing.Color.Red;
                                                                }
                                                                // Logged as the text after the colon, before
                                                                // backtick replacement.
                                                                DebugForm.WriteLineTime("Invalid response format: " + s.Split(':')[1]);
                                                            }
                                                        }
                                                    }
                                                    // Configured messages are checked on every reply.
                                                    // "Command failed" shows when Ret is not "OK", which
                                                    // includes a reply with no /Ret: token; "Command
                                                    // success" shows only on "OK".
                                                    if (apiinfo.Messages != null)
                                                    {
                                                        // Every row's reply checks the same message list
                                                        // from the captured action.
                                                        foreach (Dictionary<string, object> msg in apiinfo.Messages)
                                                        {
                                                            if (msg.Count > 0 && msg.Keys.ElementAt(0) == "Condition")
                                                            {
                                                                if (msg["Condition"].ToString() == "Command failed")
                                                                {
                                                                    if (Ret != "OK")
                                                                    {
                                                                        if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                                                        {
                                                                            this.Invoke((System.Delegate)(new System.Action(() =>
                                                                            {
                                                                                // The popup is prefixed with the command key from
                                                                                // SubItems[3], not the tab text, so it names the
                                                                                // row's command.
                                                                                MessageForm.Write(it.SubItems[3].Text + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en"), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                                            })));
                                                                        }
                                                                    }
                                                                }
                                                                else if (msg["Condition"].ToString() == "Command success")
                                                                {
                                                                    if (Ret == "OK")
                                                                    {
                                                                        if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                                                        {
                                                                            this.Invoke((System.Delegate)(new System.Action(() =>
                                                                            {
                                                                                MessageForm.Write(it.SubItems[3].Text + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en"), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                                            })));
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (painttimer != null)
                                                    {
                                                        // Advances once per reply whatever the outcome, so
                                                        // failed commands still count toward MaxLevel.
                                                        painttimer.CLevel++;
                                                        // Set on every reply, right after CLevel moves.
                                                        painttimer.PaintStart = true;
                                                    }
                                                    // Translates the command description, or an empty
                                                    // string when no /Rec: arrived.
                                                    Msg = LanguageManager.Translate(Msg, "English:en");
                                                    // The logged command shows the address already
                                                    // filled in, the same text that was sent.
                                                    DetailForm.Add(TabText + "_" + it.SubItems[0].Text.Replace("{Address}", cConfig["Address"].ToString()) + "_" + Rec + "_" + Ret + "_" + Msg);
                                                }));
                                            }
                                            else if (cConfig["Interface"].ToString().Contains("Ethernet"))
                                            {
                                                // The subnet check runs per row, so an unreachable
                                                // module logs one error line for every checked row.
                                                if (this.Is_SameSubnet)
                                                {
                                                    // Sends the PC's IP and port as client and the
                                                    // module's IP and configured port as server. Unlike
                                                    // the COM send, there are no address, parity or baud
                                                    // fields, but {Address} is still filled into the
                                                    // command.
                                                    ModuleClient.SendData("SendEthernet " + string.Format("/cIP:{0} ", cConfig["MyIP"]) + string.Format("/cPort:{0} ", cConfig["MyPort"]) + string.Format("/sIP:{0} ", cConfig["IP"]) + string.Format("/sPort:{0} ", cConfig["Port"]) + string.Format("/Pro:{0} ", cConfig["Protocol"]) + "/Cmd:" + it.SubItems[0].Text.Replace("{Address}", cConfig["Address"].ToString()) + "\n", new Action<string>(_response =>
                                                    {
                                                        // Same fresh per-reply state and token order as the
                                                        // COM callback.
                                                        string[] Slist = _response.Split(' ');
                                                        string Ret = "";
                                                        string Msg = "";
                                                        string Rec = "";
                                                        foreach (string s in Slist)
                                                        {
                                                            if (s.Contains("/Ret:"))
                                                            {
                                                                Ret = s.Split(':')[1];
                                                                // A non-OK result turns the control red, as on COM.
                                                                if (Ret != "OK")
                                                                {
                                                                    if (painttimer != null)
                                                                    {
                                                                        painttimer.Color = System.Drawing.Color.Red;
                                                                    }
                                                                }
                                                            }
                                                            else if (s.Contains("/Msg:"))
                                                            {
                                                                Msg = s.Split(':')[1];
                                                                DebugForm.WriteLineTime(Msg ?? "");
                                                            }
                                                            else if (s.Contains("/Rec:"))
                                                            {
                                                                // Ethernet replies are validated and logged as
                                                                // received, without the backtick-to-space
                                                                // replacement used in the COM branch.
                                                                Rec = s.Split(':')[1];
                                                                Command.ValidationResult result = new Command.ValidationResult();
                                                                // Validation sees the same raw text that is stored
                                                                // in Rec and logged.
                                                                result = Module_json.Info.Command.CheckResponse(cConfig["Protocol"].ToString(), it.SubItems[3].Text, s.Split(':')[1]);
                                                                Msg = Module_json.Info.Command.GetDescription(cConfig["Protocol"].ToString(), it.SubItems[3].Text);
                                                                if (result.IsValid)
                                                                {
                                                                    // The effect colours follow the same rules as on
                                                                    // COM.
                                                                    int effect = Module_json.Info.Command.GetCommandEffect(cConfig["Protocol"].ToString(), it.SubItems[3].Text);
                                                                    if (effect == 0)
                                                                    {
                                                                        if (painttimer != null)
                                                                        {
                                                                            if (painttimer.Color == System.Drawing.Color.DarkGray)
                                                                            {
                                                                                painttimer.Color = System.Drawing.Color.LightGreen;
                                                                            }
                                                                        }
                                                                    }
                                                                    else if (effect == 1)
                                                                    {
                                                                        if (painttimer != null)
                                                                        {
                                                                            if (painttimer.Color != System.Drawing.Color.Red)
                                                                            {
                                                                                painttimer.Color = System.Drawing.Color.Orange;
                                                                            }
                                                                        }
                                                                    }
                                                                    else if (effect == 2)
                                                                    {
                                                                        if (painttimer != null)
                                                                        {
                                                                            if (painttimer.Color != System.Drawing.Color.Red)
                                                                            {
                                                                                painttimer.Color = System.Drawing.Color.Purple;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // An invalid reply overrides Ret and turns the
                                                                    // control red, as on COM.
                                                                    Ret = "ERROR";
                                                                    if (painttimer != null)
                                                                    {
                                                                        painttimer.Color = System.Drawing.Color.Red;
                                                                    }
                                                                    DebugForm.WriteLineTime("Invalid response format: " + s.Split(':')[1]);
                                                                }
                                                            }
                                                        }
                                                        // The same Command failed / Command success rules as
                                                        // on COM.
                                                        if (apiinfo.Messages != null)
                                                        {
                                                            foreach (Dictionary<string, object> msg in apiinfo.Messages)
                                                            {
                                                                if (msg.Count > 0 && msg.Keys.ElementAt(0) == "Condition")
                                                                {
                                                                    if (msg["Condition"].ToString() == "Command failed")
                                                                    {
                                                                        if (Ret != "OK")
                                                                        {
                                                                            if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                                                            {
                                                                                this.Invoke((System.Delegate)(new System.Action(() =>
                                                                                {
                                                                                    MessageForm.Write(it.SubItems[3].Text + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en"), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                                                })));
                                                                            }
                                                                        }
                                                                    }
                                                                    else if (msg["Condition"].ToString() == "Command success")
                                                                    {
                                                                        if (Ret == "OK")
                                                                        {
                                                                            if (msg.Count > 1 && msg.Keys.ElementAt(1) == "String")
                                                                            {
                                                                                this.Invoke((System.Delegate)(new System.Action(() =>
                                                                                {
                                                                                    MessageForm.Write(it.SubItems[3].Text + ":" + LanguageManager.Translate(msg["String"].ToString(), "English:en"), new Point(ParentForm.Location.X, ParentForm.Location.Y + ParentForm.Height));
                                                                                })));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (painttimer != null)
                                                        {
                                                            // Counts every reply, whatever its outcome.
                                                            painttimer.CLevel++;
                                                            painttimer.PaintStart = true;
                                                        }
                                                        Msg = LanguageManager.Translate(Msg, "English:en");
                                                        // Logged with the same layout as the COM branch.
                                                        DetailForm.Add(TabText + "_" + it.SubItems[0].Text.Replace("{Address}", cConfig["Address"].ToString()) + "_" + Rec + "_" + Ret + "_" + Msg);
                                                    }));
                                                }
                                                else
                                                {
                                                    // One such line for every checked row while the
                                                    // module is on another subnet.
                                                    DetailForm.Add(TabText + "_--_--_ERROR_" + LanguageManager.DefaultMessages["_Not_Same_Subnet_"].GetString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (apiinfo.Name == "ReInitModule")
                        {
                            // Re-runs module initialisation directly, ignoring the loading and
                            // event flags.
                            this.InitModule();
                        }
                    }
                }
            }
        }
    }
}
