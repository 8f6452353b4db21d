/*
 * Holds one settings object per kind of operation, built from an XML section that XmlSerializer
 * maps onto XmlOperationsSettings. The private constructor turns each XML member into its settings
 * object through that type's own FromXml. Both the public constructor and the static FromXml go
 * through it, so every property is set exactly once and is never replaced afterwards. A missing
 * section is handled per member, so one file can carry any subset of these elements.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    /// <summary>
    /// The settings of every operation a step can run; which ones run is up to each one's
    /// ShouldExecute.
    /// </summary>
    public class OperationsSettings
    {
        /// <summary>
        /// An absent element keeps its default, which does not execute.
        /// </summary>
        [XmlRoot("OperationsSettings")]
        public class XmlOperationsSettings
        {
            /// <summary>
            /// ElementName fixes the tag read from and written to XML, so the field can be renamed
            /// freely. Changing this string, though, makes the element in saved files unrecognised;
            /// XmlSerializer skips unknown elements, so that section would quietly fall back to its
            /// defaults.
            /// </summary>
            [XmlElement(ElementName = "EraseFlashOperationSettings")]
            public EraseFlashOperationSettings.XmlEraseFlashOperationSettings EraseFlashOperationSettings = new EraseFlashOperationSettings.XmlEraseFlashOperationSettings();

            /// <summary>
            /// External and SPIFI erasing are separate elements, so enabling one in a file does not
            /// enable the other.
            /// </summary>
            [XmlElement(ElementName = "EraseExternalFlashOperationSettings")]
            public EraseExternalFlashOperationSettings.XmlEraseExternalFlashOperationSettings EraseExternalFlashOperationSettings = new EraseExternalFlashOperationSettings.XmlEraseExternalFlashOperationSettings();

            [XmlElement(ElementName = "EraseSpifiFlashOperationSettings")]
            public EraseSpifiFlashOperationSettings.XmlEraseSpifiFlashOperationSettings EraseSpifiFlashOperationSettings = new EraseSpifiFlashOperationSettings.XmlEraseSpifiFlashOperationSettings();

            /// <summary>
            /// Internal, external and SPIFI flash programming are three separate elements, each
            /// converted into its own settings object.
            /// </summary>
            [XmlElement(ElementName = "ProgramFlashOperationSettings")]
            public ProgramFlashOperationSettings.XmlProgramFlashOperationSettings ProgramFlashOperationSettings = new ProgramFlashOperationSettings.XmlProgramFlashOperationSettings();

            /// <summary>
            /// When this element is absent, the XmlProgramExternalFlashOperationSettings defaults
            /// apply: ShouldExecute false and MaxBufferLength 256.
            /// </summary>
            [XmlElement(ElementName = "ProgramExternalFlashOperationSettings")]
            public ProgramExternalFlashOperationSettings.XmlProgramExternalFlashOperationSettings ProgramExternalFlashOperationSettings = new ProgramExternalFlashOperationSettings.XmlProgramExternalFlashOperationSettings();

            [XmlElement(ElementName = "ProgramSpifiFlashOperationSettings")]
            public ProgramSpifiFlashOperationSettings.XmlProgramSpifiFlashOperationSettings ProgramSpifiFlashOperationSettings = new ProgramSpifiFlashOperationSettings.XmlProgramSpifiFlashOperationSettings();

            [XmlElement(ElementName = "ProgramRamOperationSettings")]
            public ProgramRamOperationSettings.XmlProgramRamOperationSettings ProgramRamOperationSettings = new ProgramRamOperationSettings.XmlProgramRamOperationSettings();

            /// <summary>
            /// The ESP32 program, verify and reset sections are separate elements, each read on its
            /// own.
            /// </summary>
            [XmlElement(ElementName = "ProgramEsp32FlashOperationSettings")]
            public ProgramEsp32FlashOperationSettings.XmlProgramEsp32FlashOperationSettings ProgramEsp32FlashOperationSettings = new ProgramEsp32FlashOperationSettings.XmlProgramEsp32FlashOperationSettings();

            [XmlElement(ElementName = "VerifyEsp32FlashOperationSettings")]
            public VerifyEsp32FlashOperationSettings.XmlVerifyEsp32FlashOperationSettings VerifyEsp32FlashOperationSettings = new VerifyEsp32FlashOperationSettings.XmlVerifyEsp32FlashOperationSettings();

            [XmlElement(ElementName = "ResetEsp32OperationSettings")]
            public ResetEsp32OperationSettings.XmlResetEsp32OperationSettings ResetEsp32OperationSettings = new ResetEsp32OperationSettings.XmlResetEsp32OperationSettings();

            /// <summary>
            /// CheckSumOperationSettings and PrinomexCheckSumOperationSettings are distinct
            /// elements with distinct types, so a file must use the tag of the one it means.
            /// </summary>
            [XmlElement(ElementName = "CheckSumOperationSettings")]
            public CheckSumOperationSettings.XmlCheckSumOperationSettings CheckSumOperationSettings = new CheckSumOperationSettings.XmlCheckSumOperationSettings();

            [XmlElement(ElementName = "DummyOperationSettings")]
            public DummyOperationSettings.XmlDummyOperationSettings DummyOperationSettings = new DummyOperationSettings.XmlDummyOperationSettings();

            [XmlElement(ElementName = "ExecuteOperationSettings")]
            public ExecuteOperationSettings.XmlExecuteOperationSettings ExecuteOperationSettings = new ExecuteOperationSettings.XmlExecuteOperationSettings();

            /// <summary>
            /// ResetOperationSettings is its own element, apart from ResetEsp32OperationSettings
            /// above; setting one does not set the other.
            /// </summary>
            [XmlElement(ElementName = "ResetOperationSettings")]
            public ResetOperationSettings.XmlResetOperationSettings ResetOperationSettings = new ResetOperationSettings.XmlResetOperationSettings();

            [XmlElement(ElementName = "PrinomexCheckSumOperationSettings")]
            public PrinomexCheckSumOperationSettings.XmlPrinomexCheckSumOperationSettings PrinomexCheckSumOperationSettings = new PrinomexCheckSumOperationSettings.XmlPrinomexCheckSumOperationSettings();

            /// <summary>
            /// Adding an operation takes a member here, a field and property below, and a line in
            /// the private constructor. A member left out of the constructor is still read from XML
            /// but never reaches these settings.
            /// </summary>
            [XmlElement(ElementName = "RunExternalApplicationOperationSettings")]
            public RunExternalApplicationOperationSettings.XmlRunExternalApplicationOperationSettings RunExternalApplicationOperationSettings = new RunExternalApplicationOperationSettings.XmlRunExternalApplicationOperationSettings();
        }

        /// <summary>
        /// Each pair is a private field behind a get-only property, so the object held for an
        /// operation is fixed after construction. Its options can change only through that object's
        /// own setters, where it has any.
        /// </summary>
        private EraseFlashOperationSettings eraseFlashOperationSettings;
        /// <summary>
        /// The same instance is returned on every call, so a change made through it is seen by all
        /// code holding this OperationsSettings.
        /// </summary>
        public EraseFlashOperationSettings EraseFlashOperationSettings { get { return eraseFlashOperationSettings; } }

        private EraseExternalFlashOperationSettings eraseExternalFlashOperationSettings;
        public EraseExternalFlashOperationSettings EraseExternalFlashOperationSettings { get { return eraseExternalFlashOperationSettings; } }

        private EraseSpifiFlashOperationSettings eraseSpifiFlashOperationSettings;
        public EraseSpifiFlashOperationSettings EraseSpifiFlashOperationSettings { get { return eraseSpifiFlashOperationSettings; } }

        private ProgramFlashOperationSettings programFlashOperationSettings;
        public ProgramFlashOperationSettings ProgramFlashOperationSettings { get { return programFlashOperationSettings; } }

        private ProgramExternalFlashOperationSettings programExternalFlashOperationSettings;
        public ProgramExternalFlashOperationSettings ProgramExternalFlashOperationSettings { get { return programExternalFlashOperationSettings; } }

        private ProgramSpifiFlashOperationSettings programSpifiFlashOperationSettings;
        public ProgramSpifiFlashOperationSettings ProgramSpifiFlashOperationSettings { get { return programSpifiFlashOperationSettings; } }

        private ProgramRamOperationSettings programRamOperationSettings;
        public ProgramRamOperationSettings ProgramRamOperationSettings { get { return programRamOperationSettings; } }

        private ProgramEsp32FlashOperationSettings programEsp32FlashOperationSettings;
        public ProgramEsp32FlashOperationSettings ProgramEsp32FlashOperationSettings { get { return programEsp32FlashOperationSettings; } }

        private VerifyEsp32FlashOperationSettings verifyEsp32FlashOperationSettings;
        public VerifyEsp32FlashOperationSettings VerifyEsp32FlashOperationSettings { get { return verifyEsp32FlashOperationSettings; } }

        private ResetEsp32OperationSettings resetEsp32OperationSettings;
        public ResetEsp32OperationSettings ResetEsp32OperationSettings { get { return resetEsp32OperationSettings; } }

        private CheckSumOperationSettings checkSumOperationSettings;
        public CheckSumOperationSettings CheckSumOperationSettings { get { return checkSumOperationSettings; } }

        private DummyOperationSettings dummyOperationSettings;
        public DummyOperationSettings DummyOperationSettings { get { return dummyOperationSettings; } }

        private ExecuteOperationSettings executeOperationSettings;
        public ExecuteOperationSettings ExecuteOperationSettings { get { return executeOperationSettings; } }

        private ResetOperationSettings resetOperationSettings;
        public ResetOperationSettings ResetOperationSettings { get { return resetOperationSettings; } }

        private PrinomexCheckSumOperationSettings prinomexCheckSumOperationSettings;
        public PrinomexCheckSumOperationSettings PrinomexCheckSumOperationSettings { get { return prinomexCheckSumOperationSettings; } }

        private RunExternalApplicationOperationSettings runExternalApplicationOperationSettings;
        public RunExternalApplicationOperationSettings RunExternalApplicationOperationSettings { get { return runExternalApplicationOperationSettings; } }

        /// <summary>
        /// Every operation with its XML defaults, none of them executing.
        /// </summary>
        public OperationsSettings()
            : this(new XmlOperationsSettings())
        {
        }

        /// <summary>
        /// Private so that construction always passes through this conversion; it is reached only
        /// through the parameterless constructor and FromXml.
        /// </summary>
        private OperationsSettings(XmlOperationsSettings value)
        {
            // A null value makes this first member access throw NullReferenceException, before any
            // field is assigned.
            eraseFlashOperationSettings = EraseFlashOperationSettings.FromXml(value.EraseFlashOperationSettings);
            eraseExternalFlashOperationSettings = EraseExternalFlashOperationSettings.FromXml(value.EraseExternalFlashOperationSettings);
            eraseSpifiFlashOperationSettings = EraseSpifiFlashOperationSettings.FromXml(value.EraseSpifiFlashOperationSettings);
            programFlashOperationSettings = ProgramFlashOperationSettings.FromXml(value.ProgramFlashOperationSettings);
            programExternalFlashOperationSettings = ProgramExternalFlashOperationSettings.FromXml(value.ProgramExternalFlashOperationSettings);
            programSpifiFlashOperationSettings = ProgramSpifiFlashOperationSettings.FromXml(value.ProgramSpifiFlashOperationSettings);
            programRamOperationSettings = ProgramRamOperationSettings.FromXml(value.ProgramRamOperationSettings);
            programEsp32FlashOperationSettings = ProgramEsp32FlashOperationSettings.FromXml(value.ProgramEsp32FlashOperationSettings);
            verifyEsp32FlashOperationSettings = VerifyEsp32FlashOperationSettings.FromXml(value.VerifyEsp32FlashOperationSettings);
            resetEsp32OperationSettings = ResetEsp32OperationSettings.FromXml(value.ResetEsp32OperationSettings);
            checkSumOperationSettings = CheckSumOperationSettings.FromXml(value.CheckSumOperationSettings);
            dummyOperationSettings = DummyOperationSettings.FromXml(value.DummyOperationSettings);
            executeOperationSettings = ExecuteOperationSettings.FromXml(value.ExecuteOperationSettings);
            resetOperationSettings = ResetOperationSettings.FromXml(value.ResetOperationSettings);
            prinomexCheckSumOperationSettings = PrinomexCheckSumOperationSettings.FromXml(value.PrinomexCheckSumOperationSettings);
            runExternalApplicationOperationSettings = RunExternalApplicationOperationSettings.FromXml(value.RunExternalApplicationOperationSettings);
        }

        /// <summary>
        /// Takes the section as XmlSerializer fills it; the result mirrors value member by member
        /// through the private constructor.
        /// </summary>
        public static OperationsSettings FromXml(XmlOperationsSettings value)
        {
            return new OperationsSettings(value);
        }
    }
}
