/*
 * Opens the Restore window when the first argument is Restore, and the Backup window for any other
 * first argument.
 */
using System;
using System.Windows.Forms;

namespace BackupRestore
{
    static class Program
    {
        // Argomenti: Backup|Restore tipo pathdb destinazione pathbb pathEXE
        [STAThread]
        static void Main(string[] args)
        {
            // Fewer than six arguments throw IndexOutOfRangeException before any window is shown.
            if (args[0] == "Restore")
            {
                Application.Run(new Restore(args[1], args[2], args[3], args[4], args[5]));
            }
            else
            {
                Application.Run(new Backup(args[1], args[2], args[3], args[4], args[5]));
            }
        }
    }
}
