/*
 * Runs the 004_syrilioPDF program over folders of blank 800x600 PNG slides, then checks the
 * resized JPEG files written beside them and the page text it returns. SlideFolder creates a
 * random temporary folder holding Slide<n>.png for each page number given. Show passes that folder
 * with a page range and zone size to ZoneRun.Finish, and SizeOf reads back an output image's
 * dimensions. Output files are expected as RszzoneASlide<n>.jpg, joining the zone name and the
 * page.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Zones.Tests
{
    /// <summary>004: the slide show of pages rendered to PNG.</summary>
    public class SlideShowTests
    {
        const string Program = "004_syrilioPDF";

        static string SlideFolder(params int[] pages)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (int page in pages)
            {
                using (Bitmap slide = new Bitmap(800, 600))
                {
                    slide.Save(Path.Combine(folder, "Slide" + page + ".png"), ImageFormat.Png);
                }
            }
            return folder;
        }

        static ZoneRun Show(string folder, string from, string to, string zoneSize = "400") =>
            ZoneRun.Finish(Program, ZoneRun.Page, "zoneA", "10", "20", zoneSize, zoneSize, folder, "3", from, to, "0", "00:00:00", "00:00:02", "0", "0");

        static Size SizeOf(string path)
        {
            // The bitmap is disposed before returning, so the file is not left locked for later
            // checks.
            using (Bitmap bitmap = new Bitmap(path)) return bitmap.Size;
        }

        [Fact]
        public void ShowsTheRangeInPageOrderFittedToTheZone()
        {
            // Pages are created out of order and around the range to expose sorting and range
            // limits. The range 2 to 10 keeps 2, 3, 4, 5, 10 in numeric order, with 10 after 5,
            // and drops 1 and 11.
            string folder = SlideFolder(5, 3, 11, 1, 10, 4, 2);
            ZoneRun run = Show(folder, "2", "10");

            foreach (int page in new[] { 2, 3, 4, 5, 10 })
                Assert.Equal(new Size(400, 300), SizeOf(Path.Combine(folder, "RszzoneASlide" + page + ".jpg")));
            Assert.False(File.Exists(Path.Combine(folder, "RszzoneASlide1.jpg")));
            Assert.False(File.Exists(Path.Combine(folder, "RszzoneASlide11.jpg")));
            Assert.Contains("indexArray[0]=2;\nindexArray[1]=3;\nindexArray[2]=4;\nindexArray[3]=5;\nindexArray[4]=10;\n", run.Text);
            Assert.Contains(folder + "/RszzoneASlide\" + indexArray[t] + \".jpg\"", run.Text);
            Assert.Contains("src=\"file:///" + folder + "/RszzoneASlide2.jpg\"", run.Text);
            // The "3" argument appears as a 3000 ms timeout.
            Assert.Contains("window.setTimeout(\"start()\",3000)", run.Text);
            Assert.InRange(run.Seconds, 2, 20);
        }

        [Fact]
        public void FitsTheSizeThatSlideSizesGives()
        {
            string folder = SlideFolder(2);
            // A SlideSizes line of page^width^height gives page 2 as 1600x600. Fitting that to 400
            // wide yields 400x150, not the 400x300 the real image would give.
            File.WriteAllText(Path.Combine(folder, "SlideSizes.txt"), "2^1600^600\n");
            Show(folder, "2", "2");
            Assert.Equal(new Size(400, 150), SizeOf(Path.Combine(folder, "RszzoneASlide2.jpg")));
        }

        [Fact]
        public void ShowsNotFoundNamingTheRange()
        {
            string folder = SlideFolder(1, 2);
            // A missing folder and a range with no matching slides both name the requested pages.
            // A range of 0 to 0 names the total pages instead.
            Assert.Contains("PDF File (Page 2~4) Not Found.", Show(folder + "-missing", "2", "4").Text);
            Assert.Contains("PDF File (Page 7~9) Not Found.", Show(folder, "7", "9").Text);
            Assert.Contains("PDF File (Total Pages) Not Found.", Show(folder + "-missing", "0", "0").Text);
        }

        [Fact]
        public void ClosesWhenTheLauncherEnds()
        {
            string folder = SlideFolder(1);
            // Same argument layout as Show, with the launcher last and a minute-long slot.
            ZoneRun.ClosesWithLauncher(Program, launcher => new[] { "zoneA", "10", "20", "400", "400", folder, "3", "1", "1", "0", "00:00:00", "00:01:00", "0", launcher });
        }
    }
}
