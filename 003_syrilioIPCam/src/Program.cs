/*
 * Entry point that runs the camera window on an STA thread until the window's own close logic
 * exits the application.
 */
using System;
using System.Windows.Forms;

namespace syrilioIPCam
{
    static class Program
    {
        /// <summary>
        /// 해당 응용 프로그램의 주 진입점입니다.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new IPCamCode());
        }
    }
}
