/*
 * A square picture box that draws a status lamp over its image: the shape picked by Shape is
 * filled with OnColor when Status is true and with OffColor otherwise. The setters invalidate the
 * control so that OnPaint redraws from the current fields, and resizing keeps the width equal to
 * the height. Hovering shows ToolTipText through an assigned ToolTip.
 */
using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

namespace WelvaTro {
	public class cPictureBox : PictureBox {
		private Color _oncolor = Color.Green;
		private Color _offcolor = Color.DarkGray;
		private int _shape = 0;
		private bool _status = false;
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
		public cPictureBox()
		{
			Width = 15;
			Height = 15;
			Anchor = AnchorStyles.None;
			this.BorderStyle = BorderStyle.None;
			BackColor = Color.Transparent;
			SizeMode = PictureBoxSizeMode.StretchImage;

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
		}
		public Color OnColor {
			get {
				return _oncolor;
			}
			set {
				_oncolor = value;
				// Only the lamp of the state currently shown is repainted; the background keeps
				// its own color, so the shape stays visible.
				if (_status) Invalidate();
			}
		}
		public Color OffColor {
			get {
				return _offcolor;
			}
			set {
				_offcolor = value;
				if (!_status) Invalidate();
			}
		}
		public int Shape
		{
			get
			{
				return _shape;
			}
			set
			{
				_shape = value;
				Invalidate();
			}
		}
		public bool Status
		{
			get
			{
				return _status;
			}
			set
			{
				_status = value;
				Invalidate();
			}
		}
		/// <summary>
		/// The base paint runs first, so any image lies under the lamp. Shape 0 is an ellipse, 1 a
		/// rectangle and 2 an upward triangle; any other value except 3 draws nothing over the
		/// base.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe) {
			base.OnPaint(pe);

			Graphics g = pe.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			if (_shape == 0) {
				using (SolidBrush brush = new SolidBrush(_status ? _oncolor : _offcolor)) {
					g.FillEllipse(brush, 0, 0, Width - 1, Height - 1);
				}
			} else if (_shape == 1) {
				using (SolidBrush brush = new SolidBrush(_status ? _oncolor : _offcolor)) {
					g.FillRectangle(brush, 0, 0, Width - 1, Height - 1);
				}
			} else if (_shape == 2) {
				using (SolidBrush brush = new SolidBrush(_status ? _oncolor : _offcolor)) {
					Point[] trianglePoints = new Point[] {
						new Point(Width / 2, 0),
						new Point(Width, Height),
						new Point(0, Height)
					};
					g.FillPolygon(brush, trianglePoints);
				}
			}else if(_shape==3) {
				using (SolidBrush brush = new SolidBrush(_status ? _oncolor : _offcolor)) {
					// Under the path's default alternate fill, the rectangle inset 5 pixels lies
					// inside the ellipse and stays unfilled, which leaves a disc with a square
					// hole: on a 15 by 15 box the hole is the 5 by 5 square at (5,5).
					using (System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath()) {
						gp.AddEllipse(0, 0, Width - 1, Height - 1);
						gp.AddRectangle(new Rectangle(5, 5, Width-10, Height-10));
						g.FillPath(brush, gp);
					}
				}
			}
		}
		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// Setting Width raises one more resize, which finds Width already equal to Height and
			// changes nothing; a height of 20 gives a 20 by 20 box.
			Width = Height;
			Invalidate();
		}
	}
}
