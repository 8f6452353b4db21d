// Stand-in for the outside Utility library's SerializationMethods: reads an object from an XML file.
using System;
using System.IO;
using System.Xml.Serialization;

namespace Utility
{
    public static class SerializationMethods
    {
        /// <summary>
        /// Reads the file with an XmlSerializer for type. A missing file throws
        /// FileNotFoundException, a malformed one InvalidOperationException.
        /// </summary>
        public static object XmlDeserialize(string fileName, Type type)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }
    }
}
