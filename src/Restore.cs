/*
 * Implements a Windows Forms dialog that restores a ZIP backup into a database folder and a
 * program folder, and can copy a QslImage folder found beside the ZIP. The constructor reads
 * BBLconfig.ini in the program folder to set the language, the default paths and the checkbox
 * states. btnStart_Click checks the input, saves the choices back to the INI and starts thrRestore
 * on a background thread. That thread waits until no process named BBLogger is running, extracts
 * the selected groups of entries, rewrites paths in the INI, then exits the application or closes
 * the form. Thread updates reach the UI through Invoke, and flagElabora and flagFine tell
 * Restore_FormClosing and Visualizza what stage the restore is in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;

namespace BackupRestore
{
    /// <summary>
    /// The form is both the UI and the worker: thrRestore reads the checkbox states and path fields
    /// set here. btnStart_Click disables Start and Cancel before that thread begins.
    /// </summary>
    public class Restore : Form
    {
        /// <summary>
        /// The numeric values are the ones stored under Language in BBLconfig.ini. The constructor
        /// casts the parsed integer straight to this enum, so reordering the members changes which
        /// resource set an existing INI selects.
        /// </summary>
        internal enum Lingua
        {
            ITALIANO = 0,
            ENGLISH = 1,
            ESPAÑOL = 2,
            DEUTSCH = 3,
            FRANÇAIS = 4,
            POLSKI = 5
        }

        // Variabili private
        private Lingua MyLanguage;
        /// <summary>
        /// The database target folder. The constructor stores the caller's path without a trailing
        /// backslash, and btnStart_Click rebuilds it as the chosen folder plus \FilesDataBase
        /// before thrRestore uses it.
        /// </summary>
        private string sPathDB = string.Empty;
        private string sDestinazione = string.Empty;
        /// <summary>
        /// The program folder that holds BBLconfig.ini. It must be set before any INI read or
        /// write, and configuration, award and MyManager entries are extracted under it.
        /// </summary>
        private string sPathBB = string.Empty;
        private string sPathEXE = string.Empty;
        private string sFileBackup = string.Empty;
        /// <summary>
        /// Target of the QSL image copy. It is QslImagePath from the INI, or sPathBB\QslImage when
        /// that key is blank. It is replaced by the chosen folder plus \QslImage when image restore
        /// is checked.
        /// </summary>
        private string sPathQSLImage = string.Empty;
        /// <summary>
        /// When this equals NoStart, the form neither relaunches sPathEXE on close nor exits the
        /// whole application after a successful restore.
        /// </summary>
        private string sTipo = string.Empty;
        /// <summary>
        /// Set only after a successful restore, so that the next Visualizza call paints the label
        /// green and hides the progress bar.
        /// </summary>
        private bool flagFine = false;
        /// <summary>
        /// True while thrRestore runs; Restore_FormClosing asks for confirmation only while it is
        /// set.
        /// </summary>
        private bool flagElabora = false;
        /// <summary>
        /// Static, so the progress position is shared by every instance of the form; timer1_Tick_1
        /// cycles it from 1 to 100 and back.
        /// </summary>
        private static int pos = 0;

        // Controlli della maschera
        private System.ComponentModel.IContainer components = null;
        private CheckBox optQslImage;
        private TextBox txtPath;
        private Label labelPath;
        private Button btnSelectFolder;
        private Button btnStart;
        private Button btnCancel;
        private ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;
        private Label label1;
        private Button btnSelectFolderDB;
        private Label labelPathDB;
        private TextBox txtPathDB;
        private CheckBox chkRestoreConfigurazione;
        private CheckBox chkRestoreDB;
        private CheckBox chkRestoreCustomAwards;
        private CheckBox chkRestoreMyManager;

        // Delegate per la visualizzazione
        private delegate void DisplayCountDelegate(string msg);

        // Importazione per la lettura/scrittura del file INI
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, string lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Writes one key of one section. ScriviFileIniBBlogger is the only caller and always
        /// targets sPathBB\BBLconfig.ini.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);

        // Evento click pulsante start
        private void btnStart_Click(object sender, EventArgs e)
        {
            // Controllo se il file di backup esiste
            if (!File.Exists(txtPath.Text))
            {
                // Only the file's existence is checked here. Whether it is a readable ZIP is found
                // out in thrRestore, where a failing ZipFile.Read lands in the catch block.
                MessageBox.Show(Localizza("Restore2"), "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtPath.Focus();
                return;
            }

            // Controllo se sono selezionate le opzioni di restore
            if (!chkRestoreMyManager.Checked && !chkRestoreConfigurazione.Checked && !chkRestoreDB.Checked && !optQslImage.Checked && !chkRestoreCustomAwards.Checked)
            {
                MessageBox.Show(Localizza("RestoreNoSel"), "BBLogger", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Restore del file indicato
            sDestinazione = txtPath.Text;
            sFileBackup = txtPath.Text;
            // Example: txtPathDB C:\Data gives sPathDB C:\Data\FilesDataBase, where DB_LOG.MDB and
            // the check files are extracted. Any value btnSelectFolderDB_Click put into sPathDB is
            // replaced here, so the text box is what counts.
            sPathDB = txtPathDB.Text + "\\FilesDataBase";
            // When the images are restored, this replaces the QslImagePath read from the INI in the
            // constructor. The images then follow the chosen folder.
            if (optQslImage.Checked)
            {
                sPathQSLImage = txtPathDB.Text + "\\QslImage";
            }

            // Both buttons stay disabled for the run. They are re-enabled in the catch block of
            // thrRestore; on success the form closes instead.
            btnCancel.Enabled = false;
            btnStart.Enabled = false;
            label1.Visible = true;
            progressBar1.Visible = true;
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 100;
            // With a 100 ms interval and values from 1 to 100, the bar fills about once every 10
            // seconds. It shows activity, not real progress.
            timer1.Interval = 100;
            timer1.Start();

            // Salvo opzioni
            if (chkRestoreConfigurazione.Checked)
            {
                // Each choice is saved as 1 or 0 before the work starts, so the next opening of
                // the dialog shows these checkbox states even if the restore then fails. The image
                // option is stored under BackUpQSLImage.
                ScriviFileIniBBlogger("MainConfiguration", "RestoreConfigurazione", "1");
            }
            else
            {
                ScriviFileIniBBlogger("MainConfiguration", "RestoreConfigurazione", "0");
            }

            if (chkRestoreDB.Checked)
            {
                ScriviFileIniBBlogger("MainConfiguration", "RestoreDB", "1");
            }
            else
            {
                ScriviFileIniBBlogger("MainConfiguration", "RestoreDB", "0");
            }

            if (optQslImage.Checked)
            {
                ScriviFileIniBBlogger("MainConfiguration", "BackUpQSLImage", "1");
            }
            else
            {
                ScriviFileIniBBlogger("MainConfiguration", "BackUpQSLImage", "0");
            }

            if (chkRestoreCustomAwards.Checked)
            {
                ScriviFileIniBBlogger("MainConfiguration", "RestoreCustomAwards", "1");
            }
            else
            {
                ScriviFileIniBBlogger("MainConfiguration", "RestoreCustomAwards", "0");
            }

            if (chkRestoreMyManager.Checked)
            {
                ScriviFileIniBBlogger("MainConfiguration", "RestoreMyManager", "1");
            }
            else
            {
                ScriviFileIniBBlogger("MainConfiguration", "RestoreMyManager", "0");
            }

            // IsBackground lets the process end without waiting for this thread. The handler
            // returns at once and the UI keeps responding.
            Thread tRestore = new Thread(new ThreadStart(thrRestore));
            tRestore.IsBackground = true;
            tRestore.Start();
        }

        // Metodo per la Localizzazione della lingua
        public string Localizza(string parResourceCode)
        {
            // A missing resource code gives null from GetString. A language value outside the six
            // cases, or any exception from the resource lookup, gives the empty string instead of
            // an error.
            string sRetVal = string.Empty;
            try
            {
                switch (MyLanguage)
                {
                    case Lingua.ITALIANO:
                        sRetVal = My.Resources.ResourceIT.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.ENGLISH:
                        sRetVal = My.Resources.ResourceEN.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.FRANÇAIS:
                        sRetVal = My.Resources.ResourceFR.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.DEUTSCH:
                        sRetVal = My.Resources.ResourceGE.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.ESPAÑOL:
                        sRetVal = My.Resources.ResourceSP.ResourceManager.GetString(parResourceCode);
                        break;
                    case Lingua.POLSKI:
                        sRetVal = My.Resources.ResourcePL.ResourceManager.GetString(parResourceCode);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
            return sRetVal;
        }

        // Costruttore
        public Restore(string tipo, string pathdb, string destinazione, string pathbb, string pathEXE)
        {
            // The controls must exist before the texts and checkbox states below are assigned.
            InitializeComponent();

            sTipo = tipo;
            // The trailing backslash is removed because every INI and extraction path is built by
            // appending a backslash to sPathBB.
            if (pathbb.EndsWith("\\"))
            {
                sPathBB = pathbb.Substring(0, pathbb.Length - 1);
            }
            else
            {
                sPathBB = pathbb;
            }

            // sPathBB is already set at this point, so this is the first read of
            // sPathBB\BBLconfig.ini.
            sPathQSLImage = LeggeFileIniBBLogger("MainConfiguration", "QslImagePath");
            if (string.IsNullOrWhiteSpace(sPathQSLImage))
            {
                sPathQSLImage = sPathBB + "\\QslImage";
            }

            string sLanguage = LeggeFileIniBBLogger("MainConfiguration", "Language");
            if (string.IsNullOrWhiteSpace(sLanguage))
            {
                MyLanguage = Lingua.ENGLISH;
            }
            else
            {
                // The stored value is an integer matching Lingua. A number outside 0 to 5 still
                // casts, and Localizza then returns empty strings.
                MyLanguage = (Lingua)int.Parse(sLanguage);
            }

            // Localizzazione Maschera
            labelPath.Text = Localizza("Restore1");
            btnStart.Text = Localizza("Backup10");
            btnCancel.Text = Localizza("Backup11");
            labelPathDB.Text = Localizza("labelPathDB");
            optQslImage.Text = Localizza("optQslImage");
            chkRestoreConfigurazione.Text = Localizza("RestoreConfiguration");

            // destinazione is the default backup ZIP path shown in txtPath; btnStart_Click reads
            // the path back from the text box.
            sFileBackup = destinazione;
            txtPath.Text = sFileBackup;

            if (pathdb.EndsWith("\\"))
            {
                sPathDB = pathdb.Substring(0, pathdb.Length - 1);
            }
            else
            {
                sPathDB = pathdb;
            }
            // Example: pathdb C:\Data\FilesDataBase\ becomes sPathDB C:\Data\FilesDataBase, and
            // the box shows C:\Data. btnStart_Click appends \FilesDataBase again, which gives back
            // the same folder.
            txtPathDB.Text = Path.GetDirectoryName(sPathDB);

            sPathEXE = pathEXE;

            // Leggo opzioni
            string sTemp = LeggeFileIniBBLogger("MainConfiguration", "BackUpQSLImage");
            // When a key is missing, image restore defaults to off, configuration and DB to on,
            // and awards and MyManager to off. For every key, any stored value other than 0 counts
            // as checked.
            if (string.IsNullOrWhiteSpace(sTemp))
            {
                sTemp = "0";
            }
            if (sTemp != "0")
            {
                optQslImage.Checked = true;
            }
            else
            {
                optQslImage.Checked = false;
            }

            sTemp = LeggeFileIniBBLogger("MainConfiguration", "RestoreConfigurazione");
            if (string.IsNullOrWhiteSpace(sTemp))
            {
                sTemp = "1";
            }
            if (sTemp == "0")
            {
                chkRestoreConfigurazione.Checked = false;
            }
            else
            {
                chkRestoreConfigurazione.Checked = true;
            }

            sTemp = LeggeFileIniBBLogger("MainConfiguration", "RestoreDB");
            if (string.IsNullOrWhiteSpace(sTemp))
            {
                sTemp = "1";
            }
            if (sTemp == "0")
            {
                chkRestoreDB.Checked = false;
            }
            else
            {
                chkRestoreDB.Checked = true;
            }

            sTemp = LeggeFileIniBBLogger("MainConfiguration", "RestoreCustomAwards");
            if (string.IsNullOrWhiteSpace(sTemp))
            {
                sTemp = "0";
            }
            if (sTemp == "0")
            {
                chkRestoreCustomAwards.Checked = false;
            }
            else
            {
                chkRestoreCustomAwards.Checked = true;
            }

            sTemp = LeggeFileIniBBLogger("MainConfiguration", "RestoreMyManager");
            if (string.IsNullOrWhiteSpace(sTemp))
            {
                sTemp = "0";
            }
            if (sTemp == "0")
            {
                chkRestoreMyManager.Checked = false;
            }
            else
            {
                chkRestoreMyManager.Checked = true;
            }
        }

        // Leggo il file INI
        public string LeggeFileIniBBLogger(string LpAppName, string LpKeyName)
        {
            string sRetVal = string.Empty;
            try
            {
                // GetPrivateProfileString writes into this buffer and returns the number of
                // characters copied, without the terminating null; longer values are cut to fit. A
                // missing key yields the empty default, a length of 0 and an empty result.
                string sBuffer = new string('\0', 65535);
                string filePath = sPathBB + "\\BBLconfig.ini";
                int iLen = GetPrivateProfileString(LpAppName, LpKeyName, "", sBuffer, sBuffer.Length, filePath);
                if (iLen > 0)
                {
                    sRetVal = sBuffer.Substring(0, iLen);
                }
            }
            catch
            {
            }
            return sRetVal;
        }

        // Scrivo il file INI
        public void ScriviFileIniBBlogger(string LpAppName, string LpKeyName, string Value)
        {
            try
            {
                string filePath = sPathBB + "\\BBLconfig.ini";
                // The return value is ignored and exceptions are caught, so callers cannot tell
                // whether the value was stored.
                WritePrivateProfileString(LpAppName, LpKeyName, Value, filePath);
            }
            catch
            {
            }
        }

        // Evento click pulsante indietro
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closing goes through Restore_FormClosing, which may relaunch sPathEXE.
            this.Close();
        }

        // Visualizzo i messaggi di quel che sto facendo
        private void Visualizza(string msg)
        {
            // Reached only through Invoke from thrRestore, so it runs on the UI thread.
            label1.Visible = true;
            if (flagFine)
            {
                label1.BackColor = Color.GreenYellow;
                progressBar1.Visible = false;
            }
            label1.Text = msg;
        }

        // Evento click pulsante per l'apertura della selezione del file
        private void btnSelectFolder_Click(object sender, EventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = Localizza("Restore1");
                openFileDialog.Filter = "File ZIP (*.zip)|*.zip";
                openFileDialog.CheckFileExists = false;
                // The starting folder is the directory of the current path. CheckFileExists is
                // off, so a name that does not exist can come back; btnStart_Click's File.Exists
                // check catches it later.
                openFileDialog.InitialDirectory = Path.GetDirectoryName(txtPath.Text);
                openFileDialog.FileName = txtPath.Text;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    txtPath.Text = openFileDialog.FileName;
                }
            }
        }

        // Evento click pulsante per la selezione cartella DB di destinazione
        private void btnSelectFolderDB_Click(object sender, EventArgs e)
        {
            // Seleziono il percorso DB di destinazione
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.Description = Localizza("SelFolderDB");
            folderDlg.SelectedPath = txtPathDB.Text;
            if (folderDlg.ShowDialog() == DialogResult.OK)
            {
                // This sPathDB value is replaced in btnStart_Click, which rebuilds it from
                // txtPathDB.
                sPathDB = folderDlg.SelectedPath;
                txtPathDB.Text = sPathDB;
            }
        }

        // Evento uscita dalla maschera
        private void Restore_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While thrRestore is running, the user must confirm the close; answering No cancels
            // it.
            if (flagElabora)
            {
                if (MessageBox.Show(Localizza("ElaboraChiudere"), "BBLogger Restore", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Runs for every close that is not cancelled, including the one caused by
            // Application.Exit after a successful restore. So sPathEXE is started again unless
            // sTipo is NoStart, and the two-second pause keeps the wait cursor up meanwhile.
            if (File.Exists(sPathEXE) && sTipo != "NoStart")
            {
                Cursor.Current = Cursors.WaitCursor;
                System.Diagnostics.Process.Start(sPathEXE);
                Thread.Sleep(2000);
                Cursor.Current = Cursors.Default;
            }
        }

        private void timer1_Tick_1(object sender, EventArgs e)
        {
            // Example: tick 100 shows a full bar and resets pos, so tick 101 shows 1.
            pos = pos + 1;
            progressBar1.Value = pos;
            if (pos == 100)
            {
                pos = 0;
            }
        }

        // Thread per il restore
        private void thrRestore()
        {
            try
            {
                // Set before the waits, so closing the form during them already asks for
                // confirmation.
                flagElabora = true;

                // Attendo che terminino eventuali istanze di BBLogger ancora in esecuzione
                Thread.Sleep(1000);
                // Polls once per second for processes named BBLogger. There is no time limit, so
                // the loop lasts as long as such a process exists.
                while (System.Diagnostics.Process.GetProcessesByName("BBLogger").Length > 0)
                {
                    // Mostro sulla maschera quel che sto facendo
                    label1.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Backup13"));
                    Thread.Sleep(1000);
                }
                Thread.Sleep(1000);

                // Mostro sulla maschera quel che sto facendo
                label1.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Restore3"));
                Thread.Sleep(500);

                // Se non esiste il percorso di destinazione del DB lo creo
                if (!Directory.Exists(sPathDB))
                {
                    // CreateDirectory also builds missing parent folders. The second check ends
                    // the run with the NoFolderDB message if the folder still does not exist.
                    Directory.CreateDirectory(sPathDB);
                }
                // Se non esiste il percorso di destinazione del DB esco
                if (!Directory.Exists(sPathDB))
                {
                    timer1.Stop();
                    progressBar1.Visible = false;
                    btnCancel.Visible = true;
                    btnStart.Visible = true;

                    // Mostro sulla maschera quel che sto facendo
                    label1.Invoke(new DisplayCountDelegate(Visualizza), Localizza("NoFolderDB"));
                    return;
                }

                // Decompressione dal file selezionato
                using (var zf = ZipFile.Read(sFileBackup))
                {
                    foreach (ZipEntry ze in zf)
                    {
                        // File BBLogger del database principale
                        if (ze.FileName.Equals("DB_LOG.MDB", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Only the .tmp file beside the database is deleted here; DB_LOG.MDB
                            // itself is replaced through OverwriteSilently.
                            if (chkRestoreDB.Checked)
                            {
                                // Cancello l'eventuale file temporaneo del database
                                string destinationFileName = Path.Combine(sPathDB.TrimEnd('\\'), "DB_LOG.MDB.tmp");
                                if (File.Exists(destinationFileName))
                                {
                                    File.Delete(destinationFileName);
                                }
                                ze.Extract(sPathDB, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }

                        // File BBLogger LoTWChk
                        if (ze.FileName.Equals("LoTWchk.txt", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The LoTW and eQSL check files are restored only with the DB option
                            // and go to the same folder as DB_LOG.MDB.
                            if (chkRestoreDB.Checked)
                            {
                                // Cancello il file
                                string destinationFileName = Path.Combine(sPathDB.TrimEnd('\\'), "LoTWchk.txt");
                                if (File.Exists(destinationFileName))
                                {
                                    File.Delete(destinationFileName);
                                }
                                ze.Extract(sPathDB, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }

                        // File BBLogger eQSLChk
                        if (ze.FileName.Equals("eQSLchk.txt", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (chkRestoreDB.Checked)
                            {
                                // Cancello il file
                                string destinationFileName = Path.Combine(sPathDB.TrimEnd('\\'), "eQSLchk.txt");
                                if (File.Exists(destinationFileName))
                                {
                                    File.Delete(destinationFileName);
                                }
                                ze.Extract(sPathDB, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }

                        // File BBLogger di MyManager
                        if (ze.FileName.Equals("FilesDataBase/MyManager.mdb", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // This database goes to the program folder, not sPathDB, and only when
                            // the MyManager option is checked.
                            if (chkRestoreMyManager.Checked)
                            {
                                // Cancello il database
                                string destinationFileName = Path.Combine(sPathBB.TrimEnd('\\') + @"\FilesDataBase", "MyManager.mdb");
                                if (File.Exists(destinationFileName))
                                {
                                    File.Delete(destinationFileName);
                                }
                                ze.Extract(sPathBB, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }

                        // File BBLogger di configurazione
                        if (chkRestoreConfigurazione.Checked)
                        {
                            // Configuration takes every entry except the four named files and
                            // anything under FilesAward or MyAward. IsInsideFolder also drops
                            // entries whose resolved path would fall outside sPathBB.
                            if (!ze.FileName.Equals("DB_LOG.MDB", StringComparison.CurrentCultureIgnoreCase) && !ze.FileName.Equals("LoTWchk.txt", StringComparison.CurrentCultureIgnoreCase) && !ze.FileName.Equals("eQSLchk.txt", StringComparison.CurrentCultureIgnoreCase) && !ze.FileName.Equals("FilesDataBase/MyManager.mdb", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Both slash forms are tested because entry names may use either
                                // separator. This prefix test is case-sensitive, unlike the
                                // exact-name tests above.
                                if (!ze.FileName.StartsWith("FilesAward/") && !ze.FileName.StartsWith("FilesAward\\") && !ze.FileName.StartsWith("MyAward/") && !ze.FileName.StartsWith("MyAward\\") && IsInsideFolder(sPathBB, ze.FileName))
                                {
                                    // Cancello il file
                                    string destinationFileName = Path.Combine(sPathBB.TrimEnd('\\'), ze.FileName);
                                    if (File.Exists(destinationFileName))
                                    {
                                        File.Delete(destinationFileName);
                                    }
                                    ze.Extract(sPathBB, ExtractExistingFileAction.OverwriteSilently);
                                }
                            }
                        }

                        // File BBLogger di Custom Awards
                        if (chkRestoreCustomAwards.Checked)
                        {
                            // This is the exact complement of the configuration prefix test, so no
                            // entry is extracted by both groups.
                            if ((ze.FileName.StartsWith("FilesAward/") || ze.FileName.StartsWith("FilesAward\\") || ze.FileName.StartsWith("MyAward/") || ze.FileName.StartsWith("MyAward\\")) && IsInsideFolder(sPathBB, ze.FileName))
                            {
                                // Cancello il file
                                string destinationFileName = Path.Combine(sPathBB.TrimEnd('\\'), ze.FileName);
                                if (File.Exists(destinationFileName))
                                {
                                    File.Delete(destinationFileName);
                                }
                                ze.Extract(sPathBB, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }

                        // Half a second per entry, so an archive of 40 entries spends at least 20
                        // seconds in this loop.
                        Thread.Sleep(500);
                    }
                }

                // Per il ripristino del DB cambio manualmente il percorso nel file INI
                ScriviFileIniBBlogger("MainConfiguration", "MainDBPath", sPathDB + "\\DB_LOG.MDB");

                // Cancello l'ultimo log Utilizzato per forzare il backup
                ScriviFileIniBBlogger("MainConfiguration", "LastLogUsed", "");

                // Forzo un successivo riavvio di BBLogger
                ScriviFileIniBBlogger("MainConfiguration", "Riavviare", "1");

                // Cartella con le QSL Image accanto al file di backup
                string sPathImage = Path.GetDirectoryName(sFileBackup) + "\\QslImage";

                // Restore delle QSL Images
                if (optQslImage.Checked)
                {
                    // Copio la cartella delle qsl image dalla cartella del backup verso il percorso indicato
                    if (Directory.Exists(sPathImage))
                    {
                        // Se non esiste creo la directory QSLImage
                        if (!Directory.Exists(sPathQSLImage))
                        {
                            // Example: a backup at D:\Bk\log.zip takes its images from
                            // D:\Bk\QslImage. If that folder is missing, nothing is copied and
                            // QslImagePath is not rewritten.
                            Directory.CreateDirectory(sPathQSLImage);
                        }

                        if (Directory.Exists(sPathQSLImage))
                        {
                            // Mostro sulla maschera quel che sto facendo
                            label1.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Restore4"));

                            // Copiamo le immagine qsl image
                            CopyFilesRecursively(sPathImage, sPathQSLImage, "*.*");

                            // Per il ripristino delle QSLImage cambio manualmente il percorso nel file INI
                            ScriviFileIniBBlogger("MainConfiguration", "QslImagePath", sPathQSLImage);
                        }
                    }
                }
                else
                {
                    // Per il ripristino delle QSLImage cambio manualmente il percorso nel file INI
                    ScriviFileIniBBlogger("MainConfiguration", "QslImagePath", sPathQSLImage);
                }

                // flagElabora is cleared before the exit so the closing handler does not ask for
                // confirmation. flagFine is set before the Invoke so Visualizza shows the final
                // message in green.
                timer1.Stop();
                flagElabora = false;
                flagFine = true;
                // Mostro sulla maschera quel che sto facendo
                label1.Invoke(new DisplayCountDelegate(Visualizza), Localizza("Restore5"));
                Thread.Sleep(2000);

                // Esco dal programma
                if (sTipo != "NoStart")
                {
                    // Application.Exit closes the form through Restore_FormClosing, which starts
                    // sPathEXE. With NoStart, only this form is closed, through ChiudiForm on the
                    // UI thread.
                    Application.Exit();
                }
                else
                {
                    ChiudiForm();
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here, including an unreadable ZIP or a file that cannot be
                // deleted. Files extracted before the failure stay in place, and the buttons come
                // back so the user can retry or leave.
                timer1.Stop();
                flagElabora = false;
                label1.Invoke(new DisplayCountDelegate(Visualizza), "Error: " + ex.Message);
                EnableDisableControls(btnCancel, true, true);
                EnableDisableControls(btnStart, true, true);
                EnableDisableControls(progressBar1, false, false);
            }
        }

        // Method to enable or disable a control
        private void EnableDisableControls(Control control, bool enableDisable, bool showHide)
        {
            // When called from a worker thread, it re-enters itself through Invoke, so the
            // property changes happen on the UI thread.
            if (control.InvokeRequired)
            {
                control.Invoke((Action)(() => EnableDisableControls(control, enableDisable, showHide)));
            }
            else
            {
                control.Enabled = enableDisable;
                control.Visible = showHide;
            }

        }

        // Verifica che il file dell'archivio resti all'interno della cartella indicata
        private static bool IsInsideFolder(string baseFolder, string fileName)
        {
            // An empty base resolves against the current directory. The appended separator keeps
            // C:\BB from matching C:\BBx.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath = basePath + Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // Example: base C:\BB with entry Config/a.ini gives C:\BB\Config\a.ini, which is
            // accepted; ../a.ini gives C:\a.ini, which is rejected.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        // Method to copy files and directories
        private void CopyFilesRecursively(string sourcePath, string destinationPath, string filtro = "*.*")
        {
            // Copies the files that are missing from the destination or newer than the copy there,
            // then recurses into subfolders.
            DirectoryInfo sourceDir = new DirectoryInfo(sourcePath);
            DirectoryInfo destinationDir = new DirectoryInfo(destinationPath);

            // Create destination directory if it doesn't exist
            if (!destinationDir.Exists)
            {
                destinationDir.Create();
            }

            // Copy files
            foreach (FileInfo file in sourceDir.GetFiles(filtro))
            {
                string destinationFilePath = Path.Combine(destinationPath, file.Name);
                // Verifica se il file di destinazione esiste e controlla l'ultima data di modifica
                if (!File.Exists(destinationFilePath) || file.LastWriteTime > new FileInfo(destinationFilePath).LastWriteTime)
                {
                    file.CopyTo(destinationFilePath, true); // Il secondo parametro 'true' indica se sovrascrivere il file
                }
            }

            // Copy subdirectories
            foreach (DirectoryInfo subDir in sourceDir.GetDirectories())
            {
                string destinationSubDirPath = Path.Combine(destinationPath, subDir.Name);
                // The recursive call uses the default *.* filter, so a narrower filter would apply
                // only to the top folder.
                CopyFilesRecursively(subDir.FullName, destinationSubDirPath);
            }
        }

        // Method to close the form
        public void ChiudiForm()
        {
            // thrRestore calls this from its own thread, so Invoke moves the close onto the UI
            // thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(ChiudiForm));
            }
            else
            {
                this.Close();
            }
        }

        // Rilascio delle risorse
        protected override void Dispose(bool disposing)
        {
            // components holds timer1, so disposing the form also disposes the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Inizializzazione dei controlli della maschera
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Restore));
            this.optQslImage = new System.Windows.Forms.CheckBox();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.labelPath = new System.Windows.Forms.Label();
            this.btnSelectFolder = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.btnSelectFolderDB = new System.Windows.Forms.Button();
            this.labelPathDB = new System.Windows.Forms.Label();
            this.txtPathDB = new System.Windows.Forms.TextBox();
            this.chkRestoreConfigurazione = new System.Windows.Forms.CheckBox();
            this.chkRestoreDB = new System.Windows.Forms.CheckBox();
            this.chkRestoreCustomAwards = new System.Windows.Forms.CheckBox();
            this.chkRestoreMyManager = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            //
            // optQslImage
            //
            this.optQslImage.AutoSize = true;
            this.optQslImage.Location = new System.Drawing.Point(9, 238);
            this.optQslImage.Margin = new System.Windows.Forms.Padding(4);
            this.optQslImage.Name = "optQslImage";
            this.optQslImage.Size = new System.Drawing.Size(147, 20);
            this.optQslImage.TabIndex = 7;
            this.optQslImage.Text = "Restore QSL Image";
            this.optQslImage.UseVisualStyleBackColor = true;
            //
            // txtPath
            //
            this.txtPath.Location = new System.Drawing.Point(193, 172);
            this.txtPath.Margin = new System.Windows.Forms.Padding(4);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(560, 22);
            this.txtPath.TabIndex = 2;
            //
            // labelPath
            //
            this.labelPath.AutoSize = true;
            this.labelPath.Location = new System.Drawing.Point(11, 180);
            this.labelPath.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPath.Name = "labelPath";
            this.labelPath.Size = new System.Drawing.Size(113, 16);
            this.labelPath.TabIndex = 1;
            this.labelPath.Text = "Select backup file";
            //
            // btnSelectFolder
            //
            this.btnSelectFolder.Location = new System.Drawing.Point(763, 172);
            this.btnSelectFolder.Margin = new System.Windows.Forms.Padding(4);
            this.btnSelectFolder.Name = "btnSelectFolder";
            this.btnSelectFolder.Size = new System.Drawing.Size(37, 28);
            this.btnSelectFolder.TabIndex = 3;
            this.btnSelectFolder.Text = "...";
            this.btnSelectFolder.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.btnSelectFolder.UseVisualStyleBackColor = true;
            this.btnSelectFolder.Click += new System.EventHandler(this.btnSelectFolder_Click);
            //
            // btnStart
            //
            this.btnStart.Location = new System.Drawing.Point(196, 347);
            this.btnStart.Margin = new System.Windows.Forms.Padding(4);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(100, 28);
            this.btnStart.TabIndex = 13;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            //
            // btnCancel
            //
            this.btnCancel.Location = new System.Drawing.Point(483, 347);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 28);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // progressBar1
            //
            this.progressBar1.Location = new System.Drawing.Point(9, 305);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(791, 28);
            this.progressBar1.TabIndex = 12;
            this.progressBar1.Visible = false;
            //
            // timer1
            //
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick_1);
            //
            // label1
            //
            this.label1.BackColor = System.Drawing.Color.Yellow;
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(16, 11);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(783, 145);
            this.label1.TabIndex = 0;
            this.label1.Text = "Restore";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // btnSelectFolderDB
            //
            this.btnSelectFolderDB.Location = new System.Drawing.Point(763, 204);
            this.btnSelectFolderDB.Margin = new System.Windows.Forms.Padding(4);
            this.btnSelectFolderDB.Name = "btnSelectFolderDB";
            this.btnSelectFolderDB.Size = new System.Drawing.Size(37, 28);
            this.btnSelectFolderDB.TabIndex = 6;
            this.btnSelectFolderDB.Text = "...";
            this.btnSelectFolderDB.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.btnSelectFolderDB.UseVisualStyleBackColor = true;
            this.btnSelectFolderDB.Click += new System.EventHandler(this.btnSelectFolderDB_Click);
            //
            // labelPathDB
            //
            this.labelPathDB.AutoSize = true;
            this.labelPathDB.Location = new System.Drawing.Point(12, 208);
            this.labelPathDB.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPathDB.Name = "labelPathDB";
            this.labelPathDB.Size = new System.Drawing.Size(99, 16);
            this.labelPathDB.TabIndex = 4;
            this.labelPathDB.Text = "Restore data to";
            //
            // txtPathDB
            //
            this.txtPathDB.Location = new System.Drawing.Point(193, 204);
            this.txtPathDB.Margin = new System.Windows.Forms.Padding(4);
            this.txtPathDB.Name = "txtPathDB";
            this.txtPathDB.Size = new System.Drawing.Size(560, 22);
            this.txtPathDB.TabIndex = 5;
            //
            // chkRestoreConfigurazione
            //
            this.chkRestoreConfigurazione.AutoSize = true;
            this.chkRestoreConfigurazione.Location = new System.Drawing.Point(413, 238);
            this.chkRestoreConfigurazione.Margin = new System.Windows.Forms.Padding(4);
            this.chkRestoreConfigurazione.Name = "chkRestoreConfigurazione";
            this.chkRestoreConfigurazione.Size = new System.Drawing.Size(156, 20);
            this.chkRestoreConfigurazione.TabIndex = 9;
            this.chkRestoreConfigurazione.Text = "Restore configuration";
            this.chkRestoreConfigurazione.UseVisualStyleBackColor = true;
            //
            // chkRestoreDB
            //
            this.chkRestoreDB.AutoSize = true;
            this.chkRestoreDB.Location = new System.Drawing.Point(227, 238);
            this.chkRestoreDB.Margin = new System.Windows.Forms.Padding(4);
            this.chkRestoreDB.Name = "chkRestoreDB";
            this.chkRestoreDB.Size = new System.Drawing.Size(99, 20);
            this.chkRestoreDB.TabIndex = 8;
            this.chkRestoreDB.Text = "Restore DB";
            this.chkRestoreDB.UseVisualStyleBackColor = true;
            //
            // chkRestoreCustomAwards
            //
            this.chkRestoreCustomAwards.AutoSize = true;
            this.chkRestoreCustomAwards.Location = new System.Drawing.Point(631, 236);
            this.chkRestoreCustomAwards.Margin = new System.Windows.Forms.Padding(4);
            this.chkRestoreCustomAwards.Name = "chkRestoreCustomAwards";
            this.chkRestoreCustomAwards.Size = new System.Drawing.Size(173, 20);
            this.chkRestoreCustomAwards.TabIndex = 10;
            this.chkRestoreCustomAwards.Text = "Restore Custom Awards";
            this.chkRestoreCustomAwards.UseVisualStyleBackColor = true;
            //
            // chkRestoreMyManager
            //
            this.chkRestoreMyManager.AutoSize = true;
            this.chkRestoreMyManager.Location = new System.Drawing.Point(9, 266);
            this.chkRestoreMyManager.Margin = new System.Windows.Forms.Padding(4);
            this.chkRestoreMyManager.Name = "chkRestoreMyManager";
            this.chkRestoreMyManager.Size = new System.Drawing.Size(152, 20);
            this.chkRestoreMyManager.TabIndex = 11;
            this.chkRestoreMyManager.Text = "Restore MyManager";
            this.chkRestoreMyManager.UseVisualStyleBackColor = true;
            //
            // Restore
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(817, 388);
            this.Controls.Add(this.chkRestoreMyManager);
            this.Controls.Add(this.chkRestoreCustomAwards);
            this.Controls.Add(this.chkRestoreDB);
            this.Controls.Add(this.chkRestoreConfigurazione);
            this.Controls.Add(this.btnSelectFolderDB);
            this.Controls.Add(this.labelPathDB);
            this.Controls.Add(this.txtPathDB);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnSelectFolder);
            this.Controls.Add(this.labelPath);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.optQslImage);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Restore";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BBLogger Restore";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Restore_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
