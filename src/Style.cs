using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
    /// <summary>
    /// The "Style Page" pane. The chosen font, fore colour and back colour are applied to every
    /// pane of the DockPanel held in Tag and saved with StyleManager.SaveStyle.
    /// </summary>
    internal class Style : DockContent
    {
        private cFlowLayoutPanel Style_flp = new cFlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = false };
        private cButton Font_btn = new cButton() { Text = "Font", AutoSize = true };
        private cButton ForeColor_btn = new cButton() { Text = "Fore Color", AutoSize = true };
        private cButton BackColor_btn = new cButton() { Text = "Back Color", AutoSize = true };

        public Style()
        {
            DockAreas = DockAreas.DockRight | DockAreas.DockLeft | DockAreas.Float;
            Style_flp.Controls.AddRange(new Control[] { Font_btn, ForeColor_btn, BackColor_btn });
            Controls.Add(Style_flp);
            Font_btn.Click += (s, e) =>
            {
                using (FontDialog dialog = new FontDialog() { Font = StyleManager.Instance.Font })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        ApplyToPanes(c => StyleManager.ApplyFont(c, dialog.Font));
                    }
                }
            };
            ForeColor_btn.Click += (s, e) =>
            {
                using (ColorDialog dialog = new ColorDialog() { Color = StyleManager.Instance.ForeColor })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        ApplyToPanes(c => StyleManager.ApplyForeColor(c, dialog.Color));
                    }
                }
            };
            BackColor_btn.Click += (s, e) =>
            {
                using (ColorDialog dialog = new ColorDialog() { Color = StyleManager.Instance.BackColor })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        ApplyToPanes(c => StyleManager.ApplyBackColor(c, dialog.Color));
                    }
                }
            };
            LanguageManager.Add(Font_btn, "Text", new LanguageManager.Languages() { en = "Font", _default = "Font" });
            LanguageManager.Add(ForeColor_btn, "Text", new LanguageManager.Languages() { en = "Fore Color", _default = "Fore Color" });
            LanguageManager.Add(BackColor_btn, "Text", new LanguageManager.Languages() { en = "Back Color", _default = "Back Color" });
            LanguageManager.Refresh(Font_btn);
            LanguageManager.Refresh(ForeColor_btn);
            LanguageManager.Refresh(BackColor_btn);
            FormClosed += (s, e) =>
            {
                LanguageManager.Remove(Font_btn);
                LanguageManager.Remove(ForeColor_btn);
                LanguageManager.Remove(BackColor_btn);
            };
        }

        /// <summary>
        /// Runs apply on every open pane, then saves the style.
        /// </summary>
        private void ApplyToPanes(Action<Control> apply)
        {
            DockPanel dockpanel = Tag as DockPanel;
            if (dockpanel != null)
            {
                foreach (var content in dockpanel.Contents)
                {
                    if (content is DockContent frm)
                    {
                        apply(frm);
                    }
                }
            }
            StyleManager.SaveStyle();
        }
    }
}
