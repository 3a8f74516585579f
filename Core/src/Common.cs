using System.IO;
using System.Xml.Serialization;

namespace Core
{
    /// <summary>
    /// XML serialization of every request and response. Serialize is Audit.Serialize under the
    /// name its callers use.
    /// </summary>
    public static class Common
    {
        public static string Serialize<T>(T toSerialize)
        {
            return Audit.Serialize(toSerialize);
        }

        /// <summary>
        /// Reads one object of type T from XML text; text that is not such an object throws.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader textReader = new StringReader(xml))
            {
                return (T)xmlSerializer.Deserialize(textReader);
            }
        }
    }
}
