/*
 * Shows short text messages in a borderless, always-on-top popup that fades away on its own.
 * Static Write and WriteLine overloads turn their argument into a string, queue it with a screen
 * point and start a 10 ms timer. Each tick shows at most one queued message as a read-only text
 * box in a top-down panel, and moves the form so that its bottom sits just above that point. The
 * same timer counts down a display time, then lowers opacity until the form closes itself, and
 * hovering a message pauses that countdown. Every static member goes through Instance, which
 * builds a new form whenever the previous one has been disposed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Policy;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
    class MessageForm : Form
    {
        /// <summary>
        /// Holds one text box per shown message. Nothing in this class removes them, so the form
        /// grows with each message until it closes.
        /// </summary>
        public FlowLayoutPanel Message_flp = new FlowLayoutPanel();
        Timer FadeOutTimer;

        /// <summary>
        /// Opacity lost per tick once Displaytime runs out. Starting from 0.9, it takes about 90
        /// ticks to reach zero.
        /// </summary>
        float OpacityStep = 0.01f;
        /// <summary>
        /// Display time left, in nominal milliseconds. Each tick lowers it by 10, so 1000 gives 100
        /// ticks at full opacity before fading starts.
        /// </summary>
        float Displaytime = (float)1000;
        /// <summary>
        /// Every Write sets this flag, so the next tick restarts the display time and opacity
        /// before it counts down.
        /// </summary>
        bool isreset = true;

        /// <summary>
        /// The shared form. Instance replaces it once it has been disposed.
        /// </summary>
        static MessageForm _instance;

        private static readonly object _lock = new object();
        /// <summary>
        /// Messages that have been written but not yet shown. The tick drains them from the front,
        /// one per tick, so they appear in write order.
        /// </summary>
        List<MessageItem> Messageitems;

        public MessageForm()
        {


            this.Size = new Size(10, 10);
            AutoSize = true;
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.Black;
            Opacity = 0.9;
            this.Padding = new Padding(1);
            Text = "";
            // A manual start position lets the tick place the form through Location. The value set
            // below only holds until the first message is shown.
            StartPosition = FormStartPosition.Manual;
            Location = new Point(10, Screen.PrimaryScreen.WorkingArea.Height - Height - 10);
            ShowInTaskbar = false;
            TopMost = true;


            Message_flp = new FlowLayoutPanel()
            {
                Font = new Font("微軟正黑體", 8, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136))),
                Width = 10,
                Height = 10,
                BackColor = Color.Transparent,
                ForeColor = System.Drawing.Color.White,
                AutoSize = true,
                FlowDirection = FlowDirection.TopDown,
                Padding = new Padding(1),
                Margin = new Padding(1)
            };

            // Hovering the panel stops the countdown and undoes any fading. Leaving restarts the
            // timer but does not reset Displaytime, so a popup that is already past its display
            // time resumes fading from 0.9.
            Message_flp.MouseEnter += (ts, te) =>
            {
                Opacity = 0.9;
                FadeOutTimer.Stop();
            };
            Message_flp.MouseLeave += (ts, te) =>
            {
                Opacity = 0.9;
                FadeOutTimer.Start();
            };
            Controls.Add(Message_flp);

            Messageitems = new List<MessageItem>();//使訊息不易遺失
            FadeOutTimer = new Timer();
            // Displaytime is lowered by the same 10 on each tick. WinForms timers raise Tick on
            // the UI thread, so the handler changes the form directly.
            FadeOutTimer.Interval = 10;
            FadeOutTimer.Tick += (s, e) =>
            {
                // This runs on the first tick after any Write. It restores full display time and
                // opacity even when the popup was halfway through fading.
                if (isreset)
                {
                    Displaytime = (float)1000;
                    Opacity = 0.9;
                    isreset = false;
                }
                Displaytime -= 10;
                // Fading only begins after the display time has run out.
                if (Displaytime <= 0)
                {
                    Opacity -= OpacityStep;
                    if (Opacity <= 0)
                    {
                        // 如果淡出完成，關閉表單
                        FadeOutTimer.Stop();
                        // Close on a shown modeless form disposes it, so the next static call
                        // through Instance builds a fresh, empty form.
                        Close();
                    }
                }
                // Showing a message restarts the full display time. A burst of N writes therefore
                // takes N ticks to appear, and the popup stays visible for 1000 ms after the last
                // one.
                if (Messageitems.Count > 0)
                {
                    if (!Visible)
                    {
                        Show();
                    }
                    Displaytime = (float)1000;
                    Opacity = 0.9;
                    MessageItem i = Messageitems[0];
                    TextBox tb = new TextBox()
                    {
                        Font = new Font("微軟正黑體", 12, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136))),
                        Text = "",
                        ReadOnly = true,
                        BorderStyle = BorderStyle.None,
                        BackColor = Color.Black,
                        ForeColor = Color.White,
                        Multiline = true
                    };
                    // This handler is attached before Text is set below, so setting the text sizes
                    // the box to fit it, with 5 px of extra width.
                    tb.TextChanged += (ts, te) =>
                    {
                        Size StringSize = TextRenderer.MeasureText(((TextBox)ts).Text, ((TextBox)ts).Font);
                        ((TextBox)ts).Width = StringSize.Width + 5;
                        ((TextBox)ts).Height = StringSize.Height;
                    };

                    // Hovering a message pauses the countdown just as the panel does, and also
                    // sets the flag exposed by Activate.
                    tb.MouseEnter += (ts, te) =>
                    {
                        Opacity = 0.9;
                        FadeOutTimer.Stop();
                        _activate = true;
                    };
                    tb.MouseLeave += (ts, te) =>
                    {
                        Opacity = 0.9;
                        FadeOutTimer.Start();
                    };

                    // The box's own font goes with it when the form closes and disposes the box.
                    tb.Disposed += (ts, te) => ((TextBox)ts).Font.Dispose();
                    tb.Text = i.msg;
                    Message_flp.Controls.Add(tb);
                    {
                        // The form's bottom-left corner is placed 5 px right of and 5 px above the
                        // item's point, using the form's current Height. For example, point (200,
                        // 400) with Height 40 gives Location (205, 355), so the bottom edge is at
                        // 395.
                        Location = new Point(i.point.X + 5, i.point.Y - 5 - Height);
                    }
                    Refresh();
                    // The item is removed only after its box is built, so the list keeps its write
                    // order.
                    Messageitems.RemoveAt(0);
                }
            };
            // Mouse entry on the form itself also sets the flag exposed by Activate.
            MouseEnter += (ts, te) =>
            {
                _activate = true;
            };
        }

        /// <summary>
        /// Creation happens under the lock. A disposed form, such as one closed after fading, is
        /// replaced rather than reused.
        /// </summary>
        public static MessageForm Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null || _instance.IsDisposed)
                    {
                        _instance = new MessageForm();
                    }
                    return _instance;
                }
            }
        }
        /// <summary>
        /// Counts messages that are queued but not yet shown. Reading it builds a form if none
        /// exists.
        /// </summary>
        public static int Count
        {
            get
            {
                return Instance.Messageitems.Count;
            }
        }

        bool _activate = true;
        /// <summary>
        /// The flag is stored on the current form, so a form rebuilt after closing starts again
        /// with true. Mouse entry on the form or on a message box sets it back to true.
        /// </summary>
        public static bool Activate
        {
            get { return Instance._activate; }
            set { Instance._activate = value; }
        }

        public static void Write(string value)
        {
            // The default anchor is 10 px above the working-area bottom, and the tick subtracts
            // Height. For example, working-area height 1040 and Height 30 give Y = 1030, and the
            // form top lands at 1030 - 5 - 30 = 995.
            Instance.Messageitems.Add(new MessageItem(value, new Point(10, Screen.PrimaryScreen.WorkingArea.Height - 10)));
            // Setting isreset after queueing lets the next tick restore full opacity before it
            // shows the new item.
            Instance.isreset = true;
            Instance.FadeOutTimer.Start();
        }
        /// <summary>
        /// The given point becomes the anchor for the form's bottom-left corner when this item is
        /// shown.
        /// </summary>
        public static void Write(string value, Point location)
        {

            Instance.Messageitems.Add(new MessageItem(value, location));
            Instance.isreset = true;
            Instance.FadeOutTimer.Start();
        }

        public static void Write(uint value)
        {
            Write(value.ToString());
        }

        public static void Write(int value)
        {
            Write(value.ToString());
        }

        public static void Write(float value)
        {
            // The numeric overloads use ToString with the current culture, so a value such as 1.5
            // may appear with a comma.
            Write(value.ToString());
        }

        public static void Write(char value)
        {
            Write(value.ToString());
        }

        public static void Write(decimal value)
        {
            Write(value.ToString());
        }

        public static void Write(long value)
        {
            Write(value.ToString());
        }

        public static void Write(double value)
        {
            Write(value.ToString());
        }

        public static void Write(ulong value)
        {
            Write(value.ToString());
        }

        public static void Write(bool value)
        {
            Write(value.ToString());
        }
        /// <summary>
        /// This queues a lone "\n", whereas WriteLine() queues "\r\n".
        /// </summary>
        public static void Write()
        {
            Write("\n");
        }

        public static void Write(object value)
        {
            // A null value throws in ToString before anything is queued.
            Write(value.ToString());
        }

        public static void WriteLine(uint value)
        {
            // Each WriteLine still becomes its own text box. The appended "\r\n" only stays inside
            // that box's text.
            Write(value.ToString() + "\r\n");
        }

        public static void WriteLine(int value)
        {
            Write(value.ToString() + "\r\n");
        }

        public static void WriteLine(float value)
        {
            Write(value.ToString() + "\r\n");
        }

        public static void WriteLine(char value)
        {
            Write(value.ToString() + "\r\n");
        }


        public static void WriteLine(decimal value)
        {
            Write(value.ToString() + "\r\n");
        }

        public static void WriteLine(long value)
        {
            Write(value.ToString() + "\r\n");
        }

        public static void WriteLine(double value)
        {
            Write(value.ToString() + "\r\n");
        }

        public static void WriteLine(ulong value)
        {
            Write(value.ToString() + "\r\n");
        }

        public static void WriteLine(string value)
        {
            // A null string yields just "\r\n".
            Write(value + "\r\n");
        }

        public static void WriteLine(bool value)
        {
            Write(value.ToString() + "\r\n");
        }

        public static void WriteLine()
        {
            Write("\r\n");
        }

        public static void WriteLine(object value)
        {
            Write(value.ToString() + "\r\n");
        }

        public static void WriteLine(string format, object arg0)
        {
            // A malformed format string throws FormatException before anything is queued.
            Write(string.Format(format, arg0) + "\r\n");
        }

        public static void WriteLine(string format, object arg0, object arg1)
        {
            Write(string.Format(format, arg0, arg1) + "\r\n");
        }

        public static void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            Write(string.Format(format, arg0, arg1, arg2) + "\r\n");
        }





        public static void Write(uint value, Point location)
        {
            // These overloads mirror the ones above but pass an explicit anchor point on to
            // Write(string, Point).
            Write(value.ToString(), location);
        }

        public static void Write(int value, Point location)
        {
            Write(value.ToString(), location);
        }

        public static void Write(float value, Point location)
        {
            Write(value.ToString(), location);
        }

        public static void Write(char value, Point location)
        {
            Write(value.ToString(), location);
        }

        public static void Write(decimal value, Point location)
        {
            Write(value.ToString(), location);
        }

        public static void Write(long value, Point location)
        {
            Write(value.ToString(), location);
        }

        public static void Write(double value, Point location)
        {
            Write(value.ToString(), location);
        }

        public static void Write(ulong value, Point location)
        {
            Write(value.ToString(), location);
        }

        public static void Write(bool value, Point location)
        {
            Write(value.ToString(), location);
        }

        public static void Write(Point location)
        {
            // This queues a lone "\n" at the given point.
            Write("\n", location);
        }

        public static void Write(object value, Point location)
        {
            Write(value.ToString(), location);
        }

        public static void WriteLine(uint value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(int value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(float value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(char value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(decimal value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(long value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(double value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(ulong value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(string value, Point location)
        {
            Write(value + "\r\n", location);
        }

        public static void WriteLine(bool value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(Point location)
        {
            Write("\r\n", location);
        }

        public static void WriteLine(object value, Point location)
        {
            Write(value.ToString() + "\r\n", location);
        }

        public static void WriteLine(string format, object arg0, Point location)
        {
            Write(string.Format(format, arg0) + "\r\n", location);
        }

        public static void WriteLine(string format, object arg0, object arg1, Point location)
        {
            Write(string.Format(format, arg0, arg1) + "\r\n", location);
        }

        public static void WriteLine(string format, object arg0, object arg1, object arg2, Point location)
        {
            Write(string.Format(format, arg0, arg1, arg2) + "\r\n", location);
        }
    }
}
