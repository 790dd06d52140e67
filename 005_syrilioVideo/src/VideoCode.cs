/*
 * Plays one zone of a screen layout as a borderless, topmost, non-activating window: either a
 * video file through a DirectShow filter graph or, for the "[RISC-VideoIn]" source, a black
 * browser page reading "Video In". Load reads fifteen command-line parameters (or demo defaults),
 * places and sizes the window on the chosen display, then calls Startup, which builds the graph
 * and starts a worker that fades the form in. Graph completion events arrive through WndProc,
 * which rewinds and replays or exits after the repeat count. A 500 ms AutoClose worker loop counts
 * half-second ticks against the play length and exits when that limit is reached or when the
 * parent process has gone.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using QuartzTypeLib;
using x86v4DLL;
 
namespace syrilioVideo
{
    public partial class VideoCode : Form
    {
        /// <summary>
        /// Graph events are posted to this form as a private WM_APP-range message so WndProc can
        /// tell them apart from system messages.
        /// </summary>
        const int WM_APP = 32768;
        const int WM_GRAPHNOTIFY = WM_APP + 1;
        const int EC_COMPLETE = 1;
        const int WS_CHILD = 0x40000000;
        const int WS_CLIPCHILDREN = 0x02000000;
        string strZoneName;
        string strZoneX;
        string strZoneY;
        string strZoneW;
        string strZoneH;
        string strSource;
        string strMute;
        string strVolume;
        string strRepeatNum;
        string strPlayLength;
        string strDisplayIndex;
        string strStartTime;
        string strEndTime;
        string strOrder;
        /// <summary>
        /// Timestamp of the last AutoClose tick, used to measure how many half-second steps really
        /// passed.
        /// </summary>
        DateTime dtStart;
        int TotalCloseCounts;
        int CloseCount;
        int iParentProcId;
        /// <summary>
        /// The filter graph and the interfaces below are all casts of this one COM object; CleanUp
        /// releases them together.
        /// </summary>
        private FilgraphManager m_objFilterGraph = null;
        private IBasicAudio m_objBasicAudio = null;
        private IVideoWindow m_objVideoWindow = null;
        private IMediaEvent m_objMediaEvent = null;
        private IMediaEventEx m_objMediaEventEx = null;
        private IMediaPosition m_objMediaPosition = null;
        private IMediaControl m_objMediaControl = null;
        bool bUseDirectShow;
        public delegate void UpdateOpacity(float opacity);
        /// <summary>
        /// Keeps the zone window from taking focus away from other windows when it is shown.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // WS_EX_NOACTIVATE stops clicks from activating the form; clearing WS_EX_APPWINDOW
                // keeps it from being forced onto the taskbar.
                cp.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
                cp.ExStyle &= ~0x00040000; // WS_EX_APPWINDOW
                return cp;
            }
        }
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_GRAPHNOTIFY)
            {
                // Drains every queued graph event in one message; GetEvent with a zero timeout
                // fails once the queue is empty, and the catch ends the loop.
                while (true)
                {
                    try
                    {
                        int EventCode;
                        int Param1;
                        int Param2;
                        m_objMediaEventEx.GetEvent(out EventCode, out Param1, out Param2, 0);
                        // Each event fetched by GetEvent has its parameters freed before the code
                        // is examined.
                        m_objMediaEventEx.FreeEventParams(EventCode, Param1, Param2);

                        if (EventCode == EC_COMPLETE)
                        {
                            m_objMediaControl.Stop();
                            // A repeat count of 0 or less never exits here, so the clip loops
                            // until AutoClose ends the program; with "2" the second completion
                            // exits.
                            if (int.Parse(strRepeatNum) > 0)
                            {
                                nCompletePlayNum++;
                                if (nCompletePlayNum == int.Parse(strRepeatNum))
                                {
                                    Application.ExitThread();
                                    Application.Exit();
                                    break;
                                }
                            }
                            // Rewinds to the start and runs again for the next pass.
                            m_objMediaPosition.CurrentPosition = 0;
                            m_objMediaControl.Run();            
                        }
                    }
                    catch (Exception)
                    {
                        break;                        
                    }              
                    Application.DoEvents();
                }                
            }
            // A WM_CLOSE (16) from outside ends the whole application, not just this form.
            if (m.Msg == 16) // WM_CLOSE
            {
                Application.ExitThread();
                Application.Exit();
            }
            base.WndProc(ref m);
        }
        public VideoCode()
        {
            InitializeComponent();
            // Hides the mouse pointer for the life of the process.
            Cursor.Hide();
        }
        private void VideoCode_Load(object sender, EventArgs e)
        {
            CloseCount = 0;
            PlayCount = 0;
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so exactly 15 parameters are expected; any other
            // count falls back to demo values.
            if (args.Length == 16)
            {
                strZoneName = args[1];
                strZoneX = args[2];
                strZoneY = args[3];
                strZoneW = args[4];
                strZoneH = args[5];
                strSource = args[6];
                strMute = args[7];
                strVolume = args[8];
                strRepeatNum = args[9];
                strPlayLength = args[10];
                strDisplayIndex = args[11];
                strStartTime = args[12];
                strEndTime = args[13];
                strOrder = args[14];
                iParentProcId = int.Parse(args[15]);
            }
            else
            {
                strZoneName = "undefined";
                strZoneX = "0";
                strZoneY = "100";
                strZoneW = "640";
                strZoneH = "480";
                strSource = AppDomain.CurrentDomain.BaseDirectory + "demo.wmv";
                strMute = "N";
                // DirectShow volume is in hundredths of a decibel, from -10000 (silent) to 0
                // (full).
                strVolume = "-2200";
                strRepeatNum = "2";
                strPlayLength = "30";
                strDisplayIndex = "0";
                strStartTime = "00:00:00";
                strEndTime = "00:00:10";
                strOrder = "0";
                iParentProcId = 0;
            }
            TimeSpan startSpan, endSpan, showSpan;
            // Converting the time strings yields dates whose difference is the show span; Duration
            // makes it positive, so "00:00:00" to "00:00:10" gives 10 s, which is 20 half-second
            // counts.
            startSpan = new TimeSpan(Convert.ToDateTime(strStartTime).Ticks);
            endSpan = new TimeSpan(Convert.ToDateTime(strEndTime).Ticks);
            showSpan = (endSpan - startSpan).Duration();
            TotalCloseCounts = Convert.ToInt32(showSpan.TotalMilliseconds) / 500;
            // AutoClose ticks every 500 ms, so a play length of 30 s becomes 60 ticks.
            TotalPlayCounts = int.Parse(strPlayLength) * 2;
            this.Text = strZoneName;
            Screen screen = Screen.AllScreens[int.Parse(strDisplayIndex)];
            StartPosition = FormStartPosition.Manual;
            // Zone offsets are relative to the chosen display; a screen starting at X 1920 with
            // zone X 0 puts the form at 1920.
            Location = new Point(screen.Bounds.Location.X + int.Parse(strZoneX), screen.Bounds.Location.Y + int.Parse(strZoneY));
            ClientSize = new Size(int.Parse(strZoneW), int.Parse(strZoneH));            
            panel1.BringToFront();
            // Playback starts before the parent check below, so a missing parent still exits right
            // after the graph has been built.
            Startup();

            if (iParentProcId > 0)
            {
                try
                {
                    // GetProcessById throws when no process has that id, which is taken as the
                    // parent having ended.
                    Process.GetProcessById(iParentProcId).Dispose();
                }
                catch 
                {
                    Application.ExitThread();
                    Application.Exit();
                    return;
                }
            }
            dtStart = DateTime.Now;
            // Starts the self-restarting half-second loop that enforces the play length.
            AutoClose.RunWorkerAsync();  
        }
        public void Startup()
        {
            // The panel stays hidden until the fade-in reaches full opacity, so the video window
            // appears only then.
            panel1.Visible = false;
            if (strSource != "[RISC-VideoIn]")
            {
                if (File.Exists(strSource))
                {                    
                    // Releases any previous graph before building a new one.
                    CleanUp();
                    bUseDirectShow = true;
                    try
                    {
                        // RenderFile builds the whole decode and render chain for the file; a
                        // failure leaves no graph, so Startup returns without fading in.
                        m_objFilterGraph = new FilgraphManager();
                        ((IMediaControl)m_objFilterGraph).RenderFile(strSource);
                    }
                    catch (Exception)
                    {                        
                        CleanUp();
                        return;
                    }
                    try
                    {
                        m_objBasicAudio = m_objFilterGraph as IBasicAudio;
                        if (strMute.ToUpper() == "N")
                        {
                            m_objBasicAudio.Volume = int.Parse(strVolume);
                        }
                        else
                        {
                            // Mute is done by setting the lowest volume rather than by stopping
                            // audio.
                            m_objBasicAudio.Volume = -10000;
                        }
                    }
                    catch (Exception)
                    {
                        m_objBasicAudio = null;
                    }
                    try
                    {
                        m_objVideoWindow = m_objFilterGraph as IVideoWindow;
                        // Parents the video renderer to the panel as a child window and sizes it
                        // to the panel's client area, so the picture fills the zone.
                        m_objVideoWindow.Owner = (int)panel1.Handle;
                        m_objVideoWindow.WindowStyle = WS_CHILD | WS_CLIPCHILDREN;
                        m_objVideoWindow.SetWindowPosition(panel1.ClientRectangle.Left, panel1.ClientRectangle.Top, panel1.ClientRectangle.Width, panel1.ClientRectangle.Height);
                    }
                    catch (Exception)
                    {
                        m_objVideoWindow = null;
                    }
                    m_objMediaEvent = m_objFilterGraph as IMediaEvent;
                    m_objMediaEventEx = m_objFilterGraph as IMediaEventEx; 
                    // Routes graph events such as EC_COMPLETE to this form's WndProc as
                    // WM_GRAPHNOTIFY.
                    m_objMediaEventEx.SetNotifyWindow((int)this.Handle, WM_GRAPHNOTIFY, 0);
                    m_objMediaPosition = m_objFilterGraph as IMediaPosition; 
                    m_objMediaControl = (IMediaControl)m_objFilterGraph;
                    m_objMediaControl.Run();
                    UpOpacity.RunWorkerAsync(); 
                }
                else
                {
                    CleanUp();
                    return;
                }
                
            }
            else
            {
                // For the video-in source no graph is built, so the form only shows this page and
                // closes on the play length alone.
                string strHtml = "";
                strHtml += "<html>\n";
                strHtml += "<head>\n";
                strHtml += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">\n";
                strHtml += "<title></title>\n";
                strHtml += "<style type=\"text/css\">\n";
                strHtml += "<!--\n";
                strHtml += "body {margin-left: 10px; margin-top: 10px; margin-right: 10px; margin-bottom: 10px; background-color: #000000;}\n";
                strHtml += "-->\n";
                strHtml += "</style>\n";
                strHtml += "</head>\n";
                strHtml += "<body>\n";
                strHtml += "<font color='#FFFFFF'>Video In</font>";
                strHtml += "</body>\n";
                strHtml += "</html>\n";

                WebBrowser wb1 = new WebBrowser();
                wb1.Location = new Point(0, 0);
                // The browser takes the form's size at this point, after Load has set ClientSize.
                wb1.Size = Size;
                this.Controls.Add(wb1);
                wb1.BringToFront();
                wb1.ScriptErrorsSuppressed = false;
                wb1.ScrollBarsEnabled = false;

                wb1.DocumentText = strHtml;

                UpOpacity.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Stops the graph and detaches the event window and video window from this form before
        /// dropping the references, so no notifications or child windows outlive them.
        /// </summary>
        public void CleanUp()
        {
            if (m_objMediaControl != null)
            {
                m_objMediaControl.Stop();
            }
            if (m_objMediaEventEx != null)
            {
                m_objMediaEventEx.SetNotifyWindow(0, 0, 0);
            }
            if (m_objVideoWindow != null)
            {
                m_objVideoWindow.Visible = 0;
                m_objVideoWindow.Owner = 0;
            }
            if (m_objMediaControl != null)
            {
                m_objMediaControl = null;
            }
            if (m_objMediaPosition != null)
            {
                m_objMediaPosition = null;
            }
            if (m_objMediaEventEx != null)
            {
                m_objMediaEventEx = null;
            }
            if (m_objMediaEvent != null)
            {
                m_objMediaEvent = null;
            }
            if (m_objVideoWindow != null)
            {
                m_objVideoWindow = null;
            }
            if (m_objBasicAudio != null)
            {
                m_objBasicAudio = null;
            }
            if (m_objFilterGraph != null)
            {
                m_objFilterGraph = null;
            }
        }
        /// <summary>
        /// Runs on the UI thread; the form starts at opacity 0 and is shown fully in one step.
        /// </summary>
        void FormOpacity(float opacity)
        {
            Opacity = opacity;            
            if (opacity == 1.0f)
            {
                // Only the DirectShow path has video in the panel; the video-in page is its own
                // control.
                if (bUseDirectShow == true)
                {
                    panel1.Visible = true;
                }
                xGlobal.SetTwoWindowsOrder(this.Handle.ToInt32(), int.Parse(strOrder));
            }
        }
        /// <summary>
        /// Marshals the opacity change onto the UI thread with BeginInvoke, since the worker runs
        /// on a pool thread.
        /// </summary>
        private void UpOpacity_DoWork(object sender, DoWorkEventArgs e)
        {
            BeginInvoke(new UpdateOpacity(FormOpacity), new object[] { 1.0f });      
        }
        int TotalPlayCounts;
        int PlayCount;
        /// <summary>
        /// Completed passes counted by WndProc, read by AutoClose to decide whether repeats are
        /// done.
        /// </summary>
        int nCompletePlayNum;
        private void AutoClose_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each run of this worker is one half-second tick; RunWorkerCompleted restarts it.
            System.Threading.Thread.Sleep(500);
        }
        private void AutoClose_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DateTime dtEnd = DateTime.Now;
            TimeSpan elapsed = dtEnd - dtStart;
            // Counts the real half-second steps passed, so a slow tick is not lost: 1230 ms gives
            // 2, and anything under 500 ms still counts as 1.
            int ticks = Convert.ToInt32(elapsed.TotalMilliseconds) / 500;
            if (ticks < 1)
            {
                ticks = 1;            
            }
            PlayCount = PlayCount + ticks;
            dtStart = dtEnd;
            // With 60 total ticks the limit is reached once PlayCount passes 59, about 30 s after
            // start.
            if (PlayCount > TotalPlayCounts - 1)
            {
                // With a positive repeat count, the timer closes only after all repeats finished,
                // unless no graph plays (no file, a failed render or the Video In page); otherwise
                // it closes at the play length.
                if (int.Parse(strRepeatNum) < 1 || nCompletePlayNum == int.Parse(strRepeatNum) || m_objMediaControl == null)
                {
                    Application.ExitThread();
                    Application.Exit();
                    return;
                }
            }            
            // Each tick also checks that the launching process is still alive.
            if (iParentProcId > 0)
            {
                try
                {
                    Process.GetProcessById(iParentProcId).Dispose();                    
                }
                catch
                {
                    Application.ExitThread();
                    Application.Exit();
                    return;
                }
            }
            // Schedules the next tick; the loop ends only through one of the exits above.
            AutoClose.RunWorkerAsync();
        }
        protected override void Dispose(bool disposing)
        {
            // Stops and detaches the graph before the form's handles are destroyed.
            CleanUp();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
