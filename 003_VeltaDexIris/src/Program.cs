using System;
using System.Windows.Forms;

namespace VeltaDex.Iris
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application. It is started from its own folder: the
        /// configuration and data files are read from the working directory.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, otherwise it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new IrisGUI());
        }
    }
}
