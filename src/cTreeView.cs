/*
 * A TreeView subclass that passes every window message to the base. cTreeNode is a tree node that
 * carries an Opened flag, an Info string and its own Enabled flag, and a change of Enabled spreads
 * to all of its descendants.
 */
using System.Data.Odbc;
using System.Windows.Forms;
using System.Drawing.Design;

namespace WelvaTro
{
	public class cTreeView : TreeView
	{
		private const int WM_VSCROLL = 0x0115;
		private const int WM_MOUSEWHEEL = 0x020A;
		private const int WM_MBUTTONDOWN = 0x0207;
		private const int WM_MOUSEMOVE = 0x0200;
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
		}
		public cTreeView()
		{
		}
	}
	public class cTreeNode :TreeNode
	{
		private bool _opened = false;
		private bool _enabled = true;
		private string _info = "";
		public cTreeNode(string _text)
		{
			this.Text = _text;
		}
		public bool Opened
		{
			set
			{
				if (_opened != value)
				{
					_opened = value;
				}
			}
			get
			{
				return _opened;
			}
		}
		public bool Enabled
		{
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					// The cast matches OnEnabledChanged's parameter type. This call runs only when
					// the value really changes, which also stops the cascade at nodes already in
					// the new state.
					this.OnEnabledChanged((cTreeNode)this);
				}
			}
			get
			{
				return _enabled;
			}
		}
		public string Info
		{
			set
			{
				_info = value;
			}
			get
			{
				return _info;
			}
		}
		protected virtual void OnEnabledChanged(cTreeNode node)
		{
			this.SetNodeEnable(node, node.Enabled);
			// A node not yet in a TreeView has nothing to repaint.
			this.TreeView?.Invalidate(node.Bounds);
		}
		public void SetNodeEnable(cTreeNode node, bool enable)
		{
			// Every child must be a cTreeNode, or the foreach cast throws.
			foreach (cTreeNode child in node.Nodes)
			{
				child.Enabled = enable;
				this.SetNodeEnable(child, enable);
			}
		}
	}
}
