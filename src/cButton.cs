/*
 * Extends Button with an animated underline and a hover tooltip. A cResponsePaintTimer owned by
 * the button calls ResponsePaintTick on every tick, which invalidates the control so OnPaint
 * redraws from the timer's Stage, Percent and Color. Starting an animation is left to whoever sets
 * the timer's PaintStart and starts it.
 */
using System;
using System.Windows.Forms;
using WelvaTro;
using System.Drawing;

namespace WelvaTro
{
    /// <summary>
    /// コントロールにアニメーションを追加したボタンクラス
    /// </summary>
    public class cButton : System.Windows.Forms.Button
    {
        /// <summary>
        /// クリック時とフォーカス時のイベント制御を管理するパブリックなメンバ
        /// </summary>
        private cResponsePaintTimer _responsepainttimer;
        /// <summary>
        /// The timer whose ticks repaint this button; a new one replaces and releases the old.
        /// </summary>
        public cResponsePaintTimer ResponsePaintTimer {
            get { return _responsepainttimer; }
            // The value must not be null, since its Tick is subscribed at once; the button then
            // owns it and releases it on Dispose.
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
        /// クリック時の状態を管理するパブリックなメンバ
        /// </summary>
        private int _clickstatus = 0;
        public int ClickStatus
        {
            get { return _clickstatus; }
            set { _clickstatus = value; }
        }

        /// <summary>
        /// ツールチップのテキスト
        /// </summary>
        private string _tooltiptext = "";
        public string ToolTipText
        {
            get { return _tooltiptext; }
            set { _tooltiptext = value; }
        }

        /// <summary>
        /// ツールチップのインスタンス
        /// </summary>
        private System.Windows.Forms.ToolTip _tooltip = null;
        public System.Windows.Forms.ToolTip _ToolTip
        {
            get { return _tooltip; }
            set { _tooltip = value; }
        }

        private int _tooltiptimestamp = 0;
        private bool _tooltip_showing = false;
        /// <summary>
        /// Sets AutoSize, a flat transparent look and a fixed 10-point font, and creates the
        /// button's own timer through the property so its Tick is wired.
        /// </summary>
        public cButton()
            : base()
        {
            this.AutoSize = true;
            this.Width = 100;
            this.Anchor = AnchorStyles.None;
            this.FlatStyle = FlatStyle.Flat;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Font = new System.Drawing.Font("微軟正黑體", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, System.Convert.ToByte(136));
            ResponsePaintTimer = new cResponsePaintTimer();
            // The tip appears only when both a ToolTip instance and non-empty text have been
            // assigned from outside.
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
        }

        /// <summary>
        /// リソースを解放する際に呼んで欲しいメソッドのオーバーライド
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The animation timer created by the constructor is released after the control itself.
            ResponsePaintTimer.Dispose();
        }

        /// <summary>
        /// タイマ終了に伴い呼ばれるイベントのメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResponsePaintTick(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        /// <summary>
        /// コントロールを生成する際に一緒に生成したcResponsePaintTimerの状態により描画分岐を行うメソッドのオーバーライド
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Stage 0 draws a 4 px line along the bottom row growing from the left: with Percent
            // 0.5 and Width 100 it ends at x 50. Stage 1 draws the full width with alpha Percent ×
            // 255, so 0.4 gives 102 and the line fades as Percent falls. Any other stage, such as
            // the resting -1, paints the plain button.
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
                base.OnPaint(e);
            }
        }
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Turning AutoSize off and on again makes the control recompute its size for the new
            // font.
            if (this.AutoSize)
            {
                this.AutoSize = false;
                this.AutoSize = true;
            }
        }
    }
}
