/*
 * Entry point: on a single-threaded apartment thread, turns on visual styles and GDI-based text
 * rendering, then runs a Form1 as the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace BrariRel
{
    static class Program
    {
        /// <summary>
        /// De hoofdingang voor de toepassing.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
