/*
 * Starts the converter: turns on visual styles, sets the default text rendering, then runs the
 * main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace TorroRo
{
    static class Program
    {
        /// <summary>
        /// Starts the converter's window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }
    }
}
