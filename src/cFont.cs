using System.Drawing;
using System.Windows.Forms;

namespace WelvaTro
{
    public static class cFont
    {
        /// <summary>
        /// Sets font on every control of the collection and on all their children.
        /// </summary>
        public static void SetControlsFont(Control.ControlCollection controls, Font font)
        {
            foreach (Control c in controls)
            {
                c.Font = font;
                SetControlsFont(c.Controls, font);
            }
        }
    }
}
