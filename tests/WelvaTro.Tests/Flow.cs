using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WelvaTro.Tests
{
    /// <summary>What a user does on the Interface page, through the page's own handlers.</summary>
    static class Flow
    {
        public static cTreeView Tree(App app) { return app.Interface.Controls.OfType<cTreeView>().First(); }

        /// <summary>A module's address as the search reports it or as a tab rewrites it: [01: is [1:.</summary>
        public static string Norm(string text) { return System.Text.RegularExpressions.Regex.Replace(text, @"\[0+(\d)", "[$1"); }

        public static cTreeNode Node(App app, string prefix)
        {
            cTreeView tree = Tree(app);
            tree.ExpandAll();
            foreach (TreeNode group in tree.Nodes)
                foreach (TreeNode port in group.Nodes)
                {
                    if (port.Text.StartsWith(prefix)) return (cTreeNode)port;
                    foreach (TreeNode module in port.Nodes)
                        if (Norm(module.Text).StartsWith(prefix)) return (cTreeNode)module;
                }
            return null;
        }

        public static cFlowLayoutPanel Panel(App app, string port)
        {
            return app.Interface.Controls.OfType<cFlowLayoutPanel>().First(p => p.Name == port);
        }

        /// <summary>Presses a port's search button and waits for the search to end.</summary>
        public static void Search(App app, string port, string found)
        {
            // A port with an open module tab searches no more.
            foreach (var open in app.Dock.Contents.OfType<WeifenLuo.WinFormsUI.Docking.DockContent>().Where(f => (f is IOForm || f is CommandLineForm) && f.TabText.Contains("::" + port)).ToList()) open.Close();
            cButton search = Panel(app, port).Controls.OfType<cButton>().First();
            Flow.Click(search);
            Assert.True(Ui.Until(() => search.DialogResult == DialogResult.OK && Node(app, found) != null), "search on " + port + " found no " + found);
        }

        /// <summary>Double-clicks a module row and waits until its tab has loaded.</summary>
        public static IOForm Open(App app, string module)
        {
            // A tab left open by an earlier test is closed, so that this one loads anew.
            foreach (IOForm open in app.Dock.Contents.OfType<IOForm>().Where(f => Norm(f.TabText).StartsWith(module)).ToList()) open.Close();
            cTreeView tree = Tree(app);
            if (Node(app, module) == null) Search(app, module.Contains("ET") ? "Ethernet" : "COM3", module);
            tree.SelectedNode = Node(app, module);
            Ui.Call(tree, "OnDoubleClick", EventArgs.Empty);
            IOForm tab = null;
            Assert.True(Ui.Until(() => (tab = app.Dock.Contents.OfType<IOForm>().FirstOrDefault(f => Norm(f.TabText).StartsWith(module))) != null && Ui.Field<bool>(tab, "Is_Loading_Finish")), module + " did not load");
            return tab;
        }

        public static Control Ctl(IOForm tab, string name) { return tab._Controls[name]; }

        /// <summary>A click as the control raises it, also where the control is scrolled or paged out of view.</summary>
        public static void Click(Control control) { Ui.Call(control, "OnClick", EventArgs.Empty); }

        /// <summary>The Detail page's newest line holding text, once one comes.</summary>
        public static string Detail(App app, string text)
        {
            ListView list = Ui.Field<cListView>(app.Pane<DetailForm>(), "Detail_lv");
            string line = null;
            Ui.Until(() => (line = list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).FirstOrDefault(l => l.Contains(text))) != null);
            return line;
        }
    }
}

namespace WelvaTro.Tests
{
    static class Dialogs
    {
        /// <summary>
        /// Acts on the next modal form that matches, once it shows. An action that fails closes
        /// the form, so that the test goes on to its checks instead of waiting on the form.
        /// </summary>
        public static void Answer(Func<Form, bool> match, Action<Form> act)
        {
            var answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x.Visible && match(x));
                if (f == null) return;
                answer.Stop();
                try { act(f); }
                catch (Exception) { f.Close(); }
            };
            answer.Start();
        }

        /// <summary>Collects the first label of each of the next count modal forms and closes them.</summary>
        public static List<string> CloseNext(int count)
        {
            var texts = new List<string>();
            var answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x.Visible);
                if (f == null) return;
                texts.Add(Ui.Find<Label>(f, l => l.Text.Length > 0)?.Text);
                f.Close();
                if (texts.Count == count) answer.Stop();
            };
            answer.Start();
            return texts;
        }

        /// <summary>Types a path into the next file dialog and confirms it.</summary>
        public static void ChooseFile(string path)
        {
            Answer(f => Ui.Find<Button>(f, b => b.Text.Contains("Open") || b.Text.Contains("Save")) != null, f =>
            {
                Ui.Find<ComboBox>(f, c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Ui.Find<Button>(f, b => b.Text.Contains("Open") || b.Text.Contains("Save")).PerformClick();
            });
        }
    }
}
