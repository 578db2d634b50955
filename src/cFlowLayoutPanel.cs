using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Reflection;

namespace WelvaTro
{
	public class cFlowLayoutPanel : FlowLayoutPanel
	{
		private ToolTip _tooltip = null;
		private bool _tooltip_showing = false;
		private Control _tooltip_child = null;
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
		public cFlowLayoutPanel()
		{
			AutoSize = true;
			Height = 10;
			Width = 10;
			this.BorderStyle = BorderStyle.None;
			this.BackColor = Color.Transparent;
			this.Margin = new System.Windows.Forms.Padding(1);
			this.Padding = new System.Windows.Forms.Padding(1);
			this.Font = new System.Drawing.Font("微軟正黑體", 10F, ((System.Drawing.FontStyle)((FontStyle.Regular))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));

			// Shows the ToolTipText of the direct child under the mouse, found by reflection on
			// any control type. The flag and the child it was shown for prevent re-showing on
			// each move over the same child, and leaving such a child hides the tip.
			this.MouseMove += (s, e) =>
			{
				if (_tooltip != null)
				{
					// 找到鼠標位置下的子控件
					Control childControl = this.GetChildAtPoint(e.Location);
					if (childControl != null)
					{
						// 檢查子控件的類型並顯示 ToolTip
						PropertyInfo property = childControl.GetType().GetProperty("ToolTipText");
						if (property != null)
						{
							// A null ToolTipText from the child throws here.
							string tooltipText = property.GetValue(childControl, null).ToString();
							if (!string.IsNullOrEmpty(tooltipText))
							{
								// A tip is shown again when the mouse moves on to another child.
								if (!_tooltip_showing || _tooltip_child != childControl)
								{
									// 在鼠標位置顯示 ToolTip
									_tooltip.Show(tooltipText, this, e.X, e.Y);
									_tooltip_showing = true;
									_tooltip_child = childControl;
								}
								// Returning keeps the tip visible while the mouse stays over the
								// child.
								return;
							}
						}
						if (_tooltip_showing)
						{
							_tooltip.Hide(this);
							_tooltip_showing = false;
						}
					}
					if (_tooltip_showing)
					{
						_tooltip.Hide(this);
						_tooltip_showing = false;
					}
				}
				if (_tooltip_showing)
				{
					_tooltip.Hide(this);
					_tooltip_showing = false;
				}
			};
		}
		/// <summary>
		/// Mono measures a row or column that exactly fills the proposed size as overflowing and
		/// wraps it, where its layout places it on one line: one pixel more keeps the two alike.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize)
		{
			return base.GetPreferredSize(new Size(proposedSize.Width > 0 ? proposedSize.Width + 1 : 0, proposedSize.Height > 0 ? proposedSize.Height + 1 : 0));
		}
		/// <summary>
		/// A child docked to fill a top-down column is stretched by Mono only to the other
		/// children's width, even when it needs more; on Windows its own preferred width counts too.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			foreach (Control child in Controls)
			{
				if (FlowDirection == FlowDirection.TopDown && child.Dock == DockStyle.Fill && child.AutoSize)
				{
					child.Width = Math.Max(child.Width, child.GetPreferredSize(Size.Empty).Width);
				}
			}
		}
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			if (AutoSize)
			{
				// Turning AutoSize off and on again re-lays out the panel for the new font.
				AutoSize = false;
				AutoSize = true;
			}
		}
	}
}
