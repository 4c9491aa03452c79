using System;
using System.Windows.Forms;

namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    /// <summary>
    /// The cloud database migration utility's start: its main window (open a repository, sign in to the cloud, analyze,
    /// migrate the users and groups, finalize).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
