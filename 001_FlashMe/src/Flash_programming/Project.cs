/*
 * A project is an array of steps built from its XML form. FromXml converts each XmlStep with
 * Step.FromXml at the same index, so the array keeps the order of the Step elements in the file.
 */
using System;
using System.Xml.Serialization;

using NLog;

namespace FlashMe.Flash_programming
{
    public class Project
    {
        private Step[] steps;

        public Step[] Steps
        {
            get { return steps; }
        }

        public Project(Step[] steps)
        {
            this.steps = steps;
        }

        /// <summary>
        /// Expects value.Steps to be non-null, because its Length is read directly. Any exception
        /// from Step.FromXml stops the whole conversion.
        /// </summary>
        public static Project FromXml(XmlProject value)
        {
            Int32 i;
            Step[] newSteps = new Step[value.Steps.Length];

            for (i = 0; i < newSteps.Length; i++)
            {
                newSteps[i] = Step.FromXml(value.Steps[i]);
            }

            Project project = new Project(newSteps);

            return project;
        }

        [XmlRoot(ElementName = "Project")]
        public class XmlProject
        {
            [XmlArray(ElementName = "Steps")]
            [XmlArrayItem(ElementName = "Step")]
            public Step.XmlStep[] Steps;
        }
    }
}
