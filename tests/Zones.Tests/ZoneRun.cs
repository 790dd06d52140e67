using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace Zones.Tests
{
    /// <summary>
    /// One run of a zone program: its exe started from its own build output with mono, the
    /// trace of the named methods in its output.
    /// </summary>
    sealed class ZoneRun
    {
        static readonly DirectoryInfo Output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
        static readonly string Root = Output.Parent.Parent.Parent.Parent.Parent.FullName;

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>The folder that holds the program's exe, e.g. ExeFolder("003_syrilioIPCam").</summary>
        public static string ExeFolder(string program) =>
            Path.Combine(Root, program, "src", "bin", Output.Parent.Name, Output.Name);

        /// <summary>Traces the page that the program hands to its WebBrowser.</summary>
        public const string Page = "M:System.Windows.Forms.WebBrowser:set_DocumentText";

        public ZoneRun(string program, string trace, params string[] args)
        {
            string exe = Directory.GetFiles(ExeFolder(program), "*.exe").Single();
            string options = trace == null ? "" : "--trace=" + trace + " ";
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", options + string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                },
            };
            process.OutputDataReceived += Keep;
            process.ErrorDataReceived += Keep;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        void Keep(object sender, DataReceivedEventArgs e)
        {
            lock (output) output.AppendLine(e.Data);
        }

        public bool HasExited => process.HasExited;

        public string Text
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>Waits for the program to close by itself; fails if it is still up after the time-out.</summary>
        public ZoneRun WaitForExit(int seconds = 20)
        {
            if (!process.WaitForExit(seconds * 1000))
            {
                process.Kill();
                Assert.Fail("still running after " + seconds + " s:\n" + Text);
            }
            process.WaitForExit();
            clock.Stop();
            return this;
        }

        public double Seconds => clock.Elapsed.TotalSeconds;

        /// <summary>Runs a program to its end and hands back the run.</summary>
        public static ZoneRun Finish(string program, string trace, params string[] args) =>
            new ZoneRun(program, trace, args).WaitForExit();

        /// <summary>
        /// Starts a 60 s zone whose launcher is a process of the test's own, ends the launcher while
        /// the zone is up, and checks that the zone then closes well before its end time.
        /// </summary>
        public static ZoneRun ClosesWithLauncher(string program, Func<string, string[]> argsForLauncher, string trace = null)
        {
            using (Process launcher = Process.Start("sleep", "600"))
            {
                ZoneRun run = new ZoneRun(program, trace, argsForLauncher(launcher.Id.ToString()));
                Thread.Sleep(3000);
                Assert.False(run.HasExited, run.Text);
                launcher.Kill();
                launcher.WaitForExit();
                return run.WaitForExit(30);
            }
        }
    }
}
