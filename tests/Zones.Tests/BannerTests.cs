/*
 * Drives the 002_galvaTo program through ZoneRun with a banner XML file built from Zone elements,
 * then checks the page text it returns. TempFile writes each input to its own temporary path. Zone
 * builds one element from shared defaults plus overrides, and Banners wraps the elements in a
 * document. Arguments places the banner path, zone size, end time and launcher into the fixed
 * argument list that Banner hands to ZoneRun.Finish. Each test asserts on the returned Text, and
 * on Seconds where the closing time matters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using Xunit;

namespace Zones.Tests
{
    /// <summary>002: the scrolling text, RSS and picture banner.</summary>
    public class BannerTests
    {
        const string Program = "002_galvaTo";

        /// <summary>
        /// Each call uses a fresh Guid, so tests never share a file. The file is written even when
        /// text is empty, so the returned path always exists.
        /// </summary>
        static string TempFile(string extension, string text = "")
        {
            string path = Path.Combine(Path.GetTempPath(), "banner" + Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A Banners/Zone element: a red, bold, italic, underlined BT zone scrolling left, but for the attributes given.</summary>
        static string Zone(params string[] attributes)
        {
            // Defaults that every test shares. Expected markup such as the bold, italic and
            // underline tags and color #FF0000 follows from these values.
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "Type", "0" }, { "Duration", "0" }, { "Source", "BT" }, { "Style", "H" }, { "Direction", "L" }, { "Speed", "5" },
                { "BGTransparent", "0" }, { "Prefix", "3" }, { "FontType", "DejaVu Sans" }, { "FontSize", "20" }, { "FontBold", "1" },
                { "Italics", "1" }, { "StrikeoutLine", "0" }, { "UnderLine", "1" }, { "Align", "1" }, { "TextRotateDeggree", "0" },
                { "FontColor", "FF0000" }, { "BGColor", "000080" }, { "ShadowLevel", "0" }, { "ShadowColor", "000000" }, { "ReloadInterval", "0" },
            };
            // Attributes come in name/value pairs that add or replace entries, so Zone("Style",
            // "V", "Direction", "U") changes two defaults. An odd count throws on the missing
            // value.
            for (int i = 0; i < attributes.Length; i += 2) values[attributes[i]] = attributes[i + 1];
            // Values are escaped so a path or text containing & or quotes stays valid XML.
            return "<Zone " + string.Join(" ", values.Select(v => v.Key + "=\"" + SecurityElement.Escape(v.Value) + "\"")) + " />";
        }

        /// <summary>
        /// Positions 3, 4, 5, 11 and 13 take the width, height, banner path, end time and launcher.
        /// ClosesAtTheEndOfASlotAcrossMidnight overwrites position 10.
        /// </summary>
        static string[] Arguments(string banner, string width, string height, string end, string launcher) =>
            new[] { "banA", "0", "0", width, height, banner, "demo", "true", "0.8", "0", "00:00:00", end, "0", launcher };

        /// <summary>
        /// Every banner run uses an end of 00:00:02 and launcher 0, which the Seconds range checks
        /// rely on.
        /// </summary>
        static ZoneRun Banner(string banner, string width, string height) =>
            ZoneRun.Finish(Program, ZoneRun.Page, Arguments(banner, width, height, "00:00:02", "0"));

        static string Banners(params string[] zones) =>
            TempFile(".xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Banners>" + string.Concat(zones) + "</Banners>");

        [Theory]
        [InlineData("1", "3", "20")]
        [InlineData("5", "2", "30")]
        [InlineData("10", "1", "20")]
        public void ScrollsTheLinesOfATextFile(string speed, string step, string timer)
        {
            // The & checks that file text reaches the output HTML-escaped as &amp;.
            string text = TempFile(".txt", "Fish & Chips\nOpen\n");
            ZoneRun run = Banner(Banners(Zone("File", text, "Speed", speed)), "600", "40");

            Assert.Contains("&nbsp;&nbsp;&nbsp;♥<b><i><ins>Fish &amp; Chips</ins></i></b>&nbsp;&nbsp;&nbsp;", run.Text);
            Assert.Contains("&nbsp;&nbsp;&nbsp;♥<b><i><ins>Open</ins></i></b>&nbsp;&nbsp;&nbsp;", run.Text);
            Assert.Contains("class=\"TextStyle0\"", run.Text);
            // The zone's FontSize of 20 is expected as 16px here.
            Assert.Contains(".TextStyle0\n{\nwhite-space:nowrap;\ncolor:#FF0000;\nfont-family:'DejaVu Sans';\nfont-size:16px;\n}", run.Text);
            Assert.Contains("function Marquee(", run.Text);
            // The step and timer track Speed: 1 gives 3 and 20, 5 gives 2 and 30, and 10 gives 1
            // and 20, with the 600x40 zone size between them.
            Assert.Contains("new Marquee(\"marqueediv2\",2," + step + ",600,40," + timer + ",0,0,600)", run.Text);
            Assert.InRange(run.Seconds, 2, 20);
        }

        [Theory]
        [InlineData("U", "0")]
        [InlineData("D", "1")]
        public void WritesVerticalTextOneCharacterALine(string direction, string code)
        {
            string text = TempFile(".txt", "Hi\n");
            ZoneRun run = Banner(Banners(Zone("File", text, "Style", "V", "Direction", direction)), "64", "300");

            // Vertical style puts each character, H and i, on its own line with <br />, and breaks
            // the spacing and marker the same way.
            Assert.Contains("&nbsp;<br />♥<br /><b><i><ins>H<br />i<br /></ins></i></b>&nbsp;<br />", run.Text);
            // The second Marquee argument is the direction code, 0 for U and 1 for D.
            Assert.Contains("new Marquee(\"marqueediv2\"," + code + ",2,64,300,30,0,0,300)", run.Text);
        }

        [Fact]
        public void ListsTheItemTitlesOfRss2AndRss1Feeds()
        {
            string rss2 = TempFile(".xml", "<rss version=\"2.0\"><channel><title>News</title>"
                + "<item><title>Rain &amp; wind</title></item><item><title>Sun</title></item></channel></rss>");
            string rss1 = TempFile(".rdf", "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://purl.org/rss/1.0/\">"
                + "<channel rdf:about=\"news\"><title>News</title></channel><item rdf:about=\"snow\"><title>Snow</title></item></rdf:RDF>");
            // Two BR zones in one banner, one RSS 2.0 and one RSS 1.0 (RDF), so every item title
            // appearing shows that both formats are read.
            ZoneRun run = Banner(Banners(Zone("Source", "BR", "RSSFeed", rss2), Zone("Source", "BR", "RSSFeed", rss1)), "600", "40");

            Assert.Contains("♥<b><i><ins>Rain &amp; wind</ins></i></b>", run.Text);
            Assert.Contains("♥<b><i><ins>Sun</ins></i></b>", run.Text);
            Assert.Contains("♥<b><i><ins>Snow</ins></i></b>", run.Text);
        }

        [Fact]
        public void DrawsPicturesAndTurnedTextIntoBannerTemp()
        {
            string picture = TempFile(".png");
            // A blank 100x50 picture. Fitted to the 64px zone width, it is expected at 64 by
            // 64*50/100 = 32.
            using (Bitmap bitmap = new Bitmap(100, 50)) bitmap.Save(picture);
            string text = TempFile(".txt", "Hello\n");
            string banner = Banners(Zone("Source", "BP", "File", picture), Zone("File", text, "Style", "V", "Direction", "U", "TextRotateDeggree", "1"));
            // Generated images are named after the banner file without its extension plus the
            // zone's position: _1 for the picture and _2 for the turned text.
            string name = Path.GetFileNameWithoutExtension(banner);
            ZoneRun run = Banner(banner, "64", "300");

            string folder = Path.Combine(ZoneRun.ExeFolder(Program), "BannerTemp");
            Assert.Contains("BannerTemp/" + name + "_1.png\" width=\"64px\" height=\"32px\"", run.Text);
            using (Bitmap turned = new Bitmap(Path.Combine(folder, name + "_2.png")))
            {
                Assert.True(turned.Height > turned.Width);
                // The expected height uses the same integer scaling as the picture: 64 times the
                // image's height divided by its width.
                Assert.Contains("BannerTemp/" + name + "_2.png\" width=\"64px\" height=\"" + 64 * turned.Height / turned.Width + "px\"", run.Text);
            }
            Assert.Contains("new Marquee(\"marqueediv2\",0,2,64,300,30,0,0,300)", run.Text);
        }

        [Fact]
        public void ShowsAnErrorForATextZoneWithoutItsFile()
        {
            // Zone() has no File attribute, so the BT zone has nothing to read and must show its
            // error text in the zone's usual formatting.
            ZoneRun run = Banner(Banners(Zone()), "600", "40");

            Assert.Contains("♥<b><i><ins>BT error.</ins></i></b>", run.Text);
        }

        [Fact]
        public void ClosesAtTheEndOfASlotAcrossMidnight()
        {
            string[] arguments = Arguments(Banners(Zone("File", TempFile(".txt", "Open\n"))), "600", "40", "00:00:02", "0");
            // The start is just before midnight and the end is 00:00:02, so the slot wraps into
            // the next day and the program must still close within seconds.
            arguments[10] = "23:59:58";

            // Passes null instead of ZoneRun.Page, so only the run time is checked.
            Assert.InRange(ZoneRun.Finish(Program, null, arguments).Seconds, 2, 20);
        }

        [Fact]
        public void ClosesWhenTheLauncherEnds()
        {
            string banner = Banners(Zone("File", TempFile(".txt", "Open\n")));
            // ClosesWithLauncher supplies the launcher value. The end time is a minute away, so
            // the slot cannot be what closes the program quickly.
            ZoneRun.ClosesWithLauncher(Program, launcher => Arguments(banner, "600", "40", "00:01:00", launcher));
        }
    }
}
