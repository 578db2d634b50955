/*
 * Turns one ControlInfo description into a live Windows Forms control, using reflection both to
 * pick the control's type by name and to find which of its public properties the description sets.
 * Control passes from the type lookup to Name and Text, and then to one sweep over the control's
 * properties, where each matching key goes either to a dedicated branch or to a generic converter.
 * The dedicated branches build the item lists of cComboBox and cTypeCodeComboBox controls from
 * literal arrays or from dotted paths into the JSON form of minfo.Info. These branches share one
 * piece of state, the combo box's Items collection, which later branches extend and update by
 * position. Texts marked with "::" are handed to LanguageManager, keyed by the control or a column
 * and a property name. Tool-tip controls also receive the form's IOToolTip.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Net.NetworkInformation;
using System.Linq.Expressions;
using System.Reflection;
using WelvaTro.Properties;
using NCalc;
using Newtonsoft.Json.Linq;
using static WelvaTro.JSON_Interpreter;

namespace WelvaTro
{
    public partial class IOForm : DockContent
    {
        /// <summary>
        /// Builds one control from its JSON description. It resolves the type by name, sets Name
        /// and Text, then applies each described property, filling combo box lists from minfo.Info
        /// where a property gives a source path. It returns null for an unknown type name. Numbers
        /// that do not parse, or a path that breaks off before its last segment, throw instead of
        /// being skipped.
        /// </summary>
        private Control CreateControl(ControlInfo controlinfo, JSON_Interpreter minfo)
        {
            // One of the two creation branches below assigns this. The early return for an unknown
            // name means every later line sees a created control.
            Control control = null;
            // Holds the result of the project lookup and is overwritten by the Windows Forms
            // lookup when that lookup is needed. After the branches it names the type that was
            // actually instantiated.
            Type ctype = null;

            // Types from this assembly are searched first and matched by simple name only. So a
            // project class that shares its name with a Windows Forms control is created instead
            // of that control. When several project types share the name, the first one reflection
            // returns is used. The type found must be a Control with a public parameterless
            // constructor, otherwise the creation or the cast throws.
            ctype = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(t => t.Name == controlinfo.Type);
            // The type is not checked for being a Control before creation, so the constructor of
            // any project class with a matching name runs before the cast can fail.
            if (ctype != null)
            {
                // Creation runs the type's parameterless constructor, so anything that constructor
                // adds, including combo box items, is present before the JSON is applied. The item
                // branches below treat such items like items added by an earlier branch and
                // overwrite them by position.
                control = (Control)Activator.CreateInstance(ctype);
            }
            else
            {
                // This is only consulted when no project type matches. The name is prefixed with
                // the System.Windows.Forms namespace, so Type must be a bare class name such as
                // TextBox.
                ctype = WindowsFormsAssembly.GetType("System.Windows.Forms." + controlinfo.Type);
                // The single-argument Assembly.GetType returns null rather than throwing when no
                // type has that exact, case-sensitive full name. So a wrongly cased Type such as
                // textbox falls through to the null return.
                if (ctype != null)
                {
                    // The cast limits this path to real controls. A Windows Forms type that is
                    // only a component, such as ToolTip, is created but then fails the cast with
                    // InvalidCastException.
                    control = (Control)Activator.CreateInstance(ctype);
                }
                else
                {
                    // An unknown type name yields null rather than an exception, so callers must
                    // check for it.
                    return null;
                }
            }

            // Name is copied without any check, so two descriptions with the same Name give two
            // controls that share it. Nothing here keeps names unique.
            control.Name = controlinfo.Name;
            // A text containing "::" is treated as a translatable entry and handed to
            // LanguageManager. In this branch Text is never assigned directly, so what the control
            // shows comes only from LanguageManager. controlinfo.Text must not be null, or this
            // test throws.
            if (controlinfo.Text.Contains("::"))
            {
                // The whole Text, markers included, is passed to the Languages constructor. How it
                // is split into per-language parts is decided there, not here.
                LanguageManager.Languages lang = new LanguageManager.Languages(controlinfo.Text);
                // Registration is keyed by the control object together with the property name
                // "Text", which tells LanguageManager which property to write when it refreshes
                // this control.
                LanguageManager.Add(control, "Text", lang);
                // Every registration in this method is followed at once by a Refresh of the same
                // control or column, so that refresh covers the entry just added.
                LanguageManager.Refresh(control);
            }
            else
            {
                // Without the "::" marker the text is not registered with LanguageManager at all.
                // It is set once and kept as given.
                control.Text = controlinfo.Text;
            }

            // Only public properties are returned, so non-public members cannot be set from JSON.
            // A "Text" key among the properties is applied again in the loop below and replaces
            // the text set above.
            PropertyInfo[] controlPropertyInfos = control.GetType().GetProperties();
            // Values are read below only as JArray, as string or through ToString. A value of any
            // other runtime type is therefore handled through its text form.
            Dictionary<string, object> properties = controlinfo.Properties;
            // A description without Properties skips the whole loop, and the control is returned
            // with only its Name and Text set.
            if (controlPropertyInfos != null && properties != null)
            {
                // Properties are applied in the order the control's type reports them through
                // reflection, not in the order they appear in the JSON. Keys that match no public
                // property of the control are ignored without notice. Because Items, Codes,
                // TextSource, CodeSource and the range sources of one combo box can arrive in any
                // order, each of those branches fills the list by index. The first one to run
                // creates the items, and the later ones fill further fields of the same items. For
                // example, Items ["A","B"] and Codes [1,2] give two items, A with code 1 and B
                // with code 2, whichever is applied first. When two arrays differ in length, the
                // longer one appends items that carry only its own field. Items beyond the end of
                // a shorter array keep what they already had.
                foreach (var controlPropertyInfo in controlPropertyInfos)
                {
                    // A key takes part only when it equals a public property name, compared the
                    // way the dictionary compares its keys. So each special branch below reacts
                    // only when the control also exposes a property with that exact name, such as
                    // TextSource or Codes.
                    if (properties.ContainsKey(controlPropertyInfo.Name))
                    {
                        // v is the value exactly as stored in the description. Each branch below
                        // chooses how to read it, and none of them changes the dictionary.
                        var v = properties[controlPropertyInfo.Name];
                        // The Items and Codes tests for cComboBox come before every
                        // cTypeCodeComboBox branch, and the cTypeCodeComboBox branches come before
                        // the cComboBox TextSource and CodeSource ones. A control that is both
                        // types takes whichever matching branch comes first.
                        if (control is cComboBox && controlPropertyInfo.Name == "Items")
                        {
                            // The cast cannot fail, because the branch test has just checked the
                            // type.
                            cComboBox combo = (cComboBox)control;
                            // Array tokens become text through ToString. A string token gives its
                            // bare content without quotes, a number gives its digits, and a nested
                            // object or array gives its formatted JSON text.
                            JArray array = v as JArray;
                            // A JArray is the only shape that can fill several items at once. Any
                            // other value falls to the single-string case below.
                            if (array != null)
                            {

                                // With items already present, array entry i updates item i and
                                // entries past the current count are appended. With an empty list,
                                // one item is created per entry.
                                if (combo.Items.Count != 0)
                                {
                                    // i walks the array and is compared with the live Items count,
                                    // which grows as entries are appended, so every entry past the
                                    // last existing item is appended in order.
                                    int i = 0;
                                    // For two existing items and Items ["X","Y","Z"], items 0 and
                                    // 1 get the texts X and Y, and a third item with text Z is
                                    // appended.
                                    foreach (JToken item in array)
                                    {
                                        // Existing items are cast to cComboBoxItem. A plain string
                                        // item, as added by a single-string Items or Codes value,
                                        // makes this cast throw InvalidCastException.
                                        if (combo.Items.Count > i)
                                        {
                                            ((cComboBoxItem)(combo.Items[i])).Text = item.ToString();
                                        }
                                        else
                                        {
                                            // The appended item gets only Text. Its Code stays at
                                            // whatever a new cComboBoxItem holds until a Codes or
                                            // CodeSource entry for the same position arrives.
                                            cComboBoxItem ncci = new cComboBoxItem();
                                            ncci.Text = item.ToString();
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    // With an empty list nothing needs aligning, so each entry
                                    // becomes a new item at the end. For ["A","B"] the list
                                    // becomes A, B.
                                    foreach (JToken item in array)
                                    {
                                        cComboBoxItem cci = new cComboBoxItem();
                                        cci.Text = item.ToString();
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                // A single string instead of an array is added as one plain string
                                // item, not as a cComboBoxItem.
                                string value = v as string;
                                // A value that is neither an array nor a string, such as a bare
                                // number, fails both tests and leaves the list as it was.
                                if (value != null)
                                {
                                    // This plain string item has no Code. Any later branch that
                                    // updates this position by casting to cComboBoxItem throws on
                                    // it.
                                    combo.Items.Add(value);
                                }
                            }
                        } else if (control is cComboBox && controlPropertyInfo.Name == "Codes")
                        {
                            cComboBox combo = (cComboBox)control;
                            // Codes keeps the raw text of the value. For an array this is
                            // Json.NET's formatted JSON text of the whole array, not a single
                            // code.
                            combo.Codes = v.ToString();
                            // Each code is read with int.Parse on the token's text. So 7 and "7"
                            // both give 7, while 7.5 or a word throws and stops creation of the
                            // whole control.
                            JArray array = v as JArray;
                            // Only a JArray is split into separate codes. A single string goes to
                            // the plain-item case below instead.
                            if (array != null)
                            {

                                // The same positional rule as Items applies. Code i goes to item
                                // i, and codes beyond the current count append items that carry a
                                // code but no text.
                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    foreach (JToken item in array)
                                    {
                                        // Only Code is replaced. A Text set earlier for this
                                        // position by Items or TextSource is kept, which is how
                                        // texts and codes from separate keys end up on the same
                                        // item.
                                        if (combo.Items.Count > i)
                                        {
                                            ((cComboBoxItem)(combo.Items[i])).Code = int.Parse(item.ToString());
                                        }
                                        else
                                        {
                                            // An appended item has no text yet, so until an Items
                                            // or TextSource entry for its position arrives, it
                                            // shows whatever an empty cComboBoxItem displays.
                                            cComboBoxItem ncci = new cComboBoxItem();
                                            ncci.Code = int.Parse(item.ToString());
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    // For Codes [3,5] on an empty list, two items are created with
                                    // codes 3 and 5 and no text.
                                    foreach (JToken item in array)
                                    {
                                        cComboBoxItem cci = new cComboBoxItem();
                                        cci.Code = int.Parse(item.ToString());
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                // A single string is not parsed as a code. "Codes": "5" adds one
                                // plain string item 5 and sets no Code on any item, although Codes
                                // itself still holds the text.
                                string value = v as string;
                                if (value != null)
                                {
                                    combo.Items.Add(value);
                                }
                            }
                            // This runs right after the codes are filled, so the list must hold at
                            // least one item here. An empty array, or a value that is neither an
                            // array nor a string, leaves the list empty, and this assignment then
                            // throws.
                            combo.SelectedIndex = 0;
                        }
                        else if (control is cTypeCodeComboBox && controlPropertyInfo.Name == "TextSource")
                        {
                            cTypeCodeComboBox combo = (cTypeCodeComboBox)control;
                            // The path is stored on the control before it is looked up, so it is
                            // kept even when it resolves to nothing and no item is added.
                            combo.TextSource = v.ToString();
                            // A source is a dotted path into minfo.Info. Every segment except the
                            // last is navigated, and the last segment (pe) names the field to
                            // read. With "Ranges.Text", info becomes the Ranges token and pe is
                            // "Text". A path without a dot leaves nothing to navigate, so info
                            // stays the root object and pe is the whole string.
                            var ts = v.ToString().Split('.');
                            // The last segment is taken before the array is shortened. For
                            // "Sensors.Ranges.Text", pe is "Text" and the path that is navigated
                            // becomes Sensors, Ranges.
                            var pe = ts[ts.Length - 1];
                            // Resizing to one element fewer drops exactly the last segment, which
                            // is already held in pe, so that segment is never used as an object
                            // key during navigation.
                            Array.Resize(ref ts, ts.Length - 1);
                            // minfo.Info is serialised into a new JObject for every source
                            // property. The tree is only read here, so each source resolves
                            // against the same data.
                            var jobject = JObject.FromObject(minfo.Info);
                            // The walk starts at the root object. As a JToken, info can end up as
                            // an object, an array, a plain value or null.
                            JToken info = jobject;
                            // Each segment is looked up as an object member, and a missing segment
                            // gives null. If more segments follow, the next lookup on null throws.
                            // A missing final segment just leaves info null, and then nothing is
                            // added below.
                            foreach (var path in ts)
                            {
                                // Each step uses the string indexer, which works only on objects.
                                // Reaching an array or a plain value before the last navigated
                                // segment makes the next step throw, so a path cannot select an
                                // array element by number.
                                info = info[path];
                            }
                            // Array shape: the path ends at an array of objects, and pe is read
                            // from each element. For "Ranges.Text" with Ranges =
                            // [{"Text":"a"},{"Text":"b"}], items 0 and 1 get the texts a and b.
                            JArray array = info as JArray;
                            // When the path ends at an array, pe is looked up on every element.
                            // When it ends at an object, the branch below reads pe as an array
                            // held inside that object.
                            if (array != null)
                            {

                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    // Elements are visited in array order, so element i of the
                                    // data always ends up at item i of the list.
                                    foreach (JToken item in array)
                                    {
                                        // Positions that already hold items are updated in place.
                                        // The count is read afresh on each pass, so items appended
                                        // in this same loop are never revisited.
                                        if (combo.Items.Count > i)
                                        {
                                            // Each element is indexed by pe, so elements must be
                                            // objects. A plain number or string in the array
                                            // throws here, while an object without pe leaves this
                                            // item's text as it was.
                                            if (item[pe] != null)
                                            {
                                                ((cTypeCodeComboBoxItem)(combo.Items[i])).Text = item[pe].ToString();
                                            }
                                        }
                                        else
                                        {
                                            // Items appended here are cTypeCodeComboBoxItem, which
                                            // is the class every other branch for this control
                                            // type casts existing items to.
                                            cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                            // An item is created even when the element lacks the
                                            // field. This keeps one item per element, so the list
                                            // stays aligned by index with the other sources of the
                                            // same combo box.
                                            if (item[pe] != null)
                                            {
                                                ncci.Text = item[pe].ToString();
                                            }
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    // On an empty list, Ranges = [{"Text":"a"},{"Other":1}] gives
                                    // two items. The first has the text a and the second has none,
                                    // and both positions are kept.
                                    foreach (JToken item in array)
                                    {
                                        cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                        if (item[pe] != null)
                                        {
                                            cci.Text = item[pe].ToString();
                                        }
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                // Object shape: the path ends at an object, and pe names an array
                                // of plain values inside it; each value is taken as it stands. For
                                // "Ranges.Text" with Ranges = {"Text":["a","b"]}, the result is
                                // the same two texts as the array shape. Any other kind of token
                                // leaves the list unchanged.
                                var jo = info as JObject;
                                // Reached for every token that is not an array, including null
                                // from a missing segment. The as test makes null and plain values
                                // skip filling.
                                if (jo != null)
                                {
                                    // The indexer returns null for a missing key, and the as test
                                    // also rejects an object or plain value stored under pe. Only
                                    // an actual array under pe fills items.
                                    array = jo[pe] as JArray;
                                    if (array != null)
                                    {
                                        if (combo.Items.Count != 0)
                                        {
                                            // The same in-place update and append rule as the
                                            // array shape, but here the entries are used whole
                                            // rather than read by field.
                                            int i = 0;
                                            foreach (JToken item in array)
                                            {
                                                if (combo.Items.Count > i)
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Text = item.ToString();
                                                }
                                                else
                                                {
                                                    // Each array entry is itself the text. An object
                                                    // entry would give its formatted JSON text rather
                                                    // than a field of it.
                                                    cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                                    ncci.Text = item.ToString();
                                                    combo.Items.Add(ncci);
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            foreach (JToken item in array)
                                            {
                                                cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                                cci.Text = item.ToString();
                                                combo.Items.Add(cci);
                                            }
                                        }
                                    }
                                }
                            }
                            // Tells the combo box to show each item's Text property. The string
                            // must match the property name on the item class.
                            combo.DisplayMember = "Text";
                        }
                        else if (control is cTypeCodeComboBox && controlPropertyInfo.Name == "CodeSource")
                        {
                            cTypeCodeComboBox combo = (cTypeCodeComboBox)control;
                            // The path is stored before lookup, as for TextSource, so CodeSource
                            // keeps it even when nothing is found.
                            combo.CodeSource = v.ToString();
                            // The path is split the same way as for texts. With "Ranges.Text" and
                            // "Ranges.Code", both sources walk to the same token and read
                            // different fields of each element, which pairs each text with its
                            // code.
                            var cs = v.ToString().Split('.');
                            var pe = cs[cs.Length - 1];
                            Array.Resize(ref cs, cs.Length - 1);
                            var jobject = JObject.FromObject(minfo.Info);
                            JToken info = jobject;
                            foreach (var code in cs)
                            {
                                // Navigation throws under the same conditions as for TextSource,
                                // namely on meeting an array or plain value before the last
                                // navigated segment.
                                info = info[code];
                            }
                            JArray array = info as JArray;
                            if (array != null)
                            {

                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    // Element i of the data updates item i, matching the order in
                                    // which a text source filled the same positions.
                                    foreach (JToken item in array)
                                    {
                                        if (combo.Items.Count > i)
                                        {
                                            // A field that is present but not an integer, such as
                                            // 1.5 or "abc", makes int.Parse throw and stops
                                            // creation of the whole control, even if other items
                                            // were already filled.
                                            if (item[pe] != null)
                                            {
                                                ((cTypeCodeComboBoxItem)(combo.Items[i])).Code = int.Parse(item[pe].ToString());
                                            }
                                        }
                                        else
                                        {
                                            cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                            // An element without the field still yields an item,
                                            // with Code left unset, so indices stay aligned with
                                            // the text source.
                                            if (item[pe] != null)
                                            {
                                                ncci.Code = int.Parse(item[pe].ToString());
                                            }
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    // For Ranges = [{"Code":4},{"Code":9}] and the source
                                    // "Ranges.Code" on an empty list, two items with codes 4 and 9
                                    // are created, ready for a text source to add their texts.
                                    foreach (JToken item in array)
                                    {
                                        cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                        if (item[pe] != null)
                                        {
                                            cci.Code = int.Parse(item[pe].ToString());
                                        }
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                // In the object shape each array entry is itself the code, so
                                // entries must be plain integers rather than objects.
                                var jo = info as JObject;
                                if (jo != null)
                                {
                                    // Only an array stored under pe is used. For Ranges =
                                    // {"Code":[4,9]} the result matches the array-shape example.
                                    array = jo[pe] as JArray;
                                    if (array != null)
                                    {
                                        if (combo.Items.Count != 0)
                                        {
                                            int i = 0;
                                            foreach (JToken item in array)
                                            {
                                                if (combo.Items.Count > i)
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Code = int.Parse(item.ToString());
                                                }
                                                else
                                                {
                                                    cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                                    // An appended item has no text until a text source
                                                    // or Items entry fills its position.
                                                    ncci.Code = int.Parse(item.ToString());
                                                    combo.Items.Add(ncci);
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            foreach (JToken item in array)
                                            {
                                                cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                                cci.Code = int.Parse(item.ToString());
                                                combo.Items.Add(cci);
                                            }
                                        }
                                    }
                                }
                            }
                            // Code is the item property used as the value of each entry.
                            combo.ValueMember = "Code";
                        }
                        else if (control is cTypeCodeComboBox && controlPropertyInfo.Name == "PhysicalSource")
                        {
                            cTypeCodeComboBox combo = (cTypeCodeComboBox)control;
                            // The path text is stored before navigation, and before it is known
                            // whether Min, Max or Unit exists there.
                            combo.PhysicalSource = v.ToString();
                            var ps = v.ToString().Split('.');
                            var pe = ps[ps.Length - 1];
                            Array.Resize(ref ps, ps.Length - 1);
                            var jobject = JObject.FromObject(minfo.Info);
                            JToken info = jobject;
                            foreach (var physical in ps)
                            {
                                // The same navigation rules and failure points apply as for the
                                // text and code sources.
                                info = info[physical];
                            }
                            // In the array shape only the field named by pe is copied, so one
                            // PhysicalSource written this way fills just Min, just Max or just
                            // Unit. A last segment other than those three still adds items for new
                            // elements, but leaves every field empty.
                            JArray array = info as JArray;
                            // In the array shape the last segment picks the field. "Ranges.Min"
                            // with Ranges = [{"Min":0},{"Min":5}] sets Physical.Min to 0 and 5 on
                            // items 0 and 1. The description holds only one PhysicalSource value,
                            // so Physical.Max and Unit stay as they were.
                            if (array != null)
                            {

                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    // Elements are matched to items by position, so a range for
                                    // element i always lands on item i, next to that item's text
                                    // and code.
                                    foreach (JToken item in array)
                                    {
                                        if (combo.Items.Count > i)
                                        {
                                            // Only Min, Max and Unit are recognised as the last
                                            // segment. Unit is copied as text, and Min and Max are
                                            // parsed as float.
                                            if (item[pe] != null)
                                            {
                                                // The comparison is exact and case-sensitive. A last
                                                // segment of min or MAX matches none of the three
                                                // and changes nothing on existing items.
                                                if(pe == "Min")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Physical.Min = float.Parse(item[pe].ToString());
                                                } else if (pe == "Max")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Physical.Max = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Unit")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Physical.Unit = item[pe].ToString();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                            if (item[pe] != null)
                                            {
                                                // Min and Max must parse as float. A non-numeric
                                                // entry throws, and the control is not created.
                                                if (pe == "Min")
                                                {
                                                    ncci.Physical.Min = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Max")
                                                {
                                                    ncci.Physical.Max = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Unit")
                                                {
                                                    ncci.Physical.Unit = item[pe].ToString();
                                                }
                                            }
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    // On an empty list one item is created per element, so the
                                    // list length follows the data even when only one field is
                                    // filled.
                                    foreach (JToken item in array)
                                    {
                                        cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                        if (item[pe] != null)
                                        {
                                            if (pe == "Min")
                                            {
                                                cci.Physical.Min = float.Parse(item[pe].ToString());
                                            }
                                            else if (pe == "Max")
                                            {
                                                cci.Physical.Max = float.Parse(item[pe].ToString());
                                            }
                                            else if (pe == "Unit")
                                            {
                                                cci.Physical.Unit = item[pe].ToString();
                                            }
                                        }
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                // Object shape for ranges: pe names an array of objects. Every
                                // element contributes whichever of Min, Max and Unit it carries,
                                // whatever pe itself is called. For "Ranges.Physical" with Ranges
                                // = {"Physical":[{"Min":0,"Max":10,"Unit":"V"}]}, item 0 gets 0,
                                // 10 and V. A key absent from an element leaves that field of the
                                // item as it was. This is the only shape in which one
                                // PhysicalSource fills all three fields.
                                var jo = info as JObject;
                                if (jo != null)
                                {
                                    // A missing value under pe, or one that is not an array,
                                    // leaves the list unchanged, just as for the text and code
                                    // sources.
                                    array = jo[pe] as JArray;
                                    if (array != null)
                                    {
                                        if (combo.Items.Count != 0)
                                        {
                                            int i = 0;
                                            // Element i of the array under pe fills item i,
                                            // updating in place while items exist and appending
                                            // once they run out.
                                            foreach (JToken item in array)
                                            {
                                                if (combo.Items.Count > i)
                                                {
                                                    // Each element must be an object, because the three
                                                    // keys are looked up on it by name. A plain number
                                                    // or string as an element throws here.
                                                    if(item["Min"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Physical.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    // Each of the three keys is tested on its own, so an
                                                    // element such as {"Max":10} updates only the
                                                    // maximum and leaves Min and Unit of that item
                                                    // untouched.
                                                    if (item["Max"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Physical.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                    // Unit is copied as text, so a number under Unit
                                                    // becomes its digits; for example, 5 becomes "5".
                                                    if (item["Unit"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Physical.Unit = item["Unit"].ToString();
                                                    }
                                                }
                                                else
                                                {
                                                    cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                                    // Appended items receive only the keys their element
                                                    // carries. The other fields keep the values of a new
                                                    // cTypeCodeComboBoxItem.
                                                    if (item["Min"] != null)
                                                    {
                                                        ncci.Physical.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    if (item["Max"] != null)
                                                    {
                                                        ncci.Physical.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                    if (item["Unit"] != null)
                                                    {
                                                        ncci.Physical.Unit = item["Unit"].ToString();
                                                    }
                                                    combo.Items.Add(ncci);
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            foreach (JToken item in array)
                                            {
                                                cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                                // On an empty list one item is created per element,
                                                // each filled from whichever of the three keys that
                                                // element has.
                                                if (item["Min"] != null)
                                                {
                                                    cci.Physical.Min = float.Parse(item["Min"].ToString());
                                                }
                                                if (item["Max"] != null)
                                                {
                                                    cci.Physical.Max = float.Parse(item["Max"].ToString());
                                                }
                                                if (item["Unit"] != null)
                                                {
                                                    cci.Physical.Unit = item["Unit"].ToString();
                                                }
                                                combo.Items.Add(cci);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (control is cTypeCodeComboBox && controlPropertyInfo.Name == "EngineeringSource")
                        {
                            // This uses the same two shapes as PhysicalSource, but Engineering has
                            // no Unit. Only Min and Max are copied, and a Unit key in the data is
                            // ignored.
                            cTypeCodeComboBox combo = (cTypeCodeComboBox)control;
                            // Kept on the control as written, before the path is resolved.
                            combo.EngineeringSource = v.ToString();
                            var es = v.ToString().Split('.');
                            var pe = es[es.Length - 1];
                            Array.Resize(ref es, es.Length - 1);
                            var jobject = JObject.FromObject(minfo.Info);
                            JToken info = jobject;
                            foreach (var engineering in es)
                            {
                                // Navigation follows the same object-only rule as every other
                                // source.
                                info = info[engineering];
                            }
                            JArray array = info as JArray;
                            if (array != null)
                            {

                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    // Elements are matched to items by position, as in the other
                                    // range branches.
                                    foreach (JToken item in array)
                                    {
                                        if (combo.Items.Count > i)
                                        {
                                            if (item[pe] != null)
                                            {
                                                // Only Min and Max are recognised. A last segment of
                                                // Unit finds the field on each element but matches
                                                // neither test, so existing items stay unchanged.
                                                if (pe == "Min")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Engineering.Min = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Max")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Engineering.Max = float.Parse(item[pe].ToString());
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // New items are still appended for elements past the
                                            // current count, even when pe matches neither Min nor
                                            // Max.
                                            cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                            if (item[pe] != null)
                                            {
                                                if (pe == "Min")
                                                {
                                                    ncci.Engineering.Min = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Max")
                                                {
                                                    ncci.Engineering.Max = float.Parse(item[pe].ToString());
                                                }
                                            }
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    foreach (JToken item in array)
                                    {
                                        cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                        if (item[pe] != null)
                                        {
                                            if (pe == "Min")
                                            {
                                                cci.Engineering.Min = float.Parse(item[pe].ToString());
                                            }
                                            else if (pe == "Max")
                                            {
                                                cci.Engineering.Max = float.Parse(item[pe].ToString());
                                            }
                                        }
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                var jo = info as JObject;
                                if (jo != null)
                                {
                                    // The object shape reads the fixed keys Min and Max from each
                                    // element of the array under pe, whatever pe is called.
                                    array = jo[pe] as JArray;
                                    if (array != null)
                                    {
                                        if (combo.Items.Count != 0)
                                        {
                                            int i = 0;
                                            foreach (JToken item in array)
                                            {
                                                if (combo.Items.Count > i)
                                                {
                                                    if (item["Min"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Engineering.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    // Min and Max are tested separately, so an element
                                                    // with only one of them changes only that limit.
                                                    if (item["Max"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Engineering.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                                    if (item["Min"] != null)
                                                    {
                                                        ncci.Engineering.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    if (item["Max"] != null)
                                                    {
                                                        ncci.Engineering.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                    combo.Items.Add(ncci);
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            // On an empty list, [{"Min":-1,"Max":1}] under pe
                                            // gives one item with Engineering limits -1 and 1.
                                            foreach (JToken item in array)
                                            {
                                                cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                                if (item["Min"] != null)
                                                {
                                                    cci.Engineering.Min = float.Parse(item["Min"].ToString());
                                                }
                                                if (item["Max"] != null)
                                                {
                                                    cci.Engineering.Max = float.Parse(item["Max"].ToString());
                                                }
                                                combo.Items.Add(cci);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (control is cTypeCodeComboBox && controlPropertyInfo.Name == "PercentSource")
                        {
                            // This uses the same path rules as EngineeringSource and fills
                            // Percent.Min and Percent.Max only.
                            cTypeCodeComboBox combo = (cTypeCodeComboBox)control;
                            // Stored as written, before lookup.
                            combo.PercentSource = v.ToString();
                            var ps = v.ToString().Split('.');
                            var pe = ps[ps.Length - 1];
                            Array.Resize(ref ps, ps.Length - 1);
                            var jobject = JObject.FromObject(minfo.Info);
                            JToken info = jobject;
                            foreach (var percent in ps)
                            {
                                // Navigation throws if it meets an array or plain value before
                                // reaching the token that holds pe.
                                info = info[percent];
                            }
                            JArray array = info as JArray;
                            if (array != null)
                            {

                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    foreach (JToken item in array)
                                    {
                                        if (combo.Items.Count > i)
                                        {
                                            if (item[pe] != null)
                                            {
                                                // For "Limits.Max" with Limits =
                                                // [{"Max":100},{"Max":50}], items 0 and 1 get
                                                // Percent.Max 100 and 50. Percent.Min stays as the
                                                // items already had it.
                                                if (pe == "Min")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Percent.Min = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Max")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Percent.Max = float.Parse(item[pe].ToString());
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                            if (item[pe] != null)
                                            {
                                                if (pe == "Min")
                                                {
                                                    ncci.Percent.Min = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Max")
                                                {
                                                    ncci.Percent.Max = float.Parse(item[pe].ToString());
                                                }
                                            }
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    // With an empty list, one item is created per element, whether
                                    // or not the element carries the field pe names.
                                    foreach (JToken item in array)
                                    {
                                        cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                        if (item[pe] != null)
                                        {
                                            if (pe == "Min")
                                            {
                                                cci.Percent.Min = float.Parse(item[pe].ToString());
                                            }
                                            else if (pe == "Max")
                                            {
                                                cci.Percent.Max = float.Parse(item[pe].ToString());
                                            }
                                        }
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                var jo = info as JObject;
                                if (jo != null)
                                {
                                    // Only an array under pe is read. Anything else leaves the
                                    // items as they were.
                                    array = jo[pe] as JArray;
                                    if (array != null)
                                    {
                                        if (combo.Items.Count != 0)
                                        {
                                            int i = 0;
                                            foreach (JToken item in array)
                                            {
                                                if (combo.Items.Count > i)
                                                {
                                                    // A key whose text does not parse as a float throws
                                                    // FormatException and stops creation of the control.
                                                    // A missing key is simply skipped.
                                                    if (item["Min"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Percent.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    if (item["Max"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Percent.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                                    if (item["Min"] != null)
                                                    {
                                                        ncci.Percent.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    if (item["Max"] != null)
                                                    {
                                                        ncci.Percent.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                    combo.Items.Add(ncci);
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            foreach (JToken item in array)
                                            {
                                                cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                                if (item["Min"] != null)
                                                {
                                                    cci.Percent.Min = float.Parse(item["Min"].ToString());
                                                }
                                                if (item["Max"] != null)
                                                {
                                                    cci.Percent.Max = float.Parse(item["Max"].ToString());
                                                }
                                                combo.Items.Add(cci);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (control is cTypeCodeComboBox && controlPropertyInfo.Name == "HexadecimalSource")
                        {
                            // This uses the same path rules as EngineeringSource. The limits go
                            // through float.Parse like the other ranges, so they must be written
                            // as ordinary decimal numbers, not as hex digits.
                            cTypeCodeComboBox combo = (cTypeCodeComboBox)control;
                            // Stored as written, before lookup.
                            combo.HexadecimalSource = v.ToString();
                            var hs = v.ToString().Split('.');
                            var pe = hs[hs.Length - 1];
                            Array.Resize(ref hs, hs.Length - 1);
                            var jobject = JObject.FromObject(minfo.Info);
                            JToken info = jobject;
                            foreach (var hexadecimal in hs)
                            {
                                // The same object-only navigation as the other sources. An array
                                // met before the final token throws.
                                info = info[hexadecimal];
                            }
                            JArray array = info as JArray;
                            if (array != null)
                            {

                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    foreach (JToken item in array)
                                    {
                                        if (combo.Items.Count > i)
                                        {
                                            if (item[pe] != null)
                                            {
                                                // float.Parse reads the token's text, so a value
                                                // written as "0x1F" or "FF" throws, while 31 or "31"
                                                // parses to 31.
                                                if (pe == "Min")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Hexadecimal.Min = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Max")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Hexadecimal.Max = float.Parse(item[pe].ToString());
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                            if (item[pe] != null)
                                            {
                                                if (pe == "Min")
                                                {
                                                    ncci.Hexadecimal.Min = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Max")
                                                {
                                                    ncci.Hexadecimal.Max = float.Parse(item[pe].ToString());
                                                }
                                            }
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    foreach (JToken item in array)
                                    {
                                        cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                        if (item[pe] != null)
                                        {
                                            if (pe == "Min")
                                            {
                                                cci.Hexadecimal.Min = float.Parse(item[pe].ToString());
                                            }
                                            else if (pe == "Max")
                                            {
                                                cci.Hexadecimal.Max = float.Parse(item[pe].ToString());
                                            }
                                        }
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                var jo = info as JObject;
                                if (jo != null)
                                {
                                    array = jo[pe] as JArray;
                                    if (array != null)
                                    {
                                        // The same in-place update and append rule as the other
                                        // object-shape range branches.
                                        if (combo.Items.Count != 0)
                                        {
                                            int i = 0;
                                            foreach (JToken item in array)
                                            {
                                                if (combo.Items.Count > i)
                                                {
                                                    // Min and Max are tested separately. An element
                                                    // without Min leaves the item's Hexadecimal.Min
                                                    // untouched.
                                                    if (item["Min"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Hexadecimal.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    if (item["Max"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Hexadecimal.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                                    if (item["Min"] != null)
                                                    {
                                                        ncci.Hexadecimal.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    if (item["Max"] != null)
                                                    {
                                                        ncci.Hexadecimal.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                    combo.Items.Add(ncci);
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            foreach (JToken item in array)
                                            {
                                                cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                                if (item["Min"] != null)
                                                {
                                                    cci.Hexadecimal.Min = float.Parse(item["Min"].ToString());
                                                }
                                                if (item["Max"] != null)
                                                {
                                                    cci.Hexadecimal.Max = float.Parse(item["Max"].ToString());
                                                }
                                                combo.Items.Add(cci);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (control is cTypeCodeComboBox && controlPropertyInfo.Name == "OhmSource")
                        {
                            // This uses the same path rules as EngineeringSource and fills Ohm.Min
                            // and Ohm.Max only.
                            cTypeCodeComboBox combo = (cTypeCodeComboBox)control;
                            // Stored as written, before lookup.
                            combo.OhmSource = v.ToString();
                            var os = v.ToString().Split('.');
                            var pe = os[os.Length - 1];
                            Array.Resize(ref os, os.Length - 1);
                            var jobject = JObject.FromObject(minfo.Info);
                            JToken info = jobject;
                            foreach (var ohm in os)
                            {
                                // Each segment must name a member of an object. Stepping into an
                                // array or plain value throws.
                                info = info[ohm];
                            }
                            JArray array = info as JArray;
                            if (array != null)
                            {

                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    foreach (JToken item in array)
                                    {
                                        if (combo.Items.Count > i)
                                        {
                                            if (item[pe] != null)
                                            {
                                                // For "R.Min" with R =
                                                // [{"Min":0},{"Min":10},{"Min":20}] and two existing
                                                // items, items 0 and 1 get Ohm.Min 0 and 10, and a
                                                // third item is appended with Ohm.Min 20.
                                                if (pe == "Min")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Ohm.Min = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Max")
                                                {
                                                    ((cTypeCodeComboBoxItem)(combo.Items[i])).Ohm.Max = float.Parse(item[pe].ToString());
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                            if (item[pe] != null)
                                            {
                                                if (pe == "Min")
                                                {
                                                    ncci.Ohm.Min = float.Parse(item[pe].ToString());
                                                }
                                                else if (pe == "Max")
                                                {
                                                    ncci.Ohm.Max = float.Parse(item[pe].ToString());
                                                }
                                            }
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    // On an empty list one item is created per element, keeping
                                    // positions aligned with any later text or code source.
                                    foreach (JToken item in array)
                                    {
                                        cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                        if (item[pe] != null)
                                        {
                                            if (pe == "Min")
                                            {
                                                cci.Ohm.Min = float.Parse(item[pe].ToString());
                                            }
                                            else if (pe == "Max")
                                            {
                                                cci.Ohm.Max = float.Parse(item[pe].ToString());
                                            }
                                        }
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                var jo = info as JObject;
                                if (jo != null)
                                {
                                    array = jo[pe] as JArray;
                                    if (array != null)
                                    {
                                        if (combo.Items.Count != 0)
                                        {
                                            int i = 0;
                                            foreach (JToken item in array)
                                            {
                                                if (combo.Items.Count > i)
                                                {
                                                    // Each element must be an object holding Min, Max or
                                                    // both. For [{"Min":0,"Max":1000}], item 0 gets the
                                                    // Ohm limits 0 and 1000.
                                                    if (item["Min"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Ohm.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    if (item["Max"] != null)
                                                    {
                                                        ((cTypeCodeComboBoxItem)(combo.Items[i])).Ohm.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    cTypeCodeComboBoxItem ncci = new cTypeCodeComboBoxItem();
                                                    if (item["Min"] != null)
                                                    {
                                                        ncci.Ohm.Min = float.Parse(item["Min"].ToString());
                                                    }
                                                    if (item["Max"] != null)
                                                    {
                                                        ncci.Ohm.Max = float.Parse(item["Max"].ToString());
                                                    }
                                                    combo.Items.Add(ncci);
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            foreach (JToken item in array)
                                            {
                                                cTypeCodeComboBoxItem cci = new cTypeCodeComboBoxItem();
                                                if (item["Min"] != null)
                                                {
                                                    cci.Ohm.Min = float.Parse(item["Min"].ToString());
                                                }
                                                if (item["Max"] != null)
                                                {
                                                    cci.Ohm.Max = float.Parse(item["Max"].ToString());
                                                }
                                                combo.Items.Add(cci);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (control is cComboBox && controlPropertyInfo.Name == "TextSource")
                        {
                            // This uses the same path rules and the same two shapes as the
                            // cTypeCodeComboBox TextSource branch, but produces cComboBoxItem
                            // entries.
                            cComboBox combo = (cComboBox)control;
                            // The path is stored as written, before navigation.
                            combo.TextSource = v.ToString();
                            var ts = v.ToString().Split('.');
                            var pe = ts[ts.Length - 1];
                            Array.Resize(ref ts, ts.Length - 1);
                            var jobject = JObject.FromObject(minfo.Info);
                            JToken info = jobject;
                            foreach (var path in ts)
                            {
                                // Segments are followed only as object keys, exactly as in the
                                // cTypeCodeComboBox source branches.
                                info = info[path];
                            }
                            JArray array = info as JArray;
                            if (array != null)
                            {

                                // Items already present, for example from Items or Codes, are
                                // updated by position rather than replaced.
                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    foreach (JToken item in array)
                                    {
                                        // Existing items are cast to cComboBoxItem, so a plain
                                        // string item at this position throws.
                                        if (combo.Items.Count > i)
                                        {
                                            if (item[pe] != null)
                                            {
                                                ((cComboBoxItem)(combo.Items[i])).Text = item[pe].ToString();
                                            }
                                        }
                                        else
                                        {
                                            cComboBoxItem ncci = new cComboBoxItem();
                                            if (item[pe] != null)
                                            {
                                                ncci.Text = item[pe].ToString();
                                            }
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    // On an empty list each element gives one item, with text only
                                    // where the element has the field pe names.
                                    foreach (JToken item in array)
                                    {
                                        cComboBoxItem cci = new cComboBoxItem();
                                        if (item[pe] != null)
                                        {
                                            cci.Text = item[pe].ToString();
                                        }
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                var jo = info as JObject;
                                if (jo != null)
                                {
                                    array = jo[pe] as JArray;
                                    if (array != null)
                                    {
                                        // The same positional update and append rule as the array
                                        // shape.
                                        if (combo.Items.Count != 0)
                                        {
                                            int i = 0;
                                            foreach (JToken item in array)
                                            {
                                                // In the object shape each entry is itself the text,
                                                // so {"Text":["On","Off"]} gives the items On and
                                                // Off.
                                                if (combo.Items.Count > i)
                                                {
                                                    ((cComboBoxItem)(combo.Items[i])).Text = item.ToString();
                                                }
                                                else
                                                {
                                                    cComboBoxItem ncci = new cComboBoxItem();
                                                    ncci.Text = item.ToString();
                                                    combo.Items.Add(ncci);
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            foreach (JToken item in array)
                                            {
                                                cComboBoxItem cci = new cComboBoxItem();
                                                cci.Text = item.ToString();
                                                combo.Items.Add(cci);
                                            }
                                        }
                                    }
                                }
                            }
                            // Shows each item's Text property in the list.
                            combo.DisplayMember = "Text";
                        }
                        else if (control is cComboBox && controlPropertyInfo.Name == "CodeSource")
                        {
                            // This uses the same path rules as the cTypeCodeComboBox CodeSource
                            // branch. Unlike Codes, a CodeSource sets no selected index, so the
                            // selection is left as it was.
                            cComboBox combo = (cComboBox)control;
                            // Stored as written, before lookup, so the path is kept even when it
                            // resolves to nothing.
                            combo.CodeSource = v.ToString();
                            var cs = v.ToString().Split('.');
                            var pe = cs[cs.Length - 1];
                            Array.Resize(ref cs, cs.Length - 1);
                            var jobject = JObject.FromObject(minfo.Info);
                            JToken info = jobject;
                            foreach (var code in cs)
                            {
                                // The same navigation as for TextSource, so a shared prefix leads
                                // both sources to the same elements.
                                info = info[code];
                            }
                            JArray array = info as JArray;
                            if (array != null)
                            {

                                if (combo.Items.Count != 0)
                                {
                                    int i = 0;
                                    foreach (JToken item in array)
                                    {
                                        if (combo.Items.Count > i)
                                        {
                                            // Only Code is changed. A text already at this
                                            // position from Items or TextSource is kept, which is
                                            // how separate text and code sources pair up.
                                            if (item[pe] != null)
                                            {
                                                ((cComboBoxItem)(combo.Items[i])).Code = int.Parse(item[pe].ToString());
                                            }
                                        }
                                        else
                                        {
                                            cComboBoxItem ncci = new cComboBoxItem();
                                            if (item[pe] != null)
                                            {
                                                ncci.Code = int.Parse(item[pe].ToString());
                                            }
                                            combo.Items.Add(ncci);
                                        }
                                        i++;
                                    }
                                }
                                else
                                {
                                    // On an empty list the items carry codes only. A text source
                                    // applied later fills their texts by position.
                                    foreach (JToken item in array)
                                    {
                                        cComboBoxItem cci = new cComboBoxItem();
                                        if (item[pe] != null)
                                        {
                                            cci.Code = int.Parse(item[pe].ToString());
                                        }
                                        combo.Items.Add(cci);
                                    }
                                }
                            }
                            else
                            {
                                var jo = info as JObject;
                                if (jo != null)
                                {
                                    array = jo[pe] as JArray;
                                    if (array != null)
                                    {
                                        if (combo.Items.Count != 0)
                                        {
                                            int i = 0;
                                            foreach (JToken item in array)
                                            {
                                                // Each entry is itself the code and goes through
                                                // int.Parse, so an entry like "2" works but 2.5
                                                // throws.
                                                if (combo.Items.Count > i)
                                                {
                                                    ((cComboBoxItem)(combo.Items[i])).Code = int.Parse(item.ToString());
                                                }
                                                else
                                                {
                                                    cComboBoxItem ncci = new cComboBoxItem();
                                                    ncci.Code = int.Parse(item.ToString());
                                                    combo.Items.Add(ncci);
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            foreach (JToken item in array)
                                            {
                                                cComboBoxItem cci = new cComboBoxItem();
                                                cci.Code = int.Parse(item.ToString());
                                                combo.Items.Add(cci);
                                            }
                                        }
                                    }
                                }
                            }
                            // Code is the item property used as the value of each entry.
                            combo.ValueMember = "Code";
                        }
                        else if (control is cNumericUpDown && controlPropertyInfo.Name == "Minimum")
                        {
                            ((cNumericUpDown)control).Minimum = decimal.Parse(v.ToString());
                        }
                        else if (control is cNumericUpDown && controlPropertyInfo.Name == "Maximum")
                        {
                            ((cNumericUpDown)control).Maximum = decimal.Parse(v.ToString());
                        }
                        else
                        {
                            // Every property not handled by a branch above ends up here. Read-only
                            // properties are skipped, and so is any value that ConvertValue
                            // returns as null.
                            if (controlPropertyInfo.CanWrite)
                            {
                                // ConvertValue gets the raw value and the property's declared
                                // type. A non-null result that does not fit that type makes
                                // SetValue throw ArgumentException.
                                object value = ConvertValue(v, controlPropertyInfo.PropertyType);
                                if (value != null)
                                {
                                    // Any exception thrown by the property setter reaches the
                                    // caller wrapped in TargetInvocationException, and creation of
                                    // the control stops there.
                                    controlPropertyInfo.SetValue(control, value, null);
                                    // The converted value is assigned before the "::" test, so the
                                    // property first receives the raw string and LanguageManager
                                    // is registered afterwards. The test uses ToString, so it also
                                    // applies to the text form of values that are not strings.
                                    if (value.ToString().Contains("::"))
                                    {
                                        // Tool-tip texts are registered like any other property.
                                        // In addition, the form's IOToolTip is handed to the
                                        // control through a public _ToolTip property when it has
                                        // one. A ToolTipText without "::" is set, but never gets
                                        // IOToolTip assigned here.
                                        if (controlPropertyInfo.Name == "ToolTipText")
                                        {
                                            // The full tool-tip string, markers included, is
                                            // registered under the name ToolTipText, in the same
                                            // way Text is handled before the loop.
                                            LanguageManager.Languages lang = new LanguageManager.Languages(value.ToString());
                                            LanguageManager.Add(control, controlPropertyInfo.Name, lang);
                                            LanguageManager.Refresh(control);
                                            // The property is looked up by name because the
                                            // control types vary. A control without a public
                                            // _ToolTip property is left as it is.
                                            PropertyInfo _toolTip = control.GetType().GetProperty("_ToolTip");
                                            if (_toolTip != null)
                                            {
                                                // Every control that exposes _ToolTip gets the
                                                // form's IOToolTip reference, so all such controls
                                                // created here share one tool-tip object.
                                                _toolTip.SetValue(control, IOToolTip, null);
                                            }
                                        }
                                        else
                                        {
                                            // The as cast gives null for controls that are not
                                            // cListView. Those controls go to the general
                                            // registration below, even when their property is
                                            // called ColumnsHeaders.
                                            cListView lv = control as cListView;
                                            // ColumnsHeaders is a comma-separated list with one
                                            // entry per column, and each entry is registered on
                                            // its column rather than on the list view. The "::"
                                            // test looks at the whole string, so every part is
                                            // registered even if it has no "::" of its own. A
                                            // comma inside one entry splits it in two.
                                            if (lv != null && controlPropertyInfo.Name == "ColumnsHeaders")
                                            {
                                                // Split keeps empty parts and surrounding spaces.
                                                // "A::x, B::y" gives "A::x" and " B::y", and
                                                // "A::x,,B::y" gives three parts, with an empty part
                                                // taking column 1.
                                                string[] columns = value.ToString().Split(',');
                                                // i pairs part i with column i. With three parts for
                                                // a two-column list, the third part throws
                                                // ArgumentOutOfRangeException after the first two
                                                // columns are already registered.
                                                int i = 0;
                                                foreach (string column in columns){
                                                    LanguageManager.Languages lang = new LanguageManager.Languages(column);
                                                    // lv.Columns must already hold at least as many
                                                    // columns as there are parts. One part too many
                                                    // makes this index throw.
                                                    LanguageManager.Add(lv.Columns[i], "Text", lang);
                                                    // Each column is refreshed right after its own
                                                    // registration, so columns before a failing part
                                                    // already show their registered text.
                                                    LanguageManager.Refresh(lv.Columns[i]);
                                                    i++;
                                                }
                                            }
                                            else
                                            {
                                                // Any other property with a "::" value is registered
                                                // under its own property name.
                                                LanguageManager.Languages lang = new LanguageManager.Languages(value.ToString());
                                                // Registration uses the property's own name, so
                                                // LanguageManager later writes the same property
                                                // that SetValue has just set.
                                                LanguageManager.Add(control, controlPropertyInfo.Name, lang);
                                                LanguageManager.Refresh(control);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The control is returned without a parent. Properties that ConvertValue gave null for
            // keep their default values.
            return control;
        }
    }
}
