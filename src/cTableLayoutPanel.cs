using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Reflection;

namespace WelvaTro
{
	public class cTableLayoutPanel : TableLayoutPanel
	{
		private ToolTip _tooltip = null;
		private bool _tooltip_showing = false;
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
		public cTableLayoutPanel()
		{
			Dock = DockStyle.Fill;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
			this.BackColor = Color.Transparent;
			this.Margin = new System.Windows.Forms.Padding(1);
			this.Padding = new System.Windows.Forms.Padding(1);
			this.Font = new System.Drawing.Font("微軟正黑體", 10F, ((System.Drawing.FontStyle)((FontStyle.Regular))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
			// Displays a child's ToolTipText when the mouse is over it, read by reflection so any
			// control with that property qualifies. The tip is shown once per entry and hidden
			// when the mouse is elsewhere.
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
							// Throws if the child's ToolTipText returns null.
							string tooltipText = property.GetValue(childControl, null).ToString();
							if (!string.IsNullOrEmpty(tooltipText))
							{
								if (!_tooltip_showing)
								{
									// 在鼠標位置顯示 ToolTip
									_tooltip.Show(tooltipText, this, e.X, e.Y);
									_tooltip_showing = true;
								}
								// Returning leaves the tip in place while the mouse remains over
								// the child.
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
		/// An AutoSize table that is not docked takes its preferred size after each layout. On
		/// Windows its parent does that; Mono's AutoSize form skips its children's layout while
		/// the form is already larger than its contents.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			if (AutoSize && Dock == DockStyle.None)
			{
				Size = GetPreferredSize(Size.Empty);
			}
		}
	}
}
