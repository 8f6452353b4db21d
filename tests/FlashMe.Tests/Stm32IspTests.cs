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
        [Fact]
        public void Stm32h7xxStepErasesSectorsProgramsFlashAndGoes()
        {
            byte[] image = ProjectFiles.Pattern(600);
            using (var files = new ProjectFiles())
            {
                string device = files.FlashDevice("stm32h7.xml", 0x08000000, 0x20000, 8);
                using (var standIn = new StandIn("Stm32Isp", "sectors=" + device))
                {
                    Project project = files.Load(standIn.HostPort,
                        "<Step><Operation><ProtocolSettings><ProtocolType>Stm32h7xxIsp</ProtocolType><BaudRate>115200</BaudRate></ProtocolSettings>"
                        + ProjectFiles.Target(files.Hex("image.hex", 0x08000000, image), device)
                        + "<OperationsSettings><EraseFlashOperationSettings><ShouldExecute>true</ShouldExecute><EraseTypes>EraseSectors</EraseTypes>"
                        + "</EraseFlashOperationSettings><ProgramFlashOperationSettings><ShouldExecute>true</ShouldExecute>"
                        + "<MaxBufferLength>256</MaxBufferLength></ProgramFlashOperationSettings><ExecuteOperationSettings>"
                        + "<ShouldExecute>true</ShouldExecute><Address>134217728</Address></ExecuteOperationSettings></OperationsSettings></Operation></Step>");

                    Assert.True(project.Steps[0].Operation.Execute());

                    Assert.True(standIn.Ended());
                    Assert.Equal(new[] { "08000000-0801FFFF" }, standIn.Erased);
                    var memory = standIn.Memory;
                    Assert.Equal(image.Concat(Enumerable.Repeat((byte)0xFF, 768 - 600)),
                        Enumerable.Range(0, 768).Select(i => memory[0x08000000 + (uint)i]));
                    Assert.Contains("NOTE GO 08000000", standIn.Lines);
                }
            }
        }
    }
}
