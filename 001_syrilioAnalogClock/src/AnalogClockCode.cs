/*
 * Shows a borderless, topmost clock window that does not take focus, draws the clock from an HTML
 * template in a WebBrowser control, and closes itself after a set span of time. The load handler
 * reads thirteen command-line values or fixed defaults, fits a square into the given zone on the
 * chosen screen, fills the template's placeholders and starts two background workers. UpOpacity
 * makes the hidden form visible by setting its opacity on the UI thread. AutoClose sleeps for half
 * a second per run, and its completion handler adds up elapsed half-second ticks until the
 * start-to-end span is used up or the parent process is gone.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using syrilioAnalogClock.Properties;

namespace syrilioAnalogClock
{
    public class AnalogClockCode : Form
    {
        public AnalogClockCode()
        {
            InitializeComponent();
            Cursor.Hide();
        }

        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
                cp.ExStyle &= ~0x00040000; // WS_EX_APPWINDOW
                return cp;
            }
        }

        /// <summary>
        /// Works with WS_EX_NOACTIVATE so the clock appears without stealing focus from the current
        /// window.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        string strZoneName;
        string strZoneX;
        string strZoneY;
        string strZoneW;
        string strZoneH;
        string strSource;
        string strBgTransparent;
        string strSecondHand;
        string strDisplayIndex;
        string strStartTime;
        string strEndTime;
        string strOrder;
        DateTime dtStart;
        int TotalCloseCounts;
        int CloseCount;
        int iParentProcId;
        private int ClockSize;
        private int ClockRadius;

        private void AnalogClockCode_Load(object sender, EventArgs e)
        {
            CloseCount = 0;
            dtStart = DateTime.Now;

            string[] strArgs = Environment.GetCommandLineArgs();
            // Fourteen entries means the program path plus the thirteen values. Any other count
            // uses the defaults: a 200x200 clock for one minute with no parent process check.
            if (strArgs.Length == 14)
            {
                strZoneName = strArgs[1];
                strZoneX = strArgs[2];
                strZoneY = strArgs[3];
                strZoneW = strArgs[4];
                strZoneH = strArgs[5];
                strSource = strArgs[6];
                strBgTransparent = strArgs[7];
                strSecondHand = strArgs[8];
                strDisplayIndex = strArgs[9];
                strStartTime = strArgs[10];
                strEndTime = strArgs[11];
                strOrder = strArgs[12];
                iParentProcId = int.Parse(strArgs[13]);
            }
            else
            {
                strZoneName = "undefined";
                strZoneX = "0";
                strZoneY = "0";
                strZoneW = "200";
                strZoneH = "200";
                strSource = "clock3";
                strBgTransparent = "0";
                strSecondHand = "1";
                strDisplayIndex = "0";
                strStartTime = "00:00:00";
                strEndTime = "00:01:00";
                strOrder = string.Empty;
                iParentProcId = 0;
            }

            int x = int.Parse(strZoneX);
            int y = int.Parse(strZoneY);
            int w = int.Parse(strZoneW);
            int h = int.Parse(strZoneH);
            // Takes the shorter side and centres the square in the zone. For example, a 300x200
            // zone at (0,0) gives wh=200, x = 0 + (100 >> 1) = 50 and y = 0.
            int wh = (w<=h)? w: h;
            x += (w-wh) >> 1;
            y += (h-wh) >> 1;
            strZoneX = x.ToString();
            strZoneY = y.ToString();
            strZoneW = strZoneH = wh.ToString();
        
            // A time-only string is parsed as a time on the current date, so only the time of day
            // matters once the two values are subtracted.
            TimeSpan tsStartTime = new TimeSpan(Convert.ToDateTime(strStartTime).Ticks);
            TimeSpan tsEndTime = new TimeSpan(Convert.ToDateTime(strEndTime).Ticks);

            TimeSpan duration = tsEndTime - tsStartTime;
            duration = duration + (tsEndTime < tsStartTime ? TimeSpan.FromDays(1) : TimeSpan.Zero);

            // Counts the duration in 500 ms ticks; e.g. 00:00:00 to 00:01:00 gives 60000 / 500 =
            // 120 ticks. An end before the start lies on the next day.
            TotalCloseCounts = Convert.ToInt32(duration.TotalMilliseconds) / 500;

            this.Text = strZoneName;

            // Timing starts here, before the window is placed and the page is loaded.
            AutoClose.RunWorkerAsync();

            // The display index selects an entry of Screen.AllScreens, so an index with no
            // matching screen throws.
            Screen currentScreen = Screen.AllScreens[int.Parse(strDisplayIndex)];

            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new Point(currentScreen.Bounds.Location.X + int.Parse(strZoneX), currentScreen.Bounds.Location.Y + int.Parse(strZoneY));
            this.ClientSize = new System.Drawing.Size(int.Parse(strZoneW), int.Parse(strZoneH));

            //İmaj yolu normal imajdan
            string imgPath = AppDomain.CurrentDomain.BaseDirectory + "ClockPic\\" + strSource + ".png";

            // Odd widths are rounded up to the next even number so the radius divides exactly. For
            // example, 201 becomes 202, which gives a radius of 101.
            if(int.Parse(strZoneW) % 2 != 0)
            {
                ClockSize = int.Parse(strZoneW) + 1;
            }
            else
            {
                ClockSize = int.Parse(strZoneW);
            }
            
            ClockRadius = ClockSize / 2;

            string strClock = Resources.AnalogClock; 

            // Fills the template's comment-style placeholders. Backslashes in the image path
            // become slashes so it forms a file URL.
            strClock = strClock.Replace("<!--secondHand-->", strSecondHand)
                .Replace("<!--CLOCKRADIUS-->", ClockRadius.ToString())
                .Replace("<!--CLOCKIMAGE-->", "file:///" + imgPath.Replace("\\", "/"))
                .Replace("<!--CLOCKIMAGESIZE-->", ClockSize.ToString());

            webBrowser1.DocumentText = strClock;
            UpOpacity.RunWorkerAsync();
        }

        public delegate void UpdateOpacity(float opacity);
        private void FormOpacity(float opacity)
        {
            Opacity = opacity;
        }
        private void UpOpacity_DoWork(object sender, DoWorkEventArgs e)
        {
            // BeginInvoke runs the opacity change on the form's own thread. The form starts with
            // an opacity of 0.
            this.BeginInvoke(new UpdateOpacity(this.FormOpacity), new object[] { 1.0f });
        }

        private void AutoClose_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(500);
        }

        private void AutoClose_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {         
            DateTime dtNow = DateTime.Now;

            TimeSpan diff = dtNow - dtStart;

            // Uses the time that has actually passed rather than assuming 500 ms, so delays still
            // count. For example, 1250 ms gives 2 ticks. At least one tick is always added.
            int ticks = Convert.ToInt32(diff.TotalMilliseconds) / 500;
            if (ticks < 1)
                ticks = 1;

            CloseCount += ticks;
            dtStart = dtNow;
            // With 120 total ticks, the app exits once the count reaches 120. A total of 0 ends it
            // on the first completion.
            if (CloseCount > TotalCloseCounts - 1)
            {
                Application.ExitThread();
                Application.Exit();
            }
            else
            {
                // GetProcessById throws when no process has that id, so the clock ends once its
                // parent is gone. The handle it returns is released straight away. A parent id of
                // 0 skips this check.
                if (iParentProcId > 0)
                {
                    try
                    {
                        System.Diagnostics.Process.GetProcessById(iParentProcId).Dispose();
                    }
                    catch
                    {
                        Application.Exit();
                        Application.ExitThread();
                        return;
                    }
                }
                // Starts the next half-second wait.
                AutoClose.RunWorkerAsync();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pixels in DarkSlateGray are drawn as transparent. The form begins at opacity 0 and is
        /// hidden from the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.UpOpacity = new System.ComponentModel.BackgroundWorker();
            this.AutoClose = new System.ComponentModel.BackgroundWorker();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // UpOpacity
            // 
            this.UpOpacity.DoWork += new System.ComponentModel.DoWorkEventHandler(this.UpOpacity_DoWork);
            // 
            // AutoClose
            // 
            this.AutoClose.DoWork += new System.ComponentModel.DoWorkEventHandler(this.AutoClose_DoWork);
            this.AutoClose.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.AutoClose_RunWorkerCompleted);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;            
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new System.Drawing.Size(100, 100);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;            
            // 
            // AnalogClockCode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(100, 100);            
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "AnalogClockCode";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;            
            this.TransparencyKey = System.Drawing.Color.DarkSlateGray;
            this.Load += new System.EventHandler(this.AnalogClockCode_Load);
            this.ResumeLayout(false);
            
        }

        private System.ComponentModel.IContainer components;
        private System.ComponentModel.BackgroundWorker UpOpacity;
        private System.ComponentModel.BackgroundWorker AutoClose;
        private WebBrowser webBrowser1;
    }
}
