/*
 * Shows a borderless, topmost window that takes no focus over one zone of a chosen display, plays
 * an IP camera page in an embedded browser, and then closes itself after a set span. Load reads
 * sixteen command-line values or built-in defaults. It places and sizes the window, fills an HTML
 * template from resources with the camera address, credentials and centering offsets, writes it
 * beside the executable and navigates to it. When no network is available it shows a fixed message
 * page instead. One worker brings the form from zero to full opacity, and another ticks every half
 * second so its completion handler can count elapsed time, watch the parent process and exit when
 * the span runs out.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using Microsoft.VisualBasic.Devices;

namespace syrilioIPCam
{
    public partial class IPCamCode : Form
    {
        /// <summary>
        /// Returning true lets the window appear without taking focus from whatever window is
        /// active.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true; // 폼을 활성화하지 않음
            }
        }
        /// <summary>
        /// Adds the no-activate extended style and clears the app-window style, so clicking the
        /// window does not activate it and it is not forced onto the taskbar.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams Params = base.CreateParams;
                Params.ExStyle |= 0x8000000; // WS_EX_NOACTIVATE
                Params.ExStyle &= ~0x40000; // WS_EX_APPWINDOW
                return Params;
            }
        }
        #region static screen saver
        #region selfAdd
        private String strZoneName;
        private String strZoneX;
        private String strZoneY;
        private String strZoneW;
        private String strZoneH;
        private String strSource;
        private String strMediaStorage;
        private String strMoveX;
        private String strMoveY;
        private String strUser;
        private String strPasswd;
        private String strDisplayIndex;
        private String strStartTime;
        private String strEndTime;
        private String strOrder;
        private DateTime dtStart;
        /// <summary>
        /// Length of the display span in 500 ms steps, set in Load, against which CloseCount is
        /// compared.
        /// </summary>
        private int TotalCloseCounts;
        private int CloseCount;
        /// <summary>
        /// Process whose existence is checked on every tick; zero, the default, turns the check
        /// off.
        /// </summary>
        private int iParentProcId;
        #endregion
        #endregion

        #region coding
        public IPCamCode()
        {
            InitializeComponent();
            Cursor.Hide();
        }
        private void IPCamCode_Load(object sender, EventArgs e)
        {
            CloseCount = 0;
            dtStart = DateTime.Now;

            // GetCommandLineArgs puts the executable path at index 0, so exactly 17 entries means
            // all 16 values were given; any other count falls back to the defaults below as a
            // whole.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length == 17)
            {
                strZoneName = args[1];
                strZoneX = args[2];
                strZoneY = args[3];
                strZoneW = args[4];
                strZoneH = args[5];
                strSource = args[6];
                strMediaStorage = args[7] + "\\";
                strMoveX = args[8];
                strMoveY = args[9];
                strUser = args[10];
                strPasswd = args[11];
                strDisplayIndex = args[12];
                strStartTime = args[13];
                strEndTime = args[14];
                strOrder = args[15];
                iParentProcId = int.Parse(args[16]);
            }
            else
            {
                strZoneName = "undefined";
                strZoneX = "0";
                strZoneY = "0";
                strZoneW = "640";
                strZoneH = "480";
                strSource = "10.10.18.129";
                strMediaStorage = AppDomain.CurrentDomain.BaseDirectory;
                strMoveX = "0";
                strMoveY = "0";
                strUser = "admin";
                strPasswd = "1234";
                strDisplayIndex = "0";
                strStartTime = "00:00:00";
                strEndTime = "00:00:10";
                strOrder = String.Empty;
                iParentProcId = 0;
            }

            // Both times parse as times of day on the same date. An end before the start lies on
            // the next day.
            TimeSpan tsBetween = new TimeSpan(Convert.ToDateTime(strStartTime).Ticks);
            TimeSpan teBetween = new TimeSpan(Convert.ToDateTime(strEndTime).Ticks);
            TimeSpan ttBetween = teBetween - tsBetween + (teBetween < tsBetween ? TimeSpan.FromDays(1) : TimeSpan.Zero);
            // Counts half-second steps in the span: 00:00:00 to 00:00:10 gives 10,000 ms / 500 =
            // 20, and 23:59:50 to 00:00:10 wraps to 20 s, which is also 20. Equal times give 0,
            // which ends the app on the first tick.
            TotalCloseCounts = Convert.ToInt32(ttBetween.TotalMilliseconds) / 500;


            this.Text = strZoneName;
            // The close loop starts here, while elapsed time is measured from dtStart, which was
            // set at the top of Load.
            AutoClose.RunWorkerAsync();
            // Zone coordinates are relative to the bounds of the selected screen; an index past
            // the last entry of Screen.AllScreens throws.
            Screen oScreen = Screen.AllScreens[int.Parse(strDisplayIndex)];
            StartPosition = FormStartPosition.Manual;
            Location = new Point((oScreen.Bounds.Location.X + int.Parse(strZoneX)), (oScreen.Bounds.Location.Y + int.Parse(strZoneY)));
            ClientSize = new Size(int.Parse(strZoneW), int.Parse(strZoneH));


            if (new Computer().Network.IsAvailable)
            {
                String textVal = Properties.Resources.IPCamPackage;
                float offsetX = 0;
                String strOffsetX = String.Empty;
                // The camera page is fixed at 640x480 and is shifted by half the size difference
                // to centre it. The division is on ints, so a width of 800 gives "80", 320 gives
                // "-160", and 641 gives "0".
                if (int.Parse(strZoneW) > 640)
                {
                    offsetX = (int.Parse(strZoneW) - 640) / 2;
                    strOffsetX = offsetX.ToString("0");
                }
                else
                {
                    offsetX = (640 - int.Parse(strZoneW)) / 2;
                    strOffsetX = "-" + offsetX.ToString("0");
                }
                float offsetY = 0;
                String strOffsetY = String.Empty;
                if (int.Parse(strZoneH) > 480)
                {
                    offsetY = (int.Parse(strZoneH) - 480) / 2;
                    strOffsetY = offsetY.ToString("0");
                }
                else
                {
                    offsetY = (480 - int.Parse(strZoneH)) / 2;
                    strOffsetY = "-" + offsetY.ToString("0");
                }


                // Each HTML comment marker in the resource template is replaced by its value.
                textVal = textVal.Replace("<!--IPCamX-->", strOffsetX);
                textVal = textVal.Replace("<!--IPCamY-->", strOffsetY);
                textVal = textVal.Replace("<!--IPCamWidth-->", "640");
                textVal = textVal.Replace("<!--IPCamHeight-->", "480");
                textVal = textVal.Replace("<!--IPCamAddress-->", strSource);
                textVal = textVal.Replace("<!--IPCamUserID-->", strUser);
                textVal = textVal.Replace("<!--IPCamUserPW-->", strPasswd);

                String strExePath = Application.StartupPath;
                // The file is named after the source with dots turned into underscores, so
                // "a.b.c.d" becomes "a_b_c_d.html" in the startup folder.
                String strFilePath = strExePath + "/" + strSource.Replace(".", "_") + ".html";

                // The file is written only when it is missing or its text differs from the new
                // page; deleting it first makes AppendAllText produce a fresh file.
                if (!File.Exists(strFilePath))
                {
                    File.AppendAllText(strFilePath, textVal, Encoding.UTF8);
                }
                else
                {
                    String oldText = File.ReadAllText(strFilePath);
                    if (textVal != oldText)
                    {
                        File.Delete(strFilePath);
                        File.AppendAllText(strFilePath, textVal, Encoding.UTF8);
                    }
                }
                // Backslashes in the Windows path become forward slashes to form a file URI.
                webBrowser1.Navigate(new Uri("file:///" + strFilePath.Replace("\\", "/")));
            }
            else
            {
                // Without a network, an inline page with white text on black is shown instead of
                // writing a file.
                String strNoConnetHtml = "";
                strNoConnetHtml += "<html>\n";
                strNoConnetHtml += "<head>\n";
                strNoConnetHtml += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">\n";
                strNoConnetHtml += "<title></title>\n";
                strNoConnetHtml += "<style type=\"text/css\">\n";
                strNoConnetHtml += "<!--\n";
                strNoConnetHtml += "body {margin-left: 10px; margin-top: 10px; margin-right: 10px; margin-bottom: 10px; background-color: #000000;}\n";
                strNoConnetHtml += "-->\n";
                strNoConnetHtml += "</style>\n";
                strNoConnetHtml += "</head>\n";
                strNoConnetHtml += "<body>\n";
                strNoConnetHtml += "<font color='#FFFFFF'>[IP Cam] Device Not Found.</font>";
                strNoConnetHtml += "</body>\n";
                strNoConnetHtml += "</html>\n";
                webBrowser1.DocumentText = strNoConnetHtml;
            }
            // The form starts at opacity 0, so it becomes visible only from this point.
            UpOpacity.RunWorkerAsync();
        }
        public delegate void UpdateOpacity(float opacity);
        private void FormOpacity(float opacity)
        {
            Opacity = opacity;
        }
        private void UpOpacity_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs off the UI thread, so the opacity change is posted to the form's thread
            // with BeginInvoke.
            this.BeginInvoke(new UpdateOpacity(FormOpacity), 1f);
        }
        private void AutoClose_DoWork(object sender, DoWorkEventArgs e)
        {
            // One tick of the close loop; the completion handler does the counting.
            Thread.Sleep(500);
        }
        private void AutoClose_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Elapsed time is counted in whole 500 ms steps with at least one per tick, so a slow
            // tick of 1,300 ms adds 2. Resetting dtStart keeps the next tick from counting the
            // same time again.
            DateTime dtNow = DateTime.Now;
            TimeSpan ttBetween = dtNow - dtStart;
            int ticks = Convert.ToInt32(ttBetween.TotalMilliseconds) / 500;
            if (ticks < 1)
            {
                ticks = 1;
            }
            CloseCount += ticks;
            
            dtStart = dtNow;

            // Exits once CloseCount reaches TotalCloseCounts.
            if (CloseCount > TotalCloseCounts - 1)
            {
                Application.ExitThread();
                Application.Exit();
            }
            else
            {
                if (iParentProcId > 0)
                {
                    try
                    {
                        // GetProcessById throws when no process has that id, so the app exits once
                        // the parent is gone.
                        Process.GetProcessById(iParentProcId).Dispose();
                    }
                    catch (Exception)
                    {
                        Application.Exit();
                        Application.ExitThread();
                        return;
                    }
                }
                // Restarts the worker for the next half-second tick.
                AutoClose.RunWorkerAsync();
            }
        }
        #endregion
    }
}
