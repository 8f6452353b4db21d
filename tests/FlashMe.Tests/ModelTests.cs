/*
 * Loads small project files into the model and checks the result, plus one threading case of an
 * operation. The constructor writes a one-sector flash device file and an Intel HEX image into a
 * fresh temporary folder. Target points a step's target at those two files by absolute path. Load
 * wraps Step elements in a project, writes it as project.fmp and returns Project.FromXml of the
 * deserialized XmlProject. Dispose deletes the folder after each test.
 */
using System;
using System.IO;
using FlashMe.Flash_programming;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// Project files as DealerForm and ExpertForm load them: SerializationMethods.XmlDeserialize,
    /// then Project.FromXml.
    /// </summary>
    public class ModelTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder; "N" formats
        /// the Guid as 32 hex digits without hyphens.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N"));

        public ModelTests()
        {
            Directory.CreateDirectory(folder);
            // A single sector from 0 to 4095, with erased flash reading as 255.
            File.WriteAllText(Path.Combine(folder, "device.xml"),
                "<FlashDevice><FlashSectorMap><Sectors><Sector><StartAddress>0</StartAddress><EndAddress>4095</EndAddress>"
                + "</Sector></Sectors></FlashSectorMap><InitialErasedContent>255</InitialErasedContent></FlashDevice>");
            // One data record followed by the end-of-file record.
            File.WriteAllText(Path.Combine(folder, "image.hex"), ":0400000001020304F2\n:00000001FF\n");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Target(string deviceFile)
        {
            // Absolute paths make loading independent of the working directory; a name that was
            // never written, such as missing.xml, yields a path to no file.
            return "<TargetsSettings><TargetSettings><MemoryMapSettings><HexFileName>" + Path.Combine(folder, "image.hex")
                + "</HexFileName></MemoryMapSettings><FlashDeviceFileName>" + Path.Combine(folder, deviceFile)
                + "</FlashDeviceFileName></TargetSettings></TargetsSettings>";
        }

        private Project Load(string steps)
        {
            string fileName = Path.Combine(folder, "project.fmp");
            File.WriteAllText(fileName, "<Project><Steps>" + steps + "</Steps></Project>");
            return Project.FromXml((Project.XmlProject)global::Utility.SerializationMethods.XmlDeserialize(fileName, typeof(Project.XmlProject)));
        }

        [Fact]
        public void ProjectWithTwoStepsLoadsTheStatedInformationAndSettingsAndDefaultsTheRest()
        {
            // The second step has only an Operation, so its Information and all of its operation
            // settings come from defaults.
            Project project = Load(
                "<Step><Information><IsEnabled>false</IsEnabled><Condition>(= FIRST OK)</Condition>"
                + "<EndCondition>(= SECOND OK)</EndCondition><EndConditionFailText>Second failed</EndConditionFailText>"
                + "<IsOptional>true</IsOptional><Label>FIRST</Label><ShouldAutoContinue>false</ShouldAutoContinue></Information>"
                + "<Operation><ProtocolSettings><ProtocolType>MBL</ProtocolType></ProtocolSettings>" + Target("device.xml")
                + "<OperationsSettings><EraseFlashOperationSettings><ShouldExecute>true</ShouldExecute><EraseTypes>EraseSectors</EraseTypes>"
                + "</EraseFlashOperationSettings><ProgramExternalFlashOperationSettings><ShouldExecute>true</ShouldExecute>"
                + "<MaxBufferLength>512</MaxBufferLength></ProgramExternalFlashOperationSettings></OperationsSettings></Operation></Step>"
                + "<Step><Operation>" + Target("device.xml") + "</Operation></Step>");

            Assert.Equal(2, project.Steps.Length);
            StepInformation first = project.Steps[0].Information;
            Assert.Equal(new object[] { false, "(= FIRST OK)", "(= SECOND OK)", "Second failed", true, "FIRST", false },
                new object[] { first.IsEnabled, first.Condition, first.EndCondition, first.EndConditionFailText, first.IsOptional, first.Label, first.ShouldAutoContinue });
            OperationsSettings stated = project.Steps[0].Operation.OperationsSettings;
            Assert.True(stated.EraseFlashOperationSettings.ShouldExecute);
            Assert.Equal(EraseFlashOperationSettings.EraseTypes.EraseSectors, stated.EraseFlashOperationSettings.EraseType);
            Assert.True(stated.ProgramExternalFlashOperationSettings.ShouldExecute);
            Assert.Equal(512, stated.ProgramExternalFlashOperationSettings.MaxBufferLength);
            // This setting is absent from the first step yet readable, with ShouldExecute false,
            // so unstated settings are created rather than left null.
            Assert.False(stated.ProgramFlashOperationSettings.ShouldExecute);

            StepInformation second = project.Steps[1].Information;
            // EndConditionFailText is left out of this comparison, so it has six entries, not
            // seven.
            Assert.Equal(new object[] { true, "(true)", "", false, "", true },
                new object[] { second.IsEnabled, second.Condition, second.EndCondition, second.IsOptional, second.Label, second.ShouldAutoContinue });
            OperationsSettings defaults = project.Steps[1].Operation.OperationsSettings;
            Assert.False(defaults.EraseFlashOperationSettings.ShouldExecute || defaults.ProgramExternalFlashOperationSettings.ShouldExecute
                || defaults.ExecuteOperationSettings.ShouldExecute || defaults.RunExternalApplicationOperationSettings.ShouldExecute);
        }

        [Fact]
        public void ProjectNamingAMissingFlashDeviceFileIsRefused()
        {
            // The test expects loading itself to throw, not a later run of the step.
            Assert.Throws<FileNotFoundException>(() => Load("<Step><Operation>" + Target("missing.xml") + "</Operation></Step>"));
        }

        [Fact]
        public void ProgressHandlerThatWaitsForStopOnAnotherThreadDoesNotHang()
        {
            // What a window's Invoke does while its Cancel button calls Stop on the UI thread.
            EmptyOperation operation = new EmptyOperation("Empty");
            // The handler blocks until Stop has run on a pool thread; if Stop waited on anything
            // Execute holds while raising the event, each would wait for the other.
            operation.PercentCompletedChange += (sender, e) => System.Threading.Tasks.Task.Run(() => operation.Stop()).Wait();

            // A deadlock shows up as Wait returning false after 5 seconds instead of hanging the
            // test run.
            Assert.True(System.Threading.Tasks.Task.Run(() => operation.Execute()).Wait(5000));
        }
    }
}
