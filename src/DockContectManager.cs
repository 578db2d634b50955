/*
 * Keeps one lazily created manager that opens child panes in a docking panel and lists each pane
 * in a menu whose items bring their pane to front. Init must hand it the panel and the menu item
 * first; until then both OpenChildForm overloads return null. Each new pane is created by
 * reflection from the given type, then shown, styled, stored in a name-keyed dictionary and given
 * a menu entry. A FormClosed handler later undoes that registration. The second overload also ties
 * the pane to a shared module client and to a tree node and button, and updates their state when
 * the pane opens and closes.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
    class DockContectManager
    {
        /// <summary>
        /// Guards only the creation of the single instance.
        /// </summary>
        private static readonly Object _lock = new Object();
        private static DockContectManager _instance;

        private DockPanel _dockpanel = null;
        private ToolStripMenuItem _dockcontect_tsmi = null;
        /// <summary>
        /// Open panes by name, so a name has at most one entry. An entry is removed when its pane
        /// closes, or when a disposed pane is found on the next open of that name.
        /// </summary>
        private Dictionary<string, DockContent> _dockcontect = new Dictionary<string, DockContent>();


        private DockContectManager(){ }
        ~DockContectManager(){ }

        /// <summary>
        /// Creates the instance on first access under the lock, so concurrent first calls share one
        /// object.
        /// </summary>
        public static DockContectManager Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = new DockContectManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Must run before any OpenChildForm call. It only stores the two references and can be
        /// called again to replace them.
        /// </summary>
        public static void Init( DockPanel dp , ToolStripMenuItem tsmi )
        {
            Instance._dockpanel = dp;
            Instance._dockcontect_tsmi = tsmi;
        }

        /// <summary>
        /// Returns the new pane. Returns null when Init has not run, or when a live pane of that
        /// name already exists; in that case the existing pane is brought to front instead.
        /// </summary>
        public static DockContent OpenChildForm(Type ftype,string fname,DockState state)
        {
            if (Instance._dockpanel == null || Instance._dockcontect_tsmi == null) return null;

            // 指定された名前のフォームが既に存在するかチェック
            if (Instance._dockcontect.ContainsKey(fname))
            {
                DockContent existingForm = Instance._dockcontect[fname];
                // フォームが破棄されている場合は、辞書から削除して新しいフォームを作成
                if (existingForm.IsDisposed)
                {
                    Instance._dockcontect.Remove(fname);
                    // Once the stale entry is gone, the recursive call takes the create path, so
                    // it recurses once at most.
                    return OpenChildForm(ftype, fname, state);
                }
                existingForm.Activate();
                return null;
            }
            
            // 新しい子フォームを作成
            DockContent newForm = (DockContent)Activator.CreateInstance(ftype);
            newForm.Name = fname;
            newForm.TabText = fname;
            newForm.Show(Instance._dockpanel, state);

            // 作成したフォームにスタイルを適用
            StyleManager.ApplyFont(newForm);
            StyleManager.ApplyForeColor(newForm);
            StyleManager.ApplyBackColor(newForm);

            // 辞書にフォームを登録
            Instance._dockcontect[fname] = newForm;

            ToolStripMenuItem ChildFormtsmi = new ToolStripMenuItem(fname ?? "");
            ChildFormtsmi.Tag = newForm;
            // The handler reads the pane from Tag at click time instead of capturing it.
            ChildFormtsmi.Click += (s, e) => { ((DockContent)((System.Windows.Forms.ToolStripMenuItem)s).Tag).Activate();  };

            // Interface and DetailForm panes lose their close button. Only Interface entries go to
            // the top of the menu; every other kind is appended. Only these three kinds register
            // their tab and menu text with LanguageManager.
            if (newForm is Interface)
            {
                newForm.CloseButton = false;
                newForm.CloseButtonVisible = false;
                Instance._dockcontect_tsmi.DropDownItems.Insert(0, ChildFormtsmi);

                LanguageManager.Add(newForm, "TabText", new LanguageManager.Languages { en = fname, _default = fname });
                LanguageManager.Add(ChildFormtsmi, "Text", new LanguageManager.Languages { en = fname ?? "", _default = fname ?? "" });
                LanguageManager.Refresh(newForm);
                LanguageManager.Refresh(ChildFormtsmi);
            }
            else if (newForm is DetailForm)
            {
                newForm.CloseButton = false;
                newForm.CloseButtonVisible = false;
                // Publishes the new pane through DetailForm.Instance, replacing any earlier one.
                DetailForm.Instance = (DetailForm)newForm;
                Instance._dockcontect_tsmi.DropDownItems.Add(ChildFormtsmi);

                LanguageManager.Add(newForm, "TabText", new LanguageManager.Languages { en = fname, _default = fname });
                LanguageManager.Add(ChildFormtsmi, "Text", new LanguageManager.Languages { en = fname ?? "", _default = fname ?? "" });
                LanguageManager.Refresh(newForm);
                LanguageManager.Refresh(ChildFormtsmi);
            }
            else if (newForm is Style)
            {
                Instance._dockcontect_tsmi.DropDownItems.Add(ChildFormtsmi);

                LanguageManager.Add(newForm, "TabText", new LanguageManager.Languages { en = fname, _default = fname });
                LanguageManager.Add(ChildFormtsmi, "Text", new LanguageManager.Languages { en = fname ?? "", _default = fname ?? "" });
                LanguageManager.Refresh(newForm);
                LanguageManager.Refresh(ChildFormtsmi);
            }
            else
            {
                Instance._dockcontect_tsmi.DropDownItems.Add(ChildFormtsmi);
            }

            // On close, removes the language entries, the dictionary entry and the menu item, so
            // the same name can be opened again.
            newForm.FormClosed += (s, e) => {
                LanguageManager.Remove(newForm);
                LanguageManager.Remove(ChildFormtsmi);

                // 辞書からフォームを削除
                Instance._dockcontect.Remove(fname);

                Instance._dockcontect_tsmi.DropDownItems.Remove(ChildFormtsmi);
            };
            return newForm;
        }

        /// <summary>
        /// Variant for panes backed by a module client and a tree node. Only IOForm and
        /// CommandLineForm are built; any other type is disposed and null is returned. cbtn must be
        /// non-null, because its state is set before the type is known. imgl is optional and only
        /// swaps the button image when given.
        /// </summary>
        public static DockContent OpenChildForm(Type ftype, string fname, DockState state, TCPClientNoBlock tcpclient, cTreeNode ctn, cButton cbtn , ImageList imgl = null)
        {
            if (Instance._dockpanel == null || Instance._dockcontect_tsmi == null) return null;

            // 指定された名前のフォームが既に存在するかチェック
            if (Instance._dockcontect.ContainsKey(fname))
            {
                DockContent existingForm = Instance._dockcontect[fname];
                // フォームが破棄されている場合は、辞書から削除して新しいフォームを作成
                if (existingForm.IsDisposed)
                {
                    Instance._dockcontect.Remove(fname);
                    // The retry passes every argument through unchanged, including the optional
                    // image list.
                    return OpenChildForm(ftype, fname, state, tcpclient, ctn, cbtn, imgl);
                }
                existingForm.Activate(); 
                return null;
            }

            // Marks the button as active (image 4 and ClickStatus 1) before the type check; the
            // final branch reverts both.
            if (imgl != null)
            {
                cbtn.BackgroundImage = imgl.Images[4];
            }

            cbtn.ClickStatus = 1;
            DockContent newForm = (DockContent)Activator.CreateInstance(ftype);
            newForm.Name = fname;
            newForm.TabText = fname;
            // The client is shared between panes. UsingCount counts its users, Connect runs only
            // if it is not yet connected, and the close handler closes it when the count falls
            // back to 0.
            if (newForm is IOForm)
            {
                (newForm as IOForm).ModuleClient = tcpclient;
                (newForm as IOForm).ModuleClient.UsingCount++;
                if (!(newForm as IOForm).ModuleClient.Is_Connect) (newForm as IOForm).ModuleClient.Connect();
                (newForm as IOForm).Info = ctn.Info;
                newForm.Show(Instance._dockpanel, state);
                
                // 作成したフォームにスタイルを適用
                StyleManager.ApplyFont(newForm);
                StyleManager.ApplyForeColor(newForm);
                StyleManager.ApplyBackColor(newForm);
                
                // Marks this node's pane as open; the close handler clears the flag before
                // scanning siblings.
                ctn.Opened = true;
                // 辞書にフォームを登録
                Instance._dockcontect[fname] = newForm;

                ToolStripMenuItem ChildFormtsmi = new ToolStripMenuItem(fname ?? "");
                ChildFormtsmi.Tag = newForm;
                ChildFormtsmi.Click += (s, e) => { ((DockContent)((System.Windows.Forms.ToolStripMenuItem)s).Tag).Activate(); };
                LanguageManager.Add(ChildFormtsmi, "Text", new LanguageManager.Languages { en = fname ?? "", _default = fname ?? "" });
                LanguageManager.Refresh(ChildFormtsmi);
                Instance._dockcontect_tsmi.DropDownItems.Add(ChildFormtsmi);
                // The node keeps its menu item in Tag.
                ctn.Tag = ChildFormtsmi;

                newForm.FormClosed += (s, e) => {
                    LanguageManager.Remove(ChildFormtsmi);
                    ctn.Opened = false;
                    // Resets the button only when no sibling under the node's parent, this node
                    // included, is still open. With siblings A, B, C and only B open, the loop
                    // stops at B; with none open it reaches C and resets. A node without a parent
                    // leaves the button unchanged.
                    if (ctn.Parent != null)
                    {
                        foreach (cTreeNode c in ctn.Parent.Nodes)
                        {
                            if (c.Opened) break;
                            if (c == ctn.Parent.Nodes[ctn.Parent.Nodes.Count - 1])
                            {
                                if (cbtn != null && imgl != null)
                                {
                                    cbtn.BackgroundImage = imgl.Images[0];
                                }
                                cbtn.ClickStatus = 0;
                            }
                        }
                    }

                    // 辞書からフォームを削除
                    Instance._dockcontect.Remove(fname);
                    Instance._dockcontect_tsmi.DropDownItems.Remove(ChildFormtsmi);
                    (newForm as IOForm).ModuleClient.UsingCount--;
                    // With two panes on one client the count is 2; the first close leaves 1, and
                    // the second close brings it to 0 and closes the client.
                    if ((newForm as IOForm).ModuleClient.UsingCount == 0) (newForm as IOForm).ModuleClient.Close();
                };
                return newForm;
            }
            else if (newForm is CommandLineForm)
            {
                (newForm as CommandLineForm).ModuleClient = tcpclient;
                (newForm as CommandLineForm).ModuleClient.UsingCount++;
                if (!(newForm as CommandLineForm).ModuleClient.Is_Connect) (newForm as CommandLineForm).ModuleClient.Connect();
                newForm.Show(Instance._dockpanel, state);
                
                // 作成したフォームにスタイルを適用
                StyleManager.ApplyFont(newForm);
                StyleManager.ApplyForeColor(newForm);
                StyleManager.ApplyBackColor(newForm);
                
                // 辞書にフォームを登録
                Instance._dockcontect[fname] = newForm;

                ToolStripMenuItem ChildFormtsmi = new ToolStripMenuItem(fname ?? "");
                ChildFormtsmi.Tag = newForm;
                ChildFormtsmi.Click += (s, e) => { ((DockContent)((System.Windows.Forms.ToolStripMenuItem)s).Tag).Activate(); };
                LanguageManager.Add(ChildFormtsmi, "Text", new LanguageManager.Languages { en = fname ?? "", _default = fname ?? "" });
                LanguageManager.Refresh(ChildFormtsmi);
                Instance._dockcontect_tsmi.DropDownItems.Add(ChildFormtsmi);

                newForm.FormClosed += (s, e) => {
                    LanguageManager.Remove(ChildFormtsmi);
                    // Here the scan covers the node's own children, not its siblings. The button
                    // is reset when none of them is open, or at once when the node has no
                    // children. A null ctn skips the reset entirely.
                    if (ctn != null)
                    {
                        if (ctn.Nodes.Count > 0)
                        {
                            foreach (cTreeNode c in ctn.Nodes)
                            {
                                if (c.Opened) break;
                                if (c == ctn.Nodes[ctn.Nodes.Count - 1])
                                {
                                    if (cbtn != null && imgl != null)
                                    {
                                        cbtn.BackgroundImage = imgl.Images[0];
                                    }
                                    cbtn.ClickStatus = 0;
                                }
                            }
                        }
                        else
                        {
                            if (cbtn != null && imgl != null)
                            {
                                cbtn.BackgroundImage = imgl.Images[0];
                            }
                            cbtn.ClickStatus = 0;
                        }
                    }
                    // 辞書からフォームを削除
                    Instance._dockcontect.Remove(fname);
                    Instance._dockcontect_tsmi.DropDownItems.Remove(ChildFormtsmi);
                    (newForm as CommandLineForm).ModuleClient.UsingCount--;
                    if ((newForm as CommandLineForm).ModuleClient.UsingCount == 0) (newForm as CommandLineForm).ModuleClient.Close();
                };
                return newForm;
            }
            else
            {
                // Any other pane type is not built: the form is released and the button put back.
                newForm.Dispose();
                if (imgl != null)
                {
                    cbtn.BackgroundImage = imgl.Images[0];
                }
                cbtn.ClickStatus = 0;
                return null;
            }
        }

       
    }
}
