using System.Linq;
using FlashMe.Flash_programming;
using FlashMe.Tests.Harness;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// A BTClamps step run through StepOperation.Execute against the stand-in clamps (Devices.exe
    /// BTClamps).
    /// </summary>
    public class BTClampsTests
    {
        [Fact]
        public void BTClampsStepSendsTheImageTwiceAndItsCrc()
        {
            // Pattern bytes are (i * 7) % 251, so none is 0xFF and no written byte can pass for
            // erased flash.
            byte[] image = ProjectFiles.Pattern(300);
            using (var files = new ProjectFiles())
            using (var standIn = new StandIn("BTClamps", "base=0x1000"))
            {
                // The flash device is one 0x1000-byte sector from 0x1000, so the 300-byte image
                // fits inside it.
                Project project = files.Load(standIn.HostPort,
                    "<Step><Operation><ProtocolSettings><ProtocolType>BTClamps</ProtocolType><BaudRate>115200</BaudRate></ProtocolSettings>"
                    + ProjectFiles.Target(files.Hex("image.hex", 0x1000, image), files.FlashDevice("clamps.xml", 0x1000, 0x1000, 1))
                    + "<OperationsSettings><ProgramFlashOperationSettings><ShouldExecute>true</ShouldExecute>"
                    + "<MaxBufferLength>64</MaxBufferLength></ProgramFlashOperationSettings></OperationsSettings></Operation></Step>");

                Assert.True(project.Steps[0].Operation.Execute());

                var memory = standIn.Memory;
                // Memory is keyed by absolute address, and indexing an address no WRITE line
                // reached throws, so a missing byte also fails the test.
                Assert.Equal(image, Enumerable.Range(0, 300).Select(i => memory[0x1000 + (uint)i]));
                Assert.Contains("CMD SIZE 300", standIn.Lines);
                Assert.Contains("NOTE verify matches", standIn.Lines);
                Assert.Contains("NOTE crc matches", standIn.Lines);
            }
        }
    }
}
