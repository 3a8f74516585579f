using System;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization

    #region class GuestCountType
    /// <summary>
    /// Container Class for GuestCountType
    /// </summary>
    public class GuestCountType
    {
        #region Properties
        /// <summary>
        /// Code Indexing for Passenger Type
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string PaxCode { get; set; }

        /// <summary>
        /// Applicable Passenger's Age
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Age { get; set; }

        /// <summary>
        /// Applicable for a Specified Age and Age Code
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(DataType = "integer")]
        public string Count { get; set; }

        /// <summary>
        /// Records the Rooms of a Search Criteria
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Rooms { get; set; }

        /// <summary>
        /// Guest Count with Respective Paxcode
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("GuestCount")]
        public GuestCountTypeGuestCount[] GuestCount { get; set; }
        #endregion
    }
    
    #endregion

    #region class GuestCountTypeGuestCount
    /// <summary>
    /// Container Class for GuestCountType
    /// </summary>
    public class GuestCountTypeGuestCount
    {
        #region Properties
        /// <summary>
        /// Age Qualifying Code,Example:"10" Child,"10" Adult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string AgeQualifyingCode { get; set; }

        /// <summary>
        /// Age of Children if any
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Age { get; set; }

        /// <summary>
        /// Number Of Guests
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(DataType = "integer")]
        public string Count { get; set; }
        #endregion
    }
    #endregion

    #region class AdditionalDetailType
    /// <summary>
    /// Additional Details about the Room
    /// </summary>
    public class AdditionalDetailType
    {
        #region Properties
        /// <summary>
        /// Gets or sets the Type of the Additional Detail
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the Code of the Additional Detail Type
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Code { get; set; }

        /// <summary>
        /// Gets or Sets the Amount of the Additional Detail Type
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal Amount { get; set; }
        #endregion
    }
    #endregion

    #region class BasicPropertyInfoTypePolicy
    /// <summary>
    /// Policy of Basic Property Info Class
    /// </summary>
    public class BasicPropertyInfoTypePolicy
    {
        #region Properties
        /// <summary>
        /// Gets or Sets the CheckIn Time of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(DataType = "time")]
        public DateTime CheckInTime { get; set; }

        /// <summary>
        /// Gets or Sets the CheckOut Time of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(DataType = "time")]
        public DateTime CheckOutTime { get; set; }
        #endregion
    }
    #endregion

    #region class SourceTypePosition
    /// <summary>
    /// GEO Location Class
    /// </summary>
    public class SourceTypePosition
    {
        #region Properties
        /// <summary>
        /// Gets or Sets the GEO Location of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Latitude { get; set; }
        
        /// <summary>
        /// Gets or Sets the GEO Location of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Longitude { get; set; }
        #endregion
    }
    #endregion
    #endregion
}
