/*
 * Keeps one shared table of translated UI text and applies it. A lazily built singleton reads the
 * supported-language list and the current selection from Languages.json, and three translation
 * tables (messages, strings, words) from JSON files under System. Callers register object
 * properties with their per-language text through Add. Refresh then writes the text for the
 * current selection into those properties by reflection; when the selected language has no text,
 * it replaces English phrases through the three tables instead. The Translate methods run a string
 * through the tables in fixed order, messages then strings then words, each pass working on the
 * previous result, and SetLanguage rewrites Languages.json immediately.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WelvaTro
{
    internal class LanguageManager
    {
        /// <summary>
        /// Created once by the Instance getter. Every public static member reaches the shared state
        /// through that getter, so the first such call triggers the loading from disk.
        /// </summary>
        static private LanguageManager _instance = null;
        /// <summary>
        /// Relative to the process's current directory, not the executable's folder. Holds the
        /// serialized LanguageSettings (supported list plus selected label) and is rewritten
        /// whenever SelectedLanguage is assigned.
        /// </summary>
        string _SelectLangPath = ".//System//Languages.json";
        /// <summary>
        /// The three table files share the System folder with Languages.json. A missing one leaves
        /// its table as it was, which is empty after construction; LoadLanguages only creates the
        /// folder for it.
        /// </summary>
        string _DefaultMessagesPath = ".//System//DefaultMessages.json";
        string _DefaultStringsPath = ".//System//DefaultStrings.json";
        string _DefaultWordsPath = ".//System//DefaultWords.json";
        /// <summary>
        /// Replaced wholesale by LoadLanguages. The SelectedLanguage setter keeps its Selected
        /// equal to _selectedlanguage, and this whole object is what gets written to
        /// Languages.json.
        /// </summary>
        LanguageSettings SupportLanguages = new LanguageSettings();
        /// <summary>
        /// Holds a display label such as "English:en", and every selection check in Languages
        /// compares against the full label. Assigning this field directly skips the file write done
        /// by the SelectedLanguage setter; LoadLanguages does so where it writes the file itself.
        /// </summary>
        public string _selectedlanguage = "";
        /// <summary>
        /// Maps each registered object to the property bindings that Refresh fills in. Keys use the
        /// object's own Equals and GetHashCode, so registering the same instance twice appends to
        /// one list rather than creating a second entry.
        /// </summary>
        private Dictionary<object, List<ObjectLanguage>> _Objs = new Dictionary<object, List<ObjectLanguage>>();
        /// <summary>
        /// Translate iterates only the values; the keys come from the property names of the JSON
        /// object in the messages file.
        /// </summary>
        private Dictionary<string,Languages> _defaultmessages = new Dictionary<string, Languages>();
        /// <summary>
        /// Phrase-level table, applied after messages and before words; its entries are tried in
        /// list order.
        /// </summary>
        private List<Languages> _defaultstrings = new List<Languages>();
        /// <summary>
        /// Word-level table, applied last, so it only sees text that the message and string tables
        /// left unchanged.
        /// </summary>
        private List<Languages> _defaultwords = new List<Languages>();
        /// <summary>
        /// One binding: a property to set by reflection and the per-language text to put in it. A
        /// newly made mapping starts with an empty Languages rather than null text.
        /// </summary>
        public class ObjectLanguage
        {
            public PropertyInfo Prop { get; set; }
            public Languages Langs { get; set; }
            public ObjectLanguage()
            {
                this.Prop = null;
                this.Langs = new Languages();
            }
        }
        /// <summary>
        /// Holds one phrase in each of the five supported languages plus a fallback. Lookups keyed
        /// on the current selection compare against the exact labels from LanguageSettings, for
        /// example "한국어:ko". A selection outside those five labels makes GetString return _default
        /// and IsValid return false.
        /// </summary>
        public class Languages
        {
            /// <summary>
            /// The property names double as keys in the JSON table files and in the "key::text"
            /// format of the parsing constructor, where they are written "zhTW" and "zhCN" without
            /// hyphens.
            /// </summary>
            public string ja { get; set; }
            public string en { get; set; }
            public string zhTW { get; set; }
            public string zhCN { get; set; }
            public string ko { get; set; }
            /// <summary>
            /// Filled only by the parsing constructor. Instances read from JSON keep an empty
            /// fallback unless the file supplies "_default".
            /// </summary>
            public string _default { get; set; }
            /// <summary>
            /// Returns the text for the selected language, or _default when that text is empty or
            /// the selection is none of the five labels. For example, with ja "保存", en "Save",
            /// _default "Save" and selection "日本語:ja" it returns "保存". With "한국어:ko" selected and
            /// ko empty, it returns "Save".
            /// </summary>
            public String GetString()
            {
                if (LanguageManager.Instance.SelectedLanguage == "日本語:ja")
                {
                    if (!string.IsNullOrEmpty(this.ja))
                    {
                        return this.ja;
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "繁體中文:zh-TW")
                {
                    if (!string.IsNullOrEmpty(this.zhTW))
                    {
                        return this.zhTW;
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "English:en")
                {
                    if (!string.IsNullOrEmpty(this.en))
                    {
                        return this.en;
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "한국어:ko")
                {
                    if (!string.IsNullOrEmpty(this.ko))
                    {
                        return this.ko;
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "简体中文:zh-CN")
                {
                    if (!string.IsNullOrEmpty(this.zhCN))
                    {
                        return this.zhCN;
                    }
                }
                return this._default;
            }
            /// <summary>
            /// Follows GetString's branching but reports whether the selected language has text of
            /// its own, so callers can tell a real translation from the _default fallback. Refresh
            /// uses it to decide whether to run the table translation.
            /// </summary>
            public Boolean IsValid()
            {
                if (LanguageManager.Instance.SelectedLanguage == "日本語:ja")
                {
                    if (!string.IsNullOrEmpty(this.ja))
                    {
                        return true;
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "繁體中文:zh-TW")
                {
                    if (!string.IsNullOrEmpty(this.zhTW))
                    {
                        return true;
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "English:en")
                {
                    if (!string.IsNullOrEmpty(this.en))
                    {
                        return true;
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "한국어:ko")
                {
                    if (!string.IsNullOrEmpty(this.ko))
                    {
                        return true;
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "简体中文:zh-CN")
                {
                    if (!string.IsNullOrEmpty(this.zhCN))
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// True when any language this instance fills in carries the same text in langs,
            /// checked in the order ja, zhTW, en, ko, zhCN; one shared language is enough. Empty
            /// fields here never match, so two all-empty instances compare false.
            /// </summary>
            public Boolean Compare(Languages langs)
            {
                if (!string.IsNullOrEmpty(this.ja) && this.ja.Equals(langs.ja))
                {
                    return true;
                }
                else if (!string.IsNullOrEmpty(this.zhTW) && this.zhTW.Equals(langs.zhTW))
                {
                    return true;
                }
                else if (!string.IsNullOrEmpty(this.en) && this.en.Equals(langs.en))
                {
                    return true;
                }
                else if (!string.IsNullOrEmpty(this.ko) && this.ko.Equals(langs.ko))
                {
                    return true;
                }
                else if (!string.IsNullOrEmpty(this.zhCN) && this.zhCN.Equals(langs.zhCN))
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Returns the label of the first language whose text contains msg as a substring,
            /// checked in the order ja, zhTW, en, ko, zhCN, or "" when none does. An empty msg is
            /// contained in every string, so it yields "日本語:ja".
            /// </summary>
            public String GetLangeage(String msg)
            {
                if (this.ja.Contains(msg))
                {
                    return "日本語:ja";
                }
                else if (this.zhTW.Contains(msg))
                {
                    return "繁體中文:zh-TW";
                }
                else if (this.en.Contains(msg))
                {
                    return "English:en";
                }
                else if (this.ko.Contains(msg))
                {
                    return "한국어:ko";
                }
                else if (this.zhCN.Contains(msg))
                {
                    return "简体中文:zh-CN";
                }
                return "";
            }
            /// <summary>
            /// Maps a language key to this entry's text by substring matching against the labels,
            /// so lang may be a full label, a code or a name: "English:en", "en" and "English" all
            /// return en. Order matters for short keys: "zh" matches "繁體中文:zh-TW" first and returns
            /// zhTW, and an empty lang returns ja. An unmatched key gives "".
            /// </summary>
            public string GetMessage(string lang)
            {
                if ("日本語:ja".Contains(lang))
                {
                    return this.ja;
                }
                else if ("繁體中文:zh-TW".Contains(lang))
                {
                    return this.zhTW;
                }
                else if ("English:en".Contains(lang))
                {
                    return this.en;
                }
                else if ("한국어:ko".Contains(lang))
                {
                    return this.ko;
                }
                else if ("简体中文:zh-CN".Contains(lang))
                {
                    return this.zhCN;
                }
                return "";
            }
            /// <summary>
            /// Replaces every occurrence of this entry's text in source language lang with its text
            /// in the selected language; if either text is empty, str comes back unchanged. For
            /// example, with en "Save", ja "保存", selection "日本語:ja" and lang "en", "Save file"
            /// becomes "保存 file". String.Replace matches ordinally and case-sensitively, and also
            /// replaces the source text where it sits inside a longer word.
            /// </summary>
            public string Translate(string str, string lang)
            {
                if (LanguageManager.Instance.SelectedLanguage == "日本語:ja")
                {
                    if (!string.IsNullOrEmpty(this.ja))
                    {
                        // The source text is looked up only after the target text is known to
                        // exist. An entry with no text for the selection therefore leaves str
                        // untouched, even when str contains its source phrase.
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.ja);
                        }
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "繁體中文:zh-TW")
                {
                    if (!string.IsNullOrEmpty(this.zhTW))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.zhTW);
                        }
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "English:en")
                {
                    if (!string.IsNullOrEmpty(this.en))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.en);
                        }
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "한국어:ko")
                {
                    if (!string.IsNullOrEmpty(this.ko))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.ko);
                        }
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "简体中文:zh-CN")
                {
                    if (!string.IsNullOrEmpty(this.zhCN))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.zhCN);
                        }
                    }
                }
                return str;
            }
            /// <summary>
            /// Same replacement as the two-argument overload, but the target comes from targetlang
            /// instead of the current selection. This converts text to any of the five labels
            /// without changing SelectedLanguage; targetlang must be an exact label.
            /// </summary>
            public string Translate(string str, string lang, string targetlang)
            {
                if (targetlang == "日本語:ja")
                {
                    if (!string.IsNullOrEmpty(this.ja))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.ja);
                        }
                    }
                }
                else if (targetlang == "繁體中文:zh-TW")
                {
                    if (!string.IsNullOrEmpty(this.zhTW))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.zhTW);
                        }
                    }
                }
                else if (targetlang == "English:en")
                {
                    if (!string.IsNullOrEmpty(this.en))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.en);
                        }
                    }
                }
                else if (targetlang == "한국어:ko")
                {
                    if (!string.IsNullOrEmpty(this.ko))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.ko);
                        }
                    }
                }
                else if (targetlang == "简体中文:zh-CN")
                {
                    if (!string.IsNullOrEmpty(this.zhCN))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            str = str.Replace(msg ?? "", this.zhCN);
                        }
                    }
                }
                return str;
            }
            /// <summary>
            /// Same as the selection-based Translate, and also sets istranslate when the source
            /// text occurs in str. It only ever sets the flag to true, so the caller must clear it
            /// before each call to learn about that one entry.
            /// </summary>
            public string Translate(string str, string lang,ref Boolean istranslate)
            {
                if (LanguageManager.Instance.SelectedLanguage == "日本語:ja")
                {
                    if (!string.IsNullOrEmpty(this.ja))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            // Checked before Replace, because after the replacement the source
                            // text may no longer be present and Contains could not tell whether
                            // anything was replaced.
                            if (str.Contains(msg ?? ""))
                            {
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.ja);
                        }
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "繁體中文:zh-TW")
                {
                    if (!string.IsNullOrEmpty(this.zhTW))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            if (str.Contains(msg ?? ""))
                            {
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.zhTW);
                        }
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "English:en")
                {
                    if (!string.IsNullOrEmpty(this.en))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            if (str.Contains(msg ?? ""))
                            {
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.en);
                        }
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "한국어:ko")
                {
                    if (!string.IsNullOrEmpty(this.ko))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            if (str.Contains(msg ?? ""))
                            {
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.ko);
                        }
                    }
                }
                else if (LanguageManager.Instance.SelectedLanguage == "简体中文:zh-CN")
                {
                    if (!string.IsNullOrEmpty(this.zhCN))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            if (str.Contains(msg ?? ""))
                            {
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.zhCN);
                        }
                    }
                }
                return str;
            }
            /// <summary>
            /// Explicit-target form of the flagged overload. The leveled LanguageManager.Translate
            /// calls it once per table entry and clears the flag in between.
            /// </summary>
            public string Translate(string str, string lang, string targetlang,ref Boolean istranslate)
            {
                if (targetlang == "日本語:ja")
                {
                    if (!string.IsNullOrEmpty(this.ja))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            if(str.Contains(msg ?? "")){
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.ja);
                        }
                    }
                }
                else if (targetlang == "繁體中文:zh-TW")
                {
                    if (!string.IsNullOrEmpty(this.zhTW))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            if (str.Contains(msg ?? ""))
                            {
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.zhTW);
                        }
                    }
                }
                else if (targetlang == "English:en")
                {
                    if (!string.IsNullOrEmpty(this.en))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            if (str.Contains(msg ?? ""))
                            {
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.en);
                        }
                    }
                }
                else if (targetlang == "한국어:ko")
                {
                    if (!string.IsNullOrEmpty(this.ko))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            if (str.Contains(msg ?? ""))
                            {
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.ko);
                        }
                    }
                }
                else if (targetlang == "简体中文:zh-CN")
                {
                    if (!string.IsNullOrEmpty(this.zhCN))
                    {
                        string msg = GetMessage(lang);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            if (str.Contains(msg ?? ""))
                            {
                                istranslate = true;
                            }
                            str = str.Replace(msg ?? "", this.zhCN);
                        }
                    }
                }
                return str;
            }
            /// <summary>
            /// Starts every field at "" rather than null, so GetString, Translate and the substring
            /// checks see empty strings for languages a JSON entry leaves out. Newtonsoft uses this
            /// public parameterless constructor when it reads the table files.
            /// </summary>
            public Languages()
            {
                ja = "";
                en = "";
                zhCN = "";
                zhTW = "";
                ko = "";
                _default = "";
            }
            //インスタンス生成時のメッセージ形式は下記の通りです。
            //<言語名1>::<文字列1>;<言語名2>::<文字列2>;
            public Languages(String message)
            {
                ja = "";
                en = "";
                zhTW = "";
                zhCN = "";
                ko = "";
                _default = "";
                // Each ';'-separated piece is one "key::text" pair; for example "ja::保存;en::Save;"
                // gives ja "保存" and en "Save". The empty piece after a trailing ';' matches no key
                // and is skipped.
                string[] strings = message.Split(';');
                foreach (String str in strings)
                {
                    // Splitting on the two-character "::" leaves single colons inside the text
                    // intact. Only list[1] is kept, so any text after a further "::" is dropped.
                    String[] list = str.Split(new string[] { "::" }, StringSplitOptions.None);
                    // Keys other than the five exact names, including "zh-TW" with a hyphen, are
                    // ignored and leave that language empty.
                    if (list[0] == "ja")
                    {
                        ja = list[1];
                    }
                    else if (list[0] == "zhTW")
                    {
                        zhTW = list[1];
                    }
                    else if (list[0] == "en")
                    {
                        en = list[1];
                    }
                    else if (list[0] == "zhCN")
                    {
                        zhCN = list[1];
                    }
                    else if (list[0] == "ko")
                    {
                        ko = list[1];
                    }
                }

                //1.優先順位で言語別の設定
                //2.現在アプリケーションに設定されている言語がない場合、優先順位で反映するように設定
                if (!string.IsNullOrEmpty(en))
                {
                    // The fallback takes the first non-empty text in the order en, ja, zhTW, ko,
                    // zhCN, regardless of the order in message. For example, "ko::저장;ja::保存" gives
                    // _default "保存". With no text at all, it stays "".
                    _default = en;
                }
                else if (!string.IsNullOrEmpty(ja))
                {
                    _default = ja;
                }
                else if (!string.IsNullOrEmpty(zhTW))
                {
                    _default = zhTW;
                }
                else if (!string.IsNullOrEmpty(ko))
                {
                    _default = ko;
                }
                else if (!string.IsNullOrEmpty(zhCN))
                {
                    _default = zhCN;
                }
            }
        }
        /// <summary>
        /// The shape of Languages.json: the list of selectable labels and the label currently
        /// chosen. Both start empty; LoadLanguages supplies the five-label default when the file is
        /// missing.
        /// </summary>
        public class LanguageSettings
        {
            public List<String> Support { get; set; }
            public String Selected { get; set; }
            public LanguageSettings()
            {
                Support = new List<string>();
                Selected = "";
            }
        }

        /// <summary>
        /// Guards only the creation of the singleton in the Instance getter. Later reads and writes
        /// of the tables and _Objs happen without it.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Static shortcuts to the singleton's tables. Each setter replaces the whole collection,
        /// and the next Translate call uses the new one.
        /// </summary>
        public static Dictionary<string, Languages> DefaultMessages
        {
            get { return Instance._defaultmessages; }
            set { Instance._defaultmessages = value; }
        }
        public static List<Languages> DefaultStrings
        {
            get { return Instance._defaultstrings; }
            set { Instance._defaultstrings = value; }
        }
        public static List<Languages> DefaultWords
        {
            get { return Instance._defaultwords; }
            set { Instance._defaultwords = value; }
        }
        /// <summary>
        /// Private because assigning it has a side effect: the label is copied into
        /// SupportLanguages and the settings file is rewritten at once. Outside callers change it
        /// through SetLanguage.
        /// </summary>
        private String SelectedLanguage
        {
            get { return _selectedlanguage; }
            set
            {
                _selectedlanguage = value;
                // Keeping Selected equal to the field is what lets LoadLanguages restore the same
                // selection from the saved file.
                Instance.SupportLanguages.Selected = _selectedlanguage;
                //サポートしている言語を設定ファイルへ保存
                var contents = JsonConvert.SerializeObject(Instance.SupportLanguages, Formatting.Indented);
                var log = JsonConvert.SerializeObject(Instance._Objs, Formatting.Indented);
                // Runs on every assignment, including the one LoadLanguages makes right after
                // reading this file, so the file is rewritten in indented form each time the
                // settings are loaded.
                File.WriteAllText(_SelectLangPath, contents);
            }
        }
        /// <summary>
        /// Builds the singleton on first use under _lock. LoadLanguages makes nested Instance calls
        /// during construction on the same thread, and C# locks are re-entrant, so those calls
        /// re-enter the lock and get the object already stored in _instance.
        /// </summary>
        static private LanguageManager Instance
        {
            get 
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        // Stored before LoadLanguages runs. Otherwise every Instance access inside
                        // LoadLanguages would find null and start another construction in turn.
                        _instance = new LanguageManager();
                        LoadLanguages();
                    }
                    return _instance;
                }
            }
        }
        /// <summary>
        /// Fills the singleton from disk: first the settings file, created with English selected
        /// when absent, then the message, string and word tables, each only when its file exists.
        /// It is public and can be called again later; tables whose files exist are then replaced,
        /// and the others keep their current contents.
        /// </summary>
        public static void LoadLanguages()
        {
            try
            {
                if (File.Exists(Instance._SelectLangPath))
                {
                    //個別アプリケーションの言語設定情報をロード
                    Instance.SupportLanguages = JsonConvert.DeserializeObject<LanguageSettings>(File.ReadAllText(Instance._SelectLangPath) ?? "");
                    // Assigned through the setter, which copies the label back into
                    // SupportLanguages and rewrites the file just read.
                    Instance.SelectedLanguage = Instance.SupportLanguages.Selected;
                }
                else
                {
                    // GetDirectoryName gives the System folder of the relative path.
                    // CreateDirectory does nothing if the folder already exists, and the default
                    // settings written below need it.
                    Directory.CreateDirectory(Path.GetDirectoryName(Instance._SelectLangPath));
                    Instance.SupportLanguages = new LanguageSettings()
                    {
                        Support = new List<string>()
                        {
                            "日本語:ja",
                            "繁體中文:zh-TW",
                            "English:en",
                            "한국어:ko",
                            "简体中文:zh-CN",
                        },
                        Selected = "English:en",
                    };
                    // Set on the field rather than the property, because the next lines write the
                    // file explicitly.
                    Instance._selectedlanguage = Instance.SupportLanguages.Selected;
                    var contents = JsonConvert.SerializeObject(Instance.SupportLanguages, Formatting.Indented);
                    File.WriteAllText(Instance._SelectLangPath, contents);
                }
                
                if (File.Exists(Instance._DefaultMessagesPath))
                {
                    //Messageのデフォルト値をロード
                    Instance._defaultmessages = JsonConvert.DeserializeObject<Dictionary<string, Languages>>(File.ReadAllText(Instance._DefaultMessagesPath) ?? "");
                }
                else
                {
                    // Only the folder is prepared; no default message table is written, so
                    // translation uses whatever the dictionary already held, which is empty on
                    // first load.
                    Directory.CreateDirectory(Path.GetDirectoryName(Instance._DefaultMessagesPath));
                }
                if (File.Exists(Instance._DefaultStringsPath))
                {
                    //共通文字列のデフォルト値をロード
                    Instance._defaultstrings = JsonConvert.DeserializeObject<List<Languages>>(File.ReadAllText(Instance._DefaultStringsPath) ?? "");
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Instance._DefaultStringsPath));
                }
                if (File.Exists(Instance._DefaultWordsPath))
                {
                    //単語のデフォルト値をロード
                    Instance._defaultwords = JsonConvert.DeserializeObject<List<Languages>>(File.ReadAllText(Instance._DefaultWordsPath) ?? "");
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Instance._DefaultWordsPath));
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether bad JSON or an IO error, is written to the console. One
                // before the selection was read resets the supported languages and overwrites
                // Languages.json; a table that fails leaves the selection as read. Tables loaded
                // before the failure are kept.
                Console.WriteLine(ex.Message);
                if (string.IsNullOrEmpty(Instance._selectedlanguage))
                {
                    Instance.SupportLanguages = new LanguageSettings()
                    {
                        Support = new List<string>()
                        {
                            "日本語:ja",
                            "繁體中文:zh-TW",
                            "English:en",
                            "한국어:ko",
                            "简体中文:zh-CN",
                        },
                        Selected = "English:en",
                    };
                    Instance._selectedlanguage = Instance.SupportLanguages.Selected;
                    var contents = JsonConvert.SerializeObject(Instance.SupportLanguages, Formatting.Indented);
                    File.WriteAllText(Instance._SelectLangPath, contents);
                }
            }
        }
        /// <summary>
        /// Writes the supported list and current selection to the given path, in the same format as
        /// Languages.json. It does not change the path the manager reads from.
        /// </summary>
        public static void SaveLanguages(String path)
        {
            //デフォルトで設定されている対応言語を保存
            var contents = JsonConvert.SerializeObject(Instance.SupportLanguages, Formatting.Indented);
            var log = JsonConvert.SerializeObject(Instance._Objs, Formatting.Indented);
            File.WriteAllText(path, contents);
        }

        /// <summary>
        /// Returns the stored label, such as "English:en", not a bare culture code.
        /// </summary>
        public static String GetLanguage()
        {
            return Instance.SelectedLanguage;
        }
        /// <summary>
        /// Accepts any string and persists it immediately. A value outside the five labels is saved
        /// as is, after which GetString returns each entry's _default. Bound properties keep their
        /// old text until Refresh is called.
        /// </summary>
        public static void SetLanguage(String lang)
        {
            Instance.SelectedLanguage = lang;
        }
        /// <summary>
        /// Returns the live list held by the settings, not a copy, so changes to it are written
        /// with the next selection change or SaveLanguages call.
        /// </summary>
        public static List<String> GetSupportLanguages()
        {
            return Instance.SupportLanguages.Support;
        }
        /// <summary>
        /// Registers one property binding for obj, looked up by name on obj's runtime type through
        /// reflection. Registering the same property again appends a second mapping: Refresh
        /// applies them in list order, so the later text wins, while GetLanguages returns the
        /// first.
        /// </summary>
        public static void Add(Object obj,String prop, Languages langs)
        {
            ObjectLanguage mapping = new ObjectLanguage();
            mapping.Prop = obj.GetType().GetProperty(prop);
            mapping.Langs = langs;

            // Creates the list on the first binding for this object; later calls append to it.
            if (!Instance._Objs.ContainsKey(obj))
            {
                Instance._Objs[obj] = new List<ObjectLanguage>();
            }
            Instance._Objs[obj].Add(mapping);
        }
        /// <summary>
        /// Variant for callers that already hold a PropertyInfo; it is stored as given, without a
        /// lookup by name.
        /// </summary>
        public static void Add(Object obj, PropertyInfo prop, Languages langs)
        {
            ObjectLanguage mapping = new ObjectLanguage();
            mapping.Prop = prop;
            mapping.Langs = langs;

            if (!Instance._Objs.ContainsKey(obj))
            {
                Instance._Objs[obj] = new List<ObjectLanguage>();
            }
            Instance._Objs[obj].Add(mapping);
        }
        /// <summary>
        /// Returns the stored list itself, not a copy, so adding to it or removing from it changes
        /// what Refresh applies. Returns null when obj was never registered or has been removed.
        /// </summary>
        public static List<ObjectLanguage> GetObjectLanguage(Object obj)
        {
            if (Instance._Objs.ContainsKey(obj))
            {
                return Instance._Objs[obj];
            }
            return null;
        }
        /// <summary>
        /// Returns the Languages of the first mapping of obj whose property name equals prop,
        /// compared ordinally and case-sensitively. Returns null when obj or that name is not
        /// registered.
        /// </summary>
        public static Languages GetLanguages(Object obj, string prop)
        {
            if (Instance._Objs.ContainsKey(obj))
            {
                foreach (ObjectLanguage md in Instance._Objs[obj])
                {
                    if (prop == md.Prop.Name)
                    {
                        return md.Langs;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Drops every binding for obj at once and releases the manager's reference to obj held as
        /// a dictionary key. An object that was never registered is ignored.
        /// </summary>
        public static void Remove(Object obj)
        {
            if (Instance._Objs.Keys.Contains(obj))
            {
                Instance._Objs.Remove(obj);
            }
        }
        /// <summary>
        /// Applies Refresh(obj) to every registered object, in dictionary order, typically after
        /// SetLanguage. Registrations must not be added or removed while this loop runs, for
        /// example from a property setter that SetValue triggers, because changing a Dictionary
        /// during enumeration throws.
        /// </summary>
        public static void Refresh()
        {
            foreach (Object key in Instance._Objs.Keys)
            {
                Refresh(key);
            }
        }
        /// <summary>
        /// Writes text into each bound property of obj, which must accept a string value. When the
        /// selected language has its own text, that text is set directly; otherwise the _default
        /// text is run through the tables from English. For example, selection "한국어:ko", a binding
        /// with en and _default "Save file", and a word entry with en "Save" and ko "저장" give "저장
        /// file". Mappings whose Langs is null are skipped.
        /// </summary>
        public static void Refresh(Object obj)
        {
            if (Instance._Objs[obj] != null)
            {
                foreach (ObjectLanguage mop in Instance._Objs[obj])
                {
                    if (mop.Langs != null)
                    {
                        if (mop.Langs.IsValid())
                        {
                            mop.Prop.SetValue(obj, mop.Langs.GetString());
                        }
                        else
                        {
                            mop.Prop.SetValue(obj, Translate(mop.Langs.GetString(), "English:en"));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs str through every entry of the three tables, replacing text in language lang with
        /// the selected language's text. Messages go first, then strings, then words, each step
        /// working on the previous result. This lets a whole sentence be matched before word
        /// entries can split it; with words first, a word replacement could break a longer message
        /// match.
        /// </summary>
        public static String Translate(String str, String lang)
        {
            foreach (var pair in DefaultMessages)
            {
                str = pair.Value.Translate(str,lang);
            }
            foreach (Languages pair in DefaultStrings)
            {
                str = pair.Translate(str, lang);
            }
            foreach (Languages pair in DefaultWords)
            {
                str = pair.Translate(str, lang);
            }
            return str;
         }
        /// <summary>
        /// Same pipeline with an explicit target label, leaving the current selection untouched.
        /// </summary>
        public static String Translate(String str, String lang, String targetlang)
        {
            foreach (var pair in DefaultMessages)
            {
                str = pair.Value.Translate(str, lang, targetlang);
            }
            foreach (Languages pair in DefaultStrings)
            {
                str = pair.Translate(str, lang, targetlang);
            }
            foreach (Languages pair in DefaultWords)
            {
                str = pair.Translate(str, lang, targetlang);
            }
            return str;
        }
        /// <summary>
        /// Translates like the explicit-target overload and also records which tables matched,
        /// OR-ing the flag of each table that replaced something into translatelevel. It then adds
        /// the warning flag unless translatelevel equals exactly the value of the expected level.
        /// translatelevel is not cleared on entry, so the caller's incoming bits stay and take part
        /// in that check.
        /// </summary>
        public static String Translate(String str, String lang, String targetlang, Check_String_Level level, ref int translatelevel)
        {
            Boolean istranslate = false;
            foreach (var pair in DefaultMessages)
            {
                // Cleared before each entry because the flagged overload only ever sets it to
                // true.
                istranslate=false;
                str = pair.Value.Translate(str, lang, targetlang, ref istranslate);
                if (istranslate)
                {
                    // Each table ORs only its own flag, so after the three loops translatelevel
                    // shows which tables contributed, however many entries matched.
                    translatelevel = translatelevel | Convert.ToInt32(Check_String_Level.Message);
                }
            }
            foreach (Languages pair in DefaultStrings)
            {
                // Cleared here as well; otherwise a true left from the last message entry would
                // record a String match that never happened.
                istranslate = false;
                str = pair.Translate(str, lang, targetlang, ref istranslate);
                if (istranslate)
                {
                    translatelevel = translatelevel | Convert.ToInt32(Check_String_Level.String);
                }
            }
            foreach (Languages pair in DefaultWords)
            {
                istranslate = false;
                str = pair.Translate(str, lang, targetlang, ref istranslate);
                if (istranslate)
                {
                    translatelevel = translatelevel | Convert.ToInt32(Check_String_Level.Word);
                }
            }
            // Only the Message, String and Word levels are checked; any other level leaves
            // translatelevel as the loops set it. For example, with level Word, translatelevel
            // passed in as 0 and only word entries matching, it ends equal to Word and no warning
            // is added.
            if(level == Check_String_Level.Message)
            {
                if (translatelevel != Convert.ToInt32(Check_String_Level.Message))
                {
                    translatelevel = translatelevel | Convert.ToInt32(Check_String_Level.warning);
                }
            }
            else if(level == Check_String_Level.String)
            {
                if (translatelevel != Convert.ToInt32(Check_String_Level.String))
                {
                    translatelevel = translatelevel | Convert.ToInt32(Check_String_Level.warning);
                }
            }
            else if(level == Check_String_Level.Word)
            {
                if (translatelevel != Convert.ToInt32(Check_String_Level.Word))
                {
                    translatelevel = translatelevel | Convert.ToInt32(Check_String_Level.warning);
                }
            }
            return str;
        }
        /// <summary>
        /// Writes the current bindings as JSON to a temp folder relative to the current directory.
        /// That folder must already exist, because File.WriteAllText does not create folders; no
        /// method here reads the file back.
        /// </summary>
        public static void Save()
        {
            var log = JsonConvert.SerializeObject(Instance._Objs, Formatting.Indented);
            File.WriteAllText(".//temp//_Objects.json", log);
        }
    }
}
