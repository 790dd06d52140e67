/*
 * Runs the 005_syrilioVideo program with a filter naming which QuartzTypeLib and form members to
 * trace, then reads that trace from the run's Text. Video lays out the source, mute flag, a volume
 * of -2000, repeat count, play length and launcher in the program's argument order. Runs counts
 * how many times FilgraphManager.Run was entered.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Zones.Tests
{
    /// <summary>005: the video player, through the DirectShow stand-in in stubs/.</summary>
    public class VideoTests
    {
        const string Program = "005_syrilioVideo";
        const string Graph = "M:QuartzTypeLib.FilgraphManager:set_Volume,M:QuartzTypeLib.FilgraphManager:Run";
        /// <summary>
        /// An empty temporary file serves as the clip for every test, and appending -missing gives
        /// a path with no file.
        /// </summary>
        static readonly string Clip = Path.GetTempFileName();

        static string[] Video(string source, string mute, string repeat, string playLength, string launcher = "0") =>
            new[] { "vidA", "0", "0", "320", "240", source, mute, "-2000", repeat, playLength, "0", "00:00:00", "00:00:10", "0", launcher };

        /// <summary>
        /// Counts the trace lines for each entry into Run, one per playback start.
        /// </summary>
        static int Runs(ZoneRun run) => Regex.Matches(run.Text, @"ENTER: QuartzTypeLib\.FilgraphManager:Run \(").Count;

        [Fact]
        public void PlaysTheClipTheGivenNumberOfTimesThenCloses()
        {
            ZoneRun run = ZoneRun.Finish(Program, Graph, Video(Clip, "N", "2", "30"));

            Assert.Matches(@"set_Volume \(int\)\(this:[^\n]*, -2000\)", run.Text);
            // Repeat 2 must start playback exactly twice before the program closes.
            Assert.Equal(2, Runs(run));
            Assert.InRange(run.Seconds, 1, 15);
        }

        [Fact]
        public void MutesForAnyValueButN()
        {
            ZoneRun run = ZoneRun.Finish(Program, Graph, Video(Clip, "Y", "1", "30"));

            // Any mute value other than N sets the volume to -10000 instead of the given -2000.
            Assert.Matches(@"set_Volume \(int\)\(this:[^\n]*, -10000\)", run.Text);
        }

        [Fact]
        public void WithoutRepeatCountPlaysRoundUntilThePlayLength()
        {
            ZoneRun run = ZoneRun.Finish(Program, Graph, Video(Clip, "N", "0", "3"));

            // Repeat 0 keeps restarting the clip until the three-second play length, so only a
            // range of runs is checked.
            Assert.InRange(Runs(run), 2, 10);
            Assert.InRange(run.Seconds, 3, 20);
        }

        [Fact]
        public void ShowsTheVideoInPageUntilThePlayLength()
        {
            // The [RISC-VideoIn] source produces a Video In page instead of playing a file.
            ZoneRun run = ZoneRun.Finish(Program, ZoneRun.Page, Video("[RISC-VideoIn]", "N", "0", "2"));

            Assert.Contains("<font color='#FFFFFF'>Video In</font>", run.Text);
            Assert.InRange(run.Seconds, 2, 20);
        }

        [Fact]
        public void WithAMissingFileStaysHiddenUntilThePlayLength()
        {
            // Traces every FilgraphManager member and the form's opacity setter. With no file, no
            // graph member is entered and opacity is never set to 1.
            ZoneRun run = ZoneRun.Finish(Program, "T:QuartzTypeLib.FilgraphManager,M:System.Windows.Forms.Form:set_Opacity",
                Video(Clip + "-missing", "N", "1", "2"));

            Assert.DoesNotContain("QuartzTypeLib.FilgraphManager:", run.Text);
            Assert.Contains("set_Opacity (double)(this:", run.Text);
            Assert.DoesNotContain("1.000000)", run.Text);
            Assert.InRange(run.Seconds, 2, 20);
        }

        [Fact]
        public void ClosesWhenTheLauncherEnds()
        {
            ZoneRun.ClosesWithLauncher(Program, launcher => Video(Clip + "-missing", "N", "1", "60", launcher));
        }
    }
}
