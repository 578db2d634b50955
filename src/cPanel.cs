/*
 * A borderless, transparent panel that sizes itself to its contents and uses the shared 10-point
 * font with three-pixel margin and padding; a font change switches AutoSize off and on so it
 * measures again.
 */
using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

namespace WelvaTro
{
	public class cPanel : System.Windows.Forms.Panel
	{
		public cPanel()
		{
			this.AutoSize = true;
			BorderStyle = BorderStyle.None;
			this.BackColor = Color.Transparent;
			this.Margin = new System.Windows.Forms.Padding(3);
			this.Padding = new System.Windows.Forms.Padding(3);
			this.Font = new System.Drawing.Font("微軟正黑體", 10F, ((System.Drawing.FontStyle)((FontStyle.Regular))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
		}
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			if (AutoSize)
			{
				AutoSize = false;
				AutoSize = true;
			}
		}
	}
}
