/*
 * Extends NumericUpDown with a wider default range, the shared animated underline, a hover
 * tooltip, its own preferred-size measure and a swallowed message 522. The constructor wires the
 * cResponsePaintTimer's ticks to Invalidate, and OnPaint reads Stage and Percent to draw.
 * GetPreferredSize sizes the box from the text of Maximum and Minimum, so changing those,
 * DecimalPlaces, ThousandsSeparator or Font changes the AutoSize width.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WelvaTro
{
    /// <summary>
    /// コントロールにアニメーションを追加した数値入力ボックスクラス
    /// </summary>
    public class cNumericUpDown : System.Windows.Forms.NumericUpDown
    {
        /// <summary>
        /// クリック時とフォーカス時のアニメーションを制御するパブリックメンバ
        /// </summary>
        private cResponsePaintTimer _responsepainttimer;
        public cResponsePaintTimer ResponsePaintTimer
        {
            get { return _responsepainttimer; }
            set { _responsepainttimer = value; }
        }

        /// <summary>
        /// 数値入力ボックスのツールチップテキスト
        /// </summary>
        private string _tooltiptext = "";
        public string ToolTipText
        {
            get { return _tooltiptext; }
            set { _tooltiptext = value; }
        }

        /// <summary>
        /// 数値入力ボックスのツールチップインスタンス
        /// </summary>
        private System.Windows.Forms.ToolTip _tooltip = null;
        public System.Windows.Forms.ToolTip _ToolTip
        {
            get { return _tooltip; }
            set { _tooltip = value; }
        }

        private int _tooltiptimestamp = 0;
        private bool _tooltip_showing = false;
        public cNumericUpDown()
            : base()
        {
            this.AutoSize = true;
            this.Width = 100;
            // Range -9999 to 9999 in steps of 1; these bounds also set the AutoSize width through
            // GetPreferredSize.
            this.Maximum = 9999;
            this.Minimum = -9999;
            this.Anchor = AnchorStyles.None;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Increment = 1;
            this.Font = new System.Drawing.Font("微軟正黑體", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, System.Convert.ToByte(136));
            ResponsePaintTimer = new cResponsePaintTimer();
            // Wired once here; the ResponsePaintTimer setter only stores a new timer and does not
            // attach this handler.
            ResponsePaintTimer.Tick += new EventHandler(ResponsePaintTick);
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
        /// アニメーション中イベントメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResponsePaintTick(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        /// <summary>
        /// リソースを解放する際に呼んで欲しいメソッドのオーバーライド
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            ResponsePaintTimer.Dispose();
        }

        /// <summary>
        /// コントロールを生成する際に一緒に生成したcResponsePaintTimerの状態により描画分岐を行うメソッドのオーバーライド
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // While animating, base.OnPaint is skipped and only the underline is drawn: stage 0
            // grows it from the left to Percent × Width, and stage 1 spans the width with alpha
            // Percent × 255. At rest only the base painting runs.
            if (ResponsePaintTimer.Stage == 0)
            {
                using (Pen pen = new Pen(ResponsePaintTimer.Color, 4))
                {
                    e.Graphics.DrawLine(pen, 0, this.Height - 1, ResponsePaintTimer.Percent * this.Width, this.Height - 1);
                }
            }
            else if (ResponsePaintTimer.Stage == 1)
            {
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
        /// <summary>
        /// As on Windows, an AutoSize box is as wide as its widest value with the spin buttons and
        /// as high as its text. Mono measures it by its inner text box and spin buttons instead,
        /// which have no size yet, and shrinks it to a short line.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            // Formats the bounds as they are displayed: F for plain or N for group separators,
            // with DecimalPlaces digits. With no decimals, Minimum -9999 formats as -9999, which
            // is wider than 9999 and so sets the width.
            string format = (ThousandsSeparator ? "N" : "F") + DecimalPlaces;
            int text = Math.Max(TextRenderer.MeasureText(Maximum.ToString(format), Font).Width, TextRenderer.MeasureText(Minimum.ToString(format), Font).Width);
            // The vertical scroll bar width stands in for the spin buttons, and SizeFromClientSize
            // adds the border around the client area.
            return SizeFromClientSize(new Size(text + SystemInformation.VerticalScrollBarWidth, PreferredHeight));
        }
        protected override void OnFontChanged(EventArgs e)
        {
            
            base.OnFontChanged(e);
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg) 
            {
                // Message 522 is dropped without reaching the base handler; all others pass
                // through.
                case 522: break;
                default: base.WndProc(ref m); break;
            }
        }
    }
}
