/*
 * Runs IppFileUpload.exe under mono as its own process, with a Devices.exe Instrument process on
 * the other end of a PtyPair. Each test is judged by the uploader's exit code, the lines the
 * instrument writes to record.txt and the files it places under store. xUnit makes a new instance
 * per test, so the constructor gives each test a fresh temporary folder with two folders of zips,
 * starts the instrument and waits for its record file; Dispose ends the instrument, closes the
 * pair and deletes the folder. Two tests press keys or click in the uploader's windows with
 * xdotool, finding each window by its title.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using FlashMe.Tests.Harness;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// IppFileUpload.exe as a user starts it, against the stand-in instrument (Devices.exe
    /// Instrument) on a pseudo-terminal pair.
    /// </summary>
    public class IppFileUploadTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder unique to this instance; Dispose deletes it recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ipp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The instrument is given DevicePort and the uploader HostPort, so the two talk over this
        /// pair.
        /// </summary>
        private readonly PtyPair pty = new PtyPair();
        private readonly Process instrument;

        /// <summary>
        /// The instrument stores uploaded files under Store and logs each command it receives to
        /// Record, which the tests compare line by line.
        /// </summary>
        private string Store => Path.Combine(folder, "store");
        private string Record => Path.Combine(folder, "record.txt");

        public IppFileUploadTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "one"));
            Directory.CreateDirectory(Path.Combine(folder, "two"));
            Zip(Path.Combine(folder, "one", "first.zip"), "a.txt", "first");
            // The entry sub/b.txt keeps its subfolder when uploaded, as /import/project/sub/b.txt.
            Zip(Path.Combine(folder, "two", "second.zip"), "sub/b.txt", "second", "c.txt", "top");
            instrument = Process.Start(new ProcessStartInfo("mono",
                $"\"{Path.Combine(Repo.Root, "stubs", "Devices", "bin", "Debug", "Devices.exe")}\" Instrument \"{pty.DevicePort}\" \"{Record}\" \"{Store}\"")
                { UseShellExecute = false });
            // Waits at most 100 × 50 ms = 5 s for the record file as the sign that the instrument
            // has started; if it never appears, the constructor still returns and the test fails
            // later.
            for (int i = 0; i < 100 && !File.Exists(Record); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            // The instrument is ended before the folder is deleted, because its record and store
            // live inside that folder.
            if (!instrument.HasExited)
                instrument.Kill();
            pty.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Takes entry names and texts in alternating pairs; an odd count throws at the missing
        /// text. ASCII gives one byte per character, so "first" is a 5-byte entry, seen as CMD OPEN
        /// 5.
        /// </summary>
        private static void Zip(string fileName, params string[] namesAndTexts)
        {
            using (ZipArchive zip = ZipFile.Open(fileName, ZipArchiveMode.Create))
            {
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                    using (var writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open(), Encoding.ASCII))
                        writer.Write(namesAndTexts[i + 1]);
            }
        }

        /// <summary>
        /// The first File element takes the given type and the second is always ProfileAutotest;
        /// the Theory passes Autotest to get a type the uploader refuses.
        /// </summary>
        private string Instructions(string type)
        {
            string fileName = Path.Combine(folder, "upload.instructions");
            File.WriteAllText(fileName, $"<Upload><File type=\"{type}\"><Name>one/*.zip</Name></File>"
                + "<File type=\"ProfileAutotest\"><Name>two/*.zip</Name></File></Upload>");
            return fileName;
        }

        /// <summary>Starts IppFileUpload in the test folder (its Name patterns are relative to it).</summary>
        private Process Start(string portName, string instructionsFile)
        {
            return Process.Start(new ProcessStartInfo("mono",
                $"\"{Path.Combine(Repo.Root, "002_IppFileUpload", "bin", "Debug", "IppFileUpload.exe")}\" PortName={portName} Baudrate=115200 InstructionsFile={instructionsFile}")
                { UseShellExecute = false, WorkingDirectory = folder });
        }

        /// <summary>
        /// Kills after 30 s, and the second WaitForExit makes sure the process has ended before
        /// ExitCode is read.
        /// </summary>
        private static int Finish(Process process)
        {
            if (!process.WaitForExit(30000))
                process.Kill();
            process.WaitForExit();
            return process.ExitCode;
        }

        private static string Xdotool(string arguments)
        {
            // All output is read before WaitForExit, so a full pipe cannot block xdotool. A search
            // that finds no window returns an empty string.
            var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        [Fact]
        public void TwoZipFilesUploadUnderTheImportFolderThenTheInstrumentIsToldN52()
        {
            Assert.Equal(0, Finish(Start(pty.HostPort, Instructions("ProfileAutotest"))));

            // The import folder is cleared before each zip, so the first zip's file is seen in the record only.
            Assert.Equal(new[] { "CMD PING", "CMD RMDIR /import/project", "CMD OPEN 5 /import/project/a.txt",
                "CMD RMDIR /import/project", "CMD OPEN 6 /import/project/sub/b.txt", "CMD OPEN 3 /import/project/c.txt",
                "CMD SET N52", "NOTE N52" }, File.ReadAllLines(Record));
            // Stored contents must equal the zip texts, including the entry in a subfolder.
            Assert.Equal("second", File.ReadAllText(Path.Combine(Store, "import", "project", "sub", "b.txt")));
            Assert.Equal("top", File.ReadAllText(Path.Combine(Store, "import", "project", "c.txt")));
        }

        [Fact]
        public void CancelDuringAnUploadStillTellsTheInstrumentN53()
        {
            // An 8,000,000-byte entry keeps the upload running long enough for the click to land
            // while it is under way.
            Zip(Path.Combine(folder, "two", "third.zip"), "big.txt", new string('x', 8000000));
            Process process = Start(pty.HostPort, Instructions("ProfileAutotest"));

            // Waits until the record mentions big.txt, that is, until its OPEN has reached the
            // instrument.
            Assert.True(Window.Until(() => File.ReadAllText(Record).Contains("big.txt")));
            // The window is found by its exact title; the click position inside it is fixed, so
            // moving the window's controls changes what the click hits.
            string window = Xdotool("search --name \"^Ipp File Upload$\"");
            Xdotool($"mousemove --window {window} 167 131 click 1");

            Assert.Equal(1, Finish(process));
            string[] record = File.ReadAllLines(Record);
            // Only the last three record lines are compared, because the earlier zips' lines come
            // before them. The log check below reads log.txt next to the exe from the line ending
            // with this run's PortName onward, which leaves out the entries of earlier runs.
            Assert.Equal(new[] { "CMD OPEN 8000000 /import/project/big.txt", "CMD SET N53", "NOTE N53" }, record.Skip(record.Length - 3));
            // The instrument's answer to N53 is waited for, not dropped by the Cancel.
            Assert.Contains(File.ReadAllLines(Path.Combine(Repo.Root, "002_IppFileUpload", "bin", "Debug", "log.txt"))
                .SkipWhile(line => !line.EndsWith("PortName = " + pty.HostPort)),
                line => line.EndsWith("Sent notification(False) to instrument, with result: 'was canceled': False, 'was error': False."));
        }

        [Theory]
        [InlineData("Autotest", "upload.instructions")]
        [InlineData("ProfileAutotest", "missing.instructions")]
        public void AnUnknownTypeOrAMissingInstructionsFileFailsWithoutUploading(string type, string instructionsFile)
        {
            // The instructions file is always written; in the missing case a different path, which
            // does not exist, is passed.
            Instructions(type);

            Assert.Equal(1, Finish(Start(pty.HostPort, Path.Combine(folder, instructionsFile))));
            // An empty record shows that not even the PING was sent.
            Assert.Equal("", File.ReadAllText(Record));
        }

        [Fact]
        public void APortThatCannotBeOpenedAsksOnceToReattachTheCableThenFails()
        {
            // A path that does not exist in the test folder is given as the port name, so opening
            // the port fails.
            Process process = Start(Path.Combine(folder, "no-port"), Instructions("ProfileAutotest"));

            string box = "";
            // Polls every 100 ms for up to about 10 s for a window titled Instructions, stopping
            // early if the uploader has exited.
            for (int i = 0; i < 100 && box == "" && !process.HasExited; i++)
            {
                Thread.Sleep(100);
                box = Xdotool("search --name ^Instructions$");
            }
            // Only a box that was found is focused and answered with Return, once.
            if (box != "")
            {
                Xdotool("windowfocus --sync " + box);
                Xdotool("key Return");
            }

            // A second box would keep the program from finishing.
            Assert.Equal(1, Finish(process));
            // Checked after Finish, so the process has ended even if no box appeared.
            Assert.NotEqual("", box);
        }
    }
}
