using System;
using System.IO;
using System.Linq;
using FlashMe.Flash_programming;
using FlashMe.Tests.Harness;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// Host tool steps (SDPHostIsp, BlHostIsp) run through StepOperation.Execute; FlashMe starts the
    /// tool stand-ins (stubs/HostTools/path) by name and they record what they did (HOSTTOOL_RECORD).
    /// </summary>
    [Collection("Host tool environment")]
    public class HostToolTests : IDisposable
    {
        /// <summary>
        /// A fixed name that every recorded command line is expected to carry verbatim.
        /// </summary>
        private const string Port = "/dev/ttyACM7";
        private readonly ProjectFiles files = new ProjectFiles();
        private readonly string record;

        public HostToolTests()
        {
            HostToolsPath.Ensure();
            record = Path.Combine(files.Folder, "tools.txt");
            // xUnit makes a new instance for each test, so each test records into its own folder's
            // tools.txt.
            Environment.SetEnvironmentVariable("HOSTTOOL_RECORD", record);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOSTTOOL_RECORD", null);
            files.Dispose();
        }

        private Project Load(string protocol, string target, string operations)
        {
            // No BaudRate is given; these protocols pass only the port to the tools.
            return files.Load(Port, $"<Step><Operation><ProtocolSettings><ProtocolType>{protocol}</ProtocolType></ProtocolSettings>"
                + target + "<OperationsSettings>" + operations + "</OperationsSettings></Operation></Step>");
        }

        /// <summary>
        /// For example, Op("ResetOperationSettings") gives that element holding only ShouldExecute
        /// set to true.
        /// </summary>
        private static string Op(string settings, string elements = "") =>
            $"<{settings}><ShouldExecute>true</ShouldExecute>{elements}</{settings}>";

        [Fact]
        public void SdpHostStepWritesTheImageFileToRamAndJumps()
        {
            // The RAM device is one 0x10000-byte sector at 0x20000000.
            string device = files.FlashDevice("ram.xml", 0x20000000, 0x10000, 1);
            string hex = files.Hex("image.hex", 0x20000000, ProjectFiles.Pattern(100));
            // 536870912 is 0x20000000, the image's load address, and 536875008 is 0x20001000, the
            // jump target. The target element is written out here to add StartAddress, and it has
            // no SelectCondition.
            Project project = Load("SDPHostIsp", $"<TargetsSettings><TargetSettings><MemoryMapSettings><HexFileName>{hex}</HexFileName>"
                + $"<StartAddress>536870912</StartAddress></MemoryMapSettings><FlashDeviceFileName>{device}</FlashDeviceFileName></TargetSettings></TargetsSettings>",
                Op("ProgramRamOperationSettings") + Op("ExecuteOperationSettings", "<Address>536875008</Address>"));

            Assert.True(project.Steps[0].Operation.Execute());

            // write-file sends the file as it is, here one 1 KB packet.
            Assert.Equal(new[]
            {
                $"CMD sdphost -p {Port} -- error-status",
                $"CMD sdphost -p {Port} -- write-file 536870912 {hex}",
                "WRITE 20000000 " + string.Concat(File.ReadAllBytes(hex).Select(b => b.ToString("X2"))),
                $"CMD sdphost -p {Port} -- jump-address 536875008",
                "NOTE jump-address 20001000"
            }, File.ReadAllLines(record));
        }

        [Fact]
        public void FailingSdpHostWriteFailsTheStep()
        {
            string device = files.FlashDevice("ram.xml", 0x20000000, 0x10000, 1);
            string hex = files.Hex("image.hex", 0x20000000, ProjectFiles.Pattern(10));
            Project project = Load("SDPHostIsp", $"<TargetsSettings><TargetSettings><MemoryMapSettings><HexFileName>{hex}</HexFileName>"
                + $"</MemoryMapSettings><FlashDeviceFileName>{device}</FlashDeviceFileName></TargetSettings></TargetsSettings>",
                Op("ProgramRamOperationSettings") + Op("ExecuteOperationSettings"));
            Environment.SetEnvironmentVariable("HOSTTOOL_FAIL", "sdphost:write-file");
            try
            {
                Assert.False(project.Steps[0].Operation.Execute());
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOSTTOOL_FAIL", null);
            }
            // A failed write returns false and no jump is attempted after it.
            Assert.DoesNotContain(File.ReadAllLines(record), l => l.Contains("jump-address"));
        }

        [Fact]
        public void BlHostStepErasesProgramsTheImageAndResets()
        {
            // Four 0x1000-byte sectors from 0x60000000, which leaves room for the 3000-byte image.
            string device = files.FlashDevice("flexspi.xml", 0x60000000, 0x1000, 4);
            byte[] image = ProjectFiles.Pattern(3000);
            Project project = Load("BlHostIsp", ProjectFiles.Target(files.Hex("image.hex", 0x60000000, image), device),
                Op("EraseFlashOperationSettings") + Op("ProgramFlashOperationSettings") + Op("ResetOperationSettings"));

            Assert.True(project.Steps[0].Operation.Execute());

            string[] lines = File.ReadAllLines(record);
            // The erase-all carries a 50000 timeout and 0x09 as its argument.
            Assert.Contains($"CMD blhost -p {Port} -t 50000 -- flash-erase-all 0x09", lines);
            // Only WRITE lines between the flash-image command and the next CMD line count, so
            // other writes such as the reset's are left out.
            var flashed = Records.WrittenAfter(lines, $"CMD blhost -p {Port} -- flash-image");
            // Indexing throws for any address flash-image did not write, so every image byte must
            // be there.
            Assert.Equal(image, Enumerable.Range(0, image.Length).Select(i => flashed[0x60000000 + (uint)i]));
            // 3000 bytes is 0xBB8, so the single ERASE line spans exactly the image, 0x60000000 to
            // 0x60000BB7.
            Assert.Equal(new[] { "ERASE 60000000 60000BB7" }, lines.Where(l => l.StartsWith("ERASE")));
            // The reset writes the last of three registers.
            Assert.Equal("WRITE 401BC088 00000020", lines.Last());
        }

        [Fact]
        public void BlHostStepWithNoTargetSelectedSkipsProgramming()
        {
            // The select condition "(false)" leaves no target chosen.
            Project project = Load("BlHostIsp", ProjectFiles.Target(files.Hex("image.hex", 0x60000000, ProjectFiles.Pattern(30)),
                files.FlashDevice("flexspi.xml", 0x60000000, 0x1000, 4), "(false)"), Op("ProgramFlashOperationSettings"));

            // Selecting no target still counts as success; the step is marked skipped and no
            // flash-image command is run.
            Assert.True(project.Steps[0].Operation.Execute());

            Assert.True(project.Steps[0].Operation.IsSkipped);
            Assert.DoesNotContain(File.ReadAllLines(record), l => l.Contains("flash-image"));
        }
    }
}
