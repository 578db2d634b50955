/*
 * A scrollable, borderless tab page. It raises Selected when cTabControl marks it selected and
 * logs its name and caption on click. When a ToolTip is assigned, it shows the ToolTipText of the
 * direct child under the mouse, read by reflection from any control type.
 */
using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Reflection;

namespace WelvaTro
{
	public class cTabPage : TabPage
	{
		private bool _is_selected = false;
		public event EventHandler Selected;
		private ToolTip _tooltip = null;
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
		private bool _tooltip_showing;
		public bool Is_Selected {
			get {
				return _is_selected;
			}
			// Selected fires only on a change from false to true, before the new value is stored,
			// and with null event data; setting true again while already selected raises nothing.
			set {
				if (_is_selected==false && value == true)
				{
					if(Selected!=null)
						Selected(this, null);
				}
				_is_selected = value;
			}
		}
		public cTabPage()
		{
			this.AutoScroll = true;
			this.BorderStyle = BorderStyle.None;
			this.Font = new System.Drawing.Font("微軟正黑體", 10F, ((System.Drawing.FontStyle)((FontStyle.Regular))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));

			this.Click += (s, e) =>
			{
				DebugForm.WriteLineTime(Name + ":" + Text);
			};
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
							string tooltipText = property.GetValue(childControl, null).ToString();
							if (!string.IsNullOrEmpty(tooltipText))
							{
								// The flag stops the tip from being shown again on every mouse
								// move while it is up; hovering over a child without text, or over
								// no child, hides it.
								if (!_tooltip_showing)
								{
									// 在鼠標位置顯示 ToolTip
									_tooltip.Show(tooltipText, this, e.X, e.Y);
									_tooltip_showing = true;
								}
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
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e); // 保證其他繪製邏輯正常
		}
	}
}
