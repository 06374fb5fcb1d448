/*
 * Sets visual styles and GDI text rendering before the main window 视觉编辑主界面 is created, then runs
 * it until it closes.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new 视觉编辑主界面());
        }
    }
}
