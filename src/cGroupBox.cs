using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Reflection;

namespace WelvaTro
{
	public class cGroupBox : GroupBox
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
		public cGroupBox()
		{
			AutoSize = true;
			FlatStyle= FlatStyle.Flat;
			this.BackColor = Color.Transparent;
			this.Margin = new System.Windows.Forms.Padding(3);
			this.Padding = new System.Windows.Forms.Padding(3);
			this.Font = new System.Drawing.Font("微軟正黑體", 10F, ((System.Drawing.FontStyle)((FontStyle.Regular))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
			// Shows the ToolTipText of the direct child under the mouse. The property is found by
			// reflection, so any control type that has it works. _tooltip_showing stops the tip
			// from being reshown on every move.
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
							// A ToolTipText getter that returns null throws here.
							string tooltipText = property.GetValue(childControl, null).ToString();
							if (!string.IsNullOrEmpty(tooltipText))
							{
								if (!_tooltip_showing)
								{
									// 在鼠標位置顯示 ToolTip
									_tooltip.Show(tooltipText, this, e.X, e.Y);
									_tooltip_showing = true;
								}
								// Returning leaves the tip up while the mouse stays over a child
								// that has text.
								return;
							}
						}
						// Over a child with no usable text, any tip still showing is hidden.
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
		/// Sized around the preferred size of a child docked to fill it, as on Windows. Mono takes
		/// that child's current bounds instead, which the docking has just taken from this box, and
		/// counts the caption once more, so box and child grew at every layout. The child is
		/// measured unconstrained: Mono's tables fill any width they are offered.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize)
		{
			Size frame = new Size(Padding.Horizontal, Font.Height + Padding.Vertical);
			foreach (Control child in Controls)
			{
				if (child.Dock == DockStyle.Fill && child.AutoSize)
				{
					return child.GetPreferredSize(Size.Empty) + frame;
				}
			}
			return base.GetPreferredSize(proposedSize);
		}
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			// Turning AutoSize off and on again resizes the box for the new font.
			if (AutoSize)
			{
				AutoSize = false;
				AutoSize = true;
			}
		}
	}
}
