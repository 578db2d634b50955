/*
 * Checks the program's rule classes directly, with no module or kernel in the loop: translation
 * lookups, command building and reply checking from module files, expression evaluation, control
 * edge cases, and Interface_Settings' mask conversion. Each test runs inside Ui.Run because
 * several create WinForms controls. Module() loads a fresh interpreter each time, so a test that
 * changes a command's Range or RevTemplate changes only its own copy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WelvaTro.Tests
{
    /// <summary>The rules the jobs rest on, through the program's own classes.</summary>
    public class RulesTests
    {
        [Fact]
        public void TranslationLevelsFlagWhatMatchedAndWarnOnAnotherLevel()
        {
            Ui.Run(() =>
            {
                    // level is reset before each call so each assertion sees only that call's
                    // flags.
                    int level = 0;
                    Assert.Equal("ファイル", LanguageManager.Translate("File", "English:en", "日本語:ja", Check_String_Level.Word, ref level));
                    Assert.Equal((int)Check_String_Level.Word, level);
                    level = 0;
                    // Asked at String level, "File" is found only at Word level, so level gets
                    // Word together with the warning flag.
                    LanguageManager.Translate("File", "English:en", "日本語:ja", Check_String_Level.String, ref level);
                    Assert.Equal((int)(Check_String_Level.Word | Check_String_Level.warning), level);
                    level = 0;
                    string message = LanguageManager.DefaultMessages["_Not_Support_"].en;
                    // A default message's English text translates to its Japanese text at Message
                    // level.
                    Assert.Equal(LanguageManager.DefaultMessages["_Not_Support_"].ja, LanguageManager.Translate(message, "English:en", "日本語:ja", Check_String_Level.Message, ref level));
                    Assert.Equal((int)Check_String_Level.Message, level);
                    level = 0;
                    LanguageManager.Translate("no such text", "English:en", "日本語:ja", Check_String_Level.Message, ref level);
                    // Text found at no level sets the 0x100 bit, and only that bit is checked.
                    Assert.Equal(0x100, level & 0x100);
            });
        }

        /// <summary>
        /// Returns a new interpreter with the DCON module file loaded.
        /// </summary>
        static JSON_Interpreter Module()
        {
            var json = new JSON_Interpreter();
            json.LoadJson("System/Modules/CPSR-M7060PDG.json");
            return json;
        }

        [Fact]
        public void CommandsAreBuiltFromValidParametersOnly()
        {
            Ui.Run(() =>
            {
                var command = Module().Info.Command;
                // Address "1" and DO "5" are padded to two digits: @ + 01 + 05.
                Assert.Equal("@0105", command.BuildCommand("DCON", "SetDO", new Dictionary<string, string> { { "Address", "1" }, { "DO", "5" } }));
                // Out of its range (00_0F) a value is left out and its placeholder stays.
                Assert.Equal("@01{DO}", command.BuildCommand("DCON", "SetDO", new Dictionary<string, string> { { "Address", "01" }, { "DO", "1F" } }));
                // Modbus: address 02, function 06, register 0001, value 0007.
                Assert.Equal("020600010007", command.BuildCommand("MBRTU", "SetWatchdogTime", new Dictionary<string, string> { { "Address", "02" }, { "WdtTime", "0007" } }));
                // With no parameters given, the result is null rather than a partly filled
                // command.
                Assert.Null(command.BuildCommand("MBRTU", "ReadDIO", new Dictionary<string, string>()));
            });
        }

        [Fact]
        public void RepliesAreCheckedAgainstTheReplyTemplates()
        {
            Ui.Run(() =>
            {
                var command = Module().Info.Command;
                // The template splits ">0A05" into DO 0x0A = 10 and DI 0x05 = 5.
                var dio = command.CheckResponse("DCON", "ReadDIO", ">0A05");
                Assert.True(dio.IsValid);
                Assert.Equal(10, dio.Result["DO"]);
                Assert.Equal(5, dio.Result["DI"]);
                // Three digits where the template needs four, so no match.
                Assert.False(command.CheckResponse("DCON", "ReadDIO", ">0A5").IsValid);
                // DO 0x1F falls outside the range 00 to 0F.
                Assert.False(command.CheckResponse("DCON", "ReadDIO", ">1F05").IsValid);
                // Modbus reply: address 02, function 03, byte count 02, data 01 05, giving VerH 1
                // and VerL 5.
                var version = command.CheckResponse("MBRTU", "ReadFirmware", "0203020105");
                Assert.True(version.IsValid);
                Assert.Equal(1, version.Result["VerH"]);
                Assert.Equal(5, version.Result["VerL"]);
                // 0x83 is function 03 with its high bit set, the form of a Modbus exception reply,
                // and it is refused.
                Assert.False(command.CheckResponse("MBRTU", "ReadFirmware", "0283").IsValid);
                // A parameter whose file gives no Range is not range-checked.
                command.DCON.First(c => c.Name == "ReadDIO").Parameters.ForEach(p => p.Range = "");
                Assert.True(command.CheckResponse("DCON", "ReadDIO", ">0A05").IsValid);
                // A reply template that captures nothing accepts the reply it matches.
                command.ModbusRTU.First(c => c.Name == "SetDO").RevTemplate = "020F00000004";
                Assert.True(command.CheckResponse("MBRTU", "SetDO", "020F00000004").IsValid);
                var udp = new JSON_Interpreter();
                udp.LoadJson("System/Modules/CPSR-ET7060.json");
                udp.Info.Command.UDPSearch[0].RevTemplate = "ET7060,OK";
                // The UDPSearch list is checked under its own kind and its first entry's name.
                Assert.True(udp.Info.Command.CheckResponse("UDPSearch", udp.Info.Command.UDPSearch[0].Name, "ET7060,OK").IsValid);
            });
        }

        [Fact]
        public void ExpressionFunctionsReadControlsAndConvert()
        {
            Ui.Run(() =>
            {
                var check = new cCheckBox { Checked = true };
                var number = new cNumericUpDown { Value = 42 };
                var controls = new Dictionary<string, Control> { { "Enable_chk", check }, { "Time_nud", number } };
                // A checked checkbox reads as 1.
                var condition = new Expression_Function("GetValue(Enable_chk) == 1");
                condition.SetParametersfromControls(controls);
                Assert.True((bool)condition.ReturnObject());
                // 42 gives "2A".
                var hex = new Expression_Function("ToHex(GetValue(Time_nud))");
                hex.SetParametersfromControls(controls);
                Assert.Equal("2A", hex.ReturnString());
                var signed = new Expression_Function("HexToInt16(Raw)");
                signed.SetParametersfromData(new Dictionary<string, object> { { "Raw", "FFFE" } });
                // 0xFFFE read as a signed 16-bit value is 65534 − 65536 = −2.
                Assert.Equal("-2", signed.ReturnString());
                // A parameter outside a call and two calls side by side ask for what they name.
                var scaled = new Expression_Function("Raw * 2");
                scaled.SetParametersfromData(new Dictionary<string, object> { { "Raw", 21 } });
                Assert.True(scaled.Is_Valid());
                // The same expression with no data given is not valid.
                Assert.False(new Expression_Function("Raw * 2").Is_Valid());
                var sum = new Expression_Function("ToInt16(A) + ToInt16(B)");
                sum.SetParametersfromData(new Dictionary<string, object> { { "A", 1 }, { "B", 2 } });
                Assert.True(sum.Is_Valid());
                // OR with a non-number gives "0".
                Assert.Equal("0", new Expression_Function("OR(5, 'x')").ReturnString());
            });
        }

        [Fact]
        public void ControlsHoldAtTheirEdges()
        {
            Ui.Run(() =>
            {
                // A list with one column header only.
                Assert.Single(new cListView { ColumnsHeaders = "Name" }.Columns.Cast<ColumnHeader>());
                // A node disabled while the tree is still being built.
                new cTreeNode("COM3").Enabled = false;
                // A lamp's colour paints the lamp, not the whole control.
                var lamp = new cPictureBox { Status = true, Shape = 0 };
                // OnColor is set after Status and Shape, and the back colour still stays
                // Transparent.
                lamp.OnColor = System.Drawing.Color.Red;
                Assert.Equal(System.Drawing.Color.Transparent, lamp.BackColor);
                // A tab control whose last page goes.
                using (var form = new Form())
                {
                    // The form is shown so the tab control has a handle before its only page is
                    // added and then cleared.
                    var tabs = new cTabControl { Parent = form };
                    form.Show();
                    tabs.TabPages.Add(new cTabPage { Text = "Only" });
                    tabs.TabPages.Clear();
                    Assert.Null(tabs.SelectedTab);
                }
            });
        }

        [Fact]
        public void InterfaceSettingsDialogTurnsBoxesIntoMasks()
        {
            Ui.Run(() =>
            {
                // Index 1 holds the address, index 3 the baud mask, index 2 the protocol mask and
                // index 5 the checksum mask, all in hex, as the expected result shows.
                var dialog = new Interface_Settings { Settings = new[] { "1", "8", "3", "10", "1", "1", "32" } };
                string timeout = null;
                bool baud115200 = false, fits = false;
                Dialogs.Answer(f => f == dialog, f =>
                {
                    timeout = Ui.Field<cTextBox>(dialog, "Timeout_txt").Text;
                    var bauds = Ui.Field<List<cCheckBox>>(dialog, "baudrate_list");
                    // "10" is 0x10 = 1 << 4, so bauds[4] comes up checked.
                    baud115200 = bauds[4].Checked;
                    // The dialog must lie on the working area, with OK and Cancel inside it.
                    fits = Screen.PrimaryScreen.WorkingArea.Contains(dialog.Bounds) && Ui.Inside(Ui.Find<cButton>(dialog, b => b.Text == "OK"), dialog) && Ui.Inside(Ui.Find<cButton>(dialog, b => b.Text == "Cancel"), dialog);
                    // Adds 1 << 10 = 0x400 to 0x10, which gives "410".
                    bauds[10].Checked = true;
                    // 3 with bit 0 cleared is 2.
                    Ui.Field<List<cCheckBox>>(dialog, "protocol_list")[0].Checked = false;
                    // 1 with bit 1 set is 3.
                    Ui.Field<List<cCheckBox>>(dialog, "checksum_list")[1].Checked = true;
                    // 300 is 0x12C in hex.
                    Ui.Field<cTextBox>(dialog, "eAddress_txt").Text = "300";
                    Ui.Find<cButton>(dialog, b => b.Text == "OK").PerformClick();
                });
                // ShowDialog blocks until the armed action has clicked OK.
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.Equal("50", timeout);
                Assert.True(baud115200);
                Assert.True(fits, "the dialog or its OK and Cancel lie off the screen");
                Assert.Equal(new[] { "1", "12C", "2", "410", "1", "3", "32" }, dialog.Settings);

                // OK on a timeout that is no number, then Cancel: the settings stay as they were.
                string[] before = { "1", "8", "3", "10", "1", "1", "32" };
                // A clone, so before stays untouched for the comparison.
                var cancelled = new Interface_Settings { Settings = (string[])before.Clone() };
                Dialogs.Answer(f => f == cancelled, f =>
                {
                    Ui.Field<cTextBox>(cancelled, "eAddress_txt").Text = "300";
                    Ui.Field<cTextBox>(cancelled, "Timeout_txt").Text = "soon";
                    Ui.Find<cButton>(cancelled, b => b.Text == "OK").PerformClick();
                });
                // A timeout that is not a number keeps OK from closing the dialog with OK.
                Assert.NotEqual(DialogResult.OK, cancelled.ShowDialog());
                // Every setting is unchanged, including the address typed before OK.
                Assert.Equal(before, cancelled.Settings);
            });
        }
    }
}
