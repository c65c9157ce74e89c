/*
 * Backs up the log database and its companion files into a zip archive in a chosen folder, then
 * restarts the main program or closes. The constructor takes its defaults from the INI file in the
 * program folder and localizes the captions. btnStart_Click validates the destination, writes the
 * chosen options back to that INI, starts the timer that animates the progress bar, and runs
 * thrBackup on a background thread. thrBackup waits for the main process to exit, copies loose
 * files, builds the zip, can mirror the QSL image folder and compact the database, prunes older
 * archives and then exits or closes. The worker reports through Visualizza invoked on the UI
 * thread, and flagFine and flagChiudi tell the label and the closing handler whether the run
 * finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BackupRestore
{
    public partial class Backup : Form
    {
        #region "DllImport"
        /// <summary>
        /// Used only by LeggeFileIniBBLogger, which passes a 65535-character string as the output
        /// buffer and then reads back as many characters as the returned count.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(
            string lpApplicationName, string lpKeyName, string lpDefault,
            string lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Used only by ScriviFileIniBBlogger, which ignores the return value, so a failed write
        /// goes unreported.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName,
            string lpString, string lpFileName);

        #endregion

        /// <summary>
        /// The numeric values are what the Language key in the INI stores, and the constructor
        /// casts the parsed number straight to this enum. Renumbering a member therefore changes
        /// which resource set existing settings select.
        /// </summary>
        enum Lingua
        {
            ITALIANO = 0,
            ENGLISH = 1,
            ESPAÑOL = 2,
            DEUTSCH = 3,
            FRANÇAIS = 4,
            POLSKI = 5
        }

        /// <summary>
        /// Set once in the constructor and read by Localizza on every lookup, from both the UI
        /// thread and the worker thread.
        /// </summary>
        private Lingua MyLanguage;
        /// <summary>
        /// Database folder with one trailing backslash removed. It is the source of DB_LOG.MDB and
        /// the LoTW and eQSL check files, and it is where compaction takes place.
        /// </summary>
        string sPathDB;
        /// <summary>
        /// Seeded in the constructor from the directory of the path passed in, then replaced by
        /// txtPath when Start is pressed. It receives the loose copies, the zip and the QslImage
        /// mirror.
        /// </summary>
        string sDestinazione;
        /// <summary>
        /// Program folder with one trailing backslash removed. The INI path is built from it, so it
        /// must be set before any INI read or write; the constructor assigns it first for that
        /// reason.
        /// </summary>
        string sPathBB;
        string sPathEXE;
        /// <summary>
        /// In the constructor it holds the full path passed in; from Start onward it holds only the
        /// file name typed in txtBackupFile.
        /// </summary>
        string sFileBackup;
        string sPathQSLImage;
        /// <summary>
        /// The value "NoStart" stops sPathEXE from being relaunched, and it makes completion close
        /// only this form instead of exiting the application.
        /// </summary>
        string sTipo;
        /// <summary>
        /// Set only after a successful run, so that the closing handler skips its confirmation
        /// question.
        /// </summary>
        bool flagChiudi = false;
        /// <summary>
        /// Set just before the final success message, so that Visualizza turns the label green and
        /// hides the bar only for that message.
        /// </summary>
        bool flagFine = false;

        #region "ThreadEvents"
        private void btnStart_Click(object sender, EventArgs e)
        {
            try
            {
                // A blank path is skipped here so that the empty check below reports it. A path
                // that does not exist yet but can be created passes validation.
                if(!String.IsNullOrWhiteSpace(txtPath.Text) && !Directory.Exists(txtPath.Text))
                {
                    Directory.CreateDirectory(txtPath.Text);
                }
                sDestinazione = txtPath.Text;
                sFileBackup = txtBackupFile.Text;
                // Each failed check shows a localized message and returns before any setting is
                // written or the worker starts.
                if (String.IsNullOrWhiteSpace(sDestinazione))
                {
                    MessageBox.Show(Localizza("Backup2"), "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtPath.Focus();
                    return;
                }
                if (!Directory.Exists(sDestinazione))
                {
                    MessageBox.Show(Localizza("Backup3"), "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtPath.Focus();
                    return;
                }
                if (String.IsNullOrWhiteSpace(sFileBackup))
                {
                    MessageBox.Show(Localizza("Backup4"), "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtBackupFile.Focus();
                    return;
                }
                // Separators are rejected, so the file name cannot reach into a subfolder or
                // another drive.
                if (!IsValidFileName(sFileBackup))
                {
                    MessageBox.Show(Localizza("Backup5"), "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtBackupFile.Focus();
                    return;
                }
                // Non consentire il salvataggio su di una cartella che identifica anche il database di lavoro
                if (sPathBB.Equals(sDestinazione, StringComparison.CurrentCultureIgnoreCase))
                {
                    MessageBox.Show(Localizza("Backup6"), "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Besides the program folder, the database folder and its parent are rejected as a
                // destination.
                if (sPathDB.Equals(sDestinazione, StringComparison.CurrentCultureIgnoreCase) || Directory.GetParent(sPathDB).ToString().Equals(sDestinazione, StringComparison.CurrentCultureIgnoreCase))
                {
                    MessageBox.Show(Localizza("Backup6"), "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // A destination that already contains a FilesDatabase subfolder is refused with
                // the same message. sPathBB uses the same layout to hold MyManager.mdb.
                if (Directory.Exists(Path.Combine(sDestinazione, "FilesDatabase")))
                {
                    MessageBox.Show(Localizza("Backup6"), "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The path is built from the text boxes with a backslash. Answering anything but
                // Yes returns before the INI is written or the UI changes.
                if (File.Exists(txtPath.Text + "\\" + txtBackupFile.Text))
                {
                    if (MessageBox.Show(Localizza("Backup1"), "BBLogger", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }
                }
                // From here on both buttons are disabled. Only the worker's error path enables
                // them again.
                btnCancel.Enabled = false;
                btnStart.Enabled = false;
                label1.Visible = true;
                progressBar1.Visible = true;
                progressBar1.Minimum = 0;
                progressBar1.Maximum = 100;
                // Each tick adds one to pos, so at 100 ms the bar sweeps from 0 to 100 in about
                // ten seconds and starts over. It shows activity, not how much of the backup is
                // done.
                timer1.Interval = 100;
                timer1.Start();
                // The options are saved before the worker starts, so they persist even if the
                // backup fails. Checkboxes are stored as "1" or "0", the same convention the
                // constructor reads back.
                ScriviFileIniBBlogger("MainConfiguration", "BackUppath", sDestinazione);
                string sBackup = "0";
                if (optQslImage.Checked)
                {
                    sBackup = "1";
                }
                ScriviFileIniBBlogger("MainConfiguration", "BackUpQSLImage", sBackup);
                sBackup = "0";
                if (optOttimizzaDB.Checked)
                {
                    sBackup = "1";
                }
                ScriviFileIniBBlogger("MainConfiguration", "BackUpOptimize", sBackup);
                ScriviFileIniBBlogger("MainConfiguration", "BackUpLast", sFileBackup);
                sBackup = "0";
                // An empty box is stored as "0", which the label describes as keeping all backups.
                // txtTieniBackup_KeyPress lets through only digits and control keys typed into the
                // box.
                if (!String.IsNullOrWhiteSpace(txtTieniBackup.Text))
                {
                    sBackup = txtTieniBackup.Text;
                }
                ScriviFileIniBBlogger("MainConfiguration", "BackupTieniUltimi", sBackup);
                // The worker is a background thread, so it does not keep the process alive once
                // the application exits. This handler returns at once, and progress is shown
                // through Invoke calls from the worker.
                Thread t = new Thread(thrBackup);
                t.IsBackground = true;
                t.Start();
            }
            catch (Exception ex)
            {
                // Any exception thrown by the steps above is shown as its message, for example a
                // directory that cannot be created.
                MessageBox.Show(ex.Message, "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Chooses a resource set by MyLanguage and looks up the code in it. A language value that
        /// matches no case, or a lookup that throws, yields string.Empty. A key missing from the
        /// resource set yields null, because that is what ResourceManager.GetString returns.
        /// </summary>
        public string Localizza(string parResourceCode)
        {
            string sTesto = string.Empty;
            try
            {
                switch (MyLanguage)
                {
                    case Lingua.ITALIANO:
                        sTesto = My.Resources.ResourceIT.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.ENGLISH:
                        sTesto = My.Resources.ResourceEN.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.FRANÇAIS:
                        sTesto = My.Resources.ResourceFR.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.DEUTSCH:
                        sTesto = My.Resources.ResourceGE.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.ESPAÑOL:
                        sTesto = My.Resources.ResourceSP.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.POLSKI:
                        sTesto = My.Resources.ResourcePL.ResourceManager.GetString(parResourceCode);
                        break;
                }
            }
            catch
            {
            }
            return sTesto;
        }

        #endregion

        #region "Inizializzazione"
        /// <summary>
        /// destinazione is the full path of the backup file, and it is split into the folder and
        /// the file name. For example, "C:\Backups\Log_A.zip" gives txtPath "C:\Backups" and
        /// txtBackupFile "Log_A.zip". pathbb is trimmed before the first INI read because the INI
        /// path is built from it.
        /// </summary>
        public Backup(string tipo, string pathdb, string destinazione, string pathbb, string pathEXE)
        {
            InitializeComponent();
            sTipo = tipo;
            // Removing one trailing backslash turns "C:\BB\" into "C:\BB". The case-insensitive
            // folder comparisons in btnStart_Click and thrBackup rely on this form.
            if (pathbb.EndsWith("\\"))
            {
                sPathBB = pathbb.Substring(0, pathbb.Length - 1);
            }
            else
            {
                sPathBB = pathbb;
            }
            sPathQSLImage = LeggeFileIniBBLogger("MainConfiguration", "QslImagePath");
            if (String.IsNullOrWhiteSpace(sPathQSLImage))
            {
                sPathQSLImage = sPathBB + "\\QslImage";
            }
            string sLingua = LeggeFileIniBBLogger("MainConfiguration", "Language");
            if (String.IsNullOrWhiteSpace(sLingua))
            {
                MyLanguage = Lingua.ENGLISH;
            }
            else
            {
                // A non-numeric Language value makes int.Parse throw out of the constructor. A
                // number outside 0 to 5 is accepted, and every Localizza call then returns an
                // empty string.
                MyLanguage = (Lingua)int.Parse(sLingua);
            }
            optOttimizzaDB.Text = Localizza("Backup7");
            labelPath.Text = Localizza("Backup8");
            label2.Text = Localizza("Backup9");
            btnStart.Text = Localizza("Backup10");
            btnCancel.Text = Localizza("Backup11");
            lblTieniBackup.Text = Localizza("lblTieniBackup");
            lblTieniBackup2.Text = Localizza("lblTieniBackup2");

            sFileBackup = destinazione;

            sDestinazione = Path.GetDirectoryName(sFileBackup);
            // Path.GetDirectoryName keeps the backslash only for a root, such as "C:\". This trims
            // that to "C:", which matches the trimming done on the other paths.
            if (sDestinazione.EndsWith("\\"))
            {
                sDestinazione = sDestinazione.Substring(0, sDestinazione.Length - 1);
            }
            txtPath.Text = sDestinazione;
            txtBackupFile.Text = Path.GetFileName(sFileBackup);
            if (pathdb.EndsWith("\\"))
            {
                sPathDB = pathdb.Substring(0, pathdb.Length - 1);
            }
            else
            {
                sPathDB = pathdb;
            }
            sPathEXE = pathEXE;
            // The checkbox is unchecked unless a stored value exists and is not "0". Any other
            // text, even one that is not a number, checks it.
            optQslImage.Checked = false;
            string sBackup = LeggeFileIniBBLogger("MainConfiguration", "BackUpQSLImage");
            if (String.IsNullOrWhiteSpace(sBackup))
            {
                sBackup = "0";
            }
            if (sBackup != "0")
            {
                optQslImage.Checked = true;
            }
            // Optimization is the reverse default: it stays checked unless the stored value is
            // exactly "0".
            optOttimizzaDB.Checked = true;
            sBackup = LeggeFileIniBBLogger("MainConfiguration", "BackUpOptimize");
            if (String.IsNullOrWhiteSpace(sBackup))
            {
                sBackup = "1";
            }
            if (sBackup == "0")
            {
                optOttimizzaDB.Checked = false;
            }
            // The number of backups to keep defaults to "0" when the key is absent.
            sBackup = LeggeFileIniBBLogger("MainConfiguration", "BackupTieniUltimi");
            if (String.IsNullOrWhiteSpace(sBackup))
            {
                sBackup = "0";
            }
            txtTieniBackup.Text = sBackup;
        }

        /// <summary>
        /// The pattern requires at least one character and none of \ / : * ? " &lt; &gt; | CR or
        /// LF. For example, "log:1.zip" fails and "log_1.zip" passes. A null argument makes
        /// Regex.IsMatch throw, and the catch returns false.
        /// </summary>
        public bool IsValidFileName(string fileName)
        {
            string regex = @"^[^\\/:*?""<>|\r\n]+$";
            try
            {
                return System.Text.RegularExpressions.Regex.IsMatch(fileName, regex);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The default passed to the API is empty, so a missing key or section returns 0 characters
        /// and the method returns string.Empty. Exceptions are also turned into string.Empty. The
        /// value is read from sBuffer using the returned length.
        /// </summary>
        public string LeggeFileIniBBLogger(string LpAppName, string LpKeyName)
        {
            string ret = string.Empty;

            try
            {
                String sBuffer = new String('\0', 65535);
                string sDefaultFile = sPathBB + "\\BBLconfig.ini";
                int nsize = GetPrivateProfileString(LpAppName, LpKeyName, "", sBuffer,
                sBuffer.Length, sDefaultFile);
                if (nsize > 0)
                {
                    ret = sBuffer.Substring(0, nsize);
                }
            }
            catch { };
            return ret;
        }

        /// <summary>
        /// WritePrivateProfileString creates the file, section or key as needed. Any exception is
        /// swallowed, so callers never learn that a write failed.
        /// </summary>
        public void ScriviFileIniBBlogger(string LpAppName, string LpKeyName, string Value)
        {
            try
            {
                string sDefaultFile = sPathBB + "\\BBLconfig.ini";
                WritePrivateProfileString(LpAppName, LpKeyName, Value, sDefaultFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Close raises Backup_FormClosing. That handler asks for confirmation because flagChiudi
        /// is still false before a successful run.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Used with labelPath.Invoke to run Visualizza on the UI thread. All controls are created
        /// in InitializeComponent on that same thread, so any of them would do as the Invoke
        /// target.
        /// </summary>
        delegate void DisplayCountDelegate(string msg);

        /// <summary>
        /// Must run on the UI thread, which is why the worker calls it through Invoke. Error
        /// messages reach it while flagFine is false, so they keep the yellow background.
        /// </summary>
        private void Visualizza(string msg)
        {
            label1.Visible = true;
            if (flagFine)
            {
                label1.BackColor = Color.GreenYellow;
                progressBar1.Visible = false;
            }
            label1.Text = msg;
        }


        /// <summary>
        /// The dialog opens at the current txtPath. Cancelling it leaves the text box unchanged.
        /// </summary>
        private void btnSelectFolder_Click(object sender, EventArgs e)
        {
            using (var folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.Description = Localizza("Backup2");
                folderBrowserDialog.ShowNewFolderButton = true;
                folderBrowserDialog.SelectedPath = txtPath.Text;

                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    txtPath.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Control characters such as Backspace are allowed through. Any other key that is not a
        /// digit is swallowed by setting Handled.
        /// </summary>
        private void txtTieniBackup_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (Char.IsControl(e.KeyChar) || Char.IsDigit(e.KeyChar))
            {

            }
            else
            {
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Runs for Cancel, for the window's close box, for ChiudiForm and for Application.Exit,
        /// which raises FormClosing on open forms. Only before a successful run is the user asked,
        /// and answering No keeps the form open. After that, sPathEXE is restarted unless sTipo is
        /// "NoStart" or the file is missing, with a two-second wait cursor.
        /// </summary>
        private void Backup_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!flagChiudi)
            {
                if (MessageBox.Show(Localizza("Backup12"), "BBLogger Backup", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Rilancia automaticamente bblogger
            if (File.Exists(sPathEXE))
            {
                if (sTipo != "NoStart")
                {
                    Cursor.Current = Cursors.WaitCursor;
                    Process.Start(sPathEXE);
                    Thread.Sleep(2000);
                    Cursor.Current = Cursors.Default;
                }
            }

        }
        /// <summary>
        /// pos is static, so it is shared by every instance of the form. Value is set before the
        /// reset, so the bar shows 100 on one tick and 1 on the next, always within the bar's
        /// range.
        /// </summary>
        private void timer1_Tick_1(object sender, EventArgs e)
        {
            pos++;
            this.progressBar1.Value = pos;
            if (pos == 100)
            {
                pos = 0;
            }
        }

        #region "Backup"
        // Aggiornamento progress bar
        static int pos;

        // Completa Backup
        private void thrBackup()
        {
            try
            {
                // A one-second pause before any check or copy.
                Thread.Sleep(1000);
                // Il backup non può essere salvato nella cartella di BBLogger
                if (sPathBB.Equals(sDestinazione, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Stops the bar, shows the refusal message and starts sPathEXE again without
                    // copying anything. The buttons are left disabled.
                    timer1.Stop();
                    labelPath.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Backup6"));
                    // Rilancia programma
                    if (File.Exists(sPathEXE))
                    {
                        Process.Start(sPathEXE);
                    }
                    return;
                }
                // Aspetta Chiusura bblogger
                while (true)
                {
                    // Polls once a second until no process with that name is running, and shows
                    // the waiting message on each pass. Copying begins only after this loop ends,
                    // and it has no timeout.
                    if (Process.GetProcessesByName("BBLogger").Length == 0)
                    {
                        break;
                    }
                    labelPath.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Backup13"));
                    Thread.Sleep(1000);
                }
                Thread.Sleep(1000);

                labelPath.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Backup14"));
                Thread.Sleep(500);
                // Each file below is copied next to the zip when its source exists. Any earlier
                // copy is deleted first, and a missing source is skipped. DB_LOG.MDB and the LoTW
                // and eQSL files come from sPathDB; the rest come from sPathBB.
                string fileDestinazione = sDestinazione + "\\DB_LOG.MDB";
                string fileSorgente = sPathDB + "\\DB_LOG.MDB";
                if (File.Exists(fileSorgente))
                {
                    if (File.Exists(fileDestinazione))
                    {
                        File.Delete(fileDestinazione);
                    }
                    File.Copy(fileSorgente, fileDestinazione, true);
                }
                // Faccio un copia del file di incializzazione di BBlogger
                fileSorgente = sPathBB + "\\BBLconfig.ini";
                fileDestinazione = sDestinazione + "\\BBLconfig.ini";
                if (File.Exists(fileSorgente))
                {
                    if (File.Exists(fileDestinazione))
                    {
                        File.Delete(fileDestinazione);
                    }
                    File.Copy(fileSorgente, fileDestinazione, true);
                }
                // Faccio un copia del file di incializzazione di BBTerm
                fileSorgente = sPathBB + "\\BBTermconfig.ini";
                fileDestinazione = sDestinazione + "\\BBTermconfig.ini";
                if (File.Exists(fileSorgente))
                {
                    if (File.Exists(fileDestinazione))
                    {
                        File.Delete(fileDestinazione);
                    }
                    File.Copy(fileSorgente, fileDestinazione, true);
                }
                // Faccio un copia del file di incializzazione si QARTest
                fileSorgente = sPathBB + "\\QARTestInterface.ini";
                fileDestinazione = sDestinazione + "\\QARTestInterface.ini";
                if (File.Exists(fileSorgente))
                {
                    if (File.Exists(fileDestinazione))
                    {
                        File.Delete(fileDestinazione);
                    }
                    File.Copy(fileSorgente, fileDestinazione, true);
                }
                // Faccio un copia del file di satlist.txt
                fileSorgente = sPathBB + "\\satlist.txt";
                fileDestinazione = sDestinazione + "\\satlist.txt";
                if (File.Exists(fileSorgente))
                {
                    if (File.Exists(fileDestinazione))
                    {
                        File.Delete(fileDestinazione);
                    }
                    File.Copy(fileSorgente, fileDestinazione, true);
                }
                // Faccio un copia del file di FilterFrMode.xml
                fileSorgente = sPathBB + "\\FilterFrMode.xml";
                fileDestinazione = sDestinazione + "\\FilterFrMode.xml";
                if (File.Exists(fileSorgente))
                {
                    if (File.Exists(fileDestinazione))
                    {
                        File.Delete(fileDestinazione);
                    }
                    File.Copy(fileSorgente, fileDestinazione, true);
                }
                // Faccio un copia del file di adif_mode.lst
                fileSorgente = sPathBB + "\\adif_mode.lst";
                fileDestinazione = sDestinazione + "\\adif_mode.lst";
                if (File.Exists(fileSorgente))
                {
                    if (File.Exists(fileDestinazione))
                    {
                        File.Delete(fileDestinazione);
                    }
                    File.Copy(fileSorgente, fileDestinazione, true);
                }
                // Faccio un copia del file di conferme LoTW
                fileDestinazione = sDestinazione + "\\LoTWchk.txt";
                fileSorgente = sPathDB + "\\LoTWchk.txt";
                if (File.Exists(fileSorgente))
                {
                    if (File.Exists(fileDestinazione))
                    {
                        File.Delete(fileDestinazione);
                    }
                    File.Copy(fileSorgente, fileDestinazione, true);
                }
                // Faccio un copia del file di conferme eQSL
                fileDestinazione = sDestinazione + "\\eQSLchk.txt";
                fileSorgente = sPathDB + "\\eQSLchk.txt";
                if (File.Exists(fileSorgente))
                {
                    if (File.Exists(fileDestinazione))
                    {
                        File.Delete(fileDestinazione);
                    }
                    File.Copy(fileSorgente, fileDestinazione, true);
                }
                // The database is the only entry added without an existence check. The
                // configuration files follow the same list as the loose copies above.
                string stringaAppoggio = sPathDB + "\\DB_LOG.MDB";
                string destinazioneFileBackup = sDestinazione + "\\" + sFileBackup;
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    // An empty directory path in the archive places the entry at the zip's root.
                    zip.AddFile(stringaAppoggio, "");
                    stringaAppoggio = sPathBB + "\\BBLconfig.ini";
                    if (File.Exists(stringaAppoggio))
                    {
                        zip.AddFile(stringaAppoggio, "");
                    }
                    stringaAppoggio = sPathBB + "\\BBTermconfig.ini";
                    if (File.Exists(stringaAppoggio))
                    {
                        zip.AddFile(stringaAppoggio, "");
                    }
                    stringaAppoggio = sPathBB + "\\QARTestInterface.ini";
                    if (File.Exists(stringaAppoggio))
                    {
                        zip.AddFile(stringaAppoggio, "");
                    }
                    stringaAppoggio = sPathBB + "\\satlist.txt";
                    if (File.Exists(stringaAppoggio))
                    {
                        zip.AddFile(stringaAppoggio, "");
                    }
                    stringaAppoggio = sPathBB + "\\FilterFrMode.xml";
                    if (File.Exists(stringaAppoggio))
                    {
                        zip.AddFile(stringaAppoggio, "");
                    }
                    stringaAppoggio = sPathBB + "\\adif_mode.lst";
                    if (File.Exists(stringaAppoggio))
                    {
                        zip.AddFile(stringaAppoggio, "");
                    }
                    stringaAppoggio = sPathDB + "\\LoTWchk.txt";
                    if (File.Exists(stringaAppoggio))
                    {
                        zip.AddFile(stringaAppoggio, "");
                    }
                    stringaAppoggio = sPathDB + "\\eQSLchk.txt";
                    if (File.Exists(stringaAppoggio))
                    {
                        zip.AddFile(stringaAppoggio, "");
                    }
                    stringaAppoggio = sPathBB + "\\FilesDataBase\\MyManager.mdb";
                    if (File.Exists(stringaAppoggio))
                    {
                        // MyManager.mdb is stored under a FilesDataBase folder inside the archive.
                        zip.AddFile(stringaAppoggio, "\\FilesDataBase");
                    }
                    stringaAppoggio = sPathBB + "\\QslTemplate\\";
                    if (Directory.Exists(stringaAppoggio))
                    {
                        // AddDirectory adds the whole folder tree under a QslTemplate entry.
                        zip.AddDirectory(stringaAppoggio, "\\QslTemplate");
                    }
                    stringaAppoggio = sPathBB + "\\MyAward";
                    if (Directory.Exists(stringaAppoggio))
                    {
                        zip.AddDirectory(stringaAppoggio, "\\MyAward");
                    }
                    stringaAppoggio = sPathBB + "\\FilesAward";
                    if (Directory.Exists(stringaAppoggio))
                    {
                        // Only top-level files are taken, and any ending in .mdb in any letter
                        // case is left out. For example, "awards.MDB" is skipped and "awards.xml"
                        // is included.
                        var nonMdbFiles = Directory.GetFiles(stringaAppoggio).Where(file => !file.EndsWith(".mdb", StringComparison.OrdinalIgnoreCase)).ToArray();
                        foreach (var file in nonMdbFiles)
                        {
                            zip.AddFile(file, "\\FilesAward");
                        }
                    }
                    stringaAppoggio = sPathBB + "\\QslEmail\\";
                    if (Directory.Exists(stringaAppoggio))
                    {
                        // Only top-level files are taken. Names are lowercased before the
                        // comparison, so "Cover.JPG" is excluded along with "cover.jpg".
                        string[] listFile = Directory.GetFiles(stringaAppoggio);
                        foreach (string strFile in listFile)
                        {
                            String fileName = Path.GetFileName(strFile);
                            if (!String.IsNullOrWhiteSpace(fileName))
                            {
                                fileName = fileName.ToLower();
                                // Non devo salvare i file cover.jpg, datiqsl.png, qslbody.html, datiqslswl.png, qslbodyswl.html nel backup
                                if (fileName != "cover.jpg" &&
                                    fileName != "datiqsl.png" &&
                                    fileName != "qslbody.html" &&
                                    fileName != "datiqslswl.png" &&
                                    fileName != "qslbodyswl.html")
                                {
                                    zip.AddFile(strFile, "\\QslEmail");
                                }
                            }
                        }
                    }
                    // The name from the text box is used as typed, and no extension is added. The
                    // pruning step below sees this archive only if its name ends in .zip.
                    zip.Save(destinazioneFileBackup);
                }
                // QslImage
                if (optQslImage.Checked)
                {
                    // Images are mirrored as a folder beside the zip, not added to it.
                    // CopyFilesRecursively copies only new or newer files, so repeated runs are
                    // incremental.
                    if (Directory.Exists(sPathQSLImage))
                    {
                        labelPath.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Backup17"));
                        CopyFilesRecursively(sPathQSLImage, sDestinazione + "\\QslImage", "*.*");
                    }
                }
                // Optimize database
                if (optOttimizzaDB.Checked)
                {
                    labelPath.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Backup15"));
                    Thread.Sleep(500);
                    // Compaction writes to DB_LOG2.MDB next to the original. Any leftover
                    // DB_LOG2.MDB is deleted first so that a fresh file is written. The zip above
                    // was saved before this step, so it holds the database as it was before
                    // compaction.
                    string dest = sPathDB + "\\DB_LOG2.MDB";
                    if (File.Exists(dest))
                    {
                        File.Delete(dest);
                    }
                    string src = sPathDB + "\\DB_LOG.MDB";
                    Object[] oPara = new Object[2];
                    // The JRO engine is created late-bound through COM, and CompactDatabase is
                    // called by name with the source and target connection strings.
                    object objJet = Microsoft.VisualBasic.Interaction.CreateObject("JRO.JetEngine");
                    oPara[0] = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + src + ";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Password=<DB_PASSWORD>;";
                    oPara[1] = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + dest + ";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Password=<DB_PASSWORD>";
                    objJet.GetType().InvokeMember("CompactDatabase", BindingFlags.InvokeMethod, null, objJet, oPara);

                    // The original is deleted only when a compacted file exists. If compaction
                    // produced nothing, File.Copy throws, the original stays in place, and the
                    // error path runs. The temporary file is removed only once the copy back
                    // succeeded.
                    Thread.Sleep(1000);
                    // Copio e cancello il file di appoggio
                    if (File.Exists(dest))
                    {
                        File.Delete(src);
                    }
                    File.Copy(dest, src, true);
                    if (File.Exists(dest) && File.Exists(src))
                    {
                        File.Delete(dest);
                    }

                }
                // Tiene le ultime N copie cancellando le restanti, come se fosse una rotazione.
                // TxtTieniBackup
                int K = 0;
                // Text that cannot be parsed leaves K at 0, which skips pruning just as an
                // explicit 0 does.
                int.TryParse(txtTieniBackup.Text, out K);
                if (K > 0)
                {
                    // The prefix runs up to and including the first underscore. With "Log_A.zip"
                    // the prefix is "Log_". With K=3 and five matching zips sorted newest first,
                    // the entries at indexes 3 and 4 are deleted. A name without an underscore
                    // disables pruning, and the archive just saved counts as one of the K.
                    int index = sFileBackup.IndexOf('_');
                    if (index >= 0)
                    {
                        string startingName = sFileBackup.Substring(0, index + 1);
                        var listOfFile = Directory.GetFiles(sDestinazione, "*.zip")
                                                .Where(file => Path.GetFileNameWithoutExtension(file).StartsWith(startingName) && file.Contains('_'))
                                                .OrderByDescending(file => File.GetLastWriteTime(file)) // La data di create potrebbe essere errata se i files sono stati trasferiti, bisogna usare
                                                .ToList();                                                        // solo e solo la data di modifica, perciò LastWriteTime e non CreationTime
                        if (K < listOfFile.Count)
                        {
                            for (int i = K; i < listOfFile.Count; i++)
                            {
                                File.Delete(listOfFile[i]);
                            }
                        }
                    }
                }
                // flagFine is set before the message so that Visualizza shows the success state.
                // flagChiudi is set after it so that the closing that follows skips the
                // confirmation. The two-second sleep keeps the message visible.
                timer1.Stop();
                flagFine = true;
                labelPath.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Backup16"));
                flagChiudi = true;
                // attende 2 secondi fine e quindi chiudi form
                Thread.Sleep(2000);
                if (sTipo != "NoStart")
                {
                    // Application.Exit closes the form through Backup_FormClosing, and that
                    // handler restarts sPathEXE.
                    Application.Exit();
                }
                else
                {
                    ChiudiForm();
                }
            }
            catch (Exception ex)
            {
                // The error is shown, the buttons are enabled and visible again, and the bar is
                // hidden. flagChiudi stays false, so closing still asks for confirmation. Loose
                // copies and any zip written before the failure remain in the destination.
                timer1.Stop();
                labelPath.Invoke(new DisplayCountDelegate(Visualizza), "Error: " + ex.Message);
                EnableDisableControls(btnCancel, true, true);
                EnableDisableControls(btnStart, true, true);
                EnableDisableControls(progressBar1, false, false);
            }
        }


        /// <summary>
        /// Calls itself again on the control's UI thread when it is invoked from the worker, then
        /// sets Enabled and Visible there.
        /// </summary>
        private void EnableDisableControls(Control control, bool enableDisable, bool showHide)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new Action(() => EnableDisableControls(control, enableDisable, showHide)));
            }
            else
            {
                control.Enabled = enableDisable;
                control.Visible = showHide;
            }
        }

        /// <summary>
        /// A file is copied when the destination lacks it or holds an older LastWriteTime.
        /// Destination files with no matching source are never removed. The filter applies only at
        /// the top level, because the recursive call falls back to the default "*.*".
        /// </summary>
        private void CopyFilesRecursively(string sourcePath, string destinationPath, string filtro = "*.*")
        {
            DirectoryInfo source = new DirectoryInfo(sourcePath);
            DirectoryInfo destination = new DirectoryInfo(destinationPath);
            //  Create directory if it does not exist
            if (destination.Exists == false)
            {
                destination.Create();
            }
            // Copy all files inside the source directory only if the destination file does not exist or is older than the source file
            foreach (FileInfo file in source.GetFiles(filtro))
            {
                string destinationFile = Path.Combine(destinationPath, file.Name);
                if (!File.Exists(destinationFile) || file.LastWriteTime > new FileInfo(destinationFile).LastWriteTime)
                {
                    file.CopyTo(destinationFile, true);
                }
            }
            // This loop recursively copies each folder inside your source directory: DirectoryInfo.GetDirectories Method ()
            foreach (DirectoryInfo directory in source.GetDirectories())
            {
                string destinationDirectory = Path.Combine(destinationPath, directory.Name);
                CopyFilesRecursively(directory.FullName, destinationDirectory);
            }
        }

        #endregion

        /// <summary>
        /// Can be called from the worker or the UI thread. From the worker it marshals Close
        /// through Invoke, which leads into Backup_FormClosing.
        /// </summary>
        public void ChiudiForm()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => this.Close()));
            }
            else
            {
                this.Close();
            }
        }
    }
}
