/*
 * Checks three ways of closing MainForm: the exit button, the Exit menu item and Ctrl+Shift+Q sent
 * to OnKeyDown. Each must hide or dispose the form, end the process held in its KernelProcess
 * field and add exactly one stop line to today's diary file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WelvaTro.Tests
{
    public class ExitTests
    {
        /// <summary>Starts the program, closes it the given way and checks the stop.</summary>
        static void StartAndClose(Action<MainForm> close)
        {
            Ui.Run(() =>
            {
                WelvaTro.Properties.Settings.Default.Is_First_Run = false;
                var main = new MainForm("");
                main.Show();
                Process kernel = Ui.Field<Process>(main, "KernelProcess");
                string diary = Path.Combine("Diary", DateTime.Now.ToString("yyyyMMdd") + ".txt");
                // Counting before the close makes the check relative, because earlier runs on the
                // same day have already left stop lines in the file.
                int stops = File.ReadAllText(diary).Split('\n').Count(l => l.EndsWith("IXRORA Robust IO Utility Stop"));
                close(main);
                Assert.True(Ui.Until(() => main.IsDisposed || !main.Visible));
                Assert.True(kernel.HasExited);
                Assert.Equal(stops + 1, File.ReadAllText(diary).Split('\n').Count(l => l.EndsWith("IXRORA Robust IO Utility Stop")));
            });
        }

        [Fact]
        public void ExitButtonMenuAndCtrlShiftQCloseTheProgramAndTheKernel()
        {
            StartAndClose(main => Flow.Click(Ui.Field<Button>(main, "btn_Exit")));
            StartAndClose(main => Ui.Field<ToolStripMenuItem>(main, "Exit_tsmi").PerformClick());
            StartAndClose(main => Ui.Call(main, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Shift | Keys.Q)));
        }
    }
}
