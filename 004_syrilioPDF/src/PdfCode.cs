/*
 * Shows a borderless, topmost window that never takes focus, at a given screen position and size,
 * and cycles through slide images with a transition effect. It exits when its time span ends or
 * its parent process disappears. On load it reads fourteen command-line parameters, or built-in
 * defaults, then starts the AutoClose worker and places the window. It then collects Slide<n>.png
 * files in the page range from the source folder, writes a JPEG of each scaled to fit the zone,
 * and gives the WebBrowser an HTML page with a timed script. Only after that does a second worker
 * raise the opacity from 0 to 1, and if nothing can be shown a plain notice page is loaded
 * instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading;


namespace syrilioPDF
{
    /// <summary>
    /// The form has no border, icon or taskbar entry, and its only child is the WebBrowser that
    /// fills it.
    /// </summary>
    public class PdfCode : Form
    {
        #region ?Ϊ???w???s?w?h?r?y?e?{?Φ?
        /// <summary>
        /// Signature of FormOpacity, used so the opacity worker can pass the change to the UI
        /// thread through BeginInvoke.
        /// </summary>
        public delegate void UpdateOpacity(float opacity);
        #endregion

        #region ?]?w???m???ܼ?
        private System.ComponentModel.IContainer components;
        private System.ComponentModel.BackgroundWorker UpOpacity;
        private System.ComponentModel.BackgroundWorker AutoClose;
        private WebBrowser webBrowser1;
        /// <summary>
        /// Zone, source and timing parameters are kept as the raw command-line text and parsed
        /// where they are used, so a malformed value throws at that point.
        /// </summary>
        private string strZoneName, strZoneX, strZoneY, strZoneW, strZoneH, strSource, strTransSpeed, strPageFrom, strPageTo, strDisplayIndex, strStartTime, strEndTime, strOrder;
        /// <summary>
        /// Moment of the last AutoClose tick, first set in PdfCode_Load.
        /// </summary>
        private DateTime dtStart;
        /// <summary>
        /// TotalCloseCounts is the display span in 500 ms units and CloseCount the units elapsed so
        /// far; an iParentProcId of 0 turns off the parent-process check.
        /// </summary>
        private int TotalCloseCounts, CloseCount, iParentProcId;
        /// <summary>
        /// Page range from the command line; a start below 1 selects every slide.
        /// </summary>
        private int iPageStart, iPageEnd;
        #endregion

        #region ?\?i?H?e?{?b?L?t???ܼ?
        /// <summary>
        /// Lets the form appear without taking focus from the window that had it.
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
                // Together these flags keep the window from being activated and from being treated
                // as an application window with a taskbar button.
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= 0x8000000; // WS_EX_NOACTIVATE
                createParams.ExStyle &= ~0x40000; // NOT WS_EX_APPWINDOW
                return createParams;
            }
        }
        #endregion

        #region ?]?w?s?@?ŹΪ?Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region ?]?w?i?閰谷?ƪ?Designer?s?X
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.UpOpacity = new System.ComponentModel.BackgroundWorker();
            this.AutoClose = new System.ComponentModel.BackgroundWorker();
            this.webBrowser1 = new WebBrowser();
            this.SuspendLayout();
            // 
            // UpOpacity
            // 
            this.UpOpacity.DoWork += new System.ComponentModel.DoWorkEventHandler(this.UpOpacity_DoWork);
            // 
            // AutoClose
            // 
            this.AutoClose.DoWork += new DoWorkEventHandler(AutoClose_DoWork);
            this.AutoClose.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AutoClose_RunWorkerCompleted);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new System.Drawing.Size(100, 100);
            this.webBrowser1.TabIndex = 0;
            // 
            // PdfCode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(100, 100);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PdfCode";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.PdfCode_Load);

            this.ResumeLayout(false);

        }
        #endregion

        #region ?غc?禡
        public PdfCode()
        {
            InitializeComponent();
            // Hides the mouse pointer while this window is shown.
            Cursor.Hide();
        }
        #endregion

        #region ?ξIŪ?J???@?ʧ@
        private void PdfCode_Load(object sender, EventArgs e)
        {
            // Counting for AutoClose starts here, before the window is placed or the slides are
            // prepared.
            CloseCount = 0;
            dtStart = DateTime.Now;
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so 15 entries means all fourteen parameters were
            // passed; any other count falls back to the defaults below, including a parent id of
            // 0.
            if (args.Length == 15)
            {
                strZoneName = args[1];
                strZoneX = args[2];
                strZoneY = args[3];
                strZoneW = args[4];
                strZoneH = args[5];
                strSource = args[6];
                strTransSpeed = args[7];
                strPageFrom = args[8];
                strPageTo = args[9];
                strDisplayIndex = args[10];
                strStartTime = args[11];
                strEndTime = args[12];
                strOrder = args[13];
                iParentProcId = int.Parse(args[14]);
            }
            else
            {
                strZoneName = "undefined";
                strZoneX = "20";
                strZoneY = "100";
                strZoneW = "960";
                strZoneH = "650";
                strSource = AppDomain.CurrentDomain.BaseDirectory + "EXAMPLE4";
                strTransSpeed = "10";
                strPageFrom = "3";
                strPageTo = "10";
                strDisplayIndex = "0";
                strStartTime = "00:00:00";
                strEndTime = "00:01:00";
                strOrder = string.Empty;
                iParentProcId = 0;
            }
            TimeSpan BeginTime, EndTime, SubTick;
            // Both times are parsed as today's date plus the given time of day. The ticks
            // therefore differ only by the time of day, and an end before the start lies on the
            // next day.
            BeginTime = new TimeSpan((Convert.ToDateTime(strStartTime)).Ticks);
            EndTime = new TimeSpan((Convert.ToDateTime(strEndTime)).Ticks);
            SubTick = EndTime - BeginTime + (EndTime < BeginTime ? TimeSpan.FromDays(1) : TimeSpan.Zero);
            // Worked: 00:00:00 to 00:01:00 gives 60000 ms, so TotalCloseCounts is 120 half-second
            // units.
            TotalCloseCounts = Convert.ToInt32(SubTick.TotalMilliseconds) / 500;
            this.Text = strZoneName;
            iPageStart = int.Parse(strPageFrom);
            iPageEnd = int.Parse(strPageTo);
            // Started before SetHtmlContent so the time spent preparing slides counts toward the
            // display span.
            AutoClose.RunWorkerAsync();
            Screen ShowInScreen;
            // strDisplayIndex picks one monitor, and the zone X and Y are offsets from that
            // screen's top-left corner: a zone at 20,100 on a screen at 1920,0 lands at 1940,100.
            ShowInScreen = Screen.AllScreens[int.Parse(strDisplayIndex)];
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(ShowInScreen.Bounds.Location.X + int.Parse(strZoneX), ShowInScreen.Bounds.Location.Y + int.Parse(strZoneY));
            this.ClientSize = new Size(int.Parse(strZoneW), int.Parse(strZoneH));
            SetHtmlContent();
            // Started only after SetHtmlContent returns, so the window, created at Opacity 0,
            // becomes visible once the JPEGs are written and the page is assigned.
            UpOpacity.RunWorkerAsync();
        }
        #endregion

        #region ?]?w?e?{?u?z????
        /// <summary>
        /// ?]?w?e?{?u?z?ת?
        /// </summary>
        /// <param name="opacity">?u?z?פ???:  0.0(?z??) - 1.0(?|)</param>
        private void FormOpacity(float opacity)
        {
            // Called only through BeginInvoke from UpOpacity_DoWork, so it runs on the UI thread.
            this.Opacity = opacity;
        }
        #endregion

        #region ?]?w???T?????e?Hæ?פ??????
        /// <summary>
        /// HTML Content
        /// </summary>
        private void SetHtmlContent()
        {
            // Failures below are swallowed: a missing folder or no matching slides shows the
            // notice page, while other errors leave the browser without the slide page.
            try
            {
                if (!Directory.Exists(strSource))
                {
                    NoPDFContent();
                    return;
                }
                // Optional slide sizes keyed by slide number and stored as "WxH", so the source
                // PNG need not be opened when its output JPEG is already current.
                Dictionary<int, string> DictSlideSizes = new Dictionary<int, string>();
                string strSlideSizeFile = strSource + "/SlideSizes.txt";
                if (File.Exists(strSlideSizeFile))
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(strSlideSizeFile))
                        {
                            string strLine;
                            while ((strLine = sr.ReadLine()) != null)
                            {
                                // strLine, SlideIndex^SlideWidth^SlideHeight
                                string[] ss = strLine.Split("^".ToCharArray());
                                // A malformed line or a repeated slide number throws and ends
                                // reading, keeping the sizes read so far.
                                DictSlideSizes.Add(int.Parse(ss[0]), ss[1] + "x" + ss[2]);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                int iStart = 0;
                // Sorted so slides play in ascending number order whatever order GetFiles returns.
                SortedDictionary<int, string> DictSlides = new SortedDictionary<int, string>();
                // Get Files
                #region
                try
                {
                    string strSearchPattern = "Slide*.png";
                    string[] filePaths = Directory.GetFiles(strSource, strSearchPattern);
                    if (filePaths.Length == 0)
                    {
                        NoPDFContent();
                        return;
                    }
                    foreach (string filePath in filePaths)
                    {
                        FileInfo inputFI = new FileInfo(filePath);
                        // The number comes from the file name: "Slide12.png" loses its last four
                        // characters to give "Slide12", then "Slide" is removed, leaving 12. A
                        // name that does not parse throws and ends the loop, keeping the slides
                        // added before it.
                        int SlideIndex = int.Parse(inputFI.Name.Substring(0, inputFI.Name.Length - 4).Replace("Slide", ""));
                        // With no start page every slide is taken; otherwise only numbers from
                        // iPageStart to iPageEnd inclusive, for example 3 to 10.
                        if (iPageStart < 1)
                        {
                            DictSlides.Add(SlideIndex, filePath);
                        }
                        else
                        {
                            if (SlideIndex >= iPageStart && SlideIndex <= iPageEnd)
                            {
                                DictSlides.Add(SlideIndex, filePath);
                            }
                        }
                    }
                }
                catch
                {
                }
                // Also covers files that exist but none of which fall in the page range.
                if (DictSlides.Count == 0)
                {
                    NoPDFContent();
                    return;
                }
                #endregion
                string strOut = "";
                strOut = strOut + "<html>\n";
                strOut = strOut + "<head>\n";
                strOut = strOut + "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">\n";
                strOut = strOut + "<title></title>\n";
                strOut = strOut + "<style type=\"text/css\">\n";
                strOut = strOut + "<!--\n";
                strOut = strOut + "body {margin-left: 0px; margin-top: 0px; margin-right: 0px; margin-bottom: 0px; background-color: #FFFFFF;}\n";
                strOut = strOut + "-->\n";
                strOut = strOut + "</style>\n";
                strOut = strOut + "<script language=\"javascript\" type=\"text/javascript\">\n";
                #region JavaScript transition
                strOut = strOut + "var i=0;\n";
                // indexArray maps a play position to its slide number: slides 3, 5 and 8 give
                // indexArray[0]=3, [1]=5 and [2]=8, and iStart keeps 3 for the initial image.
                strOut = strOut + "var indexArray=new Array();\n";
                int iIndex = 0;
                foreach (int iSlideIndex in DictSlides.Keys)
                {
                    strOut = strOut + "indexArray[" + iIndex.ToString() + "]=" + iSlideIndex.ToString() + ";\n";
                    if (iIndex == 0) iStart = iSlideIndex;
                    iIndex++;
                }

                strOut = strOut + "function trans(t){\n";
                strOut = strOut + "obj = document.all[\"MyImage\"];\n";
                strOut = strOut + "obj.filters.item(0).apply();\n";
                // trans applies the filter, swaps in the resized JPEG for position t and plays the
                // transition; the file name matches the one written in the resize loop below.
                strOut = strOut + "obj.src=\"" + strSource.Replace("\\", "/") + "/Rsz" + strZoneName + "Slide\" + indexArray[t] + \".jpg\";\n";
                strOut = strOut + "obj.filters.item(0).play();\n";
                strOut = strOut + "obj.filters.item(0).transition=5;\n";
                strOut = strOut + "}\n";
                // The body of start() is left open here and completed after the resize loop, once
                // fi and the interval are known.
                strOut = strOut + "function start(){\n";
                #endregion

                #region Rezise SlidePNG

                try
                {
                    foreach (int Slide in DictSlides.Keys)
                    {



                        Bitmap BitmapInput = null;
                        int InputWidth = 1, InputHeight = 1;
                        // Known sizes come from SlideSizes.txt. Otherwise the PNG is opened to
                        // read its size and kept in BitmapInput for a possible re-render. A slide
                        // whose size cannot be found is skipped.
                        if (DictSlideSizes.ContainsKey(Slide))
                        {
                            try
                            {
                                string[] size = DictSlideSizes[Slide].Split("x".ToCharArray());
                                InputWidth = int.Parse(size[0]);
                                InputHeight = int.Parse(size[1]);
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // not found in dict, read slide
                            try
                            {
                                Bitmap btTemp = new Bitmap(DictSlides[Slide]);
                                InputWidth = btTemp.Width;
                                InputHeight = btTemp.Height;
                                BitmapInput = btTemp;
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        double Fit;
                        int OutputWidth, OutputHeight;

                        // Scales to fit inside the zone while keeping the aspect ratio: a
                        // 1920x1080 slide in a 960x650 zone gives min(0.5, 0.6019) = 0.5 and an
                        // output of 960x540.
                        Fit = Math.Min(double.Parse(strZoneW) / InputWidth, double.Parse(strZoneH) / InputHeight);
                        OutputWidth = (int)(InputWidth * Fit);
                        OutputHeight = (int)(InputHeight * Fit);
                        // contain image name
                        string strSlideOutputName = string.Format("Rsz{0}Slide{1}.jpg", strZoneName, Slide);
                        // exists?
                        bool blReCreate = false;
                        string strSlideOutputPath = strSource + "/" + strSlideOutputName;
                        if (File.Exists(strSlideOutputPath))
                        {
                            Bitmap btTemp = null;
                            try
                            {
                                try
                                {
                                    btTemp = new Bitmap(strSlideOutputPath);
                                    // An existing JPEG is reused when it is within 3 pixels in
                                    // width and 1 in height of the target; otherwise it is deleted
                                    // so it can be rewritten. If the delete fails, blReCreate
                                    // stays false and the old file is kept.
                                    if (Math.Abs(btTemp.Width - OutputWidth) > 3 || Math.Abs(btTemp.Height - OutputHeight) > 1)
                                    {
                                        try
                                        {
                                            // Disposed before deletion because a Bitmap loaded
                                            // from a file keeps that file open.
                                            btTemp.Dispose();
                                            btTemp = null;
                                            File.Delete(strSlideOutputPath);
                                            Thread.Sleep(100);
                                            blReCreate = true;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                catch
                                {
                                    // An existing file that cannot be read is rewritten.
                                    blReCreate = true;
                                }
                            }
                            finally
                            {
                                if (btTemp != null)
                                {
                                    btTemp.Dispose();
                                }
                            }
                        }
                        else
                        {
                            // Not exists, recreate
                            blReCreate = true;
                        }
                        if (blReCreate)
                        {
                            // Only slides whose size came from SlideSizes.txt still need their PNG
                            // opened here.
                            if (BitmapInput == null)
                            {
                                try
                                {
                                    BitmapInput = new Bitmap(DictSlides[Slide]);
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            Bitmap btOutput = null;
                            Graphics gpOutput = null;
                            try
                            {
                                // Drawn into a 24-bit RGB bitmap, which has no alpha channel, and
                                // saved as JPEG over the path checked above.
                                btOutput = new Bitmap(OutputWidth, OutputHeight, PixelFormat.Format24bppRgb);
                                gpOutput = Graphics.FromImage(btOutput);
                                gpOutput.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                gpOutput.DrawImage(BitmapInput, 0, 0, OutputWidth, OutputHeight);
                                btOutput.Save(strSlideOutputPath, ImageFormat.Jpeg);
                            }
                            catch
                            {
                            }
                            finally
                            {
                                if (gpOutput != null)
                                {
                                    gpOutput.Dispose();
                                }
                                if (btOutput != null)
                                {
                                    btOutput.Dispose();
                                }
                            }
                        }
                        // Released whether or not a new JPEG was written, since it may have been
                        // opened only to read the size.
                        if (BitmapInput != null)
                        {
                            BitmapInput.Dispose();
                        }

                    }
                    // strTransSpeed is in seconds, so "10" gives a 10000 ms interval between
                    // slides.
                    int iSpeed = int.Parse(strTransSpeed) * 1000;
                    // fi is the last position, so start() wraps i back to 0 after the last slide
                    // and reschedules itself every iSpeed ms.
                    strOut = strOut + "fi=" + (DictSlides.Count - 1) + ";\n";
                    strOut = strOut + "if (i > fi)\n";
                    strOut = strOut + "{\n";
                    strOut = strOut + "i = 0;\n";
                    strOut = strOut + "}\n";
                    strOut = strOut + "trans(i);\n";
                    strOut = strOut + "i++;\n";
                    strOut = strOut + "window.setTimeout(\"start()\"," + iSpeed + ")";
                    strOut = strOut + "}\n";
                    strOut = strOut + "</script>\n";
                    strOut = strOut + "</head>\n";
                    strOut = strOut + "<body onload=\"start()\">\n";
                    // The first slide is shown at once, stretched to the zone size; onload then
                    // calls start(), which plays position 0 again and moves on.
                    strOut = strOut + "<img id=\"MyImage\" src=\"file:///" + strSource.Replace("\\", "/") + "/Rsz" + strZoneName + "Slide" + iStart + ".jpg\" width=\"" + strZoneW + "\" height=\"" + strZoneH + "\" style=\"filter:revealtrans(duration=1,transition=5)\">";
                    strOut = strOut + "</body>\n";
                    strOut = strOut + "</html>\n";
                    webBrowser1.DocumentText = strOut;
                }
                catch
                {
                }
                #endregion
            }
            catch
            {
            }
        }
        #endregion

        #region ?ˬdñ?e?ɶ???????
        /// <summary>
        /// Runs on a worker thread and returns only when the span has elapsed or the parent process
        /// is gone, which then raises AutoClose_RunWorkerCompleted.
        /// </summary>
        private void AutoClose_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                Thread.Sleep(500);
                DateTime dtEnd = DateTime.Now;
                TimeSpan subTick = dtEnd - dtStart;
                // Real elapsed time is counted in whole 500 ms units, at least one per tick, so
                // late wakeups are caught up rather than lost: a tick after 1100 ms adds 2.
                int delta = Convert.ToInt32(subTick.TotalMilliseconds) / 500;
                if (delta < 1)
                {
                    delta = 1;
                }
                CloseCount = CloseCount + delta;
                dtStart = dtEnd;
                // Stops once CloseCount reaches TotalCloseCounts, which for 120 is after about 60
                // seconds; a span under 500 ms gives 0 and ends at the first tick.
                if (CloseCount > TotalCloseCounts - 1)
                {
                    break;
                }
                if (iParentProcId>0)
                {
                    Process process;
                    try
                    {
                        // GetProcessById throws when no process has that id, which marks the
                        // parent as gone; the handle is only needed for this check, so it is
                        // disposed at once.
                        process = Process.GetProcessById(iParentProcId);
                        process.Dispose();
                    }
                    catch
                    {
                        process = null;
                    }
                    if (process == null)
                    {
                        break;
                    }
                }
                
            }
        }

        private void AutoClose_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the thread that started the worker, here the UI thread, so the message
            // loop is ended from there and the process exits.
            Application.ExitThread();
            Application.Exit();
        }

        #endregion

        #region ?w?q???ΰʧ@ -> AppOpacity
        private void UpOpacity_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only passes the change to the UI thread, so the form goes from fully transparent
            // straight to opaque.
            this.BeginInvoke(new UpdateOpacity(FormOpacity), new object[] { 1.0F });
        }
        #endregion

        #region ?ҮɨS??PDF?ȤS????
        /// <summary>
        /// Fallback page with white text on black, naming the requested page range, or total pages
        /// when no start page was given.
        /// </summary>
        private void NoPDFContent()
        {
            string strOut = "";
            strOut = strOut + "<html>\n";
            strOut = strOut + "<head>\n";
            strOut = strOut + "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">\n";
            strOut = strOut + "<title></title>\n";
            strOut = strOut + "<style type=\"text/css\">\n";
            strOut = strOut + "<!--\n";
            strOut = strOut + "body {margin-left: 10px; margin-top: 10px; margin-right: 10px; margin-bottom: 10px; background-color: #000000;}\n";
            strOut = strOut + "-->\n";
            strOut = strOut + "</style>\n";
            strOut = strOut + "</head>\n";
            strOut = strOut + "<body>\n";
            if (iPageStart < 1)
            {
                strOut = strOut + "<font color='#FFFFFF'>PDF File (Total Pages) Not Found.</font>";
            }
            else
            {
                strOut = strOut + "<font color='#FFFFFF'>PDF File (Page " + iPageStart.ToString() + "~" + iPageEnd.ToString() + ") Not Found.</font>";
            }
            strOut = strOut + "</body>\n";
            strOut = strOut + "</html>\n";
            try
            {
                // Errors from the browser are ignored, so a failed notice does not stop the form.
                webBrowser1.DocumentText = strOut;
            }
            catch { };
        }
        #endregion
    }
}
