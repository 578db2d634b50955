/*
 * Checks app startup through the shared "App" collection fixture: where the panes dock, the start
 * line written to today's diary, the first-run welcome flow, and what Program.Main shows without
 * arguments or when the named mutex is already held. Program.Main runs by reflection on the UI
 * thread, while a dialog handler reads and closes the message box it raises.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace WelvaTro.Tests
{
    [Collection("App")]
    public class StartTests
    {
        readonly App app;
        public StartTests(App app) { this.app = app; }

        [Fact]
        public void StartOpensBothPagesAndLogsStart()
        {
            Ui.Run(() =>
            {
                Assert.Equal(DockState.DockLeft, app.Interface.DockState);
                Assert.Equal(DockState.DockBottom, app.Pane<DetailForm>().DockState);
                // The diary file is Diary/yyyyMMdd.txt for the current date, relative to the
                // working directory.
                string diary = Path.Combine("Diary", DateTime.Now.ToString("yyyyMMdd") + ".txt");
                // The existence check comes first, so the && stops a missing file from being read.
                Assert.True(Ui.Until(() => File.Exists(diary) && File.ReadAllText(diary).Contains("[User Interface]::[Info]::IXRORA Robust IO Utility Start")));
            });
        }

        [Fact]
        public void FirstRunShowsTheWelcomeDialogOnce()
        {
            Assert.True(app.WelcomeShown);
            Assert.True(app.WelcomeButtonsInside, "a language button lies outside the welcome dialog");
            Assert.Equal("日本語:ja", app.LanguageAfterWelcome);
            Assert.False(app.FirstRunAfterWelcome);
        }

        /// <summary>Runs Program.Main and answers the message box it shows.</summary>
        static string RunProgramMain(params string[] args)
        {
            string shown = null;
            Ui.Run(() =>
            {
                Dialogs.Answer(f => f is cMessageBox, box =>
                {
                    // The message is taken from the first label longer than five characters.
                    shown = Ui.Find<Label>(box, l => l.Text.Length > 5).Text;
                    box.Close();
                });
                // Main is static and non-public, so it is found by reflection; its string array is
                // wrapped as the single invoke argument.
                typeof(MainForm).Assembly.GetType("WelvaTro.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
            });
            return shown;
        }

        [Fact]
        public void WithoutArgumentsOrAsASecondCopyOnlyABoxIsShown()
        {
            Assert.Equal(LanguageManager.DefaultMessages["_Invalid_operation_"].en, RunProgramMain());
            // The running test program stands for the first copy holding the mutex.
            using (new Mutex(true, "Mutex_LANNOTRA_Main"))
            {
                // Passing "0" means the no-argument box cannot explain this result; only the held
                // mutex differs.
                Assert.Equal(LanguageManager.DefaultMessages["_Repeated_Execution_"].en, RunProgramMain("0"));
            }
        }
    }
}
