/*
 * Runs the Windows Forms message loop with one PdfCode window, which ends the process itself.
 */
using System;
using System.Windows.Forms;

namespace syrilioPDF
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new PdfCode());
        }
    }

}
