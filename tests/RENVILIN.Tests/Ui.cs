using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Ivi.Visa;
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
            GlobalSettings.SelectedPM = GlobalSettings.SelectedVT = "";
            GlobalSettings.LinkStatus = false;
            GlobalSettings.Session = null;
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
                    handled.Add(form);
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

        // Opens the main window as the program starts it.
        public static MAIN_Form Main()
        {
            var main = new MAIN_Form();
            main.Show();
            return main;
        }

        // Setting > Interface Setting, filled in and connected as a user does it.
        public void Connect(MAIN_Form main, string resource, string pm, string vt)
        {
            On<Interface_Form>(f =>
            {
                Find<TextBox>(f, "Resource_textBox").Text = resource;
                Find<ComboBox>(f, "PM_comboBox").SelectedItem = pm;
                Find<ComboBox>(f, "VT_comboBox").SelectedItem = vt;
                Click(f, "CONNECT_Button");
                if (f.Visible) f.Close();
            });
            ((ToolStripMenuItem)main.MainMenuStrip.Items[0]).DropDownItems[0].PerformClick();
        }

        // The main window after two default steps were loaded into the simulated tester.
        public MAIN_Form LoadTwoSteps(string resource)
        {
            var main = Main();
            Connect(main, resource, "4", "2");
            Click(main, "ADD_Button");
            Click(main, "ADD_Button");
            Click(main, "LOAD_Button");
            return main;
        }

        public static DataGridView Grid(MAIN_Form main) => Find<DataGridView>(main, "dataGridView1");

        // Edits one cell through the grid's editing control; false when validation refused it.
        public static bool Edit(DataGridView grid, int row, string column, string text)
        {
            grid.CurrentCell = grid.Rows[row].Cells[column];
            grid.BeginEdit(true);
            if (grid.EditingControl is ComboBox combo) combo.SelectedItem = text;
            else grid.EditingControl.Text = text;
            bool accepted = grid.EndEdit();
            if (!accepted) grid.CancelEdit();
            return accepted;
        }

        // Test Page is disabled until a complete Loading; its handler still tells why.
        public static void ClickTestPage(MAIN_Form main) =>
            typeof(MAIN_Form).GetMethod("TEST_button_Click", Any).Invoke(main, new object[] { null, EventArgs.Empty });

        public static string Cell(DataGridView grid, int row, string column) => grid.Rows[row].Cells[column].Value?.ToString() ?? "";

        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        public static void Click(Control parent, string name) => Find<Button>(parent, name).PerformClick();

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
            // Closed dialogs are disposed here, before Mono would finalize them.
            foreach (Form form in handled) form.Dispose();
        }
    }

    // A tester whose replies pass through a rewrite, given the last command written and the reply.
    public sealed class Rewritten : IMessageBasedSession, IMessageBasedRawIO
    {
        private readonly IMessageBasedSession tester;
        private readonly Func<string, string, string> rewrite;
        private string command = "";
        public Rewritten(IMessageBasedSession tester, Func<string, string, string> rewrite) { this.tester = tester; this.rewrite = rewrite; }
        public IMessageBasedRawIO RawIO => this;
        public void Write(string message) { command = message; tester.RawIO.Write(message); }
        public string ReadString() => rewrite(command, tester.RawIO.ReadString());
        public void Clear() => tester.Clear();
        public void Dispose() => tester.Dispose();
    }
}
