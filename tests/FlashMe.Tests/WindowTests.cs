/*
 * Drives both main windows end to end through Window, which runs a form from command-line options
 * and records its message boxes in Messages. ListedPort(n, path) gives a port Name numbered n that
 * leads to path, which is /dev/null or a StandIn's host port. StandIn plays the device. Project
 * and Step write project files into the ProjectFiles folder, and ExampleProject copies the
 * repository example with absolute paths. Tests act on named controls through Click, Read and On,
 * then poll with Window.Until while the run goes on.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FlashMe.Tests.Harness;
using FlashMe.User_Interface;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// Both windows as the launcher opens them (Program.CreateForm), each with its own message loop
    /// under Xvfb; a run's port is a stand-in's pty, linked where Mono lists serial ports.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// The repository's example folder, which holds Example.FMP and LPC2468.xml.
        /// </summary>
        private static readonly string Example = Path.Combine(Repo.Root, "001_FlashMe", "example");

        /// <summary>The example project with its file names made absolute (they are relative to the working directory).</summary>
        private static string ExampleProject(ProjectFiles files)
        {
            string fileName = Path.Combine(files.Folder, "Example.FMP");
            // Each "example/" in the text becomes the absolute example folder path.
            File.WriteAllText(fileName, File.ReadAllText(Path.Combine(Example, "Example.FMP")).Replace("example/", Example + "/"));
            return fileName;
        }

        private static string Project(ProjectFiles files, params string[] steps)
        {
            string fileName = Path.Combine(files.Folder, "project.fmp");
            // Steps go into the project in the order given.
            File.WriteAllText(fileName, "<Project><Steps>" + string.Concat(steps) + "</Steps></Project>");
            return fileName;
        }

        /// <summary>
        /// Every step gets the same 64-byte image at address 0 and the same generated device file.
        /// The Replace puts EndAddress, BlockSize and RowSize right after HexFileName. Protocol
        /// None is used below for steps that need no device.
        /// </summary>
        private static string Step(ProjectFiles files, string information, string operations, string protocol = "Lpc2xxxIsp", bool alreadyInitialized = false)
        {
            // With the memory layout the Expert window draws.
            string target = ProjectFiles.Target(files.Hex("image.hex", 0, ProjectFiles.Pattern(64)), files.FlashDevice("flash.xml", 0, 4096, 4))
                .Replace("</HexFileName>", "</HexFileName><EndAddress>4096</EndAddress><BlockSize>256</BlockSize><RowSize>8</RowSize>");
            // bool.ToString gives "True" or "False", but XML booleans must be lowercase.
            return $"<Step><Information>{information}</Information><Operation><ProtocolSettings><AlreadyInitialized>{alreadyInitialized.ToString().ToLower()}</AlreadyInitialized>"
                + $"<ProtocolType>{protocol}</ProtocolType><BaudRate>115200</BaudRate></ProtocolSettings>{target}<OperationsSettings>{operations}</OperationsSettings></Operation></Step>";
        }

        [Fact]
        public void Launcher_OpensEachModeWithItsProjectAndPort()
        {
            using (var files = new ProjectFiles())
            using (var port2 = new ListedPort(2, "/dev/null"))
            using (var port10 = new ListedPort(10, "/dev/null"))
            {
                // One project and one port serve both modes; port 2 exists only for the ordering
                // check.
                string project = ExampleProject(files);
                foreach (string mode in new[] { "Normal", "Expert" })
                    using (var window = new Window("-mode=" + mode, "-project=" + project, "-port=" + port10.Name))
                    {
                        // Normal mode opens a DealerForm, and Expert mode opens an ExpertForm.
                        Assert.IsType(mode == "Normal" ? typeof(DealerForm) : typeof(ExpertForm), window.Form);
                        // The group box title ends with the project path.
                        Assert.EndsWith(project, window.Read("projectGroupBox", (GroupBox g) => g.Text));
                        Assert.True(window.Read("runButton", (Button b) => b.Enabled));
                        // The -port option picks the selected port.
                        Assert.Equal(port10.Name, window.Read("comPortComboBox", (ComboBox c) => c.SelectedItem.ToString()));
                        // Opening shows no message box.
                        Assert.Empty(window.Messages);
                        if (mode == "Expert")
                        {
                            // Sorted by port number: ...2 before ...10.
                            var ports = window.Read("comPortComboBox", (ComboBox c) => c.Items.Cast<string>().ToList());
                            // A plain string sort would put ...10 first.
                            Assert.True(ports.IndexOf(port2.Name) < ports.IndexOf(port10.Name));
                        }
                    }
            }
        }

        [Fact]
        public void NormalMode_SkipsDisabledStep_RunsOnCondition_ChecksEndCondition()
        {
            using (var files = new ProjectFiles())
            using (var device = new StandIn("Lpc2xxxIsp", "sectors=" + files.FlashDevice("flash.xml", 0, 4096, 4)))
            using (var port = new ListedPort(3, device.HostPort))
            {
                // A is disabled, so it never runs and counts as NOP. B runs on that condition and
                // programs flash. The third step is already initialized and executes, and its end
                // condition on B's OK holds.
                string project = Project(files,
                    Step(files, "<IsEnabled>false</IsEnabled><Label>A</Label>",
                        "<EraseFlashOperationSettings><ShouldExecute>true</ShouldExecute></EraseFlashOperationSettings>"),
                    Step(files, "<Condition>(= A NOP)</Condition><Label>B</Label>",
                        "<ProgramFlashOperationSettings><ShouldExecute>true</ShouldExecute></ProgramFlashOperationSettings>"),
                    Step(files, "<EndCondition>(= B OK)</EndCondition><EndConditionFailText>Programming failed.</EndConditionFailText>",
                        "<ExecuteOperationSettings><ShouldExecute>true</ShouldExecute></ExecuteOperationSettings>", alreadyInitialized: true));
                using (var window = new Window("-project=" + project, "-port=" + port.Name))
                {
                    window.Click("runButton");
                    // The first message box marks the end of the run; up to 60 s is allowed.
                    Assert.True(Window.Until(() => window.Messages.Length > 0, 60000));
                    Assert.Equal(new[] { "All steps were successfully finished." }, window.Messages);
                    // Nothing was erased, which shows A never ran.
                    Assert.Empty(device.Erased);
                    // B's programming reached address 0.
                    Assert.True(device.Memory.ContainsKey(0));
                    Assert.Contains("NOTE GO 00000000 A", device.Lines);
                }
            }
        }

        [Fact]
        public void NormalMode_FailedOptionalStepGoesOnAsNok_FalseEndConditionStopsWithItsText()
        {
            // fail=C:10 is passed to the StandIn as given. The test expects it to make A's
            // programming fail, and because A is optional the run goes on.
            using (var files = new ProjectFiles())
            using (var device = new StandIn("Lpc2xxxIsp", "sectors=" + files.FlashDevice("flash.xml", 0, 4096, 4), "fail=C:10"))
            using (var port = new ListedPort(6, device.HostPort))
            {
                // Step 2 runs only if A is NOK; its end condition then fails.
                string project = Project(files,
                    Step(files, "<IsOptional>true</IsOptional><Label>A</Label>",
                        "<ProgramFlashOperationSettings><ShouldExecute>true</ShouldExecute></ProgramFlashOperationSettings>"),
                    Step(files, "<Condition>(= A NOK)</Condition><EndCondition>(= A OK)</EndCondition><EndConditionFailText>X</EndConditionFailText>", "", "None"));
                // Step 2 uses protocol None with no operations, so only its conditions matter.
                using (var window = new Window("-project=" + project, "-port=" + port.Name))
                {
                    window.Click("runButton");
                    Assert.True(Window.Until(() => window.Messages.Length > 0, 60000));
                    // This gives any further message box time to appear, so the next check proves
                    // "X" was the only one.
                    Thread.Sleep(300);
                    Assert.Equal(new[] { "X" }, window.Messages);
                    // A's failed programming left address 0 unwritten.
                    Assert.False(device.Memory.ContainsKey(0));
                }
            }
        }

        [Fact]
        public void NormalMode_CancelEndsTheRunAsCanceled()
        {
            // ShouldAutoContinue false makes the step wait with the Run button relabelled
            // Continue; protocol None needs no device, so the port leads to /dev/null.
            using (var files = new ProjectFiles())
            using (var port = new ListedPort(4, "/dev/null"))
            using (var window = new Window("-project=" + Project(files, Step(files, "<ShouldAutoContinue>false</ShouldAutoContinue>", "", "None")), "-port=" + port.Name))
            {
                // Cancel while the step waits for Continue.
                window.Click("runButton");
                Assert.True(Window.Until(() => window.Read("runButton", (Button b) => b.Text) == "Continue"));
                window.Click("cancelButton");
                // One message and the Run label coming back mark the end of the canceled run.
                Assert.True(Window.Until(() => window.Messages.Length == 1 && window.Read("runButton", (Button b) => b.Text) == "Run"));
                // Lets the first run finish winding down before the second starts.
                Thread.Sleep(300);

                // Cancel just after Continue, before the step's operation starts: the operation clears
                // the stop request when it starts, so only the check after the step sees the cancel.
                window.Click("runButton");
                Assert.True(Window.Until(() => window.Read("runButton", (Button b) => b.Text) == "Continue"));
                // Both clicks are made in one delegate handed to On, 300 ms apart.
                window.On(f =>
                {
                    Window.Find<Button>(f, "runButton").PerformClick();
                    Thread.Sleep(300);
                    Window.Find<Button>(f, "cancelButton").PerformClick();
                    return 0;
                });
                Assert.True(Window.Until(() => window.Messages.Length == 2));
                // The second run reports the same text as the first.
                Assert.Equal(new[] { "Operation canceled!", "Operation canceled!" }, window.Messages);
            }
        }

        [Fact]
        public void ProjectThatDoesNotParse_ShowsErrorAndStaysUsable()
        {
            using (var files = new ProjectFiles())
            {
                // Truncated XML that cannot be deserialized.
                string bad = Path.Combine(files.Folder, "bad.fmp");
                File.WriteAllText(bad, "<Project><Steps>");
                string good = Project(files, Step(files, "", ""));
                foreach (string mode in new[] { "Normal", "Expert" })
                    using (var window = new Window("-mode=" + mode, "-project=" + bad))
                    {
                        // The error shows on opening, and the window stays open.
                        Assert.Equal(new[] { "Error opening project file!" }, window.Messages);
                        // Run stays disabled while no project is loaded.
                        Assert.False(window.Read("runButton", (Button b) => b.Enabled));
                        // Assigning ProjectFileName on the form loads that file.
                        window.On(f => f.ProjectFileName = good);
                        Assert.True(window.Read("runButton", (Button b) => b.Enabled));

                        // A bad file opened later leaves the loaded project and its name.
                        window.On(f => f.ProjectFileName = bad);
                        // The second bad load adds one more error message.
                        Assert.Equal(2, window.Messages.Length);
                        Assert.EndsWith(good, window.Read("projectGroupBox", (GroupBox g) => g.Text));
                    }
            }
        }

        [Fact]
        public void RunWithNoPortSelected_ShowsErrorAndStaysUsable()
        {
            using (var files = new ProjectFiles())
            {
                string project = Project(files, Step(files, "", "", "None"));
                foreach (string mode in new[] { "Normal", "Expert" })
                    using (var window = new Window("-mode=" + mode, "-project=" + project))
                    {
                        // As when no serial port is listed. The click is posted, not invoked, as Run
                        // shows its message box before it returns.
                        window.On(f => { Window.Find<ComboBox>(f, "comPortComboBox").Items.Clear(); return 0; });
                        // On returns before the click is handled, and Until then waits for the
                        // message box that Run shows.
                        window.On(f => f.BeginInvoke(new MethodInvoker(Window.Find<Button>(f, "runButton").PerformClick)));
                        Assert.True(Window.Until(() => window.Messages.Length > 0));
                        Assert.Equal(new[] { "No serial port selected!" }, window.Messages);
                        // After the error, Run is enabled and labelled Run, ready for another try.
                        Assert.True(window.Read("runButton", (Button b) => b.Enabled && b.Text == "Run"));
                    }
            }
        }

        [Fact]
        public void ExpertMode_ClosingDuringRun_EndsTheRunQuietly()
        {
            using (var files = new ProjectFiles())
            using (var port = new ListedPort(7, "/dev/null"))
            using (var window = new Window("-mode=Expert", "-project=" + Project(files, Step(files, "<ShouldAutoContinue>false</ShouldAutoContinue>", "", "None")), "-port=" + port.Name))
            {
                // Closed while the step waits for Continue; the window takes a moment to close after
                // the run is cancelled, so the worker is released before the window is gone.
                window.Click("runButton");
                Assert.True(Window.Until(() => window.Read("runButton", (Button b) => b.Text) == "Continue"));
                // The handler is added just before Close, so the sleep applies only to this close.
                window.On(f => { f.FormClosed += delegate { Thread.Sleep(300); }; f.Close(); return 0; });
                // The window must be closed within 10 s.
                Assert.True(window.Closed(10000));
                // Closing during a run shows no message, unlike Cancel, which shows "Operation
                // canceled!".
                Assert.Empty(window.Messages);
            }
        }

        [Fact]
        public void ExpertMode_AutoStartAutoClose_RunsTheExampleAndCloses()
        {
            // The StandIn takes its sectors from the example's own LPC2468.xml, so the device
            // matches the project.
            using (var files = new ProjectFiles())
            using (var device = new StandIn("Lpc2xxxIsp", "sectors=" + Path.Combine(Example, "LPC2468.xml")))
            using (var port = new ListedPort(5, device.HostPort))
            using (var window = new Window("-mode=Expert", "-project=" + ExampleProject(files), "-port=" + port.Name, "-autostart", "-autoclose"))
            {
                // With -autostart and -autoclose the window runs the project and closes by itself;
                // closing within 60 s shows the run ended.
                Assert.True(window.Closed(60000));
                Assert.Empty(window.Messages);
                Assert.True(device.Ended());
                // The example erases exactly the first two 4 KB sectors.
                Assert.Equal(new[] { "00000000-00000FFF", "00001000-00001FFF" }, device.Erased);
            }
        }
    }
}
