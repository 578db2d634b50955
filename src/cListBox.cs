/*
 * A borderless, single-column list box that docks to fill its parent.
 */
using System.Data.Odbc;
using System.Windows.Forms;
using System.Drawing.Design;

namespace WelvaTro
{
	public class cListBox : ListBox
	{
		public cListBox()
		{
			this.BorderStyle = BorderStyle.None;
			this.MultiColumn = false;
			this.Dock = System.Windows.Forms.DockStyle.Fill;
		}
	}
}
