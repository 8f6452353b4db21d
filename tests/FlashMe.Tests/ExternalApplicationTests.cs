using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FlashMe.Flash_programming;
using FlashMe.Tests.Harness;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// The "no protocol" step: StepOperation.Execute runs an external application (IppFileUpload.exe)
    /// with the step's placeholders filled in, against the stand-in instrument (Devices.exe Instrument).
    /// </summary>
    public class ExternalApplicationTests
    {
        [Fact]
        public void NoProtocolStepRunsIppFileUploadWithThePlaceholdersFilledIn()
        {
            using (var files = new ProjectFiles())
            using (var instrument = new StandIn("Instrument", Path.Combine(files.Folder, "store")))
            {
                // Both usings end before the step runs, so the entry is flushed and the zip is
                // complete on disk when the application reads it.
                using (ZipArchive zip = ZipFile.Open(Path.Combine(files.Folder, "profile.zip"), ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("a.txt").Open()))
                    writer.Write("first");
                string instructions = Path.Combine(files.Folder, "upload.instructions");
                // The Name is a wildcard, so every .zip in the project folder is picked up, here
                // only profile.zip.
                File.WriteAllText(instructions, $"<Upload><File type=\"ProfileAutotest\"><Name>{files.Folder}/*.zip</Name></File></Upload>");
                string exe = Path.Combine(Repo.Root, "002_IppFileUpload", "bin", "Debug", "IppFileUpload.exe");
                // In the interpolated part, doubled braces give the literal {~COM_NAME} and
                // {~COM_BAUDRATE}; the CSP placeholders are in a plain string and stay as written.
                Project project = files.Load(instrument.HostPort, "<Step><Operation><ProtocolSettings><ProtocolType>None</ProtocolType><BaudRate>57600</BaudRate>"
                    + "</ProtocolSettings>" + ProjectFiles.Target(files.Hex("image.hex", 0, new byte[16]), files.FlashDevice("flash.xml", 0, 4096, 1))
                    + "<OperationsSettings><RunExternalApplicationOperationSettings><ShouldExecute>true</ShouldExecute>"
                    + $"<Application>{exe}</Application><Arguments>PortName={{~COM_NAME}} Baudrate={{~COM_BAUDRATE}} InstructionsFile={instructions} "
                    + "CSP_X={~CSP_X} CSP_Y={~CSP_Y}</Arguments><SuccessCode>0</SuccessCode></RunExternalApplicationOperationSettings>"
                    + "</OperationsSettings></Operation></Step>");
                // The centre of this rectangle is X = 100 + 800 / 2 = 500 and Y = 50 + 600 / 2 =
                // 350, the values asserted from the log below.
                project.Steps[0].Operation.ParentFormRectangle = new Rectangle(100, 50, 800, 600);

                Assert.True(project.Steps[0].Operation.Execute());

                // The whole record is compared in order; OPEN carries 5, the length of "first".
                Assert.Equal(new[] { "CMD PING", "CMD RMDIR /import/project", "CMD OPEN 5 /import/project/a.txt", "CMD SET N52", "NOTE N52" }, instrument.Lines);
                Assert.Equal("first", File.ReadAllText(Path.Combine(files.Folder, "store", "import", "project", "a.txt")));
                // IppFileUpload logs the values it was given.
                string[] log = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(exe), "log.txt")).Where(l => l.Length > 9).Select(l => l.Substring(9)).ToArray();
                // The log sits beside the executable and keeps earlier runs, so the last PortName
                // line marks this run's entries. Each line first loses its opening nine
                // characters.
                int start = System.Array.LastIndexOf(log, "PortName = " + instrument.HostPort);
                Assert.Equal(new[] { "Baudrate = 57600", "Instructions file = " + instructions },
                    log.Skip(start + 1).Take(2));
                // The entry at start + 3 is not checked; X and Y follow it.
                Assert.Equal(new[] { "Central screen position X = 500", "Central screen position Y = 350" }, log.Skip(start + 4).Take(2));
            }
        }
    }
}
