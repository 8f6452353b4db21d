/*
 * Carries the configuration of the external-application step: whether it runs, the delays before
 * and after, the program path and arguments, and the exit code that means success. FromXml builds
 * this object field by field from the shape XmlSerializer reads. RunExternalApplicationOperation's
 * constructor takes the same values except ShouldExecute.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class RunExternalApplicationOperationSettings
    {
        bool shouldExecute;
        /// <summary>
        /// Both delays are in milliseconds: one is slept before starting, the other after a
        /// successful exit.
        /// </summary>
        int delayBeforeStart;
        int delayAfterEnd;
        string application;
        string arguments;
        /// <summary>
        /// The program's exit code must equal this value for the step to succeed.
        /// </summary>
        int successCode;

        public bool ShouldExecute
        {
            get { return this.shouldExecute; }
            set { this.shouldExecute = value; }
        }
        public int DelayBeforeStart
        {
            get { return this.delayBeforeStart; }
            set { this.delayBeforeStart = value; }
        }
        public int DelayAfterEnd
        {
            get { return this.delayAfterEnd; }
            set { this.delayAfterEnd = value; }
        }
        public string Application
        {
            get { return this.application; }
            set { this.application = value; }
        }
        public string Arguments
        {
            get { return this.arguments; }
            set { this.arguments = value; }
        }
        public int SuccessCode
        {
            get { return this.successCode; }
            set { this.successCode = value; }
        }

        public RunExternalApplicationOperationSettings(bool shouldExecute, int delayBeforeStart, int delayAfterEnd, string application, string arguments, int successCode)
        {
            this.shouldExecute = shouldExecute;
            this.delayBeforeStart = delayBeforeStart;
            this.delayAfterEnd = delayAfterEnd;
            this.application = application;
            this.arguments = arguments;
            this.successCode = successCode;
        }

        /// <summary>
        /// Copies every field straight across and validates none of them.
        /// </summary>
        public static RunExternalApplicationOperationSettings FromXml(XmlRunExternalApplicationOperationSettings value)
        {
            return new RunExternalApplicationOperationSettings(value.ShouldExecute, value.DelayBeforeStart, value.DelayAfterEnd, value.Application, value.Arguments, value.SuccessCode);
        }

        /// <summary>
        /// This is the shape XmlSerializer reads. Missing number elements read as 0 and a missing
        /// ShouldExecute as false, so an absent SuccessCode means exit code 0 counts as success.
        /// </summary>
        [XmlRoot("RunExternalApplicationOperationSettings")]
        public class XmlRunExternalApplicationOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")]
            public bool ShouldExecute;
            [XmlElement(ElementName = "DelayBeforeStart")]
            public int DelayBeforeStart;
            [XmlElement(ElementName = "DelayAfterEnd")]
            public int DelayAfterEnd;
            [XmlElement(ElementName = "SuccessCode")]
            public int SuccessCode;
            /// <summary>
            /// These initializers keep Application and Arguments non-null when their elements are
            /// absent.
            /// </summary>
            [XmlElement(ElementName = "Application")]
            public string Application = "";
            [XmlElement(ElementName = "Arguments")]
            public string Arguments = "";
        }
    }
}
