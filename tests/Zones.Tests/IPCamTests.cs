using System;
using System.IO;
using Xunit;

namespace Zones.Tests
{
    /// <summary>003: the IP camera view, written to a page beside the exe.</summary>
    public class IPCamTests
    {
        const string Program = "003_syrilioIPCam";
        /// <summary>
        /// The page is named after the camera address, with its dots turned into underscores.
        /// </summary>
        static readonly string CameraPage = Path.Combine(ZoneRun.ExeFolder(Program), "127_0_0_1:8080.html");

        static ZoneRun Camera(string width, string height, string password) =>
            ZoneRun.Finish(Program, null, "camA", "0", "0", width, height, "127.0.0.1:8080", "/tmp", "0", "0", "admin", password, "0", "00:00:00", "00:00:01", "0", "0");

        [Fact]
        public void WritesTheCameraPageCentredInTheZone()
        {
            // Deleting the page first makes sure the read below sees this run's page and not an
            // older one.
            File.Delete(CameraPage);
            ZoneRun run = Camera("320", "240", "secret");
            string page = File.ReadAllText(CameraPage);

            // A 320 by 240 zone centres the stream at (320 - 640) / 2 = -160 and (240 - 480) / 2 =
            // -120.
            Assert.Contains("left: -160px; top: -120px; width: 640px; height: 480px;", page);
            Assert.Contains("src=\"http://127.0.0.1:8080/videostream.cgi?user=admin&amp;pwd=secret\"", page);
            Assert.InRange(run.Seconds, 1, 20);

            Camera("800", "600", "secret");
            // In an 800 by 600 zone the same sums give 80 and 60.
            Assert.Contains("left: 80px; top: 60px;", File.ReadAllText(CameraPage));
        }

        [Fact]
        public void RewritesThePageOnlyWhenItChanges()
        {
            Camera("640", "480", "first");
            DateTime written = File.GetLastWriteTimeUtc(CameraPage);

            Camera("640", "480", "first");
            Assert.Equal(written, File.GetLastWriteTimeUtc(CameraPage));

            Camera("640", "480", "second");
            Assert.Contains("pwd=second\"", File.ReadAllText(CameraPage));
            Assert.DoesNotContain("pwd=first", File.ReadAllText(CameraPage));
        }

        [Fact]
        public void ClosesWhenTheLauncherEnds()
        {
            ZoneRun.ClosesWithLauncher(Program, launcher => new[] { "camA", "0", "0", "320", "240", "127.0.0.1:8080", "/tmp", "0", "0", "admin", "secret", "0", "00:00:00", "00:01:00", "0", launcher });
        }
    }
}
