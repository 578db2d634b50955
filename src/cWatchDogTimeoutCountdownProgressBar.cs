/*
 * A progress bar that counts down a watchdog timeout. Setting Milliseconds fills the bar and
 * starts a stopwatch and a 50 ms timer. Each tick then shrinks Value to the time left, fades the
 * bar from light green toward dark red and updates the caption. Once the elapsed time passes the
 * maximum, the countdown stops and TimeoutOccurred is raised.
 */
using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Diagnostics;

namespace WelvaTro
{
	public class cWatchDogTimeoutCountdownProgressBar : cProgressBar
	{
		Stopwatch _stopwatch;
		Timer _timer;
		public Timer Timer
		{
			get
			{
				return _timer;
			}
			set
			{
				_timer = value;
			}
		}
		private int _milliseconds;
		public int Milliseconds
		{
			get
			{
				return _milliseconds;
			}
			set
			{
				_milliseconds = value;
				CustomText = string.Format("Watch Dog Timeout countdown {0} (ms)", _milliseconds);
				// Maximum is assigned before Value, so Value never exceeds the bar's maximum; a
				// value of 0 or less sets the bar but starts nothing.
				Value = Maximum = _milliseconds;
				if (_milliseconds > 0)
				{
					ProgressColor = Color.LightGreen;
					_stopwatch.Reset();
					_stopwatch.Start();
					Timer.Start();
				}
			}
		}
		public event EventHandler TimeoutOccurred;
		public cWatchDogTimeoutCountdownProgressBar()
		{
			Value = 0;
			Maximum = 100;
			Height = 20;
			Margin = new Padding(0);
			Style = ProgressBarStyle.Continuous;
			VisualMode = cProgressBarMode.CustomText;
			CustomText = string.Format("Watch Dog Timeout countdown {0} (ms)",_milliseconds);
			TextFont = new System.Drawing.Font("微軟正黑體", 9F, ((System.Drawing.FontStyle)((FontStyle.Regular))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
			_stopwatch = new Stopwatch();
			Timer = new Timer();
			Timer.Interval = 50;
			Timer.Tick += new EventHandler(cTimer_Tick);
		}
		private void cTimer_Tick(object sender, EventArgs e)
		{
			if (Maximum > 0)
			{
				float progress = Math.Min((float)Value / (float)Maximum, 1.0f);
				// 計算每個顏色分量的值
				int red = (int)(Color.DarkRed.R + (Color.LightGreen.R - Color.DarkRed.R) * progress);
				int green = (int)(Color.DarkRed.G + (Color.LightGreen.G - Color.DarkRed.G) * progress);
				int blue = (int)(Color.DarkRed.B + (Color.LightGreen.B - Color.DarkRed.B) * progress);
				ProgressColor = Color.FromArgb(red, green, blue);
			}
			else
			{
				ProgressColor = Color.DarkRed;
			}
			if(_stopwatch.ElapsedMilliseconds > Maximum)
			{
				Value = 0;
				_milliseconds = 0;
				Timer.Stop();
				_stopwatch.Stop();
				_stopwatch.Reset();
				// Setting Milliseconds to 0 during a countdown makes Maximum 0, so the next tick
				// ends the countdown without raising the event.
				if (Maximum > 0)
				{
					TimeoutOccurred?.Invoke(this, null);
				}
			}
			else
			{
				Value=(Maximum - (int)_stopwatch.ElapsedMilliseconds);
				_milliseconds= (Maximum - (int)_stopwatch.ElapsedMilliseconds);
			}
			CustomText=string.Format("Watch Dog Timeout countdown {0} (ms)", _milliseconds);
		}
		protected override void Dispose(bool disposing)
		{
			// A countdown still running stops with the control and raises nothing more.
			if (disposing)
			{
				Timer.Stop();
				Timer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
