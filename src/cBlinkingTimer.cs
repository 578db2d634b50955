/*
 * Produces an on/off Status that alternates on a schedule: a 10 ms WinForms timer polls a
 * Stopwatch that times the current phase. BlinkingStart zeroes the clock and starts ticking, each
 * tick flips Status once its phase has lasted long enough, and BlinkingStop halts both and clears
 * Status to 0. Status_Invert is only stored here, for consumers that read Status.
 */
using System;
using System.Diagnostics;

namespace WelvaTro
{
    public class cBlinkingTimer : System.Windows.Forms.Timer
    {
        private Stopwatch _stopwatch;
        private int _high_distance = 0;
        private int _low_distance = 0;
        private int _status = 0;
        private bool _status_invert = false;
        private bool _hl_invert = false;
        public cBlinkingTimer() : base() 
        {
            this.Interval = 10;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        public void BlinkingStart()
        {
            _stopwatch.Reset();
            _stopwatch.Start();
            Start();
        }

        public void BlinkingReset()
        {
            // Zeroes and stops the phase clock but not the ticks, so no phase change happens until
            // BlinkingStart runs it again, unless a distance is 0 or less.
            _stopwatch.Reset();
        }

        public void BlinkingStop()
        {
            _stopwatch.Stop();
            Stop();
            _status = 0;
        }

        public int High_Distance
        {
            get { return _high_distance; }
            set { _high_distance = value; }
        }

        public int Low_Distance
        {
            get { return _low_distance; }
            set { _low_distance = value; }
        }

        public int Status
        {
            get
            {
                return _status;
            } 
            set 
            { 
                _status = value; 
            }
        }

        public bool Status_Invert
        {
            get { return _status_invert; }
            set { _status_invert = value; }
        }

        public bool HL_Invert
        {
            get { return _hl_invert; }
            set { _hl_invert = value; }
        }

        protected override void OnTick(EventArgs e)
        {
            base.OnTick(e);
            // The low phase is Status XOR HL_Invert equal to 0 and lasts Low_Distance ms; the high
            // phase lasts High_Distance ms. With HL_Invert false, Low 300 and High 200, Status
            // stays 0 for at least 300 ms, then 1 for at least 200 ms, switching on the first tick
            // past each limit.
            if ((_status ^ (_hl_invert ? 1 : 0)) == 0)
            {
                if (_stopwatch.ElapsedMilliseconds >= _low_distance)
                {
                    _status = (1 ^ ((_hl_invert ? 1 : 0)));
                    // Stopwatch.Reset also stops it, so Start is needed to time the next phase.
                    _stopwatch.Reset();
                    _stopwatch.Start();
                }
            }
            else
            {
                if (_stopwatch.ElapsedMilliseconds >= _high_distance)
                {
                    _status = (0 ^ ((_hl_invert ? 1 : 0)));
                    _stopwatch.Reset();
                    _stopwatch.Start();
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if (_stopwatch != null) _stopwatch.Stop();
            }
            base.Dispose(disposing);
        }
    }
}
