/*
 * Keeps a running log of underscore-separated status messages in a dockable bottom panel, with a
 * toolbar that filters the rows by object name, by error or info result, and by whether repeats
 * are kept. Add parses a message into a row and appends it to ListViewItem_list, which holds the
 * full history. UpdateListView then reconciles the visible list view with that history and
 * rewrites the two counter buttons. Every toolbar change clears the visible rows and rebuilds them
 * through UpdateListView. The static members act on whatever form was assigned to Instance, and
 * Add moves its work onto that form's UI thread when called from another thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Net.Sockets;
using System.Resources;

namespace WelvaTro
{
    internal class DetailForm : DockContent
    {
        /// <summary>
        /// Backing field for Instance; it stays null until a caller assigns a form, and until then
        /// Clear and Add do nothing.
        /// </summary>
        private static DetailForm _instance = null;
        /// <summary>
        /// Object-name filter whose first entry "All" shows every row; Add appends each object name
        /// the first time it appears.
        /// </summary>
        private ToolStripComboBox Filter_stcb = new ToolStripComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        /// <summary>
        /// When it is the only result button checked, rows whose result is not "OK" are shown;
        /// UpdateListView rewrites its caption as shown/total counts of "ERROR" rows.
        /// </summary>
        private ToolStripButton Error_tsb = new ToolStripButton() { CheckOnClick = true, DisplayStyle = ToolStripItemDisplayStyle.Text, AutoSize = true, Text = "Error(0/0)" };
        private ToolStripButton Info_tsb = new ToolStripButton() { CheckOnClick = true, DisplayStyle = ToolStripItemDisplayStyle.Text, AutoSize = true, Text = "Info(0/0)" };
        /// <summary>
        /// When unchecked, a new row replaces the earlier OK row for the same object and command
        /// instead of adding to it; toggling it discards the history.
        /// </summary>
        private ToolStripButton Repeat_tsb = new ToolStripButton() { CheckOnClick = true, DisplayStyle = ToolStripItemDisplayStyle.Text, AutoSize = true, Text = "Show Repeat" };
        private ToolStrip Detail_ts = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow, Location = new Point(0, 0), Name = "Detail_ts", Text = "", Size = new System.Drawing.Size(709, 25) };
        private ColumnHeader Timestamp_ch = new ColumnHeader() { Text = "Timestamp" };
        private ColumnHeader Object_ch = new ColumnHeader() { Text = "Object" };
        private ColumnHeader Command_ch = new ColumnHeader() { Text = "Command" };
        private ColumnHeader Response_ch = new ColumnHeader() { Text = "Response" };
        private ColumnHeader Result_ch = new ColumnHeader() { Text = "Result" };
        private ColumnHeader Description_ch = new ColumnHeader() { Text = "Description" };

        /// <summary>
        /// Visible rows, newest first. Each row holds the timestamp and then the message fields in
        /// order, so subitem 1 is the object, 2 the command and 4 the result that the filters test.
        /// </summary>
        private cListView Detail_lv = new cListView()
        {
            Name = "Detail_lv",
        };

        /// <summary>
        /// Full history of parsed rows in arrival order; the list view shows a filtered subset of
        /// these same ListViewItem objects.
        /// </summary>
        private List<ListViewItem> ListViewItem_list = new List<ListViewItem>();
        private ContextMenuStrip ListViewItem_cms = new ContextMenuStrip();
        private ToolStripMenuItem Clear_tsmi = new ToolStripMenuItem("Clear");

        public DetailForm()
        {
            DockAreas = DockAreas.DockBottom;
            Filter_stcb.Items.Add("All");
            Filter_stcb.SelectedIndex = 0;
            // Widens the drop-down to the longest object name measured in the combo's font, plus 5
            // pixels, so long names are not cut off while the closed box keeps its width of 300.
            Filter_stcb.DropDown += (s, e) =>
            {
                using (Graphics g = Detail_ts.CreateGraphics())
                {
                    int width = 0;
                    foreach (var item in Filter_stcb.Items)
                    {
                        int textWidth = (int)g.MeasureString(item.ToString(), Filter_stcb.Font).Width;
                        if(textWidth > width)
                        {
                            width = textWidth;
                        }
                    }
                    Filter_stcb.DropDownWidth = width + 5;
                }
            };
            // UpdateListView only inserts missing rows and never removes rows that fail a filter,
            // so the view is cleared first or rows hidden by the new filter would stay.
            Filter_stcb.SelectedIndexChanged += (s, e) =>
            {
                Detail_lv.Items.Clear();
                UpdateListView();
            };
            // Both result kinds start visible.
            Error_tsb.Checked = true;
            Error_tsb.CheckedChanged += (s, e) =>
            {
                Detail_lv.Items.Clear();
                UpdateListView();
            };
            Info_tsb.Checked = true;
            Info_tsb.CheckedChanged += (s, e) =>
            {
                Detail_lv.Items.Clear();
                UpdateListView();
            };
            Repeat_tsb.Checked = false;
            // Turning repeats on or off also empties the history, so only messages added
            // afterwards are shown.
            Repeat_tsb.CheckedChanged += (s, e) =>
            {
                Detail_lv.Items.Clear();
                ListViewItem_list.Clear();
                UpdateListView();
            };
            Detail_ts.Items.AddRange(new ToolStripItem[] { Filter_stcb, Error_tsb, new ToolStripSeparator(), Info_tsb, new ToolStripSeparator(), Repeat_tsb });

            Detail_lv.Columns.AddRange(new ColumnHeader[]
            {
                Timestamp_ch,
                Object_ch,
                Command_ch,
                Response_ch,
                Result_ch,
                Description_ch,
            });
            Detail_lv.ContextMenuStrip = new ContextMenuStrip();
            // Full reset: the history, the rows and the filter choices are removed, "All" becomes
            // the only choice, and the columns shrink back to header width. Setting SelectedIndex
            // also fires the filter handler, which rebuilds an empty view and sets both counters
            // to zero.
            Clear_tsmi.Click += (ss, ee) =>
            {
                Detail_lv.Items.Clear();
                ListViewItem_list.Clear();
                Filter_stcb.Items.Clear();
                Filter_stcb.Items.Add("All");
                Filter_stcb.SelectedIndex = 0;
                Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Object_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Description_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
            };
            Detail_lv.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { Clear_tsmi });

            // Registers each caption with LanguageManager so that LanguageManager.Refresh applies
            // the text; UpdateListView later overwrites the two counter entries.
            LanguageManager.Add(Repeat_tsb, "Text", new LanguageManager.Languages() { en = "Show Repeat", _default = "Show Repeat" });
            LanguageManager.Add(Error_tsb, "Text", new LanguageManager.Languages() { en = "Error(0/0)", _default = "Error(0/0)" });
            LanguageManager.Add(Info_tsb, "Text", new LanguageManager.Languages() { en = "Info(0/0)", _default = "Info(0/0)" });
            LanguageManager.Add(Timestamp_ch, "Text", new LanguageManager.Languages() { en = "Timestamp", _default = "Timestamp" });
            LanguageManager.Add(Object_ch, "Text", new LanguageManager.Languages() { en = "Object", _default = "Object" });
            LanguageManager.Add(Command_ch, "Text", new LanguageManager.Languages() { en = "Command", _default = "Command" });
            LanguageManager.Add(Response_ch, "Text", new LanguageManager.Languages() { en = "Response", _default = "Response" });
            LanguageManager.Add(Result_ch, "Text", new LanguageManager.Languages() { en = "Result", _default = "Result" });
            LanguageManager.Add(Description_ch, "Text", new LanguageManager.Languages() { en = "Description", _default = "Description" });
            LanguageManager.Add(Clear_tsmi, "Text", new LanguageManager.Languages() { en = "Clear", _default = "Clear" });

            Controls.Add(Detail_lv);
            Controls.Add(Detail_ts);
            // On first display the registered captions are applied and each column is sized to its
            // header text.
            Shown += (s, e) =>
            {
                LanguageManager.Refresh();
                Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Object_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                Description_ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
            };
        }
        public static DetailForm Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
        /// <summary>
        /// Shows the panel if it is hidden; Instance must already be assigned, because it is not
        /// checked for null here.
        /// </summary>
        public static void Open()
        {
            if (Instance.Visible == false)
            {
                Instance.Show();
            }
        }
        /// <summary>
        /// Empties only the visible rows and keeps the history, so the next UpdateListView, such as
        /// the one run by the next Add, inserts every row that still passes the filters again.
        /// </summary>
        public static void Clear()
        {
            if (Instance != null)
            {
                Instance.Detail_lv.Items.Clear();
            }
        }
        /// <summary>
        /// Expects msg as fields joined by '_' in the order object, command, response, result,
        /// description; a backtick inside a field stands for an underscore and is turned back into
        /// one. The result is read at SubItems[4], so the filters and counters need at least four
        /// fields.
        /// </summary>
        public static void Add(string msg)
        {
            if (Instance != null)
            {
                string[] strs = msg.Split('_');
                // The first time an object name is seen, it becomes a filter choice. The check and
                // the add both run on the UI thread, so two callers cannot add the same name.
                if (Instance.InvokeRequired)
                {
                    Instance.Invoke(new Action(() =>
                    {
                        if (Instance.Filter_stcb.Items.Cast<string>().Any(item => item == strs[0]) == false)
                        {
                            Instance.Filter_stcb.Items.Add(strs[0]);
                        }
                    }));
                }
                else if (Instance.Filter_stcb.Items.Cast<string>().Any(item => item == strs[0]) == false)
                {
                    Instance.Filter_stcb.Items.Add(strs[0]);
                }

                // The timestamp is taken when Add runs, at millisecond precision, for example
                // 14:03:27.415.
                ListViewItem lvi = new ListViewItem();
                lvi.Text = DateTime.Now.ToString("HH:mm:ss.fff");
                foreach (string s in strs)
                {
                    lvi.SubItems.Add(s.Replace('`', '_'));
                }
                // The history change and the redraw run inside Invoke, so the history list is only
                // touched on the UI thread; exceptions from the call are written to DebugForm and
                // not passed to the caller.
                if (Instance.InvokeRequired)
                {
                    try
                    {
                        Instance.Invoke(new Action(() =>
                        {
                            // With repeats hidden, the first earlier row with the same field
                            // count, object and command whose result is "OK" is dropped before the
                            // new row is added. Example: "A_B_r_OK" twice leaves one row; a
                            // following "A_B_r_ERROR" replaces it; a second "A_B_r_ERROR" then
                            // makes two rows, since only OK rows are replaced.
                            if (Instance.Repeat_tsb.Checked == false)
                            {
                                ListViewItem temp = Instance.ListViewItem_list.FirstOrDefault(item =>
                                               {
                                                   if (item.SubItems.Count != lvi.SubItems.Count) return false;
                                                   if (((item.SubItems[1].Text == lvi.SubItems[1].Text) && (item.SubItems[2].Text == lvi.SubItems[2].Text) && (item.SubItems[4].Text == "OK")) == false) return false;
                                                   return true;
                                               });
                                if (temp != null)
                                {
                                    Instance.ListViewItem_list.Remove(temp);
                                }
                            }
                            Instance.ListViewItem_list.Add(lvi);
                            Instance.UpdateListView();
                        }));
                    }
                    catch (Exception ex)
                    {
                        DebugForm.WriteLineTime(ex.Message ?? "");
                    }
                }
                else
                {
                    // Same replacement rule as the Invoke branch, run directly when the caller is
                    // already on the UI thread.
                    if (Instance.Repeat_tsb.Checked == false)
                    {
                        ListViewItem temp = Instance.ListViewItem_list.FirstOrDefault(item =>
                                       {
                                           if (item.SubItems.Count != lvi.SubItems.Count) return false;
                                           if (((item.SubItems[1].Text == lvi.SubItems[1].Text) && (item.SubItems[2].Text == lvi.SubItems[2].Text) && (item.SubItems[4].Text == "OK")) == false) return false;
                                           return true;
                                       });
                        if (temp != null)
                        {
                            Instance.ListViewItem_list.Remove(temp);
                        }
                    }
                    Instance.ListViewItem_list.Add(lvi);
                    Instance.UpdateListView();
                }
            }
        }
        /// <summary>
        /// Reconciles the visible rows with the history, then recomputes the counters, working on
        /// the static Instance. Rows already shown keep their place, and each missing row that
        /// passes the filters is inserted at the top, so a rebuild from an empty view puts the
        /// newest history entry first.
        /// </summary>
        private void UpdateListView()
        {
            int eAll = 0, i = 0;
            int eNow = 0, iNow = 0;
            // Repainting is suspended while rows are removed or inserted and the columns are
            // resized.
            Instance.Detail_lv.BeginUpdate();
            // With repeats hidden, a row that Add dropped from the history is removed from the
            // view here as well.
            if (Instance.Repeat_tsb.Checked == false)
            {
                foreach (ListViewItem item in Instance.Detail_lv.Items)
                {
                    if (Instance.ListViewItem_list.Contains(item) == false)
                    {
                        Instance.Detail_lv.Items.Remove(item);
                    }
                }
            }
            // With both buttons on, only the object filter applies; with neither checked, no
            // branch runs and no rows are added.
            if (Instance.Error_tsb.Checked && Instance.Info_tsb.Checked)
            {
                foreach (ListViewItem item in Instance.ListViewItem_list)
                {
                    if (Filter_stcb.Text == "All")
                    {
                        if (Instance.Detail_lv.Items.Contains(item) == false)
                        {
                            Instance.Detail_lv.Items.Insert(0, item);
                        }
                    }
                    else
                    {
                        // The object filter is a substring match, so choosing "A1" also shows rows
                        // for "A10".
                        if (item.SubItems[1].Text.Contains(Filter_stcb.Text))
                        {
                            if (Instance.Detail_lv.Items.Contains(item) == false)
                            {
                                Instance.Detail_lv.Items.Insert(0, item);
                            }
                        }
                    }
                }
            }
            else if (Instance.Error_tsb.Checked)
            {
                // The errors-only view keeps every result that is not exactly "OK", not just
                // "ERROR" rows.
                List<ListViewItem> list = Instance.ListViewItem_list.Where(item => item.SubItems[4].Text != "OK").ToList();
                foreach (ListViewItem item in list)
                {
                    if (Instance.Filter_stcb.Text == "All")
                    {
                        if (Instance.Detail_lv.Items.Contains(item) == false)
                        {
                            Instance.Detail_lv.Items.Insert(0, item);
                        }
                    }
                    else
                    {
                        if (item.SubItems[1].Text.Contains(Instance.Filter_stcb.Text))
                        {
                            if (Instance.Detail_lv.Items.Contains(item) == false)
                            {
                                Instance.Detail_lv.Items.Insert(0, item);
                            }
                        }
                    }
                }
            }
            else if (Instance.Info_tsb.Checked)
            {
                // The info-only view keeps rows whose result is exactly "OK".
                List<ListViewItem> list = Instance.ListViewItem_list.Where(item => item.SubItems[4].Text == "OK").ToList();
                foreach (ListViewItem item in list)
                {
                    if (Instance.Filter_stcb.Text == "All")
                    {
                        if (Instance.Detail_lv.Items.Contains(item) == false)
                        {
                            Instance.Detail_lv.Items.Insert(0, item);
                        }
                    }
                    else
                    {
                        if (item.SubItems[1].Text.Contains(Instance.Filter_stcb.Text))
                        {
                            if (Instance.Detail_lv.Items.Contains(item) == false)
                            {
                                Instance.Detail_lv.Items.Insert(0, item);
                            }
                        }
                    }
                }
            }
            Timestamp_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            Object_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            Command_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            Response_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            Result_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            Description_ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            Instance.Detail_lv.EndUpdate();

            // Error totals count results equal to "ERROR", and Info counts everything else, over
            // the history (total) and over the visible rows (shown). Example: a history of 5 rows
            // with 2 ERROR and a view of 1 ERROR and 2 others gives "Error(1/2)" and "Info(2/3)".
            eAll = Instance.ListViewItem_list.Cast<ListViewItem>().Count(item 
                => (item.SubItems[4].Text == "ERROR"));
            i = Instance.ListViewItem_list.Count - eAll;
            eNow = Instance.Detail_lv.Items.Cast<ListViewItem>().Count(item 
                => (item.SubItems[4].Text == "ERROR"));
            iNow = Instance.Detail_lv.Items.Count - eNow;

            // The counter text is written to both the en and _default entries of each button and
            // then applied with a Refresh for that button alone.
            LanguageManager.GetLanguages(Instance.Error_tsb, "Text").en = string.Format("Error({0}/{1})", eNow, eAll);
            LanguageManager.GetLanguages(Instance.Error_tsb, "Text")._default = string.Format("Error({0}/{1})", eNow, eAll);
            LanguageManager.Refresh(Instance.Error_tsb);
            LanguageManager.GetLanguages(Instance.Info_tsb, "Text").en = string.Format("Info({0}/{1})", iNow, i);
            LanguageManager.GetLanguages(Instance.Info_tsb, "Text")._default = string.Format("Info({0}/{1})", iNow, i);
            LanguageManager.Refresh(Instance.Info_tsb);
        }
    }
}
