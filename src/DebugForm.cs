/*
 * Provides a debug window that shows log text and a Save button that exports translation tables.
 * The window is a lazily created singleton reached through Instance. Every Write, WriteLine,
 * WriteTime and WriteLineTime overload funnels into Write(string), which adds text only while the
 * form is visible and enabled. The Save handler gathers strings from module JSON files and the
 * LanguageManager tables into Check_String and Check_String_ex records, removes duplicates through
 * Check_String_ex's value equality, and writes JSON and CSV files under temp. Open must make the
 * form visible before Write, Clear, Enable or Disable have any effect.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

namespace WelvaTro
{
    /// <summary>
    /// The constructor is private, so the only instance comes from Instance. A panel inside the
    /// form holds the Save button and the message label.
    /// </summary>
    class DebugForm : Form
    {
        /// <summary>
        /// Holds the current window. Instance replaces it when it is null or has been disposed, for
        /// example after the user closes the form.
        /// </summary>
        private static DebugForm _instance;

        /// <summary>
        /// Guards creation of _instance so that two threads reading Instance at once do not build
        /// two forms.
        /// </summary>
        private static readonly object _lock = new object();
        private cFlowLayoutPanel Debug_pel = null;
        private cLabel Message_lab = null;
        private cButton Check_Language_btn = null;
        /// <summary>
        /// Gates Write. It starts true, and every new instance starts enabled again.
        /// </summary>
        private bool _enable = true;

        private DebugForm()
        {
            this.Size = new System.Drawing.Size(800, 600);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            BackColor = System.Drawing.Color.Black;
            Opacity = 0.9;
            Padding = new System.Windows.Forms.Padding(10);
            Text = "";
            // The panel fills the form and stacks its children top-down, with AutoScroll on, so
            // the button sits above the label.
            Debug_pel = new cFlowLayoutPanel
            {
                Font = new System.Drawing.Font("微軟正黑體", 12, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136))),
                Width = Width,
                Height = Height,
                BackColor = System.Drawing.Color.Transparent,
                ForeColor = System.Drawing.Color.White,
                Dock = System.Windows.Forms.DockStyle.Fill,
                FlowDirection = System.Windows.Forms.FlowDirection.TopDown,
                AutoScroll = true,
            };
            Check_Language_btn = new cButton
            {
                Text = "Save",
                BackColor = System.Drawing.Color.Transparent,
                ForeColor = System.Drawing.Color.White,
            };
            // The Save handler runs five steps in order: load the module strings, merge them with
            // the three LanguageManager tables, then write the deduplicated JSON, the CSV, all raw
            // strings, and the flagged strings.
            Check_Language_btn.Click += (s, e) =>
            {
                List<Check_String> Strs = new List<Check_String>();
                List<Check_String_ex> Strs_ex = new List<Check_String_ex>();
                JSON_Interpreter json_interpreter = new JSON_Interpreter();
                // The path is relative to the current working directory. Directory.GetFiles throws
                // if the Modules folder is absent, and SearchOption.AllDirectories includes
                // subfolders.
                string[] jsonFiles = Directory.GetFiles(@".\System\Modules\", "*.json", SearchOption.AllDirectories);
                foreach (var jsonFile in jsonFiles)
                {
                    // One interpreter is reused for every file. Only a non-null Info after a load
                    // adds strings.
                    json_interpreter.LoadJson(jsonFile ?? "");
                    if (json_interpreter.Info != null)
                    {
                        Strs.AddRange(json_interpreter.Info.SaveString());
                    }
                }

                Strs_ex.Clear();
                // DefaultMessages is enumerated as key/value pairs; only the five texts of each
                // Value are kept, and the keys are dropped.
                foreach (var item in LanguageManager.DefaultMessages)
                {
                    Strs_ex.Add(new Check_String_ex
                    {
                        en = item.Value.en,
                        zhTW = item.Value.zhTW,
                        ja = item.Value.ja,
                        ko = item.Value.ko,
                        zhCN = item.Value.zhCN
                    });
                }
                foreach (var item in LanguageManager.DefaultStrings)
                {
                    Strs_ex.Add(new Check_String_ex
                    {
                        en = item.en,
                        zhTW = item.zhTW,
                        ja = item.ja,
                        ko = item.ko,
                        zhCN = item.zhCN
                    });
                }
                foreach (var item in LanguageManager.DefaultWords)
                {
                    Strs_ex.Add(new Check_String_ex
                    {
                        en = item.en,
                        zhTW = item.zhTW,
                        ja = item.ja,
                        ko = item.ko,
                        zhCN = item.zhCN
                    });
                }
                // Module strings are added last, losing their key, val and per-language int
                // fields, so duplicates of table entries collapse onto the earlier table entry.
                foreach (var item in Strs)
                {
                    Strs_ex.Add(new Check_String_ex
                    {
                        en = item.en,
                        zhTW = item.zhTW,
                        ja = item.ja,
                        ko = item.ko,
                        zhCN = item.zhCN
                    });
                }


                // Distinct uses Check_String_ex's Equals and GetHashCode and keeps the first
                // occurrence in order. For example, two entries whose five texts all match become
                // one, but entries differing only in ko stay separate.
                Strs_ex = Strs_ex.Distinct().ToList();
                string notRepeatStringsJson = JsonConvert.SerializeObject(Strs_ex, Formatting.Indented);
                // File.WriteAllText overwrites any existing file and throws if the temp folder
                // does not exist.
                File.WriteAllText(@".//temp//_notrepeatstrings.json", notRepeatStringsJson);

                var strings_ex = "";
                foreach (var item in Strs_ex)
                {
                    // An entry with any null language is left out of the CSV, though it stays in
                    // the deduplicated JSON written above.
                    if (item.en != null &&
                        item.ja != null &&
                        item.zhTW != null &&
                        item.ko != null &&
                        item.zhCN != null)
                    {
                        // The CSV column order is en, ja, zhTW, ko, zhCN, which differs from the
                        // JSON property order. For example: "Save","保存","儲存","저장","保存". A
                        // double quote inside a text is doubled, as CSV escapes it.
                        strings_ex += "\"" + item.en.Replace("\"", "\"\"") + "\"" + ",\"" + item.ja.Replace("\"", "\"\"") + "\"" + ",\"" + item.zhTW.Replace("\"", "\"\"") + "\"" + ",\"" + item.ko.Replace("\"", "\"\"") + "\"" + ",\"" + item.zhCN.Replace("\"", "\"\"") + "\"\n";
                    }
                }
                // Encoding.UTF8 makes File.WriteAllText write a byte-order mark before the CSV
                // text. The JSON files use the default encoding, which has none.
                File.WriteAllText(@".//temp//_notrepeatstrings.csv", strings_ex, Encoding.UTF8);

                // Holds every module string before deduplication, with key, val and the int fields
                // kept.
                string allStringsJson = JsonConvert.SerializeObject(Strs, Formatting.Indented);
                File.WriteAllText(@".//temp//_allstrings.json", allStringsJson);

                // Flags an entry if, for any of ja, zhTW, ko or zhCN, the int field has bit 0x100
                // set or is zero; enl is not checked. For example, jal = 0x105 is flagged, jal = 5
                // with zhTWl = 0 is flagged, and all four fields equal to 5 is not.
                List<Check_String> error_Strs = Strs.Where(str =>
                {
                    if ((str.jal & 0x100) > 0 || str.jal == 0) return true;
                    else if ((str.zhTWl & 0x100) > 0 || str.zhTWl == 0) return true;
                    else if ((str.kol & 0x100) > 0 || str.kol == 0) return true;
                    else if ((str.zhCNl & 0x100) > 0 || str.zhCNl == 0) return true;
                    else return false;
                }).ToList();
                string output = JsonConvert.SerializeObject(error_Strs, Formatting.Indented);
                File.WriteAllText(@".//temp//_errstrings.json", output);
            };
            // The label width is the panel width minus the button width minus 6, using the sizes
            // known at construction time. The Resize handler below recomputes it.
            Message_lab = new cLabel
            {
                Font = new System.Drawing.Font("微軟正黑體", 12, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136))),
                BorderStyle = BorderStyle.None,
                BackColor = System.Drawing.Color.Transparent,
                ForeColor = System.Drawing.Color.White,
                Size = new System.Drawing.Size(Debug_pel.Width - Check_Language_btn.Width - 6, Debug_pel.Height),
            };
            Debug_pel.Controls.Add(Check_Language_btn);
            Debug_pel.Controls.Add(Message_lab);
            this.Controls.Add(Debug_pel);

            // Reapplies the same size formula as at construction, so the label follows the panel
            // as the form is resized.
            this.Resize += (s, e) =>
            {
                Message_lab.Width = Debug_pel.Width - Check_Language_btn.Width - 6;
                Message_lab.Height = Debug_pel.Height;
            };
        }

        /// <summary>
        /// Reading Instance never returns null, but it may create a new hidden form. Clear, Enable,
        /// Disable and Write on a fresh instance therefore do nothing until Open is called.
        /// </summary>
        public static DebugForm Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null || _instance.IsDisposed)
                    {
                        _instance = new DebugForm();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Open shows the form, creating it first if needed. Calling it while the form is already
        /// visible changes nothing.
        /// </summary>
        public static void Open()
        {
            if (!Instance.Visible)
            {
                Instance.Show();
            }
        }

        /// <summary>
        /// Clear empties the log only while the window is visible.
        /// </summary>
        public static void Clear()
        {
            if (Instance.Visible)
            {
                Instance.Message_lab.Text = "";
            }
        }
        /// <summary>
        /// Enable only takes effect while the window is visible. Calling it on a hidden window
        /// leaves the flag unchanged.
        /// </summary>
        public static void Enable()
        {
            if (Instance.Visible)
            {
                Instance._enable = true;
            }
        }
        /// <summary>
        /// Disable only takes effect while the window is visible, so a closed and recreated form
        /// comes back enabled.
        /// </summary>
        public static void Disable()
        {
            if (Instance.Visible)
            {
                Instance._enable = false;
            }
        }

        // Write方法
        public static void Write(string value)
        {
            // New text is prepended, so the label reads newest first. For example, Write("a") then
            // Write("b") shows "ba".
            if (Instance.Visible && Instance._enable)
            {
                // The label may only be touched on the UI thread. BeginInvoke queues the update
                // there without waiting, so a thread that logs while the UI thread waits on it
                // goes on.
                if (Instance.InvokeRequired)
                {
                    Instance.BeginInvoke((Action)(() =>
                    {
                        // The label is read and updated inside the queued delegate on the UI
                        // thread, so entries queued from several threads are applied in the order
                        // the UI thread runs them.
                        Instance.Message_lab.Text = value + Instance.Message_lab.Text;
                    }));
                }
                else
                {
                    Instance.Message_lab.Text = value + Instance.Message_lab.Text;
                }

            }
        }
        /// <summary>
        /// Numbers are turned into text with the current culture, so a double such as 1.5 may
        /// appear as "1,5" on some systems.
        /// </summary>
        public static void Write(uint value) { Write(value.ToString()); }
        public static void Write(int value) { Write(value.ToString()); }
        public static void Write(float value) { Write(value.ToString()); }
        public static void Write(char value) { Write(value.ToString()); }
        public static void Write(decimal value) { Write(value.ToString()); }
        public static void Write(long value) { Write(value.ToString()); }
        public static void Write(double value) { Write(value.ToString()); }
        public static void Write(ulong value) { Write(value.ToString()); }
        public static void Write(bool value) { Write(value.ToString()); }
        /// <summary>
        /// The parameterless Write emits "\n", while the parameterless WriteLine emits "\r\n".
        /// </summary>
        public static void Write() { Write("\n"); }
        public static void Write(object value) { Write(value.ToString()); }

        // WriteLine方法
        public static void WriteLine(uint value) { Write(value.ToString() + "\r\n"); }
        /// <summary>
        /// The line break follows the value, and Write prepends each call. For example,
        /// WriteLine("a") then WriteLine("b") shows "b\r\na\r\n".
        /// </summary>
        public static void WriteLine(int value) { Write(value.ToString() + "\r\n"); }
        public static void WriteLine(float value) { Write(value.ToString() + "\r\n"); }
        public static void WriteLine(char value) { Write(value.ToString() + "\r\n"); }
        public static void WriteLine(decimal value) { Write(value.ToString() + "\r\n"); }
        public static void WriteLine(long value) { Write(value.ToString() + "\r\n"); }
        public static void WriteLine(double value) { Write(value.ToString() + "\r\n"); }
        public static void WriteLine(ulong value) { Write(value.ToString() + "\r\n"); }
        public static void WriteLine(string value) { Write(value + "\r\n"); }
        public static void WriteLine(bool value) { Write(value.ToString() + "\r\n"); }
        public static void WriteLine() { Write("\r\n"); }
        public static void WriteLine(object value) { Write(value.ToString() + "\r\n"); }
        /// <summary>
        /// string.Format runs before Write, so a bad format string throws even when the window is
        /// hidden or disabled.
        /// </summary>
        public static void WriteLine(string format, object arg0) { Write(string.Format(format, arg0) + "\r\n"); }
        public static void WriteLine(string format, object arg0, object arg1) { Write(string.Format(format, arg0, arg1) + "\r\n"); }
        public static void WriteLine(string format, object arg0, object arg1, object arg2) { Write(string.Format(format, arg0, arg1, arg2) + "\r\n"); }

        // WriteTime系列方法
        public static void WriteTime(string value)
        {
            // Uses the local clock with millisecond precision. For example, WriteTime("ready")
            // produces "14:03:07.125::ready".
            string time = DateTime.Now.ToString("HH:mm:ss.fff");
            time += "::" + value;
            Write(time);
        }
        public static void WriteTime(uint value) { WriteTime(value.ToString()); }
        public static void WriteTime(int value) { WriteTime(value.ToString()); }
        public static void WriteTime(float value) { WriteTime(value.ToString()); }
        public static void WriteTime(char value) { WriteTime(value.ToString()); }
        public static void WriteTime(decimal value) { WriteTime(value.ToString()); }
        public static void WriteTime(long value) { WriteTime(value.ToString()); }
        public static void WriteTime(double value) { WriteTime(value.ToString()); }
        public static void WriteTime(ulong value) { WriteTime(value.ToString()); }
        public static void WriteTime(bool value) { WriteTime(value.ToString()); }
        /// <summary>
        /// Produces a time stamp followed by "\n".
        /// </summary>
        public static void WriteTime() { WriteTime("\n"); }
        public static void WriteTime(object value) { WriteTime(value.ToString()); }

        // WriteLineTime系列方法
        public static void WriteLineTime(uint value) { WriteTime(value.ToString() + "\r\n"); }
        /// <summary>
        /// The stamp goes before the value and the line break after it. For example,
        /// WriteLineTime(5) produces "14:03:07.125::5\r\n".
        /// </summary>
        public static void WriteLineTime(int value) { WriteTime(value.ToString() + "\r\n"); }
        public static void WriteLineTime(float value) { WriteTime(value.ToString() + "\r\n"); }
        public static void WriteLineTime(char value) { WriteTime(value.ToString() + "\r\n"); }
        public static void WriteLineTime(decimal value) { WriteTime(value.ToString() + "\r\n"); }
        public static void WriteLineTime(long value) { WriteTime(value.ToString() + "\r\n"); }
        public static void WriteLineTime(double value) { WriteTime(value.ToString() + "\r\n"); }
        public static void WriteLineTime(ulong value) { WriteTime(value.ToString() + "\r\n"); }
        public static void WriteLineTime(string value) { WriteTime(value + "\r\n"); }
        public static void WriteLineTime(bool value) { WriteTime(value.ToString() + "\r\n"); }
        public static void WriteLineTime() { WriteTime("\r\n"); }
        public static void WriteLineTime(object value) { WriteTime(value.ToString() + "\r\n"); }
        public static void WriteLineTime(string format, object arg0) { WriteTime(string.Format(format, arg0) + "\r\n"); }
        public static void WriteLineTime(string format, object arg0, object arg1) { WriteTime(string.Format(format, arg0, arg1) + "\r\n"); }
        public static void WriteLineTime(string format, object arg0, object arg1, object arg2) { WriteTime(string.Format(format, arg0, arg1, arg2) + "\r\n"); }
    }


    /// <summary>
    /// Check_String is one module string as returned by SaveString. It holds a key, a val, five
    /// language texts and an int field for each language. Only jal, zhTWl, kol and zhCNl are read
    /// in this file, by the error filter.
    /// </summary>
    public class Check_String
    {
        public string key { get; set; }
        public string val { get; set; }
        public string ja { get; set; }
        public string en { get; set; }
        public string zhTW { get; set; }
        public string zhCN { get; set; }
        public string ko { get; set; }
        public int jal { get; set; }
        public int enl { get; set; }
        public int zhTWl { get; set; }
        public int zhCNl { get; set; }
        public int kol { get; set; }
    }

    /// <summary>
    /// Check_String_ex holds only the five texts and compares them by value.
    /// EqualityComparer.Default picks up IEquatable, which lets Distinct merge equal entries.
    /// </summary>
    public class Check_String_ex : IEquatable<Check_String_ex>
    {
        public string ja { get; set; }
        public string en { get; set; }
        public string zhTW { get; set; }
        public string zhCN { get; set; }
        public string ko { get; set; }
        /// <summary>
        /// Uses string ==, which is ordinal and case-sensitive. Two null fields count as equal, so
        /// an entry with all fields null matches another such entry.
        /// </summary>
        public bool Equals(Check_String_ex other)
        {
            if (other == null) return false;
            return ja == other.ja &&
                   en == other.en &&
                   zhTW == other.zhTW &&
                   zhCN == other.zhCN &&
                   ko == other.ko;
        }
        /// <summary>
        /// Each field's hash is folded in by multiplying by 23, with null contributing 0. This
        /// keeps the hash consistent with Equals: equal texts always give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked // 忽略整數溢位
            {
                int hash = 17;
                hash = hash * 23 + (ja != null ? ja.GetHashCode() : 0);
                hash = hash * 23 + (en != null ? en.GetHashCode() : 0);
                hash = hash * 23 + (zhTW != null ? zhTW.GetHashCode() : 0);
                hash = hash * 23 + (zhCN != null ? zhCN.GetHashCode() : 0);
                hash = hash * 23 + (ko != null ? ko.GetHashCode() : 0);
                return hash;
            }
        }
        /// <summary>
        /// The output order is ja, en, zhTW, zhCN, ko, which differs from the CSV column order.
        /// </summary>
        public override string ToString()
        {
            return $"{ja}, {en}, {zhTW}, {zhCN}, {ko}";
        }
    }
}
