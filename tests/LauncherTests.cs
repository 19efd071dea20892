/*
 * Runs the launcher's Program.Main and its parts against a local HTTP server. Each test gets a
 * fresh install folder, which becomes the current directory, and a served folder that an
 * HttpListener publishes at Checker.updateUrl while noting every request path. publish fills the
 * served manifest in the same two-space, hex-MD5 format Checker parses. installApp plants an
 * obratia.exe whose run leaves a started file for started() to read. Any job that may show a
 * window goes through watch, which hands it to one STA thread and reads the labels shown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Obratia.Tests
{
    // One class, so that the tests, which share the current directory and Program's state, run one at a time.
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Checker.installedPath builds from the current directory, so installed files land under
        /// install/&lt;architecture&gt;.
        /// </summary>
        readonly String install = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly String served = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly List<String> requests = new List<String>();
        readonly HttpListener server = new HttpListener();

        public LauncherTests()
        {
            // The current directory is process-wide, which is why every test must stay in this one
            // class.
            Directory.SetCurrentDirectory(install);
            Program.appLoaded = true; // the download jobs are tested without starting anything
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext throw, which ends the serving
            // thread; Close on a listener that serve never started does no harm.
            server.Close();
            Directory.Delete(install, true);
            Directory.Delete(served, true);
        }

        // Serves the served folder at updateUrl, with 404 for what it lacks, and notes each path asked for.
        void serve()
        {
            // HttpListener only accepts prefixes ending in '/', so this line also requires
            // updateUrl to end with one.
            server.Prefixes.Add(Checker.updateUrl);
            server.Start();
            new Thread(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext c;
                    try { c = server.GetContext(); } catch (Exception) { return; }
                    lock (requests) requests.Add(c.Request.Url.AbsolutePath);
                    Thread.Sleep(300); // long enough for watch to see a window
                    // For example, "/x64/files.txt" maps to served + "/x64/files.txt". The bare
                    // update URL maps to served itself, an existing folder, so it gets an empty
                    // 200 and the connection check passes.
                    String path = served + c.Request.Url.AbsolutePath;
                    if (File.Exists(path))
                        c.Response.OutputStream.Write(File.ReadAllBytes(path), 0, (int)new FileInfo(path).Length);
                    else if (!Directory.Exists(path))
                        c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        // Puts a file in the served x64 folder and lists it in that folder's manifest.
        void publish(String file, String content)
        {
            String path = write(served, file, content);
            // The hex is uppercase; Checker's match works because it compares hashes ignoring
            // case.
            String md5 = BitConverter.ToString(MD5.Create().ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
            // For publish("data/a.txt", "a") this appends "<hash>  data/a.txt", and Checker splits
            // that line on the two spaces.
            File.AppendAllText(Path.Combine(served, "x64", "files.txt"), md5 + "  " + file + "\n");
        }

        static String write(String root, String file, String content, String architecture = "x64")
        {
            String path = Path.Combine(root, architecture, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        // Installs an obratia.exe that, once started, writes its architecture to the file started.
        String installApp(String architecture)
        {
            // The returned script text lets a test publish identical content, so the installed
            // file's hash matches the manifest.
            String script = "#!/bin/sh\necho " + architecture + " > started\n";
            // Marking the file executable lets it run through its shebang when the launcher starts
            // it.
            Process.Start("chmod", "+x " + write(install, "obratia.exe", script, architecture)).WaitForExit();
            return script;
        }

        String started()
        {
            // Polls for about ten seconds. If the file never appears, ReadAllText throws and fails
            // the test.
            for (int i = 0; i < 100 && !File.Exists("started"); i++)
                Thread.Sleep(100);
            // Gives echo time to finish writing before the file is read.
            Thread.Sleep(100);
            return File.ReadAllText("started").Trim();
        }

        // Mono's Windows Forms hands Application.Exit to the thread that first used it, so every job
        // that opens a window runs on this one thread, as it would in the launcher.
        static readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>();

        static LauncherTests()
        {
            // A single consumer runs jobs in order for the whole test run; as a background thread
            // it does not keep the process alive.
            Thread ui = new Thread(() => { foreach (Action job in jobs.GetConsumingEnumerable()) job(); });
            ui.IsBackground = true;
            // Windows Forms windows need a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        // Runs a job on the windows' thread while a Windows Forms timer notes the text of the window it
        // shows, and closes that window when close is set.
        static String watch(Action job, bool close)
        {
            String seen = "";
            Exception failure = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            jobs.Add(() =>
            {
                // A Windows Forms timer only ticks while the job pumps messages on this thread, as
                // ShowDialog or Application.Run do. A job that opens no form with a label leaves
                // seen as "".
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // The list is copied first because closing a form changes OpenForms during the
                    // loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        foreach (Label label in form.Controls.OfType<Label>())
                        {
                            seen = label.Text;
                            if (close)
                                form.Close();
                        }
                };
                timer.Start();
                // Exceptions are caught here and asserted on the test thread, where xUnit reports
                // them.
                try { job(); } catch (Exception e) { failure = e; }
                // Disposing before done is set keeps this timer from ticking into the next job.
                timer.Dispose();
                done.Set();
            });
            Assert.True(done.Wait(30000), "the job did not end");
            Assert.Null(failure);
            return seen;
        }

        [Fact]
        public void NormalStartsX86WhenX64HasNone()
        {
            installApp("x86");
            // Lets Main start the app, which the constructor had turned off.
            Program.appLoaded = false;
            // Only x86\obratia.exe exists, so started() must report x86.
            Program.Main(new String[] { "--normal" });
            Assert.Equal("x86", started());
        }

        [Fact]
        public void WithoutServerWaitsInAWindowThatExitsWhenClosed()
        {
            Assert.Equal("Waiting for an internet connection...", watch(() => Program.Main(new String[0]), true));
            // Its timer would restart the test run once a later test's server answers.
            ((System.Windows.Forms.Timer)typeof(Program).GetField("timerInternetChecker",
                BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Stop();
        }

        [Fact]
        public void UpToDateInstallStartsTheApp()
        {
            // The installed executable matches the manifest, so nothing is outdated.
            publish("obratia.exe", installApp("x64"));
            serve();
            Program.appLoaded = false;
            // The empty result means no window with a label appeared.
            Assert.Equal("", watch(() => Program.Main(new String[0]), false));
            Assert.Equal("x64", started());
            Assert.DoesNotContain("/x64/obratia.exe", requests);
        }

        [Fact]
        public void RunningAppIsStartedWithoutLookingForUpdates()
        {
            // Running a copy of sleep named obratia gives GetProcessesByName("obratia") a second
            // process. The copy sits in served, so Dispose deletes it.
            String sleep = Path.Combine(served, "obratia");
            File.Copy("/bin/sleep", sleep);
            Process running = Process.Start(sleep, "30");
            try
            {
                installApp("x64");
                serve();
                Program.appLoaded = false;
                Program.Main(new String[0]);
                Assert.Equal("x64", started());
                // The manifest was never fetched, so Main skipped the update check entirely.
                Assert.DoesNotContain("/x64/files.txt", requests);
            }
            finally
            {
                running.Kill();
            }
        }

        [Fact]
        public void InstallDownloadsEveryListedFileInTheInstallWindow()
        {
            publish("obratia.exe", "app");
            publish("data/a.txt", "a");
            serve();
            // The nested data/a.txt needs Downloader to create its folder before writing the file.
            Assert.Equal("Downloading required files...", watch(() => Program.Main(new String[] { "-install" }), false));
            Assert.Equal("app", File.ReadAllText(Path.Combine(install, "x64", "obratia.exe")));
            Assert.Equal("a", File.ReadAllText(Path.Combine(install, "x64", "data", "a.txt")));
        }

        [Fact]
        public void ChangedFileAloneIsUpdatedFromTheTray()
        {
            publish("obratia.exe", "app");
            publish("data/a.txt", "a");
            // The executable matches its hash and a.txt does not, so only a.txt is outdated and is
            // fetched from the tray.
            write(install, "obratia.exe", "app");
            write(install, "data/a.txt", "changed");
            serve();
            Assert.Equal("", watch(() => Program.Main(new String[0]), false));
            Assert.Equal("a", File.ReadAllText(Path.Combine(install, "x64", "data", "a.txt")));
            Assert.DoesNotContain("/x64/obratia.exe", requests);
        }

        [Fact]
        public void MissingExecutableIsRepairedInTheRepairWindow()
        {
            // Nothing is installed, so filesAvailableToRun is false and the repair window is
            // chosen.
            publish("obratia.exe", "app");
            serve();
            Assert.StartsWith("Your Obratia installation has become corrupt", watch(() => Program.Main(new String[0]), false));
            Assert.Equal("app", File.ReadAllText(Path.Combine(install, "x64", "obratia.exe")));
        }

        [Theory]
        [InlineData("x64", false, "x86")]
        [InlineData("x64", true, "x64")]
        [InlineData("x86", true, "x64")]
        [InlineData("x86", false, "x86")]
        [InlineData("arm", true, "arm")]
        public void BestArchitecturePrefersAnInstalledX64(String architecture, bool x64Installed, String best)
        {
            // Only x64\obratia.exe is written. An installed x64 wins even on an x86 system, while
            // arm stays arm.
            if (x64Installed)
                write(install, "obratia.exe", "app");
            Assert.Equal(best, Launcher.getBestArchitecture(architecture));
        }

        [Fact]
        public void ProgressIsAWholePercentageAndZeroForAnUnknownTotal()
        {
            watch(() =>
            {
                DownloadForm form = new DownloadForm();
                // 512 of 2048 bytes gives 25 percent, so the value comes from the byte counts
                // rather than the ProgressPercentage argument, which is 0.
                form.updateProgress(null, progress(512, 2048));
                Assert.Equal(25, form.progressbar.Value);
                // A total of -1 means the size is unknown, and the bar reads 0.
                form.updateProgress(null, progress(512, -1));
                Assert.Equal(0, form.progressbar.Value);
            }, false);
        }

        static DownloadProgressChangedEventArgs progress(long received, long total)
        {
            // The event args have no public constructor, so reflection passes progress percentage,
            // user state, bytes received and total bytes.
            return (DownloadProgressChangedEventArgs)Activator.CreateInstance(typeof(DownloadProgressChangedEventArgs),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { 0, null, received, total }, null);
        }
    }
}
