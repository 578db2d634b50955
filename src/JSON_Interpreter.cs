/*
 * Loads a module description from a JSON file into a tree of plain data classes and answers
 * questions about it. LoadJson deserializes the whole file into Info with Newtonsoft.Json. Many of
 * the classes create their child objects and lists in constructors, so a section the JSON leaves
 * out reads as empty rather than null. Command picks a DCON, Modbus or UDPSearch entry from a
 * protocol string and a command name. It fills {placeholders} in CmdTemplate to build outgoing
 * text, and checks replies by turning response templates into anchored regular expressions with
 * named groups, then converting and range-checking each captured value. ModuleClass.SaveString
 * walks command descriptions and UI texts and collects them as Check_String entries for
 * translation, keyed by dotted paths that start with the module Name.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WelvaTro
{
    /// <summary>
    /// JSON Interpreter class to parse and use JSON configuration files.
    /// </summary>
    /// 
    public class JSON_Interpreter
    {
        /// <summary>
        /// Null until a LoadJson call succeeds. A failed load assigns nothing, so Info keeps
        /// whatever it held before, which is null if no load has ever succeeded. Callers that run
        /// after the first load must therefore allow for null.
        /// </summary>
        public ModuleClass Info { get; set; } // Store parsed JSON data

        public JSON_Interpreter()
        {
            Info = null;
        }

        /// <summary>
        /// Reads and deserializes in one step inside the try. A missing file, an I/O error or
        /// malformed JSON is only logged through DebugForm.WriteLineTime and never reaches the
        /// caller. JsonReaderException covers syntax problems in the text; every other exception,
        /// such as FileNotFoundException, falls to the general handler.
        /// </summary>
        public void LoadJson(string filePath)
        {
            try
            {
                // Info is assigned only after DeserializeObject returns. A parse that throws part
                // way through therefore leaves the previously loaded module in place instead of a
                // half-filled one.
                Info = JsonConvert.DeserializeObject<ModuleClass>(File.ReadAllText(filePath));
            }
            catch (JsonReaderException ex)
            {
                DebugForm.WriteLineTime($"JSON 格式錯誤: {ex.Message}");
                // 處理 JSON 格式錯誤
            }
            catch (Exception ex)
            {
                DebugForm.WriteLineTime($"其他錯誤: {ex.Message}");
                // 處理其他錯誤
            }
        }

        /// <summary>
        /// Root object of the JSON file. Newtonsoft.Json calls this constructor first and then sets
        /// only the properties present in the text. Because BasicInfo, Command and UI are
        /// pre-created, their lists can be walked even when the JSON omits those sections.
        /// </summary>
        public class ModuleClass
        {
            public string Name { get; set; } // Module name
            public string Series { get; set; } // Module series
            public string Description { get; set; } // Module description

            public int SendRecvDelay { get; set; } // Send/Receive delay in milliseconds

            public int Version { get; set; } // Version number
            public int DocumentVersion { get; set; } // Document version number
            public BasicInfo BasicInfo { get; set; } // Basic information about the module
            public Command Command { get; set; } // Commands section
            public UI UI { get; set; } // User interface section

            /// <summary>
            /// Not created by the constructor, so it stays null unless the JSON contains an
            /// Initialize section.
            /// </summary>
            public Initialize Initialize { get; set; }
            public ModuleClass()
            {
                Name = "";
                Series = "";
                Description = "";
                Version = 0;
                DocumentVersion = 0;
                BasicInfo = new BasicInfo();
                Command = new Command();
                UI = new UI();
            }

            /// <summary>
            /// Collects one Check_String per string that may need translation, in a fixed order.
            /// DCON, ModbusRTU and ModbusTCP command descriptions come first; UDPSearch
            /// descriptions are not included. UI control texts, tooltips, checked and unchecked
            /// texts and event messages follow, in control order. Translated entries carry five
            /// translations plus five match values, one per LocaleCode slot. Entries added without
            /// translation set only key and val. Identical keys are not merged, so the same key can
            /// appear more than once in the returned list.
            /// </summary>
            public List<Check_String> SaveString()
            {
                int i = 0;
                // localeMatch and translation are indexed by LocaleCode slot and reused for every
                // entry. Each Check_String copies the string and int elements when it is built, so
                // reusing the arrays for later entries does not change earlier ones.
                int[] localeMatch = new int[5];
                string[] translation = new string[5];
                // Each entry is a display name, a colon and a culture code. Slot 0 is always
                // passed as the source language, so the slot-0 call asks for English to English.
                // Slot order here fixes which of en, ja, zhTW, ko and zhCN receives each result
                // below.
                string[] LocaleCode = new string[] { "English:en", "日本語:ja", "繁體中文:zh-TW", "한국어:ko", "简体中文:zh-CN" };

                List<Check_String> check = new List<Check_String>();

                // Example key: module Name "M1" and a DCON command named "ReadAI" give
                // "M1.Command.DCON.ReadAI". The whole Description is translated at String level,
                // unlike UI texts, which use Word or Message level.
                foreach (DCON dcon in Command.DCON)
                {
                    i = 0;
                    for (; i < 5; i++)
                    {
                        // Reset before every call because the slot is passed by ref. Without the
                        // reset, Translate would start from the value left over from the previous
                        // entry.
                        localeMatch[i] = 0;
                        translation[i] = LanguageManager.Translate(dcon.Description, LocaleCode[0], LocaleCode[i], Check_String_Level.String, ref localeMatch[i]);
                    }
                    check.Add(new Check_String { key = Name + ".Command.DCON." + dcon.Name, val = dcon.Description, en = translation[0], ja = translation[1], zhTW = translation[2], ko = translation[3], zhCN = translation[4], enl = localeMatch[0], jal = localeMatch[1], zhTWl = localeMatch[2], kol = localeMatch[3], zhCNl = localeMatch[4] });
                }
                // ModbusRTU and ModbusTCP commands are keyed under different path segments. A
                // command defined in both lists yields two entries with distinct keys.
                foreach (Modbus mbrtu in Command.ModbusRTU)
                {
                    i = 0;
                    for (; i < 5; i++)
                    {
                        localeMatch[i] = 0;
                        translation[i] = LanguageManager.Translate(mbrtu.Description, LocaleCode[0], LocaleCode[i], Check_String_Level.String, ref localeMatch[i]);
                    }
                    check.Add(new Check_String { key = Name + ".Command.ModbusRTU." + mbrtu.Name, val = mbrtu.Description, en = translation[0], ja = translation[1], zhTW = translation[2], ko = translation[3], zhCN = translation[4], enl = localeMatch[0], jal = localeMatch[1], zhTWl = localeMatch[2], kol = localeMatch[3], zhCNl = localeMatch[4] });
                }
                foreach (Modbus mbtcp in Command.ModbusTCP)
                {
                    i = 0;
                    for (; i < 5; i++)
                    {
                        localeMatch[i] = 0;
                        translation[i] = LanguageManager.Translate(mbtcp.Description, LocaleCode[0], LocaleCode[i], Check_String_Level.String, ref localeMatch[i]);
                    }
                    check.Add(new Check_String { key = Name + ".Command.ModbusTCP." + mbtcp.Name, val = mbtcp.Description, en = translation[0], ja = translation[1], zhTW = translation[2], ko = translation[3], zhCN = translation[4], enl = localeMatch[0], jal = localeMatch[1], zhTWl = localeMatch[2], kol = localeMatch[3], zhCNl = localeMatch[4] });
                }


                // The nested loops below rely on the constructor-created Events, APIs, CMDs and
                // Messages lists. A control whose JSON leaves those out therefore contributes
                // nothing from them instead of failing.
                foreach (ControlInfo cu in UI.Controls)
                {
                    // Controls named exactly "Desc_content_lab", or whose name contains "empty",
                    // are skipped entirely, including their properties and event messages. A
                    // control without a name is kept.
                    if (cu.Name != "Desc_content_lab")
                    {
                        if (!(cu.Name ?? "").Contains("empty"))
                        {
                            // Text is handled in one of two ways. With a "::" marker, only the
                            // part after the marker is translated. Without one, the text is stored
                            // untranslated unless it matches the skip list below.
                            if (!string.IsNullOrEmpty(cu.Text))
                            {
                                if (cu.Text.Contains("::"))
                                {
                                    // Split keeps every piece and index 1 is taken. "lbl::Start"
                                    // yields "Start", "a::b::c" yields only "b", and "::Start"
                                    // yields "Start" because index 0 is then empty.
                                    string s = cu.Text.Split(new[] { "::" }, StringSplitOptions.None)[1];
                                    i = 0;

                                    for (; i < 5; i++)
                                    {
                                        localeMatch[i] = 0;
                                        translation[i] = LanguageManager.Translate(s, LocaleCode[0], LocaleCode[i], Check_String_Level.Word, ref localeMatch[i]);
                                    }



                                    // Key is module Name, control Name and ".Text", for example
                                    // "M1.btnRun.Text". val holds the stripped text after the
                                    // marker, not the full Text.
                                    check.Add(new Check_String { key = Name + "." + cu.Name + ".Text", val = s, en = translation[0], ja = translation[1], zhTW = translation[2], ko = translation[3], zhCN = translation[4], enl = localeMatch[0], jal = localeMatch[1], zhTWl = localeMatch[2], kol = localeMatch[3], zhCNl = localeMatch[4] });

                                }
                                else
                                {
                                    // Fixed labels that are never stored. The Contains entries
                                    // drop a text holding the substring anywhere, so "CH" also
                                    // drops "CHANNEL" and "ECHO". The Equals entries drop only
                                    // exact, case-sensitive matches. The same list is repeated for
                                    // CheckedText and UncheckedText, so a change here has to be
                                    // copied there to keep the three in step.
                                    if (!cu.Text.Contains("Fast") &&
                                        !cu.Text.Contains("Normal") &&
                                        !cu.Text.Equals("OFF") &&
                                        !cu.Text.Equals("ON") &&
                                        !cu.Text.Contains("CH") &&
                                        !cu.Text.Equals("Engineering") &&
                                        !cu.Text.Equals("Hexadecimal") &&
                                        !cu.Text.Equals("50Hz") &&
                                        !cu.Text.Equals("60Hz") &&
                                        !cu.Text.Equals("Alias:") &&
                                        !cu.Text.Equals("Mask:") &&
                                        !cu.Text.Equals("Gateway:") &&
                                        !cu.Text.Equals("MAC:") &&
                                        !cu.Text.Equals("DHCP:") &&
                                        !cu.Text.Equals("Modbus ID:") &&
                                        !cu.Text.Equals("Modbus TCP") &&
                                        !cu.Text.Equals("COM Port") &&
                                        !cu.Text.Equals("DI") &&
                                        !cu.Text.Equals("DO") &&
                                        !cu.Text.Equals("AI") &&
                                        !cu.Text.Equals("AO") &&
                                        !cu.Text.Equals("--") &&
                                        !cu.Text.Equals("0") &&
                                        !cu.Text.Equals("0000") &&
                                        !cu.Text.Equals("Ethernet"))
                                    {
                                        // Stored with key and val only: no translation call is
                                        // made and no match values are filled.
                                        check.Add(new Check_String { key = Name + "." + cu.Name + ".Text", val = cu.Text });
                                    }
                                }
                            }
                            // Only three property keys are read, compared case-sensitively.
                            // ToolTipText is translated at Message level; CheckedText and
                            // UncheckedText at Word level. Each value is read through ToString, so
                            // a non-string JSON value is used in its string form.
                            foreach (KeyValuePair<string, object> kvp in cu.Properties)
                            {
                                if (kvp.Key == "ToolTipText")
                                {
                                    // An empty string after ToString skips the property entirely.
                                    if (!string.IsNullOrEmpty(kvp.Value.ToString()))
                                    {
                                        if (kvp.Value.ToString().Contains("::"))
                                        {
                                            // Same "::" rule as control Text: the piece after the
                                            // first marker is the text to translate.
                                            string specificValue = kvp.Value.ToString().Split(new[] { "::" }, StringSplitOptions.None)[1];
                                            i = 0;
                                            for (; i < 5; i++)
                                            {
                                                localeMatch[i] = 0;
                                                translation[i] = LanguageManager.Translate(specificValue, LocaleCode[0], LocaleCode[i], Check_String_Level.Message, ref localeMatch[i]);
                                            }


                                            check.Add(new Check_String { key = Name + "." + cu.Name + "." + kvp.Key, val = specificValue, en = translation[0], ja = translation[1], zhTW = translation[2], ko = translation[3], zhCN = translation[4], enl = localeMatch[0], jal = localeMatch[1], zhTWl = localeMatch[2], kol = localeMatch[3], zhCNl = localeMatch[4] });

                                        }
                                        else
                                        {
                                            // A tooltip without "::" is added untranslated. Unlike
                                            // Text, CheckedText and UncheckedText, it is not
                                            // filtered by the skip list.
                                            check.Add(new Check_String { key = Name + "." + cu.Name + "." + kvp.Key, val = kvp.Value.ToString() });
                                        }
                                    }
                                }
                                // Example key for this branch: "M1.chkMode.CheckedText". The
                                // property name becomes the final key segment.
                                if (kvp.Key == "CheckedText")
                                {
                                    if (!string.IsNullOrEmpty(kvp.Value.ToString()))
                                    {
                                        if (kvp.Value.ToString().Contains("::"))
                                        {
                                            string specificValue = kvp.Value.ToString().Split(new[] { "::" }, StringSplitOptions.None)[1];
                                            i = 0;
                                            for (; i < 5; i++)
                                            {
                                                localeMatch[i] = 0;
                                                translation[i] = LanguageManager.Translate(specificValue, LocaleCode[0], LocaleCode[i], Check_String_Level.Word, ref localeMatch[i]);
                                            }


                                            check.Add(new Check_String { key = Name + "." + cu.Name + "." + kvp.Key, val = specificValue, en = translation[0], ja = translation[1], zhTW = translation[2], ko = translation[3], zhCN = translation[4], enl = localeMatch[0], jal = localeMatch[1], zhTWl = localeMatch[2], kol = localeMatch[3], zhCNl = localeMatch[4] });

                                        }
                                        else
                                        {
                                            // Same skip list and matching rules as for control
                                            // Text.
                                            if (!kvp.Value.ToString().Contains("Fast") &&
                                                    !kvp.Value.ToString().Contains("Normal") &&
                                                    !kvp.Value.ToString().Equals("OFF") &&
                                                    !kvp.Value.ToString().Equals("ON") &&
                                                    !kvp.Value.ToString().Contains("CH") &&
                                                    !kvp.Value.ToString().Equals("Engineering") &&
                                                    !kvp.Value.ToString().Equals("Hexadecimal") &&
                                                    !kvp.Value.ToString().Equals("50Hz") &&
                                                    !kvp.Value.ToString().Equals("60Hz") &&
                                                    !kvp.Value.ToString().Equals("Alias:") &&
                                                    !kvp.Value.ToString().Equals("Mask:") &&
                                                    !kvp.Value.ToString().Equals("Gateway:") &&
                                                    !kvp.Value.ToString().Equals("MAC:") &&
                                                    !kvp.Value.ToString().Equals("DHCP:") &&
                                                    !kvp.Value.ToString().Equals("Modbus ID:") &&
                                                    !kvp.Value.ToString().Equals("Modbus TCP") &&
                                                    !kvp.Value.ToString().Equals("COM Port") &&
                                                    !kvp.Value.ToString().Equals("DI") &&
                                                    !kvp.Value.ToString().Equals("DO") &&
                                                    !kvp.Value.ToString().Equals("AI") &&
                                                    !kvp.Value.ToString().Equals("AO") &&
                                                    !kvp.Value.ToString().Equals("--") &&
                                                    !kvp.Value.ToString().Equals("0") &&
                                                    !kvp.Value.ToString().Equals("0000") &&
                                                    !kvp.Value.ToString().Equals("Ethernet"))
                                            {
                                                check.Add(new Check_String { key = Name + "." + cu.Name + "." + kvp.Key, val = kvp.Value.ToString() });
                                            }
                                        }
                                    }
                                }
                                // Handled exactly like CheckedText, including the skip list, with
                                // a key ending in ".UncheckedText".
                                if (kvp.Key == "UncheckedText")
                                {
                                    if (!string.IsNullOrEmpty(kvp.Value.ToString()))
                                    {
                                        if (kvp.Value.ToString().Contains("::"))
                                        {
                                            string specificValue = kvp.Value.ToString().Split(new[] { "::" }, StringSplitOptions.None)[1];
                                            i = 0;
                                            for (; i < 5; i++)
                                            {
                                                localeMatch[i] = 0;
                                                translation[i] = LanguageManager.Translate(specificValue, LocaleCode[0], LocaleCode[i], Check_String_Level.Word, ref localeMatch[i]);
                                            }
                                            check.Add(new Check_String { key = Name + "." + cu.Name + "." + kvp.Key, val = specificValue, en = translation[0], ja = translation[1], zhTW = translation[2], ko = translation[3], zhCN = translation[4], enl = localeMatch[0], jal = localeMatch[1], zhTWl = localeMatch[2], kol = localeMatch[3], zhCNl = localeMatch[4] });

                                        }
                                        else
                                        {
                                            if (!kvp.Value.ToString().Contains("Fast") &&
                                                    !kvp.Value.ToString().Contains("Normal") &&
                                                    !kvp.Value.ToString().Equals("OFF") &&
                                                    !kvp.Value.ToString().Equals("ON") &&
                                                    !kvp.Value.ToString().Contains("CH") &&
                                                    !kvp.Value.ToString().Equals("Engineering") &&
                                                    !kvp.Value.ToString().Equals("Hexadecimal") &&
                                                    !kvp.Value.ToString().Equals("50Hz") &&
                                                    !kvp.Value.ToString().Equals("60Hz") &&
                                                    !kvp.Value.ToString().Equals("Alias:") &&
                                                    !kvp.Value.ToString().Equals("Mask:") &&
                                                    !kvp.Value.ToString().Equals("Gateway:") &&
                                                    !kvp.Value.ToString().Equals("MAC:") &&
                                                    !kvp.Value.ToString().Equals("DHCP:") &&
                                                    !kvp.Value.ToString().Equals("Modbus ID:") &&
                                                    !kvp.Value.ToString().Equals("Modbus TCP") &&
                                                    !kvp.Value.ToString().Equals("COM Port") &&
                                                    !kvp.Value.ToString().Equals("DI") &&
                                                    !kvp.Value.ToString().Equals("DO") &&
                                                    !kvp.Value.ToString().Equals("AI") &&
                                                    !kvp.Value.ToString().Equals("AO") &&
                                                    !kvp.Value.ToString().Equals("--") &&
                                                    !kvp.Value.ToString().Equals("0") &&
                                                    !kvp.Value.ToString().Equals("0000") &&
                                                    !kvp.Value.ToString().Equals("Ethernet"))
                                            {
                                                check.Add(new Check_String { key = Name + "." + cu.Name + "." + kvp.Key, val = kvp.Value.ToString() });
                                            }
                                        }
                                    }
                                }
                            }
                            // Walks control, event, API and command levels down to each message.
                            // The key joins all of these names, for example
                            // "M1.btnRun.Click.Api1.SetMode.Messages". Every message of one
                            // command therefore shares the same key.
                            foreach (EventInfo ei in cu.Events)
                            {
                                foreach (APIs ap in ei.APIs)
                                {
                                    foreach (CMDs cmd in ap.CMDs)
                                    {
                                        foreach (Dictionary<string, object> parm in cmd.Messages)
                                        {
                                            i = 0;
                                            for (; i < 5; i++)
                                            {
                                                localeMatch[i] = 0;
                                                // ElementAt(1) takes the second value in the
                                                // dictionary's enumeration order, and that value is
                                                // the text translated. A message dictionary with
                                                // fewer than two entries throws
                                                // ArgumentOutOfRangeException, which SaveString does
                                                // not catch.
                                                translation[i] = LanguageManager.Translate(parm.Values.ElementAt(1).ToString(), LocaleCode[0], LocaleCode[i], Check_String_Level.Message, ref localeMatch[i]);
                                            }



                                            check.Add(new Check_String { key = Name + "." + cu.Name + "." + ei.Event + "." + ap.Name + "." + cmd.Name + ".Messages", val = parm.Values.ElementAt(1).ToString(), en = translation[0], ja = translation[1], zhTW = translation[2], ko = translation[3], zhCN = translation[4], enl = localeMatch[0], jal = localeMatch[1], zhTWl = localeMatch[2], kol = localeMatch[3], zhCNl = localeMatch[4] });

                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                return check;
            }
        }

        /// <summary>
        /// Interface is a two-level map ending in Interface entries. The constructor assigns a new
        /// empty map after the property initializer has already created one, so the result is an
        /// empty map either way.
        /// </summary>
        public class BasicInfo
        {
            public Channel Channels { get; set; } // Channel information for DO, DI, AO, and AI
            public Dictionary<string, Dictionary<string, Interface>> Interface { get; set; } = new Dictionary<string, Dictionary<string, Interface>>(); // Interface information

            public BasicInfo()
            {
                Interface = new Dictionary<string, Dictionary<string, Interface>>();
                Channels = new Channel();
            }
        }
        /// <summary>
        /// Creates all four channel groups, so a JSON that omits one reads as that group having
        /// zero channels.
        /// </summary>
        public class Channel
        {
            public DO DO { get; set; } // Digital output channel information
            public DI DI { get; set; } // Digital input channel information
            public AO AO { get; set; } // Analog output channel information
            public AI AI { get; set; } // Analog input channel information
            public Channel()
            {
                DO = new DO();
                DI = new DI();
                AO = new AO();
                AI = new AI();
            }
        }

        public class DO
        {
            public int CHs { get; set; } // Number of the digital output channels
            public DO()
            {
                CHs = 0;
            }
        }

        public class DI
        {
            public int CHs { get; set; } // Number of the digital input channels
            public DI()
            {
                CHs = 0;
            }
        }

        /// <summary>
        /// SlewRate is not created and stays null unless the JSON supplies it. TypeCode is created,
        /// but TypeCodeInfo has no constructor, so its lists stay null until they are filled from
        /// JSON.
        /// </summary>
        public class AO
        {
            public int CHs { get; set; } // Number of the analog output channels
            public List<string> Format { get; set; } // Format description for analog output

            public TypeCodeInfo TypeCode { get; set; } // Type code information for analog output

            public SlewRateInfo SlewRate { get; set; } // Slew rate information for analog output

            public AO()
            {
                CHs = 0;
                Format = new List<string>();
                TypeCode = new TypeCodeInfo();
            }
        }

        /// <summary>
        /// Same layout and defaults as AO, without a SlewRate member.
        /// </summary>
        public class AI
        {
            public int CHs { get; set; } // Number of the analog input channels
            public List<string> Format { get; set; } // Format description for analog input
            public TypeCodeInfo TypeCode { get; set; } // Type code information for analog input
            public AI()
            {
                CHs = 0;
                Format = new List<string>();
                TypeCode = new TypeCodeInfo();
            }
        }

        /// <summary>
        /// Has no constructor, so every list is null unless the JSON provides it. Readers need to
        /// check each list before indexing or looping over it.
        /// </summary>
        public class TypeCodeInfo
        {
            public List<int> Code { get; set; } // List of type codes
            public List<string> Description { get; set; } // Descriptions of type codes
            public List<Physical> Physical { get; set; } // Physical values of type codes

            public List<Range> Engineering { get; set; } // Engineering values of type codes
            public List<Range> Percent { get; set; } // Percentage values of type codes
            public List<Range> Hexadecimal { get; set; } // Hexadecimal values of type codes
            public List<Range> Ohm { get; set; } // Ohm values of type codes

        }

        /// <summary>
        /// Min and Max default to 0 and Unit to null when the JSON omits them.
        /// </summary>
        public class Physical
        {
            public float Min { get; set; } // Minimum value

            public float Max { get; set; }

            public string Unit { get; set; }
        }

        /// <summary>
        /// Bare min and max pair; both read as 0 when absent.
        /// </summary>
        public class Range
        {
            public float Min { get; set; } // Minimum value

            public float Max { get; set; }
        }

        /// <summary>
        /// No constructor, so both lists are null unless the JSON supplies them.
        /// </summary>
        public class SlewRateInfo
        {
            public List<int> Code { get; set; } // List of slew rate codes
            public List<string> Description { get; set; } // Descriptions of slew rate codes
        }

        /// <summary>
        /// No constructor: Mode and Code are null and Min and Max are 0 when the JSON omits them.
        /// </summary>
        public class Interface
        {
            public List<string> Mode { get; set; } // Modes of the interface
            public List<int> Code { get; set; } // Codes of the interface
            public int Min { get; set; } // Minimum value of the interface
            public int Max { get; set; } // Maximum value of the interface
        }

        /// <summary>
        /// The lookups below select one list by protocol string and scan it in order, comparing
        /// Name case-sensitively. They return on the first matching name, so a later command with
        /// the same name is not reached; GetCommandEffect is the exception when Effect holds an
        /// unlisted value. Accepted protocol strings differ between methods: BuildCommand and
        /// CheckResponse also accept "Modbus RTU" and "Modbus TCP", while the others accept only
        /// "MBRTU" and "MBTCP".
        /// </summary>
        public class Command
        {
            public List<DCON> DCON { get; set; } // List of DCON commands
            public List<Modbus> ModbusRTU { get; set; } // List of Modbus commands
            public List<Modbus> ModbusTCP { get; set; } // List of Modbus commands
            public List<UDPSearch> UDPSearch { get; set; } // List of UDP commands
            public Command()
            {
                DCON = new List<DCON>();
                ModbusRTU = new List<Modbus>();
                ModbusTCP = new List<Modbus>();
                UDPSearch = new List<UDPSearch>();
            }

            /// <summary>
            /// Maps Effect to a number: empty or "Immediately" gives 0, "AfterReboot" gives 1 and
            /// "INIT" gives 2. Any other Effect makes the loop move on to later commands with the
            /// same name. If none of them matches, the method returns 2, as it also does for an
            /// unknown protocol or name. For example, Effect "Later" on the only matching command
            /// gives 2.
            /// </summary>
            public int GetCommandEffect(string protocol, string name)
            {
                if (protocol == "DCON")
                {
                    foreach (var cmd in DCON)
                    {
                        if (cmd.Name == name)
                        {
                            // Comparisons are exact and case-sensitive, so "immediately" matches
                            // none of the listed values.
                            if (string.IsNullOrEmpty(cmd.Effect) == true)
                                return 0;
                            else if (cmd.Effect == "Immediately")
                                return 0;
                            else if (cmd.Effect == "AfterReboot")
                                return 1;
                            else if (cmd.Effect == "INIT")
                                return 2;
                        }
                    }
                }
                else if (protocol == "MBRTU")
                {
                    foreach (var cmd in ModbusRTU)
                    {
                        if (cmd.Name == name)
                        {
                            if (string.IsNullOrEmpty(cmd.Effect) == true)
                                return 0;
                            else if (cmd.Effect == "Immediately")
                                return 0;
                            else if (cmd.Effect == "AfterReboot")
                                return 1;
                            else if (cmd.Effect == "INIT")
                                return 2;
                        }
                    }
                }
                else if (protocol == "MBTCP")
                {
                    foreach (var cmd in ModbusTCP)
                    {
                        if (cmd.Name == name)
                        {
                            if (string.IsNullOrEmpty(cmd.Effect) == true)
                                return 0;
                            else if (cmd.Effect == "Immediately")
                                return 0;
                            else if (cmd.Effect == "AfterReboot")
                                return 1;
                            else if (cmd.Effect == "INIT")
                                return 2;
                        }
                    }
                }
                else if (protocol == "UDPSearch")
                {
                    foreach (var cmd in UDPSearch)
                    {
                        if (cmd.Name == name)
                        {
                            if (string.IsNullOrEmpty(cmd.Effect) == true)
                                return 0;
                            else if (cmd.Effect == "Immediately")
                                return 0;
                            else if (cmd.Effect == "AfterReboot")
                                return 1;
                            else if (cmd.Effect == "INIT")
                                return 2;
                        }
                    }
                }
                return 2;
            }

            /// <summary>
            /// Returns CmdTemplate of the first command with the given name, with keywords and
            /// valid parameters filled in. Placeholders whose value is missing or fails validation
            /// remain in the returned text as {Name}.
            /// </summary>
            public string BuildCommand(string protocol, string name, Dictionary<string, string> parameters)
            {
                if (protocol == "DCON")
                {
                    foreach (var cmd in DCON)
                    {
                        if (cmd.Name == name)
                        {
                            // Returns at the first name match even if some placeholders could not
                            // be filled.
                            return cmd.ReplaceTemplate(parameters);
                        }
                    }
                }
                else if (protocol == "MBRTU" || protocol == "Modbus RTU")
                {
                    foreach (var cmd in ModbusRTU)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.ReplaceTemplate(parameters);
                        }
                    }
                }
                else if (protocol == "MBTCP" || protocol == "Modbus TCP")
                {
                    foreach (var cmd in ModbusTCP)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.ReplaceTemplate(parameters);
                        }
                    }
                }
                else if (protocol == "UDPSearch")
                {
                    foreach (var cmd in UDPSearch)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.ReplaceTemplate(parameters);
                        }
                    }
                }
                // An unknown protocol or command name yields null rather than an empty string, so
                // callers must test for null before using the text.
                return null;
            }

            /// <summary>
            /// Starts invalid, with an empty Result and an empty ErrorMessage. A validator sets
            /// IsValid to true only on success. Result maps parameter names to converted values,
            /// and ResponseTemplate records which response template matched, in its raw form before
            /// keyword substitution.
            /// </summary>
            public class ValidationResult
            {
                public Dictionary<string, object> Result { get; set; }
                public string ErrorMessage { get; set; }
                public string ResponseTemplate { get; set; } = ""; // Template of the response
                public bool IsValid { get; set; } = false; // Indicates if the response is valid

                public ValidationResult()
                {
                    IsValid = false;
                    Result = new Dictionary<string, object>();
                    ErrorMessage = string.Empty;
                }
            }

            /// <summary>
            /// Finds the command and delegates to its ValidateResponse. If the command is not
            /// found, or the protocol is unknown, the default invalid result is returned.
            /// </summary>
            public ValidationResult CheckResponse(string protocol, string commandName, string response)
            {
                ValidationResult result = new ValidationResult();
                // A null or empty response returns the default result: IsValid false and an empty
                // ErrorMessage.
                if (string.IsNullOrEmpty(response))
                {
                    return result;
                }
                if (protocol == "DCON")
                {
                    // FirstOrDefault keeps the same first-match rule as the other lookups. A DCON
                    // name that is not found falls through to the final return with no error text
                    // set.
                    var dconCmd = DCON.FirstOrDefault(x => x.Name == commandName);
                    if (dconCmd != null)
                    {
                        return dconCmd.ValidateResponse(response);
                    }
                }
                else if (protocol == "MBRTU" || protocol == "Modbus RTU")
                {
                    var modbusCmd = ModbusRTU.FirstOrDefault(x => x.Name == commandName);
                    if (modbusCmd != null)
                    {
                        return modbusCmd.ValidateResponse(response);
                    }
                    // Reached only when no ModbusRTU command has this name; IsValid stays false.
                    result.ErrorMessage = $"Command {commandName} not found in ModbusRTU protocol";
                }
                else if (protocol == "MBTCP" || protocol == "Modbus TCP")
                {
                    var modbusCmd = ModbusTCP.FirstOrDefault(x => x.Name == commandName);
                    if (modbusCmd != null)
                    {
                        return modbusCmd.ValidateResponse(response);
                    }
                    result.ErrorMessage = $"Command {commandName} not found in ModbusTCP protocol";
                }
                else if (protocol == "UDPSearch")
                {
                    var udpCmd = UDPSearch.FirstOrDefault(x => x.Name == commandName);
                    if (udpCmd != null)
                    {
                        return udpCmd.ValidateResponse(response);
                    }
                    result.ErrorMessage = $"Command {commandName} not found in ModbusTCP protocol";
                }
                else
                {
                    // Any protocol string other than the accepted spellings above lands here.
                    result.ErrorMessage = $"Unsupported protocol: {protocol}";
                }
                return result;
            }

            /// <summary>
            /// Returns the first matching command's Description, or "" for an unknown protocol or
            /// name. Modbus and UDPSearch have no constructor, so a matching entry whose JSON omits
            /// Description returns null instead.
            /// </summary>
            public string GetDescription(string protocol, string name)
            {
                if (protocol == "DCON")
                {
                    foreach (var cmd in DCON)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.Description;
                        }
                    }
                }
                else if (protocol == "MBRTU")
                {
                    foreach (var cmd in ModbusRTU)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.Description;
                        }
                    }
                }
                else if (protocol == "MBTCP")
                {
                    foreach (var cmd in ModbusTCP)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.Description;
                        }
                    }
                }
                else if (protocol == "UDPSearch")
                {
                    foreach (var cmd in UDPSearch)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.Description;
                        }
                    }
                }
                return "";
            }
            /// <summary>
            /// Returns 0 both for a command whose Priority is 0 and for a command that is not
            /// found, so the two cases look the same to callers.
            /// </summary>
            public int GetPriority(string protocol, string name)
            {
                if (protocol == "DCON")
                {
                    foreach (var cmd in DCON)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.Priority;
                        }
                    }
                }
                else if (protocol == "MBRTU")
                {
                    foreach (var cmd in ModbusRTU)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.Priority;
                        }
                    }
                }
                else if (protocol == "MBTCP")
                {
                    foreach (var cmd in ModbusTCP)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.Priority;
                        }
                    }
                }
                else if (protocol == "UDPSearch")
                {
                    foreach (var cmd in UDPSearch)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.Priority;
                        }
                    }
                }
                return 0;
            }

            /// <summary>
            /// Returns 0 when the command is not found. SupportVer also defaults to 0 through its
            /// initializer, so an omitted value and a missing command look the same.
            /// </summary>
            public int GetSupportVersion(string protocol, string name)
            {
                if (protocol == "DCON")
                {
                    foreach (var cmd in DCON)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.SupportVer;
                        }
                    }
                }
                else if (protocol == "MBRTU")
                {
                    foreach (var cmd in ModbusRTU)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.SupportVer;
                        }
                    }
                }
                else if (protocol == "MBTCP")
                {
                    foreach (var cmd in ModbusTCP)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.SupportVer;
                        }
                    }
                }
                else if (protocol == "UDPSearch")
                {
                    foreach (var cmd in UDPSearch)
                    {
                        if (cmd.Name == name)
                        {
                            return cmd.SupportVer;
                        }
                    }
                }
                return 0;
            }
            /// <summary>
            /// Reports whether the matched command has a response template. For DCON that means a
            /// non-empty RevTemplate list; for the other protocols, a non-empty RevTemplate string.
            /// For example, a Modbus command whose JSON omits RevTemplate returns false.
            /// </summary>
            public bool IsValidResponse(string protocol, string name)
            {
                if (protocol == "DCON")
                {
                    foreach (var cmd in DCON)
                    {
                        if (cmd.Name == name)
                        {
                            // Only the number of entries counts; the entries' contents are not
                            // examined.
                            if (cmd.RevTemplate.Count > 0)
                                return true;
                            else
                                return false;
                        }
                    }
                }
                else if (protocol == "MBRTU")
                {
                    foreach (var cmd in ModbusRTU)
                    {
                        if (cmd.Name == name)
                        {
                            if (string.IsNullOrEmpty(cmd.RevTemplate) == false)
                                return true;
                            else
                                return false;
                        }
                    }
                }
                else if (protocol == "MBTCP")
                {
                    foreach (var cmd in ModbusTCP)
                    {
                        if (cmd.Name == name)
                        {
                            if (string.IsNullOrEmpty(cmd.RevTemplate) == false)
                                return true;
                            else
                                return false;
                        }
                    }
                }
                else if (protocol == "UDPSearch")
                {
                    foreach (var cmd in UDPSearch)
                    {
                        if (cmd.Name == name)
                        {
                            if (string.IsNullOrEmpty(cmd.RevTemplate) == false)
                                return true;
                            else
                                return false;
                        }
                    }
                }
                // An unknown protocol or command name returns true.
                return true;
            }
        }

        /// <summary>
        /// One DCON command. CmdTemplate and each RevTemplate entry are text with {Key}
        /// placeholders. Keywords supplies fixed replacements, and Parameters declares typed values
        /// that are range-checked when sending and when reading replies. RevTemplate holds
        /// alternative replies tried in order, and an empty list accepts any reply. Range puts '_'
        /// between its two bounds, unlike Modbus and UDPSearch, which use '-'.
        /// </summary>
        public class DCON
        {
            public string Name { get; set; }
            public string CmdTemplate { get; set; }
            public List<string> RevTemplate { get; set; }
            public string Effect { get; set; }
            public List<CmdPara> Parameters { get; set; }
            public int SupportVer { get; set; } = 0; // Support version of the command
            public Dictionary<string, string> Keywords { get; set; }
            public string Description { get; set; }
            public int Priority { get; set; } = 0;

            public DCON()
            {
                Name = "";
                CmdTemplate = "";
                RevTemplate = new List<string>();
                SupportVer = 0;
                Effect = "";
                Priority = 0;
                Parameters = new List<CmdPara>();
                Keywords = new Dictionary<string, string>();
                Description = "";
            }
            /// <summary>
            /// Fills keyword placeholders only. Parameter placeholders in the given template are
            /// left as they are.
            /// </summary>
            public string ReplaceTemplate(string template)
            {
                string result = template;
                foreach (var kvp in Keywords)
                {
                    result = result.Replace($"{{{kvp.Key}}}", kvp.Value);
                }
                return result;
            }

            /// <summary>
            /// Example: CmdTemplate "#{AA}{V}" with no Keywords, AA declared as hex with Len 2, V
            /// declared, and parameters {AA: "1"}. AA is validated, FormatParameter turns "1" into
            /// "01", and {V} stays because no value was passed for it, giving "#01{V}".
            /// </summary>
            public string ReplaceTemplate(Dictionary<string, string> parameters)
            {
                string result = CmdTemplate;

                // First replace keywords
                foreach (var kvp in Keywords)
                {
                    // Keywords are replaced before parameters. A keyword value that itself
                    // contains a {Param} placeholder is therefore filled by the parameter pass
                    // that follows, and a keyword sharing a parameter's name takes precedence.
                    result = result.Replace($"{{{kvp.Key}}}", kvp.Value);
                }

                // Then replace parameters with validation
                if (parameters != null)
                {
                    // Only declared Parameters are used, so extra keys in parameters are ignored.
                    // A null dictionary leaves every parameter placeholder unfilled.
                    foreach (var param in Parameters)
                    {
                        if (parameters.TryGetValue(param.Name, out string value))
                        {
                            if (ValidateParameter(param, value))
                            {
                                string formattedValue = FormatParameter(param, value);
                                result = result.Replace($"{{{param.Name}}}", formattedValue);
                            }
                            else
                            {
                                // A rejected value is only logged. Its placeholder stays in the
                                // command text and the caller receives no signal.
                                DebugForm.WriteLine(Name + ":" + param.Name + "[" + param.Range + "] out of range," + value + ".");
                            }
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Checks a value against Range "min_max", parsing both bounds and the value in the
            /// value's own base. Any other type, or an empty Range, passes. Text that does not
            /// parse, or a Range without '_', throws, and ReplaceTemplate does not catch it.
            /// </summary>
            public bool ValidateParameter(CmdPara param, string value)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        // A null or empty Range skips the check. The CmdPara constructor sets
                        // Range to "" for a parameter whose JSON omits it.
                        if (!string.IsNullOrEmpty(param.Range))
                        {
                            // Example for hex: Range "00_FF" gives bounds 0 and 255, so "1A" (26)
                            // passes.
                            var range = param.Range.Split('_');
                            int min = Convert.ToInt32(range[0], 16);
                            int max = Convert.ToInt32(range[1], 16);
                            int num = Convert.ToInt32(value, 16);
                            return num >= min && num <= max;
                        }
                        break;
                    case "+/-byte":
                        // Convert.ToSByte with base 16 reads 80 to FF as negative. Range "F6_0A"
                        // therefore means -10 to 10: "FB" (-5) passes and "0B" (11) fails.
                        if (!string.IsNullOrEmpty(param.Range))
                        {
                            var range = param.Range.Split('_');
                            int min = Convert.ToSByte(range[0], 16);
                            int max = Convert.ToSByte(range[1], 16);
                            int num = Convert.ToSByte(value, 16);
                            return num >= min && num <= max;
                        }
                        break;
                    case "+/-hex":
                        if (!string.IsNullOrEmpty(param.Range))
                        {
                            var range = param.Range.Split('_');
                            // The same idea on 16 bits: "FFF6" reads as -10.
                            int min = Convert.ToInt16(range[0], 16);
                            int max = Convert.ToInt16(range[1], 16);
                            int num = Convert.ToInt16(value, 16);
                            return num >= min && num <= max;
                        }
                        break;
                    // Bounds and value are plain decimal. Because the separator is '_', a negative
                    // bound still splits cleanly: "-5_5" gives -5 and 5.
                    case "dec":
                        if (!string.IsNullOrEmpty(param.Range))
                        {
                            var range = param.Range.Split('_');
                            int min = int.Parse(range[0]);
                            int max = int.Parse(range[1]);
                            int num = int.Parse(value);
                            return num >= min && num <= max;
                        }
                        break;
                }
                return true;
            }

            /// <summary>
            /// Turns a validated value into the text placed in the command, using Len as the field
            /// width.
            /// </summary>
            public string FormatParameter(CmdPara param, string value)
            {
                string result = "";
                switch (param.Type.ToLower())
                {
                    case "hex":
                        // Worked cases with Len 2: "0005" trims to "5" and pads to "05". "1234"
                        // keeps its last two digits, giving "34". "0000" trims to empty and
                        // becomes "00".
                        string tempString = value.TrimStart('0');
                        if (tempString.Length > param.Len)
                        {
                            return tempString.Substring(tempString.Length - param.Len);
                        }
                        else
                        {
                            /* 
                             * Sometimes we need to convert 0 to 0, 1 to 01
                             * But the special case I receive 0000, need to convert to 0
                             */
                            if (tempString.Length == 0)
                            {
                                return new string('0', param.Len);
                            }
                            return tempString.PadLeft(param.Len, '0');
                        }
                    case "+/-byte":
                        // The sign is written apart from the magnitude, not as two's complement.
                        // "FB" parses as -5 and, with Len 2, yields "-05"; "0A" yields "+0A".
                        // Digits are uppercase. Input "80" parses as -128, and Math.Abs of -128
                        // throws OverflowException.
                        sbyte byteValue = Convert.ToSByte(value, 16);
                        if (byteValue < 0)
                        {
                            result = "-" + Math.Abs(byteValue).ToString("X").PadLeft(param.Len, '0');
                        }
                        else
                        {
                            result = "+" + Math.Abs(byteValue).ToString("X").PadLeft(param.Len, '0');
                        }
                        return result;
                    case "+/-hex":
                        // The same on 16 bits: "FFF6" with Len 4 yields "-000A".
                        short hexValue = Convert.ToInt16(value, 16);
                        if (hexValue < 0)
                        {
                            result = "-" + Math.Abs(hexValue).ToString("X").PadLeft(param.Len, '0');
                        }
                        else
                        {
                            result = "+" + Math.Abs(hexValue).ToString("X").PadLeft(param.Len, '0');
                        }
                        return result;
                    // Any other type, dec included, is inserted exactly as given.
                    default:
                        return value;
                }
            }

            /// <summary>
            /// Tries each RevTemplate in list order against the whole response. A template wins
            /// when it matches and every captured value passes ValidateParameterValue; IsValid then
            /// becomes true and ResponseTemplate holds that template's raw text. A mismatch or an
            /// out-of-range value moves on to the next template, so the final ErrorMessage
            /// describes the last template tried. Result is not cleared between templates, so
            /// values captured by an earlier template remain in it. Any exception from building a
            /// pattern or converting a value ends the search with IsValid false.
            /// </summary>
            public Command.ValidationResult ValidateResponse(string response)
            {
                Command.ValidationResult result = new Command.ValidationResult();
                try
                {
                    // With no templates there is nothing to compare, so the reply is accepted with
                    // an empty Result and no ResponseTemplate.
                    if (RevTemplate.Count == 0)
                    {
                        result.IsValid = true;
                        result.ErrorMessage = "";
                        return result;
                    }
                    string resolvedString = "";
                    foreach (string template in RevTemplate)
                    {
                        resolvedString = BuildTemplatePattern(template);
                        // A new Regex is built for every template on every call; patterns are not
                        // cached. Default options make literal template text match
                        // case-sensitively.
                        Regex regex = new Regex(resolvedString);
                        Match match = regex.Match(response);
                        if (match.Success)
                        {
                            foreach (CmdPara param in Parameters)
                            {
                                string paramName = param.Name;
                                // A group exists only for parameters whose placeholder appears in
                                // this template; other declared parameters are skipped.
                                if (match.Groups[paramName].Success)
                                {
                                    string value = match.Groups[paramName].Value;
                                    result.Result[param.Name] = ConvertParameterValue(param, value);
                                }
                            }
                            // A template without parameter placeholders is valid as soon as it
                            // matches.
                            if (result.Result.Count > 0)
                            {
                                foreach (var kvp in result.Result)
                                {
                                    if (!ValidateParameterValue(kvp.Key, kvp.Value))
                                    {
                                        DebugForm.WriteLine($"Parameter {kvp.Key} value {kvp.Value} is out of range");
                                        result.ErrorMessage = $"Parameter {kvp.Key} value {kvp.Value} is out of range";
                                        // The break leaves this template only. The outer loop goes
                                        // on to the next template with the range message still
                                        // set.
                                        break;
                                    }
                                    else
                                    {
                                        // Success is declared on reaching the dictionary's last
                                        // entry, which means every earlier value has passed. Value
                                        // is the same boxed object in both places, so the
                                        // reference comparison holds for that final entry.
                                        if (kvp.Key == result.Result.Last().Key && kvp.Value == result.Result.Last().Value)
                                        {
                                            result.ResponseTemplate = template;
                                            result.IsValid = true;
                                            result.ErrorMessage = "";
                                            return result;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                result.ResponseTemplate = template;
                                result.IsValid = true;
                                result.ErrorMessage = "";
                                return result;
                            }
                        }
                        else
                        {
                            // Set before moving to the next template. The message is cleared only
                            // when a later template succeeds.
                            result.ErrorMessage = "Response format does not match template";
                        }
                    }
                    return result;
                }

                catch (Exception ex)
                {
                    DebugForm.WriteLine($"Error validating response: {ex.Message}");
                    result.ErrorMessage = $"Error parsing response: {ex.Message}";
                    return result;
                }
            }

            /// <summary>
            /// Turns captured text into a typed value for Result. The boxed type depends on the
            /// branch: int, sbyte, short, float or string. ValidateParameterValue and any caller
            /// reading Result must accept these differing types.
            /// </summary>
            private object ConvertParameterValue(CmdPara param, string value)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        return Convert.ToInt32(value, 16);
                    case "hex|blank":
                        // hex|blank: a field of spaces, which its pattern allows, reads as 0.
                        if (string.IsNullOrEmpty(value.Replace(" ", "")))
                            return 0;
                        else
                            return Convert.ToInt32(value, 16);
                    case "+/-byte":
                        // With a '+', the rest is parsed as 8-bit hex, so "+0A" gives 10 as an
                        // sbyte. Anything else has '-' removed and is negated as an int: "-0A"
                        // gives -10, and an unsigned "0A" also gives -10.
                        if (value.Contains('+'))
                        {
                            value = value.Replace("+", "");
                            return Convert.ToSByte(value, 16);
                        }
                        else
                        {
                            value = value.Replace("-", "");
                            return 0 - Convert.ToSByte(value, 16);
                        }
                    case "+/-hex":
                        // The same sign handling on 16 bits, returning a short for '+' and an int
                        // otherwise.
                        if (value.Contains('+'))
                        {
                            value = value.Replace("+", "");
                            return Convert.ToInt16(value, 16);
                        }
                        else
                        {
                            value = value.Replace("-", "");
                            return 0 - Convert.ToInt16(value, 16);
                        }
                    case "dec":
                        return int.Parse(value);
                    // A blank float reads as 0. float.Parse uses the current culture's number
                    // format, while the float pattern always captures '.' as the separator.
                    case "float":
                        if (string.IsNullOrEmpty(value.Replace(" ", "")))
                            return 0f;
                        else
                            return float.Parse(value);
                    case "float|blank":
                        if (string.IsNullOrEmpty(value.Replace(" ", "")))
                            return 0f;
                        else
                            return float.Parse(value);
                    default:
                        return value;
                }
            }

            /// <summary>
            /// Range-checks one converted value by looking up its parameter by name. An unknown
            /// parameter, or one without a Range, passes, as does any type not listed below.
            /// Example: hex with Range "10_1F" accepts 16 through 31.
            /// </summary>
            private bool ValidateParameterValue(string paramName, object value)
            {
                CmdPara param = Parameters.FirstOrDefault(p => p.Name == paramName);
                if (string.IsNullOrEmpty(param?.Range))
                    return true; // No validation needed if no range specified

                string[] rangeParts = param.Range.Split('_');
                switch (param.Type.ToLower())
                {
                    case "hex":
                    case "hex|blank":
                    case "dec":
                        int intValue = Convert.ToInt32(value);
                        // Contains("hex") covers both hex and hex|blank, so their bounds are read
                        // as hex; dec bounds are read as decimal.
                        int intMin = param.Type.ToLower().Contains("hex") ? Convert.ToInt32(rangeParts[0], 16) : int.Parse(rangeParts[0]);
                        int intMax = param.Type.ToLower().Contains("hex") ? Convert.ToInt32(rangeParts[1], 16) : int.Parse(rangeParts[1]);
                        return intValue >= intMin && intValue <= intMax;

                    case "+/-byte":
                        // Convert.ToSByte accepts both the sbyte and the int that
                        // ConvertParameterValue may box, as long as the value lies in -128 to 127.
                        intValue = Convert.ToSByte(value);
                        intMin = Convert.ToSByte(rangeParts[0], 16);
                        intMax = Convert.ToSByte(rangeParts[1], 16);
                        return intValue >= intMin && intValue <= intMax;

                    case "+/-hex":
                        intValue = Convert.ToInt16(value);
                        intMin = Convert.ToInt16(rangeParts[0], 16);
                        intMax = Convert.ToInt16(rangeParts[1], 16);
                        return intValue >= intMin && intValue <= intMax;

                    case "float":
                    case "float|blank":
                        // Float bounds are decimal text with '_' between them, for example
                        // "0.5_10.0", and are parsed with the current culture.
                        float floatValue = Convert.ToSingle(value);
                        float floatMin = float.Parse(rangeParts[0]);
                        float floatMax = float.Parse(rangeParts[1]);
                        return floatValue >= floatMin && floatValue <= floatMax;
                }
                return true;
            }
            /// <summary>
            /// Builds the regex used by ValidateResponse. Template text and keyword values are
            /// inserted without escaping, so any regex metacharacters in them keep their regex
            /// meaning. Example: template "!{AA}{V}", with AA hex Len 2 and V dec with the default
            /// Len -1, becomes ^!(?&lt;AA&gt;[0-9A-Fa-f]{2})(?&lt;V&gt;-?\d+)$.
            /// </summary>
            private string BuildTemplatePattern(string pattern)
            {
                // Replace keywords first
                foreach (var kvp in Keywords)
                {
                    pattern = pattern.Replace($"{{{kvp.Key}}}", kvp.Value);
                }

                // Replace parameters with named capture groups
                foreach (var param in Parameters)
                {
                    string paramPattern = GetParameterPattern(param);
                    string namedGroup = $"(?<{param.Name}>{paramPattern})";
                    pattern = pattern.Replace($"{{{param.Name}}}", namedGroup);
                }

                // Anchoring makes the template cover the whole response, so extra leading or
                // trailing text fails to match. .NET's $ still lets one final newline through.
                return "^" + pattern + "$";
            }
            /// <summary>
            /// A Len above 0 fixes the field width; the default -1 and 0 allow any length. float
            /// ignores Len and requires digits, a '.', and more digits. The signed types allow an
            /// optional '+' followed by an optional '-'.
            /// </summary>
            private string GetParameterPattern(CmdPara param)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        return param.Len > 0 ? $"[0-9A-Fa-f]{{{param.Len}}}" : "[0-9A-Fa-f]+";
                    case "hex|blank":
                        // Example: Len 4 gives four hex digits or exactly four whitespace
                        // characters, which ConvertParameterValue then reads as 0.
                        return param.Len > 0 ? $"([0-9A-Fa-f]{{{param.Len}}}|\\s{{{param.Len}}})" : "([0-9A-Fa-f]+|\\s+)";
                    case "+/-byte":
                    case "+/-hex":
                        return param.Len > 0 ? $"\\+?-?[0-9A-Fa-f]{{{param.Len}}}" : "\\+?-?[0-9A-Fa-f]+";
                    case "dec":
                        return param.Len > 0 ? $"-?\\d{{{param.Len}}}" : "-?\\d+";
                    case "float":
                        return "\\+?-?\\d+\\.\\d+";
                    case "float|blank":
                        return param.Len > 0 ? $"(\\+?-?\\d+\\.\\d+|\\s{{{param.Len}}})" : "(\\+?-?\\d+\\.\\d+|\\s+)";
                    default:
                        return param.Len > 0 ? $".{{{param.Len}}}" : ".+";
                }
            }
        }

        /// <summary>
        /// One Modbus command; the same type serves both the RTU and TCP lists. It has no
        /// constructor, so Keywords, Parameters and the strings are null unless the JSON supplies
        /// them, and the methods below expect both Keywords and Parameters to be present.
        /// RevTemplate is a single template string. Range puts '-' between hex or decimal bounds.
        /// </summary>
        public class Modbus
        {
            public string Name { get; set; }
            public string CmdTemplate { get; set; }
            public string RevTemplate { get; set; }
            public string Effect { get; set; }
            public List<CmdPara> Parameters { get; set; }
            public int SupportVer { get; set; } = 0; // Support version of the command
            public Dictionary<string, string> Keywords { get; set; }
            public string Description { get; set; }
            public int Priority { get; set; } = 0;

            /// <summary>
            /// Fills keyword placeholders only; parameter placeholders are left as they are.
            /// </summary>
            public string ReplaceTemplate(string template)
            {
                string result = template;
                foreach (var kvp in Keywords)
                {
                    result = result.Replace($"{{{kvp.Key}}}", kvp.Value);
                }
                return result;
            }

            /// <summary>
            /// Same flow as the DCON version: keywords first, then each declared parameter that
            /// validates. A rejected value is logged and its placeholder kept, and a null
            /// dictionary leaves parameters unfilled.
            /// </summary>
            public string ReplaceTemplate(Dictionary<string, string> parameters)
            {
                string result = CmdTemplate;

                // First replace keywords
                foreach (var kvp in Keywords)
                {
                    result = result.Replace($"{{{kvp.Key}}}", kvp.Value);
                }

                // Then replace parameters with validation
                if (parameters != null)
                {
                    foreach (var param in Parameters)
                    {
                        if (parameters.TryGetValue(param.Name, out string value))
                        {
                            if (ValidateParameter(param, value))
                            {
                                string formattedValue = FormatParameter(param, value);
                                result = result.Replace($"{{{param.Name}}}", formattedValue);
                            }
                            else
                            {
                                DebugForm.WriteLine(Name + ":" + param.Name + "[" + param.Range + "] out of range," + value + ".");
                            }
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Range is "min-max". Types other than hex and dec, or an empty Range, pass without a
            /// check.
            /// </summary>
            public bool ValidateParameter(CmdPara param, string value)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        if (!string.IsNullOrEmpty(param.Range))
                        {
                            var range = param.Range.Split('-');
                            int min = Convert.ToInt32(range[0], 16);
                            int max = Convert.ToInt32(range[1], 16);
                            int num = Convert.ToInt32(value, 16);
                            // A max below min marks a wrap-around range. "F0-0F" means 240 and up
                            // or 15 and down: "05" and "F8" pass, while "80" (128) fails.
                            if (max < min)
                                return num >= min || num <= max;
                            return num >= min && num <= max;
                        }
                        break;
                    case "dec":
                        if (!string.IsNullOrEmpty(param.Range))
                        {
                            var range = param.Range.Split('-');
                            int min = int.Parse(range[0]);
                            int max = int.Parse(range[1]);
                            int num = int.Parse(value);
                            // dec has no wrap-around case; the value must lie between the two
                            // bounds.
                            return num >= min && num <= max;
                        }
                        break;
                }
                return true;
            }

            public string FormatParameter(CmdPara param, string value)
            {
                switch (param.Type.ToLower())
                {
                    // "5" becomes "05". Longer values such as "123" pass unchanged, because
                    // PadLeft never truncates.
                    case "hex":
                        // Always pad to 2 characters for hex values
                        return value.PadLeft(2, '0');
                    default:
                        return value;
                }
            }

            /// <summary>
            /// Single-template check. With no captured parameters, the match alone sets IsValid.
            /// Otherwise every value must pass ValidateParameterValue; the first failure leaves
            /// IsValid false and sets a range message. A non-match sets a format message, and
            /// exceptions from building the pattern or converting values are caught and reported in
            /// ErrorMessage.
            /// </summary>
            public Command.ValidationResult ValidateResponse(string response)
            {
                Command.ValidationResult result = new Command.ValidationResult();
                try
                {
                    // Holds the raw RevTemplate. BuildTemplatePattern works on its own parameter
                    // copy of the reference, and strings are immutable, so ResponseTemplate later
                    // reports the text before substitution.
                    string resolvedString = RevTemplate;
                    // Build regex pattern from RevTemplate
                    string pattern = BuildTemplatePattern(resolvedString);
                    // Default options: literal template text matches case-sensitively, while the
                    // hex groups accept both letter cases.
                    Regex regex = new Regex(pattern);
                    Match match = regex.Match(response);
                    if (match.Success)
                    {
                        // Extract and validate parameters from response
                        foreach (CmdPara param in Parameters)
                        {
                            string paramName = param.Name;
                            if (match.Groups[paramName].Success)
                            {
                                string value = match.Groups[paramName].Value;
                                result.Result[param.Name] = ConvertParameterValue(param, value);
                            }
                        }
                        // The match alone is enough here. The range loop below then has nothing to
                        // check, and the method returns the valid result with an empty
                        // ErrorMessage.
                        if (result.Result.Count == 0)
                        {
                            result.ResponseTemplate = resolvedString;
                            result.IsValid = true;
                        }
                        // Validate parameter values against ranges
                        foreach (var kvp in result.Result)
                        {
                            if (!ValidateParameterValue(kvp.Key, kvp.Value))
                            {
                                DebugForm.WriteLine($"Parameter {kvp.Key} value {kvp.Value} is out of range");
                                result.ErrorMessage = $"Parameter {kvp.Key} value {kvp.Value} is out of range";
                                break;
                            }
                            else
                            {
                                // Reaching the dictionary's last entry with every value passed
                                // marks success, the same test as in DCON.
                                if (kvp.Key == result.Result.Last().Key && kvp.Value == result.Result.Last().Value)
                                {
                                    result.ResponseTemplate = resolvedString;
                                    result.IsValid = true;
                                    result.ErrorMessage = "";
                                    return result;
                                }
                            }
                        }
                    }
                    else
                    {
                        result.ErrorMessage = "Response format does not match template";
                    }
                    return result;
                }

                catch (Exception ex)
                {
                    DebugForm.WriteLine($"Error validating response: {ex.Message}");
                    result.ErrorMessage = $"Error parsing response: {ex.Message}";
                    return result;
                }
            }

            /// <summary>
            /// Unlike DCON, only hex, dec and float are converted, with no blank handling; anything
            /// else stays the captured string.
            /// </summary>
            private object ConvertParameterValue(CmdPara param, string value)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        return Convert.ToInt32(value, 16);
                    case "dec":
                        return int.Parse(value);
                    case "float":
                        return float.Parse(value);
                    default:
                        return value;
                }
            }

            /// <summary>
            /// Same '-' separator and wrap-around rule as ValidateParameter, applied to the
            /// converted value. Hex bounds are used only when Type lowers to exactly "hex".
            /// </summary>
            private bool ValidateParameterValue(string paramName, object value)
            {
                CmdPara param = Parameters.FirstOrDefault(p => p.Name == paramName);
                if (string.IsNullOrEmpty(param?.Range)) return true;

                string[] rangeParts = param.Range.Split('-');
                switch (param.Type.ToLower())
                {
                    case "hex":
                    case "dec":
                        int intValue = Convert.ToInt32(value);
                        int intMin = param.Type.ToLower() == "hex" ? Convert.ToInt32(rangeParts[0], 16) : int.Parse(rangeParts[0]);
                        int intMax = param.Type.ToLower() == "hex" ? Convert.ToInt32(rangeParts[1], 16) : int.Parse(rangeParts[1]);
                        // Example: Range "FFF0-000F" accepts 65520 and above, or 15 and below. A
                        // reply value of 3 passes and 256 fails.
                        if (intMax < intMin)
                            return intValue >= intMin || intValue <= intMax;
                        return intValue >= intMin && intValue <= intMax;

                    // Float bounds have no wrap-around; a max below min accepts nothing.
                    case "float":
                        float floatValue = Convert.ToSingle(value);
                        float floatMin = float.Parse(rangeParts[0]);
                        float floatMax = float.Parse(rangeParts[1]);
                        return floatValue >= floatMin && floatValue <= floatMax;
                }
                return true;
            }

            /// <summary>
            /// Same keyword substitution, named groups and anchoring as the DCON version, but with
            /// the Modbus pattern for each type.
            /// </summary>
            private string BuildTemplatePattern(string pattern)
            {
                // Replace keywords first
                foreach (var kvp in Keywords)
                {
                    pattern = pattern.Replace($"{{{kvp.Key}}}", kvp.Value);
                }

                // Replace parameters with named capture groups
                foreach (var param in Parameters)
                {
                    string paramPattern = GetParameterPattern(param);
                    string namedGroup = $"(?<{param.Name}>{paramPattern})";
                    pattern = pattern.Replace($"{{{param.Name}}}", namedGroup);
                }

                return "^" + pattern + "$";
            }

            /// <summary>
            /// Len is ignored here. Two adjacent hex placeholders with no separator are split by
            /// regex backtracking rather than by width: "{A}{B}" against "1234" gives A "123" and B
            /// "4".
            /// </summary>
            private string GetParameterPattern(CmdPara param)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        return $"[0-9A-Fa-f]+";
                    case "dec":
                        return "-?\\d+";
                    case "float":
                        return "-?\\d+\\.\\d+";
                    default:
                        return ".+";
                }
            }
        }

        /// <summary>
        /// Same structure and rules as Modbus: no constructor, one RevTemplate string, '-' in
        /// Range. It has no keyword-only ReplaceTemplate overload.
        /// </summary>
        public class UDPSearch
        {
            public string Name { get; set; }
            public string CmdTemplate { get; set; }
            public string RevTemplate { get; set; }
            public string Effect { get; set; }
            public List<CmdPara> Parameters { get; set; }
            public int SupportVer { get; set; } = 0; // Support version of the command
            public Dictionary<string, string> Keywords { get; set; }
            public string Description { get; set; }
            public int Priority { get; set; } = 0;

            /// <summary>
            /// Keywords first, then each declared parameter that validates; a rejected value is
            /// logged and its placeholder kept.
            /// </summary>
            public string ReplaceTemplate(Dictionary<string, string> parameters)
            {
                string result = CmdTemplate;

                // First replace keywords
                foreach (var kvp in Keywords)
                {
                    result = result.Replace($"{{{kvp.Key}}}", kvp.Value);
                }
                // Then replace parameters with validation
                foreach (var param in Parameters)
                {
                    // parameters is used without a null test, so it must be non-null whenever
                    // Parameters has entries; TryGetValue on null throws NullReferenceException.
                    if (parameters.TryGetValue(param.Name, out string value))
                    {
                        if (ValidateParameter(param, value))
                        {
                            string formattedValue = FormatParameter(param, value);
                            result = result.Replace($"{{{param.Name}}}", formattedValue);
                        }
                        else
                        {
                            DebugForm.WriteLine(Name + ":" + param.Name + "[" + param.Range + "] out of range," + value + ".");
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Range "min-max" with the same hex wrap-around rule as Modbus. dec is a plain
            /// inclusive check, and other types pass.
            /// </summary>
            public bool ValidateParameter(CmdPara param, string value)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        if (!string.IsNullOrEmpty(param.Range))
                        {
                            var range = param.Range.Split('-');
                            int min = Convert.ToInt32(range[0], 16);
                            int max = Convert.ToInt32(range[1], 16);
                            int num = Convert.ToInt32(value, 16);
                            if (max < min)
                                return num >= min || num <= max;
                            return num >= min && num <= max;
                        }
                        break;
                    case "dec":
                        if (!string.IsNullOrEmpty(param.Range))
                        {
                            var range = param.Range.Split('-');
                            int min = int.Parse(range[0]);
                            int max = int.Parse(range[1]);
                            int num = int.Parse(value);
                            return num >= min && num <= max;
                        }
                        break;
                }
                return true;
            }
            /// <summary>
            /// Pads hex values to at least two characters, as Modbus does; longer values are
            /// unchanged.
            /// </summary>
            public string FormatParameter(CmdPara param, string value)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        // Always pad to 2 characters for hex values
                        return value.PadLeft(2, '0');
                    default:
                        return value;
                }
            }
            /// <summary>
            /// Matches the single RevTemplate, then collects and range-checks the converted values
            /// exactly as Modbus.ValidateResponse does, including the raw ResponseTemplate and the
            /// exception handling.
            /// </summary>
            public Command.ValidationResult ValidateResponse(string response)
            {
                Command.ValidationResult result = new Command.ValidationResult();
                try
                {
                    string resolvedString = RevTemplate;
                    // Build regex pattern from RevTemplate
                    string pattern = BuildTemplatePattern(resolvedString);
                    Regex regex = new Regex(pattern);
                    Match match = regex.Match(response);
                    if (match.Success)
                    {
                        // Extract and validate parameters from response
                        foreach (CmdPara param in Parameters)
                        {
                            string paramName = param.Name;
                            if (match.Groups[paramName].Success)
                            {
                                string value = match.Groups[paramName].Value;
                                result.Result[param.Name] = ConvertParameterValue(param, value);
                            }
                        }
                        // No captured parameters: the match alone makes the result valid.
                        if (result.Result.Count == 0)
                        {
                            result.ResponseTemplate = resolvedString;
                            result.IsValid = true;
                        }
                        // Validate parameter values against ranges
                        foreach (var kvp in result.Result)
                        {
                            if (!ValidateParameterValue(kvp.Key, kvp.Value))
                            {
                                DebugForm.WriteLine($"Parameter {kvp.Key} value {kvp.Value} is out of range");
                                result.ErrorMessage = $"Parameter {kvp.Key} value {kvp.Value} is out of range";
                                break;
                            }
                            else
                            {
                                if (kvp.Key == result.Result.Last().Key && kvp.Value == result.Result.Last().Value)
                                {
                                    result.ResponseTemplate = resolvedString;
                                    result.IsValid = true;
                                    result.ErrorMessage = "";
                                    return result;
                                }
                            }
                        }
                    }
                    else
                    {
                        result.ErrorMessage = "Response format does not match template";
                    }
                    return result;
                }

                catch (Exception ex)
                {
                    DebugForm.WriteLine($"Error validating response: {ex.Message}");
                    result.ErrorMessage = $"Error parsing response: {ex.Message}";
                    return result;
                }
            }

            /// <summary>
            /// Converts only hex, dec and float; other types keep the captured string.
            /// </summary>
            private object ConvertParameterValue(CmdPara param, string value)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        return Convert.ToInt32(value, 16);
                    case "dec":
                        return int.Parse(value);
                    case "float":
                        return float.Parse(value);
                    default:
                        return value;
                }
            }

            /// <summary>
            /// Range check with '-' separator and hex wrap-around, matching ValidateParameter.
            /// </summary>
            private bool ValidateParameterValue(string paramName, object value)
            {
                CmdPara param = Parameters.FirstOrDefault(p => p.Name == paramName);
                if (string.IsNullOrEmpty(param?.Range)) return true;

                string[] rangeParts = param.Range.Split('-');
                switch (param.Type.ToLower())
                {
                    case "hex":
                    case "dec":
                        int intValue = Convert.ToInt32(value);
                        int intMin = param.Type.ToLower() == "hex" ? Convert.ToInt32(rangeParts[0], 16) : int.Parse(rangeParts[0]);
                        int intMax = param.Type.ToLower() == "hex" ? Convert.ToInt32(rangeParts[1], 16) : int.Parse(rangeParts[1]);
                        if (intMax < intMin)
                            return intValue >= intMin || intValue <= intMax;
                        return intValue >= intMin && intValue <= intMax;

                    case "float":
                        float floatValue = Convert.ToSingle(value);
                        float floatMin = float.Parse(rangeParts[0]);
                        float floatMax = float.Parse(rangeParts[1]);
                        return floatValue >= floatMin && floatValue <= floatMax;
                }
                return true;
            }

            /// <summary>
            /// Builds the anchored pattern the same way as the Modbus version.
            /// </summary>
            private string BuildTemplatePattern(string pattern)
            {
                // Replace keywords first
                foreach (var kvp in Keywords)
                {
                    pattern = pattern.Replace($"{{{kvp.Key}}}", kvp.Value);
                }

                // Replace parameters with named capture groups
                foreach (var param in Parameters)
                {
                    string paramPattern = GetParameterPattern(param);
                    string namedGroup = $"(?<{param.Name}>{paramPattern})";
                    pattern = pattern.Replace($"{{{param.Name}}}", namedGroup);
                }

                return "^" + pattern + "$";
            }

            /// <summary>
            /// Ignores Len, so fields are variable-length and adjacent hex placeholders split by
            /// backtracking.
            /// </summary>
            private string GetParameterPattern(CmdPara param)
            {
                switch (param.Type.ToLower())
                {
                    case "hex":
                        return $"[0-9A-Fa-f]+";
                    case "dec":
                        return "-?\\d+";
                    case "float":
                        return "-?\\d+\\.\\d+";
                    default:
                        return ".+";
                }
            }
        }

        /// <summary>
        /// Describes one placeholder. Type is compared after ToLower, so "HEX" and "hex" behave
        /// alike. Len -1 marks no fixed width, which the DCON pattern builder treats as variable
        /// length. Range is "" when omitted, which disables every range check.
        /// </summary>
        public class CmdPara
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public string Range { get; set; }
            public int Len { get; set; }
            public string Default { get; set; }
            public CmdPara()
            {
                Name = "";
                Type = "";
                Range = "";
                // -1 stays in place when the JSON omits Len. Every "Len > 0" test treats it, like
                // 0, as having no width.
                Len = -1;
                Default = "";
            }
        }

        /// <summary>
        /// The control list is pre-created, so SaveString can loop over it even when the JSON
        /// defines no controls.
        /// </summary>
        public class UI
        {
            public List<ControlInfo> Controls { get; set; } // List of controls in the UI
            public UI()
            {
                Controls = new List<ControlInfo>();
            }
        }

        /// <summary>
        /// Name, Text and Parent default to "", so null-safe string handling is needed only when
        /// the JSON sets them to null explicitly. Events is pre-created, so a control without
        /// events produces an empty loop in SaveString.
        /// </summary>
        public class ControlInfo
        {
            public string Type { get; set; } // Type of the control
            public string Name { get; set; } // Name of the control
            public string Text { get; set; } // Text of the control
            public string Parent { get; set; } // Parent control name
            /// <summary>
            /// Values are whatever Newtonsoft.Json produces for an object-typed slot: a JSON string
            /// arrives as a string, and nested objects or arrays arrive as JSON token objects.
            /// SaveString reads every value through ToString.
            /// </summary>
            public Dictionary<string, object> Properties { get; set; }
            public List<EventInfo> Events { get; set; } // List of events associated with the control
            public int SupportVer { get; set; } = 0; // Support version of the control
            public ControlInfo()
            {
                Type = "";
                Name = "";
                Text = "";
                Parent = "";
                Properties = new Dictionary<string, object>();
                Events = new List<EventInfo>();
            }
        }

        /// <summary>
        /// Coordinate pair that defaults to the origin.
        /// </summary>
        public class LocationInfo
        {
            public int X { get; set; } // X coordinate of the location
            public int Y { get; set; } // Y coordinate of the location
            public LocationInfo()
            {
                X = 0;
                Y = 0;
            }
        }

        /// <summary>
        /// Size pair that defaults to zero width and height.
        /// </summary>
        public class SizeInfo
        {
            public int Width { get; set; } // Width of the size
            public int Height { get; set; } // Height of the size
            public SizeInfo()
            {
                Width = 0;
                Height = 0;
            }
        }

        /// <summary>
        /// Event becomes part of the message keys built in SaveString, and APIs is pre-created so
        /// an event without APIs yields nothing.
        /// </summary>
        public class EventInfo
        {
            public string Event { get; set; } // Event name
            public string Method { get; set; } // Method to execute for the event
            public List<APIs> APIs { get; set; } // List of APIs associated with the event
            public EventInfo()
            {
                Event = "";
                Method = "";
                APIs = new List<APIs>();
            }
        }

        /// <summary>
        /// The constructor creates CMDs and Controls. Messages and Events stay null unless the JSON
        /// supplies them; SaveString reads only CMDs.
        /// </summary>
        public class APIs
        {
            public string Name { get; set; }
            public List<CMDs> CMDs { get; set; } // List of commands associated with the domain
            public List<Controls> Controls { get; set; } // List of controls associated with the domain
            public List<Dictionary<string, object>> Messages { get; set; }
            public List<Dictionary<string, object>> Events { get; set; }
            public APIs()
            {
                Name = "";
                CMDs = new List<CMDs>();
                Controls = new List<Controls>();
            }
        }

        /// <summary>
        /// Only Messages is pre-created, so SaveString can loop over it safely. Name, Parameters,
        /// Refers and Controls are null when the JSON omits them.
        /// </summary>
        public class CMDs
        {
            public string Name { get; set; } // Name of the command
            public List<Dictionary<string, object>> Parameters { get; set; } // List of parameters associated with the command
            public List<Dictionary<string, object>> Refers { get; set; } // List of reference parameters associated with the command
            public List<Controls> Controls { get; set; } // List of controls associated with the command
            /// <summary>
            /// SaveString translates the second value of each dictionary, so each one must hold at
            /// least two entries.
            /// </summary>
            public List<Dictionary<string, object>> Messages { get; set; }
            public CMDs()
            {
                Messages = new List<Dictionary<string, object>>();
            }
        }

        /// <summary>
        /// No constructor; every member is null when the JSON omits it.
        /// </summary>
        public class Controls
        {
            public string Name { get; set; } // Name of the control
            public string Condition { get; set; } // Condition for the control to be used
            public List<Dictionary<string, object>> Properties { get; set; } // List of properties associated with the control
            public List<CMDs> CMDs { get; set; } // List of commands associated with the control
        }

        /// <summary>
        /// Holds an APIs list that is null when omitted. ModuleClass does not create an Initialize
        /// either, so both levels may be null after loading.
        /// </summary>
        public class Initialize
        {
            public List<APIs> APIs { get; set; }
        }
    }
}
