/*
 * Starts the map manager's main form after checking a named mutex for another running instance,
 * and exits unless the user chooses to continue anyway. An exception that escapes the form ends
 * the run, with an offer to relaunch the same executable. After the form closes or fails, the
 * manager's temp subfolder path goes to Form1.RemoveDirectory, and any exception from that call is
 * ignored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.MessageBox;

namespace QuanoFen
{
    static class Program
    {
        /// <summary>
        /// Held in a static field so the mutex stays referenced, and its name stays taken, for the
        /// whole run.
        /// </summary>
        static Mutex mutex;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool IsNew = false;
            // IsNew comes back false when another process already owns a mutex with this name.
            mutex = new Mutex(false, "PELVETO-Map-Manager-Mutex-Check", out IsNew);
            if (!IsNew)
            {
                var Check = MessageBox.Show("Another instance of the PELVETO Map Manager is already running! Do you really want to open another instance of this program? (It is recommended that you do not!)", "PELVETO Map Manager", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (Check != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            try
            {
                Application.Run(new Form1());
            }
            catch (Exception)
            {
                MessageBoxResult Result = System.Windows.MessageBox.Show("An error has occoured and the program must close. Sorry for the inconvenience.\n\nWould you like to attempt to relaunch the program?", "Error", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (Result == MessageBoxResult.Yes && File.Exists(Application.ExecutablePath))
                {
                    // Only relaunches when the user answers Yes and the executable still exists on
                    // disk.
                    Process.Start(Application.ExecutablePath);
                }
            }

            try
            {
                Form1.RemoveDirectory(Path.GetTempPath() + "PELVETO Map Manager\\");
            }
            catch (Exception)
            {
            }
        }
    }
}
