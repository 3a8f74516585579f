using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Summary description for HotelSearchRS
    /// </summary>
    public class HotelSearchRS
    {
        #region Properties
        /// <summary>
        /// Contains an error element that explains that an exception occurred at
        /// the Web services server during processing
        /// </summary>
        [System.Xml.Serialization.XmlElement("Error", typeof(ErrorsType))]
        public ErrorsType Error { get; set; }

        /// <summary>
        /// Container List for BasicProperty Info and Availability
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("HotelStay", IsNullable = false)]
        public List<HotelStay> HotelStays { get; set; }

        /// <summary>
        /// Current DateTime
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Handling future version changes
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal Version { get; set; }

        /// <summary>
        /// Will be returned in the response
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string EchoToken { get; set; }

        /// <summary>
        /// Unique transaction Identifier assosiated with every response
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string TransactionIdentifier { get; set; }

        /// <summary>
        /// Contains the Filters for Hotels Categorized According To Suppliers
        /// </summary>
        public Filter Filter { get; set; }

        /// <summary>
        /// Contains the Set of Hotel Facilities to be Shown on Availability Results Page
        /// </summary>
        public List<HotelFacilities> HotelFacility { get; set; }

        /// <summary>
        /// Currency of every amount in this response; it is a plain attribute with no format check.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Currency {get;set;}
        #endregion
    }
}
