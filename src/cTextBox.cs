/*
 * Extends TextBox with a white background, a fixed 10-point font, AutoSize, a hover tooltip and a
 * cResponsePaintTimer that the box creates for itself and exposes to callers.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WelvaTro
{
    /// <summary>
    /// コントロールにアニメーションを追加したテキストボックスクラス
    /// </summary>
    public class cTextBox : System.Windows.Forms.TextBox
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
        /// テキストボックスのツールチップテキスト
        /// </summary>
        private string _tooltiptext = "";
        public string ToolTipText
        {
            get { return _tooltiptext; }
            set { _tooltiptext = value; }
        }

        /// <summary>
        /// テキストボックスのツールチップインスタンス
        /// </summary>
        private System.Windows.Forms.ToolTip _tooltip = null;
        public System.Windows.Forms.ToolTip _ToolTip
        {
            get { return _tooltip; }
            set { _tooltip = value; }
        }

        private int _tooltiptimestamp = 0;
        private bool _tooltip_showing = false;
        public cTextBox()
            : base()
        {
            this.AutoSize = true;
            this.Width = 100;
            this.Anchor = AnchorStyles.None;
            this.BackColor = Color.White;
            this.Font = new System.Drawing.Font("微軟正黑體", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, System.Convert.ToByte(136));
            ResponsePaintTimer = new cResponsePaintTimer();
            // MouseHover is raised once per rest of the pointer, so the tip shows once each time
            // the pointer settles over the box, and only when both a ToolTip and non-empty text
            // are set.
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
        /// テキストボックスのフォントが変更された際に再度位置を調整するフォント変更イベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Toggling AutoSize off and on makes the box recompute its height for the new font.
            if (this.AutoSize)
            {
                this.AutoSize = false;
                this.AutoSize = true;
            }
        }
    }
}
