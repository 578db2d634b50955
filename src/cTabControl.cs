/*
 * A tab control that docks to fill its parent and paints its own headers. Each header is filled
 * with the selected or the normal back color, and its text is drawn centered, shrunk when needed
 * to fit the tab's width. The four color setters invalidate the control so that the next paint
 * uses the new colors. Selection changes are passed on to the pages through cTabPage.Is_Selected.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WelvaTro
{
	public class cTabControl:TabControl
	{
		private Color _headerBackColor = Color.DarkGray; // 默認背景色
		private Color _headerForeColor = Color.White; // 默認前景色
		private Color _selectedHeaderBackColor = Color.DarkKhaki; // 選中背景色
		private Color _selectedHeaderForeColor = Color.Black; // 選中前景色

		public cTabControl()
		{
			Dock = DockStyle.Fill;
			Font = new System.Drawing.Font("微軟正黑體", 10F, ((System.Drawing.FontStyle)((FontStyle.Regular))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
			// With UserPaint set, OnPaint below draws the headers instead of the system.
			// AllPaintingInWmPaint and DoubleBuffer paint in one buffered pass, which avoids
			// flicker.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}
		// 提供公開屬性以設置配色
		public Color HeaderBackColor
		{
			get => _headerBackColor;
			set
			{
				_headerBackColor = value;
				Invalidate();
			}
		}

		public Color HeaderForeColor
		{
			get => _headerForeColor;
			set
			{
				_headerForeColor = value;
				Invalidate();
			}
		}

		public Color SelectedHeaderBackColor
		{
			get => _selectedHeaderBackColor;
			set
			{
				_selectedHeaderBackColor = value;
				Invalidate();
			}
		}

		public Color SelectedHeaderForeColor
		{
			get => _selectedHeaderForeColor;
			set
			{
				_selectedHeaderForeColor = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			// The whole surface is first cleared to the parent's back color, so any area that no
			// header or page fill covers matches the parent.
			g.Clear(Parent.BackColor);
			for (int i = 0; i < TabPages.Count; i++)
			{
				Rectangle rect = GetTabRect(i);

				// 背景填充
				bool isSelected = SelectedIndex == i;
				using (SolidBrush backgroundBrush = new SolidBrush(isSelected ? _selectedHeaderBackColor : _headerBackColor))
				{
					g.FillRectangle(backgroundBrush, rect);
				}

				// 動態調整字體大小以適應寬度
				Color textColor = isSelected ? _selectedHeaderForeColor : _headerForeColor;
				string text = TabPages[i].Text;
				SizeF textSize = g.MeasureString(text, Font);
				float adjustedFontSize = textSize.Width;
				float scale = 1.0f;

				// Text is only ever scaled down, never enlarged: a 120-pixel caption in an
				// 80-pixel tab gives a scale of 0.667, so a 10-point font is drawn at about 6.7
				// points.
				if (adjustedFontSize > rect.Width)
				{
					scale = (rect.Width) / adjustedFontSize;
				}

				// 繪製標題文字
				using (SolidBrush textBrush = new SolidBrush(textColor))
				using (StringFormat format = new StringFormat
				{
					Alignment = StringAlignment.Center,
					LineAlignment = StringAlignment.Center
				})
				using (Font adjustedFont = new Font(Font.FontFamily, Font.Size * scale))
				{
					g.DrawString(text, adjustedFont, textBrush, rect, format);
				}
			}

			if (SelectedTab != null)
			{
				// The selected page's bounds are filled with the selected header color, so the
				// page area matches its header.
				Rectangle selectedTabRect = TabPages[SelectedIndex].Bounds;

				// 背景填充
				using (SolidBrush backgroundBrush = new SolidBrush(_selectedHeaderBackColor))
				{
					g.FillRectangle(backgroundBrush, selectedTabRect);
				}
			}
		}
		protected override void OnDeselected(TabControlEventArgs e)
		{
			// The cast throws for a page that is not a cTabPage. Mono deselects when the first page
			// is added, while no tab is selected yet.
			base.OnDeselected(e);
			if (SelectedTab != null) ((cTabPage)(object)SelectedTab).Is_Selected = false;
		}
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			// Is_Selected raises the page's Selected event only on a change from false to true.
			// With no page left, nothing is selected.
			base.OnSelectedIndexChanged(e);
			if (SelectedTab != null) ((cTabPage)(object)SelectedTab).Is_Selected = true;
		}
	}
}
