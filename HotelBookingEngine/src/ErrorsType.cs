using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization

    #region class ErrorsType
    /// <summary>
    /// Summary description for ErrorsType
    /// </summary>
    public class ErrorsType
    {
        #region Properties
        /// <summary>
        /// Type of Error in Serving the Request
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Error", IsNullable = true)]
        public ErrorType[] Error { get; set; }
        #endregion
    }
    #endregion
    #region class ErrorType
    /// <summary>
    /// One error entry; every field is an optional string attribute, and null ones are left out of
    /// the XML.
    /// </summary>
    public class ErrorType
    {
        #region Properties
        /// <summary>
        /// Type of Error in Serving the Request
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Type { get; set; }

        /// <summary>
        /// Short Description of the Error in Serving the Request
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ShortText { get; set; }

        /// <summary>
        /// Code of the Error in Serving the Request
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Code { get; set; }

        /// <summary>
        /// Documentation URL
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(DataType = "anyURI")]
        public string DocURL { get; set; }

        /// <summary>
        /// Status of Error
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Status { get; set; }

        /// <summary>
        /// Any Relevant Metadata
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Tag { get; set; }

        /// <summary>
        /// Any UID from External System
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RecordID { get; set; }

        /// <summary>
        /// Xpath of Request XML Error Node
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string NodeList { get; set; }
        #endregion
    }
    #endregion
    #endregion
}
