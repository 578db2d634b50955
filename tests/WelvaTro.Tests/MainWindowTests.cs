/*
 * Drives the shared program's main window through its language menu, Style page, About box and
 * debug window. Shared state is restored in finally blocks because the later tests in the
 * collection see the same program. Each dialog is answered by registering a handler before the
 * click that opens it. Descendants walks a control tree depth-first, parent before children, so
 * labels nested in panels can be searched in screen-tree order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace WelvaTro.Tests
{
    [Collection("App")]
    public class MainWindowTests
    {
        readonly App app;
        public MainWindowTests(App app) { this.app = app; }

        ToolStripMenuItem Menu(string name) { return Ui.Field<ToolStripMenuItem>(app.Main, name); }

        [Fact]
        public void LanguageMenuRetranslatesRegisteredTexts()
        {
            Ui.Run(() =>
            {
                var items = Menu("Language_tsmi").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToList();
                // The menu must list exactly the supported languages in the same order, as
                // "name:code" texts such as "English:en".
                Assert.Equal(LanguageManager.GetSupportLanguages(), items);
                try
                {
                    Menu("Language_tsmi").DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "日本語:ja").PerformClick();
                    Assert.Equal("ファイル", Menu("File_tsmi").Text);
                    Assert.Equal("設定", Menu("Settings_stmi").Text);
                }
                finally
                {
                    // English is restored even if an assertion fails, since other tests compare
                    // English texts.
                    Menu("Language_tsmi").DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "English:en").PerformClick();
                }
                Assert.Equal("File", Menu("File_tsmi").Text);
            });
        }

        [Fact]
        public void StylePageAppliesAndSavesTheStyle()
        {
            Ui.Run(() =>
            {
                Menu("Style_tsmi").PerformClick();
                var style = app.Pane<Style>();
                Assert.Equal(DockState.DockRight, style.DockState);
                Assert.Same(app.Dock, style.Tag);
                Color old = StyleManager.Instance.BackColor;
                try
                {
                    // Back Color: a colour picked in the colour dialog, confirmed with OK.
                    Dialogs.Answer(f => f.Text == "Color", f =>
                    {
                        // Picks the colour swatch at a fixed position in the dialog; any colour
                        // that differs from the current back colour will do, as checked below.
                        Flow.Click(Descendants(f).First(c => c.GetType().Name == "SmallColorControl" && c.Location == new Point(25, 61)));
                        f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                    });
                    Flow.Click(Ui.Find<cButton>(style, b => b.Text == "Back Color"));
                    // The DetailForm pane's back colour is taken as the applied colour, which must
                    // then match the Interface page and appear as an ARGB integer in the saved
                    // JSON.
                    Color picked = app.Pane<DetailForm>().BackColor;
                    Assert.NotEqual(old.ToArgb(), picked.ToArgb());
                    Assert.Equal(picked.ToArgb(), app.Interface.BackColor.ToArgb());
                    Assert.Contains("\"BackColor\": " + picked.ToArgb(), File.ReadAllText("System/StyleSettings.json"));
                }
                finally
                {
                    // Puts the old back colour back on every pane and saves it, so
                    // StyleSettings.json does not keep the test colour.
                    foreach (Control pane in app.Dock.Contents.OfType<Control>()) StyleManager.ApplyBackColor(pane, old);
                    StyleManager.SaveStyle();
                    style.Close();
                }
            });
        }

        [Fact]
        public void AboutBoxShowsVersionsAndTheModuleFilesHash()
        {
            Ui.Run(() =>
            {
                string[] texts = null;
                Dialogs.Answer(f => true, about =>
                {
                    texts = Descendants(about).OfType<cLabel>().Select(l => l.Text).ToArray();
                    about.Close();
                });
                Menu("About_tsmi").PerformClick();
                Assert.Contains("Launcher Version:", texts);
                // Each version value is read from the label right after its caption, which relies
                // on the parent-before-children order of Descendants.
                Assert.Equal("1.0.0.0", texts[Array.IndexOf(texts, "Main part Version:") + 1]);
                string hash = texts[Array.IndexOf(texts, "IO Files Version:") + 1];
                // The module files hash must be exactly eight lowercase hex digits.
                Assert.Matches("^[0-9a-f]{8}$", hash);
            });
        }

        static System.Collections.Generic.IEnumerable<Control> Descendants(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in Descendants(c)) yield return d;
            }
        }

        [Fact]
        public void DebugWindowLogsClicksClearsAndSavesTheAudit()
        {
            Ui.Run(() =>
            {
                // Deleting the file first ensures that the check below reads the copy written by
                // the Check Language button.
                File.Delete("temp/_notrepeatstrings.json");
                Ui.Call(app.Main, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Shift | Keys.D));
                Assert.True(DebugForm.Instance.Visible);
                // A blocking request from the UI thread gets its reply while the link logs it here.
                DiaryManager.Instance.MAX_File_Limit = uint.MaxValue;
                DiaryManager.GetDiaryMode();
                Assert.NotEqual(uint.MaxValue, DiaryManager.Instance.MAX_File_Limit);
                var log = Ui.Field<cLabel>(DebugForm.Instance, "Message_lab");
                // Invokes OnClick on the exit button's parent; the debug log must then name that
                // control.
                Ui.Call(Ui.Field<Button>(app.Main, "btn_Exit").Parent, "OnClick", EventArgs.Empty);
                Assert.Contains("panel2", log.Text);
                // Ctrl+Shift+C sent to the main form must empty the debug log label.
                Ui.Call(app.Main, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Shift | Keys.C));
                Assert.Equal("", log.Text);
                Ui.Field<cButton>(DebugForm.Instance, "Check_Language_btn").PerformClick();
                Assert.Contains("Read outputs and inputs", File.ReadAllText("temp/_notrepeatstrings.json"));
                // Every module string is keyed under its module's name, plain tool tips too.
                Assert.Contains("\"CPSR-ET7060.DI0_pb.ToolTipText\"", File.ReadAllText("temp/_allstrings.json"));
                DebugForm.Instance.Close();
            });
        }
    }
}
