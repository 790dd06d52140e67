/*
 * Runs the analog clock to its end while tracing its WebBrowser page, window location and client
 * size, then checks the clock picture and radius against the zone, the run time, and that the
 * clock closes with its launcher.
 */
using Xunit;

namespace Zones.Tests
{
    /// <summary>001: the analog clock.</summary>
    public class AnalogClockTests
    {
        const string Program = "001_syrilioAnalogClock";
        const string Trace = ZoneRun.Page + ",M:System.Windows.Forms.Control:set_Location,M:System.Windows.Forms.Form:set_ClientSize";

        /// <summary>
        /// The times 00:00:00 and 00:00:02 give a run of about two seconds, which the first test
        /// checks.
        /// </summary>
        static ZoneRun Clock(string width, string height) =>
            ZoneRun.Finish(Program, Trace, "clockA", "10", "20", width, height, "clock3", "0", "1", "0", "00:00:00", "00:00:02", "0", "0");

        [Fact]
        public void ShowsTheFilledClockPageOnTheZonesCentredSquare()
        {
            // A 300 by 200 zone takes the smaller side, 200, so the picture is 200 by 200 and the
            // radius 100.
            ZoneRun run = Clock("300", "200");

            Assert.Contains("/ClockPic/clock3.png\" width=\"200\" height=\"200\">", run.Text);
            Assert.Contains("var radius = 100;", run.Text);
            Assert.Contains("var secondHand = 1;", run.Text);
            Assert.Contains("AnalogClockCode syrilioAnalogClock.exe], [3c,00,00,00,14,00,00,00,])", run.Text);
            Assert.Contains("AnalogClockCode syrilioAnalogClock.exe], [c8,00,00,00,c8,00,00,00,])", run.Text);
            Assert.InRange(run.Seconds, 2, 20);
        }

        [Fact]
        public void RoundsAnOddSideUp()
        {
            // The smaller side, 201, is odd and is rounded up to 202, which gives radius 101.
            ZoneRun run = Clock("201", "300");

            Assert.Contains("width=\"202\" height=\"202\"", run.Text);
            Assert.Contains("var radius = 101;", run.Text);
        }

        [Fact]
        public void ClosesWhenTheLauncherEnds()
        {
            ZoneRun.ClosesWithLauncher(Program, launcher => new[] { "clockA", "10", "20", "300", "200", "clock3", "0", "1", "0", "00:00:00", "00:01:00", "0", launcher });
        }
    }
}
