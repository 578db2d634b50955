// Stand-in for DockPanelSuite's VS2015 dark theme (ThemeVS2015 package), which is not served
// here. It paints nothing but a plain tab strip: enough for the DockPanel to show its left, right,
// bottom and document panes under Mono. Dragging panes with docking indicators is not offered.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class VS2015DarkTheme : ThemeBase
    {
        public VS2015DarkTheme()
        {
            Skin = new DockPanelSkin();
            Extender.DockPaneStripFactory = new Factory();
            Extender.DockPaneCaptionFactory = new Factory();
            Extender.AutoHideStripFactory = new Factory();
            Extender.AutoHideWindowFactory = new Factory();
            Extender.DockWindowFactory = new Factory();
            Extender.WindowSplitterControlFactory = new Factory();
            Extender.DockPaneSplitterControlFactory = new Factory();
            Extender.DockIndicatorFactory = new Factory();
            Extender.DockOutlineFactory = new Factory();
            Extender.PaneIndicatorFactory = new Factory();
            Extender.PanelIndicatorFactory = new Factory();
        }

        private class Factory : DockPanelExtender.IDockPaneStripFactory, DockPanelExtender.IDockPaneCaptionFactory,
            DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory,
            DockPanelExtender.IDockWindowFactory, DockPanelExtender.IWindowSplitterControlFactory,
            DockPanelExtender.IDockPaneSplitterControlFactory, DockPanelExtender.IDockIndicatorFactory,
            DockPanelExtender.IDockOutlineFactory, DockPanelExtender.IPaneIndicatorFactory, DockPanelExtender.IPanelIndicatorFactory
        {
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) { return new PlainStrip(pane); }
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) { return new NoCaption(pane); }
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) { return new NoAutoHideStrip(panel); }
            public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) { return new DockPanel.AutoHideWindowControl(panel); }
            public DockWindow CreateDockWindow(DockPanel dockPanel, DockState dockState) { return new PlainDockWindow(dockPanel, dockState); }
            public SplitterBase CreateSplitterControl(ISplitterHost host) { return new PlainSplitter(host); }
            public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) { return new DockPane.SplitterControlBase(pane); }
            public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler dockDragHandler) { return new DockPanel.DockDragHandler.DockIndicator(dockDragHandler); }
            public DockOutlineBase CreateDockOutline() { return new NoOutline(); }
            public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) { return new NoIndicator(); }
            public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) { return new NoIndicator(); }
        }

        /// <summary>Drag indicators that show nothing and accept no drop.</summary>
        private class NoIndicator : Control, DockPanel.IPaneIndicator, DockPanel.IPanelIndicator
        {
            public GraphicsPath DisplayingGraphicsPath { get; } = new GraphicsPath();
            public DockStyle Status { get; set; } = DockStyle.None;
            public DockStyle HitTest(Point pt) { return DockStyle.None; }
        }

        private class NoOutline : DockOutlineBase
        {
            protected override void OnShow() { }
            protected override void OnClose() { }
        }

        /// <summary>One plain tab per content, showing its TabText; a click activates it.</summary>
        private class PlainStrip : DockPaneStripBase
        {
            public PlainStrip(DockPane pane) : base(pane)
            {
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            }

            private Font TabFont
            {
                get { return DockPane.DockPanel.Theme.Skin.DockPaneStripSkin.TextFont ?? Font; }
            }

            protected override int MeasureHeight()
            {
                return TabFont.Height + 8;
            }

            private Rectangle TabRectangle(int index)
            {
                int x = 0;
                for (int i = 0; i < Tabs.Count; i++)
                {
                    int width = TextRenderer.MeasureText(Tabs[i].Content.DockHandler.TabText ?? "", TabFont).Width + 16;
                    if (i == index) return new Rectangle(x, 0, width, Height);
                    x += width;
                }
                return Rectangle.Empty;
            }

            protected override Rectangle GetTabBounds(Tab tab)
            {
                return TabRectangle(Tabs.IndexOf(tab));
            }

            protected override int HitTest(Point point)
            {
                for (int i = 0; i < Tabs.Count; i++)
                {
                    if (TabRectangle(i).Contains(point)) return i;
                }
                return -1;
            }

            protected override void EnsureTabVisible(IDockContent content) { }

            public override GraphicsPath GetOutline(int index)
            {
                GraphicsPath path = new GraphicsPath();
                path.AddRectangle(RectangleToScreen(TabRectangle(index)));
                return path;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.Clear(SystemColors.Control);
                for (int i = 0; i < Tabs.Count; i++)
                {
                    Rectangle rect = TabRectangle(i);
                    bool active = Tabs[i].Content == DockPane.ActiveContent;
                    e.Graphics.FillRectangle(active ? SystemBrushes.Window : SystemBrushes.Control, rect);
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                    TextRenderer.DrawText(e.Graphics, Tabs[i].Content.DockHandler.TabText, TabFont, rect, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
            }

            protected override void OnRefreshChanges()
            {
                Invalidate();
            }
        }

        /// <summary>
        /// The edge of a docked window: dragging it sets the window's size on the DockPanel.
        /// </summary>
        private class PlainSplitter : SplitterBase
        {
            private readonly ISplitterHost host;
            private Point start;
            private Size startSize;

            public PlainSplitter(ISplitterHost host)
            {
                this.host = host;
                BackColor = SystemColors.ControlDark;
            }

            protected override int SplitterSize { get { return 4; } }

            protected override void StartDrag()
            {
                start = Cursor.Position;
                startSize = ((Control)host).Size;
                Capture = true;
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (!Capture) return;
                int dx = Cursor.Position.X - start.X, dy = Cursor.Position.Y - start.Y;
                DockPanel panel = host.DockPanel;
                switch (host.DockState)
                {
                    case DockState.DockLeft: panel.DockLeftPortion = Math.Max(20, startSize.Width + dx); break;
                    case DockState.DockRight: panel.DockRightPortion = Math.Max(20, startSize.Width - dx); break;
                    case DockState.DockTop: panel.DockTopPortion = Math.Max(20, startSize.Height + dy); break;
                    case DockState.DockBottom: panel.DockBottomPortion = Math.Max(20, startSize.Height - dy); break;
                }
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                Capture = false;
            }
        }

        private class PlainDockWindow : DockWindow
        {
            public PlainDockWindow(DockPanel dockPanel, DockState dockState) : base(dockPanel, dockState) { }
        }

        private class NoCaption : DockPaneCaptionBase
        {
            public NoCaption(DockPane pane) : base(pane) { }
            protected override int MeasureHeight() { return 0; }
        }

        /// <summary>
        /// No auto-hide tabs. Kept at zero size, since Mono does not clip it to its region and it
        /// would cover the whole panel.
        /// </summary>
        private class NoAutoHideStrip : AutoHideStripBase
        {
            public NoAutoHideStrip(DockPanel panel) : base(panel) { }
            protected override int MeasureHeight() { return 0; }
            protected override IDockContent HitTest(Point point) { return null; }
            protected override Rectangle GetTabBounds(Tab tab) { return Rectangle.Empty; }
            protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
            {
                base.SetBoundsCore(x, y, 0, 0, specified);
            }
        }
    }
}
