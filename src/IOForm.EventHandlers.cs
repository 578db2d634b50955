/*
 * Converts loosely typed values, such as JSON tokens or strings, into the types of control
 * properties, and routes the control events hooked up here into one shared OnEvent handler. Each
 * event handler writes a log line naming the sender only while both Is_Loading_Finish and
 * Is_Event_Enable are true, but it forwards the event to OnEvent in every case, so the flags gate
 * logging and not dispatch.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
namespace WelvaTro
{
    public partial class IOForm : DockContent
    {

        /// <summary>
        /// Type-specific branches run first. A value that matches none of them, such as a Color
        /// given as a non-string, falls through to Convert.ChangeType.
        /// </summary>
        private object? ConvertValue(object? value, Type targetType)
        {
            // Any failure inside is logged and turned into null, so callers cannot tell a failed
            // conversion from a null input.
            try
            {
                if (value == null)
                    return null;

                // Handle enum conversion
                if (targetType.IsEnum)
                {
                    // Matching ignores case, so "center" and "Center" parse the same.
                    return Enum.Parse(targetType, value.ToString()!, true);
                }

                // Handle Color
                if (targetType == typeof(Color))
                {
                    if (value is string colorStr)
                    {
                        // A leading "#" is read as an HTML hex color. Any other string is looked
                        // up as a color name.
                        if (colorStr.StartsWith("#"))
                            return ColorTranslator.FromHtml(colorStr);
                        return Color.FromName(colorStr);
                    }
                }

                // Handle Point
                if (targetType == typeof(Point))
                {
                    if (value is JObject pointObj)
                    {
                        // A missing key defaults to 0, so {"X":5} becomes Point(5,0).
                        int x = pointObj["X"]?.Value<int>() ?? 0;
                        int y = pointObj["Y"]?.Value<int>() ?? 0;
                        return new Point(x, y);
                    }
                }

                // Handle Size
                if (targetType == typeof(Size))
                {
                    if (value is JObject sizeObj)
                    {
                        // Width and Height default to 0 the same way, so an empty object yields
                        // Size(0,0).
                        int width = sizeObj["Width"]?.Value<int>() ?? 0;
                        int height = sizeObj["Height"]?.Value<int>() ?? 0;
                        return new Size(width, height);
                    }
                }

                // Handle Font
                if (targetType == typeof(Font))
                {
                    if (value is JObject fontObj)
                    {
                        // A missing Family or Size falls back to the literal family name and 9pt.
                        string? fontFamily = fontObj["Family"]?.Value<string>() ?? "微軟正黑體";
                        float fontSize = fontObj["Size"]?.Value<float>() ?? 9.0f;
                        // Only "bold", in any case, gives Bold. Other styles such as "Italic" end
                        // up as Regular.
                        FontStyle fontStyle = fontObj["Style"]?.Value<string>()?.ToLower() == "bold"
                            ? FontStyle.Bold
                            : FontStyle.Regular;

                        return new Font(fontFamily, fontSize, fontStyle);
                    }
                }
                // Handle Padding
                if (targetType == typeof(Padding))
                {
                    // One integer fills all four sides, so 4 becomes Padding(4) with Left, Top,
                    // Right and Bottom all set to 4.
                    return new Padding(Convert.ToInt32(value));
                }
                return Convert.ChangeType(value, targetType);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error converting value {value} to type {targetType}: {ex.Message}");
                return null;
            }
        }

        public void OnClick(object sender, EventArgs e)
        {
            // The sender's Name is read through a cast to Control, so this log line relies on
            // sender being a Control.
            if (Is_Loading_Finish && Is_Event_Enable)
            {
                DiaryManager.WriteLine($"[Info]::{((Control)sender).Name}, OnClick Event");
            }
            // The call sits outside the flag check, so OnEvent runs whether or not logging
            // happened.
            OnEvent(sender, e);
        }

        public void OnTextChanged(object sender, EventArgs e)
        {
            if (Is_Loading_Finish && Is_Event_Enable)
            {
                DiaryManager.WriteLine($"[Info]::{((Control)sender).Name}, OnTextChanged Event");
            }
            OnEvent(sender, e);
        }

        public void OnCheckedChanged(object sender, EventArgs e)
        {

            if (Is_Loading_Finish && Is_Event_Enable)
            {
                DiaryManager.WriteLine($"[Info]::{((Control)sender).Name}, OnCheckedChanged Event");
            }
            OnEvent(sender, e);
        }

        public void OnSelected(object sender, EventArgs e)
        {
            if (Is_Loading_Finish && Is_Event_Enable)
            {
                DiaryManager.WriteLine($"[Info]::{((Control)sender).Name}, OnSelected Event");
            }
            OnEvent(sender, e);
        }

        public void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (Is_Loading_Finish && Is_Event_Enable)
            {
                DiaryManager.WriteLine($"[Info]::{((Control)sender).Name}, OnSelectedIndexChanged Event");
            }
            OnEvent(sender, e);
        }

        public void OnValueChanged(object sender, EventArgs e)
        {
            if (Is_Loading_Finish && Is_Event_Enable)
            {
                DiaryManager.WriteLine($"[Info]::{((Control)sender).Name}, OnValueChanged Event");
            }
            OnEvent(sender, e);
        }

        /// <summary>
        /// This handler follows the same pattern of gated log and unconditional forward as OnClick.
        /// </summary>
        public void OnTick(object sender, EventArgs e)
        {
            if (Is_Loading_Finish && Is_Event_Enable)
            {
                DiaryManager.WriteLine($"[Info]::{((Control)sender).Name}, OnTick Event");
            }
            // OnEvent gets the original sender and arguments without changes.
            OnEvent(sender, e);
        }

        /// <summary>
        /// This handler follows the same pattern: it logs only when both flags are set and always
        /// calls OnEvent.
        /// </summary>
        public void OnTimeoutOccurred(object sender, EventArgs e)
        {
            if (Is_Loading_Finish && Is_Event_Enable)
            {
                DiaryManager.WriteLine($"[Info]::{((Control)sender).Name}, OnTimeoutOccurred Event");
            }
            OnEvent(sender, e);
        }
    }
}
