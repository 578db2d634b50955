/*
 * Extends CheckBox, drawn as a toggle button, with the shared animated underline, a colored bar
 * per state at rest, a caption per state and an optional blinking mode. Blinking starts a
 * cBlinkingTimer whose ticks drive BlinkTick, which sets Checked from the timer's Status; the
 * resulting CheckedChanged swaps the caption and the next paint picks the bar color. The
 * cResponsePaintTimer is wired as in cButton, invalidating on each tick so OnPaint can read Stage
 * and Percent.
 */
using System;
using System.Windows.Forms;
using WelvaTro;
using System.Drawing;

namespace WelvaTro
{
    /// <summary>
    /// コントロールにアニメーションを追加したチェックボックスクラス
    /// </summary>
    public class cCheckBox : System.Windows.Forms.CheckBox
    {
        private cResponsePaintTimer _responsepainttimer;
        private cBlinkingTimer _blinkingtimer;

        /// <summary>
        /// Setting true restarts the blink clock and its ticks; setting false stops them and clears
        /// the timer's Status to 0, leaving Checked at whatever the last tick set.
        /// </summary>
        public bool Blinking
        {
            get
            {
                return _blinking;

            }
            set 
            { 
                _blinking = value;
                if (_blinking)
                    _blinkingtimer.BlinkingStart();
                else
                    _blinkingtimer.BlinkingStop();
            }
        }

        /// <summary>
        /// These forward to the blinking timer: HL_Invert swaps which Status value is the low
        /// phase, and the two distances are the phase lengths in ms.
        /// </summary>
        public bool Blink_HL_Invert
        {
            get { return _blinkingtimer.HL_Invert; }
            set { _blinkingtimer.HL_Invert = value; }
        }

        /// <summary>
        /// Read only by BlinkTick here, where it swaps which Status value means checked.
        /// </summary>
        public bool Blink_Status_Invert
        {
            get { return _blinkingtimer.Status_Invert; }
            set { _blinkingtimer.Status_Invert = value; }
        }

        public int High_Distance
        {
            get { return _blinkingtimer.High_Distance; }
            set { _blinkingtimer.High_Distance = value; }
        }

        public int Low_Distance
        {
            get { return _blinkingtimer.Low_Distance; }
            set { _blinkingtimer.Low_Distance = value; }
        }
        /// <summary>
        /// クリック時とフォーカス時のアニメーションを制御するパブリックメンバ
        /// </summary>
        public cResponsePaintTimer ResponsePaintTimer
        {
            get { return _responsepainttimer; }
            set
            {
                // The old timer is stopped and released, and the new one repaints this control.
                if (_responsepainttimer != null)
                {
                    _responsepainttimer.Tick -= ResponsePaintTick;
                    _responsepainttimer.Dispose();
                }
                _responsepainttimer = value;
                _responsepainttimer.Tick += new EventHandler(ResponsePaintTick);
            }
        }

        /// <summary>
        /// チェック時の表示テキスト
        /// </summary>
        private string _checkedtext = string.Empty;
        public string CheckedText
        {
            get { return _checkedtext; }
            set 
            { 
                // The caption changes at once only if the box is checked; otherwise it waits for
                // OnCheckedChanged, which switches captions only when both texts are non-empty.
                _checkedtext = value;
                if(Checked) this.Text = value;
            }
        }

        private string _uncheckedtext = string.Empty;
        public string UncheckedText
        {
            get { return _uncheckedtext; }
            set 
            { 
                _uncheckedtext = value;
                if (!Checked) this.Text = value;
            }
        }

        /// <summary>
        /// Defaults to Transparent, so the resting bar is invisible until a color is set; both
        /// colors are read on every paint.
        /// </summary>
        private Color _checkedcolor = Color.Transparent;
        public Color CheckedColor
        {
            get            
            {                
                return _checkedcolor; 
            }
            
            set            
            {                
                _checkedcolor = value; 
                if(Checked)
                {    
                }
            }
        }

        private Color _uncheckedcolor = Color.Transparent;
        public Color UncheckedColor
        {
            get 
            { 
                return _uncheckedcolor; 
            }

            set
            { 
                _uncheckedcolor = value;
                if (!Checked)
                {
                }
            }
        }

        private string _tooltiptext = "";
        public string ToolTipText
        {
            get { return _tooltiptext; }
            set { _tooltiptext = value; }
        }

        /// <summary>
        /// チェックボックスのツールチップインスタンス
        /// </summary>
        private System.Windows.Forms.ToolTip _tooltip = null;
        public System.Windows.Forms.ToolTip _ToolTip
        {
            get { return _tooltip; }
            set { _tooltip = value; }
        }

        private int _tooltiptimestamp = 0;
        private bool _tooltip_showing = false;

        private bool _blinking = false;
        public cCheckBox()
            : base()
        {
            this.AutoSize = true;
            this.Width = 150;
            this.Anchor = AnchorStyles.None;
            this.BackColor = Color.Transparent;
            // Appearance.Button shows the check box as a toggle button with its caption centered.
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.FlatStyle = FlatStyle.Standard;
            this.Appearance = Appearance.Button;
            this.Font = new System.Drawing.Font("微軟正黑體", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, System.Convert.ToByte(136));
            ResponsePaintTimer = new cResponsePaintTimer();
            this.MouseHover += (s, e) =>
            {
                if (_tooltip != null)
                {
                    if (!((string.IsNullOrEmpty(_tooltiptext))))
                    {
                        _tooltip.Show(_tooltiptext, this);
                    }
                }
            };

            // Its Tick only arrives once Blinking is set true.
            _blinkingtimer = new cBlinkingTimer();
            _blinkingtimer.Tick += new EventHandler(BlinkTick);
        }

        private void ResponsePaintTick(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        private void BlinkTick(object sender, EventArgs e)
        {
            // Status XOR Status_Invert gives the wanted state: 0 unchecks, 1 checks, so Status 1
            // with Status_Invert true unchecks. Checked is only written when it differs, and any
            // other Status value leaves it alone.
            if ((_blinkingtimer.Status ^ ((_blinkingtimer.Status_Invert ? 1 : 0))) == 0)
            {
                if (Checked)
                {
                    Checked = false;
                }
            }
            else if ((_blinkingtimer.Status ^ ((_blinkingtimer.Status_Invert ? 1 : 0))) == 1)
            {
                if (!Checked)
                {
                    Checked = true;
                }
            }
        }

        /// <summary>
        /// リソースを解放する際に呼んで欲しいメソッドのオーバーライド
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Both owned timers are released together with the control.
            base.Dispose(disposing);
            ResponsePaintTimer.Dispose();
            _blinkingtimer.Dispose();
        }

        /// <summary>
        /// チェック状態の変化に応じて表示テキストを切り替えるメソッドのオーバーライド
        /// </summary>
        /// <param name="e"></param>
        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            // With either caption empty the Text is left as it was.
            if (!string.IsNullOrEmpty(CheckedText)
                && !string.IsNullOrEmpty(UncheckedText))
            {
                this.Text = Checked ? CheckedText : UncheckedText;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Stages 0 and 1 draw the same growing and fading underline as cButton; only the
            // resting branch differs.
            if (ResponsePaintTimer.Stage == 0)
            {
                base.OnPaint(e);
                using (Pen pen = new Pen(ResponsePaintTimer.Color, 4))
                {
                    e.Graphics.DrawLine(pen, 0, this.Height - 1, ResponsePaintTimer.Percent * this.Width, this.Height - 1);
                }
            }
            else if (ResponsePaintTimer.Stage == 1)
            {
                base.OnPaint(e);
                using (Pen pen = new Pen(Color.FromArgb((int)(ResponsePaintTimer.Percent * 255), ResponsePaintTimer.Color), 5))
                {
                    e.Graphics.DrawLine(pen, 0, this.Height - 1, this.Width, this.Height - 1);
                }
            }
            else
            {
                // The resting bar is 3 px wide, 7 px above the bottom and inset 8 px on each side:
                // at the default width of 150 it runs from x 8 to 142, in CheckedColor or
                // UncheckedColor by state.
                base.OnPaint(e);
                using (Pen pen = new Pen(Checked ? CheckedColor : UncheckedColor, 3))
                {
                    e.Graphics.DrawLine(pen, 8, this.Height - 7, this.Width - 8, this.Height - 7);
                }
            }
        }
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Same AutoSize toggle as the other controls, so the size is recomputed for the new
            // font.
            if (this.AutoSize)
            {
                this.AutoSize = false;
                this.AutoSize = true;
            }
        }
    }
}
