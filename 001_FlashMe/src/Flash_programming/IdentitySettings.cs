/*
 * Carries a target id and whether it should be checked. XmlSerializer reads it through the nested
 * XmlIdentitySettings, and FromXml copies both values into a new object.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class IdentitySettings 
    {
        private string id;
        private bool shouldCheckId;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public bool ShouldCheckId
        {
            get { return shouldCheckId; }
            set { shouldCheckId = value; }
        }

        public IdentitySettings(string id, bool shouldCheckId)
        {
            this.id = id;
            this.shouldCheckId = shouldCheckId;
        }

        public static IdentitySettings FromXml(XmlIdentitySettings value)
        {
            return new IdentitySettings(value.Id, value.ShouldCheckId);
        }

        /// <summary>
        /// The root element is TargetSettings rather than the class name, so XML for this type must
        /// use that root.
        /// </summary>
        [XmlRoot("TargetSettings")]
        public class XmlIdentitySettings
        {
            [XmlElement(ElementName = "ShouldCheckId")]
            public bool ShouldCheckId;
            [XmlElement(ElementName = "Id")]
            public string Id = "";
        }
    }
}
