/*
 * Builds project XML for Lpc2xxxIsp and Lpc43xxIsp steps, loads it through ProjectFiles with a
 * StandIn's HostPort, and calls each step's Operation.Execute directly. Step wraps protocol
 * settings, a target and operation elements; Erase, ProgramFlash and ProgramRam produce those
 * elements, and ProjectFiles supplies the device description and the hex images. Each test then
 * reads the StandIn's erased ranges, its resulting memory and its logged lines. StandIn options
 * such as badsum= and fail= make the boot loader refuse checksums or answer commands with errors,
 * and those tests expect Execute to return false. A StandIn started with lpc43xx serves the
 * Lpc43xxIsp steps.
 */
using System;
using System.Linq;
using FlashMe.Flash_programming;
using FlashMe.Tests.Harness;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// Direct LPC ISP steps (Lpc2xxxIsp, Lpc43xxIsp) run through StepOperation.Execute against the
    /// stand-in boot loader (Devices.exe Lpc2xxxIsp).
    /// </summary>
    public class LpcIspTests : IDisposable
    {
        /// <summary>
        /// Interpolated into every ProgramFlash setting as BufferAddress, in decimal, 1073742336;
        /// the relayed Lpc2xxx test in MblTests passes that same number.
        /// </summary>
        private const uint RAM_BUFFER = 0x40000200;
        private readonly ProjectFiles files = new ProjectFiles();

        public void Dispose()
        {
            files.Dispose();
        }

        /// <summary>
        /// AlreadyInitialized is true only in the first test's second step, which runs right after
        /// the first step on the same StandIn.
        /// </summary>
        private static string Step(string protocol, string target, string operations, bool alreadyInitialized = false)
        {
            return $"<Step><Operation><ProtocolSettings><ProtocolType>{protocol}</ProtocolType><BaudRate>115200</BaudRate>"
                + $"<AlreadyInitialized>{(alreadyInitialized ? "true" : "false")}</AlreadyInitialized></ProtocolSettings>"
                + target + "<OperationsSettings>" + operations + "</OperationsSettings></Operation></Step>";
        }

        private static string Erase(string type) =>
            $"<EraseFlashOperationSettings><ShouldExecute>true</ShouldExecute><EraseTypes>{type}</EraseTypes></EraseFlashOperationSettings>";

        /// <summary>
        /// maxBufferLength sets the size of each block. Images are padded to whole blocks, so 0x600
        /// bytes with 1024-byte blocks fill 0x800, and 600 bytes with 512-byte blocks fill 1024.
        /// </summary>
        private static string ProgramFlash(int maxBufferLength) =>
            $"<ProgramFlashOperationSettings><ShouldExecute>true</ShouldExecute><BufferAddress>{RAM_BUFFER}</BufferAddress>"
            + $"<MaxBufferLength>{maxBufferLength}</MaxBufferLength></ProgramFlashOperationSettings>";

        private const string ProgramRam = "<ProgramRamOperationSettings><ShouldExecute>true</ShouldExecute></ProgramRamOperationSettings>";

        [Fact]
        public void Lpc2xxxStepsEraseProgramFlashWithTheVectorChecksumAndRamThenGo()
        {
            // FlashDevice takes a base, a sector size and a sector count, here four 0x400 sectors
            // from 0. The 0x600-byte image spans sectors 0 and 1, which are exactly the two erased
            // ranges.
            string device = files.FlashDevice("lpc2xxx.xml", 0, 0x400, 4);
            byte[] flashImage = ProjectFiles.Pattern(0x600);
            byte[] ramImage = ProjectFiles.Pattern(100, 3);
            // The second block checksum (the last 3 lines of the first 1024-byte write) is refused
            // once, so that block is sent again.
            using (var standIn = new StandIn("Lpc2xxxIsp", "sectors=" + device, "badsum=2"))
            {
                // The Execute address 1073745920 is 0x40001000, the start of ram.hex, which the
                // boot loader logs as GO 40001000 T.
                Project project = files.Load(standIn.HostPort,
                    Step("Lpc2xxxIsp", ProjectFiles.Target(files.Hex("flash.hex", 0, flashImage), device), Erase("EraseSectors") + ProgramFlash(1024))
                    + Step("Lpc2xxxIsp", ProjectFiles.Target(files.Hex("ram.hex", 0x40001000, ramImage), device), ProgramRam
                        + "<ExecuteOperationSettings><ShouldExecute>true</ShouldExecute><Address>1073745920</Address>"
                        + "<ExecutionMode>Thumb</ExecutionMode></ExecuteOperationSettings>", alreadyInitialized: true));

                Assert.True(project.Steps[0].Operation.Execute());
                Assert.True(project.Steps[1].Operation.Execute());

                Assert.True(standIn.Ended());
                Assert.Equal(new[] { "00000000-000003FF", "00000400-000007FF" }, standIn.Erased);
                var memory = standIn.Memory;
                // 0x800 bytes are read, two 1024-byte blocks; the dictionary indexer throws for
                // any address that was never written.
                byte[] flash = Enumerable.Range(0, 0x800).Select(a => memory[(uint)a]).ToArray();
                // Word 5 makes the eight vector words add up to 0; everything else is the image,
                // padded with the erased value to the end of the last copy.
                Assert.Equal(0u, (uint)Enumerable.Range(0, 8).Sum(w => (long)BitConverter.ToUInt32(flash, 4 * w)));
                // Bytes 20 to 23 (word 5) are left out, and the image part is compared only up to
                // 0x600; the next line checks that the padding after it is all 0xFF.
                Assert.Equal(flashImage.Take(20).Concat(flashImage.Skip(24)), flash.Take(20).Concat(flash.Skip(24).Take(0x600 - 24)));
                Assert.All(flash.Skip(0x600), b => Assert.Equal(0xFF, b));
                Assert.Equal(ramImage, Enumerable.Range(0, 100).Select(i => memory[0x40001000 + (uint)i]));
                Assert.Contains("NOTE GO 40001000 T", standIn.Lines);
            }
        }

        [Fact]
        public void Lpc43xxStepErasesAllAndProgramsFlashInBankA()
        {
            // Four 0x2000 sectors from 0x1A000000, so EraseAll gives the single range
            // 1A000000-1A007FFF (4 × 0x2000 = 0x8000).
            string device = files.FlashDevice("lpc43xx.xml", 0x1A000000, 0x2000, 4);
            byte[] image = ProjectFiles.Pattern(600);
            using (var standIn = new StandIn("Lpc2xxxIsp", "sectors=" + device, "lpc43xx"))
            {
                Project project = files.Load(standIn.HostPort,
                    Step("Lpc43xxIsp", ProjectFiles.Target(files.Hex("image.hex", 0x1A000000, image), device), Erase("EraseAll") + ProgramFlash(512)));

                Assert.True(project.Steps[0].Operation.Execute());

                Assert.Equal(new[] { "1A000000-1A007FFF" }, standIn.Erased);
                // 600 bytes in 512-byte blocks take two blocks, so bytes 600 to 1023 must read
                // 0xFF.
                var memory = standIn.Memory;
                Assert.Equal(image.Concat(Enumerable.Repeat((byte)0xFF, 1024 - 600)),
                    Enumerable.Range(0, 1024).Select(i => memory[0x1A000000 + (uint)i]));
            }
        }

        [Fact]
        public void Lpc2xxxImageWithGapsIsCopiedInWholeBlocksOnBlockBoundaries()
        {
            string device = files.FlashDevice("lpc2xxx.xml", 0, 0x400, 4);
            // The second argument to Pattern varies the bytes, so each piece can be told apart in
            // memory.
            byte[] second = ProjectFiles.Pattern(0x40, 1), third = ProjectFiles.Pattern(0x10, 2);
            // A gap inside the second block, one into the third, and data past the device at the end.
            string image = files.Hex("gaps.hex", (0u, ProjectFiles.Pattern(0x120)), (0x150u, second), (0x250u, third), (0x2000u, ProjectFiles.Pattern(16)));
            using (var standIn = new StandIn("Lpc2xxxIsp", "sectors=" + device))
            {
                // With 256-byte blocks, block 0x000 holds the first piece's start, block 0x100
                // holds its end (0x100 to 0x11F) and all of second (0x150 to 0x18F), and block
                // 0x200 holds third at 0x250. The device ends at 0x1000 (4 × 0x400), so the piece
                // at 0x2000 lies past it.
                Project project = files.Load(standIn.HostPort, Step("Lpc2xxxIsp", ProjectFiles.Target(image, device), ProgramFlash(256)));

                Assert.True(project.Steps[0].Operation.Execute());

                // The prefix WRITE 0000 would also match 00002000, so the exact list of three
                // shows that the piece past the device is never written. Substring(6, 8) takes the
                // eight hex digits after "WRITE ".
                Assert.Equal(new[] { "00000000", "00000100", "00000200" },
                    standIn.Lines.Where(l => l.StartsWith("WRITE 0000")).Select(l => l.Substring(6, 8)));
                var memory = standIn.Memory;
                // Only the pieces' own bytes are compared; the gaps inside a block are not.
                Assert.Equal(second, Enumerable.Range(0x150, 0x40).Select(a => memory[(uint)a]));
                Assert.Equal(third, Enumerable.Range(0x250, 0x10).Select(a => memory[(uint)a]));
            }
        }

        [Fact]
        public void Lpc43xxOneByteImageIsErasedAndProgrammedButNotAfterARefusedRamWrite()
        {
            string device = files.FlashDevice("lpc43xx.xml", 0x1A000000, 0x2000, 4);
            // 0x1A002000 starts the second 0x2000 sector, so erasing by sectors covers only
            // 1A002000-1A003FFF, even for one byte.
            string step = Step("Lpc43xxIsp", ProjectFiles.Target(files.Hex("byte.hex", 0x1A002000, new byte[] { 0x5A }), device),
                Erase("EraseSectors") + ProgramFlash(512));
            using (var standIn = new StandIn("Lpc2xxxIsp", "sectors=" + device, "lpc43xx"))
            {
                // The same step XML is loaded again for each StandIn, with that StandIn's port.
                Assert.True(files.Load(standIn.HostPort, step).Steps[0].Operation.Execute());

                Assert.Equal(new[] { "1A002000-1A003FFF" }, standIn.Erased);
                Assert.Equal(0x5A, standIn.Memory[0x1A002000]);
            }
            // Every RAM write is answered with an error code, so nothing may be copied to flash.
            using (var standIn = new StandIn("Lpc2xxxIsp", "sectors=" + device, "lpc43xx", "fail=W:10"))
            {
                // A refused write makes Execute return false rather than throw.
                Assert.False(files.Load(standIn.HostPort, step).Steps[0].Operation.Execute());

                Assert.Empty(standIn.Memory);
            }
        }

        [Fact]
        public void CopyAnsweredWithAnErrorCodeFailsTheStep()
        {
            string device = files.FlashDevice("lpc2xxx.xml", 0, 0x400, 4);
            using (var standIn = new StandIn("Lpc2xxxIsp", "sectors=" + device, "fail=C:10"))
            {
                Project project = files.Load(standIn.HostPort,
                    Step("Lpc2xxxIsp", ProjectFiles.Target(files.Hex("image.hex", 0, ProjectFiles.Pattern(256)), device), ProgramFlash(256)));

                // Failing the copy makes Execute return false rather than throw.
                Assert.False(project.Steps[0].Operation.Execute());
            }
        }

        [Fact]
        public void BlockChecksumRefusedFourTimesFailsTheStep()
        {
            string device = files.FlashDevice("lpc2xxx.xml", 0, 0x400, 4);
            using (var standIn = new StandIn("Lpc2xxxIsp", "sectors=" + device, "badsum=1,2,3,4"))
            {
                Project project = files.Load(standIn.HostPort,
                    Step("Lpc2xxxIsp", ProjectFiles.Target(files.Hex("ram.hex", 0x40001000, ProjectFiles.Pattern(100)), device), ProgramRam));

                // The step targets RAM only; with the checksum refused on attempts 1 to 4 it
                // returns false and nothing reaches memory.
                Assert.False(project.Steps[0].Operation.Execute());
                Assert.Empty(standIn.Memory);
            }
        }

        [Fact]
        public void NoTargetSelectedSkipsTheOperations()
        {
            string device = files.FlashDevice("lpc2xxx.xml", 0, 0x400, 4);
            using (var standIn = new StandIn("Lpc2xxxIsp", "sectors=" + device))
            {
                // The condition (false) selects no target. Execute still returns true but marks
                // the operation as skipped, and the StandIn sees no erase and no write.
                Project project = files.Load(standIn.HostPort,
                    Step("Lpc2xxxIsp", ProjectFiles.Target(files.Hex("image.hex", 0, ProjectFiles.Pattern(256)), device, "(false)"),
                        Erase("EraseAll") + ProgramFlash(256)));

                Assert.True(project.Steps[0].Operation.Execute());

                Assert.True(project.Steps[0].Operation.IsSkipped);
                Assert.Empty(standIn.Erased);
                Assert.Empty(standIn.Memory);
            }
        }
    }
}
