/*
 * Runs a 25 ms timer that moves a level counter up to MaxLevel and back to zero, publishing Stage
 * and Percent for controls to draw from on their own repaints. A tick does nothing until
 * PaintStart is set, and the caller also starts the timer; when the level returns to zero every
 * field goes back to its default and the timer stops itself. PaintMode 0 rises and falls by
 * itself, while PaintMode 1 only falls, after the level has been raised through CLevel.
 */
using System;
using System.Windows.Forms;
using WelvaTro;
using System.Drawing;

namespace WelvaTro
{
    /// <summary>
    /// コントロールに色を塗るイベントを作成するためのタイマ
    /// </summary>
    public class cResponsePaintTimer : Timer
    {
        /// <summary>
        /// 変化量の現在値
        /// </summary>
        private int _clevel = 0;
        /// <summary>
        /// 変化量の差分
        /// </summary>
        private int _distancelevel = 10;
        /// <summary>
        /// 最大変化量
        /// </summary>
        private int _maxlevel = 100;
        /// <summary>
        /// アニメーションのステージを指定するプロパティ
        /// </summary>
        /// <remarks>-1 : 初期状態</remarks>
        /// <remarks>0 : クリック時の変遷状態</remarks>
        /// <remarks>1 : フォーカス時の変遷状態</remarks>
        private int _stage = -1;
        /// <summary>
        /// 塗る色を指定するプロパティ
        /// </summary>
        private System.Drawing.Color _color = Color.DarkGray;
        /// <summary>
        /// 塗る量を指定するプロパティ
        /// </summary>
        /// <remarks>最大100</remarks>
        private float _percent = 0;
        /// <summary>
        /// アニメーションを始める合図のフラグプロパティ
        /// </summary>
        private bool _paintstart = false;
        /// <summary>
        /// 変瀬を始める際の合図
        /// </summary>
        /// <remarks>0 : ボタンのような一度フォーカスを当てたら直ぐ離すタイプ ⇔ 
        /// 1 : エディットボックスのような離れてもフォーカスが残るタイプ</remarks>
        private int _paintmode = 0;
        /// <summary>
        /// アニメーション中かどうかのフラグ
        /// </summary>
        private bool _painting = false;
        /// <summary>
        /// 塗る色を取得設定するプロパティ
        /// </summary>
        public Color Color 
        {
            get { return _color; }
            set { _color = value; }
        }

        /// <summary>
        /// 塗る量を取得設定するプロパティ
        /// </summary>
        public float Percent
        {
            get { return _percent; }
            set { _percent = value; }
        }

        /// <summary>
        /// 塗るステージを取得設定するプロパティ
        /// </summary>
        public int Stage
        {
            get { return _stage; }
            set { _stage = value; }
        }

        /// <summary>
        /// アニメーションを始めるフラグを取得設定するプロパティ
        /// </summary>
        public bool PaintStart
        {
            get { return _paintstart; }
            set { _paintstart = value; }
        }

        /// <summary>
        /// アニメーションを始める際の合図を取得設定するプロパティ
        /// </summary>
        public int PaintMode
        {
            get { return _paintmode; }
            set { _paintmode = value; }
        }

        /// <summary>
        /// アニメーション中かどうかのフラグを取得設定するプロパティ
        /// </summary>
        public bool Painting
        {
            get { return _painting; }
            set { _painting = value; }
        }

        /// <summary>
        /// 現在のレベルを取得設定するプロパティ
        /// </summary>
        public int CLevel
        {
            get { return _clevel; }
            set { _clevel = value; }
        }
        
        /// <summary>
        /// 最大レベルを取得設定するプロパティ
        /// </summary>
        public int MaxLevel
        {
            get { return _maxlevel; }
            set { _maxlevel = value; }
        }

        /// <summary>
        /// cResponsePaintTimerクラスのコンストラクタ
        /// </summary>
        public cResponsePaintTimer()
        {
            // The 25 ms between ticks sets the animation speed.
            this.Interval = 25;
        }

        /// <summary>
        /// タイマが満了するたびにアニメーションを実行
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTick(EventArgs e)
        {
            base.OnTick(e);

            // The sign of the step decides the stage: rising gives stage 0, falling gives stage 1,
            // and -1 means at rest.
            if (PaintStart)
            {
                if (PaintMode == 0)
                {
                    // Mode 0 trace: from 0 the level rises by 10 per tick, Percent going 0.1 to
                    // 1.0 over 10 ticks in stage 0. On reaching 100 the step becomes -20, so the
                    // next ticks give 80, 60, 40, 20 in stage 1 and then 0, about 15 ticks or 375
                    // ms in all.
                    _clevel += _distancelevel;
                    if (_distancelevel > 0)
                    {
                        _stage = 0;
                    }
                    else
                    {
                        _stage = 1;
                    }

                    // MaxLevel must be nonzero; zero makes this division give infinity or NaN.
                    Percent = (float)_clevel / (float)_maxlevel;
                    if (_clevel >= _maxlevel) 
                    {
                        _distancelevel = -20;
                    }

                    // Returning to zero restores every default, Color back to DarkGray included,
                    // so a custom color has to be set again before each run.
                    if (_clevel <= 0)
                    {
                        _clevel = 0;
                        _distancelevel = 10;
                        _maxlevel = 100;
                        _stage = -1;
                        _color = Color.DarkGray;
                        _percent = 0;
                        _paintstart = false;
                        _painting = false;
                        this.Stop();
                    }
                }
                else if (PaintMode == 1)
                {
                    // Percent is taken before the level changes, so in the falling phase it trails
                    // the level by one tick.
                    Percent = (float)_clevel / (float)_maxlevel;
                    // While the step is positive the level is not raised here; stage 0 holds until
                    // CLevel reaches MaxLevel from outside, then the step turns negative and stage
                    // 1 begins.
                    if (_distancelevel > 0)
                    {
                        if (_clevel >= _maxlevel)
                        {
                            _distancelevel = -10;
                            _stage = 1;
                        }
                        else
                        {
                            _stage = 0;
                        }
                    }
                    else
                    {
                        // The level falls by 1 per tick rather than by the step, so from 100 the
                        // fade takes 100 ticks, about 2.5 s.
                        _clevel--;
                        if (_clevel <= 0)
                        {
                            _clevel = 0;
                            _distancelevel = 10;
                            _maxlevel = 100;
                            _stage = -1;
                            _color = Color.DarkGray;
                            _percent = 0;
                            _paintstart = false;
                            _painting = false;
                            this.Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// フォーカス状態を初期状態にリセットするメソッド
        /// </summary>
        public void Reset()
        {
            // Restores the same defaults as the end of an animation but leaves Painting and the
            // timer's running state as they are.
            _clevel = 0;
            _distancelevel = 10;
            _maxlevel = 100;
            _stage = -1;
            _color = Color.DarkGray;
            _percent = 0;
            _paintstart = false;
        }
    }
}
