/*
 * Shows an introduction page for a module named by TabText. When the form is shown, it uses that
 * name as a heading, loads .\System\Modules\<TabText>.json through Introduce_json, shows its
 * Info.Description below, then adds the single entry "00" to the command list. Controls are nested
 * by setting Parent rather than by adding them to Controls collections.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
    class IntroduceForm : DockContent
    {
        /// <summary>
        /// This field is public so other code can read the loaded data after the form has been
        /// shown.
        /// </summary>
        public JSON_Interpreter Introduce_json = new JSON_Interpreter();

        public IntroduceForm()
        {
            cFlowLayoutPanel flpc = new cFlowLayoutPanel() { AutoSize = false, Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            cFlowLayoutPanel flpc_up = new cFlowLayoutPanel() { FlowDirection = FlowDirection.LeftToRight };
            cLabel Product_Name_lab = new cLabel();
            cLabel Product_Desc_lab = new cLabel();

            cGroupBox Command_gb = new cGroupBox() { Text = "Command Introduce" };
            cTableLayoutPanel Command_tlp = new cTableLayoutPanel() { ColumnCount = 2 };
            cLabel Protocol_lab = new cLabel() { Text = "Protocol:" };
            cListBox Command_lb = new cListBox();

            Product_Name_lab.Parent = flpc_up;
            Product_Desc_lab.Parent = flpc_up;
            flpc_up.Parent = flpc;
            Command_tlp.Parent = Command_gb;
            Command_lb.Parent = Command_gb;
            Command_gb.Parent = flpc;
            flpc.Parent = this;

            this.Shown += (s, e) => {
                Product_Name_lab.Text = TabText;
                Product_Name_lab.Font = new Font("微軟正黑體", 20, FontStyle.Regular, GraphicsUnit.Point, ((byte)136));
                // TabText must be set before the form is shown, because it forms this relative
                // file path, which resolves against the current working directory.
                Introduce_json.LoadJson(".\\System\\Modules\\" + TabText + ".json");
                Product_Desc_lab.Text = Introduce_json.Info.Description;
                Product_Desc_lab.Font = new Font("微軟正黑體", 12, FontStyle.Regular, GraphicsUnit.Point, ((byte)136));

                Command_lb.Items.Add("00");

            };
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new Size(699, 405);
            this.Name = "IntroduceForm";
            this.ResumeLayout(false);
        }
    }
}
