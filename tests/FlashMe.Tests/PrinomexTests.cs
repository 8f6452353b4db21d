/*
 * Runs one PrinomexCheckSum step against the StandIn board twice. In one case the board's flash
 * equals the project's 0x180-byte image; in the other, one bit is changed. The step's result and
 * the board's end are both expected to follow the match.
 */
using FlashMe.Flash_programming;
using FlashMe.Tests.Harness;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// A PrinomexCheckSum step run through StepOperation.Execute against the stand-in board
    /// (Devices.exe Prinomex), whose flash is based at 0x2000.
    /// </summary>
    public class PrinomexTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MatchingChecksumRunsTheFirmwareAndAMismatchFailsTheStep(bool sameFlash)
        {
            byte[] image = ProjectFiles.Pattern(0x180);
            byte[] flash = ProjectFiles.Pattern(0x180);
            // Flipping bit 0 of byte 100 makes the two images differ.
            if (!sameFlash)
                flash[100] ^= 1;
            using (var files = new ProjectFiles())
            {
                string device = files.FlashDevice("prinomex.xml", 0x2000, 0x100, 2);
                using (var standIn = new StandIn("Prinomex", "sectors=" + device, "image=" + files.Hex("flash.hex", 0x2000, flash)))
                {
                    Project project = files.Load(standIn.HostPort,
                        "<Step><Operation><ProtocolSettings><ProtocolType>PrinomexCheckSum</ProtocolType><BaudRate>115200</BaudRate></ProtocolSettings>"
                        + ProjectFiles.Target(files.Hex("image.hex", 0x2000, image), device)
                        + "<OperationsSettings><PrinomexCheckSumOperationSettings><ShouldExecute>true</ShouldExecute>"
                        + "</PrinomexCheckSumOperationSettings></OperationsSettings></Operation></Step>");

                    // Execute's result equals whether the images match.
                    Assert.Equal(sameFlash, project.Steps[0].Operation.Execute());

                    // The board ends within 2000 ms only when the images match.
                    Assert.Equal(sameFlash, standIn.Ended(2000));
                    // This line is expected whether or not the images match.
                    Assert.Contains("CMD C", standIn.Lines);
                }
            }
        }
    }
}
