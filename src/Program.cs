using System;
using System.Windows.Forms;

namespace StreamWardenPro
{
    static class Program
    {
        /// <summary>
        /// Entry point: runs the main window until it is closed.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
