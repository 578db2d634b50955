/*
 * Extends SplitContainer to fill its parent, give each of its two panels scrolling, split them
 * evenly when its handle is created, and show a tooltip for the child under the mouse. A tip
 * appears only after a ToolTip is assigned through _ToolTip and when the child's type has a
 * ToolTipText property with non-empty text. The _tooltip_showing flag records whether a tip is on
 * screen, so mouse moves do not show it again. Moving to a spot without text, or leaving the
 * container, hides it.
 */
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
    public class cSplitContainer : SplitContainer
    {
        /// <summary>
        /// True from the tooltip's Show until the next Hide, so Show runs once per hover instead of
        /// on every mouse move.
        /// </summary>
        private bool _tooltip_showing = false;

        public int Version
        {
            get
            {
                return this._version;
            }
            set
            {
                this._version = value;
            }
        }

        public string ToolTipText
        {
            get
            {
                return this._tooltiptext;
            }
            set
            {
                this._tooltiptext = value;
            }
        }

        /// <summary>
        /// Tooltip used by the mouse handlers; while it is null they show and hide nothing.
        /// </summary>
        public ToolTip _ToolTip
        {
            get
            {
                return this._tooltip;
            }
            set
            {
                this._tooltip = value;
            }
        }

        private int _version = 0;
        private string _tooltiptext = "";
        private ToolTip _tooltip = null;

        public cSplitContainer()
        {
            //////////////////
            // プロパティ設定
            //////////////////
            this.Dock = DockStyle.Fill;
            // Each panel scrolls on its own when its content overflows.
            this.Panel1.AutoScroll = true;
            this.Panel2.AutoScroll = true;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.IsSplitterFixed = false;
            // Vertical orientation places the panels side by side, so SplitterDistance is measured
            // across the width.
            this.Orientation = Orientation.Vertical;
            this.SplitterWidth = 3;

            ////////////////////
            // イベントハンドラー
            ////////////////////
            this.HandleCreated += (s, e) =>
            {
                // Centres the splitter once the control exists, so a width of 600 gives a distance
                // of 300; a zero width or height is skipped and the distance is not set.
                if (this.Orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    if (this.Width != 0)
                    {
                        this.SplitterDistance = this.Width / 2;
                    }
                }
                else
                {
                    if (this.Height != 0)
                    {
                        this.SplitterDistance = this.Height / 2;
                    }
                }
            };
            this.MouseMove += (s, e) =>
            {
                if (this._tooltip != null)
                {
                    // Only the direct child under the cursor is checked, and its ToolTipText is
                    // read by reflection, so any child type with such a property works without a
                    // shared base type.
                    Control c = this.GetChildAtPoint(e.Location);
                    if (c != null)
                    {
                        var property = c.GetType().GetProperty("ToolTipText");
                        if (property != null)
                        {
                            var tooltipText = property.GetValue(c, null).ToString();
                            if (!string.IsNullOrEmpty(tooltipText))
                            {
                                // While a tip is already up it stays, even if the cursor has moved
                                // to another child with text, until the mouse reaches a spot
                                // without text.
                                if (!this._tooltip_showing)
                                {
                                    this._tooltip.Show(tooltipText, this, e.X, e.Y);
                                    this._tooltip_showing = true;
                                }
                                return;
                            }
                        }
                        // The child has no text, so any tip that is up is hidden.
                        if (this._tooltip_showing)
                        {
                            this._tooltip.Hide(this);
                            this._tooltip_showing = false;
                        }
                    }
                    // No child lies under the cursor, so any tip that is up is hidden.
                    if (this._tooltip_showing)
                    {
                        this._tooltip.Hide(this);
                        this._tooltip_showing = false;
                    }
                }
            };
            // Leaving the container hides the tip, so it does not stay on screen after the mouse
            // has gone.
            this.MouseLeave += (s, e) =>
            {
                if (this._tooltip != null)
                {
                    if (this._tooltip_showing)
                    {
                        this._tooltip.Hide(this);
                        this._tooltip_showing = false;
                    }
                }
            };
        }
    }
}
