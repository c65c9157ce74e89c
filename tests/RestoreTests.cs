/*
 * Exercises the Restore window against zips made by a real run of the Backup window. Backed builds
 * such a zip with the QSL images copied beside it. Run sets every option box, starts the restore,
 * waits until the window disposes itself and returns the final status text. The tests cover
 * default texts, refusals, restoring into another data folder along with the ini updates,
 * selective restore of configuration and custom awards, and closing while the restore is running.
 */
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;
using Xunit;

namespace BackupRestore.Tests
{
    public class RestoreTests
    {
        // The zip made by the Backup window, QSL images beside it
        static Site Backed()
        {
            var site = new Site();
            Backup form = site.Backup();
            Ui.Get<CheckBox>(form, "optOttimizzaDB").Checked = false;
            // QslImage is ticked so q.jpg lands beside the zip, where a later restore finds it.
            Ui.Get<CheckBox>(form, "optQslImage").Checked = true;
            // The backup disposes its own window when done; the wait is bounded at 30 seconds.
            Ui.Run(form, () => Ui.Click(form, "btnStart"), 30);
            Assert.True(File.Exists(site.Zip));
            return site;
        }

        // Ticks only the named boxes, starts the restore and waits for its end; returns the last status
        static string Run(Site site, string dataFolder, params string[] ticked)
        {
            Restore form = site.Restore(dataFolder);
            foreach (string box in new[] { "optQslImage", "chkRestoreConfigurazione", "chkRestoreDB", "chkRestoreCustomAwards", "chkRestoreMyManager" })
            {
                // Every box is set, not just the ticked ones, so defaults and choices saved by
                // earlier windows cannot leak into the run.
                Ui.Get<CheckBox>(form, box).Checked = System.Array.IndexOf(ticked, box) >= 0;
            }
            Label status = Ui.Get<Label>(form, "label1");
            // A successful restore shows no message box and closes its window, allowing up to 60
            // seconds.
            Assert.Empty(Ui.Run(form, () => Ui.Click(form, "btnStart"), 60));
            Assert.True(form.IsDisposed);
            return status.Text;
        }

        [Fact]
        public void OpensWithZipDataFolderAndEnglishTextsWithoutSettings()
        {
            var site = new Site();
            using (Restore form = site.Restore(site.Data))
            {
                Assert.Equal(site.Zip, Ui.Get<TextBox>(form, "txtPath").Text);
                // txtPathDB shows the parent of the data folder passed in, not the FilesDataBase
                // folder itself.
                Assert.Equal(Path.Combine(site.Root, "data"), Ui.Get<TextBox>(form, "txtPathDB").Text);
                Assert.Equal("Select backup file", Ui.Get<Label>(form, "labelPath").Text);
                Assert.Equal("Start", Ui.Get<Button>(form, "btnStart").Text);
                Assert.True(Ui.Get<CheckBox>(form, "chkRestoreDB").Checked);
                Assert.True(Ui.Get<CheckBox>(form, "chkRestoreConfigurazione").Checked);
                Assert.False(Ui.Get<CheckBox>(form, "chkRestoreMyManager").Checked);
            }
        }

        [Fact]
        public void StartRefusesMissingZipOrNoOption()
        {
            var site = new Site();
            Restore form = site.Restore(site.Data);
            // No zip exists yet, so Start is refused before the options are checked.
            Assert.Equal(new[] { "The backup file does not exist" }, Ui.Run(form, () => Ui.Click(form, "btnStart"), 0));
            Assert.True(Ui.Get<Button>(form, "btnStart").Enabled);
            form.Dispose();

            // An empty file passes the existence check, which is enough to reach the option check.
            File.WriteAllText(site.Zip, "");
            form = site.Restore(site.Data);
            Ui.Get<CheckBox>(form, "chkRestoreDB").Checked = false;
            Ui.Get<CheckBox>(form, "chkRestoreConfigurazione").Checked = false;
            Assert.Equal(new[] { "Select at least one item to restore" }, Ui.Run(form, () => Ui.Click(form, "btnStart"), 0));
            Assert.True(Ui.Get<Button>(form, "btnStart").Enabled);
            form.Dispose();
            // Refusals must store no options in the ini.
            Assert.Null(site.Ini("RestoreDB"));
        }

        [Fact]
        public void RestoresDatabaseAndImagesIntoAnotherDataFolder()
        {
            Site site = Backed();
            string other = Path.Combine(site.Root, "other");
            // The data folder is given as other/FilesDataBase: the data files go there and the
            // images go to QslImage beside it.
            Assert.Equal("Restore completed", Run(site, Path.Combine(other, "FilesDataBase"), "chkRestoreDB", "optQslImage"));
            Assert.Equal("db", File.ReadAllText(Path.Combine(other, "FilesDataBase", "DB_LOG.MDB")));
            Assert.Equal("lotw", File.ReadAllText(Path.Combine(other, "FilesDataBase", "LoTWchk.txt")));
            Assert.Equal("eqsl", File.ReadAllText(Path.Combine(other, "FilesDataBase", "eQSLchk.txt")));
            Assert.True(File.Exists(Path.Combine(other, "QslImage", "q.jpg")));
            // Ini paths are expected with backslashes whatever the host separator is, so the
            // expected values are built by hand.
            Assert.Equal(other + "\\FilesDataBase\\DB_LOG.MDB", site.Ini("MainDBPath"));
            // After a database restore, LastLogUsed is cleared and Riavviare is set to 1.
            Assert.Equal("", site.Ini("LastLogUsed"));
            Assert.Equal("1", site.Ini("Riavviare"));
            Assert.Equal(other + "\\QslImage", site.Ini("QslImagePath"));

            // The options chosen come back in the next window
            using (Restore next = site.Restore(site.Data))
            {
                Assert.True(Ui.Get<CheckBox>(next, "chkRestoreDB").Checked);
                Assert.True(Ui.Get<CheckBox>(next, "optQslImage").Checked);
                // Configuration was unticked in this run, so it comes back unticked.
                Assert.False(Ui.Get<CheckBox>(next, "chkRestoreConfigurazione").Checked);
            }
        }

        [Fact]
        public void ConfigurationAndCustomAwardsRestoreOnlyTheirFiles()
        {
            Site site = Backed();
            using (ZipFile zip = ZipFile.Read(site.Zip))
            {
                // An entry pointing outside the target folder is added; the restore must not write
                // x.ini into the root.
                zip.AddEntry("../x.ini", "outside");
                zip.Save();
            }
            // Files are changed after the backup, so each check shows whether the restore replaced
            // them.
            foreach (string file in new[] { "satlist.txt", "FilesDataBase/MyManager.mdb", "FilesAward/a.txt", "MyAward/m.txt" })
            {
                site.Write(site.Program, file, "changed");
            }
            site.Write(site.Data, "DB_LOG.MDB", "changed");

            // A configuration restore brings back satlist.txt only; MyManager.mdb, the database
            // and the awards keep their changed text.
            Run(site, site.Data, "chkRestoreConfigurazione");
            Assert.Equal("sat", File.ReadAllText(Path.Combine(site.Program, "satlist.txt")));
            Assert.Equal("changed", File.ReadAllText(Path.Combine(site.Program, "FilesDataBase", "MyManager.mdb")));
            Assert.Equal("changed", File.ReadAllText(Path.Combine(site.Data, "DB_LOG.MDB")));
            Assert.Equal("changed", File.ReadAllText(Path.Combine(site.Program, "FilesAward", "a.txt")));
            Assert.False(File.Exists(Path.Combine(site.Root, "x.ini")));

            // A custom awards restore brings back both FilesAward and MyAward but leaves
            // MyManager.mdb alone.
            Run(site, site.Data, "chkRestoreCustomAwards");
            Assert.Equal("a", File.ReadAllText(Path.Combine(site.Program, "FilesAward", "a.txt")));
            Assert.Equal("m", File.ReadAllText(Path.Combine(site.Program, "MyAward", "m.txt")));
            Assert.Equal("changed", File.ReadAllText(Path.Combine(site.Program, "FilesDataBase", "MyManager.mdb")));
        }

        [Fact]
        public void ClosingWhileWorkingAsksFirst()
        {
            Site site = Backed();
            Restore form = site.Restore(site.Data);
            Label status = Ui.Get<Label>(form, "label1");
            // Three seconds let the restore get under way before the close request.
            Ui.Run(form, () => Ui.Click(form, "btnStart"), 3);
            // Answering No lets the restore run on; the window still disposes itself once done, so
            // the final status reads Restore completed.
            var boxes = Ui.Run(form, form.Close, 60, DialogResult.No);
            Assert.Equal(new[] { "The restore is still running. Close anyway?" }, boxes);
            Assert.True(form.IsDisposed);
            Assert.Equal("Restore completed", status.Text);
        }
    }
}
