using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENVILIN.Tests
{
    // Runs every test on one UI thread and answers the program's modal message boxes, file
    // dialogs and forms with a timer, as a user would.
    public sealed class Ui : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private static Control host;

        public readonly List<string> Messages = new List<string>();
        private readonly Queue<string> files = new Queue<string>();
        private readonly Dictionary<Type, Action<Form>> handlers = new Dictionary<Type, Action<Form>>();
        private readonly HashSet<Form> handled = new HashSet<Form>();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };

        private Ui()
        {
            timer.Tick += Answer;
            timer.Start();
        }

        public static void Run(Action<Ui> body)
        {
            if (host == null)
            {
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    host = new Control();
                    host.CreateControl();
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
            Exception error = null;
            host.Invoke((Action)(() =>
            {
                var ui = new Ui();
                try { body(ui); }
                catch (Exception e) { error = e; }
                finally
                {
                    ui.Dispose();
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
                }
            }));
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        // Answers the next file dialog with this path.
        public Ui File(string path) { files.Enqueue(path); return this; }

        // Acts on a form of this type once it is open.
        public Ui On<T>(Action<T> action) where T : Form { handlers[typeof(T)] = f => action((T)f); return this; }

        private void Answer(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || handled.Contains(form)) continue;
                string type = form.GetType().Name;
                if (type == "MessageBoxForm")
                {
                    Messages.Add((string)form.GetType().GetField("msgbox_text", Any).GetValue(form));
                    form.Close();
                }
                else if (type == "DialogForm" && files.Count > 0)
                {
                    handled.Add(form);
                    object dialog = form.GetType().GetField("owner", Any).GetValue(form);
                    var name = (ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(dialog);
                    var button = (Button)typeof(FileDialog).GetField("openSaveButton", Any).GetValue(dialog);
                    name.Text = files.Dequeue();
                    form.BeginInvoke((Action)button.PerformClick);
                }
                else if (handlers.TryGetValue(form.GetType(), out Action<Form> handler))
                {
                    handled.Add(form);
                    form.BeginInvoke((Action)(() => handler(form)));
                }
            }
        }

        // Lets the message loop run for a while, so timers tick and dialogs are answered.
        public static void Pump(int milliseconds)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(10); }
        }

        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        public static void Click(Control parent, string name) => Find<Button>(parent, name).PerformClick();

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
