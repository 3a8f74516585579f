using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization


    #region class HotelRoomRS
    /// <summary>
    /// Room listing for one hotel; the hotel details are attributes on the root, and the rooms are
    /// a nested RoomTypes array.
    /// </summary>
    public class HotelRoomRS
    {
        #region Properties
        /// <summary>
        /// Room Details of a Particular Hotel
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("RoomType", IsNullable = true)]
        public RoomsType[] RoomTypes { get; set; }

        /// <summary>
        /// Used to Handle Versions of Schema
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal Version { get; set; }

        /// <summary>
        /// Token to Identify the Session
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string EchoToken { get; set; }

        /// <summary>
        /// Corresponds to Session Id of Search Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string TransactionIdentifier { get; set; }

        /// <summary>
        /// Contains the response XML generation Time
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public DateTime TimeStamp { get; set; }


        /// <summary>
        /// Hotel Name of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string HotelName { get; set; }

        /// <summary>
        /// Hotel Code (Hotel Id) of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string HotelCode { get; set; }

        /// <summary>
        /// Holds the Star Rating Value of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string StarRating { get; set; }

        /// <summary>
        /// City Id of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int GTCityId { get; set; }

        /// <summary>
        /// Country Code of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string CountryCode { get; set; }

        /// <summary>
        /// City Name of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string CityName { get; set; }

        /// <summary>
        /// Country Name of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string CountryName { get; set; }

        /// <summary>
        /// Address of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Address { get; set; }

        /// <summary>
        /// PostCode of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string PostCode { get; set; }

        /// <summary>
        /// Phone Number of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string PhoneNo { get; set; }

        /// <summary>
        /// FAX Number of Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string FaxNo { get; set; }

        /// <summary>
        /// Email Id of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Email { get; set; }

        /// <summary>
        /// CheckIn Time of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string CheckInTime { get; set; }

        /// <summary>
        /// CheckOut Time of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string CheckOutTime { get; set; }

        /// <summary>
        /// GEO Location of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Latitude { get; set; }

        /// <summary>
        /// Latitude and Longitude are strings, so they pass through exactly as received and are
        /// never parsed as numbers here.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Longitude { get; set; }

        /// <summary>
        /// Images of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Image", IsNullable = true)]
        public Image[] Images { get; set; }
        
        /// <summary>
        /// SourceId is an int attribute, so it is always written and shows 0 when unset.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int SourceId { get; set; }

        /// <summary>
        /// HotelAmenities and HotelDescription have no attribute, so they are written as child
        /// elements holding free text.
        /// </summary>
        public string HotelAmenities { get; set; }

        /// <summary>
        /// Free text element, written in full as received.
        /// </summary>
        public string HotelDescription { get; set; }

        /// <summary>
        /// Facilities is written with the list's default element names, since no XmlArrayItem sets
        /// them.
        /// </summary>
        public List<HotelFacilities> Facilities { get; set; }

        /// <summary>
        /// Currency of the Following Response
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Currency { get; set; }
        #endregion
    }
    #endregion
    #endregion
}
