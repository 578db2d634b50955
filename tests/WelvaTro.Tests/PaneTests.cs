/*
 * Works the main window's docked panes through their real controls. Private fields are reached by
 * name with Ui.Field, and controls are found by predicate with Ui.Find. The Command Line pane is
 * opened from the COM3 node's context menu and checked against the module on COM3. The layout
 * menus are checked through the DockPane each content sits in. Detail and message panes are fed
 * through their static methods, while the Diary pane reads today's file in the Diary folder and
 * round-trips its settings through the kernel. Each test closes what it opened, because the panes
 * stay in the shared App's dock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace WelvaTro.Tests
{
    /// <summary>The Command Line, Detail and Diary panes and the layout menus.</summary>
    [Collection("Modules")]
    public class PaneTests
    {
        readonly App app;
        public PaneTests(App app) { this.app = app; }

        /// <summary>
        /// Clicks the menu item with that text, then waits until a CommandLineForm is among the
        /// dock's contents and has a Send button. Callers get a pane whose controls are already
        /// there.
        /// </summary>
        CommandLineForm OpenCommandLine()
        {
            cTreeNode port = Flow.Node(app, "COM3");
            port.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Command Line").PerformClick();
            CommandLineForm pane = null;
            Assert.True(Ui.Until(() => (pane = app.Dock.Contents.OfType<CommandLineForm>().FirstOrDefault()) != null && Ui.Find<cButton>(pane, b => b.Name == "Send_btn") != null));
            return pane;
        }

        /// <summary>
        /// Joins all subitems with "|". The assertions' EndsWith and Contains patterns are written
        /// in this form.
        /// </summary>
        static string Row(ListViewItem item) { return string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)); }

        [Fact]
        public void CommandLineSendsRawCommandsAndAppliesReferenceCommands()
        {
            Ui.Run(() =>
            {
                CommandLineForm pane = OpenCommandLine();
                try
                {
                cButton send = Ui.Find<cButton>(pane, b => b.Name == "Send_btn");
                // The command box is the first cTextBox beside the Send button, under the same
                // parent.
                cTextBox command = send.Parent.Controls.OfType<cTextBox>().First();
                cListView log = Ui.Find<cListView>(pane, l => l.Name == "Log_lv");
                Assert.All(new Control[] { send, log, Ui.Find<cButton>(pane, b => b.Text == "Apply") }, c => Assert.True(Ui.Inside(c, pane), c.Text + " lies outside the pane"));
                command.Text = "$01M";
                Flow.Click(send);
                Assert.True(Ui.Until(() => log.Items.Count > 0));
                // Item 0 is the newest row. {CR} stands for the carriage return the command was
                // sent with, and !017060 is the reply.
                Assert.EndsWith("|$01M{CR}|!017060|OK", Row(log.Items[0]));

                // Reference browser: module file, protocol and command; Apply sends it with the
                // parameters' defaults and shows the decoded reply.
                cComboBox module = Ui.Find<cComboBox>(pane, c => c.DropDownStyle == ComboBoxStyle.DropDown);
                module.SelectedItem = module.Items.Cast<cComboBoxItem>().First(i => i.Text == "CPSR-M7060PDG");
                cListView commands = Ui.Find<cListView>(pane, l => l.Name == "Commands_lv");
                // Command entries are listed with their placeholders unfilled.
                Assert.Contains("${Address}F", commands.Items.Cast<ListViewItem>().Select(i => i.Text));
                commands.Items.Cast<ListViewItem>().First(i => i.Text == "${Address}F").Selected = true;
                // Apply fills Address with its default, which gives $01F.
                Flow.Click(Ui.Find<cButton>(pane, b => b.Text == "Apply"));
                Assert.True(Ui.Until(() => log.Items.Count > 1));
                // Item 0 again holds the newest row, so the Apply row has moved ahead of the
                // earlier $01M row.
                Assert.EndsWith("|$01F{CR}|!010105|OK", Row(log.Items[0]));
                // The reply !010105 is decoded, and its VerL of 05 appears as 5 in a read-only
                // box.
                Assert.True(Ui.Until(() => Ui.Find<cTextBox>(pane, t => t.ReadOnly && t.Text == "5") != null), "the reply's VerL is shown");
                }
                finally
                {
                    // Closed in finally so the pane does not stay docked for later tests.
                    pane.Close();
                }
            });
        }

        [Fact]
        public void LayoutMenusRedockTheDocumentsAndWindowsMenuActivates()
        {
            Ui.Run(() =>
            {
                IOForm tab = Flow.Open(app, "CPSR-M7060PDG[1:DCON");
                CommandLineForm line = OpenCommandLine();
                var windows = Ui.Field<ToolStripMenuItem>(app.Main, "Windows_tsmi");
                try
                {
                // Both contents start in one pane, overlapping.
                Assert.Same(tab.Pane, line.Pane);
                Ui.Field<ToolStripMenuItem>(app.Main, "Vertical_tsmi").PerformClick();
                // Vertical splits them into separate panes, with the command line below the tab.
                Assert.NotSame(tab.Pane, line.Pane);
                Assert.True(line.Pane.Top > tab.Pane.Top);
                Ui.Field<ToolStripMenuItem>(app.Main, "Overlapping_tsmi").PerformClick();
                Assert.Same(tab.Pane, line.Pane);
                Ui.Field<ToolStripMenuItem>(app.Main, "Horizontal_tsmi").PerformClick();
                // Horizontal puts the command line to the right of the tab.
                Assert.True(line.Pane.Left > tab.Pane.Left);

                Ui.Field<ToolStripMenuItem>(app.Main, "Overlapping_tsmi").PerformClick();
                // Each Windows menu item's Tag is its content, and clicking the item makes that
                // content active in its pane.
                windows.DropDownItems.Cast<ToolStripItem>().First(i => i.Tag == line).PerformClick();
                Assert.Same(line, line.Pane.ActiveContent);
                windows.DropDownItems.Cast<ToolStripItem>().First(i => i.Tag == tab).PerformClick();
                Assert.Same(tab, tab.Pane.ActiveContent);
                }
                finally
                {
                    line.Close();
                    tab.Close();
                }
                // Checked after both closes have run: the closed tab's menu item is gone.
                Assert.DoesNotContain(windows.DropDownItems.Cast<ToolStripItem>(), i => i.Tag == tab);
            });
        }

        [Fact]
        public void DetailPageFiltersRepeatsAndClears()
        {
            Ui.Run(() =>
            {
                DetailForm detail = app.Pane<DetailForm>();
                var list = Ui.Field<cListView>(detail, "Detail_lv");
                var filter = Ui.Field<ToolStripComboBox>(detail, "Filter_stcb");
                var error = Ui.Field<ToolStripButton>(detail, "Error_tsb");
                var repeat = Ui.Field<ToolStripButton>(detail, "Repeat_tsb");
                // Cleared first so the counts start from zero whatever earlier tests logged.
                Ui.Field<ToolStripMenuItem>(detail, "Clear_tsmi").PerformClick();
                Assert.Equal(0, list.Items.Count);
                // Each string splits at underscores into source, kind, number, status and text.
                // Row shows them from subitem 1 on, so "A_GET_2_OK_second" ends in
                // "|A|GET|2|OK|second".
                DetailForm.Add("A_GET_1_OK_first");
                DetailForm.Add("A_GET_2_OK_second");
                DetailForm.Add("B_SET_3_ERROR_failed");
                // Repeats hidden: A's OK GET is shown once, with its latest reply.
                Assert.Equal(2, list.Items.Count);
                Assert.Contains(list.Items.Cast<ListViewItem>(), i => Row(i).EndsWith("|A|GET|2|OK|second"));
                // One error row, and one row shown.
                Assert.Equal("Error(1/1)", error.Text);
                filter.SelectedItem = "B";
                // SubItems[1] holds the source, so the filter leaves only B's row.
                Assert.Equal(new[] { "B" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                filter.SelectedItem = "All";
                error.Checked = false;
                // SubItems[4] holds the status, so unchecking Error hides the ERROR row.
                Assert.DoesNotContain(list.Items.Cast<ListViewItem>(), i => i.SubItems[4].Text == "ERROR");
                error.Checked = true;
                repeat.Checked = true;
                DetailForm.Add("A_GET_4_OK_third");
                DetailForm.Add("A_GET_5_OK_fourth");
                // Two more OK GETs from A with Repeat checked still leave two rows.
                Assert.Equal(2, list.Items.Count);
                // Repeat is unchecked before the clear, so the pane is left with its buttons as it
                // started.
                repeat.Checked = false;
                Ui.Field<ToolStripMenuItem>(detail, "Clear_tsmi").PerformClick();
                Assert.Equal(0, list.Items.Count);
            });
        }

        [Fact]
        public void MessagePopUpsFillTheirFormatAndSitAboveTheScreensBottom()
        {
            Ui.Run(() =>
            {
                // The text is a composite format filled from the arguments, giving "2 of 3 modules
                // found".
                MessageForm.WriteLine("{0} of {1} modules found", 2, 3);
                Assert.True(Ui.Until(() => MessageForm.Instance.Message_flp.Controls.OfType<TextBox>().Any(t => t.Text.StartsWith("2 of 3 modules found"))));
                // The message form's bottom must lie within 20 pixels above the working area's
                // bottom.
                Assert.InRange(MessageForm.Instance.Bottom, Screen.PrimaryScreen.WorkingArea.Bottom - 20, Screen.PrimaryScreen.WorkingArea.Bottom);
            });
        }

        [Fact]
        public void DiaryListsFilesShowsLinesAndReadsAndWritesTheKernelsMode()
        {
            Ui.Run(() =>
            {
                Ui.Field<ToolStripMenuItem>(app.Main, "Diary_tsmi").PerformClick();
                DiaryManager diary = DiaryManager.Instance;
                Assert.True(diary.Visible);
                // Diary files are named by the day as yyyyMMdd.txt.
                string today = DateTime.Now.ToString("yyyyMMdd") + ".txt";
                var files = Ui.Field<cListView>(diary, "Directory_lv");
                var lines = Ui.Field<cListView>(diary, "Content_lv");
                Assert.True(Ui.Until(() => files.Items.Cast<ListViewItem>().Any(i => i.SubItems[1].Text == today)));
                files.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == today).Selected = true;
                Assert.True(Ui.Until(() => lines.Items.Cast<ListViewItem>().Any(i => Row(i).Contains("|[User Interface]|[Info]|IXRORA Robust IO Utility Start"))));
                DiaryManager.WriteLine("[Info]::written by the test");
                Assert.True(Ui.Until(() => lines.Items.Cast<ListViewItem>().Any(i => Row(i).EndsWith("|[Info]|written by the test"))));
                // Rows that come later go on numbering in file order, and a line the kernel
                // writes in two parts is shown once, whole.
                Assert.Equal(Enumerable.Range(0, lines.Items.Count).Select(n => n.ToString()), lines.Items.Cast<ListViewItem>().Select(i => i.Text));
                string path = Path.Combine("Diary", today);
                // The first half is written with no newline, in the same timestamp and "::" layout
                // as the file's other lines.
                File.AppendAllText(path, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "::[User Interface]::[Info]::half");
                // The pause lets the pane read the file while the line is unfinished. Only then is
                // the rest appended, with its newline.
                Ui.Wait(2500);
                File.AppendAllText(path, " and half\n");
                Assert.True(Ui.Until(() => lines.Items.Cast<ListViewItem>().Any(i => Row(i).Contains("|[Info]|half and half"))));
                // No row may hold either fragment alone.
                Assert.DoesNotContain(lines.Items.Cast<ListViewItem>(), i => Row(i).EndsWith("|half") || Row(i).StartsWith(" and half") || Row(i).Contains("| and half"));

                // Settings as a user sets them: the file limit, the last number box, changed and
                // confirmed, is read back from the kernel (the field cleared first, as if the
                // program had started anew) and shown when the form opens again.
                decimal[] shown = null;
                bool fit = false;
                // Opens the diary settings and records the values of all number boxes. It then
                // sets the last box, which is the file limit, and clicks the named button.
                Action<string, decimal> settings = (button, fileLimit) =>
                {
                    // Armed before Settings_btn is clicked, and matched to the form that holds a
                    // cNumericUpDown.
                    Dialogs.Answer(f => Ui.Find<cNumericUpDown>(f) != null, f =>
                    {
                        Func<Control, IEnumerable<Control>> all = null;
                        // all is declared as null first so the lambda can call itself. Controls
                        // lists only direct children, so the recursion is needed to reach boxes
                        // inside panels.
                        all = c => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));
                        var boxes = all(f).OfType<cNumericUpDown>().ToList();
                        shown = boxes.Select(b => b.Value).ToArray();
                        // Each box must fit its form and be wide enough for its text plus one
                        // vertical scroll bar's width, which leaves room for the spin buttons.
                        fit = boxes.All(b => Ui.Inside(b, f) && b.Width >= TextRenderer.MeasureText(b.Text, b.Font).Width + SystemInformation.VerticalScrollBarWidth);
                        boxes.Last().Value = fileLimit;
                        Flow.Click(Ui.Find<cButton>(f, b => b.Text == button));
                    });
                    Flow.Click(Ui.Field<cButton>(diary, "Settings_btn"));
                };
                // Confirm stores a file limit of 25.
                settings("Confirm", 25);
                Assert.True(fit, "a number box lies outside the settings form or is too narrow for its value");
                // The field is zeroed and reloaded with GetDiaryMode, so the 25 shown next can
                // only come from the kernel.
                diary.MAX_File_Limit = 0;
                DiaryManager.GetDiaryMode();
                // Cancel discards the 0. This call only records what the form shows.
                settings("Cancel", 0);
                // The last value, 25, is the limit read back. The first three are unchanged.
                Assert.Equal(new decimal[] { 1000, 1048576, 60, 25 }, shown);
                Flow.Click(Ui.Field<cButton>(diary, "Exit_btn"));
                Assert.False(diary.Visible);
            });
        }
    }
}
