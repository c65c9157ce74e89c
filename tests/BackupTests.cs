/*
 * Drives the Backup window through its controls, on temporary folders built by Site, and uses
 * Ui.Run to pump messages so message boxes get answered and their texts can be checked. The tests
 * cover the default texts and the language key of BBLconfig.ini, refused destinations, and a full
 * backup with its zip contents, side copies and pruning of old zips. They also cover the digit
 * filter of the keep box and whether closing asks first and starts the logbook script. Each test
 * makes its own Site, so no test sees another's files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using Xunit;

namespace BackupRestore.Tests
{
    public class BackupTests
    {
        [Fact]
        public void OpensWithFolderFileAndEnglishTextsWithoutSettings()
        {
            // With no BBLconfig.ini the window falls back to English texts, the folder of the zip
            // path passed in, and that zip's file name.
            var site = new Site();
            using (Backup form = site.Backup())
            {
                Assert.Equal(site.Backups, Ui.Get<TextBox>(form, "txtPath").Text);
                Assert.Equal("BB_1.zip", Ui.Get<TextBox>(form, "txtBackupFile").Text);
                Assert.Equal("Backup folder", Ui.Get<Label>(form, "labelPath").Text);
                Assert.Equal("Start", Ui.Get<Button>(form, "btnStart").Text);
                Assert.Equal("backups (0 to keep them all)", Ui.Get<Label>(form, "lblTieniBackup2").Text);
                Assert.True(Ui.Get<CheckBox>(form, "optOttimizzaDB").Checked);
                Assert.False(Ui.Get<CheckBox>(form, "optQslImage").Checked);
            }
        }

        [Theory]
        [InlineData(0, "Avvia", "Cartella di backup")]
        [InlineData(1, "Start", "Backup folder")]
        [InlineData(2, "Iniciar", "Carpeta de copia")]
        [InlineData(3, "Starten", "Sicherungsordner")]
        [InlineData(4, "Démarrer", "Dossier de sauvegarde")]
        [InlineData(5, "Rozpocznij", "Folder kopii")]
        public void LanguageKeyPicksTheTexts(int language, string start, string folder)
        {
            var site = new Site();
            // The ini is written before the window is built, so its language key is in effect when
            // the texts are set; language 1 gives the same texts as having no ini at all.
            site.Write(site.Program, "BBLconfig.ini", "[MainConfiguration]\r\nlanguage = " + language + "\r\n");
            using (Backup form = site.Backup())
            {
                Assert.Equal(start, Ui.Get<Button>(form, "btnStart").Text);
                Assert.Equal(folder, Ui.Get<Label>(form, "labelPath").Text);
            }
        }

        [Fact]
        public void StartRefusesBadDestinations()
        {
            var site = new Site();
            // A FilesDatabase folder makes "other" look like a data folder, which the fourth case
            // expects to be refused.
            Directory.CreateDirectory(Path.Combine(site.Root, "other", "FilesDatabase"));
            string refused = "The backup cannot be saved in the program folder or in the data folder";
            // Each case expects exactly one message box. The first four are refused as program or
            // data folders, including the parent of the data folder.
            var cases = new[]
            {
                new { Folder = site.Program, File = "BB_1.zip", Message = refused },
                new { Folder = site.Data, File = "BB_1.zip", Message = refused },
                new { Folder = Path.Combine(site.Root, "data"), File = "BB_1.zip", Message = refused },
                new { Folder = Path.Combine(site.Root, "other"), File = "BB_1.zip", Message = refused },
                new { Folder = site.Backups, File = "a:b.zip", Message = "The backup file name is not valid" },
                new { Folder = site.Backups, File = " ", Message = "Enter the backup file name" },
                new { Folder = " ", File = "BB_1.zip", Message = "Select or enter the backup folder" },
            };
            foreach (var c in cases)
            {
                Backup form = site.Backup();
                Ui.Get<TextBox>(form, "txtPath").Text = c.Folder;
                Ui.Get<TextBox>(form, "txtBackupFile").Text = c.File;
                // Zero seconds means only the click runs: its message box is answered inside the
                // modal loop, and the window stays open afterwards.
                var boxes = Ui.Run(form, () => Ui.Click(form, "btnStart"), 0);
                Assert.Equal(new[] { c.Message }, boxes);
                // Start must be enabled again after a refusal so the user can retry.
                Assert.True(Ui.Get<Button>(form, "btnStart").Enabled);
                form.Dispose();
            }
            // Refused attempts must not record BackUpLast in the ini.
            Assert.Null(site.Ini("BackUpLast"));

            // An existing zip is overwritten only after a Yes
            File.WriteAllText(site.Zip, "old");
            Backup again = site.Backup();
            // Answering No to the overwrite question must leave the old zip in place and the
            // window open.
            var asked = Ui.Run(again, () => Ui.Click(again, "btnStart"), 0, DialogResult.No);
            Assert.Equal(new[] { "The backup file already exists. Do you want to overwrite it?" }, asked);
            Assert.True(Ui.Get<Button>(again, "btnStart").Enabled);
            again.Dispose();
            Assert.Equal("old", File.ReadAllText(site.Zip));
        }

        [Fact]
        public void BackupWritesZipCopiesOptimizesAndKeepsTheNewest()
        {
            var site = new Site();
            // Two BB_ zips older than the new one and an even older other.zip: with keep 2, only
            // BB_0a should go, because BB_1 and BB_0b are the two newest BB_ files and other.zip
            // is not counted despite being oldest.
            string oldest = site.Write(site.Backups, "BB_0a.zip", "");
            string older = site.Write(site.Backups, "BB_0b.zip", "");
            string other = site.Write(site.Backups, "other.zip", "");
            File.SetLastWriteTime(oldest, DateTime.Now.AddHours(-2));
            File.SetLastWriteTime(older, DateTime.Now.AddHours(-1));
            File.SetLastWriteTime(other, DateTime.Now.AddHours(-3));
            Backup form = site.Backup();
            // The label is taken before the run because the window is disposed at the end, and its
            // last text is still readable afterwards.
            Label status = Ui.Get<Label>(form, "label1");
            // With optQslImage ticked, QslImage is expected beside the zip rather than inside it.
            Ui.Get<CheckBox>(form, "optQslImage").Checked = true;
            Ui.Get<TextBox>(form, "txtTieniBackup").Text = "2";

            // Up to 30 seconds are allowed; a successful run raises no message box and disposes
            // the window itself.
            Assert.Empty(Ui.Run(form, () => Ui.Click(form, "btnStart"), 30));
            Assert.True(form.IsDisposed);
            Assert.Equal("Backup completed", status.Text);
            using (ZipFile zip = ZipFile.Read(site.Zip))
            {
                // Ordinal sorting puts capitalised names before eQSLchk.txt and satlist.txt.
                // FilesAward keeps only a.txt, not a.mdb, and QslEmail keeps only keep.txt out of
                // its six files.
                Assert.Equal(new[] { "BBLconfig.ini", "DB_LOG.MDB", "FilesAward/a.txt", "FilesDataBase/MyManager.mdb", "LoTWchk.txt",
                    "MyAward/", "MyAward/m.txt", "QslEmail/keep.txt", "QslTemplate/", "QslTemplate/t.txt", "eQSLchk.txt", "satlist.txt" },
                    zip.EntryFileNames.OrderBy(n => n, StringComparer.Ordinal));
            }
            foreach (string copy in new[] { "DB_LOG.MDB", "LoTWchk.txt", "satlist.txt", "QslImage/q.jpg" })
            {
                Assert.True(File.Exists(Path.Combine(site.Backups, copy)), copy);
            }
            // Optimizing must leave the database text unchanged and no DB_LOG2.MDB behind in the
            // data folder.
            Assert.Equal("db", File.ReadAllText(Path.Combine(site.Data, "DB_LOG.MDB")));
            Assert.False(File.Exists(Path.Combine(site.Data, "DB_LOG2.MDB")));
            Assert.Equal(new[] { "BB_0b.zip", "BB_1.zip", "other.zip" },
                Directory.GetFiles(site.Backups, "*.zip").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));

            // The options chosen come back in the next window
            Assert.Equal(site.Backups, site.Ini("BackUppath"));
            Assert.Equal("BB_1.zip", site.Ini("BackUpLast"));
            // BackUpOptimize is 1 because optOttimizzaDB stays ticked by default.
            Assert.Equal("1", site.Ini("BackUpOptimize"));
            using (Backup next = site.Backup())
            {
                Assert.True(Ui.Get<CheckBox>(next, "optQslImage").Checked);
                Assert.Equal("2", Ui.Get<TextBox>(next, "txtTieniBackup").Text);
            }
        }

        [Fact]
        public void KeepLastBoxTakesDigitsOnly()
        {
            using (Backup form = new Site().Backup())
            {
                // The handler is private, so it is found by reflection and called with a fresh
                // KeyPressEventArgs; Handled set to true means the key is refused.
                MethodInfo handler = typeof(Backup).GetMethod("txtTieniBackup_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
                Func<char, bool> refused = key =>
                {
                    var e = new KeyPressEventArgs(key);
                    handler.Invoke(form, new object[] { Ui.Get<TextBox>(form, "txtTieniBackup"), e });
                    return e.Handled;
                };
                Assert.True(refused('a'));
                Assert.False(refused('7'));
                // Backspace must pass so digits can be deleted.
                Assert.False(refused('\b'));
            }
        }

        [Fact]
        public void ClosingAsksFirstAndStartsTheLogbook()
        {
            var site = new Site();
            // Normal asks before closing and starts the logbook after closing, while NoStart, the
            // Site default, only closes the window.
            Backup form = site.Backup("Normal");
            Assert.Equal(new[] { "Close without making the backup?" }, Ui.Run(form, () => Ui.Click(form, "btnCancel"), 0, DialogResult.No));
            Assert.False(form.IsDisposed);
            // The second click gets the default Yes answer and closes the window.
            Ui.Run(form, () => Ui.Click(form, "btnCancel"), 5);
            Assert.True(form.IsDisposed);
            // The script only leaves the mark file, so its existence proves the logbook was
            // started. WaitFor gives the separate process time to run.
            Assert.True(WaitFor(site.Mark));

            // NoStart closes only the window
            site = new Site();
            form = site.Backup();
            Ui.Run(form, () => Ui.Click(form, "btnCancel"), 5);
            Assert.True(form.IsDisposed);
            Assert.False(WaitFor(site.Mark));

            // Restore, not working, closes without asking
            site = new Site();
            Restore restore = site.Restore(site.Data, "Normal");
            // A Restore that has not started shows no box at all and closes at once.
            Assert.Empty(Ui.Run(restore, () => Ui.Click(restore, "btnCancel"), 5));
            Assert.True(restore.IsDisposed);
            Assert.True(WaitFor(site.Mark));
        }

        /// <summary>
        /// Polls every 100 ms for at most 30 tries, about three seconds, and checks once more after
        /// the loop.
        /// </summary>
        static bool WaitFor(string path)
        {
            for (int i = 0; i < 30 && !File.Exists(path); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(path);
        }
    }
}
