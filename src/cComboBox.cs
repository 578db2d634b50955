/*
 * Provides an owner-drawn drop-down list of cComboBoxItem entries with the shared animated
 * underline under each item, and a subclass that converts raw readings into physical values.
 * cTypeCodeComboBox keeps the selected cTypeCodeComboBoxItem in SItem on every
 * SelectedIndexChanged, and its calculation methods read that item's ranges for the format named
 * in DataFormat. An item must be selected before those methods run, and DataFormat is matched
 * case-sensitively against Engineering, Percent, Hexadecimal and Ohm; other values give 0 or an
 * empty string.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WelvaTro;
using System.Drawing;

namespace WelvaTro
{
    /// <summary>
    /// コントロールにアニメーションを追加したコンボボックスクラス
    /// </summary>
    public class cComboBox : System.Windows.Forms.ComboBox
    {
        /// <summary>
        /// クリック時とフォーカス時のアニメーションを制御するパブリックメンバ
        /// </summary>
        private cResponsePaintTimer _responsepainttimer;
        public string TextSource { get; set;}
        public string CodeSource { get; set; }
        public cResponsePaintTimer ResponsePaintTimer
        {
            get { return _responsepainttimer; }
            set { _responsepainttimer = value; }
        }
        public String Codes { get; set; } = "";
        /// <summary>
        /// コンボボックスのツールチップテキスト
        /// </summary>
        private string _tooltiptext = "";
        public string ToolTipText
        {
            get { return _tooltiptext; }
            set { _tooltiptext = value; }
        }

        /// <summary>
        /// コンボボックスのツールチップインスタンス
        /// </summary>
        private System.Windows.Forms.ToolTip _tooltip = null;
        public System.Windows.Forms.ToolTip _ToolTip
        {
            get { return _tooltip; }
            set { _tooltip = value; }
        }

        private int _tooltiptimestamp = 0;
        private bool _tooltip_showing = false;
        public cComboBox()
            : base()
        {
            this.AutoSize = true;
            this.Width = 100;
            this.Anchor = AnchorStyles.None;
            // OwnerDrawFixed hands all item painting to OnDrawItem.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Font = new System.Drawing.Font("微軟正黑體", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, System.Convert.ToByte(136));
            this.DrawMode = DrawMode.OwnerDrawFixed;
            ResponsePaintTimer = new cResponsePaintTimer();
            // The repaint handler is attached only to this first timer; the ResponsePaintTimer
            // setter just stores its value.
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
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // A negative index comes with no item to draw, so nothing is painted.
            if (e.Index < 0) return;
            // The brushes of this paint, released when it ends.
            using SolidBrush BackBrush = new SolidBrush(this.BackColor);
            using SolidBrush DimForeBrush = new SolidBrush(Color.FromArgb(200, this.ForeColor));
            using SolidBrush ForeBrush = new SolidBrush(this.ForeColor);
            // Items must be cComboBoxItem with non-null Text, or the casts and ToString calls
            // below throw. Text is drawn first in the back color and then at the same spot in a
            // fore color: alpha 200 for plain items, only the dimmed brush for selected ones, full
            // fore color for the rest.
            if (e.State == DrawItemState.None)
            {
                //ドロップダウンリストに項目を（通常時に）表示
                e.Graphics.DrawString(((cComboBoxItem)this.Items[e.Index]).Text.ToString(), this.Font, BackBrush, e.Bounds);
                e.Graphics.DrawString(((cComboBoxItem)this.Items[e.Index]).Text.ToString(), this.Font, DimForeBrush, e.Bounds);
            }
            //項目が選択されている場合
            else if (((e.State & DrawItemState.Selected) > 0))
            {
                //ドロップダウンリストの項目が選択されているときの色を指定
                e.Graphics.DrawString(((cComboBoxItem)this.Items[e.Index]).Text.ToString(), this.Font, DimForeBrush, e.Bounds);
            }
            //ドロップダウンされておらず、アイテムも選択されていない場合
            else
            {
                //ドロップダウンリストに項目を表示
                e.Graphics.DrawString(((cComboBoxItem)this.Items[e.Index]).Text.ToString(), this.Font, BackBrush, e.Bounds);
                e.Graphics.DrawString(((cComboBoxItem)this.Items[e.Index]).Text.ToString(), this.Font, ForeBrush, e.Bounds);
            }

            // The underline stays inside each item's bounds: with Bounds.X 0, Width 120 and
            // Percent 0.25, stage 0 ends at x 30. Stage 1 first lays an opaque back-color stroke
            // over the row, then the line with alpha Percent × 255 on top of it.
            if (ResponsePaintTimer.Stage == 0)
            {
                using (Pen pen = new Pen(ResponsePaintTimer.Color, 4))
                {
                    e.Graphics.DrawLine(pen, e.Bounds.X, e.Bounds.Bottom - 1, e.Bounds.X + ResponsePaintTimer.Percent * e.Bounds.Width, e.Bounds.Bottom - 1);
                }
            }
            else if (ResponsePaintTimer.Stage == 1)
            {
                using (Pen pen = new Pen(Color.FromArgb(255, this.BackColor), 5))
                {
                    e.Graphics.DrawLine(pen, e.Bounds.X, e.Bounds.Bottom - 1, e.Bounds.Right, e.Bounds.Bottom - 1);
                }
                using (Pen pen = new Pen(Color.FromArgb((int)(ResponsePaintTimer.Percent * 255), ResponsePaintTimer.Color), 5))
                {
                    e.Graphics.DrawLine(pen, e.Bounds.X, e.Bounds.Bottom - 1, e.Bounds.Right, e.Bounds.Bottom - 1);
                }
            }
        }

        /// <summary>
        /// コンボボックスのフォントが変更された際に再度位置を調整するフォント変更イベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            if (this.AutoSize)
            {
                this.AutoSize = false;
                this.AutoSize = true;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Message 522 is swallowed without reaching the base handler; every other message is
            // processed normally.
            switch (m.Msg) 
            {
                case 522: break;
                default: base.WndProc(ref m); break;
            }
        }
    }
    /// <summary>
    /// Entry type for cComboBox: Text is what gets drawn, Code is a number carried with it, and
    /// FilePath is left null by both constructors.
    /// </summary>
    public class cComboBoxItem
    {
        /// <summary>
        /// 表示テキストプロパティ
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// "データ型"コードプロパティ
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// ファイルパスプロパティ
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public cComboBoxItem()
        {
            Text = "";
            Code = 0;
        }
        /// <summary>
        /// txt is kept as given; a null one makes cComboBox.OnDrawItem throw when the item is
        /// drawn.
        /// </summary>
        public cComboBoxItem(string txt)
        {
            Text = txt;
            Code = 0;
        }
    }
    public class cTypeCodeComboBox : cComboBox
    {
        public string PhysicalSource { get; set; }
        public string EngineeringSource { get; set; }
        public string PercentSource { get; set; }
        public string HexadecimalSource { get; set; }
        public string OhmSource { get; set; }
        public string DataFormat { get; set; }
        /// <summary>
        /// Set on every selection change by casting SelectedItem, so the list must hold only
        /// cTypeCodeComboBoxItem entries; it is null until the first selection.
        /// </summary>
        private cTypeCodeComboBoxItem SItem { get; set; }
        public cTypeCodeComboBox()
            : base()
        {
            this.SelectedIndexChanged += (s, e) =>
            {
                SItem = (cTypeCodeComboBoxItem)this.SelectedItem;
            };
        }
        /// <summary>
        /// Maps a raw reading linearly from the selected format's range onto the Physical range:
        /// out = min + (max - min) × (in - rangeMin) / (rangeMax - rangeMin). With an Engineering
        /// range 0 to 1000 and Physical 0 to 10, 250 gives 2.5. Equal range bounds divide by zero,
        /// giving infinity or NaN rather than an exception.
        /// </summary>
        public float CalculatePhysical(float _in_data)
        {
            float _out_data;
            float _max;
            float _min;
            float _range_max;
            float _range_min;
            if (DataFormat == "Engineering")
            {
                _range_max = SItem.Engineering.Max;
                _range_min = SItem.Engineering.Min;
                _max = SItem.Physical.Max;
                _min = SItem.Physical.Min;


                // A reading above the range maximum is taken as a 16-bit two's complement value:
                // truncated to int and cast to short, so 65535 becomes -1 and 40000 becomes -25536
                // before mapping.
                if (_in_data > _range_max)
                {
                    _in_data = (short)(int)_in_data;
                }

                _out_data = _min + (_max - _min) * (_in_data - _range_min) / (_range_max - _range_min);
                return _out_data;
            }
            else if (DataFormat == "Percent")
            {
                // Each remaining branch repeats the Engineering steps with its own format's range.
                _range_max = SItem.Percent.Max;
                _range_min = SItem.Percent.Min;
                _max = SItem.Physical.Max;
                _min = SItem.Physical.Min;

                if (_in_data > _range_max)
                {
                    _in_data = (short)(int)_in_data;
                }

                _out_data = _min + (_max - _min) * (_in_data - _range_min) / (_range_max - _range_min);
                return _out_data;
            }
            else if (DataFormat == "Hexadecimal")
            {
                _range_max = SItem.Hexadecimal.Max;
                _range_min = SItem.Hexadecimal.Min;
                _max = SItem.Physical.Max;
                _min = SItem.Physical.Min;

                if (_in_data > _range_max)
                {
                    _in_data = (short)(int)_in_data;
                }

                _out_data = _min + (_max - _min) * (_in_data - _range_min) / (_range_max - _range_min);
                return _out_data;
            }
            else if (this.DataFormat == "Ohm")
            {
                _range_max = SItem.Ohm.Max;
                _range_min = SItem.Ohm.Min;
                _max = SItem.Physical.Max;
                _min = SItem.Physical.Min;

                if (_in_data > _range_max)
                {
                    _in_data = (short)(int)_in_data;
                }

                _out_data = _min + (_max - _min) * (_in_data - _range_min) / (_range_max - _range_min);
                return _out_data;
            }
            return 0;
        }
        /// <summary>
        /// Only Hexadecimal converts: the reading is truncated to int and returned if it lies
        /// inside the Hexadecimal range, otherwise its low 16 bits are read as a signed short and
        /// returned if that fits. With a range of -100 to 100, 65500 is out of range, becomes -36
        /// and is returned; a value fitting neither way, and every other format, gives 0.
        /// </summary>
        public float CalculateValue(float _in_data)
        {
            if (DataFormat == "Engineering")
            { 
            }
            else if (DataFormat == "Percent")
            {
            }
            else if (DataFormat == "Hexadecimal")
            {
                int _tmp;
                short _ret;
                _tmp = (int)_in_data;
                if (_tmp <= SItem.Hexadecimal.Max && _tmp >= SItem.Hexadecimal.Min)
                {
                    return _tmp;
                }

                _ret = (short)_tmp;
                if (_ret <= SItem.Hexadecimal.Max && _ret >= SItem.Hexadecimal.Min)
                {
                    return _ret;
                }
                return 0;
            }
            else if (DataFormat == "Ohm")
            {
            }
            return 0;
        }

        public string CalculateFormatValue(float _in_data)
        {
            // Engineering divides by CalculateMagnification and rounds to three decimals, with at
            // least two integer digits in the current culture's format: 250 with magnification 100
            // gives +02.500 and -250 gives -02.500. Zero and positive values get an explicit plus
            // sign.
            if (DataFormat == "Engineering")
            {
                if (_in_data >= 0)
                {
                    return "+" + Math.Round(_in_data / this.CalculateMagnification(), 3).ToString("00.000");
                }
                else
                {
                    return Math.Round(_in_data / this.CalculateMagnification(), 3).ToString("00.000") ?? "";
                }
            }
            else if (DataFormat == "Percent")
            {
            }
            else if (DataFormat == "Hexadecimal")
            {
                // Hexadecimal shows the 16-bit value in uppercase hex, so -1 gives FFFF and 255
                // gives FF.
                return ((short)_in_data).ToString("X");
            }
            else if (DataFormat == "Ohm")
            {
            }
            return "";
        }
        /// <summary>
        /// Divides the sum of the magnitudes of the format range bounds by the same sum for the
        /// Physical range; each sum equals its span only when Min ≤ 0 ≤ Max. An Engineering range
        /// -1000 to 1000 against Physical -10 to 10 gives 2000 / 20 = 100. A zero format sum,
        /// including an unknown DataFormat, returns 0; a zero Physical sum with a nonzero format
        /// sum gives infinity.
        /// </summary>
        public float CalculateMagnification()
        {
            float _result;
            float _resmxmn;
            float _phymxmn = 0;

            if (DataFormat == "Engineering")
            {
                _resmxmn = Math.Abs(SItem.Engineering.Max) + Math.Abs(SItem.Engineering.Min);
            }
            else if (DataFormat == "Percent")
            {
                _resmxmn = Math.Abs(SItem.Percent.Max) + Math.Abs(SItem.Percent.Min);
            }
            else if (DataFormat == "Hexadecimal")
            {
                _resmxmn = Math.Abs(SItem.Hexadecimal.Max) + Math.Abs(SItem.Hexadecimal.Min);
            }
            else if (DataFormat == "Ohm")
            {
                _resmxmn = Math.Abs(SItem.Ohm.Max) + Math.Abs(SItem.Ohm.Min);
            }
            else
            {
                _resmxmn = 0;
            }
            // Read for every format, so SItem must be set even when DataFormat matches none.
            _phymxmn = (float)(Math.Abs(SItem.Physical.Max) + Math.Abs(SItem.Physical.Min));
            if (_resmxmn != 0)
            {
                _result = (float)((_resmxmn) / (_phymxmn));
            }
            else
            {
                _result = 0;
            }
            return _result;

        }

        /// <summary>
        /// Bounds of the selected item's range for the current format, or 0 for an unknown format.
        /// </summary>
        public float GetMinValue()
        {
            if (DataFormat == "Engineering")
            {
                return SItem.Engineering.Min;
            }
            else if (DataFormat == "Percent")
            {
                return SItem.Percent.Min;
            }
            else if (DataFormat == "Hexadecimal")
            {
                return SItem.Hexadecimal.Min;
            }
            else if (DataFormat == "Ohm")
            {
                return SItem.Ohm.Min;
            }
            return 0;
        }

        public float GetMaxValue()
        {
            if (DataFormat == "Engineering")
            {
                return SItem.Engineering.Max;
            }
            else if (DataFormat == "Percent")
            {
                return SItem.Percent.Max;
            }
            else if (DataFormat == "Hexadecimal")
            {
                return SItem.Hexadecimal.Max;
            }
            else if (DataFormat == "Ohm")
            {
                return SItem.Ohm.Max;
            }
            return 0;
        }

        /// <summary>
        /// Returns the point of the range nearest zero: 0 if it spans zero, Min if it is wholly
        /// positive, Max if it is wholly negative. So 5 to 20 gives 5, -20 to -5 gives -5 and -5 to
        /// 20 gives 0.
        /// </summary>
        public float GetZeroOrMinValue()
        {
            if (DataFormat == "Engineering")
            {
                if (SItem.Engineering.Max >= 0)
                    if (SItem.Engineering.Min <= 0)
                        return 0;
                    else
                        return SItem.Engineering.Min;
                else if (SItem.Engineering.Max < 0)
                    return SItem.Engineering.Max;
            }
            else if(DataFormat == "Percent")
            {
                if (SItem.Percent.Max >= 0)
                    if (SItem.Percent.Min <= 0)
                        return 0;
                    else
                        return SItem.Percent.Min;
                else if (SItem.Percent.Max < 0)
                    return SItem.Percent.Max;
            }
            else if (DataFormat == "Hexadecimal")
            {
                if (SItem.Hexadecimal.Max >= 0)
                    if (SItem.Hexadecimal.Min <= 0)
                        return 0;
                    else
                        return SItem.Hexadecimal.Min;
                else if (SItem.Hexadecimal.Max < 0)
                    return SItem.Hexadecimal.Max;
            }
            else if (DataFormat == "Ohm")
            {
                if (SItem.Ohm.Max >= 0)
                    if (SItem.Ohm.Min <= 0)
                        return 0;
                    else
                        return SItem.Ohm.Min;
                else if (SItem.Ohm.Max < 0)
                    return SItem.Ohm.Max;
            }
            return 0;
        }

        public string GetUnit()
        {
            return SItem.Physical.Unit;
        }
    }
    public class cTypeCodeComboBoxItem : cComboBoxItem
    {
        public JSON_Interpreter.Physical Physical { get; set; }
        public JSON_Interpreter.Range Engineering { get; set; }
        public JSON_Interpreter.Range Percent { get; set; }
        public JSON_Interpreter.Range Hexadecimal { get; set; }
        public JSON_Interpreter.Range Ohm { get; set; }
        /// <summary>
        /// The Physical record and every range are created up front, so the calculation methods can
        /// read their bounds even for a format that was never filled.
        /// </summary>
        public cTypeCodeComboBoxItem()
        {
            Physical = new JSON_Interpreter.Physical();
            Engineering = new JSON_Interpreter.Range();
            Percent = new JSON_Interpreter.Range();
            Hexadecimal = new JSON_Interpreter.Range();
            Ohm = new JSON_Interpreter.Range();
        }
    }
}
