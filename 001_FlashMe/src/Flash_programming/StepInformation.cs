using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    /// <summary>
    /// How a step takes part in a run: whether it runs at all, the SLang conditions before and
    /// after it, the label its result is bound to and whether it waits for the operator.
    /// </summary>
    public class StepInformation
    {
        /// <summary>
        /// The defaults let a plain step run: enabled, always true, no end condition, no label and
        /// no wait.
        /// </summary>
        [XmlRoot("Information")]
        public class XmlStepInformation
        {
            [XmlElement(ElementName = "IsEnabled")]
            public bool IsEnabled = true;

            [XmlElement(ElementName = "Condition")]
            public string Condition = "(true)";

            [XmlElement(ElementName = "EndCondition")]
            public string EndCondition = "";

            [XmlElement(ElementName = "EndConditionFailText")]
            public string EndConditionFailText = "";

            [XmlElement(ElementName = "IsOptional")]
            public bool IsOptional;

            [XmlElement(ElementName = "Label")]
            public string Label = "";

            [XmlElement(ElementName = "ShouldAutoContinue")]
            public bool ShouldAutoContinue = true;
        }

        private bool isEnabled;
        public bool IsEnabled { get { return isEnabled; } }

        private string condition;
        public string Condition { get { return condition; } }

        private string endCondition;
        public string EndCondition { get { return endCondition; } }

        private string endConditionFailText;
        public string EndConditionFailText { get { return endConditionFailText; } }

        private bool isOptional;
        public bool IsOptional { get { return isOptional; } }

        private string label;
        public string Label { get { return label; } }

        private bool shouldAutoContinue;
        public bool ShouldAutoContinue { get { return shouldAutoContinue; } }

        public StepInformation(bool isEnabled, string condition, string endCondition, string endConditionFailText,
            bool isOptional, string label, bool shouldAutoContinue)
        {
            this.isEnabled = isEnabled;
            this.condition = condition;
            this.endCondition = endCondition;
            this.endConditionFailText = endConditionFailText;
            this.isOptional = isOptional;
            this.label = label;
            this.shouldAutoContinue = shouldAutoContinue;
        }

        public static StepInformation FromXml(XmlStepInformation value)
        {
            return new StepInformation(value.IsEnabled, value.Condition, value.EndCondition, value.EndConditionFailText,
                value.IsOptional, value.Label, value.ShouldAutoContinue);
        }
    }
}
