using System;
using System.Data.Odbc;
using System.Windows.Forms;
using System.Drawing.Design;

namespace WelvaTro
{
	public class cListView : ListView
	{
		private string _columnsheaders = "";
		public string ColumnsHeaders
		{
			get { return _columnsheaders; }
			set {
				_columnsheaders = value;
				// Each set adds one column per comma-separated name and keeps earlier columns. The
				// second column, where there is one, is the wide one.
				foreach (string t in _columnsheaders.Split(new char[] { ',' })){
					this.Columns.Add(t);
				}
				this.Columns[0].Width = 100;
				if (this.Columns.Count > 1)
				{
					this.Columns[1].Width = 250;
				}
			}
		}
		public cListView()
		{
			this.BorderStyle = BorderStyle.None;
			this.MultiSelect = false;
			this.UseCompatibleStateImageBehavior = false;
			this.FullRowSelect = true;
			this.View = System.Windows.Forms.View.Details;
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			HeaderStyle = ColumnHeaderStyle.Nonclickable;
		}
	}
}
