using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quatania.CADInterfaceMgd;
using Quatania.GenericDatoMgd;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PQTests
{
    /// <summary>
    /// A copy of the shipped scenario in a temp folder, the sample drawing opened in the CAD
    /// stand-in, and a timer that drives the forms the plug-in opens.
    /// </summary>
    static class Fixture
    {
        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        static readonly string Root = FindRoot();

        /// <summary>
        /// Walks up from the test binaries' folder to the first ancestor that contains a scenario
        /// folder; the scenario files and the sample drawing are then found under that ancestor.
        /// </summary>
        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "scenario")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>Copies the scenario, opens the sample drawing and queues the command-line answers.</summary>
        public static string NewScenario(string input = "")
        {
            // A new GUID on each call keeps the copies made by different tests apart.
            string dir = Path.Combine(Path.GetTempPath(), "pqtest-" + Guid.NewGuid().ToString("N"));
            foreach (var sub in new[] { "PropertySet", "QuantitySet" })
            {
                Directory.CreateDirectory(Path.Combine(dir, sub));
                foreach (var f in Directory.GetFiles(Path.Combine(Root, "scenario", "Default", sub)))
                    File.Copy(f, Path.Combine(dir, sub, Path.GetFileName(f)));
            }
            // Opening replaces CadDrawing.Current, so entities added by an earlier test do not
            // carry over.
            CadDrawing.Open(Path.Combine(Root, "host", "PQHost", "sample", "drawing.json"));
            Console.SetIn(new StringReader(input));
            return dir;
        }

        /// <summary>
        /// Handles should be hexadecimal, because CadDrawing.Add parses every handle in base 16 to
        /// pick the next one. The extra arguments are (group code, value) pairs, so their count
        /// must be even. They are appended after the CD_BIM entries and fall in that application's
        /// block unless a pair has code 1001. For example, AddSolid("A", 1, 1000, "x") gives [1001
        /// CD_BIM], [1070 1], [1040 2.0], [1000 x].
        /// </summary>
        public static IEntityIDMgd AddSolid(string handle, int type, params object[] xdata)
        {
            var ent = new IEntityIDMgd { Handle = handle };
            ent.XData.AddRange(new[] { new object[] { 1001, "CD_BIM" }, new object[] { 1070, type }, new object[] { 1040, 2.0 } });
            for (int i = 0; i < xdata.Length; i += 2)
                ent.XData.Add(new[] { xdata[i], xdata[i + 1] });
            CadDrawing.Current.Entities.Add(ent);
            return ent;
        }

        /// <summary>The values of the entity's entries for that application, after its 1001 entry.</summary>
        public static List<object> XData(IEntityIDMgd ent, string app)
        {
            var data = new CADDatoArrayMgd();
            ent.GetXData(app, data);
            // Skip(1) drops the application-name entry. 1070 values come back as int, 1040 values
            // as double, and all others as string, which is null when the value is not a string.
            // An application the entity lacks gives an empty list.
            return data.Skip(1).Select(d => d.Tipo == 1070 ? d.GetIntero() : d.Tipo == 1040 ? d.GetDouble() : (object)d.GetStringa()).ToList();
        }

        public static List<object> XData(string handle, string app)
        {
            // The handle must name an entity of the current drawing.
            return XData(CadDrawing.Current.Find(handle), app);
        }

        public static List<IEntityIDMgd> Carriers()
        {
            // DrawEntity with kind 10020 creates LINE entities like these, on the layer given by
            // its 8 entry.
            return CadDrawing.Current.Entities.Where(e => e.Type == "LINE" && e.Layer == "CD-RISERVATO").ToList();
        }

        /// <summary>
        /// Calls the entry point while a timer drives its forms: each new form gets the next step,
        /// and each message box is answered Yes after its text is kept. Returns the messages.
        /// </summary>
        public static List<string> Run(Action call, params Action<Form>[] steps)
        {
            var messages = new List<string>();
            var errors = new List<string>();
            var queue = new Queue<Action<Form>>(steps);
            var handled = new HashSet<Form>();
            var clock = Stopwatch.StartNew();
            // A Windows Forms timer ticks on the UI thread's message loop, so it keeps firing
            // inside the modal loops of the forms the call opens.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The last visible form in OpenForms is taken as the one the user would be facing.
                var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null)
                    return;
                if (top.GetType().Name == "MessageBoxForm")
                {
                    // The text comes from the message box form's private msgbox_text field, read
                    // by reflection. Setting DialogResult closes the modal box.
                    messages.Add((string)top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(top));
                    top.DialogResult = DialogResult.Yes;
                }
                else if (clock.Elapsed.TotalSeconds > 30)
                {
                    // Thirty seconds after Run starts, whatever form is on top is recorded and
                    // cancelled, so a form that gets no step cannot hang the test.
                    errors.Add("timeout on " + top.Text);
                    top.DialogResult = DialogResult.Cancel;
                }
                else if (!handled.Contains(top) && queue.Count > 0)
                {
                    // Run outside the tick, so the timer goes on answering the step's own dialogs.
                    handled.Add(top);
                    // Each form gets at most one step, and steps go to forms in the order the
                    // forms first come up on top. Forms beyond the last step stay open until the
                    // timeout.
                    var step = queue.Dequeue();
                    top.BeginInvoke((Action)(() =>
                    {
                        // A failing step is recorded and its form cancelled, so the call can
                        // return.
                        try { step(top); }
                        catch (Exception ex) { errors.Add(ex.ToString()); top.DialogResult = DialogResult.Cancel; }
                    }));
                }
            };
            timer.Start();
            // The timer is disposed even when the call throws; in that case the exception
            // propagates and the errors are not asserted.
            try { call(); }
            finally { timer.Dispose(); }
            // Timeouts and step exceptions fail the test here, after the call has returned.
            Assert.Empty(errors);
            return messages;
        }

        public static T Get<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too. Single throws unless exactly one control has that
            // name, and the cast throws if that control is not a T.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        public static void SelectSet(Form form, string name)
        {
            var tv = Get<TreeView>(form, "tv");
            // Only children of the root nodes are searched, and the first one whose text matches
            // exactly is selected.
            tv.SelectedNode = tv.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => n.Text == name);
        }

        public static DataGridViewRow Row(Form form, string field)
        {
            // Picks the first row whose c_name cell holds exactly that text.
            return Get<DataGridView>(form, "dgv").Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["c_name"].Value == field);
        }

        public static void Edit(Form form, string field, string column, object value)
        {
            // Sets the cell's value directly rather than typing through the grid's editing
            // control.
            Row(form, field).Cells[column].Value = value;
        }
    }
}
