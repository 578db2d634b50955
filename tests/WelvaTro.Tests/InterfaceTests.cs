/*
 * Exercises the Interface page of the shared program through the tree of ports and cards, a serial
 * search and an Ethernet search. The serial search is limited by the settings dialog and ended
 * early by a second click on its search button. Configure registers the dialog answer before
 * clicking the button that opens it. Every test uses the same program, so the search test restores
 * COM3's settings in a finally block before searching again.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WelvaTro.Tests
{
    [Collection("App")]
    public class InterfaceTests
    {
        readonly App app;
        public InterfaceTests(App app) { this.app = app; }

        [Fact]
        public void ListsTheKernelsPortsAndCard()
        {
            Ui.Run(() =>
            {
                var tree = Flow.Tree(app);
                Assert.Equal(new[] { "COM Port", "Ethernet" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "COM3:Simulated RS-485 bus", "COM4:Simulated RS-485 bus (empty)" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal("Ethernet:127.0.0.1", tree.Nodes[1].Nodes[0].Text);
            });
        }

        /// <summary>Answers the port's settings dialog with the given search range and protocols.</summary>
        static void Configure(App app, string port, string from, string to, bool dcon, bool modbus)
        {
            Dialogs.Answer(f => f is Interface_Settings, dialog =>
            {
                Ui.Field<cTextBox>(dialog, "sAddress_txt").Text = from;
                Ui.Field<cTextBox>(dialog, "eAddress_txt").Text = to;
                var protocols = Ui.Field<System.Collections.Generic.List<cCheckBox>>(dialog, "protocol_list");
                protocols[0].Checked = dcon;
                protocols[1].Checked = modbus;
                Ui.Find<cButton>(dialog, b => b.Text == "OK").PerformClick();
            });
            // The panel's second button opens the settings dialog; its first button, used below,
            // starts and stops a search.
            Flow.Click(Flow.Panel(app, port).Controls.OfType<cButton>().ElementAt(1));
        }

        [Fact]
        public void SettingsDialogDrivesTheNextSearchWhichStopCanEnd()
        {
            Ui.Run(() =>
            {
                Flow.Node(app, "COM3");
                // Closes every IOForm pane left open so the search starts with no module pages
                // docked.
                foreach (IOForm open in app.Dock.Contents.OfType<IOForm>().ToList()) open.Close();
                var bar = Flow.Panel(app, "COM3").Controls.OfType<cProgressBar>().First();
                Assert.True(app.Interface.ClientRectangle.Contains(Flow.Panel(app, "COM3").Bounds), "the search and settings buttons lie outside the Interface page");
                try
                {
                    // DCON only, addresses 1..200: the search finds the module at 1 first and
                    // is stopped long before it could reach the Modbus RTU module at 2.
                    Configure(app, "COM3", "1", "200", true, false);
                    // The bar's maximum follows the configured range: addresses 1 to 200 give 200.
                    Assert.Equal(200, bar.Maximum);
                    var search = Flow.Panel(app, "COM3").Controls.OfType<cButton>().First();
                    Flow.Click(search);
                    Assert.True(Ui.Until(() => Flow.Node(app, "CPSR-M7060PDG[1:DCON") != null));
                    Assert.Equal(cProgressBarMode.TextAndCurrProgress, bar.VisualMode);
                    // A second click on the same button during a search stops it; the bar then
                    // reads "Finished!!" with a value short of 200.
                    Flow.Click(search);
                    Assert.True(Ui.Until(() => bar.CustomText == "Finished!!"));
                    Assert.True(bar.Value < 200);
                    Assert.Null(Flow.Node(app, "CPSR-M7060PDG[2:"));
                }
                finally
                {
                    // Restores the range 1 to 8 with both protocols on, which the search and the
                    // value check below depend on.
                    Configure(app, "COM3", "1", "8", true, true);
                }
                Flow.Search(app, "COM3", "CPSR-M7060PDG[2:MBRTU");
                Assert.Equal("Finished!!", bar.CustomText);
                // The expected 16 equals the eight addresses of the range times the two enabled
                // protocols.
                Assert.Equal(16, bar.Value);
            });
        }

        [Fact]
        public void EthernetSearchAddsTheModuleOnTheCard()
        {
            Ui.Run(() =>
            {
                Flow.Search(app, "Ethernet", "CPSR-ET7060");
                var node = Flow.Node(app, "CPSR-ET7060");
                Assert.Equal("CPSR-ET7060[127.0.0.2/255.255.0.0]", node.Text);
                Assert.Equal("[MBTCP][1][502][Line1][255.255.0.0][127.0.0.1][00-0D-E0-00-00-01][0]", node.Info);
            });
        }
    }
}
