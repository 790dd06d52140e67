/*
 * Shows a borderless, top-most window at a set place on a chosen screen, scrolls banner content in
 * a hosted WebBrowser, and closes itself when its time window ends or when a watched parent
 * process is gone. On load, settings come from fourteen command-line arguments or built-in
 * defaults. GenerateBanner then reads the zone XML and writes an HTML page that drives a scripted
 * Marquee, and the form fades in through the UpOpacity worker. Content is either drawn to PNG
 * files under BannerTemp or emitted as styled HTML text. The AutoClose worker re-arms itself every
 * half second, and ReloadRSS rebuilds the page on the shortest positive feed reload interval.
 */
using Microsoft.VisualBasic.Devices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml;

namespace galvaTo;

public class BannerCode : Form
{
	/// <summary>
	/// Signature of FormOpacity, so a worker thread can pass it to BeginInvoke and have the opacity
	/// set on the UI thread.
	/// </summary>
	public delegate void UpdateOpacity(float opacity);

	/// <summary>
	/// Matches the signature of VisibleBanner, for marshalling a visibility change onto the UI
	/// thread.
	/// </summary>
	public delegate void UpdateStatus(bool v);

	/// <summary>
	/// Zone name from the command line; it becomes the window caption.
	/// </summary>
	private string strZoneName;

	/// <summary>
	/// Zone offset and size are kept as strings and parsed wherever they are used, including when
	/// written straight into the generated HTML as pixel values.
	/// </summary>
	private string strZoneX;

	private string strZoneY;

	private string strZoneW;

	private string strZoneH;

	/// <summary>
	/// Path of the zone XML file; its file name without ".xml" is used to name the temporary
	/// images.
	/// </summary>
	private string strSource;

	private string strBannerName;

	private string strCreate;

	private string strDisplayIndex;

	/// <summary>
	/// Show window as "HH:mm:ss" text; only the span between start and end matters, not the time of
	/// day the process starts.
	/// </summary>
	private string strStartTime;

	private string strEndTime;

	private string strOrder;

	/// <summary>
	/// Moment of the previous AutoClose tick, so each tick can count the real time that has passed
	/// rather than assume 500 ms.
	/// </summary>
	private DateTime dtStart;

	/// <summary>
	/// 99999 is the "no reload" sentinel; BR zones only lower it, and a reload is scheduled only
	/// while it is between 1 and 99998 minutes.
	/// </summary>
	private int iMinReloadInterval = 99999;

	/// <summary>
	/// Lifetime of the window counted in 500 ms units; CloseCount climbs toward it and the process
	/// exits once it is reached.
	/// </summary>
	private int TotalCloseCounts;

	private int CloseCount;

	/// <summary>
	/// Process whose exit should also close the banner; 0 or less turns the check off.
	/// </summary>
	private int iParentProcId;

	/// <summary>
	/// The fields from here to BannerSource hold the attributes of the zone being processed; each
	/// zone overwrites them before ToImage, GetEffectTags and the other helpers read them.
	/// </summary>
	private string BannerType;

	private string Duration;

	private string BannerStyle;

	private string Prefix;

	private string FontType;

	private string FontSize;

	private string FontBold;

	private string Italics;

	private string StrikeoutLine;

	private string UnderLine;

	private string FontAlign;

	private string TextRotateDeggree;

	private string FontColor;

	private string BGColor;

	private string ShadowLevel;

	private string ShadowColor;

	private string Speed;

	private string Direction;

	private string BGTransparent;

	private string BannerSource;

	/// <summary>
	/// Scratch buffer for ToImage's one-character-per-line vertical layout.
	/// </summary>
	private char[] characterArray;

	/// <summary>
	/// Style letter plus direction letter of the current zone, e.g. Style "H" and Direction "L"
	/// give "HL"; after the zone loop it holds the last zone's value and decides the layout of the
	/// whole page.
	/// </summary>
	private string strStyle;

	/// <summary>
	/// Marquee timing taken from the zone's Speed attribute; Speed values other than 1, 5 or 10
	/// leave the values of an earlier zone in place.
	/// </summary>
	private string strSpeed;

	private string strStep;

	/// <summary>
	/// Multiplies the XML font size for the HTML text path, e.g. 0.8 × 24 = 19.2, which is
	/// truncated to 19.
	/// </summary>
	private float fFontScaleRatio;

	/// <summary>
	/// Counts how many nested opening tags a text zone has written so far; after the zone the
	/// matching closing tags are emitted, so the HTML stays balanced even if an exception stopped
	/// the zone part-way.
	/// </summary>
	private int iWriteTagState;

	private IContainer components;

	private BackgroundWorker UpOpacity;

	private BackgroundWorker AutoClose;

	private WebBrowser webBrowser1;

	private BackgroundWorker ReloadRSS;

	/// <summary>
	/// Together with the extended styles below, TopMost and ShowInTaskbar false, this lets the
	/// banner appear over other windows without taking focus.
	/// </summary>
	protected override bool ShowWithoutActivation => true;

	protected override System.Windows.Forms.CreateParams CreateParams
	{
		get
		{
			CreateParams createParams = base.CreateParams;
			createParams.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
			createParams.ExStyle &= ~0x00040000; // WS_EX_APPWINDOW
			return createParams;
		}
	}

	/// <summary>
	/// The mouse cursor is hidden as soon as the form is built.
	/// </summary>
	public BannerCode()
	{
		this.InitializeComponent();
		Cursor.Hide();
	}

	/// <summary>
	/// Load drives the whole start-up: read settings, work out the lifetime, build the page, start
	/// the close timer, place the window, then fade it in.
	/// </summary>
	private void BannerCode_Load(object sender, EventArgs e)
	{
		CloseCount = 0;
		// Taken before GenerateBanner, so the time spent loading feeds and drawing images already
		// counts toward the lifetime at the first AutoClose tick.
		dtStart = DateTime.Now;
		string[] commandLineArgs = Environment.GetCommandLineArgs();
		// Index 0 is the executable path, so exactly fourteen user arguments are needed; any other
		// count falls back to the demo settings below.
		if (commandLineArgs.Length == 15)
		{
			strZoneName = commandLineArgs[1];
			strZoneX = commandLineArgs[2];
			strZoneY = commandLineArgs[3];
			strZoneW = commandLineArgs[4];
			strZoneH = commandLineArgs[5];
			strSource = commandLineArgs[6];
			strBannerName = commandLineArgs[7];
			strCreate = commandLineArgs[8];
			// Parsed with the current culture, so the decimal separator must match the machine's
			// settings.
			fFontScaleRatio = float.Parse(commandLineArgs[9]);
			strDisplayIndex = commandLineArgs[10];
			strStartTime = commandLineArgs[11];
			strEndTime = commandLineArgs[12];
			strOrder = commandLineArgs[13];
			iParentProcId = int.Parse(commandLineArgs[14]);
		}
		else
		{
			strZoneName = "undefined";
			strZoneX = "20";
			strZoneY = "150";
			strZoneW = "64";
			strZoneH = "600";
			// Demo fallback: demo3.xml next to the executable, shown at 20,150 in a 64×600 zone
			// for five minutes.
			strSource = AppDomain.CurrentDomain.BaseDirectory + "demo3.xml";
			strBannerName = "";
			strCreate = "true";
			fFontScaleRatio = 0.8f;
			strDisplayIndex = "0";
			strStartTime = "00:00:00";
			strEndTime = "00:05:00";
			strOrder = string.Empty;
			iParentProcId = 0;
		}
		// Convert.ToDateTime puts both times on the same date, so the date part cancels in the
		// subtraction below.
		TimeSpan startSpan = new TimeSpan(Convert.ToDateTime(strStartTime).Ticks);
		TimeSpan endSpan = new TimeSpan(Convert.ToDateTime(strEndTime).Ticks);
		// A window that crosses midnight gets one day added, e.g. start 23:00:00 and end 01:00:00
		// give −22 h + 24 h = 2 h; equal times give zero.
		TimeSpan showSpan = endSpan - startSpan + (endSpan < startSpan ? TimeSpan.FromDays(1) : TimeSpan.Zero);
		// Five minutes is 300000 ms / 500 = 600 counts; two hours is 14400 counts.
		TotalCloseCounts = Convert.ToInt32(showSpan.TotalMilliseconds) / 500;
		Text = strZoneName;
		// The page must be built before the worker starts and before the window is placed and
		// faded in.
		GenerateBanner();
		AutoClose.RunWorkerAsync();
		// Screen index comes from the arguments; the zone offset is added to that screen's
		// top-left corner, e.g. a screen at X 1920 with zone X 20 puts the window at X 1940.
		Screen screen = Screen.AllScreens[int.Parse(strDisplayIndex)];
		StartPosition = FormStartPosition.Manual;
		Location = new Point(screen.Bounds.Location.X + int.Parse(strZoneX), screen.Bounds.Location.Y + int.Parse(strZoneY));
		ClientSize = new Size(int.Parse(strZoneW), int.Parse(strZoneH));
		// The form starts at opacity 0 and only becomes visible once this worker posts opacity 1.
		UpOpacity.RunWorkerAsync();
	}

	private void FormOpacity(float opacity)
	{
		Opacity = opacity;
	}

	/// <summary>
	/// Runs on a worker thread, so the change is posted to the UI thread with BeginInvoke instead
	/// of setting Opacity directly.
	/// </summary>
	private void UpOpacity_DoWork(object sender, DoWorkEventArgs e)
	{
		BeginInvoke(new UpdateOpacity(FormOpacity), 1f);
	}

	/// <summary>
	/// One sleep per run; the completed handler restarts the worker, which makes it a repeating
	/// half-second timer.
	/// </summary>
	private void AutoClose_DoWork(object sender, DoWorkEventArgs e)
	{
		System.Threading.Thread.Sleep(500);
	}

	/// <summary>
	/// Runs on the UI thread after each half-second sleep; it decides whether to exit or to start
	/// the next tick.
	/// </summary>
	private void AutoClose_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		DateTime now = DateTime.Now;
		TimeSpan elapsed = now - dtStart;
		// Real elapsed time in 500 ms units, so a tick delayed by a busy UI thread still counts
		// its full time; e.g. 1240 ms gives 2. At least one unit is always counted.
		int ticks = Convert.ToInt32(elapsed.TotalMilliseconds) / 500;
		if (ticks < 1)
		{
			ticks = 1;
		}
		CloseCount += ticks;
		dtStart = now;
		// Exits once CloseCount reaches TotalCloseCounts; with 600 counts, the tick that brings
		// the total to 600 ends the process.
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
					// GetProcessById throws when no process with that id is running, and that
					// exception is what closes the banner.
					Process.GetProcessById(iParentProcId).Dispose();
				}
				catch
				{
					Application.Exit();
					Application.ExitThread();
					return;
				}
			}
			// BackgroundWorker clears its busy state before raising RunWorkerCompleted, so the
			// worker can be restarted from inside this handler.
			AutoClose.RunWorkerAsync();
		}
	}

	private void VisibleBanner(bool v)
	{
		Visible = v;
	}

	/// <summary>
	/// Colours in the XML are hex without the leading "#"; text that ColorTranslator cannot parse
	/// becomes white instead of failing the caller.
	/// </summary>
	private Color GetColor(string strHtmlColor)
	{
		try
		{
			return ColorTranslator.FromHtml("#" + strHtmlColor);
		}
		catch (Exception)
		{
			return Color.White;
		}
	}

	/// <summary>
	/// Maps a prefix index from the zone XML to a glyph that is put before each message; an unknown
	/// index gives a single space.
	/// </summary>
	private string GetPrefix(string index)
	{
		return index switch
		{
			"1" => "☺", 
			"2" => "☻", 
			"3" => "♥", 
			"4" => "♣", 
			"5" => "♠", 
			"6" => "♪", 
			"7" => "♫", 
			"8" => "☼", 
			"9" => "◘", 
			"10" => "◙", 
			"11" => "#", 
			"12" => "$", 
			"13" => "@", 
			"14" => "◄", 
			"15" => "►", 
			"16" => "▲", 
			"17" => "▼", 
			"18" => "♦", 
			"19" => "◊", 
			"20" => "○", 
			"21" => "●", 
			"22" => "⛍", 
			"23" => "■", 
			"24" => "∆", 
			_ => " ", 
		};
	}

	/// <summary>
	/// Draws one message to a PNG-ready bitmap at SavePath and returns false on any exception, so
	/// callers add only files that were saved to their list.
	/// </summary>
	private bool ToImage(string strContent, string strStyle, string strFontType, string strFontSize, string strFontBold, string strItalics, string strStrikeoutLine, string strUnderLine, string strTextRotateDeggree, string strFontColor, string strBGColor, string strShadowLevel, string strShadowColor, string strBGTransparent, string strDirection, string SavePath)
	{
		try
		{
			string drawText = string.Empty;
			// Starts with all four styles and clears each whose flag is "0", so any other flag
			// value counts as on.
			FontStyle fontStyle = FontStyle.Bold | FontStyle.Italic | FontStyle.Underline | FontStyle.Strikeout;
			if (strFontBold.Equals("0"))
			{
				fontStyle &= ~FontStyle.Bold;
			}
			if (strItalics.Equals("0"))
			{
				fontStyle &= ~FontStyle.Italic;
			}
			if (strStrikeoutLine.Equals("0"))
			{
				fontStyle &= ~FontStyle.Strikeout;
			}
			if (strUnderLine.Equals("0"))
			{
				fontStyle &= ~FontStyle.Underline;
			}
			StringFormat stringFormat = new StringFormat();
			// Vertical text that is not rotated is stacked one character per line and centred;
			// rotated vertical text and all horizontal text are drawn on a single line and turned
			// afterwards.
			if (strStyle.Equals("V"))
			{
				if (strTextRotateDeggree.Equals("0"))
				{
					characterArray = strContent.ToCharArray();
					for (int i = 0; i < characterArray.Length; i++)
					{
						// Each character is followed by a line break, so MeasureString below
						// returns a tall, narrow box.
						drawText = drawText + characterArray[i] + "\r\n";
					}
					stringFormat.Alignment = StringAlignment.Center;
					stringFormat.LineAlignment = StringAlignment.Near;
					stringFormat.FormatFlags = StringFormatFlags.NoWrap;
				}
				else
				{
					drawText = strContent;
					stringFormat.Alignment = StringAlignment.Near;
					stringFormat.LineAlignment = StringAlignment.Center;
					stringFormat.FormatFlags = StringFormatFlags.NoWrap;
				}
			}
			else
			{
				drawText = strContent;
				stringFormat.Alignment = StringAlignment.Near;
				stringFormat.LineAlignment = StringAlignment.Center;
				stringFormat.FormatFlags = StringFormatFlags.NoWrap;
			}
			using Font font = new Font(strFontType, int.Parse(strFontSize), fontStyle);
			// A 1×1 bitmap exists only to get a Graphics object for measuring; it is swapped for a
			// bitmap of the measured size.
			Bitmap bitmap = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
			Graphics graphics = Graphics.FromImage(bitmap);
			SizeF textSize = graphics.MeasureString(drawText, font);
			int width = 1;
			int height = 1;
			// 100 px of padding goes along the direction the text runs: added to the height for
			// stacked characters, to the width for a line of text.
			if (strStyle.Equals("V"))
			{
				if (strTextRotateDeggree.Equals("0"))
				{
					width = (int)textSize.Width;
					height = (int)textSize.Height + 100;
				}
				else
				{
					width = (int)textSize.Width + 100;
					height = (int)textSize.Height;
				}
			}
			else
			{
				width = (int)textSize.Width + 100;
				height = (int)textSize.Height;
			}
			graphics.Dispose();
			bitmap.Dispose();
			bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			graphics = Graphics.FromImage(bitmap);
			// With a transparent background the bitmap is left see-through; otherwise it is filled
			// with BGColor.
			if (strBGTransparent.Equals("1"))
			{
				using SolidBrush brush = new SolidBrush(Color.Transparent);
				graphics.FillRectangle(brush, new Rectangle(0, 0, width, height));
			}
			else
			{
				using SolidBrush brush = new SolidBrush(GetColor(strBGColor));
				graphics.FillRectangle(brush, new Rectangle(0, 0, width, height));
			}
			// The shadow is the same text in ShadowColor, drawn first and offset down and right by
			// ShadowLevel pixels, so the main text lands on top of it.
			if (int.Parse(strShadowLevel) > 0)
			{
				using SolidBrush shadowBrush = new SolidBrush(GetColor(strShadowColor));
				graphics.DrawString(drawText, font, shadowBrush, new Rectangle(int.Parse(strShadowLevel), int.Parse(strShadowLevel), width, height), stringFormat);
			}
			using SolidBrush fontBrush = new SolidBrush(GetColor(strFontColor));
			graphics.DrawString(drawText, font, fontBrush, new Rectangle(0, 0, width, height), stringFormat);
			// Only vertical zones rotate: "1" turns the line of text 270° and "2" turns it 90°, so
			// it reads along the tall zone.
			if (strStyle.Equals("V"))
			{
				if (strTextRotateDeggree.Equals("1"))
				{
					bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
				}
				else if (strTextRotateDeggree.Equals("2"))
				{
					bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
				}
			}
			bitmap.Save(SavePath);
			graphics.Dispose();
			bitmap.Dispose();
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Reads the zone XML and loads an HTML marquee into webBrowser1, either as a strip of
	/// pre-drawn images or as styled HTML text, and schedules ReloadRSS when a feed asks for
	/// periodic reloads.
	/// </summary>
	private void GenerateBanner()
	{
		bool useImages = false;
		string baseName = string.Empty;
		XmlDocument bannerDoc = null;
		// First pass only decides the rendering mode; a missing attribute throws, which ends the
		// scan with whatever was decided so far.
		if (System.IO.File.Exists(strSource))
		{
			try
			{
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(strSource);
				baseName = fileInfo.Name.Replace(".xml", "");
				bannerDoc = new XmlDocument();
				bannerDoc.Load(strSource);
				XmlNodeList zones = bannerDoc.SelectNodes("Banners/Zone");
				foreach (XmlNode zone in zones)
				{
					// Any picture zone, or any vertical zone with rotated text, switches the whole
					// banner to image mode, because HTML text cannot show either.
					if (zone.Attributes["Source"].Value.ToUpper() == "BP")
					{
						useImages = true;
						break;
					}
					if (zone.Attributes["Style"].Value.ToUpper() == "V" && zone.Attributes["TextRotateDeggree"].Value != "0")
					{
						useImages = true;
						break;
					}
				}
			}
			catch (Exception)
			{
			}
		}
		// Nothing is shown when the source file is missing.
		if (bannerDoc == null)
		{
			return;
		}
		if (useImages)
		{
			if (!System.IO.File.Exists(strSource))
			{
				return;
			}
			// Linen pixels become see-through, and the generated page paints its background Linen,
			// so only the images show.
			TransparencyKey = Color.Linen;
			int fileIndex = 0;
			try
			{
				XmlNodeList zones = bannerDoc.SelectNodes("Banners/Zone");
				// Paths of the images written under BannerTemp are gathered in a small XML list,
				// then read back to build the page.
				System.Text.StringBuilder fileList = new System.Text.StringBuilder();
				fileList.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
				fileList.Append("<FileList>");
				foreach (XmlNode zone in zones)
				{
					strStyle = zone.Attributes["Style"].Value.ToUpper() + zone.Attributes["Direction"].Value.ToUpper();
					// Speed 1 gives interval 20 with step 3, Speed 5 gives 30 with step 2, Speed
					// 10 gives 20 with step 1; these are passed on to the Marquee script.
					if (zone.Attributes["Speed"].Value == "1")
					{
						strSpeed = "20";
						strStep = "3";
					}
					else if (zone.Attributes["Speed"].Value == "5")
					{
						strSpeed = "30";
						strStep = "2";
					}
					else if (zone.Attributes["Speed"].Value == "10")
					{
						strSpeed = "20";
						strStep = "1";
					}
					BannerType = zone.Attributes["Type"].Value;
					Duration = zone.Attributes["Duration"].Value;
					BannerStyle = zone.Attributes["Style"].Value;
					Speed = zone.Attributes["Speed"].Value;
					Direction = zone.Attributes["Direction"].Value;
					BGTransparent = zone.Attributes["BGTransparent"].Value;
					BannerSource = zone.Attributes["Source"].Value;
					// Each source adds zero or more images to the list: BR draws feed titles, BT
					// draws lines of a text file, BP uses a picture file.
					switch (zone.Attributes["Source"].Value.ToUpper())
					{
					case "BR":
					{
						try
						{
							Prefix = zone.Attributes["Prefix"].Value;
							FontType = zone.Attributes["FontType"].Value;
							FontSize = zone.Attributes["FontSize"].Value;
							FontBold = zone.Attributes["FontBold"].Value;
							Italics = zone.Attributes["Italics"].Value;
							StrikeoutLine = zone.Attributes["StrikeoutLine"].Value;
							UnderLine = zone.Attributes["UnderLine"].Value;
							FontAlign = zone.Attributes["Align"].Value;
							TextRotateDeggree = zone.Attributes["TextRotateDeggree"].Value;
							FontColor = zone.Attributes["FontColor"].Value;
							BGColor = zone.Attributes["BGColor"].Value;
							ShadowLevel = zone.Attributes["ShadowLevel"].Value;
							ShadowColor = zone.Attributes["ShadowColor"].Value;
							string reloadInterval = zone.Attributes["ReloadInterval"].Value;
							try
							{
								// A value that is not a number, zero or negative leaves the
								// current reload interval as it is.
								int interval = int.Parse(reloadInterval);
								if (interval > 0 && interval < iMinReloadInterval)
								{
									iMinReloadInterval = interval;
								}
							}
							catch
							{
							}
							XmlDocument feed = new XmlDocument();
							// With the resolver cleared, external entities and DTDs in the feed
							// are not fetched.
							feed.XmlResolver = null;
							if (new Computer().Network.IsAvailable)
							{
								try
								{
									using XmlTextReader xmlReader = new XmlTextReader(zone.Attributes["RSSFeed"].Value);
									xmlReader.XmlResolver = null;
									feed.Load(xmlReader);
								}
								catch (Exception)
								{
									webBrowser1.Navigate(zone.Attributes["RSSFeed"].Value);
									// Pumps messages while waiting, because the browser only makes
									// progress on the UI thread that this loop is blocking.
									while (webBrowser1.ReadyState != WebBrowserReadyState.Complete)
									{
										System.Threading.Thread.Sleep(50);
										Application.DoEvents();
									}
									// Only a page the browser reports as an XML document is used;
									// its body text is rebuilt into XML line by line.
									if (webBrowser1.DocumentType == "XML Document")
									{
										string rssText = string.Empty;
										System.IO.StringReader reader = new System.IO.StringReader(webBrowser1.Document.Body.OuterText);
										string line = reader.ReadLine();
										while (line != null)
										{
											// Leading spaces, dashes and tabs are removed and &
											// and ' escaped on each line, so LoadXml can parse the
											// result.
											rssText = rssText + line.TrimStart(" -\t".ToCharArray()).TrimEnd().Replace("&", "&amp;").Replace("'", "&apos;") + "\n";
											line = reader.ReadLine();
										}
										reader.Close();
										feed.LoadXml(rssText);
									}
								}
							}
							else
							{
								// With no network, one image saying the feed is unreachable stands
								// in for the whole zone.
								bool brokenSaved = ToImage(GetPrefix(Prefix) + zone.Attributes["RSSFeed"].Value + " Network broken.", BannerStyle, FontType, FontSize, FontBold, Italics, StrikeoutLine, UnderLine, TextRotateDeggree, FontColor, BGColor, ShadowLevel, ShadowColor, BGTransparent, Direction, AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_Rss.png");
								if (brokenSaved)
								{
									fileList.Append("<File>" + AppDomain.CurrentDomain.BaseDirectory + "/BannerTemp/" + baseName + "_Rss.png</File>");
								}
								// Leaves the switch for this zone without reading any items.
								break;
							}
							XmlNodeList items = feed.SelectNodes("rss/channel/item");
							for (int i = 0; i < items.Count; i++)
							{
								// At most 25 items are drawn per feed.
								if (i == 25)
								{
									break;
								}
								// Counted for every item, even those without a title, so file
								// names stay unique across all zones.
								fileIndex++;
								XmlNode title = items.Item(i).SelectSingleNode("title");
								if (title != null)
								{
									bool saved = ToImage(GetPrefix(Prefix) + title.InnerText, BannerStyle, FontType, FontSize, FontBold, Italics, StrikeoutLine, UnderLine, TextRotateDeggree, FontColor, BGColor, ShadowLevel, ShadowColor, BGTransparent, Direction, AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_" + fileIndex + ".png");
									if (saved)
									{
										fileList.Append("<File>" + AppDomain.CurrentDomain.BaseDirectory + "/BannerTemp/" + baseName + "_" + fileIndex + ".png</File>");
									}
								}
							}
						}
						catch (Exception)
						{
							// Any failure while reading this zone's attributes or the feed is
							// replaced by one "RSS not found." image.
							bool saved = ToImage(GetPrefix(Prefix) + zone.Attributes["RSSFeed"].Value + " RSS not found.", BannerStyle, FontType, FontSize, FontBold, Italics, StrikeoutLine, UnderLine, TextRotateDeggree, FontColor, BGColor, ShadowLevel, ShadowColor, BGTransparent, Direction, AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_Rss.png");
							if (saved)
							{
								fileList.Append("<File>" + AppDomain.CurrentDomain.BaseDirectory + "/BannerTemp/" + baseName + "_Rss.png</File>");
							}
						}
						break;
					}
					case "BT":
					{
						try
						{
							Prefix = zone.Attributes["Prefix"].Value;
							FontType = zone.Attributes["FontType"].Value;
							FontSize = zone.Attributes["FontSize"].Value;
							FontBold = zone.Attributes["FontBold"].Value;
							Italics = zone.Attributes["Italics"].Value;
							StrikeoutLine = zone.Attributes["StrikeoutLine"].Value;
							UnderLine = zone.Attributes["UnderLine"].Value;
							FontAlign = zone.Attributes["Align"].Value;
							TextRotateDeggree = zone.Attributes["TextRotateDeggree"].Value;
							FontColor = zone.Attributes["FontColor"].Value;
							BGColor = zone.Attributes["BGColor"].Value;
							ShadowLevel = zone.Attributes["ShadowLevel"].Value;
							ShadowColor = zone.Attributes["ShadowColor"].Value;
							if (System.IO.File.Exists(zone.Attributes["File"].Value))
							{
								using System.IO.StreamReader streamReader = new System.IO.StreamReader(zone.Attributes["File"].Value, System.Text.Encoding.Default);
								// A do-while reads at least once; an empty file gives an empty
								// line, which is skipped.
								do
								{
									// Blank lines also use up an index, so the numbers in the file
									// names can skip.
									fileIndex++;
									string line = streamReader.ReadLine() ?? string.Empty;
									if (line.Length > 0)
									{
										bool saved = ToImage(GetPrefix(Prefix) + line, BannerStyle, FontType, FontSize, FontBold, Italics, StrikeoutLine, UnderLine, TextRotateDeggree, FontColor, BGColor, ShadowLevel, ShadowColor, BGTransparent, Direction, AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_" + fileIndex + ".png");
										if (saved)
										{
											fileList.Append("<File>" + AppDomain.CurrentDomain.BaseDirectory + "/BannerTemp/" + baseName + "_" + fileIndex + ".png</File>");
										}
									}
								}
								while (streamReader.Peek() != -1);
								streamReader.Close();
							}
						}
						catch
						{
							bool saved = ToImage(GetPrefix(Prefix) + BannerSource + " RSS not found.", BannerStyle, FontType, FontSize, FontBold, Italics, StrikeoutLine, UnderLine, TextRotateDeggree, FontColor, BGColor, ShadowLevel, ShadowColor, BGTransparent, Direction, AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_Text.png");
							if (saved)
							{
								fileList.Append("<File>" + AppDomain.CurrentDomain.BaseDirectory + "/BannerTemp/" + baseName + "_Text.png</File>");
							}
						}
						break;
					}
					case "BP":
						// For a transparent picture the colour of its top-left pixel is made
						// see-through everywhere in the image.
						if (zone.Attributes["BGTransparent"].Value.Equals("1"))
						{
							fileIndex++;
							Bitmap image = null;
							Bitmap bitmap = new Bitmap(zone.Attributes["File"].Value);
							// Images in any pixel format other than 32 bpp ARGB, 32 bpp RGB or 24
							// bpp RGB are copied pixel by pixel into a new default-format bitmap
							// before being changed and saved.
							if (bitmap.PixelFormat != PixelFormat.Format32bppArgb && bitmap.PixelFormat != PixelFormat.Format32bppRgb && bitmap.PixelFormat != PixelFormat.Format24bppRgb)
							{
								image = new Bitmap(bitmap.Width, bitmap.Height);
								for (int i = 0; i < bitmap.Width; i++)
								{
									for (int j = 0; j < bitmap.Height; j++)
									{
										Color pixel = bitmap.GetPixel(i, j);
										image.SetPixel(i, j, pixel);
									}
								}
								bitmap.Dispose();
							}
							else
							{
								image = bitmap;
							}
							Color cornerColor = image.GetPixel(0, 0);
							image.MakeTransparent(cornerColor);
							image.Save(AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_" + fileIndex + ".png");
							image.Dispose();
							fileList.Append("<File>" + AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_" + fileIndex + ".png</File>");
						}
						else
						{
							fileIndex++;
							// A PNG is copied unchanged; other formats are converted and saved as
							// PNG under the same naming scheme.
							if (zone.Attributes["File"].Value.ToLower().EndsWith(".png"))
							{
								System.IO.File.Copy(zone.Attributes["File"].Value, AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_" + fileIndex + ".png", overwrite: true);
							}
							else
							{
								Bitmap image = null;
								Bitmap bitmap = new Bitmap(zone.Attributes["File"].Value);
								if (bitmap.PixelFormat != PixelFormat.Format32bppArgb && bitmap.PixelFormat != PixelFormat.Format32bppRgb && bitmap.PixelFormat != PixelFormat.Format24bppRgb)
								{
									image = new Bitmap(bitmap.Width, bitmap.Height);
									for (int i = 0; i < bitmap.Width; i++)
									{
										for (int j = 0; j < bitmap.Height; j++)
										{
											Color pixel = bitmap.GetPixel(i, j);
											image.SetPixel(i, j, pixel);
										}
									}
									bitmap.Dispose();
								}
								else
								{
									image = bitmap;
								}
								image.Save(AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_" + fileIndex + ".png", ImageFormat.Png);
								image.Dispose();
							}
							fileList.Append("<File>" + AppDomain.CurrentDomain.BaseDirectory + "BannerTemp/" + baseName + "_" + fileIndex + ".png</File>");
						}
						break;
					}
				}
				bannerDoc = null;
				fileList.Append("</FileList>");
				bannerDoc = new XmlDocument();
				// The gathered list is parsed back so each image path can be read from its File
				// node.
				bannerDoc.LoadXml(fileList.ToString());
				XmlNodeList fileNodes = bannerDoc.SelectNodes("FileList/File");
				System.Text.StringBuilder html = new System.Text.StringBuilder();
				html.Append("<html>");
				html.Append("<head>");
				html.Append("<style type=\"text/css\">");
				// Linen here matches the form's TransparencyKey, so the page background does not
				// show.
				html.Append("<!--body { margin-left: 0px; margin-top: 0px; margin-right: 0px; margin-bottom: 0px; background-color: Linen; }-->");
				html.Append("</style>");
				html.Append(Properties.Resources.Banner);
				html.Append("</head>");
				html.Append("<body>");
				// Horizontal styles keep the images on one unbroken line; vertical styles stack
				// them as rows of a table as wide as the zone.
				if (strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR")
				{
					html.Append("<nobr>");
					html.Append("<div id=\"marqueediv2\" style=\"width:" + strZoneW + "px;height:" + strZoneH + "px;overflow:hidden;\">");
				}
				else
				{
					html.Append("<div id=\"marqueediv2\" style=\"width:" + strZoneW + "px;height:" + strZoneH + "px;overflow:hidden;\">");
					html.Append("<table width=\"" + strZoneW + "\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" align=\"center\">");
				}
				int zoneLength = 0;
				int filledLength = 0;
				// Length to fill runs along the scroll direction: the zone width for HL and HR,
				// the zone height otherwise.
				zoneLength = ((strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR") ? int.Parse(strZoneW) : int.Parse(strZoneH));
				// The whole list is appended again and again until the strip is longer than the
				// zone; an empty list adds nothing.
				while (filledLength <= zoneLength && fileNodes.Count > 0)
				{
					foreach (XmlNode fileNode in fileNodes)
					{
						Image picture = Image.FromFile(fileNode.InnerText);
						if (strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR")
						{
							// Scaled to the zone height with the aspect ratio kept, e.g. zone
							// height 64 and a 200×50 image give 64 × 200 / 50 = 256 px, capped at
							// 16384.
							int pictureWidth = int.Parse(strZoneH) * picture.Width / picture.Height;
							if (pictureWidth > 16384)
							{
								pictureWidth = 16384;
							}
							filledLength += pictureWidth;
							html.Append("<img src=\"file:///" + fileNode.InnerText.Replace("\\", "/") + "\" width=\"" + pictureWidth + "px\" height=\"" + strZoneH + "px\" border=\"0\" hspace=\"0\">");
						}
						else
						{
							// Vertical counterpart: scaled to the zone width, e.g. width 64 and a
							// 100×300 image give 192 px height.
							int pictureHeight = int.Parse(strZoneW) * picture.Height / picture.Width;
							if (pictureHeight > 16384)
							{
								pictureHeight = 16384;
							}
							filledLength += pictureHeight;
							html.Append("<tr>");
							html.Append("<td align=\"center\" valign=\"middle\"><img src=\"file:///" + fileNode.InnerText.Replace("\\", "/") + "\" width=\"" + strZoneW + "px\" height=\"" + pictureHeight + "px\" border=\"0\" hspace=\"1\"></td>");
							html.Append("</tr>");
						}
						picture.Dispose();
					}
				}
				if (strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR")
				{
					html.Append("</div>");
					html.Append("</nobr>");
				}
				else
				{
					html.Append("</table>");
					html.Append("</div>");
				}
				// The Marquee call gets mode 2 for HL, 3 for HR, 1 for VD and 0 for VU, then step,
				// zone size and interval; its last argument is the zone width for horizontal
				// scrolls and the zone height for vertical ones.
				if (strStyle.ToUpper() == "HL")
				{
					html.Append("<script>");
					html.Append("new Marquee(\"marqueediv2\",2," + strStep + "," + strZoneW + "," + strZoneH + "," + strSpeed + ",0,0," + strZoneW + ")");
					html.Append("</script>");
				}
				else if (strStyle.ToUpper() == "HR")
				{
					html.Append("<script>");
					html.Append("new Marquee(\"marqueediv2\",3," + strStep + "," + strZoneW + "," + strZoneH + "," + strSpeed + ",0,0," + strZoneW + ")");
					html.Append("</script>");
				}
				else if (strStyle.ToUpper() == "VD")
				{
					html.Append("<script>");
					html.Append("new Marquee(\"marqueediv2\",1," + strStep + "," + strZoneW + "," + strZoneH + "," + strSpeed + ",0,0," + strZoneH + ")");
					html.Append("</script>");
				}
				else if (strStyle.ToUpper() == "VU")
				{
					html.Append("<script>");
					html.Append("new Marquee(\"marqueediv2\",0," + strStep + "," + strZoneW + "," + strZoneH + "," + strSpeed + ",0,0," + strZoneH + ")");
					html.Append("</script>");
				}
				html.Append("</body>");
				html.Append("</html>");
				webBrowser1.DocumentText = html.ToString();
				// Only started when some BR zone set a usable reload interval.
				if (iMinReloadInterval > 0 && iMinReloadInterval < 99999)
				{
					ReloadRSS.RunWorkerAsync();
				}
			}
			catch (Exception)
			{
			}
		}
		else
		{
			// Text mode: every BR and BT zone becomes HTML text styled by CSS classes, and the
			// page repeats it to fill the zone.
			if (!System.IO.File.Exists(strSource))
			{
				return;
			}
			try
			{
				System.Text.StringBuilder zoneHtml = new System.Text.StringBuilder();
				string startTags = string.Empty;
				string endTags = string.Empty;
				XmlNodeList zones = bannerDoc.SelectNodes("Banners/Zone");
				System.Collections.Generic.List<TextStyle> styles = new System.Collections.Generic.List<TextStyle>();
				// First pass collects one TextStyle for each different mix of colour, font, scaled
				// size and shadow; a zone missing any of these attributes is skipped.
				foreach (XmlNode zone in zones)
				{
					switch (zone.Attributes["Source"].Value.ToUpper())
					{
					case "BR":
					case "BT":
						try
						{
							FontColor = zone.Attributes["FontColor"].Value;
							FontType = zone.Attributes["FontType"].Value;
							FontSize = zone.Attributes["FontSize"].Value;
							ShadowLevel = zone.Attributes["ShadowLevel"].Value;
							ShadowColor = zone.Attributes["ShadowColor"].Value;
							int size = (int)(fFontScaleRatio * int.Parse(FontSize));
							string scaledFontSize = size.ToString();
							bool found = false;
							foreach (TextStyle style in styles)
							{
								if (style.MatchStyles("#" + FontColor, FontType, scaledFontSize, ShadowLevel, "#" + ShadowColor))
								{
									found = true;
									break;
								}
							}
							if (!found)
							{
								// The ID is the list index, so the CSS classes are TextStyle0,
								// TextStyle1 and so on, matching the class names the zones write
								// later.
								TextStyle newStyle = new TextStyle
								{
									ID = styles.Count,
									FontColor = "#" + FontColor,
									FontFace = FontType,
									FontSize = scaledFontSize,
									ShadowLevel = ShadowLevel,
									ShadowColor = "#" + ShadowColor
								};
								styles.Add(newStyle);
							}
						}
						catch
						{
						}
						break;
					}
				}
				// Shared by every zone: totalLength adds up the measured length of all messages,
				// and overflow is set once one would push it past the zone; after that nothing
				// more is measured.
				bool overflow = false;
				int totalLength = 0;
				foreach (XmlNode zone in zones)
				{
					strStyle = zone.Attributes["Style"].Value.ToUpper() + zone.Attributes["Direction"].Value.ToUpper();
					if (zone.Attributes["Speed"].Value == "1")
					{
						strSpeed = "20";
						strStep = "3";
					}
					else if (zone.Attributes["Speed"].Value == "5")
					{
						strSpeed = "30";
						strStep = "2";
					}
					else if (zone.Attributes["Speed"].Value == "10")
					{
						strSpeed = "20";
						strStep = "1";
					}
					BannerType = zone.Attributes["Type"].Value;
					Duration = zone.Attributes["Duration"].Value;
					BannerStyle = zone.Attributes["Style"].Value;
					Speed = zone.Attributes["Speed"].Value;
					Direction = zone.Attributes["Direction"].Value;
					BGTransparent = zone.Attributes["BGTransparent"].Value;
					BannerSource = zone.Attributes["Source"].Value;
					switch (zone.Attributes["Source"].Value.ToUpper())
					{
					case "BR":
						try
						{
							iWriteTagState = 0;
							Prefix = zone.Attributes["Prefix"].Value;
							FontType = zone.Attributes["FontType"].Value;
							FontSize = zone.Attributes["FontSize"].Value;
							FontBold = zone.Attributes["FontBold"].Value;
							Italics = zone.Attributes["Italics"].Value;
							StrikeoutLine = zone.Attributes["StrikeoutLine"].Value;
							UnderLine = zone.Attributes["UnderLine"].Value;
							FontAlign = zone.Attributes["Align"].Value;
							TextRotateDeggree = zone.Attributes["TextRotateDeggree"].Value;
							FontColor = zone.Attributes["FontColor"].Value;
							BGColor = zone.Attributes["BGColor"].Value;
							ShadowLevel = zone.Attributes["ShadowLevel"].Value;
							ShadowColor = zone.Attributes["ShadowColor"].Value;
							string reloadInterval = zone.Attributes["ReloadInterval"].Value;
							int size = (int)(fFontScaleRatio * int.Parse(FontSize));
							string scaledFontSize = size.ToString();
							try
							{
								int interval = int.Parse(reloadInterval);
								if (interval > 0 && interval < iMinReloadInterval)
								{
									iMinReloadInterval = interval;
								}
							}
							catch
							{
							}
							// Horizontal zones open td, table, tr, td with a style class (states
							// 1–4); vertical zones open tr, td, table, tr, td with a style class
							// (states 1–5).
							int zoneLength;
							if (strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR")
							{
								zoneLength = int.Parse(strZoneW);
								zoneHtml.AppendLine("<td>");
								iWriteTagState = 1;
								if (BGTransparent == "0")
								{
									TransparencyKey = Color.Empty;
									zoneHtml.AppendLine(" <table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"height:" + strZoneH + "px; background-color:#" + BGColor + ";\">");
								}
								else
								{
									// The see-through key is the font colour with each channel
									// moved 2 toward the middle, e.g. white FFFFFF gives FDFDFD;
									// the table is painted in that colour and the form hides it,
									// while the text, which differs from it, stays visible.
									Color color = GetColor(FontColor);
									int red = ((color.R < 128) ? (color.R + 2) : (color.R - 2));
									int green = ((color.G < 128) ? (color.G + 2) : (color.G - 2));
									int blue = ((color.B < 128) ? (color.B + 2) : (color.B - 2));
									Color keyColor = Color.FromArgb(red, green, blue);
									TransparencyKey = keyColor;
									string keyHex = keyColor.R.ToString("X2") + keyColor.G.ToString("X2") + keyColor.B.ToString("X2");
									zoneHtml.AppendLine(" <table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"height:" + strZoneH + "px; background-color:#" + keyHex + ";\">");
								}
								iWriteTagState = 2;
								zoneHtml.AppendLine(" <tr>");
								iWriteTagState = 3;
								// Align "0" is top, "1" is middle, anything else is bottom for
								// horizontal zones; vertical zones map the same values to left,
								// center and right.
								string vAlign = (FontAlign == "0" ? "top" : FontAlign == "1" ? "middle" : "bottom");
								// If no collected style matches, no styled cell is opened and the
								// state stays at 3 here or 4 in the vertical branch, so no extra
								// closing cell is written.
								foreach (TextStyle style in styles)
								{
									if (style.MatchStyles("#" + FontColor, FontType, scaledFontSize, ShadowLevel, "#" + ShadowColor))
									{
										zoneHtml.AppendLine(" <td valign=\"" + vAlign + "\" align=\"center\" class=\"TextStyle" + style.ID + "\">");
										iWriteTagState = 4;
										break;
									}
								}
							}
							else
							{
								zoneLength = int.Parse(strZoneH);
								zoneHtml.AppendLine("<tr>");
								iWriteTagState = 1;
								zoneHtml.AppendLine("<td>");
								iWriteTagState = 2;
								if (BGTransparent == "0")
								{
									TransparencyKey = Color.Empty;
									zoneHtml.AppendLine(" <table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"width:" + strZoneW + "px; background-color:#" + BGColor + ";\">");
								}
								else
								{
									Color color = GetColor(FontColor);
									int red = ((color.R < 128) ? (color.R + 2) : (color.R - 2));
									int green = ((color.G < 128) ? (color.G + 2) : (color.G - 2));
									int blue = ((color.B < 128) ? (color.B + 2) : (color.B - 2));
									Color keyColor = Color.FromArgb(red, green, blue);
									TransparencyKey = keyColor;
									string keyHex = keyColor.R.ToString("X2") + keyColor.G.ToString("X2") + keyColor.B.ToString("X2");
									zoneHtml.AppendLine(" <table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"width:" + strZoneW + "px; background-color:#" + keyHex + ";\">");
								}
								iWriteTagState = 3;
								zoneHtml.AppendLine(" <tr valign=\"middle\" align=\"" + (FontAlign == "0" ? "left" : FontAlign == "1" ? "center" : "right") + "\">");
								iWriteTagState = 4;
								foreach (TextStyle style in styles)
								{
									if (style.MatchStyles("#" + FontColor, FontType, scaledFontSize, ShadowLevel, "#" + ShadowColor))
									{
										zoneHtml.AppendLine(" <td class=\"TextStyle" + style.ID + "\">");
										iWriteTagState = 5;
										break;
									}
								}
							}
							// The fill target gets 10% extra, e.g. a 640 px zone allows 704 px of
							// text before overflow.
							zoneLength = (int)(zoneLength * 1.1);
							// Must run after this zone's attributes are stored, because
							// GetEffectTags reads the shared font flag fields.
							GetEffectTags(ref startTags, ref endTags);
							XmlDocument feed = new XmlDocument();
							feed.XmlResolver = null;
							bool loaded = false;
							if (new Computer().Network.IsAvailable)
							{
								try
								{
									using XmlTextReader xmlReader = new XmlTextReader(zone.Attributes["RSSFeed"].Value);
									xmlReader.XmlResolver = null;
									feed.Load(xmlReader);
									loaded = true;
								}
								catch (Exception)
								{
									webBrowser1.Navigate(zone.Attributes["RSSFeed"].Value);
									while (webBrowser1.ReadyState != WebBrowserReadyState.Complete)
									{
										System.Threading.Thread.Sleep(50);
										Application.DoEvents();
									}
									if (webBrowser1.DocumentType == "XML Document")
									{
										string rssText = string.Empty;
										System.IO.StringReader reader = new System.IO.StringReader(webBrowser1.Document.Body.OuterText);
										string line = reader.ReadLine();
										while (line != null)
										{
											rssText = rssText + line.TrimStart(" -\t".ToCharArray()).TrimEnd().Replace("&", "&amp;").Replace("'", "&apos;") + "\n";
											line = reader.ReadLine();
										}
										reader.Close();
										feed.LoadXml(rssText);
										loaded = true;
									}
									else
									{
										string message = zone.Attributes["RSSFeed"].Value + " RSS not found.";
										if (!overflow)
										{
											int length = GetStringPixelLength(message, strStyle, Prefix, FontType, int.Parse(scaledFontSize), FontBold, Italics, StrikeoutLine, UnderLine);
											if (totalLength + length > zoneLength)
											{
												overflow = true;
											}
											else
											{
												totalLength += length;
											}
										}
										string tagged = AddStringTags(message, strStyle, Prefix, startTags, endTags);
										zoneHtml.AppendLine(tagged);
									}
								}
							}
							else
							{
								string message = zone.Attributes["RSSFeed"].Value + " Network broken.";
								if (!overflow)
								{
									int length = GetStringPixelLength(message, strStyle, Prefix, FontType, int.Parse(scaledFontSize), FontBold, Italics, StrikeoutLine, UnderLine);
									if (totalLength + length > zoneLength)
									{
										overflow = true;
									}
									else
									{
										totalLength += length;
									}
								}
								string tagged = AddStringTags(message, strStyle, Prefix, startTags, endTags);
								zoneHtml.AppendLine(tagged);
							}
							// RSS 2.0 items under rss/channel/item are tried first; if there are
							// none, the feed is read as RSS 1.0 RDF items in their namespaces.
							if (loaded)
							{
								XmlNodeList items = feed.SelectNodes("rss/channel/item");
								string titles = string.Empty;
								if (items.Count > 0)
								{
									for (int i = 0; i < items.Count; i++)
									{
										XmlNode title = items.Item(i).SelectSingleNode("title");
										if (title != null)
										{
											// Titles spread over several lines become one line, so
											// each headline stays one marquee entry.
											string message = MergeMultilinesStringToOne(title.InnerText);
											if (!overflow)
											{
												int length = GetStringPixelLength(message, strStyle, Prefix, FontType, int.Parse(scaledFontSize), FontBold, Italics, StrikeoutLine, UnderLine);
												if (totalLength + length > zoneLength)
												{
													overflow = true;
												}
												else
												{
													totalLength += length;
												}
											}
											string tagged = AddStringTags(message, strStyle, Prefix, startTags, endTags);
											titles += tagged;
										}
									}
								}
								else
								{
									XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(feed.NameTable);
									xmlNamespaceManager.AddNamespace("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
									xmlNamespaceManager.AddNamespace("item", "http://purl.org/rss/1.0/");
									xmlNamespaceManager.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
									items = feed.DocumentElement.SelectNodes("//rdf:RDF/item:item", xmlNamespaceManager);
									for (int i = 0; i < items.Count; i++)
									{
										XmlNode title = items.Item(i).SelectSingleNode("item:title", xmlNamespaceManager);
										if (title != null)
										{
											string message = MergeMultilinesStringToOne(title.InnerText);
											if (!overflow)
											{
												int length = GetStringPixelLength(message, strStyle, Prefix, FontType, int.Parse(scaledFontSize), FontBold, Italics, StrikeoutLine, UnderLine);
												if (totalLength + length > zoneLength)
												{
													overflow = true;
												}
												else
												{
													totalLength += length;
												}
											}
											string tagged = AddStringTags(message, strStyle, Prefix, startTags, endTags);
											titles += tagged;
										}
									}
								}
								zoneHtml.AppendLine(titles);
							}
						}
						catch (Exception)
						{
							// The zone length is worked out again here, because an exception may
							// have been thrown before the try block set it.
							string message = zone.Attributes["RSSFeed"].Value + " RSS not found.";
							if (!overflow)
							{
								int size = (int)(fFontScaleRatio * int.Parse(FontSize));
								string scaledFontSize = size.ToString();
								int length = GetStringPixelLength(message, strStyle, Prefix, FontType, int.Parse(scaledFontSize), FontBold, Italics, StrikeoutLine, UnderLine);
								int zoneLength = ((strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR") ? int.Parse(strZoneW) : int.Parse(strZoneH));
								zoneLength = (int)(zoneLength * 1.1);
								if (totalLength + length > zoneLength)
								{
									overflow = true;
								}
								else
								{
									totalLength += length;
								}
							}
							string tagged = AddStringTags(message, strStyle, Prefix, startTags, endTags);
							zoneHtml.AppendLine(tagged);
						}
						break;
					case "BT":
						try
						{
							iWriteTagState = 0;
							Prefix = zone.Attributes["Prefix"].Value;
							FontType = zone.Attributes["FontType"].Value;
							FontSize = zone.Attributes["FontSize"].Value;
							FontBold = zone.Attributes["FontBold"].Value;
							Italics = zone.Attributes["Italics"].Value;
							StrikeoutLine = zone.Attributes["StrikeoutLine"].Value;
							UnderLine = zone.Attributes["UnderLine"].Value;
							FontAlign = zone.Attributes["Align"].Value;
							TextRotateDeggree = zone.Attributes["TextRotateDeggree"].Value;
							FontColor = zone.Attributes["FontColor"].Value;
							BGColor = zone.Attributes["BGColor"].Value;
							ShadowLevel = zone.Attributes["ShadowLevel"].Value;
							ShadowColor = zone.Attributes["ShadowColor"].Value;
							int size = (int)(fFontScaleRatio * int.Parse(FontSize));
							string scaledFontSize = size.ToString();
							int zoneLength;
							if (strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR")
							{
								zoneLength = int.Parse(strZoneW);
								zoneHtml.AppendLine("<td>");
								iWriteTagState = 1;
								if (BGTransparent == "0")
								{
									TransparencyKey = Color.Empty;
									zoneHtml.AppendLine(" <table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"height:" + strZoneH + "px; background-color:#" + BGColor + ";\">");
								}
								else
								{
									Color color = GetColor(FontColor);
									int red = ((color.R < 128) ? (color.R + 2) : (color.R - 2));
									int green = ((color.G < 128) ? (color.G + 2) : (color.G - 2));
									int blue = ((color.B < 128) ? (color.B + 2) : (color.B - 2));
									Color keyColor = Color.FromArgb(red, green, blue);
									TransparencyKey = keyColor;
									string keyHex = keyColor.R.ToString("X2") + keyColor.G.ToString("X2") + keyColor.B.ToString("X2");
									zoneHtml.AppendLine(" <table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"height:" + strZoneH + "px; background-color:#" + keyHex + ";\">");
								}
								iWriteTagState = 2;
								zoneHtml.AppendLine(" <tr>");
								iWriteTagState = 3;
								string vAlign = (FontAlign == "0" ? "top" : FontAlign == "1" ? "middle" : "bottom");
								foreach (TextStyle style in styles)
								{
									if (style.MatchStyles("#" + FontColor, FontType, scaledFontSize, ShadowLevel, "#" + ShadowColor))
									{
										zoneHtml.AppendLine(" <td valign=\"" + vAlign + "\" align=\"center\" class=\"TextStyle" + style.ID + "\">");
										iWriteTagState = 4;
										break;
									}
								}
							}
							else
							{
								zoneLength = int.Parse(strZoneH);
								zoneHtml.AppendLine("<tr>");
								iWriteTagState = 1;
								zoneHtml.AppendLine("<td>");
								iWriteTagState = 2;
								if (BGTransparent == "0")
								{
									TransparencyKey = Color.Empty;
									zoneHtml.AppendLine(" <table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"width:" + strZoneW + "px; background-color:#" + BGColor + ";\">");
								}
								else
								{
									Color color = GetColor(FontColor);
									int red = ((color.R < 128) ? (color.R + 2) : (color.R - 2));
									int green = ((color.G < 128) ? (color.G + 2) : (color.G - 2));
									int blue = ((color.B < 128) ? (color.B + 2) : (color.B - 2));
									Color keyColor = Color.FromArgb(red, green, blue);
									TransparencyKey = keyColor;
									string keyHex = keyColor.R.ToString("X2") + keyColor.G.ToString("X2") + keyColor.B.ToString("X2");
									zoneHtml.AppendLine(" <table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"width:" + strZoneW + "px; background-color:#" + keyHex + ";\">");
								}
								iWriteTagState = 3;
								zoneHtml.AppendLine(" <tr valign=\"middle\" align=\"" + (FontAlign == "0" ? "left" : FontAlign == "1" ? "center" : "right") + "\">");
								iWriteTagState = 4;
								foreach (TextStyle style in styles)
								{
									if (style.MatchStyles("#" + FontColor, FontType, scaledFontSize, ShadowLevel, "#" + ShadowColor))
									{
										zoneHtml.AppendLine(" <td class=\"TextStyle" + style.ID + "\">");
										iWriteTagState = 5;
										break;
									}
								}
							}
							zoneLength = (int)(zoneLength * 1.1);
							GetEffectTags(ref startTags, ref endTags);
							if (System.IO.File.Exists(zone.Attributes["File"].Value))
							{
								using System.IO.StreamReader streamReader = new System.IO.StreamReader(zone.Attributes["File"].Value, System.Text.Encoding.Default);
								string lines = string.Empty;
								do
								{
									string line = streamReader.ReadLine() ?? string.Empty;
									if (line.Length > 0)
									{
										string message = MergeMultilinesStringToOne(line);
										if (!overflow)
										{
											int length = GetStringPixelLength(message, strStyle, Prefix, FontType, int.Parse(scaledFontSize), FontBold, Italics, StrikeoutLine, UnderLine);
											if (totalLength + length > zoneLength)
											{
												overflow = true;
											}
											else
											{
												totalLength += length;
											}
										}
										string tagged = AddStringTags(message, strStyle, Prefix, startTags, endTags);
										lines += tagged;
									}
								}
								while (streamReader.Peek() != -1);
								streamReader.Close();
								zoneHtml.AppendLine(lines);
							}
						}
						catch (Exception)
						{
							// Any failure in a text-file zone is shown as the source name followed
							// by " error.".
							string message = BannerSource + " error.";
							if (!overflow)
							{
								int size = (int)(fFontScaleRatio * int.Parse(FontSize));
								string scaledFontSize = size.ToString();
								int length = GetStringPixelLength(message, strStyle, Prefix, FontType, int.Parse(scaledFontSize), FontBold, Italics, StrikeoutLine, UnderLine);
								int zoneLength = ((strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR") ? int.Parse(strZoneW) : int.Parse(strZoneH));
								zoneLength = (int)(zoneLength * 1.1);
								if (totalLength + length > zoneLength)
								{
									overflow = true;
								}
								else
								{
									totalLength += length;
								}
							}
							string tagged = AddStringTags(message, strStyle, Prefix, startTags, endTags);
							zoneHtml.AppendLine(tagged);
						}
						break;
					// Zones with any other source add nothing and skip the closing-tag step.
					default:
						continue;
					}
					// Closes, innermost first, exactly as many tags as iWriteTagState shows were
					// opened for this zone.
					if (strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR")
					{
						if (iWriteTagState >= 4)
						{
							zoneHtml.AppendLine(" </td>");
						}
						if (iWriteTagState >= 3)
						{
							zoneHtml.AppendLine(" </tr>");
						}
						if (iWriteTagState >= 2)
						{
							zoneHtml.AppendLine(" </table>");
						}
						if (iWriteTagState >= 1)
						{
							zoneHtml.AppendLine("</td>");
						}
					}
					else
					{
						if (iWriteTagState >= 5)
						{
							zoneHtml.AppendLine(" </td>");
						}
						if (iWriteTagState >= 4)
						{
							zoneHtml.AppendLine(" </tr>");
						}
						if (iWriteTagState >= 3)
						{
							zoneHtml.AppendLine(" </table>");
						}
						if (iWriteTagState >= 2)
						{
							zoneHtml.AppendLine("</td>");
						}
						if (iWriteTagState >= 1)
						{
							zoneHtml.AppendLine("</tr>");
						}
					}
				}
				bannerDoc = null;
				System.Text.StringBuilder page = new System.Text.StringBuilder();
				page.AppendLine("<html>");
				page.AppendLine("<head>");
				page.AppendLine("<style type=\"text/css\">");
				page.AppendLine("body { margin-left:0px; margin-top:0px; margin-right:0px; margin-bottom:0px; }");
				// Each collected style becomes a CSS class whose body comes from
				// TextStyle.GetTextStylesString.
				foreach (TextStyle style in styles)
				{
					page.AppendLine(".TextStyle" + style.ID);
					page.AppendLine("{");
					page.Append(style.GetTextStylesString());
					page.AppendLine("}");
				}
				page.AppendLine("</style>");
				page.AppendLine(Properties.Resources.Banner);
				page.AppendLine("</head>");
				page.AppendLine("<body>");
				page.AppendLine("<nobr>");
				page.AppendLine("<div id=\"marqueediv2\" style=\"width:" + strZoneW + "px; height:" + strZoneH + "px; overflow:hidden;\">");
				page.AppendLine("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\">");
				if (strStyle.ToUpper() == "HL" || strStyle.ToUpper() == "HR")
				{
					int repeatCount = 1;
					// When all the text fits, it is repeated enough times to cover the zone plus
					// 10%: e.g. width 640 and total 300 give ceil(704 / 300) = 3 copies.
					// Overflowing or unmeasured content is written once.
					if (!overflow && totalLength > 0)
					{
						repeatCount = (int)Math.Ceiling(double.Parse(strZoneW) * 1.1 / totalLength);
						if (repeatCount < 1)
						{
							repeatCount = 1;
						}
					}
					// In horizontal mode every zone contributes cells, so one row holds all
					// repeats side by side; in vertical mode the zone markup already consists of
					// rows.
					page.AppendLine("<tr>");
					for (int i = 0; i < repeatCount; i++)
					{
						page.Append(zoneHtml.ToString());
					}
					page.AppendLine("</tr>");
				}
				else
				{
					int repeatCount = 1;
					if (!overflow && totalLength > 0)
					{
						repeatCount = (int)Math.Ceiling(double.Parse(strZoneH) * 1.1 / totalLength);
						if (repeatCount < 1)
						{
							repeatCount = 1;
						}
					}
					for (int i = 0; i < repeatCount; i++)
					{
						page.Append(zoneHtml.ToString());
					}
				}
				page.AppendLine("</table>");
				page.AppendLine("</div>");
				page.AppendLine("</nobr>");
				if (strStyle.ToUpper() == "HL")
				{
					page.AppendLine("<script>");
					page.AppendLine("new Marquee(\"marqueediv2\",2," + strStep + "," + strZoneW + "," + strZoneH + "," + strSpeed + ",0,0," + strZoneW + ")");
					page.AppendLine("</script>");
				}
				else if (strStyle.ToUpper() == "HR")
				{
					page.AppendLine("<script>");
					page.AppendLine("new Marquee(\"marqueediv2\",3," + strStep + "," + strZoneW + "," + strZoneH + "," + strSpeed + ",0,0," + strZoneW + ")");
					page.AppendLine("</script>");
				}
				else if (strStyle.ToUpper() == "VD")
				{
					page.AppendLine("<script>");
					page.AppendLine("new Marquee(\"marqueediv2\",1," + strStep + "," + strZoneW + "," + strZoneH + "," + strSpeed + ",0,0," + strZoneH + ")");
					page.AppendLine("</script>");
				}
				else if (strStyle.ToUpper() == "VU")
				{
					page.AppendLine("<script>");
					page.AppendLine("new Marquee(\"marqueediv2\",0," + strStep + "," + strZoneW + "," + strZoneH + "," + strSpeed + ",0,0," + strZoneH + ")");
					page.AppendLine("</script>");
				}
				page.AppendLine("</body>");
				page.AppendLine("</html>");
				// Setting DocumentText replaces the page shown, including on each reload.
				webBrowser1.DocumentText = page.ToString();
				if (iMinReloadInterval > 0 && iMinReloadInterval < 99999)
				{
					ReloadRSS.RunWorkerAsync();
				}
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Builds the opening and closing HTML for the current zone's flags, bold outermost, then
	/// italic, then underline as ins and strikeout as del; with all four on it gives
	/// "&lt;b&gt;&lt;i&gt;&lt;ins&gt;&lt;del&gt;" and
	/// "&lt;/del&gt;&lt;/ins&gt;&lt;/i&gt;&lt;/b&gt;".
	/// </summary>
	private void GetEffectTags(ref string startTags, ref string endTags)
	{
		startTags = string.Empty;
		endTags = string.Empty;
		if (StrikeoutLine != "0" || UnderLine != "0")
		{
			if (UnderLine == "0")
			{
				startTags = "<del>" + startTags;
				endTags = endTags + "</del>";
			}
			else if (StrikeoutLine == "0")
			{
				startTags = "<ins>" + startTags;
				endTags = endTags + "</ins>";
			}
			else
			{
				startTags = "<ins><del>" + startTags;
				endTags = endTags + "</del></ins>";
			}
		}
		if (Italics != "0")
		{
			startTags = "<i>" + startTags;
			endTags = endTags + "</i>";
		}
		if (FontBold != "0")
		{
			startTags = "<b>" + startTags;
			endTags = endTags + "</b>";
		}
	}

	/// <summary>
	/// Formats one message for the page: the text is trimmed and HTML-encoded, the prefix glyph is
	/// put before it, and empty text gives an empty string so it adds nothing.
	/// </summary>
	private string AddStringTags(string text, string style, string prefix, string startTags, string endTags)
	{
		text = text.Trim();
		string result = string.Empty;
		if (style.ToUpper() == "HL" || style.ToUpper() == "HR")
		{
			if (text.Length > 0)
			{
				// Horizontal: three non-breaking spaces on each side keep neighbouring messages
				// apart on the same line; the prefix sits outside the effect tags.
				result = "&nbsp;&nbsp;&nbsp;" + GetPrefix(prefix) + startTags + System.Net.WebUtility.HtmlEncode(text) + endTags + "&nbsp;&nbsp;&nbsp;";
			}
		}
		else if (text.Length > 0)
		{
			// Vertical: the prefix and then every single character go on their own line, so the
			// text reads top to bottom in a narrow zone.
			result = "&nbsp;<br />" + GetPrefix(prefix) + "<br />" + startTags;
			try
			{
				char[] chars = text.ToCharArray();
				foreach (char c in chars)
				{
					result = result + System.Net.WebUtility.HtmlEncode(c.ToString()) + "<br />";
				}
			}
			catch
			{
			}
			result = result + endTags + "&nbsp;<br />";
		}
		return result;
	}

	/// <summary>
	/// Estimates how long a message runs along the scroll direction, for the fill and overflow sums
	/// in GenerateBanner; returns 0 for empty text or when the font cannot be built.
	/// </summary>
	private int GetStringPixelLength(string text, string style, string prefix, string fonttype, int fontsize, string fontbold, string italics, string strikeoutline, string underline)
	{
		int result = 0;
		try
		{
			FontStyle fontStyle = FontStyle.Bold | FontStyle.Italic | FontStyle.Underline | FontStyle.Strikeout;
			if (fontbold.Equals("0"))
			{
				fontStyle &= ~FontStyle.Bold;
			}
			if (italics.Equals("0"))
			{
				fontStyle &= ~FontStyle.Italic;
			}
			if (strikeoutline.Equals("0"))
			{
				fontStyle &= ~FontStyle.Strikeout;
			}
			if (underline.Equals("0"))
			{
				fontStyle &= ~FontStyle.Underline;
			}
			using Font font = new Font(fonttype, fontsize, fontStyle, GraphicsUnit.Pixel);
			text = text.Trim();
			string padded = string.Empty;
			if (style.ToUpper() == "HL" || style.ToUpper() == "HR")
			{
				if (text.Length > 0)
				{
					// Five spaces each side and the prefix approximate the padding AddStringTags
					// adds in the page.
					padded = "     " + GetPrefix(prefix) + text + "     ";
					using Bitmap bitmap = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
					using Graphics graphics = Graphics.FromImage(bitmap);
					result = (int)Math.Round(graphics.MeasureString(padded, font).Width);
				}
			}
			else if (text.Length > 0)
			{
				padded = " " + GetPrefix(prefix) + text + " ";
				try
				{
					char[] chars = padded.ToCharArray();
					// Vertical text is not measured; each character is taken to be one font size
					// tall, e.g. size 19 and " ☺News " (7 characters) give 133.
					result = fontsize * chars.Length;
				}
				catch
				{
				}
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Joins the non-blank lines of a string with single spaces after trimming each, e.g. "
	/// A\r\n\r\n B " becomes "A B".
	/// </summary>
	private string MergeMultilinesStringToOne(string strOriginal)
	{
		string result = string.Empty;
		try
		{
			using System.IO.StringReader stringReader = new System.IO.StringReader(strOriginal);
			for (string line = stringReader.ReadLine(); line != null; line = stringReader.ReadLine())
			{
				line = line.Trim();
				if (line.Length > 0)
				{
					result = result + line + " ";
				}
			}
		}
		catch
		{
		}
		return result.Trim();
	}

	/// <summary>
	/// The interval is in minutes, e.g. 5 gives a 300000 ms sleep before the page is rebuilt.
	/// </summary>
	private void ReloadRSS_DoWork(object sender, DoWorkEventArgs e)
	{
		if (iMinReloadInterval > 0 && iMinReloadInterval < 99999)
		{
			System.Threading.Thread.Sleep(iMinReloadInterval * 60000);
		}
	}

	/// <summary>
	/// Only a reload whose sleep finished without error rebuilds the page; GenerateBanner starts
	/// ReloadRSS again itself, which keeps the cycle going.
	/// </summary>
	private void ReloadRSS_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		if (e.Error == null)
		{
			// The window is hidden while the page is rebuilt, and messages are pumped until the
			// new document is loaded, so the new content appears only once UpOpacity posts full
			// opacity.
			Opacity = 0.0;
			GenerateBanner();
			while (webBrowser1.ReadyState != WebBrowserReadyState.Complete)
			{
				System.Threading.Thread.Sleep(50);
				Application.DoEvents();
			}
			UpOpacity.RunWorkerAsync();
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the form at opacity 0, borderless, top-most, off the taskbar, with Linen as its
	/// transparency key, and a WebBrowser that fills it with scroll bars, context menu and script
	/// error dialogs off; it also connects the three workers to their handlers.
	/// </summary>
	private void InitializeComponent()
	{
		this.UpOpacity = new System.ComponentModel.BackgroundWorker();
		this.AutoClose = new System.ComponentModel.BackgroundWorker();
		this.webBrowser1 = new System.Windows.Forms.WebBrowser();
		this.ReloadRSS = new System.ComponentModel.BackgroundWorker();
		this.SuspendLayout();
		this.UpOpacity.DoWork += new System.ComponentModel.DoWorkEventHandler(UpOpacity_DoWork);
		this.AutoClose.DoWork += new System.ComponentModel.DoWorkEventHandler(AutoClose_DoWork);
		this.AutoClose.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(AutoClose_RunWorkerCompleted);
		this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
		this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
		this.webBrowser1.Location = new System.Drawing.Point(0, 0);
		this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
		this.webBrowser1.Name = "webBrowser1";
		this.webBrowser1.ScriptErrorsSuppressed = true;
		this.webBrowser1.ScrollBarsEnabled = false;
		this.webBrowser1.Size = new System.Drawing.Size(192, 66);
		this.webBrowser1.TabIndex = 0;
		this.ReloadRSS.DoWork += new System.ComponentModel.DoWorkEventHandler(ReloadRSS_DoWork);
		this.ReloadRSS.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ReloadRSS_RunWorkerCompleted);
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.BackColor = System.Drawing.Color.Black;
		this.ClientSize = new System.Drawing.Size(192, 66);
		this.Controls.Add(this.webBrowser1);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.Name = "BannerCode";
		this.Opacity = 0.0;
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.TopMost = true;
		this.TransparencyKey = System.Drawing.Color.Linen;
		this.Load += new System.EventHandler(BannerCode_Load);
		this.ResumeLayout(false);
	}
}
