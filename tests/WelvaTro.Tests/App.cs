/*
 * Builds one running program shared by each xunit collection that uses it. The constructor marks
 * the settings as a first run and registers an answer for the next dialog. That answer records
 * whether the welcome dialog appeared, whether its buttons lie inside it, and clicks the button
 * next to the label with the Japanese welcome text. The constructor then creates MainForm, records
 * the language and first-run flag left behind, switches back to English and waits until the
 * Interface tree has two top-level nodes. Dock, Pane and Interface look panes up on every call,
 * and Dispose closes the main form when the collection ends.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace WelvaTro.Tests
{
    /// <summary>
    /// The program as a user starts it for the first time: MainForm, which starts the kernel
    /// stand-in, with the welcome dialog answered by its Japanese button.
    /// </summary>
    public class App : IDisposable
    {
        public MainForm Main;
        public bool WelcomeShown;
        public bool WelcomeButtonsInside;
        public string LanguageAfterWelcome;
        public bool FirstRunAfterWelcome;

        public App()
        {
            Ui.Run(() =>
            {
                WelvaTro.Properties.Settings.Default.Is_First_Run = true;
                Dialogs.Answer(f => true, welcome =>
                {
                    WelcomeShown = true;
                    WelcomeButtonsInside = welcome.Controls[0].Controls.Cast<Control>().All(p => p.Controls.OfType<cButton>().All(b => Ui.Inside(b, welcome)));
                    Ui.Find<cButton>(welcome, b => b.Parent.Controls.OfType<cLabel>().Any(l => l.Text == LanguageManager.DefaultMessages["_Welcome_"].ja)).PerformClick();
                });
                Main = new MainForm("");
                LanguageAfterWelcome = LanguageManager.GetLanguage();
                FirstRunAfterWelcome = WelvaTro.Properties.Settings.Default.Is_First_Run;
                // Resets the language so the tests that compare English texts see English,
                // whatever the welcome click chose.
                LanguageManager.SetLanguage("English:en");
                Main.Show();
                Assert.True(Ui.Until(() => Interface.Controls.OfType<cTreeView>().Any(t => t.Nodes.Count == 2)), "the Interface page lists no interfaces");
            });
        }

        public DockPanel Dock { get { return Ui.Field<DockPanel>(Main, "MainDockPanel"); } }

        public T Pane<T>() where T : DockContent { return Dock.Contents.OfType<T>().FirstOrDefault(); }

        public Interface Interface { get { return Pane<Interface>(); } }

        public void Dispose() { Ui.Run(() => Main.Close()); }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<App> { }
}

namespace WelvaTro.Tests
{
    /// <summary>A program of its own for the module-tab tests.</summary>
    [CollectionDefinition("Modules")]
    public class ModulesCollection : ICollectionFixture<App> { }
}
