using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvaTro.Tests
{
    /// <summary>
    /// Runs test bodies on one UI thread with a message loop, as the program runs its forms, in the
    /// output folder that is the program's working folder.
    /// </summary>
    static class Ui
    {
        static Control marshal;

        static Ui()
        {
            // CodeBase, not Location: xunit runs a shadow copy of this assembly.
            Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(typeof(Ui).Assembly.CodeBase).LocalPath);
            // The UI thread must not touch this class's statics while this constructor runs.
            // A display that cannot be opened fails every test at once instead of leaving them
            // waiting for a UI thread that has ended.
            var ready = new ManualResetEvent(false);
            Control created = null;
            Exception failed = null;
            var thread = new Thread(() =>
            {
                try { created = new Control(); created.CreateControl(); }
                catch (Exception e) { failed = e; }
                ready.Set();
                if (failed == null) Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            if (failed != null) ExceptionDispatchInfo.Capture(failed).Throw();
            marshal = created;
        }

        public static void Run(Action body)
        {
            Exception error = null;
            marshal.Invoke(new Action(() => { try { body(); } catch (Exception e) { error = e; } }));
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Pumps messages until the condition holds; false after the time-out.</summary>
        public static bool Until(Func<bool> condition, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static void Wait(int ms) { Until(() => false, ms); }

        public static T Field<T>(object owner, string name)
        {
            Type t = owner as Type ?? owner.GetType();
            FieldInfo f = null;
            for (; f == null && t != null; t = t.BaseType)
                f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return (T)f.GetValue(owner is Type ? null : owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            MethodInfo m = null;
            for (Type t = owner.GetType(); m == null && t != null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
            return m.Invoke(owner, args);
        }

        /// <summary>
        /// True when the control lies wholly within each of its parents up to top, whose scrolled
        /// area counts: a user can see it and click it.
        /// </summary>
        public static bool Inside(Control control, Control top)
        {
            for (Control c = control; c != top; c = c.Parent)
                if (!(c.Parent == top ? top.DisplayRectangle : c.Parent.ClientRectangle).Contains(c.Bounds)) return false;
            return true;
        }

        public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T t && (match == null || match(t))) return t;
                T inner = Find(c, match);
                if (inner != null) return inner;
            }
            return null;
        }
    }
}
