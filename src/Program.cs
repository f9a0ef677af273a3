/*
 * Enables visual styles and GDI text rendering, then runs the ServoscribePlayer form's message
 * loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace ServoScribePlayer
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ServoscribePlayer());
        }
    }
}
