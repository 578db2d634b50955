/*
 * Keeps one process-wide font, fore color and back color, loads them from a JSON file and saves
 * them back to it, and pushes them down a control tree. Instance builds the object on first use
 * and immediately loads the file at the default relative path. Any read or parse failure falls
 * back to built-in defaults, which are then written back. Each Apply method either stores a new
 * value and then applies it, or applies the stored value, walking every child control recursively.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;
namespace WelvaTro
{
    class StyleManager
    {
        private static StyleManager _instance;
        private static readonly object _lock = new object();
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }

        /// <summary>
        /// This is the JSON shape, with colors kept as ARGB integers. The deserializer fills in a
        /// default-constructed object, so these constructor values stand for any property missing
        /// from the file.
        /// </summary>
        public class StyleSettings
        {
            public string FontFamily { get; set; }
            public float FontSize { get; set; }
            public string FontStyle { get; set; }
            public int ForeColor { get; set; }
            public int BackColor { get; set; }

            public StyleSettings()
            {
                FontFamily = "微軟正黑體";  // 與 StyleManager 中的默認值一致
                FontSize = 10f;             // 與 StyleManager 中的默認值一致
                FontStyle = "Regular";
                ForeColor = -10585117;
                BackColor = -6250336;
            }
        }
        /// <summary>
        /// The path is relative to the process's current directory.
        /// </summary>
        string _path = ".//System//StyleSettings.json";

        public StyleManager()
        {
        }
        ~StyleManager()
        {

        }

        public static StyleManager Instance
        {
            get
            {
                lock (_lock)
                {
                    // _instance is assigned before LoadStyle runs. The nested Instance calls
                    // inside LoadStyle re-enter the lock on the same thread and get this same
                    // object instead of recursing.
                    if (_instance == null)
                    {
                        _instance = new StyleManager();
                        LoadStyle(_instance._path);
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// A non-null path replaces the stored path, so later saves go to the new file as well.
        /// </summary>
        public static void LoadStyle(string path = null)
        {
            try
            {
                if (path != null)
                {
                    Instance._path = path;
                }
                // The folder is created even when the file is absent, so the save done by
                // SetDefaultStyle can write there.
                Directory.CreateDirectory(Path.GetDirectoryName(Instance._path));
                if (File.Exists(Instance._path))
                {
                    string json = File.ReadAllText(Instance._path);
                    var settings = JsonConvert.DeserializeObject<StyleSettings>(json);

                    if (settings != null)
                    {
                        try
                        {
                            // A null family and a size of zero or less fall back to the defaults.
                            // Enum.Parse accepts comma lists such as "Bold, Italic", which is the
                            // form FontStyle.ToString writes, but an unknown name throws and sends
                            // the load to the defaults.
                            Instance.Font = new Font(
                                settings.FontFamily ?? "微軟正黑體",
                                settings.FontSize > 0 ? settings.FontSize : 10f,
                                (FontStyle)Enum.Parse(typeof(FontStyle), settings.FontStyle ?? "Regular")
                            );
                            // Building the color from an integer keeps its alpha byte.
                            Instance.ForeColor = Color.FromArgb(settings.ForeColor);
                            Instance.BackColor = Color.FromArgb(settings.BackColor);
                        }
                        catch
                        {
                            SetDefaultStyle();
                        }
                    }
                    else
                    {
                        SetDefaultStyle();
                    }
                }
                else
                {
                    SetDefaultStyle();
                }
            }
            catch (Exception ex)
            {
                DebugForm.WriteLineTime($"Error loading style: {ex.Message}");
                SetDefaultStyle();
            }
        }

        private static void SetDefaultStyle()
        {
            Instance.Font = new Font("微軟正黑體", 10F, FontStyle.Regular, GraphicsUnit.Point, (byte)(136));
            Instance.ForeColor = Color.Black;
            Instance.BackColor = Color.White;
            // Because defaults are saved here, a missing or unreadable file is replaced on the
            // next load. A file that cannot be written leaves the defaults in use.
            try
            {
                SaveStyle();
            }
            catch (Exception ex)
            {
                DebugForm.WriteLineTime($"Error saving style: {ex.Message}");
            }
        }


        /// <summary>
        /// Nothing here catches errors. I/O failures reach the caller, except when the call comes
        /// from SetDefaultStyle. A null Font saves a null family and style with size 10, and
        /// loading those falls back to the defaults.
        /// </summary>
        public static void SaveStyle(string path = null)
        {
            if (path != null)
            {
                Instance._path = path;
            }
            var settings = new StyleSettings
            {
                FontFamily = Instance.Font?.FontFamily.Name,
                FontSize = Instance.Font?.Size ?? 10f,
                FontStyle = Instance.Font?.Style.ToString(),
                ForeColor = Instance.ForeColor.ToArgb(),
                BackColor = Instance.BackColor.ToArgb()
            };

            string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            File.WriteAllText(Instance._path, json);
        }

        public static void ApplyFont(Control control, Font font)
        {
            // With a null control or font, the stored font is left unchanged.
            if (control == null || font == null) return;
            Instance.Font = font;
            StyleManager.ApplyFont(control);
        }


        public static void ApplyFont(Control control)
        {
            if (control == null || Instance.Font == null) return;

            try
            {
                ApplyFontInternal(control);
            }
            finally
            {
            }
        }
        private static void ApplyFontInternal(Control control)
        {
            // Pending window messages are processed once for every control visited. This keeps the
            // UI responding during long walks, but other event handlers can run partway through.
            Application.DoEvents();

            // Font has no equality operator, so this compares references. Any control that is not
            // holding this exact object gets reassigned. Forms are skipped, but their children are
            // still visited.
            if (!(control is Form) && (control.Font != Instance.Font))
            {
                if (control is TreeView)
                {
                    control.Visible = false;  // 暫時隱藏
                    control.Font = Instance.Font;
                    control.Visible = true;   // 強制重繪
                }
                else
                {
                    control.Font = Instance.Font;

                }
            }


            foreach (Control child in control.Controls)
            {
                ApplyFontInternal(child);
            }
        }
        public static void ApplyForeColor(Control control, Color color)
        {
            if (control == null) return;
            Instance.ForeColor = color;
            StyleManager.ApplyForeColor(control);
        }


        /// <summary>
        /// The control must not be null. Color equality also compares how a color was made, so a
        /// named color and the same ARGB value count as different and get reassigned.
        /// </summary>
        public static void ApplyForeColor(Control control)
        {
            Application.DoEvents();
            if (control.ForeColor != Instance.ForeColor)
            {

                control.ForeColor = Instance.ForeColor;

            }
            foreach (Control child in control.Controls)
            {
                ApplyForeColor(child);
            }
        }
        public static void ApplyBackColor(Control control, Color color)
        {
            if (control == null) return;

            Instance.BackColor = color;
            StyleManager.ApplyBackColor(control);

        }

        public static void ApplyBackColor(Control control)
        {

            Application.DoEvents();
            // Picture boxes keep their own back color, but their children are still visited.
            if (control is cPictureBox || control is PictureBox)
            {

            }
            else
            {
                if (control.BackColor != Instance.BackColor)
                {
                    control.BackColor = Instance.BackColor;

                }
            }
            foreach (Control child in control.Controls)
            {
                ApplyBackColor(child);
            }
        }
    }
}
