/*
 * A transparent, auto-sized label with the shared 10-point font that shows its own ToolTipText
 * through an assigned ToolTip while the mouse hovers over it, and hides the tip when the mouse
 * leaves.
 */
using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

namespace WelvaTro
{
	public class cLabel : Label
	{
		private string _tooltiptext = "";
		private ToolTip _tooltip = null;
		private int _tooltiptimestamp = 0;
		private bool _tooltip_showing = false;
		public string ToolTipText
		{
			get
			{
				return _tooltiptext;
			}
			set
			{
				_tooltiptext = value;
			}
		}
		public ToolTip _ToolTip
		{
			get
			{
				return _tooltip;
			}
			set
			{
				_tooltip = value;
			}
		}
		public cLabel()
		{
			this.AutoSize = true;
			this.Width= 100;
			this.Margin = new System.Windows.Forms.Padding(3);
			this.Anchor = AnchorStyles.None;
			this.BackColor = Color.Transparent;
			this.Font = new System.Drawing.Font("微軟正黑體", 10F, ((System.Drawing.FontStyle)((FontStyle.Regular))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
			// Nothing is shown until a ToolTip has been assigned through _ToolTip and ToolTipText
			// is non-empty; the tip is placed at the label.
			this.MouseHover += (s, e) =>
			{
				if (_tooltip != null)
				{
					if (!string.IsNullOrEmpty(_tooltiptext))
					{
						_tooltip.Show(_tooltiptext, this);
					}
				}
			};
			// Leaving the label hides the tip that hovering showed.
			this.MouseLeave += (s, e) =>
			{
				if (_tooltip != null)
				{
					_tooltip.Hide(this);
				}
			};
		}
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			// Switching AutoSize off and on makes the label measure itself again with the new
			// font; a label with AutoSize off keeps its size.
			if (AutoSize)
			{
				AutoSize = false;
				AutoSize = true;
			}
		}
	}
}
