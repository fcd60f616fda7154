using System;
using System.Windows.Forms;

namespace EIPDIOUtility
{
    static class Program
    {
        /// <summary>
        /// Starts the program on its start window.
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
