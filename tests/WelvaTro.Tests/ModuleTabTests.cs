/*
 * Drives module tabs end to end through the running app. Each test opens a tab for a module row,
 * works its controls, and checks the outcome three ways: through the controls, through the Detail
 * log rows, and by querying the module directly with Kernel. Kernel and Outputs open their own
 * connection to the local listener, so they can read or change a module's outputs behind the tab's
 * back. The Modules collection makes these tests share one App and run one after another. That is
 * why tests put back the module file, stop timers and close tabs before they finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Xunit;

namespace WelvaTro.Tests
{
    /// <summary>The module tab's jobs, on tabs opened from the Interface page.</summary>
    [Collection("Modules")]
    public class ModuleTabTests
    {
        /// <summary>
        /// Prefixes of module row texts. The tests expect the first to answer DCON at address 1 and
        /// the second Modbus RTU at address 2 on the same port.
        /// </summary>
        const string Dcon = "CPSR-M7060PDG[1:DCON";
        const string Rtu = "CPSR-M7060PDG[2:MBRTU";
        const string Eth = "CPSR-ET7060";
        readonly App app;
        public ModuleTabTests(App app) { this.app = app; }

        static string Kernel(string command)
        {
            var client = new TCPClientNoBlock("127.0.0.1", 35770);
            string reply = null;
            client.SendData(command + "\n", r => reply = r);
            SpinUntil(() => reply != null);
            client.Close();
            return reply;
        }

        /// <summary>
        /// The result of Ui.Until is asserted, so a condition that never comes true fails the test
        /// instead of being passed over.
        /// </summary>
        static void SpinUntil(Func<bool> f) { Assert.True(Ui.Until(f)); }

        /// <summary>Every pop-up message shown from now on; a message fades after a second.</summary>
        static HashSet<string> WatchMessages()
        {
            // The set keeps every text ever seen, so a message can still be asserted after its box
            // has faded away.
            var seen = new HashSet<string>();
            // A WinForms timer ticks on the UI thread, so this must be called inside Ui.Run.
            // Polling every 20 ms is well under the one-second life of a message.
            var watch = new Timer { Interval = 20 };
            watch.Tick += (s, e) => seen.UnionWith(MessageForm.Instance.Message_flp.Controls.OfType<TextBox>().Select(t => t.Text));
            watch.Start();
            return seen;
        }

        [Fact]
        public void OpeningLoadsTheFileAndFillsControlsFromTheModule()
        {
            // Sets address 1's outputs to 06 before the tab opens (DO1 and DO2 on, DO0 off), which
            // is the state the checkbox assertion expects to read back.
            Kernel("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:115200 /Cmd:@0106");
            // The file holds a control entry whose name is null.
            const string file = "System/Modules/CPSR-M7060PDG.json";
            // The raw bytes are kept so the finally block can put the shipped file back exactly,
            // because later tests and RulesTests load the same file.
            byte[] shipped = File.ReadAllBytes(file);
            var module = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
            ((Newtonsoft.Json.Linq.JArray)module["UI"]["Controls"]).Add(Newtonsoft.Json.Linq.JObject.Parse("{\"Type\": \"cLabel\", \"Name\": null, \"Text\": \"en::Note\", \"Parent\": \"IO_flp\"}"));
            // The tab loads this rewritten file when it opens, so the null-named entry goes
            // through the same loading path as the shipped controls.
            File.WriteAllText(file, module.ToString());
            try
            {
                Ui.Run(() =>
                {
                    IOForm tab = Flow.Open(app, Dcon);
                    Assert.Equal(new[] { "I/O", "Settings", "Backup" }, ((TabControl)tab._Controls["IO_tc"]).TabPages.Cast<TabPage>().Select(p => p.Text));
                    Assert.Equal("0105", Flow.Ctl(tab, "Version_txt").Text);
                    // The text box shows the firmware digits, while the config holds the same
                    // digits read as hex: 0x105 = 256 + 5 = 261.
                    Assert.Equal("261", tab.cConfig["Version"].ToString());
                    Assert.True(((cCheckBox)Flow.Ctl(tab, "DO1_chk")).Checked && ((cCheckBox)Flow.Ctl(tab, "DO2_chk")).Checked && !((cCheckBox)Flow.Ctl(tab, "DO0_chk")).Checked);
                    Assert.True(((cPictureBox)Flow.Ctl(tab, "DI2_pb")).Status);
                    Assert.Equal(new[] { "9600", "19200", "38400", "57600", "115200" }, ((cComboBox)Flow.Ctl(tab, "Baud_cb")).Items.Cast<cComboBoxItem>().Select(i => i.Text));
                    Assert.DoesNotContain(tab.Controls.Cast<Control>(), c => c is Panel && c.BackColor == System.Drawing.Color.DarkGray);
                    // The debug window's language audit reads the same file.
                    Flow.Click(Ui.Field<cButton>(DebugForm.Instance, "Check_Language_btn"));
                    // The key is built as module name, control name and property. The null name
                    // leaves nothing between the two dots.
                    Assert.Contains("\"CPSR-M7060PDG..Text\"", File.ReadAllText("temp/_allstrings.json"));
                });
            }
            finally
            {
                // Runs even when an assertion inside Ui.Run fails, so the extra entry never
                // outlives this test.
                File.WriteAllBytes(file, shipped);
            }
        }

        [Fact]
        public void FailedInitialReadsAreLoggedAndWarned()
        {
            Ui.Run(() =>
            {
                // A module row the search did not report: nothing answers at address 7.
                var port = Flow.Node(app, "COM3");
                // Adds a row by hand at address 7, so both initial reads of the tab go unanswered.
                app.Interface.AddModule_invoke(port, "C7060[7:DCON:115200:N81]");
                // Armed before the tab opens, so that the two warning dialogs the failed reads
                // raise are closed and their texts collected. The list fills as they appear, hence
                // the wait for two entries.
                List<string> warnings = Dialogs.CloseNext(2);
                IOForm tab = Flow.Open(app, "CPSR-M7060PDG[7:");
                Assert.True(Ui.Until(() => warnings.Count == 2));
                Assert.Contains("Invalid module version", warnings[0]);
                Assert.Contains("Response data mismatch", warnings[1]);
                // The Detail row for command @07 on COM3 records the attempt as ERROR with
                // Timeout.
                Assert.Contains("ERROR|Timeout", Flow.Detail(app, "CPSR-M7060PDG[7:DCON:115200:N81]::COM3|@07"));
                tab.Close();
            });
        }

        [Fact]
        public void SendRecvCmdsWritesReadsBackAndLogs()
        {
            Ui.Run(() =>
            {
                IOForm tab = Flow.Open(app, Dcon);
                var do0 = (cCheckBox)Flow.Ctl(tab, "DO0_chk");
                // The target state is the opposite of whatever the module holds now, so the test
                // passes from either starting state.
                bool on = !do0.Checked;
                Flow.Click(do0);
                Assert.Equal(on, do0.Checked);
                // The test expects input DI0 to follow DO0 once the write has been read back.
                Assert.True(Ui.Until(() => ((cPictureBox)Flow.Ctl(tab, "DI0_pb")).Status == on));
                // Picks the Detail row for a reply beginning with ">" from address 1 on COM3. That
                // is the read that follows the write, named "Read outputs and inputs".
                string line = Flow.Detail(app, "::COM3|@01|>");
                Assert.EndsWith("|OK|Read outputs and inputs", line);
                Assert.Equal(System.Drawing.Color.LightGreen, do0.ResponsePaintTimer.Color);
                // Bit 0 of address 1's outputs is DO0, so the module itself must hold the state
                // the checkbox shows.
                Assert.Equal(on, (Outputs(1) & 1) == 1);
            });
        }

        static int Outputs(int address)
        {
            string rec = Kernel("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:115200 /Cmd:@0" + address);
            // Takes the two hex digits right after "/Rec:>", which is six characters long, hence
            // the +6. For example, "/Rec:>0905" gives "09", which is 9.
            return Convert.ToInt32(rec.Substring(rec.IndexOf("/Rec:>") + 6, 2), 16);
        }

        [Fact]
        public void ParameterSourcesAndReferTargets()
        {
            Ui.Run(() =>
            {
                IOForm tab = Flow.Open(app, Dcon);
                // Control (a combo box's code) in, Para -> Control out.
                var pattern = (cComboBox)Flow.Ctl(tab, "Pattern_cb");
                // Index 2 carries the code 5. The Pattern command sends it, and the module's
                // outputs become 5, which is DO0 and DO2.
                pattern.SelectedIndex = 2;
                Flow.Click(Flow.Ctl(tab, "Pattern_btn"));
                Assert.True(Ui.Until(() => Flow.Ctl(tab, "Pattern_txt").Text == "5"));
                Assert.Equal(5, Outputs(1));
                // Input: a literal value.
                Flow.Click(Flow.Ctl(tab, "AllOn_btn"));
                // 15 is 0x0F, all four outputs on. DO3's checkbox being checked shows the tab took
                // the new state back from the module.
                Assert.True(Ui.Until(() => Outputs(1) == 15 && ((cCheckBox)Flow.Ctl(tab, "DO3_chk")).Checked));
                // ControlStr and Controlf in; Refe (bit), Refef, Para -> Current and Para -> this out.
                ((cCheckBox)Flow.Ctl(tab, "WdtEnable_chk")).Checked = true;
                ((cNumericUpDown)Flow.Ctl(tab, "WdtTime_nud")).Value = 42;
                Flow.Click(Flow.Ctl(tab, "SetWdt_btn"));
                // 42 is 0x2A, so the watchdog query's reply must end in 2A once the module holds
                // the new time.
                Assert.True(Ui.Until(() => Kernel("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:115200 /Cmd:~012").EndsWith("/Rec:!0112A")));
                // The parameters are shared by the list's commands: the Modbus command's four digits
                // stand there last.
                Assert.True(Ui.Until(() => tab.cConfig.ContainsKey("WdtTime") && tab.cConfig["WdtTime"].ToString() == "002A"), "Para -> Current");
                // Para -> this renames the tab to the full module spec, with the address now two
                // digits and the baud and parity filled in.
                Assert.True(Ui.Until(() => tab.TabText == "CPSR-M7060PDG[01:DCON:115200:N81]::COM3"), "Para -> this: " + tab.TabText);
                // The tab's Tag is its tree node, and the node's Tag is its menu item. The rename
                // has to reach all three.
                Assert.Equal("CPSR-M7060PDG[01:DCON:115200:N81]", ((cTreeNode)tab.Tag).Text);
                Assert.Equal(tab.TabText, ((ToolStripMenuItem)((cTreeNode)tab.Tag).Tag).Text);
                // Closed so later tests open their own tab rather than finding this renamed one.
                tab.Close();
            });
        }

        [Fact]
        public void ModbusRtuModuleUsesItsOwnCommandList()
        {
            Ui.Run(() =>
            {
                IOForm tab = Flow.Open(app, Rtu);
                // The RTU row reads the same firmware digits through its own command list.
                Assert.Equal("0105", Flow.Ctl(tab, "Version_txt").Text);
                var do3 = (cCheckBox)Flow.Ctl(tab, "DO3_chk");
                Assert.False(do3.Checked);
                Flow.Click(do3);
                Assert.True(Ui.Until(() => ((cPictureBox)Flow.Ctl(tab, "DI3_pb")).Status));
                // In Modbus terms this is address 02, function 0F (write multiple coils), start
                // 0000, count 0004, one data byte 08. That byte is bit 3, which is DO3.
                Assert.EndsWith("|OK|Set outputs", Flow.Detail(app, "::COM3|020F000000040108"));
                // ControlX: the watchdog time as four hex digits.
                ((cCheckBox)Flow.Ctl(tab, "WdtEnable_chk")).Checked = true;
                ((cNumericUpDown)Flow.Ctl(tab, "WdtTime_nud")).Value = 7;
                Flow.Click(Flow.Ctl(tab, "SetWdt_btn"));
                // Function 06 writes register 0001 with 0007. Here the watchdog time 7 appears as
                // the four hex digits 0007.
                Assert.EndsWith("|OK|Set host watchdog time", Flow.Detail(app, "::COM3|020600010007|"));
                tab.Close();
            });
        }

        [Fact]
        public void SetControlsTimerAndWatchdogCountdown()
        {
            Ui.Run(() =>
            {
                IOForm tab = Flow.Open(app, Dcon);
                var enable = (cCheckBox)Flow.Ctl(tab, "WdtEnable_chk");
                var time = Flow.Ctl(tab, "WdtTime_nud");
                enable.Checked = false;
                // The enable checkbox switches the time box on and off immediately, with no module
                // round trip.
                Assert.False(time.Enabled);
                enable.Checked = true;
                Assert.True(time.Enabled);

                // Feed starts the countdown at once: the state label changes and the progress bar
                // is above zero before any wait.
                Flow.Click(Flow.Ctl(tab, "Feed_btn"));
                var countdown = (cWatchDogTimeoutCountdownProgressBar)Flow.Ctl(tab, "WDT_cpb");
                Assert.Equal("Counting down", Flow.Ctl(tab, "WdtState_lbl").Text);
                Assert.True(countdown.Value > 0);
                // Uses a larger limit than the other waits because the countdown must run out
                // completely.
                Assert.True(Ui.Until(() => Flow.Ctl(tab, "WdtState_lbl").Text == "Watchdog timed out", 8000));

                // Auto read: each tick reads the module again, so the tab follows outputs set
                // behind its back.
                var timer = (cTimer)Flow.Ctl(tab, "Auto_tmr");
                // Checking a cTimer starts it and flips its text. Each tick then rereads the
                // module.
                timer.Checked = true;
                Assert.Equal("Stop auto read", timer.Text);
                try
                {
                    // 09 is DO0 and DO3, set directly on the module while the tab is not acting.
                    Kernel("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:115200 /Cmd:@0109");
                    Assert.True(Ui.Until(() => ((cCheckBox)Flow.Ctl(tab, "DO3_chk")).Checked && ((cCheckBox)Flow.Ctl(tab, "DO0_chk")).Checked));
                    // 00 clears all outputs. The auto read must clear DO3's checkbox again.
                    Kernel("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:115200 /Cmd:@0100");
                    Assert.True(Ui.Until(() => !((cCheckBox)Flow.Ctl(tab, "DO3_chk")).Checked));
                }
                finally
                {
                    // Stops the timer even on failure, so this tab issues no reads during later
                    // tests.
                    timer.Checked = false;
                }
            });
        }

        [Fact]
        public void EthernetTabSearchesAndUpdatesFirmware()
        {
            string bin = Path.Combine(Path.GetTempPath(), "welvatro-bin");
            Directory.CreateDirectory(bin);
            string firmware = Path.Combine(bin, "CPSRET7060_fw.hex");
            // Deleted first because the archiver's add command adds to an existing archive.
            // Without this, the zip would hold files left by earlier runs.
            File.Delete(firmware);
            // Eleven blocks of 256 bytes: the kernel counts them in hex, up to B.
            File.WriteAllText(Path.Combine(bin, "main.bin"), new string('x', 2600));
            string broken = Path.Combine(bin, "CPSRET7060_broken.hex");
            // A plain text file under a firmware name, used to see the update refused.
            File.WriteAllText(broken, "not an archive");
            // Zips main.bin into the .hex file and waits for the process to exit, so the archive
            // is complete before the tab reads it.
            Process.Start(new ProcessStartInfo("7za", "a -tzip \"" + firmware + "\" \"" + Path.Combine(bin, "main.bin") + "\"") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            Ui.Run(() =>
                {
                    // Watching starts before the tab opens, so no message from opening or updating
                    // is missed.
                    HashSet<string> messages = WatchMessages();
                    IOForm tab = Flow.Open(app, Eth);
                    Assert.Equal("0200", Flow.Ctl(tab, "Version_txt").Text);

                    // Search fills the alias and MAC boxes from the module's answer.
                    Flow.Click(Flow.Ctl(tab, "Search_btn"));
                    Assert.True(Ui.Until(() => Flow.Ctl(tab, "Alias_txt").Text == "Line1"));
                    Assert.Equal("00-0D-E0-00-00-01", Flow.Ctl(tab, "MAC_txt").Text);

                    // The file choice is armed before Update is clicked, so the file dialog the
                    // button opens gets this path.
                    Dialogs.ChooseFile(firmware);
                    Flow.Click(Flow.Ctl(tab, "Update_btn"));
                    // The firmware transfer gets the longest limit in the file.
                    Assert.True(Ui.Until(() => Flow.Detail(app, "Update Firmware|Finished|OK") != null, 20000));
                    Assert.True(Ui.Until(() => messages.Any(m => m.EndsWith("Firmware updated."))));
                    // Files unpacked for the update do not stay behind, neither after success nor
                    // after the refusal below.
                    Assert.Empty(Directory.GetDirectories("temp/update"));

                    // An archive that cannot be unpacked is refused before anything is sent.
                    Dialogs.ChooseFile(broken);
                    Flow.Click(Flow.Ctl(tab, "Update_btn"));
                    Assert.True(Ui.Until(() => messages.Contains("The firmware file cannot be used.")));
                    Assert.Empty(Directory.GetDirectories("temp/update"));
                    tab.Close();
                });
        }

        [Fact]
        public void BackupFileLoadsSavesAndRestores()
        {
            string dir = Path.Combine(Path.GetTempPath(), "welvatro-backup");
            Directory.CreateDirectory(dir);
            string backup = Path.Combine(dir, "backup.json");
            string saved = Path.Combine(dir, "saved.json");
            File.Delete(saved);
            // The backup holds the module name, address "01", the "ASC Code" field, version 261
            // (0x105), then one colon-separated entry. The list shows the entry's first field.
            File.WriteAllText(backup, JsonConvert.SerializeObject(new[] { "CPSR-M7060PDG", "01", "ASC Code", "261", "@{Address}09:09:Outputs 0 and 3:SetDO" }));
            // Outputs are cleared first, so the value 9 after Restore can only have come from the
            // backup's entry.
            Kernel("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:115200 /Cmd:@0100");
            Ui.Run(() =>
            {
                IOForm tab = Flow.Open(app, Dcon);
                var list = (cListView)Flow.Ctl(tab, "Backup_lv");
                // The list must not be covered by the panel that holds its buttons.
                Assert.False(list.Bounds.IntersectsWith(Flow.Ctl(tab, "Backup_flp").Bounds), "the list lies under its buttons");
                Dialogs.ChooseFile(backup);
                Flow.Click(Flow.Ctl(tab, "Load_btn"));
                Assert.Equal("@{Address}09", list.Items[0].Text);
                // Loaded entries come in checked, and Restore sends the checked ones.
                Assert.True(list.Items[0].Checked);

                Flow.Click(Flow.Ctl(tab, "Restore_btn"));
                // Restore fills {Address} with 01 and sends @0109, so the outputs become 9 (DO0
                // and DO3).
                Assert.True(Ui.Until(() => Outputs(1) == 9));

                Dialogs.ChooseFile(saved);
                Flow.Click(Flow.Ctl(tab, "Save_btn"));
                // Saving writes the same array back, and the entry still carries its {Address}
                // placeholder.
                Assert.Equal(new[] { "CPSR-M7060PDG", "01", "ASC Code", "261", "@{Address}09:09:Outputs 0 and 3:SetDO" }, JsonConvert.DeserializeObject<string[]>(File.ReadAllText(saved)));

                // Read module again: the tab shows what the module now holds.
                Kernel("SendCOM /COM:COM3 /Pro:DCON /Par:N81 /Bau:115200 /Cmd:@0106");
                // ReInit rereads the module, so the 06 just set from outside appears as DO1 on and
                // DO0 off.
                Flow.Click(Flow.Ctl(tab, "ReInit_btn"));
                Assert.True(Ui.Until(() => ((cCheckBox)Flow.Ctl(tab, "DO1_chk")).Checked && !((cCheckBox)Flow.Ctl(tab, "DO0_chk")).Checked));
            });
        }

        [Fact]
        public void ClosingUnregistersTextsAndReleasesTheConnection()
        {
            Ui.Run(() =>
            {
                // Starts with no module tabs open, so the texts and the connection checked below
                // belong to this tab alone.
                foreach (IOForm other in app.Dock.Contents.OfType<IOForm>().ToList()) other.Close();
                IOForm tab = Flow.Open(app, Dcon);
                Control label = Flow.Ctl(tab, "DO_lbl");
                // While the tab is open, its label is registered with LanguageManager.
                Assert.NotEmpty(LanguageManager.GetObjectLanguage(label));
                // The client is kept before Close, because the tab is gone afterwards.
                TCPClientNoBlock client = tab.ModuleClient;
                tab.Close();
                Assert.Null(LanguageManager.GetObjectLanguage(label));
                // The disconnect is awaited rather than asserted at once, since it may complete
                // after Close returns.
                Assert.True(Ui.Until(() => !client.Is_Connect));
            });
        }
    }
}
