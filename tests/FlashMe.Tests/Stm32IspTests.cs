/*
 * Runs Stm32h7xxIsp steps through StepOperation.Execute against the StandIn boot loader and checks
 * what reaches it: erased ranges, logged write lines and the resulting memory. Step wraps a target
 * and operation settings in a single step. ProgramFlash sets 256-byte buffers, so writes go out as
 * whole 256-byte blocks. Every test uses the same device file, and the expected erase ranges show
 * sectors of 0x20000 bytes starting at 0x08000000.
 */
using System.Linq;
using FlashMe.Flash_programming;
using FlashMe.Tests.Harness;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// A direct Stm32h7xxIsp step run through StepOperation.Execute against the stand-in boot loader
    /// (Devices.exe Stm32Isp).
    /// </summary>
    public class Stm32IspTests
    {
        private static string Step(string target, string operations) =>
            "<Step><Operation><ProtocolSettings><ProtocolType>Stm32h7xxIsp</ProtocolType><BaudRate>115200</BaudRate></ProtocolSettings>"
            + target + "<OperationsSettings>" + operations + "</OperationsSettings></Operation></Step>";

        private const string ProgramFlash =
            "<ProgramFlashOperationSettings><ShouldExecute>true</ShouldExecute><MaxBufferLength>256</MaxBufferLength></ProgramFlashOperationSettings>";

        [Fact]
        public void OneByteImageIsErasedAndProgrammed()
        {
            using (var files = new ProjectFiles())
            {
                string device = files.FlashDevice("stm32h7.xml", 0x08000000, 0x20000, 8);
                using (var standIn = new StandIn("Stm32Isp", "sectors=" + device))
                {
                    // The single byte sits at 0x08020000, the start of the second sector.
                    Project project = files.Load(standIn.HostPort, Step(ProjectFiles.Target(files.Hex("byte.hex", 0x08020000, new byte[] { 0x5A }), device),
                        "<EraseFlashOperationSettings><ShouldExecute>true</ShouldExecute><EraseTypes>EraseSectors</EraseTypes></EraseFlashOperationSettings>" + ProgramFlash));

                    Assert.True(project.Steps[0].Operation.Execute());

                    // Only that sector is erased.
                    Assert.Equal(new[] { "08020000-0803FFFF" }, standIn.Erased);
                    // There is one write of a full 256-byte block, even though the image holds one
                    // byte.
                    Assert.Equal(new[] { "CMD 31 WRITE 08020000 256" }, standIn.Lines.Where(l => l.StartsWith("CMD 31")));
                    Assert.Equal(0x5A, standIn.Memory[0x08020000]);
                }
            }
        }

        [Fact]
        public void ImageWithAGapInsideABlockIsWrittenOncePerBlock()
        {
            byte[] second = ProjectFiles.Pattern(0x40, 1);
            using (var files = new ProjectFiles())
            {
                string device = files.FlashDevice("stm32h7.xml", 0x08000000, 0x20000, 8);
                // Data lies at offsets 0x000-0x11F and 0x150-0x18F, so the first block is full and
                // the second has data on both sides of the 0x120-0x14F gap.
                string image = files.Hex("gap.hex", (0x08000000u, ProjectFiles.Pattern(0x120)), (0x08000150u, second));
                using (var standIn = new StandIn("Stm32Isp", "sectors=" + device))
                {
                    Assert.True(files.Load(standIn.HostPort, Step(ProjectFiles.Target(image, device), ProgramFlash)).Steps[0].Operation.Execute());

                    // There are two block writes, one per 256-byte block, rather than one per HEX
                    // segment.
                    Assert.Equal(new[] { "CMD 31 WRITE 08000000 256", "CMD 31 WRITE 08000100 256" }, standIn.Lines.Where(l => l.StartsWith("CMD 31")));
                    var memory = standIn.Memory;
                    // The second segment lands unchanged at offsets 0x150 to 0x18F.
                    Assert.Equal(second, Enumerable.Range(0x150, 0x40).Select(i => memory[0x08000000 + (uint)i]));
                }
            }
        }

        [Fact]
        public void StepsOnAnEchoingLineSynchronizeInEverySession()
        {
            byte[] image = ProjectFiles.Pattern(256);
            using (var files = new ProjectFiles())
            {
                string device = files.FlashDevice("stm32h7.xml", 0x08000000, 0x20000, 8);
                string step = Step(ProjectFiles.Target(files.Hex("image.hex", 0x08000000, image), device), ProgramFlash);
                // The echo found in the first session is still flagged when the second one starts.
                for (int session = 0; session < 2; session++)
                    using (var standIn = new StandIn("Stm32Isp", "sectors=" + device, "echo"))
                    {
                        // Each pass gets a new StandIn, so only program state links the two
                        // sessions; both must program correctly.
                        Assert.True(files.Load(standIn.HostPort, step).Steps[0].Operation.Execute());

                        var memory = standIn.Memory;
                        // The full 256-byte image must be in memory after each session.
                        Assert.Equal(image, Enumerable.Range(0, 256).Select(i => memory[0x08000000 + (uint)i]));
                    }
            }
        }
        [Fact]
        public void Stm32h7xxStepErasesSectorsProgramsFlashAndGoes()
        {
            // 600 bytes fill three 256-byte blocks, 768 bytes ending at 0x080002FF.
            byte[] image = ProjectFiles.Pattern(600);
            using (var files = new ProjectFiles())
            {
                string device = files.FlashDevice("stm32h7.xml", 0x08000000, 0x20000, 8);
                using (var standIn = new StandIn("Stm32Isp", "sectors=" + device))
                {
                    // The Execute address 134217728 is 0x08000000, the image's start.
                    Project project = files.Load(standIn.HostPort,
                        "<Step><Operation><ProtocolSettings><ProtocolType>Stm32h7xxIsp</ProtocolType><BaudRate>115200</BaudRate></ProtocolSettings>"
                        + ProjectFiles.Target(files.Hex("image.hex", 0x08000000, image), device)
                        + "<OperationsSettings><EraseFlashOperationSettings><ShouldExecute>true</ShouldExecute><EraseTypes>EraseSectors</EraseTypes>"
                        + "</EraseFlashOperationSettings><ProgramFlashOperationSettings><ShouldExecute>true</ShouldExecute>"
                        + "<MaxBufferLength>256</MaxBufferLength></ProgramFlashOperationSettings><ExecuteOperationSettings>"
                        + "<ShouldExecute>true</ShouldExecute><Address>134217728</Address></ExecuteOperationSettings></OperationsSettings></Operation></Step>");

                    Assert.True(project.Steps[0].Operation.Execute());

                    // The step must leave the board ended, matching the GO logged below.
                    Assert.True(standIn.Ended());
                    // The image fits in the first sector, so only that sector is erased.
                    Assert.Equal(new[] { "08000000-0801FFFF" }, standIn.Erased);
                    var memory = standIn.Memory;
                    // The 768 - 600 = 168 bytes after the image in the last block read 0xFF, the
                    // erased value.
                    Assert.Equal(image.Concat(Enumerable.Repeat((byte)0xFF, 768 - 600)),
                        Enumerable.Range(0, 768).Select(i => memory[0x08000000 + (uint)i]));
                    // The board logs a GO to the Execute address.
                    Assert.Contains("NOTE GO 08000000", standIn.Lines);
                }
            }
        }
    }
}
