using System;
using System.Windows.Forms;

namespace ZalvaTro.ContentPlayerMonitor
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            new MonitorCore().Main(args);
        }
    }
}
