/*
 * Entry point: enables visual styles and runs MAIN_Form as the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace RENVILIN
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MAIN_Form());
        }
    }
}
