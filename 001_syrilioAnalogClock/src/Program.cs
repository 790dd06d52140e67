using System;
using System.Windows.Forms;

namespace syrilioAnalogClock
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the message loop until the form calls Application.Exit.
            Application.Run(new AnalogClockCode());
        }
    }
}
