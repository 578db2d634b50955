/*
 * A button-style check box whose checked state starts and stops an internal 50 ms WinForms Timer;
 * it re-raises that timer's ticks as its own Tick event and switches its text between CheckedText
 * and UncheckedText. Each tick of a cResponsePaintTimer invalidates the control, and OnPaint draws
 * a bottom bar from that timer's Stage, Percent and Color.
 */
using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;

namespace WelvaTro
{
	public class cTimer : CheckBox
	{
		private Timer _timer;
		private cResponsePaintTimer _responsepainttimer;
		public cResponsePaintTimer ResponsePaintTimer
		{
			get
			{
				return _responsepainttimer;
			}
			set
			{
				_responsepainttimer = value;
			}
		}
		private string _checkedtext = string.Empty;
		public string CheckedText
		{
			get { return _checkedtext; }
			set
			{
				_checkedtext = value;
				if (Checked) Text = value;
			}
		}
		private string _uncheckedtext = string.Empty;
		public string UncheckedText
		{
			get { return _uncheckedtext; }
			set
			{
				_uncheckedtext = value;
				if (!Checked) Text = value;
			}
		}
		public int Interval
		{
			get
			{
				return _timer.Interval;
			}
			set
			{
				// Interval reads and writes whichever timer the Timer property currently holds.
				_timer.Interval = value;
			}
		}

		public Timer Timer
		{
			get
			{
				return _timer;
			}
			// Only the timer created in the constructor has cTimer_Tick attached; a timer set here
			// raises no Tick on this control.
			set
			{
				_timer = value;
			}
		}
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
		public event EventHandler Tick;
		public cTimer()
		{
			AutoSize = true;
			Width = 150;
			
			Anchor = AnchorStyles.None;
			BackColor = Color.Transparent;
			TextAlign = ContentAlignment.MiddleCenter;
			FlatStyle = FlatStyle.Standard;

			this.Appearance = Appearance.Button;
			this.Timer = new Timer();
			this.Timer.Interval = 50;
			this.Timer.Tick += new EventHandler(cTimer_Tick);
			this.Font = new System.Drawing.Font("微軟正黑體", 10F, ((System.Drawing.FontStyle)((FontStyle.Regular))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));

			this.ResponsePaintTimer = new cResponsePaintTimer();
			this.ResponsePaintTimer.Tick += (s, e) => { ResponsePaintTick(s, e); };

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
		private void ResponsePaintTick(object sender, EventArgs e)
		{
			this.Invalidate();
		}
		private void cTimer_Tick(object sender, EventArgs e)
		{
			// Each tick of the internal timer is raised again as this control's Tick, with this
			// control as the sender.
			if (this.Tick != null)
			{
				this.Tick(this, e);
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			// Stage 0 draws a 4-pixel line along the bottom whose length is Percent times the
			// width; for example, 0.5 on a 150-pixel button reaches x = 75. Stage 1 draws a
			// full-width 5-pixel line with alpha Percent times 255, so 0.5 gives 127. Any other
			// stage draws only the button.
			if (ResponsePaintTimer.Stage == 0)
			{
				base.OnPaint(e);
				using (Pen pen = new Pen(ResponsePaintTimer.Color, 4))
				{
					e.Graphics.DrawLine(pen, 0, Height - 1, (ResponsePaintTimer.Percent) * Width, Height - 1);
				}
			}
			else if (ResponsePaintTimer.Stage == 1)
			{
				base.OnPaint(e);
				var new_color = Color.FromArgb((int)(ResponsePaintTimer.Percent * 255), ResponsePaintTimer.Color);
				using (Pen pen = new Pen(new_color, 5))
				{
					e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
				}
			}
			else
			{
				base.OnPaint(e);
			}
		}
		protected override void OnCheckedChanged(EventArgs e)
		{
			base.OnCheckedChanged(e);
			// Text and timer follow the check state only when both texts are set; if either is
			// empty, checking neither relabels the button nor starts the timer.
			if (!string.IsNullOrEmpty(CheckedText) && !string.IsNullOrEmpty(UncheckedText))
			{
				Text = Checked ? CheckedText : UncheckedText;
				if (Checked)
				{
					this.Timer.Start();
				}
				else
				{
					this.Timer.Stop();
				}
			}
		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			this.Timer.Dispose();
			this.ResponsePaintTimer.Dispose();
		}
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			if (AutoSize)
			{
				AutoSize = false;
				AutoSize = true;
			}
		}
	}
}
