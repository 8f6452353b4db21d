/*
 * Runs steps whose commands go through a relay. MBL steps use distance 1 and their commands are
 * logged as CMD @1; Lpc2xxxIsp, Stm32h7xxIsp and XCPIsp steps use distance 2, reaching the device
 * named by the StandIn's next= option. Step adds DestinationDistance to the project XML, Op wraps
 * any operation settings element with ShouldExecute set to true, and Bytes reads a run of
 * addresses from a memory dictionary. Results come from the StandIn's erased ranges, memory and
 * lines, and from Records.WrittenAfter for the bytes written after a given command prefix. The XCP
 * tests use HostToolsPath, one of them through a process-wide environment variable, and one test
 * starts FlashMe.exe under mono to check that it exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FlashMe.Flash_programming;
using FlashMe.Tests.Harness;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// Relay-chain steps (MBL, and Lpc2xxx ISP, Stm32h7xx ISP and XCP through one relay) run through
    /// StepOperation.Execute against the stand-in relay (Devices.exe Mbl) and the device behind it;
    /// one runs FlashMe.exe itself, to see it exit.
    /// </summary>
    [Collection("Host tool environment")]
    public class MblTests : IDisposable
    {
        private readonly ProjectFiles files = new ProjectFiles();

        public void Dispose()
        {
            files.Dispose();
        }

        /// <summary>
        /// distance is written as DestinationDistance: 1 in the MBL steps and 2 in the steps that
        /// go on to the device behind the relay.
        /// </summary>
        private static string Step(string protocol, int distance, string target, string operations)
        {
            return $"<Step><Operation><ProtocolSettings><ProtocolType>{protocol}</ProtocolType><BaudRate>115200</BaudRate>"
                + $"<DestinationDistance>{distance}</DestinationDistance></ProtocolSettings>"
                + target + "<OperationsSettings>" + operations + "</OperationsSettings></Operation></Step>";
        }

        /// <summary>
        /// elements is placed after ShouldExecute, so Op with no elements gives a bare enabled
        /// operation.
        /// </summary>
        private static string Op(string settings, string elements = "") =>
            $"<{settings}><ShouldExecute>true</ShouldExecute>{elements}</{settings}>";

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an address that was never
        /// written, so a missing byte fails the test instead of reading as 0.
        /// </summary>
        private static byte[] Bytes(System.Collections.Generic.Dictionary<uint, byte> memory, uint address, int count) =>
            Enumerable.Range(0, count).Select(i => memory[address + (uint)i]).ToArray();

        [Fact]
        public void MblStepErasesProgramsEveryMemoryAndEsp32ChecksThenGoesAndResets()
        {
            // Four 0x1000 sectors, 0x4000 bytes in all; the 0x1800-byte image spans the first two,
            // which are the two erased ranges.
            string device = files.FlashDevice("lpc43xx.xml", 0x1A000000, 0x1000, 4);
            byte[] image = ProjectFiles.Pattern(0x1800);
            byte[] esp32 = ProjectFiles.Pattern(3000, 5);
            // The ESP32 image is a raw binary file, not hex. Its Address 65536 is 0x10000, where
            // the ESP32WF writes are checked.
            string esp32File = Path.Combine(files.Folder, "esp32.bin");
            File.WriteAllBytes(esp32File, esp32);
            // Protocol version 1 is the one that runs the ESP32 operations.
            using (var standIn = new StandIn("Mbl", "protocol=1", "sectors=" + device))
            {
                // The checksum range 436207616 to 436223999 is 0x1A000000 to 0x1A003FFF, the whole
                // four-sector flash, and Execute starts at 0x1A000000 with WillReturn set.
                Project project = files.Load(standIn.HostPort, Step("MBL", 1, ProjectFiles.Target(files.Hex("image.hex", 0x1A000000, image), device),
                    Op("EraseFlashOperationSettings", "<EraseTypes>EraseSectors</EraseTypes>") + Op("ProgramFlashOperationSettings")
                    + Op("ProgramExternalFlashOperationSettings") + Op("ProgramSpifiFlashOperationSettings")
                    + Op("ProgramEsp32FlashOperationSettings", $"<Address>65536</Address><ImageFilename>{esp32File}</ImageFilename>")
                    + Op("VerifyEsp32FlashOperationSettings") + Op("ResetEsp32OperationSettings") + Op("ProgramRamOperationSettings")
                    + Op("CheckSumOperationSettings", "<StartAddress>436207616</StartAddress><EndAddress>436223999</EndAddress><Mode>Whole</Mode>")
                    + Op("ExecuteOperationSettings", "<Address>436207616</Address><ExecutionMode>Thumb</ExecutionMode><WillReturn>true</WillReturn>")
                    + Op("ResetOperationSettings")));

                Assert.True(project.Steps[0].Operation.Execute());

                // RESET gets no reply, so the step may end before the relay has taken it.
                Assert.True(SpinWait.SpinUntil(() => standIn.Lines.Contains("NOTE RESET"), 5000));
                // The lines are read once, and every check below uses that copy.
                string[] lines = standIn.Lines;
                Assert.Equal(new[] { "1A000000-1A000FFF", "1A001000-1A001FFF" }, standIn.Erased);
                // Each of the four write commands must have carried the whole image at 0x1A000000,
                // because all four program operations use the same hex.
                foreach (string command in new[] { "WF", "WEF", "WSF", "WR" })
                    Assert.Equal(image, Bytes(Records.WrittenAfter(lines, "CMD @1 " + command + " "), 0x1A000000, image.Length));
                Assert.Equal(esp32, Bytes(Records.WrittenAfter(lines, "CMD @1 ESP32WF "), 0x10000, esp32.Length));
                // The whole-flash checksum passed against the relay's own calculation.
                Assert.Contains("CMD @1 CS 436207616 436223999", lines);
                // Exactly three NOTE lines, in this order. The GO line shows 1A000001, the Thumb
                // start address with bit 0 set, while the Lpc2xxxIsp test in LpcIspTests logs its
                // Thumb address unchanged.
                Assert.Equal(new[] { "NOTE ESP32 reset", "NOTE GO 1A000001 T", "NOTE RESET" }, lines.Where(l => l.StartsWith("NOTE ")));
            }
        }

        [Fact]
        public void OneByteImageIsErasedInEveryFlashProgrammedAndWrittenToRamAndAGapIsFilled()
        {
            // The byte at 0x1A001000 lies in the second 0x1000 sector, so each of the three erase
            // operations erases 1A001000-1A001FFF.
            string device = files.FlashDevice("lpc43xx.xml", 0x1A000000, 0x1000, 4);
            byte[] second = ProjectFiles.Pattern(0x40, 1);
            using (var standIn = new StandIn("Mbl", "sectors=" + device))
            {
                // Two steps share one project, and the second uses a different hex file with
                // 256-byte blocks.
                Project project = files.Load(standIn.HostPort, Step("MBL", 1, ProjectFiles.Target(files.Hex("byte.hex", 0x1A001000, new byte[] { 0x5A }), device),
                    Op("EraseFlashOperationSettings", "<EraseTypes>EraseSectors</EraseTypes>") + Op("EraseExternalFlashOperationSettings", "<EraseTypes>EraseSectors</EraseTypes>")
                    + Op("EraseSpifiFlashOperationSettings", "<EraseTypes>EraseSectors</EraseTypes>") + Op("ProgramFlashOperationSettings") + Op("ProgramRamOperationSettings"))
                    // A gap inside the second block: that block is written once, with the gap erased.
                    + Step("MBL", 1, ProjectFiles.Target(files.Hex("gap.hex", (0x1A002000u, ProjectFiles.Pattern(0x120)), (0x1A002150u, second)), device),
                    Op("ProgramFlashOperationSettings", "<MaxBufferLength>256</MaxBufferLength>")));

                Assert.True(project.Steps[0].Operation.Execute());
                Assert.True(project.Steps[1].Operation.Execute());

                string[] lines = standIn.Lines;
                Assert.Equal(Enumerable.Repeat("1A001000-1A001FFF", 3), standIn.Erased);
                foreach (string command in new[] { "WF", "WR" })
                    Assert.Equal(0x5A, Records.WrittenAfter(lines, "CMD @1 " + command + " ")[0x1A001000]);
                // 256-byte blocks split 0x1A002000 to 0x1A00218F into blocks at 0x1A002000 and
                // 0x1A002100, and each is written only once. The first step's write at 1A001000
                // does not match the WRITE 1A002 filter.
                Assert.Equal(new[] { "1A002000", "1A002100" }, lines.Where(l => l.StartsWith("WRITE 1A002")).Select(l => l.Substring(6, 8)));
                Assert.Equal(second, Bytes(standIn.Memory, 0x1A002150, 0x40));
            }
        }

        [Fact]
        public void VersionReplyOutsideOneToFourStopsTheStepWithItsMessage()
        {
            string device = files.FlashDevice("lpc43xx.xml", 0x1A000000, 0x1000, 4);
            // protocol=5 makes the version reply fall outside 1 to 4.
            using (var standIn = new StandIn("Mbl", "protocol=5", "sectors=" + device))
            {
                Project project = files.Load(standIn.HostPort, Step("MBL", 1,
                    ProjectFiles.Target(files.Hex("image.hex", 0x1A000000, ProjectFiles.Pattern(256)), device),
                    Op("EraseFlashOperationSettings", "<EraseTypes>EraseAll</EraseTypes>") + Op("ProgramFlashOperationSettings")));

                // Assert.Throws matches the exact type, so the step must throw a plain Exception
                // and not a subclass.
                Exception e = Assert.Throws<Exception>(() => project.Steps[0].Operation.Execute());

                Assert.Equal("MBL operation failed. Reason: FlashMe bootloader and software version mismatch.", e.Message);
                // The mismatch stops the step before any SETIAPCLOCK, erase or write reaches the
                // relay.
                Assert.DoesNotContain(standIn.Lines, l => l.StartsWith("CMD @1 SETIAPCLOCK") || l.StartsWith("ERASE") || l.StartsWith("WRITE"));
            }
        }

        [Fact]
        public void TheTargetIsSelectedByTheCpuIdAndHardwareVersionInTheVersionReply()
        {
            string device = files.FlashDevice("lpc43xx.xml", 0x1A000000, 0x1000, 4);
            byte[] second = ProjectFiles.Pattern(256, 9);
            // cpuid and hw set the values that the version reply reports.
            using (var standIn = new StandIn("Mbl", "cpuid=LPC4088", "hw=3", "sectors=" + device))
            {
                // Two targets are merged into one TargetsSettings element by dropping the first
                // target's closing tag and the second target's opening tag. The first condition
                // asks for LPC43xx and fails; the second matches LPC4088 with hardware version 3.
                string targets = ProjectFiles.Target(files.Hex("first.hex", 0x1A000000, ProjectFiles.Pattern(256)), device, "(= (GET_CPU_ID) \"LPC43xx\")").Replace("</TargetsSettings>", "")
                    + ProjectFiles.Target(files.Hex("second.hex", 0x1A000000, second), device, "(and (= (GET_CPU_ID) \"LPC4088\") (= (GET_HW_VERSION) 3))").Replace("<TargetsSettings>", "");
                Project project = files.Load(standIn.HostPort, Step("MBL", 1, targets, Op("ProgramFlashOperationSettings")));

                Assert.True(project.Steps[0].Operation.Execute());

                // The second image's bytes at 0x1A000000 show that the second target was chosen.
                Assert.Equal(second, Bytes(standIn.Memory, 0x1A000000, second.Length));
            }
        }

        [Fact]
        public void Lpc2xxxIspThroughOneRelayErasesProgramsFlashAndGoes()
        {
            string device = files.FlashDevice("lpc2xxx.xml", 0, 0x400, 4);
            byte[] image = ProjectFiles.Pattern(0x600);
            // Word 5 already makes the eight vector words add up to 0, so the patch keeps the image.
            uint sum = (uint)Enumerable.Range(0, 8).Where(w => w != 5).Sum(w => (long)BitConverter.ToUInt32(image, 4 * w));
            // 0u - sum wraps around, so a sum of 0x10 gives 0xFFFFFFF0, and all eight words then
            // add to 0 mod 2^32. The step's own checksum patch writes the same word, so the whole
            // image can be compared byte for byte.
            BitConverter.GetBytes(0u - sum).CopyTo(image, 20);
            using (var standIn = new StandIn("Mbl", "next=Lpc2xxxIsp", "--", "sectors=" + device))
            {
                // BufferAddress 1073742336 is 0x40000200, the RAM_BUFFER used by the direct LPC
                // tests.
                Project project = files.Load(standIn.HostPort, Step("Lpc2xxxIsp", 2, ProjectFiles.Target(files.Hex("image.hex", 0, image), device),
                    Op("EraseFlashOperationSettings", "<EraseTypes>EraseSectors</EraseTypes>")
                    + Op("ProgramFlashOperationSettings", "<BufferAddress>1073742336</BufferAddress><MaxBufferLength>1024</MaxBufferLength>")
                    + Op("ExecuteOperationSettings", "<Address>0</Address><ExecutionMode>Arm</ExecutionMode>")));

                Assert.True(project.Steps[0].Operation.Execute());

                Assert.Equal(new[] { "00000000-000003FF", "00000400-000007FF" }, standIn.Erased);
                Assert.Equal(image, Bytes(standIn.Memory, 0, image.Length));
                // Arm mode is logged with A, and the address is unchanged.
                Assert.Contains("NOTE GO 00000000 A", standIn.Lines);
            }
        }

        [Fact]
        public void Stm32h7xxIspThroughOneRelayErasesProgramsFlashAndGoes()
        {
            // Two 0x20000 sectors from 0x08000000; the 600-byte image lies in the first, so only
            // 08000000-0801FFFF is erased.
            string device = files.FlashDevice("stm32h7.xml", 0x08000000, 0x20000, 2);
            byte[] image = ProjectFiles.Pattern(600);
            using (var standIn = new StandIn("Mbl", "next=Stm32Isp", "--", "sectors=" + device))
            {
                Project project = files.Load(standIn.HostPort, Step("Stm32h7xxIsp", 2, ProjectFiles.Target(files.Hex("image.hex", 0x08000000, image), device),
                    Op("EraseFlashOperationSettings", "<EraseTypes>EraseSectors</EraseTypes>")
                    + Op("ProgramFlashOperationSettings", "<MaxBufferLength>256</MaxBufferLength>")
                    + Op("ExecuteOperationSettings", "<Address>134217728</Address>")));

                Assert.True(project.Steps[0].Operation.Execute());

                Assert.Equal(new[] { "08000000-0801FFFF" }, standIn.Erased);
                // 256-byte blocks round 600 bytes up to 3 × 256 = 768, so bytes 600 to 767 must be
                // 0xFF.
                Assert.Equal(image.Concat(Enumerable.Repeat((byte)0xFF, 768 - 600)), Bytes(standIn.Memory, 0x08000000, 768));
                // The Execute address 134217728 is 0x08000000.
                Assert.Contains("NOTE GO 08000000", standIn.Lines);
            }
        }

        [Fact]
        public void XcpThroughOneRelayProgramsTheImageWithBootCommander()
        {
            HostToolsPath.Ensure();
            string device = files.FlashDevice("flash.xml", 0x08000000, 0x20000, 2);
            byte[] image = ProjectFiles.Pattern(300);
            using (var standIn = new StandIn("Mbl", "next=Xcp"))
            {
                Project project = files.Load(standIn.HostPort, Step("XCPIsp", 2, ProjectFiles.Target(files.Hex("image.hex", 0x08004000, image), device),
                    Op("ProgramFlashOperationSettings")));

                Assert.True(project.Steps[0].Operation.Execute());

                // The erased range is exactly the image, 300 = 0x12C bytes (08004000 to 0800412B),
                // not the whole sector.
                Assert.Equal(new[] { "08004000-0800412B" }, standIn.Erased);
                Assert.Equal(image, Bytes(standIn.Memory, 0x08004000, image.Length));
            }
        }

        [Fact]
        public void FlashMeExitsAfterAnXcpStepThatRunsNoBootCommander()
        {
            using (var standIn = new StandIn("Mbl", "next=Xcp"))
            using (var port = new ListedPort(7, standIn.HostPort))
            {
                // Program flash is not selected, so no client connects to the XCP server. The Expert
                // window draws the memory map from its addresses and sizes.
                string target = ProjectFiles.Target(files.Hex("image.hex", 0, ProjectFiles.Pattern(64)), files.FlashDevice("flash.xml", 0, 4096, 4))
                    .Replace("</HexFileName>", "</HexFileName><EndAddress>4096</EndAddress><BlockSize>256</BlockSize><RowSize>8</RowSize>");
                // The target above gets EndAddress, BlockSize and RowSize after HexFileName, for
                // the Expert window's memory map. Program flash is switched off here, so no
                // program-flash operation runs.
                files.Load(port.Name, Step("XCPIsp", 2, target, "<ProgramFlashOperationSettings><ShouldExecute>false</ShouldExecute></ProgramFlashOperationSettings>"));
                string exe = Path.Combine(Repo.Root, "001_FlashMe", "bin", "Debug", "FlashMe.exe");
                // FlashMe gets the project file and port on its command line along with -autostart
                // and -autoclose. The test passes only if FlashMe exits within 30 s, and it is
                // killed otherwise so it does not outlive the test.
                using (Process flashMe = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" -mode=Expert -project=\"{Path.Combine(files.Folder, "project.fmp")}\" "
                    + $"-port={port.Name} -autostart -autoclose") { UseShellExecute = false }))
                {
                    bool exited = flashMe.WaitForExit(30000);
                    if (!exited) flashMe.Kill();
                    Assert.True(exited);
                }
            }
        }

        [Fact]
        public void FailingBootCommanderFailsTheXcpStep()
        {
            HostToolsPath.Ensure();
            string device = files.FlashDevice("flash.xml", 0x08000000, 0x20000, 2);
            using (var standIn = new StandIn("Mbl", "next=Xcp"))
            {
                Project project = files.Load(standIn.HostPort, Step("XCPIsp", 2, ProjectFiles.Target(files.Hex("image.hex", 0x08004000, ProjectFiles.Pattern(30)), device),
                    Op("ProgramFlashOperationSettings")));
                // HOSTTOOL_FAIL is set for the whole test process, so it is cleared in finally
                // even when the assert fails. Tests in one xUnit collection do not run in parallel
                // with each other, so the rest of this class never runs while it is set.
                Environment.SetEnvironmentVariable("HOSTTOOL_FAIL", "BootCommander");
                try
                {
                    Assert.False(project.Steps[0].Operation.Execute());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("HOSTTOOL_FAIL", null);
                }
            }
        }
    }
}
