/*
 * Shared test helpers. Site lays out a program folder, a data folder, a backup folder and a
 * logbook script under a fresh temporary folder, and builds Backup and Restore windows pointed at
 * them. Ui finds controls by name, clicks them, and runs a form with a timer that answers every
 * message box. Parallel test runs are disabled for the whole assembly, since Application.OpenForms
 * and the message loop are shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackupRestore.Tests
{
    // A program folder, a data folder and a backup folder, in a new temporary folder
    class Site
    {
        /// <summary>
        /// A new GUID in the name keeps each Site apart from every other Site and earlier run.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "br" + Guid.NewGuid().ToString("N"));
        public string Program => Path.Combine(Root, "prog");
        public string Data => Path.Combine(Root, "data", "FilesDataBase");
        public string Backups => Path.Combine(Root, "backups");
        public string Zip => Path.Combine(Backups, "BB_1.zip");
        // The logbook program: a script that leaves a mark when started
        public string Logbook => Path.Combine(Root, "logbook.sh");
        public string Mark => Path.Combine(Root, "started");

        public Site()
        {
            Write(Data, "DB_LOG.MDB", "db");
            Write(Data, "LoTWchk.txt", "lotw");
            Write(Data, "eQSLchk.txt", "eqsl");
            Write(Program, "satlist.txt", "sat");
            Write(Program, "FilesDataBase/MyManager.mdb", "mm");
            Write(Program, "QslTemplate/t.txt", "t");
            Write(Program, "MyAward/m.txt", "m");
            Write(Program, "FilesAward/a.txt", "a");
            Write(Program, "FilesAward/a.mdb", "a");
            // QslEmail holds one ordinary file and five that the backup is expected to leave out.
            foreach (string name in new[] { "keep.txt", "cover.jpg", "datiqsl.png", "qslbody.html", "datiqslswl.png", "qslbodyswl.html" })
            {
                Write(Program, "QslEmail/" + name, name);
            }
            Write(Program, "QslImage/q.jpg", "q");
            Directory.CreateDirectory(Backups);
            // The script must be made executable with chmod so it can be started directly as a
            // process; this needs sh and chmod on the host.
            Write(Root, "logbook.sh", "#!/bin/sh\ntouch '" + Mark + "'\n");
            Process.Start("chmod", "+x " + Logbook).WaitForExit();
        }

        public string Write(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// NoStart is the default so that closing a window in a test does not launch the logbook.
        /// </summary>
        public Backup Backup(string tipo = "NoStart") => new Backup(tipo, Data, Zip, Program, Logbook);

        public Restore Restore(string dataFolder, string tipo = "NoStart") => new Restore(tipo, dataFolder, Zip, Program, Logbook);

        // A key of BBLconfig.ini as the file holds it, null when missing
        public string Ini(string key)
        {
            string path = Path.Combine(Program, "BBLconfig.ini");
            // Matches only lines that begin with key= with no spaces and returns the rest; the
            // first match wins, so a line written as "language = 1" is not found.
            string line = File.Exists(path) ? File.ReadAllLines(path).FirstOrDefault(l => l.StartsWith(key + "=")) : null;
            return line?.Substring(key.Length + 1);
        }
    }

    static class Ui
    {
        /// <summary>
        /// Searches all nested controls and takes the first match; a name that is not found throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static T Get<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        public static void Click(Form form, string button) => Get<Button>(form, button).PerformClick();

        // Shows the form, does act and pumps messages until the form closes or the time runs out.
        // Each message box is answered with answer; its text is returned.
        public static List<string> Run(Form form, Action act, double seconds, DialogResult answer = DialogResult.Yes)
        {
            var boxes = new List<string>();
            var answered = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            // Every open form other than the tested one is taken as a message box; answered.Add
            // makes each one count once across ticks.
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form && answered.Add(f)).ToList())
                {
                    // The text is read from a private msgbox_text field when the box type has one,
                    // and from the form caption otherwise.
                    FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    boxes.Add(text != null ? (string)text.GetValue(box) : box.Text);
                    // Setting DialogResult closes the modal box with that answer.
                    box.DialogResult = answer;
                }
            };
            form.Show();
            // The timer starts before act, so boxes shown modally during the click are still
            // answered, because Windows Forms timers tick inside modal loops.
            timer.Start();
            act();
            Stopwatch watch = Stopwatch.StartNew();
            // With zero seconds the loop never runs, so only work done inside act is covered.
            while (!form.IsDisposed && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            timer.Dispose();
            return boxes;
        }
    }
}
