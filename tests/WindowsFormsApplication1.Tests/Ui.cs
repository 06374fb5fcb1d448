using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Windows Forms runs one window at a time here: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsFormsApplication1.Tests
{
    // Reaches the main window's private fields, handlers and methods as its own code does.
    static class Ui
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object o, string name) { return (T)o.GetType().GetField(name, All).GetValue(o); }

        public static void Set(object o, string name, object v) { o.GetType().GetField(name, All).SetValue(o, v); }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethods(All).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
        }

        // A handler raised as its control would raise it.
        public static void Raise(object o, string handler) { Call(o, handler, o, EventArgs.Empty); }

        public static string TempDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "dmx" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        public static int LE16(byte[] b, int at) { return b[at] | b[at + 1] << 8; }

        // Acts once on the first shown form that matches, from inside the modal loop that shows it (a dialog,
        // a MessageBox), as a user at the screen would.
        public static void OnForm(Func<Form, bool> match, Action<Form> act)
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && match(x));
                if (f == null) return;
                Application.Idle -= idle;
                act(f);
            };
            Application.Idle += idle;
        }

        public static void OnDialog<T>(Action<T> act) where T : Form { OnForm(f => f is T, f => act((T)f)); }

        // Answers the next MessageBox by closing it with the given result.
        public static void AnswerMessageBox(DialogResult result = DialogResult.OK)
        {
            OnForm(f => f.GetType().Name == "MessageBoxForm", f => { f.DialogResult = result; f.Close(); });
        }

        // The main window as the program starts it; shown, since Mono's ListView reports a selection only
        // once its handle exists. Dispose it (using); closing it ends with Parser.Kill(), the program's own process.
        public static 视觉编辑主界面 Window()
        {
            // Earlier tests' windows are finalized now, not while this one draws: libgdiplus deletes their fonts on the
            // finalizer thread, and a run once crashed there (a double free in GdipDeleteFont) while a later window drew.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            var w = new 视觉编辑主界面();
            w.Show();
            Application.DoEvents();
            return w;
        }
    }
}
